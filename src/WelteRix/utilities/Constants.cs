/*
 * Collects the integer codes, limits and file names shared across the app, plus three small
 * helpers: a base-2 logarithm, a load-versus-save test for file chooser codes, and extension
 * stripping. The file chooser, playback speed, metronome, play mode, track action and text
 * painting codes are grouped under comments. A code should be compared only with codes from its
 * own group, since several groups reuse the same small values.
 */
using System;

namespace WelteRix.utilities
{
    public class Constants
    {

        // Dialogos FileChooser
        public const int FILECHOOSER_LOAD_FORTE_CODE = 0;
        public const int FILECHOOSER_LOAD_MIDI_CODE = 1;

        // Nueva pantalla de carga
        public const int FILECHOOSER_LOAD_MUSICXML_CODE = 2;
        public const int FILECHOOSER_LOAD_MXL_CODE = 3;
        public const int FILECHOOSER_LOAD_PAO_CODE = 4;

        public const int FILECHOOSER_SAVE_FORTE_CODE = 10;
        public const int FILECHOOSER_SAVE_MIDI_CODE = 11;
        public const int FILECHOOSER_SAVE_MUSICXML_CODE = 12;
        public const int FILECHOOSER_SAVE_PDF_CODE = 13;
        public const int FILECHOOSER_SAVE_IMAGE_CODE = 14;
        public const int FILECHOOSER_SAVE_MIDI_USB_RECORDING_CODE = 15;

        public const short TQN = 480;
        public const double FACTOR_GRACE = 0.6;

        /// <summary>
        /// Playback speed bounds; the metronome options that follow start at 1, not 0.
        /// </summary>
        public const int MIN_PLAY_SPEED = 50;
        public const int MAX_PLAY_SPEED = 200;
        public const int NOT_USE_METRONOME = 1;
        public const int USE_METRONOME_ONLY_AT_START = 2;
        public const int USE_METRONOME_DURING_SONG = 3;
        public const int USE_METRONOME_AT_START_AND_DURING_SONG = 4; 

        // Options for play mode
        public const int PLAY_MODE_OS_SYNTH = 0;
        public const int PLAY_MODE_FLUID_SYNTH = 1;
        public const int PLAY_MODE_USB = 2;


        // Options for PlayAlong, Parts, fullscore
        public const int PLAYM_ALONG_MODE = 0;
        public const int PLAYM_PART_MODE = 1;
        public const int PLAYM_FULL_SCORE_MODE = 2;

        // Options for normal, mute, solo
        public const int PLAY_MODE_NORMAL = 0;
        public const int PLAY_MODE_MUTE = 1;
        public const int PLAY_MODE_SOLO = 2;

        /// <summary>
        /// Both arrays have seven entries: the first rises within 0 to 11, and the second holds
        /// each of 0 to 6 once. They are readonly references only, so their elements can still be
        /// assigned.
        /// </summary>
        public static readonly int[] NUMBER_NATURAL_NOTES = { 0, 2, 4, 5, 7, 9, 11 };
        public static readonly int[] KEY_SIGNATURE_SHARPS = { 3, 0, 4, 1, 5, 2, 6 };

        /// <summary>
        /// These strings, and the int fields below that are not const, are plain static fields that
        /// any code can reassign at run time.
        /// </summary>
        public static String TMP_ASSET_FILE = "asset.tmp";
        public static String TMP_XML_FILE = "temp.xml";
        public static String TMP_WRITE_XML_FILE = "tempWrite.xml";

        public static String ETOKENEXPIRED = "ETokenExpired";

        public static String EMPTY_LINES = "-  -  -";


        public static int MAX_TIME_MIDI_PACKG = 100;

        // Tracks Activity

        public const int AddDelete = 0;
        public const int Track = 1;
        public const int Channel = 2;
        public const int Show = 3;
        public const int Play = 4;

        public const string softwareName = "Forte Movil";
        public const string defaultTitle = "<Title>";
        public const string defaultCopyright = "@<Copyright>";
        public const string defaultTrackName = "Track";

        /** Text operations */
        public const int PAINT_TITLES = 0;
        public const int PAINT_FORTE_SYMBOLS = 1; 

        public const int ALLIGN_LEFT = 0;
        public const int ALLIGN_CENTER = 1;
        public const int ALLIGN_RIGHT = 2; 

        public const int TYPEFACE_NORMAL = 0;
        public const int TYPEFACE_BOLD = 1;
        public const int TYPEFACE_ITALIC = 2;
        public const int TYPEFACE_ITALIC_BOLD = 3; 

        public static int NOTA_MINIMA = 12;
        public static int NOTA_MAXIMA = 96;

        public const String PERCUSSION_SOUNDFONT = "128_Percussion_kit.sf2";

        /** Other operations */

        public const String REQUEST_CODE = "REQUEST_CODE";

        /// <summary>
        /// Returns the floor of the base-2 logarithm by halving until x reaches 1. For example, 480
        /// gives 240, 120, 60, 30, 15, 7, 3, 1, so the result is 8. Any x of 1 or less, including 0
        /// and negatives, returns 0.
        /// </summary>
        public static int log2(int x)
        {
            int log2 = 0;
            while (x > 1)
            {
                x = x / 2;
                log2++;
            }
            return log2;
        }

        public static String getDefaultScore()
        {
            return "DefaultScore.xml";
        }

        /// <summary>
        /// Any code below 10 counts as a load code, including negative values that match no
        /// constant.
        /// </summary>
        public static bool isLoadCode(int code)
        {

            if (code < FILECHOOSER_SAVE_FORTE_CODE)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Cuts at the last dot anywhere in the string, so "a.b.xml" becomes "a.b"; a name with no
        /// dot comes back unchanged.
        /// </summary>
        public static String quitExtension(String name)
        {
            int ind = name.LastIndexOf(".");
            if (ind >= 0)
            {
                name = name.Substring(0, ind);
            }
            return name;
        }


    }
}
