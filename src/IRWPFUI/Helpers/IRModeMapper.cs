namespace IRWPFUserInterface.Helpers
{
    using InductiveRotation.PatternRenderers;
    using InductiveRotation.TextureHandlers;

    /// <summary>
    /// The renderers that the Render Mode menu switches among.
    /// </summary>
    public enum RenderModes
    {
        /// <summary>
        /// These values are the Render Mode menu headers and are cast back from them, so the menu
        /// depends on these names.
        /// </summary>
        Compute,
        Memory,
        Substitute
    }

    /// <summary>
    /// The tile shapes the renderers draw.
    /// </summary>
    public enum IrModes
    {
        Quad,
        Hexagon,
        Star
    }

    /// <summary>
    /// Maps a tile shape to the mode, pivot strategy and shape type that draw it, and back.
    /// </summary>
    public static class IRModeMapper
    {
        /// <summary>
        /// Gets the number of tiles turned about each pivot.
        /// </summary>
        public static int GetModeFromIrMode(IrModes irMode)
        {
            // Hexagon gives 6, Star gives 3, and Quad or any other value gives 4.
            // GetIrModeFromModeAndStrategy maps these back.
            switch (irMode)
            {
                case IrModes.Hexagon:
                    return 6;
                case IrModes.Star:
                    return 3;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// Gets the pivot strategy.
        /// </summary>
        public static PivotStrategy GetStrategyFromIrMode(IrModes irMode)
        {
            // Only Star uses the Star strategy. Quad and Hexagon use Exponential.
            return irMode == IrModes.Star ? PivotStrategy.Star : PivotStrategy.Exponential;
        }

        /// <summary>
        /// Gets the shape type of the texture.
        /// </summary>
        public static ShapeType GetShapeTypeFromIrMode(IrModes irMode)
        {
            switch (irMode)
            {
                case IrModes.Hexagon:
                    return ShapeType.Hexagon;
                case IrModes.Star:
                    return ShapeType.Star;
                default:
                    return ShapeType.Quad;
            }
        }

        /// <summary>
        /// Gets the tile shape a renderer draws. The mode decides the shape (TileCoordinateGenerator),
        /// whatever the pivot strategy.
        /// </summary>
        public static IrModes GetIrModeFromModeAndStrategy(int mode, PivotStrategy strategy)
        {
            // Maps back from GetModeFromIrMode: 6 is Hexagon, 3 is Star, and anything else is
            // Quad.
            switch (mode)
            {
                case 6:
                    return IrModes.Hexagon;
                case 3:
                    return IrModes.Star;
                default:
                    return IrModes.Quad;
            }
        }
    }
}
