/*
 * Restyles pages for the Play Along Orchestra variant by finding named elements and replacing
 * their images, text, visibility and colours, and supplies that variant's intro sound, background
 * image and accent colour. Both build methods rely on the page passed in holding elements with
 * exactly the names and types they look up. isPao starts true and is read by
 * DrawPerformerPlatforms to pick a blue cursor.
 */
using Xamarin.Forms;

namespace WelteRix.xamarinFormsCustomComponents
{
    public class PAOInterfaceBuilder
    {
        public bool isPao = true;
        private LocalizationDemo.TranslateExtension translateExt = new LocalizationDemo.TranslateExtension();

        /// <summary>
        /// A lookup that finds no element yields null, and one of a different type fails the cast,
        /// so the method stops at that step with the earlier changes already applied.
        /// </summary>
        public void buildMainScreen(ContentPage mainScreen)
        {
            Image background = mainScreen.FindByName<Image>("imgBackground");
            background.Source = "pause.png";

            Image backgroundLogo = mainScreen.FindByName<Image>("imgForteLogo");
            backgroundLogo.Source = "pao_logo.png";

            Label txtForte = mainScreen.FindByName<Label>("txtForte");
            txtForte.IsVisible = false;

            Label txtDropBox = mainScreen.FindByName<Label>("labelDropbox");
            // The text comes from the translation lookup for the key "Online-Library", so it
            // follows the app's current language.
            txtDropBox.Text = translateExt.translate("Online-Library");

            Image bgButton1 = mainScreen.FindByName<Image>("btnOption1");
            bgButton1.Source = "bgBorderPAO.png";

            Image bgButton2 = mainScreen.FindByName<Image>("btnOption2");
            bgButton2.Source = "bgBorderPAO.png";

            Image bgButton3 = mainScreen.FindByName<Image>("btnOption3");
            bgButton3.Source = "bgBorderPAO.png";

            Image imgDropBox = mainScreen.FindByName<Image>("imgDropbox");
            imgDropBox.Source = "world.png";

            Image imgLibrary = mainScreen.FindByName<Image>("imgLibrary");
            imgLibrary.Source = "library_icon_pao.png";

            Image imgFolder = mainScreen.FindByName<Image>("imgFolder");
            imgFolder.Source = "folder_icon_pao.png";

            Image imgHelp = mainScreen.FindByName<Image>("imgHelp");
            imgHelp.Source = "info_pao.png";

            Image imgAbout = mainScreen.FindByName<Image>("imgAbout");
            imgAbout.Source = "about_pao.png";

            Image imgPAOLogoLetters = mainScreen.FindByName<Image>("imgPAOLogoLetters");
            // The lettered logo is shown while the txtForte label is hidden.
            imgPAOLogoLetters.IsVisible = true;

            mainScreen.Title = "Play Along Orchestra";
        }

        /// <summary>
        /// Follows the same lookup rules as buildMainScreen, and also paints both header stack
        /// layouts black.
        /// </summary>
        public void buildScoreScreen(ContentPage scoreScreen)
        {
            Image imgPlayButton = scoreScreen.FindByName<Image>("btnPlayBack");
            imgPlayButton.Source = "play04.png";

            Image btnPlay5 = scoreScreen.FindByName<Image>("btnPlay5");
            btnPlay5.Source = "play05.png";

            Image btnPlay6 = scoreScreen.FindByName<Image>("btnPlay6");
            btnPlay6.Source = "play06.png";

            Image playButtonOptions = scoreScreen.FindByName<Image>("playButtonOptions");
            playButtonOptions.Source = "play4_options.png";

            Image metButtonOptions = scoreScreen.FindByName<Image>("metronomeButtonOptions");
            metButtonOptions.Source = "metronome_options01.png";

            Image mixerButton = scoreScreen.FindByName<Image>("mixerButton");
            mixerButton.Source = "tracks01.png";

            Image btnPlay2 = scoreScreen.FindByName<Image>("btnPlay2");
            btnPlay2.Source = "play02.png";

            Image btnPlay1 = scoreScreen.FindByName<Image>("btnPlay1");
            btnPlay1.Source = "play01.png";

            Image btnBack = scoreScreen.FindByName<Image>("btnBack");
            btnBack.Source = "back001.png";

            Image imgSonido = scoreScreen.FindByName<Image>("imgSonido");
            imgSonido.Source = "sonido_pao.png";
                
            Image btnMetronome = scoreScreen.FindByName<Image>("metronomeBtn");
            btnMetronome.Source = "metronome_options01.png";

            Button loopButton = scoreScreen.FindByName<Button>("loopButton");
            // A Button has no Source, so its icon goes through the Image property.
            loopButton.Image = "loop_pao.png";

            Image changeCursorPAO = scoreScreen.FindByName<Image>("ChangeCursor");
            changeCursorPAO.Source = "cursor_on_pao.png";

            Image pianoButton = scoreScreen.FindByName<Image>("pianoButton");
            pianoButton.Source = "piano_pao.png";

            Label titleLabel = scoreScreen.FindByName<Label>("lblTitle");
            titleLabel.Text = "PlayAlong Orchestra";

            StackLayout stackLy = scoreScreen.FindByName<StackLayout>("stackLy");
            stackLy.BackgroundColor = Color.Black;

            StackLayout stackLyTitle = scoreScreen.FindByName<StackLayout>("stackLyTitle");
            stackLyTitle.BackgroundColor = Color.Black;
        }

        public string getIntroSound()
        {
            return "start_pao.mp3";
        }

        public string getBGPao()
        {
            // The same file buildMainScreen puts into imgBackground.
            return "pause.png";
        }

        public Color getPAOColor()
        {
            // 216, 161 and 107 are D8, A1 and 6B in hex, so this and getPAOHexColor give the same
            // colour.
            return Color.FromRgb(216,161, 107);
        }

        public string getPAOHexColor()
        {
            return "#D8A16B";
        }
    }
}
