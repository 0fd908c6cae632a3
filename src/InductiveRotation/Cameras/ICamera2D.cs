/*
 * Declares a 2D camera contract: zoom toward a viewport point by a factor, begin, update and stop
 * panning, build an orthographic matrix, and read or set translation and scale.
 */
using SlimDX;

namespace InductiveRotation.Cameras
{
    /// <summary>
    /// Our basic camera interface for 2D.
    /// </summary>
    public interface ICamera2D
    {
        void ZoomToPosition(Vector2 viewPortPosition, float factor);
        void BeginCameraPanning(Vector2 viewportDimensions, Vector2 screenPosition);
        void PanCamera(Vector2 viewportDimensions, Vector2 newScreenPos);
        void StopCameraPanning();
        void CreateOrthoPerspectiveMatrix();
        Vector2 Translation { get; set; }
        float Scale { get; set; }
    }
}
