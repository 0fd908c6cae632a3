/*
 * Composite camera that splits the view between a coarse render camera and a fine texture camera
 * whose zoom and pan act on an already rendered texture. Small steps go to the texture camera;
 * when zoom-ins pass LodMaxLevels, a zoom-out drops below level zero, or the visible area leaves
 * the ±2 bounds, texture state is folded into the render camera and CameraChanged is raised so the
 * pattern can be rendered again. The public Translation and Scale combine both cameras, and
 * setting either first folds everything into the render camera.
 */
using SlimDX;
using System;
using GraphicsUtilities.MathUtils;
using GraphicsUtilities.SlimDXUtils;

namespace InductiveRotation.Cameras
{
    // A camera with automatig LOD.
    public class LODCamera2D : ICamera2D
    {
        /// <summary>
        /// Occurs when the Camera changes
        /// </summary>
        public event Action CameraChanged;

        private Camera2D renderCamera;
        private Camera2D textureCamera;

        /// <summary>
        /// Fixed bounds of the texture region; half their span, 2, converts texture-camera offsets
        /// into render-camera units and is the zoom divisor given to the render camera.
        /// </summary>
        private float boundsMin = -2.0f;
        internal float BoundsMin { get { return boundsMin; } }

        private float boundsMax = 2.0f;
        internal float BoundsMax { get { return boundsMax; } }

        /// <summary>
        /// lodLevel counts texture-only zoom steps since the last fold; it drops to -1 at most,
        /// which triggers an LOD switch, and briefly reaches lodMaxLevels + 1 before being reset to
        /// 0.
        /// </summary>
        private int lodMaxLevels = 5;
        private int lodLevel = 0;

        private RenderContext renderContext;

        /// <summary>
        /// Gets or sets the number of levelsthat the Camera will zoom
        /// before they are merged. Corresponds to the number of levels simultaneously present
        /// </summary>
        public int LodMaxLevels
        {
            get { return lodMaxLevels; }
            set { lodMaxLevels = value; }
        }

        /// <summary>
        /// The camera that is used to calculate the rendering matrix
        /// </summary>
        internal Camera2D RenderCamera
        {
            get { return renderCamera; }
        }
        /// <summary>
        /// The camera that is used to calculate the texture transformation
        /// </summary>
        internal Camera2D TextureCamera
        {
            get { return textureCamera; }
        }

        /// <summary>
        /// Constructor takes the RenderContext and base LOD Level information
        /// </summary>
        public LODCamera2D(RenderContext renderContext)
        {
            this.renderContext = renderContext;
            // The render camera uses half the bounds span as its zoom divisor and starts at the
            // same scale and translation as a plain Camera2D; the texture camera starts at
            // identity.
            renderCamera = new Camera2D(renderContext, (BoundsMax - BoundsMin) / 2.0f);
            renderCamera.Scale = 0.025f;
            renderCamera.Translation = new Vector2(-1.0f, -1.0f);
            textureCamera = new Camera2D(renderContext);
            textureCamera.Scale = 1.0f;
            textureCamera.Translation = Vector2.Zero;
        }

        /// <summary>
        /// Gets or sets the translation of the composite
        /// </summary>
        public Vector2 Translation
        {
            get
            {
                // Texture offsets are divided by render scale times half the span to turn them
                // into render-camera units.
                return renderCamera.Translation +
                    textureCamera.Translation / (renderCamera.Scale * (BoundsMax - BoundsMin) / 2);
            }
            set
            {
                // Folding first clears texture translation and scale, so the new value alone
                // defines the composite.
                this.SetToMaxLevel();
                renderCamera.Translation = value;
            }
        }

        /// <summary>
        /// Gets or sets the Zoom of the composite
        /// </summary>
        public float Scale
        {
            get
            {
                return renderCamera.Scale * textureCamera.Scale * ((this.boundsMax - this.boundsMin)/2.0f);
            }
            set
            {
                this.SetToMaxLevel();
                // Divided by half the span so the getter returns what was set: 0.05 stores 0.025
                // and reads back 0.025 * 1 * 2 = 0.05.
                renderCamera.Scale = value/ ((this.boundsMax - this.boundsMin) / 2.0f);
            }
        }

