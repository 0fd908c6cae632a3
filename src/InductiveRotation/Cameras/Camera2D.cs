/*
 * Two-dimensional camera that builds an orthographic projection from the render context's size and
 * a view matrix from a translation and a uniform scale. Zooming and panning convert a viewport
 * pixel into camera space through MathHelper with the current view-projection product, then adjust
 * translation relative to the point under the pointer. Panning is stateful: BeginCameraPanning
 * records an anchor and sets a flag that PanCamera requires until StopCameraPanning. The
 * projection is cached, so CreateOrthoPerspectiveMatrix must be called again after the context is
 * resized.
 */
using SlimDX;
using System.CodeDom;
using GraphicsUtilities.MathUtils;
using GraphicsUtilities.SlimDXUtils;

namespace InductiveRotation.Cameras
{
    // Implementation of 2D Camera
    public class Camera2D : ICamera2D
    {
        private RenderContext renderContext;
        private bool panning = false;

        private Matrix cameraPerspectiveMatrix;

        private Vector2 panPosition = new Vector2(0.0f, 0.0f);

        /// <summary>
        /// Divisor applied to both pointer-offset corrections in ZoomToPosition; 1 applies each
        /// correction in full, larger values apply only a fraction.
        /// </summary>
        private float zoomTranslationScaling = 1.0f;

        private float cameraScale = 0.025f;
        private Vector2 cameraTranslation = new Vector2(-1.0f, -1.0f);

        public Camera2D(RenderContext renderContext)
        {
            this.renderContext = renderContext;
            this.CreateOrthoPerspectiveMatrix();
        }

        internal Camera2D(RenderContext renderContext, float tScale) : this(renderContext)
        {
            this.zoomTranslationScaling = tScale;
        }

        /// <summary>
        /// Current Zoom amount
        /// </summary>
        public float Scale
        {
            get { return this.cameraScale; }
            set { this.cameraScale = value; }
        }

        /// <summary>
        /// Current Translation amount
        /// </summary>
        public Vector2 Translation
        {
            get { return this.cameraTranslation; }
            set { this.cameraTranslation = value; }
        }

        public Matrix PerspectiveMatrix
        {
            get { return this.cameraPerspectiveMatrix; }
        }

        /// <summary>
        /// View Matrix
        /// </summary>
        public Matrix ViewMatrix
        {
            get
            {
                // With SlimDX row vectors a point is translated first and then scaled, so
                // Translation is in world units and a point equal to -Translation lands at the
                // view origin.
                Matrix translationMatrix = Matrix.Translation(new Vector3(this.cameraTranslation, 0.0f));
                Matrix scalingMatrix = Matrix.Scaling(new Vector3(this.cameraScale, this.cameraScale, this.cameraScale));
                return translationMatrix * scalingMatrix;
            }
        }

        /// <summary>
        /// View-Perspective Matrix that is the product of the View Matrix and the Perspective Matrix that was created with CreateOrthoPerspectiveMatrix
        /// </summary>
        public Matrix VPMatrix
        {
            get { return this.ViewMatrix * this.PerspectiveMatrix; }
        }

        /// <summary>
        /// Creates the perspective matrix according to the aspect ratio of the window and stores the value in a class-specific field
        /// </summary>
        public void CreateOrthoPerspectiveMatrix()
        {
            // The cast avoids integer division. The longer window side spans one unit: 800x600
            // gives aspect 0.75 and a 1 by 0.75 volume, 600x800 gives 1.333 and a 0.75 by 1
            // volume.
            float aspectRatio = (float)this.renderContext.Height / this.renderContext.Width;
            if (this.renderContext.Width > this.renderContext.Height)
            {
                this.cameraPerspectiveMatrix = Matrix.OrthoLH(1.0f, aspectRatio, 0.0f, 100.0f);
            }
            else
            {
                this.cameraPerspectiveMatrix = Matrix.OrthoLH(1.0f / aspectRatio, 1.0f, 0.0f, 100.0f);
            }
        }

