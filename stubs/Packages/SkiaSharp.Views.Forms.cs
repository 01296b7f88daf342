// Stand-in for the SkiaSharp.Views.Forms package (not served here): a Xamarin.Forms view that
// draws through SkiaSharp. It paints for real into an SKSurface of CanvasSize pixels.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        /// <summary>
        /// The view's size in pixels: its size in points times the device's scaling factor.
        /// </summary>
        public SKSize CanvasSize
        {
            get
            {
                double scale = Device.info?.ScalingFactor ?? 1;
                return new SKSize((float)(Math.Max(Width, 0) * scale), (float)(Math.Max(Height, 0) * scale));
            }
        }

        /// <summary>
        /// Draws now into a new surface of CanvasSize; nothing while the view has no size.
        /// </summary>
        public void InvalidateSurface()
        {
            var size = CanvasSize;
            var info = new SKImageInfo((int)size.Width, (int)size.Height);
            if (info.Width <= 0 || info.Height <= 0)
                return;
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

    public static class Extensions
    {
        public static Color ToFormsColor(this SKColor color)
        {
            return Color.FromRgba(color.Red, color.Green, color.Blue, color.Alpha);
        }

        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
