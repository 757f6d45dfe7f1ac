// Stand-in for Mono.Android (Xamarin.Android): Android.Widget — toasts (a line on the console) and the seek bar.
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Widget
{
    public enum ToastLength
    {
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Context and duration are ignored, unlike Android's timed toast.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            System.Console.WriteLine("toast: " + text);
        }
    }

    // The native view of a Xamarin.Forms Slider: its bar (progress drawable) and thumb.
    public class SeekBar : Java.Lang.Object
    {
        public SeekBar(Context context)
        {
        }

        public Drawable ProgressDrawable { get; set; } = new Drawable();

        public Drawable Thumb { get; set; } = new Drawable();
    }
}
