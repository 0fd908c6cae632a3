/*
 * Supplies pivots for star-shaped tiles on a hexagonal grid. Iteration 0 gives (0, 2); iteration n
 * ≥ 1 gives x = FindXCoord(n) + 2/3 and y = FindYCoord(n), both built from sums of powers of 3
 * whose exponents rise every second term through integer division. The y steps are scaled by
 * yFactor, computed once in the constructor.
 */
using System;
using GraphicsUtilities.MathUtils;
using SlimDX;

//Calculation of the coordinates using information on
//http://mathworld.wolfram.com/TrianglePacking.html
//http://mathworld.wolfram.com/HexagonPacking.html

namespace InductiveRotation.PivotFactories
{
    /// <summary>
    /// Calculates pivots stored in hexagonal grid for the star shape.
    /// </summary>
    public class StarPivotFactory : IPivotFactory
    {
        float yFactor;
        float xOffset = 2.0f / 3.0f;

        public StarPivotFactory()
        {
            // yFactor is the Y of the origin turned by 2π/3 about (2/3, 0).
            Vector2 temp = MathHelper.RotateAroundPoint(new Vector2(0, 0), new Vector2(2.0f / 3.0f, 0), 2.0f * (float)Math.PI / 3.0f);
            yFactor = temp.Y;
        }

        /// <summary>
        /// Finds the pivot for a specifc iteration.
        /// </summary>
        /// <param name="iteration">The iteration.</param>
        /// <returns></returns>
        public Vector2 FindPivot(int iteration)
        {
            Vector2 coordinate;
            if (iteration == 0)
            {
                coordinate = new Vector2(0, 2 * FindYCoord(iteration));
            }
            else
            {
                coordinate = new Vector2(FindXCoord(iteration) + xOffset, FindYCoord(iteration));
            }
            return coordinate;
        }

        float FindXCoord(int n)
        {
            // Adds CreateBasesum(0..n-2) to 1: n = 1, 2, 3, 4 give 1, 2, 4, 7.
            n--;
            float step = 1;
            for (int i = 0; i < n; i++)
            {
                step += CreateBasesum(i);
            }
            return step;
        }

        float CreateBasesum(int n)
        {
            float step = 1;

            for (int i = 0; i < n; i++)
            {
                // i / 2 is integer division, so exponents run 0, 0, 1, 1, 2...;
                // CreateBasesum(0..4) = 1, 2, 3, 6, 9.
                step += (float)Math.Pow(3, i / 2);
            }

            return step;
        }

        float FindYCoord(int n)
        {
            if (n > 1)
            {
                float step = 0;
                for (int i = 1; i <= n - 1; i++)
                {
                    // Only odd i add, giving 1, 3, 9, ...; n = 2 gives 1 + yFactor and n = 4 gives
                    // 1 + 4·yFactor.
                    step += (float)Math.Pow(3, (i - 1) / 2) * (i % 2);
                }
                return 1 + step * yFactor;
            }
            return 1;
        }
    }
}
