// Does Android's part for the app and no more (see the README's "Run the app"): launches its main activity
// as the home screen's icon does, then hands it the user's touches and back key, a console line each, until
// the console input ends (`<name>=<text>` types the text into the entry so named); meanwhile the display
// redraws the page shown, and `png <file>` saves what it shows.
using System;
using System.Linq;
using System.Threading;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Android.App.Activity.LaunchMain(typeof(WelteRix.App).Assembly);
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(100);
                    Device.BeginInvokeOnMainThread(CanvasScreen.Refresh);
                }
            }) { IsBackground = true }.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string input = line.Trim();
                if (input == "back")
                    Device.BeginInvokeOnMainThread(back);
                else if (input.StartsWith("png "))
                    Device.BeginInvokeOnMainThread(() => png(input.Substring(4).Trim()));
                else if (input.Contains('=') && Screen.Current.FindByName(input.Substring(0, input.IndexOf('='))) is Entry entry)
                    Device.BeginInvokeOnMainThread(() => entry.Text = input.Substring(input.IndexOf('=') + 1));
                else if (input.Length > 0)
                    Device.BeginInvokeOnMainThread(() => touch(input));
            }
        }

        // Saves the picture of the first visible canvas view of the page shown (the score, on the score screen);
        // the next ones beside it, numbered.
        private static void png(string path)
        {
            SKCanvasView[] views = Screen.Current.Descendants().OfType<SKCanvasView>().Where(v => v.IsVisible).ToArray();
            for (int i = 0; i < views.Length; i++)
                CanvasScreen.SavePng(views[i], i == 0 ? path : System.IO.Path.ChangeExtension(path, null) + "-" + (i + 1) + ".png");
            Console.WriteLine("saved: " + path);
        }

        // Android's back key: closes the modal page on top, else the page on top of the stack.
        private static void back()
        {
            INavigation navigation = Screen.Current.Navigation;
            if (navigation.ModalStack.Count > 0)
                navigation.PopModalAsync();
            else if (navigation.NavigationStack.Count > 1)
                navigation.PopAsync();
        }

        // A tap on the view of the page shown named so (x:Name), or showing that text.
        private static void touch(string what)
        {
            Page page = Screen.Current;
            Element view = page.FindByName(what) as Element ?? page.Descendants().FirstOrDefault(e =>
                (e is Label label && label.Text == what) || (e is Button button && button.Text == what));
            if (view is Button pressed)
            {
                pressed.SendClicked();
                return;
            }
            while (view != null && !(view is View v && v.GestureRecognizers.Count > 0))
                view = view.Parent;
            if (view == null)
                Console.WriteLine("nothing to tap: " + what);
            else
                Screen.Tap((View)view);
        }
    }
}
