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

        /// <summary>
        /// The ways Flip mirrors a bitmap.
        /// </summary>
        public enum FlipMode
        {
            /// <summary>Mirrors around the vertical axis: left becomes right.</summary>
            Vertical,
            /// <summary>Mirrors around the horizontal axis: top becomes bottom.</summary>
            Horizontal
        }

        public enum Interpolation
        {
            Bilinear
        }

        /// <summary>
        /// Makes every pixel transparent.
        /// </summary>
        public static void Clear(this WriteableBitmap bmp)
        {
            bmp.Clear(Color.FromArgb(0, 0, 0, 0));
        }

        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            int[] pixels = new int[bmp.PixelWidth * bmp.PixelHeight];
            int packed = Pack(color);
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = packed;
            }
            SetPixels(bmp, pixels);
        }

        /// <summary>
        /// Copies the source rectangle of the source bitmap into the destination rectangle, scaling it to fit.
        /// </summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            int[] destination = GetPixels(bmp);
            int[] sourcePixels = GetPixels(source);
            int width = bmp.PixelWidth;
            for (int y = Math.Max(0, (int)destRect.Top); y < Math.Min(bmp.PixelHeight, (int)destRect.Bottom); y++)
            {
                int sourceY = (int)(sourceRect.Top + (y - destRect.Top) * sourceRect.Height / destRect.Height);
                for (int x = Math.Max(0, (int)destRect.Left); x < Math.Min(width, (int)destRect.Right); x++)
                {
                    int sourceX = (int)(sourceRect.Left + (x - destRect.Left) * sourceRect.Width / destRect.Width);
                    if (sourceX >= 0 && sourceY >= 0 && sourceX < source.PixelWidth && sourceY < source.PixelHeight)
                    {
                        // Overwrites the pixel, transparent ones included, and picks the nearest
                        // source pixel, whereas WriteableBitmapEx's Blit with these arguments
                        // alpha-blends the source over the destination.
                        destination[y * width + x] = sourcePixels[sourceY * source.PixelWidth + sourceX];
                    }
                }
            }
            SetPixels(bmp, destination);
        }

        /// <summary>
        /// Returns a mirrored copy of the bitmap.
        /// </summary>
        public static WriteableBitmap Flip(this WriteableBitmap bmp, FlipMode flipMode)
        {
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            int[] pixels = GetPixels(bmp);
            int[] result = new int[pixels.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int sourceX = flipMode == FlipMode.Vertical ? width - 1 - x : x;
                    int sourceY = flipMode == FlipMode.Horizontal ? height - 1 - y : y;
                    result[y * width + x] = pixels[sourceY * width + sourceX];
                }
            }
            WriteableBitmap flipped = Create(bmp, width, height);
            SetPixels(flipped, result);
            return flipped;
        }

        /// <summary>
        /// Returns a copy of the bitmap scaled to the given size.
        /// </summary>
        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            int sourceWidth = bmp.PixelWidth;
            int sourceHeight = bmp.PixelHeight;
            int[] pixels = GetPixels(bmp);
            int[] result = new int[width * height];
            for (int y = 0; y < height; y++)
            {
                double sourceY = Math.Max(0, Math.Min(sourceHeight - 1, (y + 0.5) * sourceHeight / height - 0.5));
                int y0 = (int)sourceY;
                int y1 = Math.Min(y0 + 1, sourceHeight - 1);
                double fy = sourceY - y0;
                for (int x = 0; x < width; x++)
                {
                    double sourceX = Math.Max(0, Math.Min(sourceWidth - 1, (x + 0.5) * sourceWidth / width - 0.5));
                    int x0 = (int)sourceX;
                    int x1 = Math.Min(x0 + 1, sourceWidth - 1);
                    double fx = sourceX - x0;
                    int packed = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        double top = Channel(pixels[y0 * sourceWidth + x0], shift) * (1 - fx) + Channel(pixels[y0 * sourceWidth + x1], shift) * fx;
                        double bottom = Channel(pixels[y1 * sourceWidth + x0], shift) * (1 - fx) + Channel(pixels[y1 * sourceWidth + x1], shift) * fx;
                        packed |= (int)Math.Round(top * (1 - fy) + bottom * fy) << shift;
                    }
                    result[y * width + x] = packed;
                }
            }
            WriteableBitmap resized = Create(bmp, width, height);
            SetPixels(resized, result);
            return resized;
        }

        /// <summary>
        /// Fills the ellipse with the given centre and radii.
        /// </summary>
        public static void FillEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, Color color)
        {
            int[] pixels = GetPixels(bmp);
            int packed = Pack(color);
            for (int y = Math.Max(0, yc - yr); y <= Math.Min(bmp.PixelHeight - 1, yc + yr); y++)
            {
                for (int x = Math.Max(0, xc - xr); x <= Math.Min(bmp.PixelWidth - 1, xc + xr); x++)
                {
                    double dx = (x - xc) / (double)Math.Max(xr, 1);
                    double dy = (y - yc) / (double)Math.Max(yr, 1);
                    if (dx * dx + dy * dy <= 1)
                    {
                        pixels[y * bmp.PixelWidth + x] = packed;
                    }
                }
            }
            SetPixels(bmp, pixels);
        }

        private static int Channel(int pixel, int shift)
        {
            return (pixel >> shift) & 0xFF;
        }

        private static WriteableBitmap Create(WriteableBitmap like, int width, int height)
        {
            return new WriteableBitmap(width, height, like.DpiX, like.DpiY, like.Format, like.Palette);
        }

        private static int Pack(Color color)
        {
            // Packs the channels straight, not premultiplied, so a translucent colour keeps its
            // full red, green and blue; WriteableBitmapEx scales them by alpha first, as
            // premultiplied Pbgra32 bitmaps expect.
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
