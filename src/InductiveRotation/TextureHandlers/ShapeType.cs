namespace InductiveRotation.TextureHandlers
{
    /// <summary>
    /// Defines the shape a texture is going to have.
    /// </summary>
    public enum ShapeType
    {
        /// <summary>
        /// The members take the implicit values 0, 1 and 2 in the order they are declared.
        /// </summary>
        Quad,
        Hexagon,
        Star
    }
}
