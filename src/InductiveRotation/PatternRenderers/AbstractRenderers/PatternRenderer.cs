/*
 * Base for the pattern renderers: it owns the GPU objects they share and keeps the output surface
 * matched to the render context's size. Its constructor subscribes ResizeViewport to the
 * size-change event and builds the effect and input layout before any subclass code runs, so
 * subclass constructors can already use effect. Dispose unsubscribes and releases everything,
 * including the vertices and texCoords buffers, which subclasses must have created.
 */
using System;
using System.Drawing;
using GraphicsUtilities.SlimDXUtils;
using InductiveRotation.Cameras;
using InductiveRotation.TextureHandlers;
using SlimDX;
using SlimDX.D3DCompiler;
using SlimDX.Direct3D11;
using SlimDX.DXGI;
using Buffer = SlimDX.Direct3D11.Buffer;
using Device = SlimDX.Direct3D11.Device;
using Resource = SlimDX.Direct3D11.Resource;


namespace InductiveRotation.PatternRenderers.AbstractRenderers {
	public abstract class PatternRenderer {

		protected Color backgroundColor = Color.Transparent;
		protected RenderTargetView renderView;
		protected Texture2D backBuffer;

		protected Buffer vertices;
		protected Buffer texCoords;

		protected InputLayout vertexLayout;
		protected RenderContext deviceContext;
		protected Effect effect;
		protected ITextureHandler textureHandler;


		public abstract int Iterations { get; set; }

		public abstract ICamera2D Camera { get; }

		protected abstract void CreateBackBufferAndViewports();
		protected abstract void CreateBuffers();
		public abstract void Render();
		public ITextureHandler TextureHandler { get { return textureHandler; } }

		protected PatternRenderer(RenderContext deviceContext) {
			this.deviceContext = deviceContext;

			// From here on every size change disposes and recreates the back buffer and view, then
			// rebuilds the camera projection.
			deviceContext.ViewportDimensionsChanged += ResizeViewport;

			CreateEffect();
		}

		private void CreateEffect() {
			ShaderBytecode compilationResult = ShaderBytecode.CompileFromFile("resources/shader/InductiveRotation.fx", "fx_5_0", ShaderFlags.OptimizationLevel3, EffectFlags.None);
			effect = new Effect(deviceContext.Device, compilationResult);
			compilationResult.Dispose();

			// Positions come from vertex-buffer slot 0 and texture coordinates from slot 1, each
			// at offset 0, so the two attributes live in separate buffers.
			vertexLayout = new InputLayout(
				deviceContext.Device,
				effect.GetTechniqueByIndex(0).GetPassByIndex(0).Description.Signature,
				new[] {
					new InputElement("POSITION", 0, Format.R32G32_Float, 0, 0), 
					new InputElement("TEXCOORD", 0, Format.R32G32_Float, 0, 1), 
				});
			deviceContext.Device.ImmediateContext.InputAssembler.InputLayout = vertexLayout;
			// With a triangle list, a tile drawn as two triangles takes six vertices.
			deviceContext.Device.ImmediateContext.InputAssembler.PrimitiveTopology = PrimitiveTopology.TriangleList;
		}

		/// <summary>
		/// DXGI requires the back buffer and its views to be released before ResizeBuffers, so both
		/// are disposed first. The camera's projection is rebuilt last, for the new size.
		/// </summary>
		protected virtual void ResizeViewport() {
			backBuffer.Dispose();
			renderView.Dispose();

			if (deviceContext.SwapChain != null) {
				deviceContext.SwapChain.ResizeBuffers(1, deviceContext.Width, deviceContext.Height, Format.R8G8B8A8_UNorm, SwapChainFlags.None);
			} 

			CreateBackBufferAndViewports();

			Camera.CreateOrthoPerspectiveMatrix();
		}

		public Texture2D BackBufferTexture { get { return backBuffer; } }

		

		public virtual void Dispose() {
			deviceContext.ViewportDimensionsChanged -= ResizeViewport;

			effect.Dispose();

			if (deviceContext.Device.ImmediateContext.OutputMerger.BlendState != null) {
				deviceContext.Device.ImmediateContext.OutputMerger.BlendState.Dispose();
			}
			if (textureHandler != null) {
				textureHandler.Dispose();
			}
			vertices.Dispose();
			texCoords.Dispose();
			vertexLayout.Dispose();

			renderView.Dispose();
			backBuffer.Dispose();
		}
	}
}
