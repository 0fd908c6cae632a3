/*
 * Uploads a pattern model built on the CPU into two Direct3D 11 vertex buffers, and prepares the
 * render target for subclasses that draw it. The base constructor runs first and sets up the
 * effect and input layout. This constructor then creates the back buffer and viewport, gets a
 * model from CreateModel, and builds buffers for positions and texture coordinates. The camera
 * comes last, and each resize re-enters CreateBackBufferAndViewports through ResizeViewport.
 */
using System;
using GraphicsUtilities.SlimDXUtils;
using InductiveRotation.Cameras;
using InductiveRotation.PatternRenderers.RenderingHelpers;
using InductiveRotation.TextureHandlers;
using SlimDX;
using SlimDX.D3DCompiler;
using SlimDX.Direct3D11;
using SlimDX.DXGI;
using Buffer = SlimDX.Direct3D11.Buffer;
using Device = SlimDX.Direct3D11.Device;
using Resource = SlimDX.Direct3D11.Resource;

namespace InductiveRotation.PatternRenderers.AbstractRenderers {
	public abstract class MemoryPatternRenderer : PatternRenderer {

		/// <summary>
		/// Replaced on every CreateBuffers call; its Vertices and TextureCoordinates collections
		/// feed the two vertex buffers.
		/// </summary>
		protected LinkedListPatternModel model;

		protected Camera2D camera;

		public override ICamera2D Camera { get { return camera; } }

		public MemoryPatternRenderer(RenderContext renderContext) : base(renderContext) {
			CreateBackBufferAndViewports();
			CreateBuffers();

			camera = new Camera2D(renderContext);
		}
		/// <summary>
		/// Called once per CreateBuffers; each collection in the returned model gives one Vector2
		/// per vertex, in list order.
		/// </summary>
		protected abstract LinkedListPatternModel CreateModel();

		protected override void CreateBuffers() {

			if (vertices != null) {
				vertices.Dispose();
			}
			if (texCoords != null) {
				texCoords.Dispose();
			}
			model = CreateModel();
			GC.Collect();
			// Each Vector2 is two floats, so 8 bytes: a model with 3000 vertices gives a
			// 24000-byte stream. Position is reset to 0 after writing so the Buffer constructor
			// reads from the start.
			DataStream verticesStream = new DataStream(model.Vertices.Count * (sizeof(float) * 2), true, true);
			{
				Vector2[] vertArray = new Vector2[model.Vertices.Count];
				model.Vertices.CopyTo(vertArray, 0);
			
				verticesStream.WriteRange(vertArray);
				verticesStream.Position = 0;
			}
			vertices = new Buffer(
				deviceContext.Device,
				verticesStream,
				new BufferDescription {
					BindFlags = BindFlags.VertexBuffer,
					CpuAccessFlags = CpuAccessFlags.None,
					OptionFlags = ResourceOptionFlags.None,
					SizeInBytes = model.Vertices.Count * (sizeof(float) * 2),
					Usage = ResourceUsage.Default
				});




			verticesStream.Dispose();

			DataStream texCoordsStream = new DataStream(model.TextureCoordinates.Count * (sizeof(float) * 2), true, true);
			{

				Vector2[] texArray = new Vector2[model.TextureCoordinates.Count];
				model.TextureCoordinates.CopyTo(texArray, 0);
			
				texCoordsStream.WriteRange(texArray);
				texCoordsStream.Position = 0;
			}


			BufferDescription texCoordsBufferDescription = new BufferDescription
			{
				BindFlags = BindFlags.VertexBuffer,
				CpuAccessFlags = CpuAccessFlags.None,
				OptionFlags = ResourceOptionFlags.None,
				SizeInBytes = model.TextureCoordinates.Count * (sizeof(float) * 2),
				Usage = ResourceUsage.Default
			};
			texCoords = new Buffer(
				deviceContext.Device,
				texCoordsStream,
				texCoordsBufferDescription);
				
			texCoordsStream.Dispose();

			// Slot 0 carries positions and slot 1 texture coordinates, each with an 8-byte stride,
			// matching the two-slot input layout the base class creates.
			deviceContext.Device.ImmediateContext.InputAssembler.SetVertexBuffers(0,
				new VertexBufferBinding(vertices, 2 * 4, 0),
				new VertexBufferBinding(texCoords, 2 * 4, 0)
			);
		}

		protected override void CreateBackBufferAndViewports() {
			// The old render target view is not released here; ResizeViewport disposes it before
			// calling this method.
			if (backBuffer != null) {
				backBuffer.Dispose();
			}

			// Without a swap chain the frame renders into an offscreen texture of the context's
			// size, which BackBufferTexture exposes.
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
	}
}
