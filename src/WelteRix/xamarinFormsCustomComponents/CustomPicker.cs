/*
 * A Xamarin.Forms Picker subclass that adds no members or behaviour.
 */
using Xamarin.Forms;

namespace WelteRix.xamarinFormsCustomComponents
{
    public class CustomPicker : Picker
    {
        public CustomPicker() : base()
        {
        }
    }
}