        /// <summary>
        /// Zooms towards viewport coordinates by factor
        /// </summary>
        /// <param name="viewPortPosition">Position in viewport coordinates to zoom towards</param>
        /// <param name="factor">The Camera's zoom factor</param>
        public void ZoomToPosition(Vector2 viewPortPosition, float factor)
        {
            if (viewPortPosition.X > renderContext.Width || viewPortPosition.Y > renderContext.Height ||
                viewPortPosition.X < 0.0f || viewPortPosition.Y < 0.0f)
            {
                return;
            }
            // A factor of exactly 1 changes nothing. Zooming out decrements the level: the step
            // from 0 to -1 switches LOD, other steps only zoom the texture. Zooming in always goes
            // to the texture camera, and with lodMaxLevels 5 the sixth consecutive zoom-in from
            // level 0 folds the texture zoom into the render camera.
            if (factor < 1)
            {
                this.lodLevel--;
                if (lodLevel == -1)
                {
                    ZoomOutAndSwitchLOD(viewPortPosition, factor);
                }
                else
                {
                    ZoomOutTexture(viewPortPosition, factor);
                }
            }
            else if (factor > 1)
            {
                this.lodLevel++;

                textureCamera.ZoomToPosition(viewPortPosition, factor);
                if (lodLevel > this.lodMaxLevels)
                {
                    RepositionCamera();
                    lodLevel = 0;
                }
            }
        }

        private void ZoomOutTexture(Vector2 viewPortPosition, float factor)
        {
            textureCamera.ZoomToPosition(viewPortPosition, factor);
            Vector2 viewportDimensions = new Vector2(renderContext.Width, renderContext.Height);
            // Viewport corners projected with the texture camera's projection only and divided by
            // its scale give the visible half extents; offsetting them by translation gives the
            // visible box checked against the bounds.
            Vector2 lower = MathHelper.ConvertWindowToCameraCoordinates(viewportDimensions, textureCamera.PerspectiveMatrix, Vector2.Zero);
            Vector2 upper = MathHelper.ConvertWindowToCameraCoordinates(viewportDimensions, textureCamera.PerspectiveMatrix, viewportDimensions);
            Vector2 trans = textureCamera.Translation;
            lower /= textureCamera.Scale;
            upper /= textureCamera.Scale;

            Vector2 u = new Vector2(trans.X - lower.X, trans.Y - upper.Y);
            Vector2 l = new Vector2(trans.X - upper.X, trans.Y - lower.Y);

            // Out of bounds: translation moves into the render camera while scale stays on the
            // texture camera.
            if (CheckWindowBoundaries(l, u))
            {
                renderCamera.Translation +=
                    textureCamera.Translation / (renderCamera.Scale * (BoundsMax - BoundsMin) / 2);
                textureCamera.Translation = Vector2.Zero;
                InvokeCameraChanged();
            }
        }

        /// <summary>
        /// Trades texture zoom for render zoom. With factor 0.5 and lodMaxLevels 5 the render
        /// camera zooms by 0.5^6 = 1/64 and the texture camera by 2^5 = 32, a net change of 0.5,
        /// and the level is left at the maximum so the next five zoom-outs stay in the texture.
        /// </summary>
        private void ZoomOutAndSwitchLOD(Vector2 viewPortPosition, float factor)
        {
          
            float tempRCScale = renderCamera.Scale;

            float rcZoom = 1.0f / ((float) Math.Pow(1.0f / factor, this.lodMaxLevels + 1));

            renderCamera.ZoomToPosition(viewPortPosition, rcZoom);

            // Uses the scale saved before zooming, since the texture offset was measured against
            // the old render scale.
            renderCamera.Translation = renderCamera.Translation +
                                       textureCamera.Translation / (tempRCScale*(BoundsMax - boundsMin)/2.0f);
            
            textureCamera.Translation = Vector2.Zero;

            textureCamera.ZoomToPosition(viewPortPosition,(float)Math.Pow(1.0f/factor,this.lodMaxLevels));

            InvokeCameraChanged();
            this.lodLevel = lodMaxLevels;
        }


