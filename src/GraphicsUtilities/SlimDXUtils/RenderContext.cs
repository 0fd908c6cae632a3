using System;
using SlimDX.Direct3D11;
using SlimDX.DXGI;

namespace GraphicsUtilities.SlimDXUtils
{
    /// <summary>
    /// The Direct3D 11 device a renderer draws with, and the size of the viewport it draws.
    /// </summary>
    public abstract class RenderContext
    {
        /// <summary>
        /// Occurs when the viewport's size changes.
        /// </summary>
        public event Action ViewportDimensionsChanged;

        public Device Device { get; protected set; }

        /// <summary>
        /// The swap chain presented to a window; null when drawing off screen.
        /// </summary>
        public SwapChain SwapChain { get; protected set; }

        public int Width { get; protected set; }

        public int Height { get; protected set; }

        /// <summary>
        /// Sets the viewport's size and tells the renderers.
        /// </summary>
        public void ResizeDeviceViewport(int width, int height)
        {
            // The size is stored before the event is raised, so handlers read the new values.
            this.Width = width;
            this.Height = height;
            // A null event has no subscribers.
            if (this.ViewportDimensionsChanged != null)
            {
                this.ViewportDimensionsChanged();
            }
        }
    }
}
