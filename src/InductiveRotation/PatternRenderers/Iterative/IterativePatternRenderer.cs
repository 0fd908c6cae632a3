/*
 * Renders an inductive-rotation pattern whose geometry comes from IterativeIRPatternFactory,
 * regenerating vertex buffers only when the mode, pivot strategy or a larger iteration count asks
 * for it. Setters record that need in needUpdate, and Render rebuilds the buffers before drawing,
 * then draws only the trailing vertices that belong to the shown iteration depth.
 */
using System;
using GraphicsUtilities.SlimDXUtils;
using InductiveRotation.PatternRenderers.AbstractRenderers;
using InductiveRotation.PatternRenderers.RenderingHelpers;
using InductiveRotation.PivotFactories;
using InductiveRotation.TextureHandlers;
using SlimDX;
using SlimDX.DXGI;
using Buffer = SlimDX.Direct3D11.Buffer;

namespace InductiveRotation.PatternRenderers.Iterative {
    public class IterativePatternRenderer : MemoryPatternRenderer, IMultiModeRenderer  {

        private bool needUpdate = false;
        private PivotStrategy pivotStrategy;

        private IterativeIRPatternFactory patternFactory = new IterativeIRPatternFactory();

		private int iterationsToShow = 1;

        public IterativePatternRenderer(RenderContext deviceContext) : base(deviceContext) {
            textureHandler = new MaskableTextureHandler(effect);
        }

        public IPivotFactory PivotFactory {
            get { return patternFactory.PivotFactory; }
            set { patternFactory.PivotFactory = value; }
        }

        public PivotStrategy PivotStrategy {
            get { return pivotStrategy; }
            set {
                // Setting the same strategy again returns early so no rebuild is triggered.
                if (pivotStrategy == value) return;
                pivotStrategy = value;
                if (pivotStrategy == PivotStrategy.Star) {
                    patternFactory.PivotFactory = new StarPivotFactory();
                } else {
                    patternFactory.PivotFactory = new ExponentialPivotFactory();
                }
                needUpdate = true;
            }
        }

        public int Mode {
            get { return patternFactory.Mode; }
            set {
                patternFactory.Mode = value; 
                needUpdate = true;
            }
        }

		/// <summary>
		/// Stored internally as iterations + 1; for example Iterations = 2 sets iterationsToShow to
		/// 3, and CreateIterations(3) runs only if the factory has fewer than 3 computed.
		/// </summary>
		public override int Iterations { get { return iterationsToShow - 1; }
			set {
				if (value < 0) return;
				iterationsToShow = value + 1;
				// When enough iterations already exist, the setter returns before needUpdate is
				// set, and the new depth takes effect through exclude in Render.
				if (iterationsToShow <= patternFactory.ComputedIterations) return;
				patternFactory.CreateIterations(iterationsToShow);
				needUpdate = true;
			}
		}

        protected override LinkedListPatternModel CreateModel() {
			return patternFactory.CreateModel();
        }

        public override void Render() {

            if (needUpdate) {
                CreateBuffers();
                needUpdate = false;
            }

            deviceContext.Device.ImmediateContext.ClearRenderTargetView(renderView, backgroundColor);
            effect.GetVariableByName("mvp").AsMatrix().SetMatrix(camera.VPMatrix);

            // For mode 4 and iterationsToShow 3 this is 4^2 * 6 = 96 vertices, i.e. 16 tiles.
            int exclude = (int) Math.Pow(patternFactory.Mode, iterationsToShow-1)*6; //since iter rendering first draws the core of the pattern, some vertices don't need to be rendered
																	
			effect.GetTechniqueByIndex(0).GetPassByIndex(0).Apply(deviceContext.Device.ImmediateContext);
			// Draw takes the vertex count first and the start vertex second, so this draws exclude
			// vertices beginning at Count - exclude, the last part of the model.
			deviceContext.Device.ImmediateContext.Draw(exclude, model.Vertices.Count - exclude);
            deviceContext.Device.ImmediateContext.Flush();
            // Presenting happens only when a swap chain is attached to the device context.
            if (deviceContext.SwapChain != null) deviceContext.SwapChain.Present(0, PresentFlags.None);
        }

        public override void Dispose() {
            base.Dispose();
        }
    }
}
