/*
 * Renders the pattern by having a compute shader generate tile geometry on the GPU and then
 * drawing a slice of it. Setting Mode, PivotFactory or PivotStrategy only marks needUpdate. The
 * next Render then rebuilds the vertex buffers by dispatching the compute shader and copying its
 * output. Mode and Iterations together decide how many tiles are drawn, and iterations is kept
 * small enough that Mode raised to it fits within MaxTiles.
 */
using System;
using GraphicsUtilities.SlimDXUtils;
using InductiveRotation.Cameras;
using InductiveRotation.PatternRenderers.AbstractRenderers;
using InductiveRotation.PatternRenderers.RenderingHelpers;
using InductiveRotation.PivotFactories;
using InductiveRotation.TextureHandlers;
using SlimDX.Direct3D11;
using SlimDX.DXGI;
using Buffer = SlimDX.Direct3D11.Buffer;
using Device = SlimDX.Direct3D11.Device;
using Resource = SlimDX.Direct3D11.Resource;

namespace InductiveRotation.PatternRenderers.CShader {
	public class CSMemoryPatternRenderer : PatternRenderer, IMultiModeRenderer {

		private int iterations;

		private ComputeShaderContext computeShader;
		private PivotStrategy pivotStrategy;
		private Camera2D camera;
		/// <summary>
		/// Set by any change to the geometry inputs and cleared once Render has rebuilt the
		/// buffers, so several changes in a row cost a single rebuild.
		/// </summary>
		private bool needUpdate;

		public override ICamera2D Camera { get { return camera; } }

		public CSMemoryPatternRenderer(RenderContext renderContext) : base(renderContext) {
			// Must exist before CreateBuffers, which reads MaxTiles from it and dispatches it.
			computeShader = new ComputeShaderContext(renderContext.Device, 43, 43);

			CreateBackBufferAndViewports();
			CreateBuffers();

			camera = new Camera2D(renderContext);
			textureHandler = new MaskableTextureHandler(effect);
			needUpdate = true;
		}

		protected override void CreateBackBufferAndViewports() {
			if (deviceContext.SwapChain != null) {
				backBuffer = Resource.FromSwapChain<Texture2D>(deviceContext.SwapChain, 0);
			} else {
				backBuffer = SlimDXHelper.CreateBackBufferTexture(deviceContext.Device, deviceContext.Width, deviceContext.Height);
			}
			
			renderView = new RenderTargetView(deviceContext.Device, backBuffer);
			deviceContext.Device.ImmediateContext.OutputMerger.SetTargets(renderView);
			deviceContext.Device.ImmediateContext.Rasterizer.SetViewports(
				new Viewport(0f, 0f, deviceContext.Width, deviceContext.Height, 0.0f, 1.0f)
			);
		}

		protected override void CreateBuffers() {

			if (vertices != null) {
				vertices.Dispose();
			}
			if (texCoords != null)
			{
				texCoords.Dispose();
			}

			// Sized for MaxTiles tiles of six vertices at 8 bytes each. CopyResource below needs
			// source and destination of equal size to copy the whole compute output in one call.
			vertices = new Buffer(
				deviceContext.Device, 
				new BufferDescription {
					BindFlags = BindFlags.VertexBuffer,
					CpuAccessFlags = CpuAccessFlags.None,
					OptionFlags = ResourceOptionFlags.None,
					SizeInBytes = computeShader.MaxTiles * 6 * (sizeof(float) * 2),
					Usage = ResourceUsage.Default
				}
			);

			
			texCoords = new Buffer(
				deviceContext.Device,
				new BufferDescription
				{
					BindFlags = BindFlags.VertexBuffer,
					CpuAccessFlags = CpuAccessFlags.None,
					OptionFlags = ResourceOptionFlags.None,
					SizeInBytes = computeShader.MaxTiles * 6 * (sizeof(float) * 2),
					Usage = ResourceUsage.Default
				}
			);

			// The shader runs with run index 0, and its results are then copied on the GPU into
			// the bindable vertex buffers.
			computeShader.ExecuteComputeShader(0);
			deviceContext.Device.ImmediateContext.CopyResource(computeShader.VertexOutputBuffer, vertices);
			deviceContext.Device.ImmediateContext.CopyResource(computeShader.TexCoordOutputBuffer, texCoords);

			deviceContext.Device.ImmediateContext.InputAssembler.SetVertexBuffers(0,
				new VertexBufferBinding(vertices, sizeof(float) * 2, 0),
				new VertexBufferBinding(texCoords, sizeof(float) * 2, 0)
			);
		}

		public override void Render() {
			if (needUpdate) {
				CreateBuffers();
				needUpdate = false;
			}
			deviceContext.Device.ImmediateContext.ClearRenderTargetView(renderView, backgroundColor);

			effect.GetVariableByName("mvp").AsMatrix().SetMatrix(camera.VPMatrix);
			effect.GetTechniqueByName("Render").GetPassByIndex(0).Apply(deviceContext.Device.ImmediateContext);

			// Mode 4 with 3 iterations gives 4^3 = 64 tiles, so 384 vertices. Drawing starts 384
			// vertices before the end of the buffer, so only the last tileCount tiles are drawn.
			int tileCount = (int)Math.Pow(Mode, iterations);
			deviceContext.Device.ImmediateContext.Draw(tileCount * 6, computeShader.MaxTiles * 6 - tileCount * 6);
			
			deviceContext.Device.ImmediateContext.Flush();

			// Without a swap chain the frame stays in the offscreen back buffer.
			if (deviceContext.SwapChain != null) {
				deviceContext.SwapChain.Present(0, PresentFlags.None);
			}
		}



		public override void Dispose() {
			computeShader.Dispose();
			vertices.Dispose();
			texCoords.Dispose();

			base.Dispose();
		}

		public void SetMode(int mode) {
			Mode = mode;
		}

		
		public IPivotFactory PivotFactory { 
			get { return computeShader.PivotFactory; } 
			set { computeShader.PivotFactory = value; needUpdate = true; } 
		}

		
		public PivotStrategy PivotStrategy {
			get { return pivotStrategy; }
			set {
				// Assigning the same strategy again skips the rebuild and keeps any factory set
				// directly through PivotFactory.
				if (pivotStrategy == value) {
					return;
				}
				pivotStrategy = value;
				needUpdate = true;
				if (value == PivotStrategy.Star) 
				{
					computeShader.PivotFactory = new StarPivotFactory();
				} else 
				{
					computeShader.PivotFactory = new ExponentialPivotFactory();
				}
			}
		}

		
		public int Mode {
			get { return computeShader.Mode; }
			set {
				// Iterations are clamped against the new mode before the mode is stored.
				SetMaxIterations(value);
				computeShader.Mode = value;
				needUpdate = true;
			}
		}

		/// <summary>
		/// Only lowers iterations: it starts one above the current value and steps down until
		/// value^iterations no longer exceeds MaxTiles. With MaxTiles 1000, mode 4 and 6
		/// iterations, 4096 and 1024 are both too large, so iterations becomes 4, giving 256 tiles.
		/// </summary>
		private void SetMaxIterations(int value) {
			double result;
			int iterations = this.iterations + 1;
			do {
				iterations--;
				result = Math.Pow(value, iterations);
			} while (result > computeShader.MaxTiles);
			this.iterations = iterations;
		}

		
		public override int Iterations {
			get { return iterations; }
			set {
				// The requested count is stored first, then clamped against the current Mode.
				iterations = value;
				SetMaxIterations(Mode);
			}
		}
	}
}
