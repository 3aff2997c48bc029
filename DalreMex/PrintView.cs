/*
 * Captures a WPF element as a bitmap, and writes a BitmapSource such as that one to a stream as
 * PNG.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalreMex
{
    /// <summary>
    /// Renders a part of the window to a bitmap and saves it as PNG.
    /// </summary>
    public static class PrintView
    {
        public static BitmapSource GetImage(FrameworkElement element)
        {
            // Sizes are rounded up, so a width of 100.3 still gets 101 pixels.
            var width = (int)System.Math.Ceiling(element.ActualWidth);
            var height = (int)System.Math.Ceiling(element.ActualHeight);
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                // The element is painted through a VisualBrush at the origin, so its offset inside
                // the window doesn't shift the image.
                context.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, width, height));
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }

        public static void SaveAsPng(BitmapSource image, Stream stream)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            encoder.Save(stream);
        }
    }
}
