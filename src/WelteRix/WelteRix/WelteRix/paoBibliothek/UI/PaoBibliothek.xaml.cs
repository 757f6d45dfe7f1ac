/*
 * Shows one page of library scores in fifteen fixed image and label tiles from the XAML, filtered
 * and paged through a BibliotekManager. The constructor attaches a tap handler to each tile, takes
 * the search text as the query, resets to the first page and fills the tiles. The search, previous
 * and next handlers repeat that refresh. Tapping a filled tile works out the score's download
 * address from its thumbnail source, downloads the file and passes the bytes to the MainScreen,
 * with a loading overlay shown meanwhile.
 */
using LocalizationDemo;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelteRix.paoBibliothek.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaoBibliothek : ContentPage
    {
        TranslateExtension translateExt = new TranslateExtension();
        private BibliotekManager bibliotekManager;
        private MainScreen mainScreen;
        private Entry entrySearch;
        private Label lblPage1;
        private Grid btnContainer11;
        private Button btnLogout1;

        xamarinFormsDrawingSkia.FileManagerPlatform fileManager = new xamarinFormsDrawingSkia.FileManagerPlatform();

        private List<Image> imgBibliotheks = new List<Image>();
        private List<Label> textsBibliotheks = new List<Label>();

        xamarinFormsCustomComponents.PAOInterfaceBuilder paoInterfaceBuilder = new xamarinFormsCustomComponents.PAOInterfaceBuilder();

        public PaoBibliothek (BibliotekManager bibliotekManager, MainScreen mainScreen)
		{
			InitializeComponent ();
            entrySearch = FindByName<Entry>("txtSearch");
            lblPage1 = FindByName<Label>("lblPage");
            btnContainer11 = FindByName<Grid>("btnContainer0");
            btnLogout1 = FindByName<Button>("btnLogout");

            this.bibliotekManager = bibliotekManager;
            this.mainScreen = mainScreen;

            // Tiles are numbered 1 to 15 in XAML, and the label names are spelled "lblTtitle". One
            // recognizer serves both the image and the label, so tapping either opens the same
            // score.
            for (int i = 1; i <= 15; i++)
            {
                Image imgBibliothek = (Image)FindByName("imgBibliothek" + i);
                Label labelBibliothek = (Label)FindByName("lblTtitle" + i);
                /*tocando na imagem eh possível escolher abrir um score*/
                var g = new TapGestureRecognizer
                {
                    Command = new Command(() => openScore(imgBibliothek, labelBibliothek)),
                    NumberOfTapsRequired = 1
                };
                // Both lists are filled in tile order, so index i in each refers to the same tile
                // and to the i-th file name on the page.
                this.imgBibliotheks.Add(imgBibliothek);
                imgBibliothek.GestureRecognizers.Add(g);
                this.textsBibliotheks.Add(labelBibliothek);
                labelBibliothek.GestureRecognizers.Add(g);
            }
            bibliotekManager.setQuery(entrySearch.Text);
            bibliotekManager.resetPage();
            updateItems();
        }

        /// <summary>
        /// Tiles are filled in order from the current page's file list. Tiles past the end of the
        /// list, or every tile if the list is null, are cleared.
        /// </summary>
        private async void updateItems() 
        {
            List<string> fileNames = await bibliotekManager.getSongList();
            for (int i = 0; i < imgBibliotheks.Count; i++)
            {
                if (fileNames != null && i < fileNames.Count)
                {
                    // For example, "Song.pao" gets the thumbnail "Song-150x150.png" from
                    // getURLFile, and the title "Song".
                    imgBibliotheks[i].Source = bibliotekManager.getURLFile(fileNames[i].Replace(".pao", "-150x150.png"));
                    textsBibliotheks[i].Text = fileNames[i].Replace(".pao", "");
                }
                else 
                {
                    imgBibliotheks[i].Source = "";
                    textsBibliotheks[i].Text = "";
                }
            }
            // Page numbers are shown one-based. getCurPage 0 with getPages 2 displays "1 / 3"
            // after the translated prefix.
            lblPage1.Text = translateExt.translate("PageNumer")  + (bibliotekManager.getCurPage() + 1) + " / " + ( bibliotekManager.getPages() + 1);
        }

        private async void openScore(Image imgScore, Label labelBibliothek) 
        {
            // An empty title marks a cleared tile, so tapping it does nothing.
            if (string.IsNullOrEmpty(labelBibliothek.Text))
                return;
            Device.BeginInvokeOnMainThread(() => { showLoadingMessage(); });
            // This reverses the thumbnail mapping: ".../My Song-150x150.png" becomes
            // ".../My%20Song.pao". Everything before the first "h" in the source's string form is
            // then dropped.
            string source = imgScore.Source.ToString();
            source = source.Replace("-150x150.png", ".pao");
            source = source.Replace(" ", "%20");
            int iPos = source.IndexOf("h");
            source = source.Substring(iPos);
            byte[] curFile = await bibliotekManager.downloadFile(source, null);
            // If the download returns null, nothing is opened, but the overlay is still hidden
            // below.
            if (curFile != null)
                mainScreen.openFile(true, labelBibliothek.Text + ".pao", curFile);
            Device.BeginInvokeOnMainThread(() => { removeLoadingMessage(); });
            
        }

        void logout(object sender, EventArgs args)
        {
            // The top page is captured before logout and then removed from the navigation stack.
            Page currentPage = this.Navigation.NavigationStack.Last();
            bibliotekManager.logout();
            Navigation.RemovePage(currentPage);
        }    

        void searchClick(object sender, EventArgs args)
        {
            bibliotekManager.setQuery(entrySearch.Text);
            bibliotekManager.resetPage();
            updateItems();
        }

        void previousClick(object sender, EventArgs args)
        {
            // updateItems then reloads the file list for the manager's new page.
            bibliotekManager.previousPage();
            updateItems();
        }

        void nextClick(object sender, EventArgs args)
        {
            bibliotekManager.nextPage();
            updateItems();
        }

        private StackLayout stackLayout2;
        /// <summary>
        /// The overlay is built once, on first use, and added to the btnContainer0 grid; later
        /// calls only show it again. It uses the PAO color when isPao is set, over a black
        /// background with alpha 130 of 255.
        /// </summary>
        private void showLoadingMessage()
        {
            if (stackLayout2 == null)
            {
                var lblLoading = new Label
                {
                    Text = translateExt.translate("Loading"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.LightGreen
                };

                var indicator = new ActivityIndicator
                {
                    Color = Color.LightGreen,
                    IsVisible = true,
                    IsRunning = true,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                if (paoInterfaceBuilder.isPao)
                {
                    lblLoading.TextColor = paoInterfaceBuilder.getPAOColor();
                    indicator.Color = paoInterfaceBuilder.getPAOColor();
                }


                var stackIndicator = new StackLayout
                {
                    Children = {
                        lblLoading,
                        indicator
                    },
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                stackLayout2 = new StackLayout
                {
                    Children = {
                        stackIndicator
                    },
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromRgba(0, 0, 0, 130)
                };
                
                btnContainer11.Children.Add(stackLayout2);
            }

            stackLayout2.IsVisible = true;
        }

        private void removeLoadingMessage()
        {
            // This expects showLoadingMessage to have run first. openScore queues both calls on
            // the main thread in that order, so the overlay exists by the time this runs.
            stackLayout2.IsVisible = false;
        }
    }
}
