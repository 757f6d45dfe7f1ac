/*
 * Builds the app's start page, where taps on buttons lead to picking a file, a three-entry recent
 * list, a library, help, an about link and either a Dropbox screen or the PAO online library. A
 * picked or recent file's bytes go to openFile on a background task, which parses them with
 * FileManager.loadFile and then, on the main thread, pushes a ScoreScreen. The recent list lives
 * in Application.Current.Properties as the key pairs file1/data1 to file3/data3, with slot 1
 * newest; saveRecentFile shifts the slots and refreshRecent redraws labels and icons from them.
 * The intro player, the one SoftSynth and the loading overlay are page state shared by these
 * paths.
 */
using WelteRix.paoBibliothek;
using WelteRix.paoBibliothek.UI;
using WelteRix.utilities;
using WelteRix.xamarinFormsCustomComponents;
using WelteRix.xamarinFormsModals;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.SimpleAudioPlayer;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelteRix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainScreen : ContentPage
    {
        /// <summary>
        /// Stays null unless playIntroSound runs in PAO mode, so every stop check tests for null
        /// before IsPlaying.
        /// </summary>
        private ISimpleAudioPlayer player = null;
        private FileManager fileManager = new FileManager();
        /// <summary>
        /// This single synthesizer is passed to every ScoreScreen, LibraryModal and DropboxModal
        /// opened from this page, so they all share one instance.
        /// </summary>
        private WelteRix.softSynth.SoftSynth softSynth = new WelteRix.softSynth.SoftSynth();
        private PAOInterfaceBuilder paoInterfaceBuilder=new PAOInterfaceBuilder();
        private LocalizationDemo.TranslateExtension translateExtension = new LocalizationDemo.TranslateExtension();
        private BibliotekManager bibliotekManager = new BibliotekManager();
        /// <summary>
        /// Created on the first showLoadingMessage call and then reused by toggling IsVisible.
        /// </summary>
        private StackLayout loadingLayout;
        private Grid gridContainer;
        /// <summary>
        /// Set while openDropbox is awaiting, so further taps on the Dropbox button during that
        /// time are ignored.
        /// </summary>
        private bool isOpeningDropbox = false;

        public MainScreen()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Each button gets a single-tap recognizer whose command calls its handler; the async
            // handlers return at their first await, so the command does not wait for navigation.
            btnDropbox.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    openDropbox();
                }),
                NumberOfTapsRequired = 1
            });

            btnStorage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    pickFile();
                }),
                NumberOfTapsRequired = 1
            });

            btnLibrary.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    openLibrary();
                }),
                NumberOfTapsRequired = 1
            });

            btnAbout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    openAbout();
                }),
                NumberOfTapsRequired = 1
            });

            btnHelp.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    openHelp();
                }),
                NumberOfTapsRequired = 1
            });

            // The three recent buttons pass slot numbers 1 to 3, which openRecent turns into the
            // fileN and dataN property keys.
            btnRecent1.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    openRecent(1);
                }),
                NumberOfTapsRequired = 1
            });

            btnRecent2.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    openRecent(2);
                }),

                NumberOfTapsRequired = 1
            });

            btnRecent3.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    openRecent(3);
                }),
                NumberOfTapsRequired = 1
            });

            // The grid named btnContainer is where showLoadingMessage later adds the overlay, so
            // it has to be looked up before any file can be opened.
            gridContainer = this.FindByName<Grid>("btnContainer");

            // Runs after InitializeComponent because it looks up the XAML labels and images by
            // name.
            refreshRecent();
            playIntroSound();

            // In PAO mode the builder restyles the page after it is fully built and wired.
            if (paoInterfaceBuilder.isPao)
            {
                paoInterfaceBuilder.buildMainScreen(this);
            }
        }

        private void playIntroSound()
        {
            var assembly = typeof(MainScreen).GetTypeInfo().Assembly;
            // The default name is never loaded: sound plays only in PAO mode, where the builder's
            // intro sound replaces it, so outside PAO mode player stays null.
            string soundFileName = "start_forte.mp3";
            if (paoInterfaceBuilder.isPao)
            {
                soundFileName = paoInterfaceBuilder.getIntroSound();
                Stream audioStream = GetEmbeddedResourceStream(assembly, soundFileName);
                player = CrossSimpleAudioPlayer.Current;
                player.Load(audioStream);
                player.Play();
            }
        }

        public System.IO.Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            // Matches by suffix because manifest resource names carry a namespace and folder
            // prefix; for example a resource named X.Sounds.intro.mp3 matches "intro.mp3" whatever
            // the letter case.
            var names = assembly.GetManifestResourceNames();

            var resourceNames = names
                .Where(x => x.EndsWith(resourceFileName, StringComparison.CurrentCultureIgnoreCase))
                .ToArray();

            // Zero matches and more than one match both throw, so a stream is returned only for
            // exactly one resource; playIntroSound does not catch this, so from the constructor it
            // propagates out of page creation.
            if (!resourceNames.Any())
            {
                throw new Exception(string.Format("Resource ending with {0} not found.", resourceFileName));
            }
            if (resourceNames.Count() > 1)
            {
                throw new Exception(string.Format("Multiple resources ending with {0} found: {1}{2}", resourceFileName, Environment.NewLine, string.Join(Environment.NewLine, resourceNames)));
            }
            return assembly.GetManifestResourceStream(resourceNames.Single());
        }

        /// <summary>
        /// Each slot is first reset to "-----" and then filled only if its fileN key exists; only
        /// the file key is checked here, and the image is left as it was when the key is missing.
        /// </summary>
        private void refreshRecent()
        {
            Label label1 = this.FindByName<Label>("label01");
            Image imgRecent1 = this.FindByName<Image>("imgRecent1");
            label1.Text = "-----";
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("file1"))
            {
                string fileName1 = Xamarin.Forms.Application.Current.Properties["file1"].ToString();
                label1.Text = fileManager.removeFileExtension(fileName1);

                changeIcon(imgRecent1, fileName1);
            }

            Label label2 = this.FindByName<Label>("label02");
            Image imgRecent2 = this.FindByName<Image>("imgRecent2");
            label2.Text = "-----";
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("file2"))
            {
                string fileName2 = Xamarin.Forms.Application.Current.Properties["file2"].ToString();
                label2.Text = fileManager.removeFileExtension(fileName2);

                changeIcon(imgRecent2, fileName2);
            }

            Label label3 = this.FindByName<Label>("label03");
            Image imgRecent3 = this.FindByName<Image>("imgRecent3");
            label3.Text = "-----";
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("file3"))
            {
                string fileName3 = Xamarin.Forms.Application.Current.Properties["file3"].ToString();
                label3.Text = fileManager.removeFileExtension(fileName3);

                changeIcon(imgRecent3, fileName3);
            }

        }

        /// <summary>
        /// The first matching test wins, in the order forte, MIDI, MusicXML, PAO; a name matching
        /// none leaves the image source unchanged.
        /// </summary>
        private void changeIcon(Image imgRecent, String fileName)
        {
            if (fileManager.isForteFile(fileName))
            {
                imgRecent.Source = LibraryModal.FORTE_FILE_IMAGE;
            }
            else if (fileManager.isMidiFile(fileName))
            {
                imgRecent.Source = LibraryModal.MIDI_FILE_IMAGE;
            }
            else if (fileManager.isMusicXMLFile(fileName))
            {
                imgRecent.Source = LibraryModal.XML_FILE_IMAGE;
            }
            else if (fileManager.isPAOFile(fileName))
            {
                imgRecent.Source = LibraryModal.PAO_FILE_IMAGE;
            }
        }

        private async void pickFile()
        {
            try
            {
                // A null result from the picker means nothing was chosen, and the method then does
                // nothing.
                FileData filedata = await CrossFilePicker.Current.PickFile();
                if (filedata != null)
                {
                    // The test is a case-insensitive suffix check, so "Song.MID" passes through
                    // ".mid"; the loop does not stop early, but the flag only ever goes from false
                    // to true.
                    string[] formats = new string[] { ".xml", ".mxl", ".musicxml", ".mid", ".midi", ".kar", ".fnfm", ".pao" };
                    bool isValidFormat = false;
                    foreach (String format in formats)
                    {
                        if (filedata.FileName.EndsWith(format, StringComparison.OrdinalIgnoreCase))
                        {
                            isValidFormat = true;
                        }
                    }
                    if (isValidFormat)
                    {
                        // Parsing runs off the UI thread, and openFile marshals its own UI work
                        // back; save is true so a newly picked file enters the recent list.
                        Task task = new Task(() =>
                        {
                            openFile(true, filedata.FileName, filedata.DataArray);
                        });
                        task.Start();
                    }
                    else
                    {
                        // Joins the accepted extensions as ".xml, .mxl, ..., .pao", with no
                        // separator after the last, and appends that list to the translated
                        // message.
                        string errorMessage = "";
                        int k = 0;
                        for (k = 0; k < formats.Length; k++)
                        {
                            errorMessage += formats[k];
                            if (k < formats.Length - 1)
                            {
                                errorMessage += ", ";
                            }
                        }
                        await DisplayAlert(translateExtension.translate("Error"), translateExtension.translate("InvalidFormat") + errorMessage, "Ok");
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the picker, reading the file or the alert above ends here and
                // is shown by its message.
                await DisplayAlert(translateExtension.translate("Error"), e.Message, "Ok");
            }
        }

        /// <summary>
        /// Slots shift down, 2 into 3 and then 1 into 2; the reverse order would overwrite slot 2
        /// before it moved, and the old slot 3 is dropped. For example, with A, B, C in slots 1 to
        /// 3, saving D gives D, A, B.
        /// </summary>
        public void saveRecentFile(String fileName, byte[] data)
        {
            if (!isAlreadySaved(fileName, data))
            {

                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("file2") && Xamarin.Forms.Application.Current.Properties.ContainsKey("data2"))
                {
                    Xamarin.Forms.Application.Current.Properties["file3"] = Xamarin.Forms.Application.Current.Properties["file2"];
                    Xamarin.Forms.Application.Current.Properties["data3"] = Xamarin.Forms.Application.Current.Properties["data2"];
                }

                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("file1") && Xamarin.Forms.Application.Current.Properties.ContainsKey("data1"))
                {
                    Xamarin.Forms.Application.Current.Properties["file2"] = Xamarin.Forms.Application.Current.Properties["file1"];
                    Xamarin.Forms.Application.Current.Properties["data2"] = Xamarin.Forms.Application.Current.Properties["data1"];
                }
                Xamarin.Forms.Application.Current.Properties["file1"] = fileName;
                Xamarin.Forms.Application.Current.Properties["data1"] = data;
                // The save to storage is not awaited, but the in-memory Properties already hold
                // the new values, so refreshRecent shows them at once.
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
                refreshRecent();
            }
        }

        /// <summary>
        /// An entry counts as already saved when its name is equal (ordinal, case-sensitive) and
        /// its byte array has the same length; the contents are not compared. For example, a
        /// 1200-byte "a.mid" in slot 2 matches a new 1200-byte "a.mid", so no slot moves and slot 2
        /// stays where it is.
        /// </summary>
        private bool isAlreadySaved(String fileName, byte[] data)
        {
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("file1") && Xamarin.Forms.Application.Current.Properties.ContainsKey("data1"))
            {
                string currendFile = Xamarin.Forms.Application.Current.Properties["file1"].ToString();
                byte[] currendData = (byte[])Xamarin.Forms.Application.Current.Properties["data1"];
                if (currendFile.Equals(fileName) && data.Length == currendData.Length)
                {
                    return true;
                }
            }

            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("file2") && Xamarin.Forms.Application.Current.Properties.ContainsKey("data2"))
            {
                string currendFile = Xamarin.Forms.Application.Current.Properties["file2"].ToString();
                byte[] currendData = (byte[])Xamarin.Forms.Application.Current.Properties["data2"];
                if (currendFile.Equals(fileName) && data.Length == currendData.Length)
                {
                    return true;
                }
            }

            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("file3") && Xamarin.Forms.Application.Current.Properties.ContainsKey("data3"))
            {
                string currendFile = Xamarin.Forms.Application.Current.Properties["file3"].ToString();
                byte[] currendData = (byte[])Xamarin.Forms.Application.Current.Properties["data3"];
                if (currendFile.Equals(fileName) && data.Length == currendData.Length)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// If either key of slot N is missing the tap does nothing; save is false, so reopening a
        /// recent file never reorders the list.
        /// </summary>
        private void openRecent(int N)
        {
            String fileKey = "file" + N;
            String dataKey = "data" + N;
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey(fileKey) && Xamarin.Forms.Application.Current.Properties.ContainsKey(dataKey))
            {
                string recentFile = Xamarin.Forms.Application.Current.Properties[fileKey].ToString();
                byte[] dataFile = (byte[])Xamarin.Forms.Application.Current.Properties[dataKey];
                Task task = new Task(() =>
                {
                    openFile(false, recentFile, dataFile);
                });
                task.Start();
            }
        }

        /// <summary>
        /// Runs on a background task: it stops the intro sound, posts the loading overlay, parses
        /// synchronously, and then in one main-thread block pushes the score, records the file if
        /// save is true and hides the overlay. A parse exception is caught and shown, score stays
        /// null, and only the overlay is hidden.
        /// </summary>
        public void openFile(bool save, String recentFile, byte[] dataFile)
        {
            if (player != null && player.IsPlaying == true)
            {
                player.Stop();
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                showLoadingMessage();
            });

            // Parsing uses a FileManager local to this call, while the field instance is used only
            // for name checks on the UI thread.
            FileManager fm = new FileManager();
            scorepartwise score = null;
            try
            {
                score = fm.loadFile(dataFile, recentFile, "user@mail.example");
            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(translateExtension.translate("Error"), e.Message, "Ok");
                });
            }

            if (score != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Built on the main thread because it creates UI, with the page's shared
                    // synthesizer.
                    ScoreScreen scoreScreen = new ScoreScreen(score, softSynth);
                    Navigation.PushAsync(scoreScreen);

                    if (save == true)
                    {
                        // Saving happens only after a successful parse, so a file that fails to
                        // load never enters the recent list.
                        saveRecentFile(recentFile, dataFile);
                    }
                    removeLoadingMessage();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    removeLoadingMessage();
                });
            }
        }

        private void openAbout()
        {
            if (paoInterfaceBuilder.isPao)
            {
                // In PAO mode the address comes from the translation key linkPAO; otherwise a
                // fixed address is opened.
                Device.OpenUri(new Uri(translateExtension.translate("linkPAO")));
            }
            else
            {
                Device.OpenUri(new Uri("https://www.notation-reader.example/en/transaction/downloads/t/?t=forte_premium"));
            }
        }

        private void openLibrary()
        {
            // The intro sound is stopped before leaving for the library so it does not keep
            // playing behind it.
            if (player != null && player.IsPlaying == true)
            {
                player.Stop();
            }
            // The page passes itself so the library can call back into it; the second argument is
            // null here.
            LibraryModal libraryModal = new LibraryModal(this, null, softSynth);
            Navigation.PushAsync(libraryModal);
        }

        private void openHelp()
        {
            HelpModal helpModal = new HelpModal(paoInterfaceBuilder.isPao);
            Navigation.PushAsync(helpModal);
        }

        /// <summary>
        /// In PAO mode the song-list update decides the route: a null result leads to the online
        /// library through openOnlineLibrary, and anything else to the login page. Outside PAO mode
        /// the intro sound is stopped and the Dropbox screen is pushed.
        /// </summary>
        public async void openDropbox()
        {
            if (isOpeningDropbox == false)
            {
                isOpeningDropbox = true;
                if (paoInterfaceBuilder.isPao)
                {
                    string songList = await bibliotekManager.updateSongList();
                    if (songList == null)
                    {
                        // openOnlineLibrary is async void and not awaited, so the guard flag is
                        // cleared before its page is pushed.
                        openOnlineLibrary();
                    }
                    else
                    {
                        PaoLogin login = new PaoLogin(this, bibliotekManager);
                        await Navigation.PushAsync(login);
                    }
                }
                else
                {
                    if (player != null && player.IsPlaying == true)
                    {
                        player.Stop();
                    }

                    DropboxModal dropboxModal = new DropboxModal(this, softSynth);
                    await Navigation.PushAsync(dropboxModal);
                }
                isOpeningDropbox = false;
            }
        }

        private async void openOnlineLibrary()
        {
            // Awaits the subscription check before the library page is created and pushed.
            bool suscription = await bibliotekManager.checkSubscription();
            PaoBibliothek bibliotek = new PaoBibliothek(bibliotekManager, this);
            await Navigation.PushAsync(bibliotek);
        }

        /// <summary>
        /// Builds the overlay once: a label and a spinner in light green, or the PAO colour in PAO
        /// mode, centred in a full-height layout over a semi-transparent black background, added to
        /// btnContainer. Later calls only make it visible again, and it must run on the main thread
        /// because it touches UI.
        /// </summary>
        private void showLoadingMessage()
        {
            if (loadingLayout == null)
            {
                Label label = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Text = translateExt.translate("Loading"),
                    TextColor = Color.LightGreen
                };

                ActivityIndicator activityIndicator = new ActivityIndicator
                {
                    Color = Color.LightGreen,
                    IsVisible = true,
                    IsRunning = true,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                if (paoInterfaceBuilder.isPao)
                {
                    label.TextColor = paoInterfaceBuilder.getPAOColor();
                    activityIndicator.Color = paoInterfaceBuilder.getPAOColor();
                }

                StackLayout messageLayout = new StackLayout
                {
                    Children = { label, activityIndicator },
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                this.loadingLayout = new StackLayout
                {
                    Children = { messageLayout },
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromRgba(0, 0, 0, 130)
                };

                this.gridContainer.Children.Add(loadingLayout);

            }

            loadingLayout.IsVisible = true;
        }

        /// <summary>
        /// Depends on showLoadingMessage having created the overlay first; with loadingLayout still
        /// null this line throws a NullReferenceException.
        /// </summary>
        private void removeLoadingMessage()
        {
            loadingLayout.IsVisible = false;
        }

        /// <summary>
        /// Used only for the loading label's text; field initializers run before the constructor
        /// body, so it is ready before any file can be opened.
        /// </summary>
        private LocalizationDemo.TranslateExtension translateExt = new LocalizationDemo.TranslateExtension();
    }
}
