/*
 * Drives a compute shader that fills two structured GPU buffers with tile vertices and texture
 * coordinates. The constructor compiles the shader, binds it to the immediate context, and builds
 * every buffer and view on fixed compute-shader slots. Changing Mode or PivotFactory only sets
 * updateNeeded. The next ExecuteComputeShader then disposes and recreates all buffers with the new
 * values before it writes the per-run constants and dispatches the thread-group grid. Callers read
 * the results through VertexOutputBuffer and TexCoordOutputBuffer after a dispatch.
 */
using System;
using System.Collections.Generic;
using InductiveRotation.PatternRenderers.RenderingHelpers;
using InductiveRotation.PivotFactories;
using SlimDX;
using SlimDX.D3DCompiler;
using SlimDX.Direct3D11;
using SlimDX.DXGI;
using Buffer = SlimDX.Direct3D11.Buffer;
using Device = SlimDX.Direct3D11.Device;
using MapFlags = SlimDX.Direct3D11.MapFlags;


namespace InductiveRotation.PatternRenderers.CShader {
	internal class ComputeShaderContextBackup : IDisposable {

		private string shaderPath = "resources/shader/ComputeShader.hlsl";

		private Device device;
		private ComputeShader computeShader;
		private UnorderedAccessView vertexOutputView;
		private ShaderResourceView pivotInputView;
		private ShaderResourceView coordinateInputView;
		private UnorderedAccessView texCoordOutputView;

		private Buffer vertexOutputBuffer;
		private Buffer pivotInputBuffer;
		private Buffer coordinateInputBuffer;
		private Buffer perFrameConstantInputBuffer;
		private Buffer inputBufferPowers;
		private Buffer texCoordOutputBuffer;

		/// <summary>
		/// Set by the Mode and PivotFactory setters; read and cleared by ExecuteComputeShader.
		/// </summary>
		private bool updateNeeded;
		/// <summary>
		/// Base of the powers table and of the precomputed rotation offsets, so changing it needs a
		/// buffer rebuild.
		/// </summary>
		private int mode = 4;
		private int maxTiles;
		private IPivotFactory pivotFactory = new ExponentialPivotFactory();
		public Buffer VertexOutputBuffer { get { return vertexOutputBuffer; } }
		public Buffer TexCoordOutputBuffer { get { return texCoordOutputBuffer; } }

		public IPivotFactory PivotFactory {
			get { return pivotFactory; }
			set {
				pivotFactory = value;
				updateNeeded = true;
			}
		}
		public int Mode {
			get { return mode; }
			set { 
				mode = value;
				updateNeeded = true;
			}
		}

		public int MaxTiles { get { return maxTiles; } }

		/// <summary>
		/// Thread-group counts for Dispatch; they also fix the output capacity and are sent to the
		/// shader on every run.
		/// </summary>
		private int csGroupsX = 16;
		private int csGroupsY = 16;

		public ComputeShaderContextBackup(Device device, int csGroupsX, int csGroupsY) {
			this.csGroupsX = csGroupsX;
			this.csGroupsY = csGroupsY;
			
			this.device = device;

			ShaderBytecode cr = ShaderBytecode.CompileFromFile(shaderPath, "main", "cs_5_0", ShaderFlags.OptimizationLevel3, EffectFlags.None);
			computeShader = new ComputeShader(device, cr);
			// Capacity is 1024 tiles per thread group, so the default 16 by 16 grid gives 262144
			// tiles.
			maxTiles = 1024 * csGroupsX * csGroupsY;
			
			cr.Dispose();

			// The shader stays bound from here on; ExecuteComputeShader does not bind it again.
			device.ImmediateContext.ComputeShader.Set(computeShader);

			CreateComputeShaderBuffers();
		}


		public ComputeShaderContextBackup(Device device) : this(device, 16, 16) {}

