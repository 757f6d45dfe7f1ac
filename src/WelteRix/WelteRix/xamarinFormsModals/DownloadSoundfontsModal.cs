/*
 * A modal page that shows the soundfont files already stored on the device and downloads the ones
 * the server lists but the device lacks. The constructor builds a loading overlay with progress
 * labels, a spinner and a cancel button, then calls initListView, which builds the visible page
 * and wires the download and done buttons. The download handler fetches list.html, removes names
 * already stored locally, downloads and saves each remaining file through fileManagerPlatform, and
 * refreshes the list after each one. progressVal and soundfontsFiles are shared with
 * updateProgress, which turns byte counts into an overall percentage. Cancellation is a flag on
 * fileManagerPlatform that the loop checks after each download.
 */
using WelteRix.xamarinFormsCustomComponents;
using WelteRix.xamarinFormsDrawingSkia;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelteRix.xamarinFormsModals
{
    class DownloadSoundfontsModal : ContentPage
    {
        public const string URL_DOWNLOAD_SOUNDFONTS_DESKTOP = "https://downloads.example/dl/soundfontDesktop/";
        private LocalizationDemo.TranslateExtension translateExt = new LocalizationDemo.TranslateExtension();
        private FileManagerPlatform fileManagerPlatform = new FileManagerPlatform();
        private PAOInterfaceBuilder paoIB = new PAOInterfaceBuilder();

        ActivityIndicator activityIndicator;
        Grid gridContainer;
        StackLayout loadingLayout;
        Label lblTitle;
        Label lblSoundfonts;
        Label lblTotalFiles;
        ListView listView;
        Entry txtPath;
        /// <summary>
        /// Replaced by paoIB.getBGPao() in initListView when paoIB.isPao is set.
        /// </summary>
        string bgModal = "background2.png";
        /// <summary>
        /// Percentage of files already finished. It is set once per file in the download loop and
        /// used by updateProgress as the base to add to.
        /// </summary>
        double progressVal;
        List<string> sf2Files;
        /// <summary>
        /// Number of names to download. It is the divisor for both percentage formulas.
        /// </summary>
        int soundfontsFiles;

        /// <summary>
        /// porcentaje de transparencia del fondo para los items del modal.
        /// </summary>
        private const int TRANSPARENCY_GRAY = 80;


        public DownloadSoundfontsModal()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            lblTitle = new Label() { HorizontalOptions = LayoutOptions.CenterAndExpand, Text = translateExt.translate("Progress") + ": 0%", TextColor = Color.LightGreen };
            lblSoundfonts = new Label() { HorizontalOptions = LayoutOptions.CenterAndExpand, Text = "", TextColor = Color.LightGreen };
            lblTotalFiles = new Label() { HorizontalOptions = LayoutOptions.CenterAndExpand, Text = "", TextColor = Color.LightGreen };
            activityIndicator = new ActivityIndicator { Color = Color.LightGreen, IsVisible = false, IsRunning = false, VerticalOptions = LayoutOptions.CenterAndExpand };

            if (paoIB.isPao)
            {
                activityIndicator.Color = paoIB.getPAOColor();
                lblTitle.TextColor = paoIB.getPAOColor();
                lblSoundfonts.TextColor = paoIB.getPAOColor();
                lblTotalFiles.TextColor = paoIB.getPAOColor();
            }

            Button cancelButton = new Button
            {
                Text = translateExt.translate("Cancel"),
                BackgroundColor = Color.FromRgb(0.8, 0.8, 0.8),
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                HeightRequest = 50,
                WidthRequest = 100,
            };
            // Only raises the flag. The download loop checks it after the current file's download
            // returns and stops before saving that file.
            cancelButton.Clicked += async (sender, e) =>
            {
                fileManagerPlatform.setCancel(true);
            };

            loadingLayout = new StackLayout()
            {
                Children = { lblTitle,lblSoundfonts,lblTotalFiles,activityIndicator, cancelButton },
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The centred stack is wrapped in a full-size layer of black at alpha 130 of 255
            // (about half opaque). Adding this layer to gridContainer covers and dims the page.
            // The field keeps the outer layer.
            loadingLayout = new StackLayout()
            {
                Children = { loadingLayout },
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 130)
            };

            // initListView is async void and is not awaited, so Content is only set after
            // getFileList completes. Until then the page has no content.
            initListView();
        }

        private async void initListView()
        {
            Label labelTitle = new Label()
            {
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                FontSize = 16,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "Forte Reader"
            };

            StackLayout layoutTitle = new StackLayout
            {
                Children = { labelTitle },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(""),
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                HeightRequest = 25
            };

            Button btnDownload = new Button
            {
                Text = translateExt.translate("Download Soundfonts"),
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromRgba(160, 160, 160, TRANSPARENCY_GRAY),
                TextColor = Color.White,
                WidthRequest = 250,
                HeightRequest = 50
            };

            Button btnDone = new Button
            {
                Text = translateExt.translate("Done"),
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromRgba(160, 160, 160, TRANSPARENCY_GRAY),
                TextColor = Color.White,
                WidthRequest = 120,
                HeightRequest = 50
            };

            listView = new ListView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = await fileManagerPlatform.getFileList(),
                ItemTemplate = new DataTemplate(() =>
                {
                    Label label = new Label();
                    // The "." path binds the label to the item itself, so each row shows the file
                    // name string.
                    label.SetBinding(Label.TextProperty, ".");
                    label.TextColor = Color.White;

                    return new CustomViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(0, 5),
                            Orientation = StackOrientation.Horizontal,
                            Children =
                                {
                                    new StackLayout
                                    {
                                        VerticalOptions = LayoutOptions.Center,
                                        Spacing = 0,
                                        Children =
                                        {
                                            label
                                        }
                                    }
                                }
                        },
                        SelectedBackgroundColor = Color.Black

                    };
                }),
                BackgroundColor = Color.Transparent
            };

            StackLayout stLayout = new StackLayout
            {
                Children = { btnDownload, btnDone },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };


            Label lblPath = new Label()
            {
                Text = "  SF2 " + translateExt.translate("Path"),
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                TextColor = Color.LightGray
            };

            txtPath = new Entry
            {
                Text = getPath(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black,
                TextColor = Color.White
            };
            // Entry_TextChanged puts the platform path back on every edit, so the text cannot be
            // changed from the UI.
            txtPath.TextChanged += Entry_TextChanged;

            StackLayout stackPath = new StackLayout
            {
                Children = { txtPath },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            StackLayout contentLayout = new StackLayout
            {
                Children = { layoutTitle, stLayout, lblPath, stackPath, listView },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            if (paoIB.isPao)
            {
                bgModal = paoIB.getBGPao();
                labelTitle.Text = "PlayAlong Orchestra";
            }
            Image imgBackground = new Image { Source = bgModal, Aspect = Aspect.Fill };

            gridContainer = new Grid
            {
                Children = {
                        imgBackground,
                        contentLayout
                    },
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            BackgroundImage = bgModal;
            Content = gridContainer;

            btnDownload.Clicked += async (sender, e) =>
            {
                activityIndicator.IsRunning = true;
                activityIndicator.IsVisible = true;
                // Added as the last grid child, so it is drawn on top of contentLayout until it is
                // removed after the loop.
                gridContainer.Children.Add(loadingLayout);
                // Clears any cancel left over from an earlier run; otherwise the loop would stop
                // after the first file.
                fileManagerPlatform.setCancel(false);
                // Gets an empty list when the request fails, in which case the loop below does
                // nothing.
                sf2Files = await querySoundfontsToDownload();

                var toDelete = await fileManagerPlatform.getFileList();
                // List.Remove drops only the first match, so a name listed twice by the server
                // keeps one copy.
                foreach (string s in toDelete)
                {
                    sf2Files.Remove(s);
                }

                soundfontsFiles = 0;
                foreach (string s in sf2Files)
                {
                    if (s.EndsWith(".sf2") || s.EndsWith(".dls") || s.EndsWith(".txt"))
                    {
                        soundfontsFiles++;
                    }
                }

                int curSF2File = 0;
                foreach (string sf2File in sf2Files)
                {
                    // Counts finished files. For example, with 8 files, while the third downloads
                    // curSF2File is 2 and the result is 2 * 100 / 8 = 25%.
                    progressVal = (int)((curSF2File) * 100.0 / soundfontsFiles);
                    lblTitle.Text = translateExt.translate("Progress") + ": " + progressVal + "%";
                    lblSoundfonts.Text = sf2File;
                    // Shows finished files over the total, such as "File: 2/8" while the third
                    // file downloads.
                    lblTotalFiles.Text = translateExt.translate("File") + ": " + curSF2File + "/" + sf2Files.Count;
                    byte[] bytesFile = await downloadSoundfontsToDownload(sf2File);
                    // On cancel the downloaded bytes are dropped. Execution still reaches the
                    // lines after the loop, which hide the overlay.
                    if (fileManagerPlatform.isCancel())
                    {
                        break;
                    }
                    if (bytesFile != null) this.fileManagerPlatform.saveFile(sf2File, bytesFile); // a file the server failed to send is not saved as downloaded
                    // Counted even when bytesFile was null, so a failed file still moves the
                    // progress forward.
                    curSF2File++;
                    // Refreshes the list after each file so saved names appear while the run
                    // continues.
                    listView.ItemsSource = await fileManagerPlatform.getFileList();
                }
                activityIndicator.IsRunning = false;
                activityIndicator.IsVisible = false;
                gridContainer.Children.Remove(loadingLayout);
            };

            btnDone.Clicked += async (sender, e) =>
            {
                // Closes the modal but does not set the cancel flag.
                await Navigation.PopModalAsync();
            };
        }

        /// <summary>
        /// Informacion en el entry.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting the same value again raises no further TextChanged, so this does not
            // recurse.
            txtPath.Text = getPath();
        }

        /// <summary>
        /// Obtiene el path de los soundfonts en la plataforma actual.
        /// </summary>
        /// <returns>Path en cadena de caracteres.</returns>
        private string getPath()
        {
            return fileManagerPlatform.getSoundfontsPath();
        }

        /// <summary>
        /// Descarga la lista de soundfonts presentes en el servidor.
        /// </summary>
        /// <returns>una lista de nombres de archivo o una lista vacía en caso de error.</returns>
        private async Task<List<string>> querySoundfontsToDownload()
        {
            try
            {
                List<string> soundfontsFiles = new List<string>();
                // The server list is read from list.html under the platform's soundfonts URL.
                string response = await getSoundfontsToDownload(fileManagerPlatform.getSoundfontsURL() + "list.html");
                if (response == null)
                {
                    return soundfontsFiles;
                }
                StringReader reader = new StringReader(response);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Lines are expected as one name per line with a trailing <br>. For example,
                    // "piano.sf2<br>" becomes "piano.sf2". A line with other markup or trailing
                    // spaces fails the case-sensitive ending check and is skipped.
                    line = line.Replace("<br>", "");
                    if (line.EndsWith(".sf2") || line.EndsWith(".dls") || line.EndsWith(".txt"))
                    {
                        soundfontsFiles.Add(line);
                    }

                }
                return soundfontsFiles;
            }
            catch (HttpRequestException)
            {
            }
            // Reached only when the request threw HttpRequestException. A null response returns
            // earlier with the same empty result.
            return new List<string>();
        }

        /// <summary>
        /// Descarga una lista de soundfonts
        /// </summary>
        /// <param name="url">ruta del servidor donde se generó la lista de soundfonts</param>
        public async Task<string> getSoundfontsToDownload(string url)
        {
            // A new HttpClient is created per call and disposed with the response.
            using (var client = new HttpClient())
            using (HttpResponseMessage response = await client.GetAsync(url))
            {
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                // A non-success status gives null, which querySoundfontsToDownload turns into an
                // empty list.
                return null;
            }
        }

        /// <summary>
        /// Descarga un arreglo de bytes para generar un archivo sf2 y posteriormente guardalo.
        /// </summary>
        /// <param name="sf2File">Archivo en el servidor web</param>
        /// <returns>Arreglo de bytes que representa el archivo SF2.</returns>
        private async Task<byte[]> downloadSoundfontsToDownload(string sf2File)
        {
            // Passes this page to the platform download, which gives it access to updateProgress.
            return await fileManagerPlatform.downloadSoundfontsToDownload(sf2File, this);
        }

        public void updateProgress(long receivedBytes, long totalBytes)
        {
            // Adds the current file's share of the total to the finished-file percentage. For
            // example, with 8 files, progressVal 25 and half the bytes received, 0.5 × 12.5 = 6.25
            // is truncated to 6, giving 31%.
            lblTitle.Text = translateExt.translate("Progress") + ": " + ((int)(progressVal + ((int)((float)receivedBytes / totalBytes * (100.0f / soundfontsFiles))))) + "%";
        }
    }
}
