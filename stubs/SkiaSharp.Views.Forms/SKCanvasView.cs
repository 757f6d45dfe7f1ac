// Stand-in for SkiaSharp.Views.Forms: the canvas view with its paint and touch events, and the screen it is
// drawn on (a real SKSurface of the screen's size, landscape) when asked, savable as PNG.
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) { Surface = surface; Info = info; }
    }

    public enum SKTouchAction { Entered, Pressed, Moved, Released, Cancelled, Exited }

    public class SKTouchEventArgs : EventArgs
    {
        public long Id { get; }
        public SKTouchAction ActionType { get; }
        public SKPoint Location { get; }
        public bool Handled { get; set; }
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location) { Id = id; ActionType = type; Location = location; }
    }

    public class SKCanvasView : View
    {
        internal bool dirty = true;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        public event EventHandler<SKTouchEventArgs> Touch;
        public bool EnableTouchEvents { get; set; }
        public SKSize CanvasSize { get; internal set; }

        // Asks for a new drawing: the screen draws it when it is next looked at.
        public void InvalidateSurface() { dirty = true; }

        internal void sendPaint(SKPaintSurfaceEventArgs e) { PaintSurface?.Invoke(this, e); }
        internal void sendTouch(SKTouchEventArgs e) { Touch?.Invoke(this, e); }
    }

    // The device's screen for canvas views: a view takes the screen's size, or its requested width or height.
    public static class CanvasScreen
    {
        public static int Width = 1280;
        public static int Height = 800;

        private static SKImageInfo size(SKCanvasView view)
        {
            SKImageInfo info = new SKImageInfo(view.WidthRequest > 0 ? (int)view.WidthRequest : Width,
                view.HeightRequest > 0 ? (int)view.HeightRequest : Height);
            view.CanvasSize = new SKSize(info.Width, info.Height);
            return info;
        }

        public static bool NeedsDrawing(SKCanvasView view) { return view.dirty; }

        // Draws the view now and gives the picture.
        public static SKImage Draw(SKCanvasView view)
        {
            SKImageInfo info = size(view);
            using (SKSurface surface = SKSurface.Create(info))
            {
                view.dirty = false;
                view.sendPaint(new SKPaintSurfaceEventArgs(surface, info));
                return surface.Snapshot();
            }
        }

        // As the display does each frame: the visible canvas views of the page shown that asked for a new
        // drawing are drawn.
        public static void Refresh()
        {
            Page page = Screen.Current;
            if (page == null) return;
            foreach (SKCanvasView view in page.Descendants().OfType<SKCanvasView>().Where(v => v.IsVisible && v.dirty).ToList())
                Draw(view).Dispose();
        }

        public static void SavePng(SKCanvasView view, string path)
        {
            using (SKImage image = Draw(view))
            using (SKData png = image.Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(path, png.ToArray());
        }

        // A finger (id) pressing, moving or lifting at x, y of the view; answers whether the view handled it.
        public static bool Touch(SKCanvasView view, long id, SKTouchAction action, float x, float y)
        {
            if (!view.EnableTouchEvents) return false;
            size(view);
            SKTouchEventArgs e = new SKTouchEventArgs(id, action, new SKPoint(x, y));
            view.sendTouch(e);
            return e.Handled;
        }
    }
}
