/*
 * Draws a tiled pattern in two stages. When something has changed, tiles are computed on the GPU
 * in batches and drawn into a large offscreen texture. On every frame, that texture is drawn as
 * one quad onto the window or an offscreen back buffer. Setters for mode, iterations, pivots and
 * subset limits, and the camera and texture events, only set needUpdate, so the costly stage runs
 * lazily inside the next Render. The compute shader context supplies the batch size and output
 * buffers, which are copied into this class's vertex buffers before each draw. Later frames rely
 * on the bindings left at the end of the update stage.
 */
using System;
using System.Linq;
using SlimDX.Direct3D11;
using SlimDX;
using GraphicsUtilities.SlimDXUtils;
using GraphicsUtilities.MathUtils;
using System.Drawing;
using InductiveRotation.PatternRenderers.AbstractRenderers;
using InductiveRotation.Cameras;
using InductiveRotation.PivotFactories;
using InductiveRotation.TextureHandlers;
using InductiveRotation.PatternRenderers.Substitution;
using Buffer = SlimDX.Direct3D11.Buffer;

namespace InductiveRotation.PatternRenderers.CShader
{
    public class CSPatternRenderer : PatternRenderer, IMultiModeRenderer
    {
        /// <summary>
        /// Exponent of the tile count: a full render draws Mode to the power of iterations tiles,
        /// so the initial zero gives a single tile.
        /// </summary>
        private int iterations = 0;
        // Field that represents whether the data needs to be recomputed
        private bool needUpdate = true;

        /// <summary>
        /// Side length in pixels of the square offscreen texture; it is used both to create the
        /// texture and to set the viewport for the offscreen pass, so the two uses stay in step.
        /// </summary>
        private int lodTextureWidth = 8192;
        private int lodTextureHeight = 8192;

        /// <summary>
        /// One texture with two views: the render target view is written during the update stage
        /// and the shader resource view is sampled when drawing to the window.
        /// </summary>
        private Texture2D renderTargetTexture;
        private RenderTargetView renderTargetTextureView;
        private ShaderResourceView lodShaderView;

        private PivotStrategy pivotStrategy = PivotStrategy.Star;
        /// <summary>
        /// Six-vertex quad positions and matching texture coordinates used only to draw the
        /// offscreen texture onto the window.
        /// </summary>
        private Buffer lodTextureVertices;
        private Buffer lodTextureTexCoords;

        private ComputeShaderContext computeShader;

        private LODCamera2D camera;

        // Fields for handling subsets of pattern
        private bool useLimits = false;
        /// <summary>
        /// Tile index range drawn when useLimits is set; the setters keep lLimit strictly below
        /// hLimit.
        /// </summary>
        private int lLimit = 0;
        private int hLimit = 1;

        // Setter for displaying subset of pattern 
        public bool UseRenderLimits
        {
            set
            {
                useLimits = value;
                needUpdate = true;
            }
            get
            {
                return useLimits;
            }
        }

        // Setter for lower index of subset to show
        public int LLimit 
        {
            // Values not below hLimit are dropped silently, so with limits 0 and 1, setting LLimit
            // to 5 does nothing until HLimit is raised first.
            set
            {
                if (value < hLimit)
                {
                    lLimit = value;
                    needUpdate = true;
                }
            }  
            get
            {
                return lLimit;
            }
        }

        // Setter for higher index of subset to show
        public int HLimit
        {
            // Values not above lLimit are dropped, so lowering both limits has to start with
            // LLimit.
            set
            {
                if (value > lLimit)
                {
                    hLimit = value;
                    needUpdate = true;
                }
            }
            get
            {
                return hLimit;
            }
        }

        /// <summary>
        /// The factory goes straight to the compute shader context; setting PivotStrategy later
        /// replaces it with a new one.
        /// </summary>
        public IPivotFactory PivotFactory
        {
            set
            {
                computeShader.PivotFactory = value;
                needUpdate = true;
            }
            get
            {
                return computeShader.PivotFactory;
            }
        }

