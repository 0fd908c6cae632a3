using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GraphicsUtilities.WriteableBitmapUtils;

namespace GraphicsUtilities.UI
{
    public static class UIUtils
    {
        /// <summary>
        /// Renders the element at scale times its size and writes it as PNG from the start of the stream.
        /// </summary>
        public static void CreatePNGSnapShot(FrameworkElement element, Stream stream, double scale)
        {
            Size size = new Size(element.ActualWidth, element.ActualHeight);
            // The DPI is 96·scale, so WPF renders the element scale times larger. A 200×100
            // element at scale 2 gives 400×200 pixels at 192 DPI.
            var bitmap = new RenderTargetBitmap((int)(size.Width * scale), (int)(size.Height * scale), 96 * scale, 96 * scale, PixelFormats.Pbgra32);
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                // Drawing through a VisualBrush with an absolute Viewbox captures the element from
                // its own origin, wherever it sits in its parent.
                var brush = new VisualBrush(element) { Viewbox = new Rect(size), ViewboxUnits = BrushMappingMode.Absolute };
                context.DrawRectangle(brush, null, new Rect(size));
            }
            bitmap.Render(visual);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // Writing from position 0 and then cutting the length drops any longer earlier
            // content.
            stream.Position = 0;
            encoder.Save(stream);
            stream.SetLength(stream.Position);
        }

        /// <summary>
        /// Decodes the stream into a 96 DPI Bgra32 bitmap, shows it in the image and sizes the canvas to it.
        /// </summary>
        public static void UpdateImage(Canvas canvas, Image image, Stream stream)
        {
            stream.Position = 0;
            // OnLoad decodes everything now, so the stream may be closed afterwards.
            BitmapFrame frame = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
            WriteableBitmap bitmap = new WriteableBitmap(new FormatConvertedBitmap(frame, PixelFormats.Bgra32, null, 0)).ConvertBitmapTo96DPI();

            image.Source = bitmap;
            canvas.Width = bitmap.PixelWidth;
            canvas.Height = bitmap.PixelHeight;
        }
    }
}
