using System;
using LocalizationDemo;
using WelteRix.xamarinFormsCustomComponents;
using Xamarin.Forms;

namespace WelteRix.xamarinFormsModals
{
    /// <summary>
    /// Ayuda: como abrir y tocar las partituras.
    /// </summary>
    class HelpModal : ContentPage
    {
        /// <summary>
        /// The help texts are fixed English. Only the button label goes through translate.
        /// </summary>
        private const string HELP_FORTE =
            "Forte Reader opens MusicXML (.xml, .musicxml, .mxl), MIDI (.mid, .midi, .kar) and Forte (.fnfm) scores.\n\n" +
            "Library: the scores of the ForteLibrary folder of your device.\n" +
            "Storage: pick a score anywhere on your device.\n" +
            "The last three scores opened are kept below: tap one to open it again.\n\n";
        private const string HELP_PAO =
            "PlayAlong Orchestra opens the scores of its Online Library (.pao), MusicXML (.xml, .musicxml, .mxl), MIDI (.mid, .midi, .kar) and Forte (.fnfm) scores.\n\n" +
            "Online Library: log in with your PlayAlong Orchestra membership, search the scores and tap one to open it.\n" +
            "Library: the scores of the ForteLibrary folder of your device.\n" +
            "Storage: pick a score anywhere on your device.\n" +
            "The last three scores opened are kept below: tap one to open it again.\n\n";
        private const string HELP_SCORE =
            "In the score: play and stop, go to the start, the previous or next note and the end. " +
            "Tap a note to move the cursor there, drag to scroll and pinch to zoom. " +
            "The options set the tempo, volume and zoom; the metronome, the loop between two measures, " +
            "the tracks (instrument, volume, pan, solo, mute, output) and the keyboard have their own buttons. " +
            "The cursor button hides the cursor and the footswitch turns the automatic scrolling on and off.";

        private TranslateExtension translateExt = new TranslateExtension();
        private PAOInterfaceBuilder paoIB = new PAOInterfaceBuilder();
        private String bgModal = "background2.png";

        public HelpModal(bool isPao)
        {
            Label lblHelp = new Label
            {
                Text = (isPao ? HELP_PAO : HELP_FORTE) + HELP_SCORE,
                TextColor = Color.White
            };

            Button btnOK = new Button { Text = translateExt.translate("Ok"), WidthRequest = 100, BackgroundColor = Color.FromRgb(0.8, 0.8, 0.8) };
            // Closing uses PopAsync, so this page must be opened with PushAsync, not as a modal.
            btnOK.Clicked += async (s, e) =>
            {
                await Navigation.PopAsync();
            };

            // The PAO background replaces the default background2.png.
            if (isPao)
            {
                bgModal = paoIB.getBGPao();
            }
            Title = "Help";
            this.BackgroundImage = bgModal;
            // A ScrollView lets the long help text scroll on small screens.
            this.Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children = { lblHelp, btnOK },
                    Padding = new Thickness(20, 10, 20, 10),
                    Orientation = StackOrientation.Vertical
                }
            };
        }
    }
}
