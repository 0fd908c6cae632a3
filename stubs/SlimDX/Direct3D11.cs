// Part of the SlimDX stand-in (see Math.cs): Direct3D 11 that draws nothing and keeps what it is handed.
using System;
using System.Collections.Generic;
using System.IO;
using SlimDX.D3DCompiler;
using SlimDX.DXGI;

namespace SlimDX.Direct3D11
{
    public enum DriverType { Hardware }

    [Flags]
    public enum DeviceCreationFlags { None = 0, BgraSupport = 32 }

    [Flags]
    public enum BindFlags { None = 0, VertexBuffer = 1, IndexBuffer = 2, ConstantBuffer = 4, ShaderResource = 8, RenderTarget = 32, UnorderedAccess = 128 }

    [Flags]
    public enum CpuAccessFlags { None = 0, Write = 0x10000, Read = 0x20000 }

    [Flags]
    public enum ResourceOptionFlags { None = 0, Shared = 2, StructuredBuffer = 64 }

    public enum ResourceUsage { Default, Immutable, Dynamic, Staging }

    public enum MapMode { Read = 1, Write, ReadWrite, WriteDiscard, WriteNoOverwrite }

    [Flags]
    public enum MapFlags { None = 0 }

    public enum PrimitiveTopology { Undefined = 0, TriangleList = 4 }

    public enum RenderTargetViewDimension { Unknown = 0, Buffer = 1, Texture2D = 4 }

    public enum ShaderResourceViewDimension { Unknown = 0, Buffer = 1, Texture2D = 4 }

    public enum UnorderedAccessViewDimension { Unknown = 0, Buffer = 1 }

    public class Device : IDisposable
    {
        /// <summary>
        /// The arguments are ignored and no GPU device is made, unlike SlimDX, which creates a
        /// hardware device or throws.
        /// </summary>
        public Device(DriverType driverType, DeviceCreationFlags flags)
        {
            this.ImmediateContext = new DeviceContext();
        }

        public DeviceContext ImmediateContext { get; private set; }

        public void Dispose()
        {
        }
    }

    public abstract class Resource : IDisposable
    {
        /// <summary>
        /// The bytes the resource holds; null for one made with a size only.
        /// </summary>
        public byte[] Data { get; internal set; }

        internal DataStream MappedData { get; set; }

        /// <summary>
        /// Whether Dispose was called, which frees the resource on a GPU.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Always throws in this stub, unlike SlimDX, which returns the swap chain's buffer.
        /// </summary>
        public static T FromSwapChain<T>(SwapChain swapChain, int index) where T : Resource
        {
            throw new NotSupportedException("The SlimDX stand-in has no swap chain.");
        }

        /// <summary>
        /// Only sets IsDisposed in this stub, while SlimDX releases the resource.
        /// </summary>
        public void Dispose()
        {
            this.IsDisposed = true;
        }
    }

    public struct BufferDescription
    {
        public BindFlags BindFlags { get; set; }
        public CpuAccessFlags CpuAccessFlags { get; set; }
        public ResourceOptionFlags OptionFlags { get; set; }
        public int SizeInBytes { get; set; }
        public int StructureByteStride { get; set; }
        public ResourceUsage Usage { get; set; }
    }

    public class Buffer : Resource
    {
        public Buffer(Device device, BufferDescription description)
        {
            this.Description = description;
        }

        /// <summary>
        /// The initial data is kept in Data, cut to SizeInBytes, while SlimDX uploads it to the
        /// GPU.
        /// </summary>
        public Buffer(Device device, DataStream data, BufferDescription description) : this(device, description)
        {
            byte[] bytes = data.ToArray();
            Array.Resize(ref bytes, Math.Min(bytes.Length, description.SizeInBytes));
            this.Data = bytes;
        }

        public BufferDescription Description { get; private set; }
    }