        /// <summary>
        /// Zooms towards viewport coordinates by factor
        /// </summary>
        /// <param name="viewPortPosition">Position in viewport coordinates to zoom towards</param>
        /// <param name="factor">The Camera's zoom factor</param>
        public void ZoomToPosition(Vector2 viewPortPosition, float factor)
        {
            // Positions outside the viewport are ignored, leaving scale and translation untouched.
            if (viewPortPosition.X > this.renderContext.Width || viewPortPosition.Y > this.renderContext.Height ||
                viewPortPosition.X < 0.0f || viewPortPosition.Y < 0.0f)
            {
                return;
            }


            float newScale = this.cameraScale;
            Vector2 newTranslation = this.cameraTranslation;

            Vector2 mouseCoords = MathHelper.ConvertWindowToCameraCoordinates(
                    new Vector2(this.renderContext.Width, this.renderContext.Height),
                    this.VPMatrix,
                    viewPortPosition);
            // Negated to be comparable with translation, since a world point p reaches the view
            // origin when translation is -p.
            mouseCoords = -mouseCoords;

            // First pass: move translation toward the pointed-at point by diff divided by
            // zoomTranslationScaling; with the default 1, translation becomes exactly that point's
            // negation.
            Vector2 diff = newTranslation - mouseCoords;

            newTranslation.X -= diff.X / zoomTranslationScaling;
            newTranslation.Y -= diff.Y / zoomTranslationScaling;

            newScale *= factor;

            Matrix viewMat =
                Matrix.Translation(new Vector3(newTranslation, 0.0f)) *
                Matrix.Scaling(new Vector3(newScale, newScale, newScale));

            // Second pass: the pointer is re-projected with the new scale and translation, and the
            // difference is added back with the same divisor.
            mouseCoords = -MathHelper.ConvertWindowToCameraCoordinates(
                   new Vector2(this.renderContext.Width, this.renderContext.Height),
                   viewMat * this.PerspectiveMatrix,
                   viewPortPosition);

            diff = newTranslation - mouseCoords;

            newTranslation.X += diff.X / zoomTranslationScaling;
            newTranslation.Y += diff.Y / zoomTranslationScaling;

            this.cameraTranslation = newTranslation;
            this.cameraScale = newScale;
        }

        /// <summary>
        /// Starts camera panning.
        /// </summary>
        public void BeginCameraPanning(Vector2 viewportDimensions, Vector2 screenPosition)
        {
            // The anchor is kept in camera coordinates so PanCamera measures movement in the same
            // space.
            this.panPosition = MathHelper.ConvertWindowToCameraCoordinates(viewportDimensions, this.VPMatrix, screenPosition);
            this.panning = true;
        }

        /// <summary>
        /// ends camera panning
        /// </summary>
        public void StopCameraPanning()
        {
            this.panning = false;
        }

        /// <summary>
        /// Pans the camera
        /// </summary>
        public void PanCamera(Vector2 viewportDimensions, Vector2 newScreenPos)
        {
            // Does nothing unless BeginCameraPanning was called without a later StopCameraPanning.
            // Translation grows by the camera-space distance between pointer and anchor, and the
            // anchor is recomputed with a matrix that includes that shift, so the next call
            // measures only new motion.
            if (this.panning)
            {
                Vector2 translation = this.Translation;
                Vector2 newPos = MathHelper.ConvertWindowToCameraCoordinates(viewportDimensions, this.VPMatrix, newScreenPos);
                Vector2 diff = newPos - this.panPosition;
                translation.X += diff.X;
                translation.Y += diff.Y;

                Matrix viewMat = Matrix.Translation(new Vector3(diff.X, diff.Y, 0.0f)) * this.ViewMatrix;

                this.panPosition = MathHelper.ConvertWindowToCameraCoordinates(viewportDimensions, viewMat * this.PerspectiveMatrix, newScreenPos);

                this.Translation = translation;
            }
        }
    }
}
