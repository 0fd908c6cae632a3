// Part of the SlimDX stand-in (see Math.cs): the Direct3D 9Ex members that D3DImageSlimDX calls to hand a
// Direct3D 11 texture to WPF. Nothing is shared here: handles and pointers are zero.
using System;

namespace SlimDX.Direct3D9
{
    public enum DeviceType { Hardware = 1 }

    [Flags]
    public enum CreateFlags { None = 0, FpuPreserve = 0x2, Multithreaded = 0x4, HardwareVertexProcessing = 0x40 }

    public enum SwapEffect { Discard = 1 }

    public enum PresentInterval { Default = 0 }

    public enum Usage { None = 0, RenderTarget = 1 }

    public enum Format { A8R8G8B8 = 21 }

    public enum Pool { Default = 0 }

    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public PresentInterval PresentationInterval { get; set; }
    }

    public class Direct3DEx : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class DeviceEx : IDisposable
    {
        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
        }

        public void Dispose()
        {
        }
    }

    public class Surface : IDisposable
    {
        public IntPtr ComPointer { get { return IntPtr.Zero; } }

        public void Dispose()
        {
        }
    }

    public class Texture : IDisposable
    {
        /// <summary>
        /// Allocates nothing and leaves sharedHandle as passed, where SlimDX creates the texture,
        /// or opens the shared one that a non-zero handle names.
        /// </summary>
        public Texture(DeviceEx device, int width, int height, int levelCount, Usage usage, Format format, Pool pool, ref IntPtr sharedHandle)
        {
        }

        public Surface GetSurfaceLevel(int level)
        {
            return new Surface();
        }

        public void Dispose()
        {
        }
    }
}
