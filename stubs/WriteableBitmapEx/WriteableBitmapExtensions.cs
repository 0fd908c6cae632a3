// A replacement for WriteableBitmapEx, which no package registry here serves: the members that Inductive
// Rotation calls, in the class its callers name, doing the pixel work on 32-bit bitmaps (one int a pixel,
// packed as ARGB, as GraphicsUtilities' own bitmap helpers pack it).
namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Fills the polygon whose vertices are given as x, y pairs (even-odd rule).
        /// </summary>
        public static void FillPolygon(this WriteableBitmap bmp, int[] points, Color color)
        {
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            int[] pixels = GetPixels(bmp);
            int packed = Pack(color);
            int count = points.Length / 2;
            var crossings = new System.Collections.Generic.List<double>();
            for (int y = 0; y < height; y++)
            {
                double scanY = y + 0.5;
                crossings.Clear();
                for (int i = 0; i < count; i++)
                {
                    int j = (i + 1) % count;
                    double y1 = points[2 * i + 1], y2 = points[2 * j + 1];
                    if ((y1 <= scanY && y2 > scanY) || (y2 <= scanY && y1 > scanY))
                    {
                        double x1 = points[2 * i], x2 = points[2 * j];
                        crossings.Add(x1 + (scanY - y1) * (x2 - x1) / (y2 - y1));
                    }
                }
                crossings.Sort();
                for (int k = 0; k + 1 < crossings.Count; k += 2)
                {
                    int from = Math.Max(0, (int)Math.Ceiling(crossings[k] - 0.5));
                    int to = Math.Min(width - 1, (int)Math.Floor(crossings[k + 1] - 0.5));
                    for (int x = from; x <= to; x++)
                    {
                        pixels[y * width + x] = packed;
                    }
                }
            }
            SetPixels(bmp, pixels);
        }

        private static int Pack(Color color)
        {
            return color.A << 24 | color.R << 16 | color.G << 8 | color.B;
        }

        private static int[] GetPixels(WriteableBitmap bmp)
        {
            var pixels = new int[bmp.PixelWidth * bmp.PixelHeight];
            bmp.CopyPixels(pixels, bmp.PixelWidth * 4, 0);
            return pixels;
        }

        private static void SetPixels(WriteableBitmap bmp, int[] pixels)
        {
            bmp.WritePixels(new Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight), pixels, bmp.PixelWidth * 4, 0);
        }
    }
}
