/*
 * Checks that the iterative renderer's texture handler writes its image and options into the
 * renderer's effect as the shader reads them. The effect is reached through reflection. The second
 * test changes options one after another, and each assertion depends on the options set before it.
 */
using System.Drawing;
using System.IO;
using InductiveRotation.PatternRenderers.Iterative;
using InductiveRotation.TextureHandlers;
using SlimDX;
using SlimDX.Direct3D11;
using Xunit;

namespace InductiveRotation.Tests
{
    public class TextureHandlerTests
    {
        [Fact]
        public void SetTextureUploadsThePremultipliedImage()
        {
            var context = TestDevice.Create();
            IterativePatternRenderer renderer;
            using (File.OpenRead("resources/images/pivot-default.png"))
            {
                renderer = new IterativePatternRenderer(context);
            }
            // Two pixels wide and one tall: a half-transparent orange beside an opaque green.
            renderer.TextureHandler.SetTexture(TestDevice.Png(Color.FromArgb(128, 255, 100, 0), Color.FromArgb(255, 0, 200, 40)));

            var view = TestDevice.EffectOf(renderer).GetVariableByName("triangleTexture").AsResource().GetResource();
            var texture = (Texture2D)view.Resource;
            Assert.Equal(2, texture.Description.Width);
            // The texture's data is kept as an encoded image, so Bitmap can decode it back into
            // pixels.
            using (var uploaded = new Bitmap(new MemoryStream(texture.Data)))
            {
                Color halfTransparent = uploaded.GetPixel(0, 0);
                Assert.Equal(128, halfTransparent.A);
                // Premultiplying scales each colour by alpha: 255·128/255 = 128 and 100·128/255 ≈
                // 50.2, with one step of slack for rounding. The opaque pixel must come through
                // unchanged.
                Assert.InRange(halfTransparent.R, 127, 129);
                Assert.InRange(halfTransparent.G, 49, 51);
                Assert.Equal(Color.FromArgb(255, 0, 200, 40), uploaded.GetPixel(1, 0));
            }
        }

        [Fact]
        public void OptionsSetTheEffectAsTheShaderReadsIt()
        {
            var renderer = new IterativePatternRenderer(TestDevice.Create());
            var handler = (MaskableTextureHandler)renderer.TextureHandler;
            Effect effect = TestDevice.EffectOf(renderer);
            handler.SetTexture(TestDevice.Png(Color.Red, Color.Red));

            handler.UseTextureAspectRatio = true;
            // The texture is 2×1, so the aspect ratio 2 goes into Y.
            Assert.Equal(new Vector4(1, 2, 0, 0), effect.GetVariableByName("texCoordScale").AsVector().GetVector());
            handler.ShapeType = ShapeType.Star;
            Vector4 starScale = effect.GetVariableByName("texCoordScale").AsVector().GetVector();
            Assert.Equal(1.0f, starScale.X, 5);
            // Switching to Star changes Y to 2·2/1.7320508 ≈ 2.309, compared to five decimal
            // places.
            Assert.Equal(2 * 2 / 1.7320508f, starScale.Y, 5);
            // Turning the aspect ratio off gives (1, 1) even though the shape is still Star.
            handler.UseTextureAspectRatio = false;
            Assert.Equal(new Vector4(1, 1, 0, 0), effect.GetVariableByName("texCoordScale").AsVector().GetVector());

            handler.UseAlphaChannel = false;
            Assert.False(effect.GetVariableByName("enableAlpha").AsScalar().GetBool());
            handler.UseAlphaChannel = true;
            Assert.True(effect.GetVariableByName("enableAlpha").AsScalar().GetBool());

            handler.ShapeType = ShapeType.Hexagon;
            handler.UseShapeMask = true;
            Assert.True(effect.GetVariableByName("useMaskTexture").AsScalar().GetBool());
            Resource hexagonMask = effect.GetVariableByName("maskTexture").AsResource().GetResource().Resource;
            Assert.Equal(File.ReadAllBytes("resources/images/hexagon-stencil.png"), hexagonMask.Data);
            handler.ShapeType = ShapeType.Star;
            Assert.True(effect.GetVariableByName("useMaskTexture").AsScalar().GetBool());
            // Moving to another masked shape keeps the mask on, but the previous mask texture must
            // be disposed.
            Assert.True(hexagonMask.IsDisposed);
            handler.ShapeType = ShapeType.Quad;
            // Quad turns the mask off even though UseShapeMask is still true.
            Assert.False(effect.GetVariableByName("useMaskTexture").AsScalar().GetBool());
            handler.ShapeType = ShapeType.Star;
            handler.UseShapeMask = false;
            Assert.False(effect.GetVariableByName("useMaskTexture").AsScalar().GetBool());
        }
    }
}
