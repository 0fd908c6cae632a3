/*
 * Renders a pattern built by repeated substitution steps and held in CPU memory. The model comes
 * from a SubstitutionFactory. Setting Iterations runs that many steps on the factory and rebuilds
 * the vertex buffers, and Render draws the whole model in a single call each frame.
 */
using System;
using System.Linq;
using SlimDX.Direct3D11;
using SlimDX;
using GraphicsUtilities.SlimDXUtils;
using GraphicsUtilities.MathUtils;
using InductiveRotation.PatternRenderers.AbstractRenderers;
using InductiveRotation.PatternRenderers.RenderingHelpers;
using InductiveRotation.TextureHandlers;

namespace InductiveRotation.PatternRenderers.Substitution
{
    public class SPatternRenderer : MemoryPatternRenderer
    {

        public override int Iterations
        {
            set
            {
                if (value >= 0)
                {
                    // Stored one higher than the public value, so the initial 1 reads back as 0.
                    // Setting 2 stores 3 and asks the factory for 2 steps, while negative values
                    // are ignored.
                    this.iterationsToShow = value + 1;
                    sFactory.PerformSubstitutionSteps(iterationsToShow - 1);
                    this.CreateBuffers();
                }
            }
            get
            {
                return this.iterationsToShow - 1;
            }
        }
        // Store the current number of iterations, initialized to 1 meaning no iterations are performed (original
        // structure)
        private SubstitutionFactory sFactory = new SubstitutionFactory();
        private int iterationsToShow = 1;

        public SPatternRenderer(RenderContext deviceContext) : base(deviceContext)
        {
            // Starts zoomed out to quarter scale and centred, with a plain texture handler, so no
            // shape mask is available.
            camera.Scale = 0.25f;
            camera.Translation = new Vector2(0f, 0f);
            textureHandler = new SimpleTextureHandler(effect);
            
        }

        // Render the data
        public override void Render()
        {
            deviceContext.Device.ImmediateContext.ClearRenderTargetView(renderView, backgroundColor);
            effect.GetVariableByName("mvp").AsMatrix().SetMatrix(camera.VPMatrix);
            effect.GetTechniqueByIndex(0).GetPassByIndex(0).Apply(deviceContext.Device.ImmediateContext);
            // Draws every vertex of the model in one non-indexed call starting at vertex 0.
            deviceContext.Device.ImmediateContext.Draw(model.Vertices.Count, 0);
            deviceContext.Device.ImmediateContext.Flush();
            if (deviceContext.SwapChain != null)
            {
                deviceContext.SwapChain.Present(0, 0);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Field initializers run before the base constructor, so sFactory already exists even if
        /// this is called during base construction.
        /// </summary>
        protected override LinkedListPatternModel CreateModel()
        {
            return sFactory.CreateModel();
        }

    }
}