		private void CreateComputeShaderBuffers() {
			// Releases the previous set first, because a rebuild calls this method again.
			DisposeBuffersAndViews();

			BufferDescription buffPowerDesc = new BufferDescription() {
				BindFlags = BindFlags.ConstantBuffer,
				CpuAccessFlags = CpuAccessFlags.Write,
				OptionFlags = ResourceOptionFlags.None,
				SizeInBytes = 32 * 4,
				StructureByteStride = 4,
				Usage = ResourceUsage.Dynamic
			};
			inputBufferPowers = new Buffer(device, buffPowerDesc);
			// WriteDiscard replaces the whole contents. Thirty-two floats of mode^i fill the 128
			// bytes exactly; with mode 4 the table runs 1, 4, 16 and on up to 4^31.
			DataBox box = device.ImmediateContext.MapSubresource(inputBufferPowers, MapMode.WriteDiscard, SlimDX.Direct3D11.MapFlags.None);
			for (int i = 0; i < 32; i++) {
				float power = (float) Math.Pow(mode, i);
				box.Data.Write(power);
			}

			device.ImmediateContext.UnmapSubresource(inputBufferPowers, 0);

			// Holds 32 bytes of per-run constants, of which ExecuteComputeShader writes four ints,
			// 16 bytes.
			BufferDescription constantBufferDescription = new BufferDescription() {
				BindFlags = BindFlags.ConstantBuffer,
				CpuAccessFlags = CpuAccessFlags.Write,
				OptionFlags = ResourceOptionFlags.None,
				SizeInBytes = 8 * 4,
				StructureByteStride = 4,
				Usage = ResourceUsage.Dynamic
			};
			perFrameConstantInputBuffer = new Buffer(device, constantBufferDescription);


			CreateRotationBuffers();


			// Twenty pivots at 8 bytes each make a 160-byte structured buffer, one Vector2 per
			// element.
			const int cellsCount = 20;
			List<Vector2> rotationPivots = new List<Vector2>();
			for (int i = 0; i < cellsCount; i++) {
				rotationPivots.Add(pivotFactory.FindPivot(i));
			}
			
			int pivotBufferSize = rotationPivots.Count * 4 * 2;

			BufferDescription pivotBufferDescription = new BufferDescription() {
				BindFlags = BindFlags.ShaderResource,
				OptionFlags = ResourceOptionFlags.StructuredBuffer,
				SizeInBytes = pivotBufferSize,
				StructureByteStride = 8,
				Usage = ResourceUsage.Default
			};

			ShaderResourceViewDescription pivotResourceViewDescription = new ShaderResourceViewDescription() {
				ElementCount = rotationPivots.Count,
				Format = Format.Unknown,
				Dimension = ShaderResourceViewDimension.Buffer,
				ElementWidth = rotationPivots.Count
			};

			// Direct3D copies the initial data when it creates the buffer, so the stream can be
			// disposed right after the buffer exists.
			DataStream pivotDataStream = new DataStream(rotationPivots.ToArray(), true, false);
			pivotDataStream.Position = 0;
			pivotInputBuffer = new Buffer(device, pivotDataStream, pivotBufferDescription);
			pivotInputView = new ShaderResourceView(device, pivotInputBuffer, pivotResourceViewDescription);
			pivotDataStream.Dispose();


			// Two floats per vertex and six vertices per tile: the default 262144 tiles need
			// 12582912 bytes. The texture-coordinate buffer uses the same size.
			int vertexBufferSize = sizeof(float) * maxTiles * 6 * 2;

			BufferDescription vertexBufferDescription = new BufferDescription() {
				BindFlags = BindFlags.UnorderedAccess | BindFlags.ShaderResource,
				OptionFlags = ResourceOptionFlags.StructuredBuffer,
				SizeInBytes = vertexBufferSize,
				StructureByteStride = sizeof(float) * 2,
				Usage = ResourceUsage.Default
			};
			vertexOutputBuffer = new Buffer(device, vertexBufferDescription);

			UnorderedAccessViewDescription vertexResourceViewDescription = new UnorderedAccessViewDescription() {
				ElementCount = maxTiles * 6,
				Format = Format.Unknown,
				Dimension = UnorderedAccessViewDimension.Buffer
			};
			vertexOutputView = new UnorderedAccessView(device, vertexOutputBuffer, vertexResourceViewDescription);



			BufferDescription texCoordBufferDescription = new BufferDescription() {
				BindFlags = BindFlags.UnorderedAccess | BindFlags.ShaderResource,
				OptionFlags = ResourceOptionFlags.StructuredBuffer,
				SizeInBytes = vertexBufferSize,
				StructureByteStride = sizeof(float) * 2,
				Usage = ResourceUsage.Default
			};
			texCoordOutputBuffer = new Buffer(device, texCoordBufferDescription);

			UnorderedAccessViewDescription texCoordResourceViewDescription = new UnorderedAccessViewDescription() {
				ElementCount = maxTiles * 6,
				Format = Format.Unknown,
				Dimension = UnorderedAccessViewDimension.Buffer
			};
			texCoordOutputView = new UnorderedAccessView(device, texCoordOutputBuffer, texCoordResourceViewDescription);


			// Register slots the shader sees: t0 pivots, t1 rotation offsets (bound in
			// CreateRotationBuffers), u0 vertices, u1 texture coordinates, b0 per-run constants,
			// b1 powers.
			device.ImmediateContext.ComputeShader.SetShaderResource(pivotInputView, 0);
			device.ImmediateContext.ComputeShader.SetUnorderedAccessView(vertexOutputView, 0);
			device.ImmediateContext.ComputeShader.SetUnorderedAccessView(texCoordOutputView, 1);
			device.ImmediateContext.ComputeShader.SetConstantBuffer(perFrameConstantInputBuffer, 0);
			device.ImmediateContext.ComputeShader.SetConstantBuffer(inputBufferPowers, 1);
		}

