namespace InductiveRotation.PatternRenderers.Substitution
{
    /// <summary>
    /// The type of the tile as in the B A Substitution Tiling
    /// </summary>
    internal enum TileType
    {
        /// <summary>
        /// Each type has its own substitution rule, texture quadrant and rotation offset in
        /// SubstitutionFactory.
        /// </summary>
        A, B, C, D
    }
}
