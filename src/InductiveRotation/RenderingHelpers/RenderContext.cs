/*
 * Holds the active pattern renderer and the device context it draws with, and raises
 * RenderStatusChanged when asked.
 */
using System;
using InductiveRotation.PatternRenderers.AbstractRenderers;

namespace InductiveRotation.RenderingHelpers {
    public class RenderContext {

        public event Action RenderStatusChanged;

        private PatternRenderer currentRenderer;
        public PatternRenderer Renderer {
            get { return currentRenderer; }
            set { currentRenderer = value; }
        }

        public void InvokeRenderStatusChanged() {
            // Raising the event with no subscribers does nothing, because of the null check.
            if (RenderStatusChanged != null) RenderStatusChanged();
        }

        private GraphicsUtilities.SlimDXUtils.RenderContext deviceContext;
        public GraphicsUtilities.SlimDXUtils.RenderContext DeviceContext {
            get { return deviceContext; }
            set { deviceContext = value; }
        }

    }
}