    public struct Texture2DDescription
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int MipLevels { get; set; }
        public int ArraySize { get; set; }
        public Format Format { get; set; }
        public SampleDescription SampleDescription { get; set; }
        public ResourceUsage Usage { get; set; }
        public BindFlags BindFlags { get; set; }
        public CpuAccessFlags CpuAccessFlags { get; set; }
        public ResourceOptionFlags OptionFlags { get; set; }
    }

    public class Texture2D : Resource
    {
        public Texture2D(Device device, Texture2DDescription description)
        {
            this.Description = description;
        }

        public Texture2DDescription Description { get; private set; }

        public static Texture2D FromFile(Device device, string fileName)
        {
            return FromBytes(device, File.ReadAllBytes(fileName));
        }

        public static Texture2D FromStream(Device device, Stream stream, int sizeInBytes)
        {
            byte[] bytes = new byte[sizeInBytes];
            int read = 0;
            while (read < sizeInBytes)
            {
                int count = stream.Read(bytes, read, sizeInBytes - read);
                if (count == 0)
                {
                    throw new EndOfStreamException();
                }
                read += count;
            }
            return FromBytes(device, bytes);
        }

        /// <summary>
        /// Data keeps the encoded file bytes and the format is always R8G8B8A8 at the image's size,
        /// while SlimDX decodes the file into a GPU texture.
        /// </summary>
        private static Texture2D FromBytes(Device device, byte[] bytes)
        {
            using (var image = System.Drawing.Image.FromStream(new MemoryStream(bytes)))
            {
                var description = new Texture2DDescription
                {
                    Width = image.Width,
                    Height = image.Height,
                    MipLevels = 1,
                    ArraySize = 1,
                    Format = Format.R8G8B8A8_UNorm,
                    SampleDescription = new SampleDescription(1, 0),
                    BindFlags = BindFlags.ShaderResource
                };
                return new Texture2D(device, description) { Data = bytes };
            }
        }
    }

    public abstract class ResourceView : IDisposable
    {
        protected ResourceView(Resource resource)
        {
            this.Resource = resource;
        }

        public Resource Resource { get; private set; }

        public void Dispose()
        {
        }
    }

    public struct RenderTargetViewDescription
    {
        public int MipSlice { get; set; }
        public RenderTargetViewDimension Dimension { get; set; }
    }

    public class RenderTargetView : ResourceView
    {
        public RenderTargetView(Device device, Resource resource) : base(resource)
        {
        }

        public RenderTargetView(Device device, Resource resource, RenderTargetViewDescription description) : base(resource)
        {
        }
    }

    public struct ShaderResourceViewDescription
    {
        public int MostDetailedMip { get; set; }
        public int MipLevels { get; set; }
        public int ElementCount { get; set; }
        public int ElementWidth { get; set; }
        public Format Format { get; set; }
        public ShaderResourceViewDimension Dimension { get; set; }
    }

    public class ShaderResourceView : ResourceView
    {
        public ShaderResourceView(Device device, Resource resource) : base(resource)
        {
        }

        public ShaderResourceView(Device device, Resource resource, ShaderResourceViewDescription description) : base(resource)
        {
        }
    }

    public struct UnorderedAccessViewDescription
    {
        public int ElementCount { get; set; }
        public Format Format { get; set; }
        public UnorderedAccessViewDimension Dimension { get; set; }
    }

    public class UnorderedAccessView : ResourceView
    {
        public UnorderedAccessView(Device device, Resource resource, UnorderedAccessViewDescription description) : base(resource)
        {
        }
    }

    public struct VertexBufferBinding
    {
        public VertexBufferBinding(Buffer buffer, int stride, int offset) : this()
        {
            this.Buffer = buffer;
            this.Stride = stride;
            this.Offset = offset;
        }

        public Buffer Buffer { get; set; }
        public int Stride { get; set; }
        public int Offset { get; set; }
    }

    public struct Viewport
    {
        public Viewport(float x, float y, float width, float height) : this(x, y, width, height, 0, 1)
        {
        }

        public Viewport(float x, float y, float width, float height, float minZ, float maxZ) : this()
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
            this.MinZ = minZ;
            this.MaxZ = maxZ;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float MinZ { get; set; }
        public float MaxZ { get; set; }
    }

    public struct InputElement
    {
        public InputElement(string name, int index, Format format, int offset, int slot) : this()
        {
            this.SemanticName = name;
            this.SemanticIndex = index;
            this.Format = format;
            this.AlignedByteOffset = offset;
            this.Slot = slot;
        }

        public string SemanticName { get; set; }
        public int SemanticIndex { get; set; }
        public Format Format { get; set; }
        public int AlignedByteOffset { get; set; }
        public int Slot { get; set; }
    }

    public class InputLayout : IDisposable
    {
        public InputLayout(Device device, ShaderSignature signature, InputElement[] elements)
        {
        }

        public void Dispose()
        {
        }
    }

    public class BlendState : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ComputeShader : IDisposable
    {
        public ComputeShader(Device device, ShaderBytecode bytecode)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A draw call as the stand-in keeps it: what was drawn, and from which vertex buffers.
    /// </summary>
    public class DrawCall
    {
        public int VertexCount { get; internal set; }
        public int StartVertex { get; internal set; }
        public VertexBufferBinding[] VertexBuffers { get; internal set; }
    }

    public class InputAssemblerWrapper
    {
        private VertexBufferBinding[] vertexBuffers = new VertexBufferBinding[0];

        public InputLayout InputLayout { get; set; }
        public PrimitiveTopology PrimitiveTopology { get; set; }

        public void SetVertexBuffers(int firstSlot, params VertexBufferBinding[] bindings)
        {
            if (this.vertexBuffers.Length < firstSlot + bindings.Length)
            {
                Array.Resize(ref this.vertexBuffers, firstSlot + bindings.Length);
            }
            bindings.CopyTo(this.vertexBuffers, firstSlot);
        }

        public VertexBufferBinding[] GetVertexBuffers(int firstSlot, int count)
        {
            var result = new VertexBufferBinding[count];
            Array.Copy(this.vertexBuffers, firstSlot, result, 0, Math.Max(0, Math.Min(count, this.vertexBuffers.Length - firstSlot)));
            return result;
        }
    }

    public class OutputMergerWrapper
    {
        internal RenderTargetView[] Targets = new RenderTargetView[0];

        public BlendState BlendState { get; set; }

        public void SetTargets(params RenderTargetView[] renderTargets)
        {
            this.Targets = renderTargets;
        }
    }

    public class RasterizerWrapper
    {
        /// <summary>
        /// The viewports are ignored in this stub.
        /// </summary>
        public void SetViewports(params Viewport[] viewports)
        {
        }
    }

    public class ComputeShaderWrapper
    {
        /// <summary>
        /// These compute-shader bindings are ignored in this stub, while SlimDX binds them to the
        /// pipeline.
        /// </summary>
        public void Set(ComputeShader shader)
        {
        }

        public void SetShaderResource(ShaderResourceView resourceView, int slot)
        {
        }

        public void SetUnorderedAccessView(UnorderedAccessView unorderedAccessView, int slot)
        {
        }

        public void SetConstantBuffer(Buffer constantBuffer, int slot)
        {
        }
    }

    public class DeviceContext : IDisposable
    {
        internal DeviceContext()
        {
            this.InputAssembler = new InputAssemblerWrapper();
            this.OutputMerger = new OutputMergerWrapper();
            this.Rasterizer = new RasterizerWrapper();
            this.ComputeShader = new ComputeShaderWrapper();
            this.Draws = new Dictionary<RenderTargetView, List<DrawCall>>();
        }

        public InputAssemblerWrapper InputAssembler { get; private set; }
        public OutputMergerWrapper OutputMerger { get; private set; }
        public RasterizerWrapper Rasterizer { get; private set; }
        public ComputeShaderWrapper ComputeShader { get; private set; }

        /// <summary>
        /// For each render target, the draws made on it since it was last cleared.
        /// </summary>
        public Dictionary<RenderTargetView, List<DrawCall>> Draws { get; private set; }

        /// <summary>
        /// The colour is ignored in this stub; clearing only discards the draws recorded for that
        /// target.
        /// </summary>
        public void ClearRenderTargetView(RenderTargetView renderTargetView, Color4 color)
        {
            this.Draws[renderTargetView] = new List<DrawCall>();
        }

        /// <summary>
        /// Nothing is rendered in this stub; each draw is recorded for every bound target, along
        /// with vertex-buffer slots 0 and 1.
        /// </summary>
        public void Draw(int vertexCount, int startVertexLocation)
        {
            foreach (RenderTargetView target in this.OutputMerger.Targets)
            {
                if (!this.Draws.ContainsKey(target))
                {
                    this.Draws[target] = new List<DrawCall>();
                }
                this.Draws[target].Add(new DrawCall
                {
                    VertexCount = vertexCount,
                    StartVertex = startVertexLocation,
                    VertexBuffers = this.InputAssembler.GetVertexBuffers(0, 2)
                });
            }
        }

        /// <summary>
        /// Only the Data bytes are copied in this stub, while SlimDX copies on the GPU.
        /// </summary>
        public void CopyResource(Resource source, Resource destination)
        {
            destination.Data = source.Data == null ? null : (byte[])source.Data.Clone();
        }

        /// <summary>
        /// Only buffers can be mapped in this stub, and each map gives a new stream of SizeInBytes
        /// rather than the resource's contents, which SlimDX returns when mapping for reading.
        /// </summary>
        public DataBox MapSubresource(Resource resource, MapMode mode, MapFlags flags)
        {
            var buffer = (Buffer)resource;
            resource.MappedData = new DataStream(buffer.Description.SizeInBytes, true, true);
            return new DataBox(resource.MappedData);
        }

        /// <summary>
        /// The bytes written while mapped become the resource's Data.
        /// </summary>
        public void UnmapSubresource(Resource resource, int subresource)
        {
            resource.Data = resource.MappedData.ToArray();
            resource.MappedData = null;
        }

        public void Dispatch(int threadGroupCountX, int threadGroupCountY, int threadGroupCountZ)
        {
            // The compute shader runs on a GPU only.
        }

        public void Flush()
        {
        }

        public void Dispose()
        {
        }
    }

    public class EffectVariable
    {
        internal object Value;

        public EffectMatrixVariable AsMatrix()
        {
            return new EffectMatrixVariable(this);
        }

        public EffectResourceVariable AsResource()
        {
            return new EffectResourceVariable(this);
        }

        public EffectScalarVariable AsScalar()
        {
            return new EffectScalarVariable(this);
        }

        public EffectVectorVariable AsVector()
        {
            return new EffectVectorVariable(this);
        }
    }

    /// <summary>
    /// A typed view of an effect variable: each view reads and writes the variable's one value.
    /// </summary>
    public abstract class EffectVariableView
    {
        protected readonly EffectVariable variable;

        internal EffectVariableView(EffectVariable variable)
        {
            this.variable = variable;
        }
    }

    public class EffectMatrixVariable : EffectVariableView
    {
        internal EffectMatrixVariable(EffectVariable variable) : base(variable)
        {
        }

        public void SetMatrix(Matrix matrix)
        {
            this.variable.Value = matrix;
        }

        public Matrix GetMatrix()
        {
            return this.variable.Value == null ? new Matrix() : (Matrix)this.variable.Value;
        }
    }

    public class EffectResourceVariable : EffectVariableView
    {
        internal EffectResourceVariable(EffectVariable variable) : base(variable)
        {
        }

        public void SetResource(ShaderResourceView view)
        {
            this.variable.Value = view;
        }

        public ShaderResourceView GetResource()
        {
            return this.variable.Value as ShaderResourceView;
        }
    }

    public class EffectScalarVariable : EffectVariableView
    {
        internal EffectScalarVariable(EffectVariable variable) : base(variable)
        {
        }

        public void Set(bool value)
        {
            this.variable.Value = value;
        }

        public bool GetBool()
        {
            return this.variable.Value is bool && (bool)this.variable.Value;
        }
    }

    public class EffectVectorVariable : EffectVariableView
    {
        internal EffectVectorVariable(EffectVariable variable) : base(variable)
        {
        }

        /// <summary>
        /// Stored as a Vector4 whose Z and W are zero.
        /// </summary>
        public void Set(Vector2 value)
        {
            this.variable.Value = new Vector4(value.X, value.Y, 0, 0);
        }

        public Vector4 GetVector()
        {
            return this.variable.Value == null ? new Vector4() : (Vector4)this.variable.Value;
        }
    }

    public struct EffectPassDescription
    {
        public ShaderSignature Signature { get; internal set; }
    }

    public class EffectPass
    {
        internal EffectPass(ShaderBytecode bytecode)
        {
            this.Description = new EffectPassDescription { Signature = new ShaderSignature(bytecode) };
        }

        public EffectPassDescription Description { get; private set; }

        /// <summary>
        /// Does nothing in this stub, while SlimDX binds the pass's shaders and state.
        /// </summary>
        public void Apply(DeviceContext context)
        {
        }
    }

    public class EffectTechnique
    {
        private readonly ShaderBytecode bytecode;
        private readonly Dictionary<int, EffectPass> passes = new Dictionary<int, EffectPass>();

        internal EffectTechnique(ShaderBytecode bytecode)
        {
            this.bytecode = bytecode;
        }

        public EffectPass GetPassByIndex(int index)
        {
            if (!this.passes.ContainsKey(index))
            {
                this.passes[index] = new EffectPass(this.bytecode);
            }
            return this.passes[index];
        }
    }

    public class Effect : IDisposable
    {
        private readonly ShaderBytecode bytecode;
        private readonly Dictionary<string, EffectVariable> variables = new Dictionary<string, EffectVariable>();
        private readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        public Effect(Device device, ShaderBytecode data)
        {
            this.Device = device;
            this.bytecode = data;
        }

        public Device Device { get; private set; }

        /// <summary>
        /// Any name gives a variable, created on first request, while SlimDX returns an invalid
        /// variable for a name the effect lacks.
        /// </summary>
        public EffectVariable GetVariableByName(string name)
        {
            if (!this.variables.ContainsKey(name))
            {
                this.variables[name] = new EffectVariable();
            }
            return this.variables[name];
        }

        public EffectTechnique GetTechniqueByName(string name)
        {
            if (!this.techniques.ContainsKey(name))
            {
                this.techniques[name] = new EffectTechnique(this.bytecode);
            }
            return this.techniques[name];
        }

        /// <summary>
        /// Index n is looked up as the name "#n", so it shares the by-name table.
        /// </summary>
        public EffectTechnique GetTechniqueByIndex(int index)
        {
            return this.GetTechniqueByName("#" + index);
        }

        public void Dispose()
        {
        }
    }
}
