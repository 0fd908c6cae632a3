using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GraphicsUtilities.WriteableBitmapUtils
{
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Fills one quadrilateral on each side of the line, each width pixels wide, so the stroke
        /// is 2·width thick.
        /// </summary>
        public static void DrawLine(this WriteableBitmap bitmap, Point start, Point end, int width, Color color)
        {
            // Points closer than 2 pixels (summed axis distance) draw nothing.
            if (Math.Abs(start.X - end.X) + Math.Abs(start.Y - end.Y) < 2)
            {
                return;
            }
            // Coordinates are truncated toward zero.
            var x1 = (int)start.X;
            var y1 = (int)start.Y;
            var x2 = (int)end.X;
            var y2 = (int)end.Y;

            double lineLength = Math.Sqrt((x1 - x2) * (x1 - x2) +
                                          (y1 - y2) * (y1 - y2));
            // (y2−y1, x1−x2)/length is the unit normal. Its multiples −width and +width give the
            // two sides.
            int offset = -width;
            int x1Side = (int)(x1 + offset * (y2 - y1) / lineLength);
            int x2Side = (int)(x2 + offset * (y2 - y1) / lineLength);
            int y1Side = (int)(y1 + offset * (x1 - x2) / lineLength);
            int y2Side = (int)(y2 + offset * (x1 - x2) / lineLength);

            // The point list repeats the first point to close the outline.
            bitmap.FillPolygon(new[]
            {
                x1, y1,
                x2, y2,
                x2Side, y2Side,
                x1Side, y1Side,
                x1, y1
            }, color);

            offset = width;
            x1Side = (int)(x1 + offset * (y2 - y1) / lineLength);
            x2Side = (int)(x2 + offset * (y2 - y1) / lineLength);
            y1Side = (int)(y1 + offset * (x1 - x2) / lineLength);
            y2Side = (int)(y2 + offset * (x1 - x2) / lineLength);

            bitmap.FillPolygon(new[]
            {
                x1, y1,
                x2, y2,
                x2Side, y2Side,
                x1Side, y1Side,
                x1, y1
            }, color);
        }

        /// <summary>
        /// Compares a bitmap to another and stores unequal pixel data in memory
        /// </summary>
        public static Dictionary<int, int> ComputePixelDifference(this WriteableBitmap bitmap, WriteableBitmap other)
        {
            // Keys are pixel indices x + width·y, and values are other's colour where the two
            // differ. Both bitmaps are read as 32 bpp at bitmap's size.
            var result = new Dictionary<int, int>();
            var colors = new int[bitmap.PixelHeight * bitmap.PixelWidth];
            var colorsOther = new int[bitmap.PixelHeight * bitmap.PixelWidth];
            bitmap.CopyPixels(colors, bitmap.PixelWidth * 4, 0);
            other.CopyPixels(colorsOther, bitmap.PixelWidth * 4, 0);
            for (int x = 0; x < bitmap.PixelWidth; x++)
            {
                for (int y = 0; y < bitmap.PixelHeight; y++)
                {
                    if (colorsOther[x + bitmap.PixelWidth * y] != colors[x + bitmap.PixelWidth * y])
                    {
                        result[x + bitmap.PixelWidth * y] = colorsOther[x + bitmap.PixelWidth * y];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Restores pixel data against a dictionary obtained with the function ComputePixelDifference
        /// </summary>
        public static void RestorePixelDifference(this WriteableBitmap bitmap, Dictionary<int, int> oldColors)
        {
            // Writes the stored colours back at their indices. Pixels without a key keep their
            // current colour.
            var colorsCurrent = new int[bitmap.PixelHeight * bitmap.PixelWidth];
            bitmap.CopyPixels(colorsCurrent, bitmap.PixelWidth * 4, 0);
            for (int x = 0; x < bitmap.PixelWidth; x++)
            {
                for (int y = 0; y < bitmap.PixelHeight; y++)
                {
                    if (oldColors.ContainsKey(x + bitmap.PixelWidth * y))
                    {
                        colorsCurrent[x + bitmap.PixelWidth * y] = oldColors[x + bitmap.PixelWidth * y];
                    }
                }
            }
            bitmap.WritePixels(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight), colorsCurrent, bitmap.PixelWidth * 4, 0);
        }


        /// <summary>
        /// Copies the pixels into a new 96 DPI bitmap with the same size and format.
        /// </summary>
        public static WriteableBitmap ConvertBitmapTo96DPI(this WriteableBitmap bitmapImage)
        {
            var dpi = 96.0;

            int width = bitmapImage.PixelWidth;
            int height = bitmapImage.PixelHeight;

            int stride = width * bitmapImage.Format.BitsPerPixel;
            var pixelData = new byte[stride * height];
            bitmapImage.CopyPixels(pixelData, stride, 0);

            return new WriteableBitmap(BitmapSource.Create(width, height, dpi, dpi, bitmapImage.Format, null, pixelData, stride));
        }

        /// <summary>
        /// Performs a flood fill starting from the passed in location.
        /// </summary>
        /// <param name="bmp">The bitmap object the data should be from.</param>
        /// <param name="pos">The start position of the flood fill.</param>
        /// <param name="replacementColor">The replacement color to use.</param>
        public static void FloodFill(this WriteableBitmap bmp, Point pos, Color replacementColor)
        {
            FloodFill(bmp, pos, replacementColor, 0);
        }

        /// <summary>
        /// Performs a flood fill starting from the passed in location.
        /// </summary>
        /// <param name="bmp">The bitmap object the data should be from.</param>
        /// <param name="pos">The start position of the flood fill.</param>
        /// <param name="replacementColor">The replacement color to use.</param>
        /// <param name="tolerance">The integer representation of the percentage tolerance to floodfill. Valid values range is 0-100.</param>
        public static void FloodFill(this WriteableBitmap bmp, Point pos, Color replacementColor, int tolerance)
        {
            // The percentage is scaled to a range on the packed colour integer. For example, 5
            // gives ±50000. −1 means the target colour is read from the start pixel.
            FloodFill(bmp, pos, replacementColor, -1, tolerance * 10000);
        }

        /// <summary>
        /// Performs a flood fill starting from the passed in location with a target color.
        /// </summary>
        /// <param name="bmp">The bitmap object the data should be from.</param>
        /// <param name="pos">The start position of the flood fill.</param>
        /// <param name="replacementColor">The replacement color to use.</param>
        /// <param name="targetColor">The integer representation pixel target to search for and replace when performing the fill.</param>
        private static void FloodFill(this WriteableBitmap bmp, Point pos, Color replacementColor, int targetColor, int tol = 0)
        {
            // A start point outside the bitmap changes nothing.
            if (pos.X < 0 || pos.Y < 0 || pos.X >= bmp.PixelWidth || pos.Y >= bmp.PixelHeight)
            {
                return;
            }
            int[] data = new int[bmp.PixelHeight * bmp.PixelWidth];
            bmp.CopyPixels(data, bmp.PixelWidth * 4, 0);
            // −1 marks that no target was given, so the start pixel's colour becomes the target.
            if (targetColor == -1)
            {
                targetColor = data[(int)pos.X + bmp.PixelWidth * (int)pos.Y];
            }

            // Visited flags make each pixel filled at most once, so the fill ends even if the
            // replacement colour is within tolerance of the target.
            bool[,] pixelIdx = new bool[bmp.PixelWidth, bmp.PixelHeight];

            var queue = new Queue<Point>();
            queue.Enqueue(pos);

            // Packs the colour as ARGB in one int, the same order as the 32-bit pixels read above.
            // Alpha is in the top byte.
            int repCol = replacementColor.A << 24 | (replacementColor.R << 16 | replacementColor.G << 8 | replacementColor.B);

            // Breadth-first fill. A pixel can be queued more than once, and the visited test skips
            // repeats.
            while (queue.Count > 0)
            {
                var temp = queue.Dequeue();
                var x = (int)temp.X;
                var y = (int)temp.Y;
                // The tolerance compares whole packed integers, not single channels. A change of 1
                // in alpha alone is a difference of 2^24.
                if (data[x + bmp.PixelWidth * y] <= targetColor + tol &&
                    data[x + bmp.PixelWidth * y] >= targetColor - tol &&
                    !pixelIdx[x, y])
                {
                    data[x + bmp.PixelWidth * y] = repCol;
                    pixelIdx[x, y] = true;
                    if (x > 0 && !pixelIdx[x - 1, y])
                    {
                        queue.Enqueue(new Point(x - 1, y));
                    }

                    if (y > 0 && !pixelIdx[x, y - 1])
                    {
                        queue.Enqueue(new Point(x, y - 1));
                    }

                    if (x + 1 < bmp.PixelWidth && !pixelIdx[x + 1, y])
                    {
                        queue.Enqueue(new Point(x + 1, y));
                    }

                    if (y + 1 < bmp.PixelHeight && !pixelIdx[x, y + 1])
                    {
                        queue.Enqueue(new Point(x, y + 1));
                    }
                }
            }
            // The whole bitmap is written back once, after the fill.
            bmp.WritePixels(new Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight), data, bmp.PixelWidth * 4, 0);
        }
    }
}
