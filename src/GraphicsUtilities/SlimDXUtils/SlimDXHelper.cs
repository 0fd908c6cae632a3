using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SlimDX;
using SlimDX.Direct3D11;
using SlimDX.DXGI;
using Device = SlimDX.Direct3D11.Device;

namespace GraphicsUtilities.SlimDXUtils
{
    public static class SlimDXHelper
    {
        /// <summary>
        /// The effect variable by which the shader scales texture coordinates.
        /// </summary>
        private const string TexCoordScaleVariable = "texCoordScale";

        /// <summary>
        /// Creates the texture the renderers draw into when there is no swap chain; it is shared, so that a window can show it.
        /// </summary>
        public static Texture2D CreateBackBufferTexture(Device device, int width, int height)
        {
            // Shared, one mip level and no multisampling, so that D3DImageSlimDX can open it on
            // Direct3D 9Ex. It can be both a render target and a shader input.
            return new Texture2D(device, new Texture2DDescription
            {
                Width = width,
                Height = height,
                MipLevels = 1,
                ArraySize = 1,
                Format = Format.B8G8R8A8_UNorm,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.Shared
            });
        }

        /// <summary>
        /// Decodes an image, multiplies each pixel's colour by its alpha and returns the result as PNG.
        /// </summary>
        public static MemoryStream PremultiplyAlpha(Stream imageStream)
        {
            using (var source = new Bitmap(imageStream))
            using (Bitmap bitmap = source.Clone(new Rectangle(0, 0, source.Width, source.Height), PixelFormat.Format32bppArgb))
            {
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                // At 32 bpp the stride is 4 × width, so the loop below steps through whole pixels.
                var pixels = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    // Byte order in memory: blue, green, red, alpha.
                    int alpha = pixels[i + 3];
                    // Integer scaling by alpha/255. For example, red 200 with alpha 128 gives
                    // 200·128/255 = 100. Alpha 255 leaves the colour as it is, and alpha 0 makes
                    // it 0.
                    pixels[i] = (byte)(pixels[i] * alpha / 255);
                    pixels[i + 1] = (byte)(pixels[i + 1] * alpha / 255);
                    pixels[i + 2] = (byte)(pixels[i + 2] * alpha / 255);
                }
                Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
                bitmap.UnlockBits(data);

                var result = new MemoryStream();
                bitmap.Save(result, ImageFormat.Png);
                // Rewound so the caller reads the PNG from the start.
                result.Position = 0;
                return result;
            }
        }

        /// <summary>
        /// Scales the texture coordinates so that the texture keeps its width-to-height ratio inside the tile shape,
        /// whose height is shapeScale times its width.
        /// </summary>
        public static void SetTextureAspectRatio(Effect effect, Texture2D texture, float shapeScale)
        {
            // Example: a 200×100 texture (ratio 2) with shapeScale 1 gives ratio 0.5 and scale (1,
            // 2). A 100×200 texture gives ratio 2 and scale (2, 1). One axis is always 1.
            float textureRatio = (float)texture.Description.Width / texture.Description.Height;
            float ratio = 1.0f / (shapeScale * textureRatio);
            Vector2 scale = ratio >= 1.0f ? new Vector2(ratio, 1.0f) : new Vector2(1.0f, 1.0f / ratio);
            effect.GetVariableByName(TexCoordScaleVariable).AsVector().Set(scale);
        }

        /// <summary>
        /// Stretches the texture over the whole tile again.
        /// </summary>
        public static void ClearTextureAspectRatio(Effect effect)
        {
            effect.GetVariableByName(TexCoordScaleVariable).AsVector().Set(new Vector2(1.0f, 1.0f));
        }
    }
}
