/*
 * Gathers the MusicXML values the program shares: ordered note-type and pitch-step lists,
 * attribute and credit strings, the partwise DTD identifiers, default sound settings, default page
 * and credit layout measurements, and a table of unpitched display positions. Every field is
 * static or const, so callers read them through the class name, and an instance carries no state.
 * The index constants are positions in the note-type list, so the two must be kept in step when
 * either changes. getUnpitchedList builds a new dictionary on every call rather than handing out a
 * shared one.
 */
using System;
using System.Collections.Generic;

namespace WelteRix.musicxmlUtilities
{
    public class MusicXMLConstants
    {
        /// <summary>
        /// Ordered from the shortest note type to the longest, each entry lasting twice as long as
        /// the one before it, so moving one index up doubles a duration; for example eighth sits at
        /// 7 and quarter at 8. Reordering this list changes what the index constants below point
        /// to.
        /// </summary>
        public static readonly List<notetypevalue> musicXMLTypes = new List<notetypevalue>
        {
                notetypevalue.Item1024th,notetypevalue.Item512th,notetypevalue.Item256th,
                notetypevalue.Item128th,notetypevalue.Item64th,notetypevalue.Item32nd,
                notetypevalue.Item16th,notetypevalue.eighth,notetypevalue.quarter,
                notetypevalue.half,notetypevalue.whole,notetypevalue.breve,notetypevalue.@long,
                notetypevalue.maxima
        };
        /// <summary>
        /// The seven diatonic steps in ascending order from C, so an index gives the step within an
        /// octave: C is 0 and B is 6.
        /// </summary>
        public static readonly List<step> musicXMLPitches = new List<step>
        {
                step.C,step.D,step.E,step.F,step.G,step.A,step.B,
        };
        public const string HIDE_SHOW_FIELD = "hide/show";
        public const string wideVibrato = "wide vibrato";
        public const string vibrato = "vibrato";
        public const string major = "major";
        public const string minor = "minor";
        public const string creditTitle = "title";
        public const string creditSubTitle = "subtitle";
        public const string creditComposer = "composer";
        public const string creditArranger = "arranger";
        public const string creditLyricist = "lyricist";
        public const string creditOpus = "opus number";
        public const string creditRights = "rights";
        public const string BarStyleHeavy = "heavy";
        public const string Up = "up";
        public const string Down = "down";
        public const string YES = "yes";
        public const string NO = "no";
        /// <summary>
        /// Public and system identifiers of the MusicXML 3.0 partwise DTD, the pair a document type
        /// declaration at the top of a partwise file names.
        /// </summary>
        public const string publicId = "-//Recordare//DTD MusicXML 3.0 Partwise//EN";
        public const string systemID = "http://www.musicxml.org/dtds/partwise.dtd";
        public const Double defaultVolume = 100.0;
        public const int tremoloCorchea = 1;
        public const int tremoloSemicorchea = 2;
        public const int tremoloFusa = 3;
        public const int tremoloSemiFusa = 4;
        /// <summary>
        /// Positions in musicXMLTypes: counting from Item1024th at 0, Item64th is at 4, Item32nd at
        /// 5, Item16th at 6, eighth at 7 (which has no constant here), quarter at 8 and half at 9.
        /// </summary>
        public const int index64 = 4;
        public const int index32 = 5;
        public const int index16 = 6;
        public const int indexQuarter = 8;
        public const int indexHalf = 9;
        public const int defaultProgramNumber = 0;
        public const int defaultBank = 0;
        public const Double defaultPan = 0.0;
        public const int oct_8 = 8;
        public const int oct_15 = 15;
        /// <summary>
        /// DEFAULT_TITLE_X, 595.44, is exactly half of DEFAULT_PAGE_WIDTH, 1190.88, so the title's
        /// default x position is the page's horizontal midpoint.
        /// </summary>
        public const float DEFAULT_TITLE_X = 595.44f;
        public const float DEFAULT_TITLE_Y = 85f;
        public const int DEFAULT_TITLE_FONT_SIZE = 24;
        public const float DEFAULT_SUBTITLE_X = 595.276f;
        public const float DEFAULT_SUBTITLE_Y = 140f;
        public const int DEFAULT_SUBTITLE_FONT_SIZE = 14;
        public const float DEFAULT_COMPOSER_X = 1000f;
        public const float DEFAULT_COMPOSER_Y = 140f;
        public const int DEFAULT_COMPOSER_FONT_SIZE = 12;
        public const float DEFAULT_POET_X = 100f;
        public const float DEFAULT_POET_Y = 140f;
        public const int DEFAULT_POET_FONT_SIZE = 12;
        public const float DEFAULT_COPYRIGHT_X = 595.276f;
        public const float DEFAULT_COPYRIGHT_Y = 40.386f;
        public const int DEFAULT_COPYRIGHT_FONT_SIZE = 14;
        public const double DEFAULT_PAGE_WIDTH = 1190.88;
        public const double DEFAULT_PAGE_HEIGHT = 1683.36;
        public const double DEFAULT_LEFT_MARGIN = 80;
        public const double DEFAULT_RIGHT_MARGIN = 60;
        public const double DEFAULT_TOP_MARGIN = 62;
        public const double DEFAULT_BOTTOM_MARGIN = 125;
        public const double DEFAULT_START_LEFT_MARGIN = 110;
        public const double MAXIMUM_START_LEFT_MARGIN = 300;
        public const double DEFAULT_TOP_SYSTEM_DISTANCE = 265;
        public const double DEFAULT_NORMAL_PAGE_TOP_SYSTEM_DISTANCE = 200;
        public const double DEFAULT_SYSTEM_DISTANCE = 116;
        public const double STAFF_DISTANCE = 65;
        public const int MAX_VOLUME = 100;
        public const int MAX_PAN = 180;

