using System;
using System.IO;
using System.Threading.Tasks;
using LocalizationDemo;
using WelteRix.softSynth;
using WelteRix.utilities;
using WelteRix.xamarinFormsCustomComponents;
using WelteRix.xamarinFormsDrawingSkia;
using Xamarin.Forms;

namespace WelteRix.xamarinFormsModals
{
    /// <summary>
    /// Biblioteca local: las partituras y subcarpetas de una carpeta de ForteLibrary, en el almacenamiento del dispositivo.
    /// </summary>
    class LibraryModal : ContentPage
    {
        public static string FORTE_FILE_IMAGE = "forte_file.png";
        public static string MIDI_FILE_IMAGE = "midi_file.png";
        public static string XML_FILE_IMAGE = "xml_file.png";
        public static string PAO_FILE_IMAGE = "pao_file.png";
        public static string FOLDER_IMAGE = "folder_icon.png";
        public static string LIBRARY_FOLDER = "ForteLibrary";

        private MainScreen mainScreen;
        private FileManager fileManager = new FileManager();
        private FileManagerPlatform fileManagerPlatform = new FileManagerPlatform();
        private TranslateExtension translateExt = new TranslateExtension();
        private PAOInterfaceBuilder paoIB = new PAOInterfaceBuilder();
        private String bgModal = "background2.png";

        /// <summary>
        /// Lista la carpeta folder de la biblioteca (null: la carpeta principal).
        /// </summary>
        public LibraryModal(MainScreen mainScreen, String folder, SoftSynth softSynth)
        {
            this.mainScreen = mainScreen;

            String path = fileManagerPlatform.getStorageDirectory() + "/" + LIBRARY_FOLDER;
            if (folder != null)
            {
                path += "/" + folder;
            }
            // Creates ForteLibrary, or the subfolder, on first use so GetDirectories and GetFiles
            // do not throw DirectoryNotFoundException. If the folder exists, nothing changes.
            Directory.CreateDirectory(path);

            StackLayout listLayout = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(20, 10, 20, 10) };
            listLayout.Children.Add(new Label { Text = path, TextColor = Color.White });

            String[] directories = Directory.GetDirectories(path);
            // Ordinal sort is case-sensitive and culture-independent, so upper-case names list
            // before lower-case ones on every device.
            Array.Sort(directories, StringComparer.Ordinal);
            foreach (String directory in directories)
            {
                // subfolder is declared inside the loop body, so each tap closure captures its own
                // folder path.
                String subfolder = Path.GetFileName(directory);
                if (folder != null)
                {
                    subfolder = folder + "/" + subfolder;
                }
                listLayout.Children.Add(createItem(FOLDER_IMAGE, Path.GetFileName(directory), () =>
                {
                    Navigation.PushAsync(new LibraryModal(mainScreen, subfolder, softSynth));
                }));
            }

            String[] files = Directory.GetFiles(path);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (String file in files)
            {
                String fileName = Path.GetFileName(file);
                // Files that are not scores are not listed.
                if (isScoreFile(fileName))
                {
                    listLayout.Children.Add(createItem(getFileImage(fileName), fileName, () =>
                    {
                        openScore(file);
                    }));
                }
            }

            if (paoIB.isPao)
            {
                bgModal = paoIB.getBGPao();
            }
            Title = translateExt.translate("Library");
            this.BackgroundImage = bgModal;
            this.Content = new ScrollView { Content = listLayout };
        }

        private bool isScoreFile(String fileName)
        {
            return fileManager.isMusicXMLFile(fileName) || fileManager.isMidiFile(fileName) || fileManager.isForteFile(fileName) || fileManager.isPAOFile(fileName);
        }

        /// <summary>
        /// Forte, MIDI and PAO are tested first. Any other score file that passes isScoreFile is
        /// shown as MusicXML.
        /// </summary>
        private String getFileImage(String fileName)
        {
            if (fileManager.isForteFile(fileName))
            {
                return FORTE_FILE_IMAGE;
            }
            else if (fileManager.isMidiFile(fileName))
            {
                return MIDI_FILE_IMAGE;
            }
            else if (fileManager.isPAOFile(fileName))
            {
                return PAO_FILE_IMAGE;
            }
            return XML_FILE_IMAGE;
        }

        private Grid createItem(String image, String text, Action onTap)
        {
            // The label's 55 left margin clears the 40-wide icon.
            Grid item = new Grid
            {
                HeightRequest = 60,
                Children =
                {
                    new Image { Source = image, WidthRequest = 40, HeightRequest = 60, HorizontalOptions = LayoutOptions.Start },
                    new Label { Text = text, TextColor = Color.White, Margin = new Thickness(55, 0, 0, 0), VerticalOptions = LayoutOptions.Center }
                }
            };
            item.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(onTap),
                NumberOfTapsRequired = 1
            });
            return item;
        }

        /// <summary>
        /// The file is read on the calling thread, so read errors surface here. Only openFile runs
        /// on the background task.
        /// </summary>
        private void openScore(String file)
        {
            String fileName = Path.GetFileName(file);
            byte[] data = File.ReadAllBytes(file);
            Task task = new Task(() =>
            {
                mainScreen.openFile(true, fileName, data);
            });
            task.Start();
        }
    }
}
