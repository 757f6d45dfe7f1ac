/*
 * Subclasses the Xamarin.Forms Slider, adding only an empty constructor to its default behavior.
 */
using Xamarin.Forms;

namespace WelteRix
{
    class CustomSlider : Slider
    {
        public CustomSlider()
        {
        }
    }
}
