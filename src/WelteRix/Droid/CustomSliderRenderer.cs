/*
 * Android renderer registered for every Xamarin.Forms Slider: when a Slider is attached, it tints
 * the native progress bar and thumb with one colour. The colour comes from PAOInterfaceBuilder
 * when its isPao flag is set, and from a fixed hex default otherwise.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics.Drawables;
using Android.Content;
using Android.Graphics;
using Forms = Xamarin.Forms.Forms;
using Color = Xamarin.Forms.Color;
using WelteRix.xamarinFormsCustomComponents;

[assembly: ExportRenderer(typeof(Slider), typeof(WelteRix.Droid.CustomSliderRenderer))]
namespace WelteRix.Droid {
    public class CustomSliderRenderer : SliderRenderer {
        PAOInterfaceBuilder paoInterfaceBuilder = new PAOInterfaceBuilder();
        public CustomSliderRenderer(Context context) : base(context) {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e) {
            base.OnElementChanged(e);

            // NewElement is null when the renderer is being detached from its Slider, and then
            // there is nothing to tint.
            if (e.NewElement != null) {
                string colorLinealBar = "#008000";
                if (paoInterfaceBuilder.isPao) {
                    colorLinealBar = paoInterfaceBuilder.getPAOHexColor();
                }
                // SrcIn keeps each drawable's shape (its alpha) and replaces its pixels with the
                // given colour, so both calls take the same colour.
                Control.ProgressDrawable.SetColorFilter(Color.FromHex(colorLinealBar).ToAndroid(), PorterDuff.Mode.SrcIn);
                Control.Thumb.SetColorFilter(Color.FromHex(colorLinealBar).ToAndroid(), PorterDuff.Mode.SrcIn);
            }
        }
    }
}