        public PivotStrategy PivotStrategy
        {
            set
            {
                pivotStrategy = value;
                // Any strategy other than Star gets the exponential factory, and each set creates
                // a fresh factory instance.
                if (pivotStrategy == PivotStrategy.Star) {
                    computeShader.PivotFactory = new StarPivotFactory();
                }
                else
                {
                    computeShader.PivotFactory = new ExponentialPivotFactory();
                }
                needUpdate = true;
            }
            get
            {
                return pivotStrategy;
            }
        }

        public int Mode
        {
            set
            {
                // Mode is the base of the tile count, e.g. mode 6 with 3 iterations gives 6^3 =
                // 216 tiles.
                computeShader.Mode = value;
                needUpdate = true;
            }
            get
            {
                return computeShader.Mode;
            }
        }

        public override int Iterations { 
            set
            {
                // Negative values are ignored without any error.
                if (value >= 0) { 
                    this.iterations = value;
                    needUpdate = true;
                }
            }
            get
            {
                return iterations;
            }
        }

        // Camera object that has special behaviors for LOD
        public override ICamera2D Camera
        {
            get
            {
                return camera;
            }
        }

        public CSPatternRenderer(RenderContext renderContext) : base(renderContext)
        {
            // The compute shader context must exist before CreateBuffers, which sizes the buffers
            // from its MaxTiles, and the camera must exist before CreateLODBuffers, which reads
            // its bounds.
            computeShader = new ComputeShaderContext(renderContext.Device);
            camera = new LODCamera2D(renderContext);
            CreateBackBufferAndViewports();
            CreateBuffers();
            CreateLODTexture();
            CreateLODBuffers();
            // Camera movement and texture changes only mark the offscreen texture stale; it is
            // redrawn on the next Render.
            camera.CameraChanged += (() => { needUpdate = true; });
            var maskableTextureHandler = new MaskableTextureHandler(effect);
            maskableTextureHandler.TextureUpdated += (() => { needUpdate = true; });
            // The handler is subscribed before being stored, and needUpdate already starts true,
            // so the first frame renders regardless.
            this.textureHandler = maskableTextureHandler;  
        }

        // Create backbuffer and viewport.  Set viewport to be the size of the swapchain
        protected override void CreateBackBufferAndViewports()
        {
            // Without a swap chain, a window-sized offscreen texture becomes the back buffer and
            // Render skips Present.
            if (deviceContext.SwapChain != null)
            {
                backBuffer = Texture2D.FromSwapChain<Texture2D>(deviceContext.SwapChain, 0);
            }
            else
            {
                backBuffer = SlimDXHelper.CreateBackBufferTexture(deviceContext.Device, deviceContext.Width, deviceContext.Height);
            }
            renderView = new RenderTargetView(deviceContext.Device, backBuffer);
            deviceContext.Device.ImmediateContext.Rasterizer.SetViewports(new Viewport(0, 0, deviceContext.Width, deviceContext.Height));
        }

        // Create the Level of Detail texture
        private void CreateLODTexture()
        {
            // Each previous resource is released before its replacement is created, so this can
            // run again.
            if (renderTargetTexture != null)
            {
                renderTargetTexture.Dispose();
            }
            renderTargetTexture = SlimDXHelper.CreateBackBufferTexture(deviceContext.Device, lodTextureWidth, lodTextureHeight);
            if (renderTargetTextureView != null)
            {
                renderTargetTextureView.Dispose();
            }
            renderTargetTextureView = new RenderTargetView(deviceContext.Device, renderTargetTexture, new RenderTargetViewDescription()
            {
                MipSlice = 0,
                Dimension = RenderTargetViewDimension.Texture2D
            });
            if (lodShaderView != null)
            {
                lodShaderView.Dispose();
            }
            // Single-mip view over the same texture, so the window pass samples exactly what the
            // offscreen pass drew.
            lodShaderView = new ShaderResourceView(deviceContext.Device, renderTargetTexture, new ShaderResourceViewDescription()
            {
                MostDetailedMip = 0,
                MipLevels = 1,
                Dimension = ShaderResourceViewDimension.Texture2D
            });
        }

