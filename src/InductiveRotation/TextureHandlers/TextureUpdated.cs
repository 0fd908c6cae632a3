using System;

namespace InductiveRotation.TextureHandlers
{
    /// <summary>
    /// Delegate that can be used to subscibe to the TextureUpdated event in ITextureHandler.
    /// <see cref="ITextureHandler"/>
    /// </summary>
    public delegate void TextureUpdated();
}
