// Does Android's part for the app and no more (see the README's "Run the app"): launches its main activity
// as the home screen's icon does, then hands it the user's touches, settings and back key, a console line each,
// until the console input ends; meanwhile the display redraws the page shown, `png <file>` saves what it shows
// and `show` lists its visible views.
using System;
using System.Collections.Generic;
using System.Globalization;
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
                Device.BeginInvokeOnMainThread(() => act(input));
            }
        }

        // One line of input, on the main thread, done before the next is read.
        private static void act(string input)
        {
            string[] words = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int equals = input.IndexOf('=');
            if (input == "back")
                back();
            else if (input == "show")
                show();
            else if (input.StartsWith("png "))
                png(input.Substring(4).Trim());
            else if (words.Length == 6 && words[0] == "touch" && find(words[1]) is SKCanvasView canvas)
                CanvasScreen.Touch(canvas, long.Parse(words[3]), Enum.Parse<SKTouchAction>(words[2], true),
                    float.Parse(words[4], CultureInfo.InvariantCulture), float.Parse(words[5], CultureInfo.InvariantCulture));
            else if (equals < 0 || !set(find(input.Substring(0, equals)), input.Substring(equals + 1)))
                if (input.Length > 0) tap(input);
        }

        // What a finger sets: an entry's text, a slider's value, a picker's item by its text.
        private static bool set(Element view, string value)
        {
            if (view is Entry entry)
                entry.Text = value;
            else if (view is Slider slider)
                slider.Value = double.Parse(value, CultureInfo.InvariantCulture);
            else if (view is Picker picker && picker.Items.Contains(value))
                picker.SelectedIndex = picker.Items.IndexOf(value);
            else
                return false;
            return true;
        }

        // The visible views of the page shown, in order: all but the layouts that are not tapped; a checkbox is one view;
        // a view in a hidden layout is not visible.
        private static List<View> views()
        {
            return Screen.Current.Descendants().OfType<View>().Where(v => !(v is Layout) || v.GestureRecognizers.Count > 0).Where(v =>
            {
                for (Element e = v; e != null; e = e.Parent)
                    if ((e is VisualElement ve && !ve.IsVisible) || (e != v && e is WelteRix.CustomCheckbox)) return false;
                return true;
            }).ToList();
        }

        // A view's reference: its x:Name, else its type and its number among the visible views of that type.
        private static string reference(View view, List<View> views)
        {
            return view.StyleId ?? view.GetType().Name + "#" + (views.Where(v => v.GetType() == view.GetType()).ToList().IndexOf(view) + 1);
        }

        private static string shows(View view)
        {
            switch (view)
            {
                case Label label: return label.Text;
                case Button button: return button.Text ?? button.Image?.ToString();
                case Entry entry: return entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                case Slider slider: return slider.Value + " (" + slider.Minimum + " to " + slider.Maximum + ")";
                case Picker picker: return picker.SelectedIndex < 0 ? "" : picker.Items[picker.SelectedIndex];
                case WelteRix.CustomCheckbox checkbox: return checkbox.Checked == true ? "checked" : "unchecked";
                case Image image: return image.Source?.ToString();
                default: return "";
            }
        }

        private static void show()
        {
            List<View> visible = views();
            foreach (View view in visible)
                Console.WriteLine(reference(view, visible) + ": " + shows(view));
        }

        // The view of the page shown with that x:Name or reference, or showing that text (a label or button).
        private static Element find(string what)
        {
            List<View> visible = views();
            return Screen.Current.FindByName(what) as Element ?? visible.FirstOrDefault(v => reference(v, visible) == what)
                ?? visible.FirstOrDefault(v => (v is Label || v is Button) && shows(v) == what);
        }

        // Saves the picture of the first visible canvas view of the page shown (the score, on the score screen);
        // the next ones beside it, numbered.
        private static void png(string path)
        {
            SKCanvasView[] canvases = views().OfType<SKCanvasView>().ToArray();
            for (int i = 0; i < canvases.Length; i++)
                CanvasScreen.SavePng(canvases[i], i == 0 ? path : System.IO.Path.ChangeExtension(path, null) + "-" + (i + 1) + ".png");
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

        // A tap on the view of the page shown so referred to.
        private static void tap(string what)
        {
            Element view = find(what);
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