        // Render the pattern to the LOD texture using precomputed positonal values
        // from the GPU
        private void RenderPatternToLODTexture()
        {
            // Tiles are processed in batches of MaxTiles. With Mode 6, 3 iterations and MaxTiles
            // 100, this gives 216 tiles, 3 passes and 16 tiles in the partial pass. If shapeCount
            // is an exact multiple, partialRenderPassSize is 0 and the highest pass draws nothing.
            int shapeCount = (int)Math.Pow(computeShader.Mode, iterations);
            int renderPasses = shapeCount / computeShader.MaxTiles + 1;
            int partialRenderPassSize = shapeCount % computeShader.MaxTiles;

            deviceContext.Device.ImmediateContext.ClearRenderTargetView(renderTargetTextureView, backgroundColor);
            // The viewport switches to the offscreen size here, and Render switches it back to the
            // window size after the update.
            deviceContext.Device.ImmediateContext.Rasterizer.SetViewports(new Viewport(0, 0, lodTextureWidth, lodTextureHeight));
            deviceContext.Device.ImmediateContext.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(vertices, 8, 0), new VertexBufferBinding(texCoords, 8, 0));
            
            // Uses the render camera's view matrix, which is separate from the texture camera that
            // places the quad in Render.
            effect.GetVariableByName("mvp").AsMatrix().SetMatrix(camera.RenderCamera.ViewMatrix);
            effect.GetTechniqueByName("Render").GetPassByIndex(0).Apply(deviceContext.Device.ImmediateContext);
            deviceContext.Device.ImmediateContext.OutputMerger.SetTargets(renderTargetTextureView);
            // Batches run from the highest index down to 0. Each pass overwrites the shared vertex
            // buffers, so a batch must be drawn before the next one is computed.
            for (int i = renderPasses - 1; i >= 0; i--)
            {
                computeShader.ExecuteComputeShader(i);
                deviceContext.Device.ImmediateContext.CopyResource(computeShader.VertexOutputBuffer, vertices);
                deviceContext.Device.ImmediateContext.CopyResource(computeShader.TexCoordOutputBuffer, texCoords);
                if (i == renderPasses - 1)
                {
                    // The partial batch is drawn from the tail of the buffer: in the example, 16 *
                    // 6 = 96 vertices starting at vertex (100 - 16) * 6 = 504. Six vertices make
                    // the two triangles of a tile.
                    deviceContext.Device.ImmediateContext.Draw(partialRenderPassSize * 6, computeShader.MaxTiles * 6 - partialRenderPassSize * 6);
                }
                else
                {
                    deviceContext.Device.ImmediateContext.Draw(computeShader.MaxTiles * 6, 0);
                }
            }
        }

        // Render a subset of the pattern to the LOD texture.  The subset to render
        // is specified by the startIndex and endIndex paramater
        private void RenderPartialPatternToLODTexture(int startIndex, int endIndex)
        {
            deviceContext.Device.ImmediateContext.ClearRenderTargetView(renderTargetTextureView, backgroundColor);
            deviceContext.Device.ImmediateContext.Rasterizer.SetViewports(new Viewport(0, 0, lodTextureWidth, lodTextureHeight));
            deviceContext.Device.ImmediateContext.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(vertices, 8, 0), new VertexBufferBinding(texCoords, 8, 0));

            effect.GetVariableByName("mvp").AsMatrix().SetMatrix(camera.RenderCamera.ViewMatrix);
            effect.GetTechniqueByName("Render").GetPassByIndex(0).Apply(deviceContext.Device.ImmediateContext);