        /// <summary>
        /// Every member is static, so an instance holds nothing; the class is normally read through
        /// its name.
        /// </summary>
        public MusicXMLConstants() { }

        #region unpitched

        /// <summary>
        /// Builds a new map on each call, so a caller can change its copy without affecting anyone
        /// else's. Keys run without gaps from 28 to 88, 61 entries, each mapping to a step and an
        /// octave given as text. A key outside that range is absent, so the indexer throws
        /// KeyNotFoundException and TryGetValue returns false; each key is added once, so no Add
        /// call meets a duplicate.
        /// </summary>
        public static Dictionary<int, unpitched> getUnpitchedList()
        {
            Dictionary<int, unpitched> unpitchedToStepOctave = new Dictionary<int, unpitched>();
            // Keys 28 through 35 all map to F in octave 5.
            unpitchedToStepOctave.Add(28, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(29, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(30, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(31, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(32, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(33, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(34, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(35, new unpitched(step.F, "5"));
            // From 36 to 65 the positions vary between octaves 4 and 5, and several keys share one
            // position, such as 38, 39 and 41 all at C 5.
            unpitchedToStepOctave.Add(36, new unpitched(step.F, "4"));
            unpitchedToStepOctave.Add(37, new unpitched(step.F, "4"));
            unpitchedToStepOctave.Add(38, new unpitched(step.C, "5"));
            unpitchedToStepOctave.Add(39, new unpitched(step.C, "5"));
            unpitchedToStepOctave.Add(40, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(41, new unpitched(step.C, "5"));
            unpitchedToStepOctave.Add(42, new unpitched(step.A, "5"));
            unpitchedToStepOctave.Add(43, new unpitched(step.G, "5"));
            unpitchedToStepOctave.Add(44, new unpitched(step.A, "4"));
            unpitchedToStepOctave.Add(45, new unpitched(step.D, "4"));
            unpitchedToStepOctave.Add(46, new unpitched(step.D, "5"));
            unpitchedToStepOctave.Add(47, new unpitched(step.E, "5"));
            unpitchedToStepOctave.Add(48, new unpitched(step.E, "5"));
            unpitchedToStepOctave.Add(49, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(50, new unpitched(step.A, "5"));
            unpitchedToStepOctave.Add(51, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(52, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(53, new unpitched(step.B, "5"));
            unpitchedToStepOctave.Add(54, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(55, new unpitched(step.D, "5"));
            unpitchedToStepOctave.Add(56, new unpitched(step.B, "5"));
            unpitchedToStepOctave.Add(57, new unpitched(step.E, "5"));
            unpitchedToStepOctave.Add(58, new unpitched(step.B, "5"));
            unpitchedToStepOctave.Add(59, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(60, new unpitched(step.D, "5"));
            unpitchedToStepOctave.Add(61, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(62, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(63, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(64, new unpitched(step.B, "4"));
            unpitchedToStepOctave.Add(65, new unpitched(step.G, "4"));
            // Keys 66 through 88 all map to F in octave 5 again.
            unpitchedToStepOctave.Add(66, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(67, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(68, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(69, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(70, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(71, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(72, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(73, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(74, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(75, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(76, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(77, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(78, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(79, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(80, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(81, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(82, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(83, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(84, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(85, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(86, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(87, new unpitched(step.F, "5"));
            unpitchedToStepOctave.Add(88, new unpitched(step.F, "5"));
            return unpitchedToStepOctave;
        }

        #endregion
    }
}
