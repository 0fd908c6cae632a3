/*
 * Builds vertex positions for one quad repeated once per rotation step: for a given mode it
 * returns mode copies of a six-vertex quad, each turned about the origin by a further 2π/mode.
 */
using GraphicsUtilities.MathUtils;
using System;

namespace InductiveRotation.PatternRenderers.RenderingHelpers
{
    static class TileCoordinateGenerator
    {
        public static SlimDX.Vector2[] PrecomputeRotationCoordinates(int mode)
        {
            float scale = 1;
            // Mode 3 stretches the quad's y extent by 2/√3 ≈ 1.155 and mode 6 by √3/2 ≈ 0.866; any
            // other mode keeps a square from -1 to 1.
            if (mode == 3)
            {
                scale = (float) (2 / Math.Sqrt(3));
            }
            else if (mode == 6)
            {
                scale = (float) (Math.Sqrt(3) / 2);
            }
            SlimDX.Vector2[] baseCoordinates = new SlimDX.Vector2[6] {
                new SlimDX.Vector2(-1, 1 * scale), 
                new SlimDX.Vector2(1, -1  * scale), 
                new SlimDX.Vector2(-1, -1  * scale), 
                new SlimDX.Vector2(1, 1  * scale),
                new SlimDX.Vector2(1, -1  * scale),
                new SlimDX.Vector2(-1, 1 * scale)};
            float degreesPerRotation = (float)(2 * Math.PI / mode);
            float currentDegreesRotated = 0;
            // Copy i fills entries i*6 to i*6+5, rotated by -i*2π/mode, so mode 4 gives 24
            // vertices turned by 0, -π/2, -π and -3π/2.
            SlimDX.Vector2[] coordinates = new SlimDX.Vector2[mode * 6];
            for (int i = 0; i < mode; i++)
            {
                for (int j = 0; j < baseCoordinates.Length; j++)
                {
                    coordinates[i * baseCoordinates.Length + j] = MathHelper.RotateAroundPoint(baseCoordinates[j], SlimDX.Vector2.Zero, -currentDegreesRotated);
                }
                currentDegreesRotated += degreesPerRotation;
            }
            return coordinates;
        }
    }
}
