using System;
using SlimDX;

namespace GraphicsUtilities.MathUtils
{
    public static class MathHelper
    {
        /// <summary>
        /// Rotates a point counterclockwise around a center.
        /// </summary>
        /// <param name="point">The point to rotate.</param>
        /// <param name="center">The center of the rotation.</param>
        /// <param name="angle">The angle in radians.</param>
        public static Vector2 RotateAroundPoint(Vector2 point, Vector2 center, float angle)
        {
            // Rotation about the centre: x' = cx + x·cos − y·sin and y' = cy + x·sin + y·cos. For
            // example, (1, 0) turned by π/2 about the origin gives (0, 1).
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            double x = point.X - center.X;
            double y = point.Y - center.Y;
            return new Vector2((float)(center.X + x * cos - y * sin), (float)(center.Y + x * sin + y * cos));
        }

        /// <summary>
        /// Finds the point that, drawn with the view-projection matrix, lands at the window position.
        /// The window's y grows downwards, the device's upwards.
        /// </summary>
        /// <param name="windowSize">The width and height of the window.</param>
        /// <param name="viewProjection">The matrix the point is drawn with.</param>
        /// <param name="windowPosition">The position in window coordinates.</param>
        public static Vector2 ConvertWindowToCameraCoordinates(Vector2 windowSize, Matrix viewProjection, Vector2 windowPosition)
        {
            // Window pixels map to device coordinates in [−1, 1]. For x, 0 gives −1 and the window
            // width gives 1. For y, 0 gives +1, because the y axis is flipped.
            float deviceX = 2.0f * windowPosition.X / windowSize.X - 1.0f;
            float deviceY = 1.0f - 2.0f * windowPosition.Y / windowSize.Y;
            Matrix inverse = Matrix.Invert(viewProjection);
            // Device z is taken as 0, so only rows 1, 2 and 4 of the inverse matter. SlimDX
            // multiplies row vectors, so column 4 gives w and x, y are divided by it.
            float w = deviceX * inverse.M14 + deviceY * inverse.M24 + inverse.M44;
            return new Vector2(
                (deviceX * inverse.M11 + deviceY * inverse.M21 + inverse.M41) / w,
                (deviceX * inverse.M12 + deviceY * inverse.M22 + inverse.M42) / w);
        }
    }
}
