/*
 * Adds an optional shape stencil to texture handling. When masking is on and the shape is not a
 * quad, a stencil image for that shape is loaded and bound next to the main texture, and a shader
 * flag turns it on or off. The work hooks into HandleAspectRatioSettings, which the base
 * SetTexture calls, so each texture load and each shape change reloads the mask. Toggling the mask
 * re-runs SetTexture with the stored stream, which also raises TextureUpdated.
 */
using GraphicsUtilities.SlimDXUtils;
using SlimDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.IO;
namespace InductiveRotation.TextureHandlers
{
    public class MaskableTextureHandler: SimpleTextureHandler, ITextureHandler, IDisposable
    {
        private ShaderResourceView maskResourceView;
        private Texture2D maskTexture;

        private bool useMask = false;

        /// <summary>
        /// Stencil files exist only for hexagon and star, and quads never look one up.
        /// </summary>
        Dictionary<ShapeType, String> maskPathDict = new Dictionary<ShapeType,string>() {
            {ShapeType.Hexagon, "resources/images/hexagon-stencil.png"},
            {ShapeType.Star, "resources/images/star-stencil.png"}
        };

        public bool UseShapeMask {
            get {
                return this.useMask;
            }
            set {
                // An unchanged value returns early, so no reload and no TextureUpdated event
                // happen.
                if (this.useMask == value) {
                    return;
                }
                this.useMask = value;
                this.ResetTexture();
            }
        }

        public override ShapeType ShapeType
        {
            get
            {
                return base.ShapeType;
            }
            set
            {
                // Changing the shape reloads or clears the mask and the aspect ratio, but does not
                // raise TextureUpdated.
                base.ShapeType = value;
                this.HandleAspectRatioSettings();
            }

        }

        /// <summary>
        /// The base constructor already loads the default texture through the overridden
        /// SetTexture. Derived field initializers run first, so useMask is false at that point and
        /// the shader flag starts off.
        /// </summary>
        public MaskableTextureHandler(Effect effect): base(effect)
        {

        }

        public override void SetTexture(System.IO.Stream textureStream)
        {
            if (this.maskResourceView != null)
            {
                this.maskResourceView.Dispose();
            }
            if (this.maskTexture != null)
            {
                this.maskTexture.Dispose();
            }
            base.SetTexture(textureStream);
        }
        protected override void HandleAspectRatioSettings()
        {
            this.HandleMaskTexture();
            base.HandleAspectRatioSettings();
        }

        private void HandleMaskTexture()
        {
            // A mask is loaded only for a hexagon or star with masking on. Otherwise only the
            // shader flag is cleared, and any mask loaded earlier stays allocated until the next
            // SetTexture or Dispose.
            if (useMask && shapeType != ShapeType.Quad)
            {
                if (maskResourceView != null)
                {
                    maskResourceView.Dispose();
                }
                if (maskTexture != null)
                {
                    maskTexture.Dispose();
                }
                maskTexture = Texture2D.FromFile(effect.Device, maskPathDict[shapeType]);
                maskResourceView = new ShaderResourceView(effect.Device, maskTexture);
                effect.GetVariableByName("maskTexture").AsResource().SetResource(maskResourceView);
                effect.GetVariableByName("useMaskTexture").AsScalar().Set(true);
            } else
            {
                effect.GetVariableByName("useMaskTexture").AsScalar().Set(false);
            }
        }

        public void ResetTexture()
        {
            SetTexture(textureStream);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (maskResourceView != null)
            {
                maskResourceView.Dispose();
            }
            if (maskTexture != null)
            {
                maskTexture.Dispose();
            }

        }
    }
}
