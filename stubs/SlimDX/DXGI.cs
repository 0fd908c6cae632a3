// Part of the SlimDX stand-in (see Math.cs): the DXGI members the project names.
using System;

namespace SlimDX.DXGI
{
    public enum Format { Unknown = 0, R32G32_Float = 16, R8G8B8A8_UNorm = 28, B8G8R8A8_UNorm = 87 }

    public enum SwapChainFlags { None = 0 }

    public enum PresentFlags { None = 0 }

    public struct SampleDescription
    {
        public SampleDescription(int count, int quality) : this()
        {
            this.Count = count;
            this.Quality = quality;
        }

        public int Count { get; set; }
        public int Quality { get; set; }
    }

    /// <summary>
    /// A swap chain presents to a window; the stand-in makes none, so nothing here is reached.
    /// </summary>
    public class SwapChain
    {
        public void ResizeBuffers(int count, int width, int height, Format format, SwapChainFlags flags)
        {
        }

        public void Present(int syncInterval, PresentFlags flags)
        {
        }
    }

    /// <summary>
    /// The DXGI side of a Direct3D 11 resource; with no GPU, its shared handle is zero.
    /// </summary>
    public class Resource : IDisposable
    {
        public Resource(SlimDX.Direct3D11.Resource resource)
        {
        }

        public IntPtr SharedHandle { get { return IntPtr.Zero; } }

        public void Dispose()
        {
        }
    }
}
