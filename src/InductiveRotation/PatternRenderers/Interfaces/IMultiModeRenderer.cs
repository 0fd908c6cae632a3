using InductiveRotation.PivotFactories;

namespace InductiveRotation.PatternRenderers
{
    /// <summary>
    /// Interface for multi-mode renderer. Gives direct access to the settings of multi-mode renderer.
    /// </summary>
    public interface IMultiModeRenderer
    {
        /// <summary>
        /// PivotFactory and PivotStrategy are set independently, and nothing in this interface
        /// keeps the factory matching the chosen strategy.
        /// </summary>
        IPivotFactory PivotFactory { get; set; }
        PivotStrategy PivotStrategy { get; set; }
        int Mode { get; set; }
    }

    /// <summary>
    /// Different styles of pivot strategies. Indicates what kind of tiles should be rendered.
    /// </summary>
    public enum PivotStrategy
    {
        /// <summary>
        /// Renders quads.
        /// </summary>
        Exponential,
        /// <summary>
        /// Renders star-like shapes.
        /// </summary>
        Star
    }
}
