using SlimDX.Direct3D11;

namespace GraphicsUtilities.SlimDXUtils
{
    /// <summary>
    /// The off-screen render context: a Direct3D 11 device without a swap chain.
    /// </summary>
    public class DeviceContext : RenderContext
    {
        public DeviceContext(int width, int height)
        {
            // BgraSupport lets the device use the B8G8R8A8 format of the shared back buffer.
            this.Device = new Device(DriverType.Hardware, DeviceCreationFlags.BgraSupport);
            this.Width = width;
            this.Height = height;
        }
    }
}
