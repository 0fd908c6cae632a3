using System;
using SlimDX;

namespace InductiveRotation.PivotFactories
{
    /// <summary>
    /// Pivot Factory that creates pivots with exponential distance on the x-axis to the origin
    /// </summary>
    public class ExponentialPivotFactory : IPivotFactory
    {
        /// <summary>
        /// Finds the pivot for a specific iteration.
        /// </summary>
        /// <param name="iteration">The iteration.</param>
        /// <returns></returns>
        public Vector2 FindPivot(int iteration)
        {
            // The x coordinate doubles with each iteration while y stays at 1. Iteration 3 gives
            // (8, 1).
            return new Vector2((float)Math.Pow(2, iteration), 1);
        }
    }
}
