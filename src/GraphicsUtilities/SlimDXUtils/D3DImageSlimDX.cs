/*
 * Shows a Direct3D 11 texture in WPF by opening its shared handle as a Direct3D 9 texture on a
 * Direct3D 9Ex device that all instances share through static fields. The first constructor
 * creates that device, each constructor adds to activeClients, and the Dispose that brings the
 * count back to zero releases it. SetBackBufferSlimDX swaps the shown texture under Lock, and
 * InvalidateD3DImage must be called after each drawing so that WPF copies the new pixels.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using SlimDX.Direct3D11;
using SlimDX.Direct3D9;
using Format = SlimDX.Direct3D9.Format;
using Usage = SlimDX.Direct3D9.Usage;

namespace GraphicsUtilities.SlimDXUtils
{
    /// <summary>
    /// A WPF D3DImage that shows a renderer's Direct3D 11 back buffer. A D3DImage takes a Direct3D 9 surface,
    /// so the shared texture is opened on a Direct3D 9Ex device, which all images share.
    /// </summary>
    public class D3DImageSlimDX : D3DImage, IDisposable
    {
        /// <summary>
        /// Live instances; the shared device exists while this is above zero.
        /// </summary>
        private static int activeClients;
        private static Direct3DEx direct3D;
        private static DeviceEx device;

        private Texture sharedTexture;

        public D3DImageSlimDX()
        {
            // Only the first instance creates the Direct3D 9Ex objects; later ones reuse them.
            if (activeClients == 0)
            {
                direct3D = new Direct3DEx();
                var presentParameters = new PresentParameters
                {
                    Windowed = true,
                    SwapEffect = SwapEffect.Discard,
                    DeviceWindowHandle = GetDesktopWindow(),
                    PresentationInterval = PresentInterval.Default
                };
                // FpuPreserve keeps Direct3D from changing the thread's floating-point precision,
                // and Multithreaded lets the device be used from more than one thread.
                device = new DeviceEx(direct3D, 0, DeviceType.Hardware, IntPtr.Zero,
                    CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded | CreateFlags.FpuPreserve, presentParameters);
            }
            activeClients++;
        }

        /// <summary>
        /// Shows the texture, which must have been created shared (SlimDXHelper.CreateBackBufferTexture); null shows nothing.
        /// </summary>
        public void SetBackBufferSlimDX(Texture2D texture)
        {
            // The previous Direct3D 9 texture is released first, so each image holds at most one.
            if (this.sharedTexture != null)
            {
                this.sharedTexture.Dispose();
                this.sharedTexture = null;
            }

            this.Lock();
            if (texture == null)
            {
                // A zero pointer detaches the back buffer, so the image shows nothing.
                this.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
            }
            else
            {
                IntPtr handle;
                using (var resource = new SlimDX.DXGI.Resource(texture))
                {
                    handle = resource.SharedHandle;
                }
                // The texture is opened on the same memory as the Direct3D 11 one; A8R8G8B8 has
                // the same byte order as the B8G8R8A8 format used by CreateBackBufferTexture.
                this.sharedTexture = new Texture(device, texture.Description.Width, texture.Description.Height, 1,
                    Usage.RenderTarget, Format.A8R8G8B8, Pool.Default, ref handle);
                using (Surface surface = this.sharedTexture.GetSurfaceLevel(0))
                {
                    this.SetBackBuffer(D3DResourceType.IDirect3DSurface9, surface.ComPointer);
                }
            }
            this.Unlock();
        }

        /// <summary>
        /// Tells WPF that the back buffer has been drawn again.
        /// </summary>
        public void InvalidateD3DImage()
        {
            // With no texture set there is nothing to copy, so no dirty rectangle is added.
            if (this.sharedTexture != null)
            {
                this.Lock();
                this.AddDirtyRect(new Int32Rect(0, 0, this.PixelWidth, this.PixelHeight));
                this.Unlock();
            }
        }

        public void Dispose()
        {
            // This instance's texture is released before the count drops.
            this.SetBackBufferSlimDX(null);
            activeClients--;
            // The last instance disposed releases the shared device, and a later constructor
            // creates a new one.
            if (activeClients == 0)
            {
                device.Dispose();
                direct3D.Dispose();
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();
    }
}
