/*
 * Makes a blank image of the given size by running a ResizeCommand that resizes both the canvas
 * and the image, then clearing the resized bitmap. Undo hands everything to that inner command,
 * which puts back the previous bitmap and canvas size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using System.Linq;

using WpfPaintUtils.Windows;

namespace WpfPaintUtils.PaintCommands
{
    class CreateNewImageCommand : IPaintCommand
    {
        PaintWindow mainWindow;
        ResizeCommand rCommand;
        int width, height;

        public CreateNewImageCommand(PaintWindow pw, int w, int h)
        {
            mainWindow = pw;
            width = w;
            height = h;
        }

        public void Execute()
        {
            // Created here rather than in the constructor, so the ResizeCommand records the canvas
            // size at the moment this command runs.
            rCommand = new ResizeCommand(mainWindow, width, height, true, true);
            rCommand.Execute();

            Canvas myCanvas = mainWindow.FindName("canvas") as Canvas;
            WriteableBitmap myBitmap = ((myCanvas.Children.OfType<Border>().First().Child as Image).Source as WriteableBitmap);
            // Clear with no colour argument wipes the freshly resized pixels.
            myBitmap.Clear();
            
            mainWindow.InvokeMemoryImageChanged();
        }

        public void Undo()
        {
            rCommand.Undo();
        }
    }
}
