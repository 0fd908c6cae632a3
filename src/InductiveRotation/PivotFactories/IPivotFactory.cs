using SlimDX;

namespace InductiveRotation.PivotFactories
{
    /// <summary>
    /// Interface for pivot factories. 
    /// </summary>
    public interface IPivotFactory
    {
        /// <summary>
        /// Finds the pivot for a specifc iteration.
        /// </summary>
        /// <param name="iteration">The iteration.</param>
        /// <returns>Pivot coordinate of the iteration</returns>
        Vector2 FindPivot(int iteration);
    }
}
