using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using InductiveRotation.PatternRenderers.AbstractRenderers;
using GraphicsUtilities.SlimDXUtils;
using SlimDX;
using SlimDX.Direct3D11;
using Xunit;
using DeviceContext = GraphicsUtilities.SlimDXUtils.DeviceContext;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InductiveRotation.Tests
{
    /// <summary>
    /// What the tests share: a device made as the program makes it, in the folder the resources are copied to,
    /// and ways to read what the SlimDX stand-in kept.
    /// </summary>
    internal static class TestDevice
    {
        public static DeviceContext Create(int width = 800, int height = 600)
        {
            // Resources load by relative path, so the working directory is set to the test output
            // folder. This is process-wide state, which is why tests do not run in parallel.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            return new DeviceContext(width, height);
        }

        /// <summary>The draws made on the render target that draws into the resource, since it was cleared.</summary>
        public static DrawCall[] DrawsOn(RenderContext context, Resource target)
        {
            // Single throws unless exactly one render target draws into the resource.
            return context.Device.ImmediateContext.Draws.Single(d => d.Key.Resource == target).Value.ToArray();
        }

        /// <summary>The effect a renderer draws with, which the shader reads.</summary>
        public static Effect EffectOf(PatternRenderer renderer)
        {
            // This reads the private effect field by reflection, so renaming it breaks every test
            // that uses it.
            return (Effect)typeof(PatternRenderer).GetField("effect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
        }

        public static Vector2[] ReadVectors(byte[] data)
        {
            // Each vector is two 4-byte floats in machine byte order. 16 bytes give two vectors,
            // and trailing bytes short of 8 are dropped.
            return Enumerable.Range(0, data.Length / 8)
                .Select(i => new Vector2(BitConverter.ToSingle(data, i * 8), BitConverter.ToSingle(data, i * 8 + 4)))
                .ToArray();
        }

        public static MemoryStream Png(params Color[] row)
        {
            using (var bitmap = new Bitmap(row.Length, 1, PixelFormat.Format32bppArgb))
            {
                for (int x = 0; x < row.Length; x++)
                {
                    bitmap.SetPixel(x, 0, row[x]);
                }
                var stream = new MemoryStream();
                bitmap.Save(stream, ImageFormat.Png);
                // The stream is rewound so the reader starts at the PNG header. The caller owns
                // the stream.
                stream.Position = 0;
                return stream;
            }
        }
    }
}
