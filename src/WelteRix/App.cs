/*
 * Opens the app on its main screen, wrapped in a navigation page.
 */
using Xamarin.Forms;

namespace WelteRix
{
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new MainScreen());
        }
    }
}