        /// <summary>
        /// Moves texture translation and scale into the render camera and resets the texture camera
        /// to identity; translation is converted before scale is multiplied because the conversion
        /// needs the old render scale.
        /// </summary>
        private void RepositionCamera()
        {
            renderCamera.Translation +=
                    textureCamera.Translation / (renderCamera.Scale*(BoundsMax - BoundsMin)/2);
            renderCamera.Scale *= textureCamera.Scale;
            textureCamera.Translation = Vector2.Zero;
            textureCamera.Scale = 1.0f;
            
            InvokeCameraChanged();
        }

        /// <summary>
        /// Pans the camera
        /// </summary>
        public void PanCamera(Vector2 viewportDimensions, Vector2 newScreenPos)
        {

            // The corners depend only on the projection, so computing them before the pan gives
            // the same values.
            Vector2 lower = MathHelper.ConvertWindowToCameraCoordinates(viewportDimensions, textureCamera.PerspectiveMatrix, Vector2.Zero);
            Vector2 upper = MathHelper.ConvertWindowToCameraCoordinates(viewportDimensions, textureCamera.PerspectiveMatrix, viewportDimensions);

            textureCamera.PanCamera(viewportDimensions, newScreenPos);
            Vector2 trans = textureCamera.Translation;

            lower /= textureCamera.Scale;
            upper /= textureCamera.Scale;

            Vector2 u = new Vector2(trans.X - lower.X, trans.Y - upper.Y);
            Vector2 l = new Vector2(trans.X - upper.X, trans.Y - lower.Y);

            // After folding, the texture camera's anchor refers to the translation just cleared,
            // so panning restarts at the current pointer position.
            if (CheckWindowBoundaries(l, u))
            {
                renderCamera.Translation +=
                    textureCamera.Translation / (renderCamera.Scale * (BoundsMax - BoundsMin) / 2);
                textureCamera.Translation = Vector2.Zero;
                InvokeCameraChanged();

                //start new panning
                textureCamera.StopCameraPanning();
                textureCamera.BeginCameraPanning(viewportDimensions, newScreenPos);
            }
        }
        
        //call this to change over to high-precision living mode
        public void SetToMaxLevel()
        {
            // Resets the level and folds texture state, so the render camera alone describes the
            // view and CameraChanged fires.
            this.lodLevel = 0;

            this.RepositionCamera();
        }

        private void InvokeCameraChanged()
        {
            if (this.CameraChanged != null)
            {
                this.CameraChanged();
            }
        }

        /// <summary>
        /// Starts camera panning.
        /// </summary>
        public void BeginCameraPanning(Vector2 viewportDimensions, Vector2 screenPosition)
        {
            textureCamera.BeginCameraPanning(viewportDimensions, screenPosition);
        }

        /// <summary>
        /// ends camera panning
        /// </summary>
        public void StopCameraPanning()
        {
            textureCamera.StopCameraPanning();
        }

        /// <summary>
        /// Returns true when the box lies outside the bounds on any side, meaning a fold is needed.
        /// </summary>
        private bool CheckWindowBoundaries(Vector2 lower, Vector2 upper)
        {
            if (lower.X < this.boundsMin || upper.X > this.boundsMax
                || lower.Y < this.boundsMin || upper.Y > this.boundsMax)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both cameras cache their projection, so both are rebuilt, for example after the render
        /// context is resized.
        /// </summary>
        public void CreateOrthoPerspectiveMatrix()
        {
            this.textureCamera.CreateOrthoPerspectiveMatrix();
            this.renderCamera.CreateOrthoPerspectiveMatrix();
        }
    }
}
