// Does Android's part for the app and no more (see the README's "Run the app"): launches its main activity
// as the home screen's icon does, then hands it the user's touches and back key, a console line each, until
// the console input ends.
using System;
using System.Linq;
using Xamarin.Forms;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Android.App.Activity.LaunchMain(typeof(WelteRix.App).Assembly);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "back")
                    back();
                else if (line.Length > 0)
                    touch(line);
            }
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