		/// <summary>
		/// Public, so the offset table can be refreshed on its own; it releases its own buffer and
		/// view first and binds the new view to slot t1.
		/// </summary>
		public void CreateRotationBuffers() {
			if(coordinateInputBuffer != null) {
				coordinateInputBuffer.Dispose();
			}
			if (coordinateInputView != null) {
				coordinateInputView.Dispose();
			}
			// The offsets depend only on mode; the buffer stores each one as an 8-byte Vector2.
			Vector2[] preRenderedOffsets = TileCoordinateGenerator.PrecomputeRotationCoordinates(mode);
			int coordinatesBufferSize = preRenderedOffsets.Length * 4 * 2;

			BufferDescription coordinateBufferDescription = new BufferDescription() {
				BindFlags = BindFlags.ShaderResource,
				OptionFlags = ResourceOptionFlags.StructuredBuffer,
				SizeInBytes = coordinatesBufferSize,
				StructureByteStride = 8,
				Usage = ResourceUsage.Default
			};
			ShaderResourceViewDescription coordinateResourceViewDescription = new ShaderResourceViewDescription() {
				ElementCount = preRenderedOffsets.Length,
				Format = Format.Unknown,
				Dimension = ShaderResourceViewDimension.Buffer,
				ElementWidth = preRenderedOffsets.Length
			};
			DataStream coordinateDataStream = new DataStream(preRenderedOffsets, true, false);
			coordinateInputBuffer = new Buffer(device, coordinateDataStream, coordinateBufferDescription);
			coordinateInputView = new ShaderResourceView(device, coordinateInputBuffer, coordinateResourceViewDescription);
			device.ImmediateContext.ComputeShader.SetShaderResource(coordinateInputView, 1);
			coordinateDataStream.Position = 0;
			coordinateDataStream.Dispose();
		}

		/// <summary>
		/// The rebuild comes before mapping the constants because it replaces
		/// perFrameConstantInputBuffer. The four ints go in this order: run index, mode, then the
		/// two group counts. The dispatch launches csGroupsX by csGroupsY groups in a single layer.
		/// </summary>
		public void ExecuteComputeShader(int run) {
			if (updateNeeded) {
				CreateComputeShaderBuffers();
				updateNeeded = false;
			}

			DataBox box = device.ImmediateContext.MapSubresource(perFrameConstantInputBuffer, MapMode.WriteDiscard, MapFlags.None);
			box.Data.Write(run);
			box.Data.Write(mode);
			box.Data.Write(csGroupsX);
			box.Data.Write(csGroupsY);
			device.ImmediateContext.UnmapSubresource(perFrameConstantInputBuffer, 0);

			device.ImmediateContext.Dispatch(csGroupsX, csGroupsY, 1);
		}

		public void Dispose() {
			computeShader.Dispose();
			DisposeBuffersAndViews();
		}

		/// <summary>
		/// Each field is null-checked because the first call, from the constructor's buffer setup,
		/// comes before anything has been created.
		/// </summary>
		private void DisposeBuffersAndViews() {
			if (vertexOutputView != null) {
				vertexOutputView.Dispose();
			}
			if (vertexOutputBuffer != null) {
				vertexOutputBuffer.Dispose();
			}
			if (pivotInputView != null) {
				pivotInputView.Dispose();
			}
			if (pivotInputBuffer != null) {
				pivotInputBuffer.Dispose();
			}
			if (coordinateInputView != null) {
				coordinateInputView.Dispose();
			}
			if (coordinateInputBuffer != null) {
				coordinateInputBuffer.Dispose();
			}
			if (texCoordOutputView != null) {
				texCoordOutputView.Dispose();
			}
			if (texCoordOutputBuffer != null) {
				texCoordOutputBuffer.Dispose();
			}
			if (perFrameConstantInputBuffer != null) {
				perFrameConstantInputBuffer.Dispose();
			}
			if (inputBufferPowers != null) {
				inputBufferPowers.Dispose();
			}
		}
	}
}
