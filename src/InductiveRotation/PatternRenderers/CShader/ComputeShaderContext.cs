/*
 * Drives a Direct3D 11 compute shader that fills two GPU structured buffers with per-tile vertex
 * positions and texture coordinates. The constructor compiles the shader from an HLSL file, binds
 * it to the immediate context and builds every input and output buffer. CreateComputeShaderBuffers
 * disposes and recreates all of them and rebinds them to fixed compute-stage slots. Changing Mode
 * or PivotFactory only sets a dirty flag, so the rebuild happens at the start of the next
 * ExecuteComputeShader, which then writes the per-frame constants and dispatches a grid of thread
 * groups. VertexOutputBuffer and TexCoordOutputBuffer are replaced on each rebuild, so references
 * fetched earlier point at disposed buffers.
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
using Resource = SlimDX.Direct3D11.Resource;

namespace InductiveRotation.PatternRenderers.CShader {
    class ComputeShaderContext: IDisposable {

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
        /// Set by the Mode and PivotFactory setters and cleared in ExecuteComputeShader once the
        /// buffers have been rebuilt, so several changes in a row cost one rebuild.
        /// </summary>
        private bool updateNeeded;
        /// <summary>
        /// Capacity of both output buffers in tiles, fixed in the constructor from the group counts
        /// and never recomputed by a rebuild.
        /// </summary>
        private int maxTiles;

        /// <summary>
        /// A relative path, so it resolves against the process working directory when the
        /// constructor compiles it.
        /// </summary>
        private string shaderPath = @"resources/shader/ComputeShader.hlsl";

        /// <summary>
        /// Base used for the power table and passed to the coordinate generator, so changing it
        /// needs a full buffer rebuild.
        /// </summary>
        private int mode = 4;
        private IPivotFactory pivotFactory = new ExponentialPivotFactory();
        
        /// <summary>
        /// Thread-group counts for Dispatch; they are also written into the per-frame constants so
        /// the shader sees the grid size.
        /// </summary>
        private int csGroupsX = 16;
        private int csGroupsY = 16;

        public Buffer VertexOutputBuffer {
            get { return vertexOutputBuffer; }
        }
        public Buffer TexCoordOutputBuffer {
            get { return texCoordOutputBuffer; }
        }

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
        public int MaxTiles 
        {
            get { return maxTiles; }
        }

        /// <summary>
        /// The order matters: the shader must exist before maxTiles is set, and maxTiles must be
        /// set before CreateComputeShaderBuffers sizes the output buffers from it.
        /// </summary>
        public ComputeShaderContext(Device device, int csGroupsX, int csGroupsY) {
            this.csGroupsX = csGroupsX;
            this.csGroupsY = csGroupsY;
            this.device = device;

            ShaderBytecode byteCode = ShaderBytecode.CompileFromFile(shaderPath, "main", "cs_5_0",
                                                                     ShaderFlags.OptimizationLevel3, EffectFlags.None);
            computeShader = new ComputeShader(device, byteCode);
            // With the default 16 x 16 groups this gives 1024 * 256 = 262144 tiles.
            maxTiles = 1024 * csGroupsX * csGroupsY;
            byteCode.Dispose();

            // The compute shader is bound only here, so later dispatches rely on nothing else
            // rebinding the compute stage of this immediate context.
            device.ImmediateContext.ComputeShader.Set(computeShader);

            CreateComputeShaderBuffers();
        }

        public ComputeShaderContext(Device device): this(device, 16, 16){}

        private void CreateComputeShaderBuffers() {
            // Releases everything from a previous build first, because a Mode or PivotFactory
            // change reaches this method through ExecuteComputeShader.
            DisposeBuffersAndViews();

            //POW constant buffer
            BufferDescription constantBufferPower = new BufferDescription {
                BindFlags = BindFlags.ConstantBuffer,
                CpuAccessFlags = CpuAccessFlags.Write,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = 128,
                StructureByteStride = sizeof(float),
                Usage = ResourceUsage.Dynamic
            };

            // 128 bytes hold the 32 floats written below; constant buffer sizes must be multiples
            // of 16 bytes.
            inputBufferPowers = new Buffer(device, constantBufferPower);
            // WriteDiscard hands back fresh memory, so all 32 values are rewritten on every
            // rebuild.
            var powerSubResource = device.ImmediateContext.MapSubresource(inputBufferPowers, MapMode.WriteDiscard, MapFlags.None);

            // Table of mode^i for i = 0..31; with mode 4 it holds 1, 4, 16, ... up to 4^31, which
            // a float stores exactly because it is a power of two.
            for (int i = 0; i < 32; i++) {
                float power = (float)Math.Pow(mode, i);
                powerSubResource.Data.Write(power);
            }
            device.ImmediateContext.UnmapSubresource(inputBufferPowers, 0);

            //Per frame constant buffer
            BufferDescription constantBufferPerFrame = new BufferDescription {
                BindFlags = BindFlags.ConstantBuffer,
                CpuAccessFlags = CpuAccessFlags.Write,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = 32,
                StructureByteStride = sizeof(float),
                Usage = ResourceUsage.Dynamic
            };

            // Only 16 of the 32 bytes are filled per frame (four ints); its contents are written
            // in ExecuteComputeShader, not here.
            perFrameConstantInputBuffer = new Buffer(device, constantBufferPerFrame);

            //Pivots/coordinates
            CreateRotationBuffers();

            // Only the first 20 pivots from the factory are uploaded, giving a 160-byte buffer of
            // 8-byte Vector2 elements.
            int pivotsToComputeMax = 20;
            List <Vector2> pivots = new List<Vector2>();
            for (int i = 0; i < pivotsToComputeMax; i++) {
                pivots.Add(pivotFactory.FindPivot(i));
            }

            int pivotBufferByteSize = pivots.Count*sizeof (float)*2;
            BufferDescription pivotInputBufferDescription = new BufferDescription {
                BindFlags = BindFlags.ShaderResource,
                OptionFlags = ResourceOptionFlags.StructuredBuffer,
                SizeInBytes = pivotBufferByteSize,
                StructureByteStride = 8,
                Usage = ResourceUsage.Default
            };

            ShaderResourceViewDescription pivotInputViewDescription = new ShaderResourceViewDescription {
                ElementCount = pivots.Count,
                Format = Format.Unknown,
                Dimension = ShaderResourceViewDimension.Buffer,
                ElementWidth = pivots.Count
            };

            // The stream wraps the pivot array read-only and is disposed once the buffer has taken
            // its initial data.
            var pivotInputStream = new DataStream(pivots.ToArray(), true, false);
            pivotInputStream.Position = 0;
            pivotInputBuffer = new Buffer(device, pivotInputStream, pivotInputBufferDescription);
            pivotInputView = new ShaderResourceView(device, pivotInputBuffer, pivotInputViewDescription);
            pivotInputStream.Dispose();

            //vertex output buffer
            int outputBufferByteSize = sizeof(float) * 2 * maxTiles * 6; //2 (32bit) elements per vertex and 6 vertices per tile
            // Bound for unordered access so the shader can write it and as a shader resource so it
            // can later be read; at 16 x 16 groups it takes 262144 * 48 = 12582912 bytes.
            BufferDescription bufferOutputDescription = new BufferDescription {
                BindFlags = BindFlags.UnorderedAccess | BindFlags.ShaderResource,
                OptionFlags = ResourceOptionFlags.StructuredBuffer,
                SizeInBytes = outputBufferByteSize,
                StructureByteStride = sizeof(float) * 2,
                Usage = ResourceUsage.Default
            };
            vertexOutputBuffer = new Buffer(device, bufferOutputDescription);

            // One element per vertex, six per tile, matching the 8-byte stride above.
            UnorderedAccessViewDescription outputViewDescription = new UnorderedAccessViewDescription {
                ElementCount = maxTiles*6,
                Format = Format.Unknown,
                Dimension = UnorderedAccessViewDimension.Buffer
            };
            vertexOutputView = new UnorderedAccessView(device, vertexOutputBuffer, outputViewDescription);

            //tex coords
            BufferDescription texCoordOutputBufferDescription = new BufferDescription {
                BindFlags = BindFlags.UnorderedAccess | BindFlags.ShaderResource,
                OptionFlags = ResourceOptionFlags.StructuredBuffer,
                SizeInBytes = outputBufferByteSize,
                StructureByteStride = sizeof(float) * 2,
                Usage = ResourceUsage.Default
            };
            texCoordOutputBuffer = new Buffer(device, texCoordOutputBufferDescription);

            UnorderedAccessViewDescription texCoordOutputViewDescription = new UnorderedAccessViewDescription {
                ElementCount = maxTiles * 6,
                Format = Format.Unknown,
                Dimension = UnorderedAccessViewDimension.Buffer
            };
            texCoordOutputView = new UnorderedAccessView(device, texCoordOutputBuffer, texCoordOutputViewDescription);

            // Slot layout: t0 pivots, t1 rotation coordinates (bound in CreateRotationBuffers), u0
            // vertices, u1 texture coordinates.
            device.ImmediateContext.ComputeShader.SetShaderResource(pivotInputView, 0);
            device.ImmediateContext.ComputeShader.SetUnorderedAccessView(vertexOutputView, 0);
            device.ImmediateContext.ComputeShader.SetUnorderedAccessView(texCoordOutputView, 1);

            // b0 receives the per-frame values and b1 the power table.
            device.ImmediateContext.ComputeShader.SetConstantBuffer(perFrameConstantInputBuffer, 0);
            device.ImmediateContext.ComputeShader.SetConstantBuffer(inputBufferPowers, 1);
        }

        /// <summary>
        /// Rebuilds only the rotation-coordinate input for the current mode and binds it to slot
        /// t1, leaving the other buffers as they are.
        /// </summary>
        public void CreateRotationBuffers() {
            if (coordinateInputBuffer != null) {
                coordinateInputBuffer.Dispose();
            }
            if (coordinateInputView != null) {
                coordinateInputView.Dispose();
            }

            // The array length sets both the buffer size and the view element count, so the shader
            // sees exactly as many coordinates as were generated.
            Vector2[] coordinates = TileCoordinateGenerator.PrecomputeRotationCoordinates(mode);
            int coordBufferByteSize = coordinates.Length * sizeof(float) * 2;
            BufferDescription coordinateInputBufferDescription = new BufferDescription {
                BindFlags = BindFlags.ShaderResource,
                OptionFlags = ResourceOptionFlags.StructuredBuffer,
                SizeInBytes = coordBufferByteSize,
                StructureByteStride = 2*sizeof (float),
                Usage = ResourceUsage.Default
            };

            ShaderResourceViewDescription coordinateInputViewDescription = new ShaderResourceViewDescription {
                ElementCount = coordinates.Length,
                Format = Format.Unknown,
                Dimension = ShaderResourceViewDimension.Buffer,
                ElementWidth = coordinates.Length
            };

            var coordinateInputStream = new DataStream(coordinates, true, false);
            coordinateInputBuffer = new Buffer(device, coordinateInputStream, coordinateInputBufferDescription);
            coordinateInputView = new ShaderResourceView(device, coordinateInputBuffer, coordinateInputViewDescription);

            device.ImmediateContext.ComputeShader.SetShaderResource(coordinateInputView, 1);

            coordinateInputStream.Position = 0;
            coordinateInputStream.Dispose();
        }

        /// <summary>
        /// run is forwarded unchanged to the shader as the first per-frame constant.
        /// </summary>
        public void ExecuteComputeShader(int run) {

            if (updateNeeded) {
                CreateComputeShaderBuffers();
                updateNeeded = false;
            }

            var constBufferData = device.ImmediateContext.MapSubresource(perFrameConstantInputBuffer, MapMode.WriteDiscard, MapFlags.None); //write only, drop previous data

            // Four 4-byte ints in the order run, mode, csGroupsX, csGroupsY; this order must match
            // the constant buffer layout the shader declares at b0.
            constBufferData.Data.Write(run);
            constBufferData.Data.Write(mode);
            constBufferData.Data.Write(csGroupsX);
            constBufferData.Data.Write(csGroupsY);
            device.ImmediateContext.UnmapSubresource(perFrameConstantInputBuffer, 0);

            // Launches csGroupsX * csGroupsY * 1 thread groups against the buffers bound to the
            // compute stage.
            device.ImmediateContext.Dispatch(csGroupsX, csGroupsY, 1);
        }

        /// <summary>
        /// The shader and all buffers and views are released; the device passed to the constructor
        /// is not disposed here.
        /// </summary>
        public void Dispose() {
            computeShader.Dispose();
            DisposeBuffersAndViews();
        }

        /// <summary>
        /// Each field is checked for null so this also runs before the first build, when nothing
        /// has been created yet.
        /// </summary>
        private void DisposeBuffersAndViews() {
            if (vertexOutputView != null) vertexOutputView.Dispose();
            if (vertexOutputBuffer != null) vertexOutputBuffer.Dispose();
            if (pivotInputView != null) pivotInputView.Dispose();
            if (pivotInputBuffer != null) pivotInputBuffer.Dispose();
            if (coordinateInputView != null) coordinateInputView.Dispose();
            if (coordinateInputBuffer != null) coordinateInputBuffer.Dispose();
            if (texCoordOutputView != null) texCoordOutputView.Dispose();
            if (texCoordOutputBuffer != null) texCoordOutputBuffer.Dispose();
            if (perFrameConstantInputBuffer != null) perFrameConstantInputBuffer.Dispose();
            if (inputBufferPowers != null) inputBufferPowers.Dispose();
        }

    }
}
