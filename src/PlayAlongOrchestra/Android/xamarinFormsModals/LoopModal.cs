/*
 * Builds a modal page for editing the score's loop: a checkbox to enable it, and numeric start and
 * end entries filled with the caller's values. OK pops the modal, reads the controls and reports
 * the result through scoreScreen.onLoopDialogClosed. Cancel pops it without calling back, so the
 * caller keeps its old settings. The background image stays at its default unless the interface
 * builder reports isPao, in which case the builder supplies it.
 */
using System;
using LocalizationDemo;
using Xamarin.Forms;

namespace WelteRix.xamarinFormsModals
{
    class LoopModal:ContentPage
    {
        /// <summary>
        /// Set in the constructor, before the OK handler can run; it receives the dialog result.
        /// </summary>
        private ScoreScreen scoreScreen;
        private TranslateExtension translateExt=new TranslateExtension();
        private WelteRix.xamarinFormsCustomComponents.PAOInterfaceBuilder paoIB=new WelteRix.xamarinFormsCustomComponents.PAOInterfaceBuilder();
        /// <summary>
        /// Default background image name, replaced in the constructor when paoIB.isPao is true.
        /// </summary>
        private String bgModal = "background2.png";
        public LoopModal (INavigation navigation, Boolean loopActivated, int loopStart, int loopEnd, ScoreScreen contentPage)
        {
            Label lblLoop = new Label {
                Text = translateExt.translate ("Loop"),
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };


            CustomCheckbox checkbox = new CustomCheckbox
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 50,
                Checked = loopActivated,
                BackgroundColor = Color.Transparent
            };
            Label lblCheckbox = new Label {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = translateExt.translate ("Enable Loop"),
                TextColor = Color.White
            };
            Label lblStart = new Label {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 60,
                Text = translateExt.translate ("Start") + ":",
                TextColor = Color.White
            };
            // Start and end are shown as whole numbers taken from the caller's values.
            CustomEntry txtInputStart = new CustomEntry {
                WidthRequest = 100,
                Keyboard = Keyboard.Numeric,
                IsNumeric = true,
                Text = loopStart + "",
                TextColor = Color.Black,
            };
            Label lblEnd = new Label {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 60,
                Text = translateExt.translate ("End") + ":",
                TextColor = Color.White
            };
            CustomEntry txtInputEnd = new CustomEntry {
                WidthRequest = 100,
                Keyboard = Keyboard.Numeric,
                IsNumeric = true,
                Text = loopEnd + "",
                TextColor = Color.Black,
            };
            this.scoreScreen = contentPage;
            Button btnOK = new Button { Text = translateExt.translate ("Ok"), WidthRequest = 100, BackgroundColor = Color.FromRgb (0.8, 0.8, 0.8) };

            // The modal is popped before the values are read. The controls are still held by this
            // closure, so reading them afterwards works, and the callback runs only once the page
            // is gone.
            btnOK.Clicked += async (s, e) => {
                await navigation.PopModalAsync ();
                loopActivated = checkbox.Checked.Value;
                // Empty or non-numeric text keeps the value passed in. For example, with loopStart
                // 4, typing "x" reports 4.
                loopStart = int.TryParse (txtInputStart.Text, out int start) ? start : loopStart;
                loopEnd = int.TryParse (txtInputEnd.Text, out int end) ? end : loopEnd;
                scoreScreen.onLoopDialogClosed (loopActivated, loopStart, loopEnd);
            };

            Button btnCancel = new Button { Text = translateExt.translate ("Cancel"), WidthRequest = 100, BackgroundColor = Color.FromRgb (0.8, 0.8, 0.8) };
            // Cancel only closes the page; the score screen is not notified.
            btnCancel.Clicked += async (s, e) => {
                await navigation.PopModalAsync ();
            };

            StackLayout buttonsLayout = new StackLayout { Children = { btnOK, btnCancel }, Orientation = StackOrientation.Horizontal };

            //Define the loop and buttons
            StackLayout chechBoxLayout = new StackLayout {
                Children =
                {
                    checkbox,
                    lblCheckbox
                },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            StackLayout startLayout = new StackLayout {
                Children =
                {
                    lblStart,
                    txtInputStart
                },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            StackLayout endLayout = new StackLayout {
                Children =
                {
                    lblEnd,
                    txtInputEnd
                },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // FromRgba with integer arguments uses 0-255 channels, so an alpha of 90 gives a
            // mostly transparent white panel over the background.
            var mainLayout = new StackLayout {
                Children =
                {
                    lblLoop,
                    chechBoxLayout,
                    startLayout,
                    endLayout,
                    buttonsLayout
                },
                Padding = new Thickness (20, 0, 20, 0),
                BackgroundColor = Color.FromRgba (255, 255, 255, 90),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical
            };

            if (paoIB.isPao) {
                bgModal = paoIB.getBGPao ();
            }
            var ImgBackgroundModal = new Image () {
                Source = this.bgModal,
                Aspect = Aspect.Fill
            };

            // Both children sit in the grid's single cell. The image is added first, so it draws
            // behind the panel and stretches to fill with Aspect.Fill.
            var gridLayout = new Grid () {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { ImgBackgroundModal, mainLayout }
            };

            // The same image is also set as the page background.
            this.BackgroundImage = bgModal;
            this.Content = gridLayout;


        }
    }

}
