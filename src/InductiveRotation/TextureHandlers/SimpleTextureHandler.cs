/*
 * Loads an image into a GPU texture, binds it to the effect's triangleTexture slot, and writes
 * aspect-ratio and alpha settings into the same effect. Each texture load and each aspect-ratio or
 * alpha change raises TextureUpdated so a renderer can redraw. The last stream passed to
 * SetTexture is kept so the texture can be rebuilt later, which the masking subclass relies on.
 */
using GraphicsUtilities.SlimDXUtils;
using SlimDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.IO;
namespace InductiveRotation.TextureHandlers
{
    public class SimpleTextureHandler : ITextureHandler, IDisposable
    {
        public event TextureUpdated TextureUpdated;

        public virtual ShapeType ShapeType
        {
            get
            {
                return shapeType;
            }
            set
            {
                shapeType = value;
            }
        }

        protected Texture2D texture;
        protected ShaderResourceView textureView;
        protected Stream textureStream;
        protected Effect effect;
        protected bool useAlpha = true;
        protected bool useTextureAspectRatio = false;
        protected ShapeType shapeType;
        /// <summary>
        /// Per-shape scale passed on when the texture's aspect ratio is used: hexagon √3/2 ≈ 0.866
        /// and star 2/√3 ≈ 1.155, the same factors TileCoordinateGenerator applies for modes 6 and
        /// 3.
        /// </summary>
        protected Dictionary<ShapeType, float> shapeScaleDict = new Dictionary<ShapeType, float>() {
            { ShapeType.Quad, 1 },
            { ShapeType.Hexagon, (float) (Math.Sqrt(3) / 2) },
            { ShapeType.Star, (float) (2 / Math.Sqrt(3)) }
        };

        public SimpleTextureHandler(Effect effect)
        {
            this.effect = effect;
            SetDefaultTexture();
        }

        public string DefaultTexturePath
        {
            get
            {
                return "resources/images/pivot-default.png";
            }
        }

        public void SetDefaultTexture()
        {
            // The file is copied into memory and closed, leaving a seekable stream that the
            // handler can keep and reread.
            FileStream stream = File.OpenRead(DefaultTexturePath);
            MemoryStream memStream = new MemoryStream();
            stream.CopyTo(memStream);
            stream.Close();
            SetTexture(memStream);
        }

        public virtual void SetTexture(System.IO.Stream textureStream)
        {
            if (textureView != null)
            {
                textureView.Dispose();
            }
            if (texture != null)
            {
                texture.Dispose();
            }
            // The input stream must be seekable: it is rewound before alpha is premultiplied into
            // a temporary copy, and rewound again afterwards so later rereads start at the
            // beginning.
            textureStream.Position = 0;
            MemoryStream stream = SlimDXHelper.PremultiplyAlpha(textureStream);
            stream.Position = 0;
            texture = Texture2D.FromStream(effect.Device, stream, (int)stream.Length);
            textureStream.Position = 0;
            textureView = new ShaderResourceView(effect.Device, texture);
            effect.GetVariableByName("triangleTexture").AsResource().SetResource(textureView);
            // Runs only after the new texture exists because the aspect ratio is read from it;
            // subclasses hook extra work into this call.
            HandleAspectRatioSettings();
            // The caller's stream is kept, not disposed, so ResetTexture and TextureStream depend
            // on it staying open.
            this.textureStream = textureStream;
            stream.Dispose();
            // Raised last so subscribers already see the new texture bound.
            if (TextureUpdated != null)
            {
                TextureUpdated();
            }
        }

        protected virtual void HandleAspectRatioSettings()
        {
            if (useTextureAspectRatio)
            {
                SlimDXHelper.SetTextureAspectRatio(effect, texture, shapeScaleDict[shapeType]);
            }
            else
            {
                SlimDXHelper.ClearTextureAspectRatio(effect);
            }
        }

        public bool UseTextureAspectRatio
        {
            get
            {
                return useTextureAspectRatio;
            }
            set
            {
                // Reapplies the setting and raises TextureUpdated even when the value has not
                // changed.
                useTextureAspectRatio = value;
                HandleAspectRatioSettings();
                if (TextureUpdated != null)
                {
                    TextureUpdated();
                }
            }
        }

        public virtual void Dispose()
        {
            if (textureView != null)
            {
                textureView.Dispose();
            }
            if (texture != null)
            {
                texture.Dispose();
            }
        }

        public System.IO.Stream TextureStream
        {
            get
            {
                return this.textureStream;
            }
        }

        public bool UseAlphaChannel
        {
            get
            {
                return useAlpha;
            }
            set
            {
                useAlpha = value;
                // Written straight into the effect's enableAlpha flag and followed by
                // TextureUpdated, whether or not the value changed.
                effect.GetVariableByName("enableAlpha").AsScalar().Set(value);
                if (TextureUpdated != null)
                {
                    TextureUpdated();
                }
            }
        }
    }
}
