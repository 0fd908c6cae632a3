using System;
using System.IO;

namespace InductiveRotation.TextureHandlers
{
    /// <summary>
    /// Interface for texture handlers. 
    /// </summary>
    public interface ITextureHandler : IDisposable
    {
        /// <summary>
        /// Sets texture from stream.
        /// </summary>
        /// <param name="textureStream">The texture stream.</param>
        void SetTexture(Stream textureStream);
        /// <summary>
        /// Gets or sets a value indicating whether [use texture aspect ratio].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use texture aspect ratio]; otherwise, <c>false</c>.
        /// </value>
        bool UseTextureAspectRatio { get; set; }

        /// <summary>
        /// Sets the default texture.
        /// </summary>
        void SetDefaultTexture();

        /// <summary>
        /// Gets the texture stream.
        /// </summary>
        /// <value>
        /// The texture stream.
        /// </value>
        Stream TextureStream { get; }

        /// <summary>
        /// Gets the texture path.
        /// </summary>
        /// <value>
        /// The texture path.
        /// </value>
        string DefaultTexturePath { get; }

        /// <summary>
        /// Gets or sets a value indicating whether [use alpha channel].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use alpha channel]; otherwise, <c>false</c>.
        /// </value>
        bool UseAlphaChannel { get; set; }

        /// <summary>
        /// The shape the texture is meant to take. Its Star value shares a name with
        /// PivotStrategy.Star, but nothing here links the two settings.
        /// </summary>
        ShapeType ShapeType { get; set; }
    }
}
