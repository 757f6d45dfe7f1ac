/*
 * Builds a modal page for choosing the metronome mode from three options. The incoming mode is
 * 1-based and maps to picker index mode - 1. OK pops the page and sends the chosen mode to
 * scoreScreen.onMetronomeModalClosed, while Cancel only pops it. When isPao is set, the interface
 * builder supplies the background image.
 */
using System;
using LocalizationDemo;
using WelteRix.utilities;
using Xamarin.Forms;

namespace WelteRix.xamarinFormsModals
{
    class MetronomeModal:ContentPage
    {
        ScoreScreen scoreScreen;
        private TranslateExtension translateExt=new TranslateExtension();
        private WelteRix.xamarinFormsCustomComponents.PAOInterfaceBuilder paoIB=new WelteRix.xamarinFormsCustomComponents.PAOInterfaceBuilder();
        private String bgModal = "background2.png";
        public MetronomeModal (INavigation navigation, ScoreScreen contentPage, int metronomeMode)
        {


            Label lblMetronome = new Label {
                Text = translateExt.translate ("Metronome options"),
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };


            Picker picker = new Picker ();
            picker.Items.Add (translateExt.translate ("Metronome disabled"));
            picker.Items.Add (translateExt.translate ("Metronome only during count-in"));
            picker.Items.Add (translateExt.translate ("Metronome during count-in and while playing"));
            // Modes 1, 2 and 3 select the first, second and third entries, in the order they were
            // added above.
            picker.SelectedIndex = metronomeMode - 1;
            picker.WidthRequest = 400;
            picker.TextColor = Color.White;
            picker.BackgroundColor = Color.Transparent;

            this.scoreScreen = contentPage;
            Button btnOK = new Button { Text = translateExt.translate ("Ok"), WidthRequest = 100, BackgroundColor = Color.FromRgb (0.8, 0.8, 0.8) };

            btnOK.Clicked += async (s, e) => {
                await navigation.PopModalAsync ();
                // The index is turned back into a 1-based mode. The third entry is reported as
                // Constants.USE_METRONOME_AT_START_AND_DURING_SONG rather than the raw 3. With no
                // selection the index is -1, so the mode sent is 0.
                metronomeMode = picker.SelectedIndex + 1;
                if (metronomeMode == 3) 
                    metronomeMode = Constants.USE_METRONOME_AT_START_AND_DURING_SONG;
                scoreScreen.onMetronomeModalClosed (metronomeMode);
            };



            Button btnCancel = new Button { Text = translateExt.translate ("Cancel"), WidthRequest = 100, BackgroundColor = Color.FromRgb (0.8, 0.8, 0.8) };
            btnCancel.Clicked += async (s, e) => {
                await navigation.PopModalAsync ();
            };

            StackLayout buttonsLayout = new StackLayout { Children = { btnOK, btnCancel }, Orientation = StackOrientation.Horizontal };

            //Define the loop and buttons

            var mainLayout = new StackLayout {
                Children =
                {
                    lblMetronome,
                    picker,
                    buttonsLayout
                },
                Padding = new Thickness (20, 20, 20, 20),
                BackgroundColor = Color.FromRgba (255, 255, 255, 90),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical
            };
            // An isPao interface supplies its own background in place of the default name.
            if (paoIB.isPao) {
                bgModal = paoIB.getBGPao ();
            }
            var ImgBackgroundModal = new Image () {
                Source = this.bgModal,
                Aspect = Aspect.Fill
            };

            // The image and the panel share the grid's one cell; the image is added first, so it
            // draws behind the panel.
            var gridLayout = new Grid () {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { ImgBackgroundModal, mainLayout }
            };

            this.BackgroundImage = bgModal;
            this.Content = gridLayout;


        }
    }

}