            // With MaxTiles 100, start 150 and end 320, passes 3, 2 and 1 run. The top pass draws
            // the last 20 tiles of its buffer, pass 2 draws all 100, and pass 1 draws the first
            // 50, for 170 tiles in all.
            int renderPasses = endIndex / computeShader.MaxTiles + 1;
            int renderPassesStart = startIndex / computeShader.MaxTiles + 1;
            int partialRenderSize = endIndex - startIndex;
            int minRenderPass = startIndex / computeShader.MaxTiles;
            // From here on, both indices are positions inside one batch rather than across the
            // whole pattern.
            endIndex = endIndex % computeShader.MaxTiles;
            startIndex = startIndex % computeShader.MaxTiles;
            deviceContext.Device.ImmediateContext.OutputMerger.SetTargets(renderTargetTextureView);
            int renderingPassDifference = renderPasses - renderPassesStart;
            for (int i = renderPasses - 1; i >= minRenderPass; i--)
            {
                computeShader.ExecuteComputeShader(i);
                deviceContext.Device.ImmediateContext.CopyResource(computeShader.VertexOutputBuffer, vertices);
                deviceContext.Device.ImmediateContext.CopyResource(computeShader.TexCoordOutputBuffer, texCoords);
                if (i == renderPasses - 1)
                {
                    // When both limits fall in one batch, e.g. start 120 and end 180, the single
                    // pass draws 60 tiles starting at tile 100 - 60 - 20 = 20. This branch takes
                    // precedence, so the minRenderPass branch runs only when the limits lie in
                    // different batches.
                    if (renderingPassDifference == 0)
                    {
                        deviceContext.Device.ImmediateContext.Draw(partialRenderSize * 6, (computeShader.MaxTiles - partialRenderSize - startIndex) * 6);
                    } else
                    {
                        deviceContext.Device.ImmediateContext.Draw(endIndex * 6, (computeShader.MaxTiles - endIndex) * 6);
                    }
                }
                else if (i == minRenderPass)
                {
                    deviceContext.Device.ImmediateContext.Draw((computeShader.MaxTiles - startIndex) * 6, 0);
                }
                else
                {
                    deviceContext.Device.ImmediateContext.Draw(computeShader.MaxTiles * 6, 0);
                }
            }
        }

        // Creates the buffers that store the vertices and texture coordinates for the Level of
        // Detail texture
        private void CreateLODBuffers()
        {
            if (lodTextureTexCoords != null)
            {
                lodTextureTexCoords.Dispose();
            }
            if (lodTextureVertices != null)
            {
                lodTextureVertices.Dispose();
            }
            // The quad spans the camera bounds on both axes. The paired coordinates map x from
            // BoundsMin to BoundsMax onto u 0 to 1, and y from BoundsMax to BoundsMin onto v 0 to
            // 1, so corner (BoundsMin, BoundsMax) samples (0, 0).
            LODCamera2D lodCamera = this.camera;

            // Create quad filling entire screen
            DataStream ds = new DataStream(new Vector2[6] {new Vector2(lodCamera.BoundsMin, lodCamera.BoundsMax), 
                new Vector2(lodCamera.BoundsMax, lodCamera.BoundsMin),
                new Vector2(lodCamera.BoundsMin, lodCamera.BoundsMin),
                new Vector2(lodCamera.BoundsMax, lodCamera.BoundsMax),
                new Vector2(lodCamera.BoundsMax, lodCamera.BoundsMin),
                new Vector2(lodCamera.BoundsMin, lodCamera.BoundsMax)},
            true, false);
            // Rewound so the buffer is filled from the first vertex; 6 * 8 bytes holds six
            // two-float vertices.
            ds.Position = 0;
            this.lodTextureVertices = new Buffer(deviceContext.Device, ds, new BufferDescription
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = 6 * 8,
                Usage = ResourceUsage.Default
            });
            ds.Dispose();
            DataStream ds2 = new DataStream(new Vector2[6] {new Vector2(0, 0), 
                new Vector2(1, 1), 
                new Vector2(0, 1), 
                new Vector2(1, 0), 
                new Vector2(1, 1),
                new Vector2(0, 0)},
            true, false);
            ds2.Position = 0;
            this.lodTextureTexCoords = new Buffer(deviceContext.Device, ds2, new BufferDescription
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = 6 * 8,
                Usage = ResourceUsage.Default
            });
            ds2.Dispose();
        }

        // Create the per-instance vertex and tex coordinate buffers
        protected override void CreateBuffers()
        {
            if (vertices != null)
            {
                vertices.Dispose();
            }
            if (texCoords != null)
            {
                texCoords.Dispose();
            }
            // Holds one batch: MaxTiles tiles of six vertices at 8 bytes each. The CopyResource
            // calls in the render passes need this to match the compute shader's output buffers in
            // size.
            vertices = new Buffer(deviceContext.Device, new BufferDescription
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = computeShader.MaxTiles * 6 * 8,
                Usage = ResourceUsage.Default
            });

            BufferDescription desc = new BufferDescription
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = computeShader.MaxTiles * 6 * 8,
                Usage = ResourceUsage.Default
            };

            texCoords = new Buffer(deviceContext.Device, desc);
            deviceContext.Device.ImmediateContext.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(vertices, 8, 0),
                new VertexBufferBinding(texCoords, 8, 0));
        }

        protected override void ResizeViewport()
        {
            base.ResizeViewport();
            // Sends the next Render through the update path, which also resets the viewport to the
            // current window size.
            this.needUpdate = true;
        }


        // Render the pattern.  If the data needs to be updated, then the pattern is 
        // rendered to the Level Of Detail texture.  Otherwise the LOD texture is rendered
        // to the buffer
        public override void Render()
        {
            // This block runs only after a change. It leaves the window target, the quad buffers
            // and the window viewport bound, and later frames reuse them without rebinding.
            if (needUpdate)
            {   
                if (useLimits)
                {
                    RenderPartialPatternToLODTexture(lLimit, hLimit);
                }
                else
                {
                    RenderPatternToLODTexture();
                }
                needUpdate = false;
                effect.GetVariableByName("lodTexture").AsResource().SetResource(lodShaderView);
                deviceContext.Device.ImmediateContext.OutputMerger.SetTargets(renderView);
                deviceContext.Device.ImmediateContext.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(lodTextureVertices, 8, 0),
                    new VertexBufferBinding(lodTextureTexCoords, 8, 0));
                deviceContext.Device.ImmediateContext.Rasterizer.SetViewports(new Viewport(0, 0, deviceContext.Width, deviceContext.Height));
            }
            // Runs every frame: clears to gray, then draws the offscreen texture as one six-vertex
            // quad placed by the texture camera.
            deviceContext.Device.ImmediateContext.ClearRenderTargetView(renderView, Color.Gray);
            effect.GetVariableByName("lodMvp").AsMatrix().SetMatrix(camera.TextureCamera.VPMatrix);
            effect.GetTechniqueByName("RenderLODTexture").GetPassByIndex(0).Apply(deviceContext.Device.ImmediateContext);
            deviceContext.Device.ImmediateContext.Draw(6, 0);
            deviceContext.Device.ImmediateContext.Flush();
            if (deviceContext.SwapChain != null)
            {
                deviceContext.SwapChain.Present(0, 0);
            }
        }

        public override void Dispose()
        {
            // Releases the compute context, the offscreen texture and its views, and both sets of
            // vertex buffers before the base class cleans up.
            computeShader.Dispose();
            renderTargetTexture.Dispose();
            renderTargetTextureView.Dispose();
            texCoords.Dispose();
            vertices.Dispose();
            lodShaderView.Dispose();
            lodTextureVertices.Dispose();
            lodTextureTexCoords.Dispose();
            base.Dispose();
        }

    }
}
