/*
 * Checks that 2D cameras zoom about the cursor and pan so that the pattern point under the cursor
 * stays put. PointUnder maps a window position to pattern coordinates through a plain Camera2D
 * carrying the tested camera's translation and scale, so LODCamera2D is judged by the same 800 by
 * 600 mapping.
 */
using GraphicsUtilities.MathUtils;
using InductiveRotation.Cameras;
using SlimDX;
using Xunit;

namespace InductiveRotation.Tests
{
    public class CameraTests
    {
        private static readonly Vector2 Viewport = new Vector2(800, 600);

        /// <summary>The pattern point a camera shows at a window position.</summary>
        private static Vector2 PointUnder(GraphicsUtilities.SlimDXUtils.RenderContext context, ICamera2D camera, Vector2 position)
        {
            var view = new Camera2D(context) { Translation = camera.Translation, Scale = camera.Scale };
            return MathHelper.ConvertWindowToCameraCoordinates(Viewport, view.VPMatrix, position);
        }

        private static void AssertClose(Vector2 expected, Vector2 actual)
        {
            // Compared to two decimal places, which allows for float rounding in the
            // window-to-camera matrix conversion.
            Assert.Equal(expected.X, actual.X, 2);
            Assert.Equal(expected.Y, actual.Y, 2);
        }

        [Fact]
        public void CameraZoomsAndPansWithThePointUnderTheCursorStayingPut()
        {
            var context = TestDevice.Create();
            var camera = new Camera2D(context);
            var cursor = new Vector2(600, 150);

            Vector2 before = PointUnder(context, camera, cursor);
            camera.ZoomToPosition(cursor, 1.5f);
            // Zooming multiplies the scale: the default 0.025 times 1.5 gives 0.0375.
            Assert.Equal(0.025f * 1.5f, camera.Scale, 5);
            AssertClose(before, PointUnder(context, camera, cursor));

            camera.BeginCameraPanning(Viewport, cursor);
            camera.PanCamera(Viewport, new Vector2(200, 400));
            camera.StopCameraPanning();
            // Panning from the cursor to (200, 400) carries the point that was under the cursor
            // along to (200, 400).
            AssertClose(before, PointUnder(context, camera, new Vector2(200, 400)));

            // After StopCameraPanning, a further PanCamera moves nothing.
            camera.PanCamera(Viewport, new Vector2(0, 0));
            AssertClose(before, PointUnder(context, camera, new Vector2(200, 400)));
        }

        [Fact]
        public void ZoomOutsideTheViewportIsIgnored()
        {
            var context = TestDevice.Create();
            var camera = new Camera2D(context);
            var lodCamera = new LODCamera2D(context);
            // x = 801 lies past the 800-pixel width and y = -1 lies above the top, so both zooms
            // are ignored; the Camera2D keeps scale 0.025 and translation (-1, -1), and the
            // LODCamera2D keeps scale 0.05.
            camera.ZoomToPosition(new Vector2(801, 10), 2);
            lodCamera.ZoomToPosition(new Vector2(10, -1), 2);
            Assert.Equal(0.025f, camera.Scale);
            Assert.Equal(new Vector2(-1, -1), camera.Translation);
            Assert.Equal(0.05f, lodCamera.Scale, 6);
        }

        [Fact]
        public void LodCameraKeepsThePointUnderTheCursorAndChangesWhenZoomPassesItsLevels()
        {
            var context = TestDevice.Create();
            var camera = new LODCamera2D(context) { LodMaxLevels = 2 };
            int changes = 0;
            camera.CameraChanged += () => changes++;
            var cursor = new Vector2(500, 200);
            Vector2 before = PointUnder(context, camera, cursor);

            // Each zoom by 2 doubles the scale, 0.05 to 0.1 to 0.2, without raising CameraChanged;
            // only the third, reaching 0.4, raises it, once.
            camera.ZoomToPosition(cursor, 2);
            camera.ZoomToPosition(cursor, 2);
            Assert.Equal(0, changes);
            camera.ZoomToPosition(cursor, 2);
            Assert.Equal(1, changes);
            Assert.Equal(0.05f * 8, camera.Scale, 5);
            AssertClose(before, PointUnder(context, camera, cursor));

            // Zooming by 0.5 halves the scale to 0.2 and still keeps the point under the cursor.
            camera.ZoomToPosition(cursor, 0.5f);
            Assert.Equal(0.05f * 4, camera.Scale, 5);
            AssertClose(before, PointUnder(context, camera, cursor));

            camera.BeginCameraPanning(Viewport, cursor);
            camera.PanCamera(Viewport, new Vector2(300, 300));
            AssertClose(before, PointUnder(context, camera, new Vector2(300, 300)));
        }
    }
}
