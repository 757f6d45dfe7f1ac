/*
 * Computes drawing coordinates for a parsed MusicXML score, writing default-x, default-y, stems,
 * beams, accidentals and span lengths straight into the score's own objects. prepareGraphingData
 * must run first: it completes first-measure attributes, converts durations to divisionsUsed units
 * and fills one MeasureRepresentation per measure index, whose time slots are shared by that
 * measure of every showable part; it also sets minimum widths and builds the tempo list.
 * calculateGraphingData then packs those measures into lines and pages for a page size, spreads
 * spare width by duration, and links ties, slurs, wedges, octave shifts and endings across
 * measures and lines.
 */
using System;
using System.Collections.Generic;
using WelteRix.utilities;
using WelteRix.midi;
using SkiaSharp;
using System.Linq;
using WelteRix.viewers;

namespace WelteRix.musicxmlUtilities
{
    /// <summary>
    /// Keeps layout state between the two passes: the fields below are filled by
    /// prepareGraphingData and read by calculateGraphingData and the public getters.
    /// calculateGraphingData resets its own page, line and y counters on each call and reuses the
    /// prepared measure representations, so one instance holds the data of one score at a time.
    /// </summary>
    public class MusicXMLGraphicsCalculator
    {

        /// <summary>
        /// Share of the line width kept free when deciding a line break: a measure joins the line
        /// only if used width + measure width + this share stays below the line width. With a 700
        /// line the share is 140, so a 160 measure still fits after 390 (690) but not after 400
        /// (700 is not below 700).
        /// </summary>
        private const double FACTOR_DISTANCE_END_MEASURE = 0.2;

        /// <summary>
        /// Distance between staff lines. One diatonic step is half of it (5 units) in
        /// calculateYCoordinateNoteAccidental, clef heights in calculateYClef are whole multiples
        /// of it, and a time signature with a symbol is shifted left by it in assignX.
        /// </summary>
        private const float SEPARATION_LINES_IN_STAFF = 10;
        /// <summary>
        /// Blank lead-in of every measure: the starting value of getMeasureWidth, the first xStart
        /// of each measure during layout, and part of a clef's width in getInstatWidth.
        /// </summary>
        private const float MEASURE_START_SEPARATION = 15;
        /// <summary>
        /// Gap between an accidental and its note head; each stacked accidental in a slot adds
        /// ACCIDENTAL_WIDTH plus this gap to the slot width.
        /// </summary>
        private const float NOTE_SEPARATION_ACCIDENTAL = 4;
        private const float ACCIDENTAL_WIDTH = 8;
        private const float CLEF_WIDTH = 25;
        private const float KEY_SEPARATION = 15;
        private const float TIME_MEASURE_SEPARATION = 7;
        private const float TIME_WIDTH = 30;
        private const float NOTE_SEPARATION_DOT = 8;
        /// <summary>
        /// Note-head width. It offsets the second note of a close pair, puts an up-stem on the
        /// right edge of a head, places dots and glissandos after the head, and is the horizontal
        /// distance under which two slots are not beamed together.
        /// </summary>
        private const float NEGRA_WIDTH = 12.5f;
        private const float FONT_SIZE_WORDS = 18f;
        /// <summary>
        /// Gap added to a head width to form the base width of a note slot; see
        /// MINIMUN_NOTES_WIDTH.
        /// </summary>
        private const float MINIMUN_DISTANCE_BETWEEN_NOTES = 10f;
        /// <summary>
        /// Instance field rather than const because it is derived from two other constants in the
        /// constructor; read by getInstatWidth as the base width of each note slot.
        /// </summary>
        private float MINIMUN_NOTES_WIDTH;
        /// <summary>
        /// Floor for every computed measure width, so a measure with few or no objects still gets
        /// 60 units.
        /// </summary>
        private const float MINIMUN_MEASURE_LENGHT = 60f;
        private const float SEPARATION_BARLINES = 7;
        private const float SEPARATION_BALINES_DOTS = 4;
        /// <summary>
        /// Vertical offset of directions from the staff: items placed above get default-y 30, items
        /// below get -(staff height + 30), which is -70 because getStaffLenght returns 40.
        /// updateFormattedText stacks colliding texts in further steps of 30 from these values.
        /// </summary>
        private const float SEPARATION_OBJECTS_STAFF = 30;
        private const float SEPARATION_LYRICS = 15;
        private const float SEPARATION_DOTS = 5;
        /// <summary>
        /// Stem length, and also the staff height returned by getStaffLenght; note default-y values
        /// are measured down from the staff top minus this length.
        /// </summary>
        private const float LENGHT_NOTES_VERTICAL_LINE = 40f;
        private const float REST_WHOLE_WIDTH = 12f;
        /// <summary>
        /// Largest vertical rise allowed for a beam across its whole span; fillBeams limits the
        /// slope to this value divided by the span width.
        /// </summary>
        private const float MAX_BEAM_DY = 10f;
        private const float BEAM_HOOK_HORIZONTAL_LENGHT = 10;
        private const float BEAM_HOOK_VERTICAL_SEPARATION = 8;
        /// <summary>
        /// Distance below the staff top at which a whole-measure rest is drawn; prepareGraphingData
        /// sets its default-y to -15.
        /// </summary>
        private const float REST_MEASURE_POSITION = 15f;
        /// <summary>
        /// Scale applied to clef octave-mark offsets when the clef is drawn at cue size.
        /// </summary>
        private const float FACTOR_CLEF = 0.83f;

        /// <summary>
        /// Estimated width of one character, used for part-name margins, lyric widths and dot
        /// widths.
        /// </summary>
        private const int ESTIMATED_CHARACTER_LENGHT = 8;

        /// <summary>
        /// Clearance between a note's head or stem and the notations stacked above or below it in
        /// fillNoteData.
        /// </summary>
        private const int SEPARATION_NOTATIONS_NOTES = 15;

        /// <summary>
        /// With -1 the per-line measure cap is off: the break test skips a break only when the line
        /// has fewer measures than this value and the value is not -1, so lines break on width
        /// alone.
        /// </summary>
        private const int MAX_MEASURES_IN_LINE = -1;




        /// <summary>
        /// Recreated for each score in prepareGraphingData; the reader supplies credits, part
        /// names, maximum measure count and play order, the writer creates default time, key, clef
        /// and tempo objects.
        /// </summary>
        private MusicXMLDataReader musicXMLDataReader;
        private MusicXMLDataWriter musicXMLDataWriter;

        /// <summary>
        /// Every duration and position kept by this class uses this unit: convertDivisions maps a
        /// MusicXML duration in the part's own divisions into it, and updateBeams closes an
        /// unmarked beam group once one quarter, this value, has accumulated.
        /// </summary>
        private double divisionsUsed = Constants.TQN; //We are going to use 480 dots per quarter note

        /// <summary>
        /// Duration of each measure in divisionsUsed units, in measure order, taken from the
        /// longest part after prepareGraphingData has read all parts.
        /// </summary>
        private List<double> durationsMeasures;
        /// <summary>
        /// Tempo directions of the whole score. saveTempos collects those of the first measure,
        /// prepareGraphingData those of later measures, and insertTempo places each by measure
        /// index and offset inside the measure; addFirstTempoToScore puts a default at the front
        /// when none starts at measure 0, offset 0.
        /// </summary>
        private List<direction> tempos;
        /// <summary>
        /// Each time signature read from an attributes element, in reading order across all parts;
        /// copies made for extra staves are not added.
        /// </summary>
        private List<time> times;
        /// <summary>
        /// Parallel to times: the measure index at which each of those time signatures appeared.
        /// </summary>
        private List<int> measureNumberTimes;

        /// <summary>
        /// One entry per measure index; each holds that measure of every showable part (getMeasures
        /// index = part index), the shared time slots, barlines, per-part note lists and the widths
        /// used for line breaking.
        /// </summary>
        private List<MeasureRepresentation> measureRepresentations;
        /// <summary>
        /// Playback measure order returned by the reader at the end of prepareGraphingData.
        /// </summary>
        private List<int> measuresPlayOrder;


        /// <summary>
        /// Set from the argument of either pass; fillAllignCredits overwrites it with the score's
        /// page-layout width when the score has one.
        /// </summary>
        private double pageWidth;

        private double pageHeight;

        /// <summary>
        /// Y at which the current page begins; advanced by calculateLineMeasuresXMusicDataPosition
        /// when page dividers are on and a line would cross the page bottom.
        /// </summary>
        private double yStartPage;
        /// <summary>
        /// Y reached after the last line plus 65, set at the end of calculateGraphingData.
        /// </summary>
        private double scoreHeight;

        /// <summary>
        /// Lines placed on the current page; a page break is only taken when this is above zero, so
        /// a page always receives at least one line.
        /// </summary>
        private int linesInPage;
        /// <summary>
        /// Incremented once per laid-out line, when the first measure of the line is stamped; reset
        /// by calculateGraphingData.
        /// </summary>
        private int pageCount;

        /// <summary>
        /// Set by the page test for the line being placed and copied to NewPage of the line's first
        /// measure of the first part.
        /// </summary>
        private bool newPage;

        /// <summary>
        /// When false, lines are stacked with no page-height check and NewPage is never set to
        /// true.
        /// </summary>
        private bool usePageDividers;


        public MusicXMLGraphicsCalculator()
        {
            // 12.5 + 10 = 22.5, the base width of a note slot in getInstatWidth.
            MINIMUN_NOTES_WIDTH = NEGRA_WIDTH + MINIMUN_DISTANCE_BETWEEN_NOTES;
        }

        /// <summary>
        /// First layout pass. Order matters: page size and credits are settled, completeAttributes
        /// gives every first measure a time and a key and clef per staff so the lookups below find
        /// them, tempos of measure 0 are saved, then each showable part is walked measure by
        /// measure. Widths are computed only after all parts are read, because a
        /// MeasureRepresentation's time slots are shared by all parts; group symbols, the default
        /// first tempo and the play order come last.
        /// </summary>
        public void prepareGraphingData(scorepartwise scorePartwise1, List<scorepartwisePart> showableParts, double pageWidth)
        {
            // Reader and writer are bound to this score; the writer also uses the reader.
            musicXMLDataReader = new MusicXMLDataReader(scorePartwise1);
            musicXMLDataWriter = new MusicXMLDataWriter(scorePartwise1, musicXMLDataReader);
            measureRepresentations = new List<MeasureRepresentation>();
            measureNumberTimes = new List<int>();
            times = new List<time>();
            durationsMeasures = new List<double>();
            tempos = new List<direction>();
            this.pageWidth = pageWidth;
            // Takes page width and height from the score's page layout if present (replacing the
            // argument) before fillCredits rebuilds the credit list from the reader's title,
            // subtitle, composer, lyricist and rights.
            fillAllignCredits(scorePartwise1);
            fillCredits(scorePartwise1);
            completeAttributes(showableParts);
            if (scorePartwise1.part != null)
            {
                if (scorePartwise1.part.Length > 0)
                {
                    // Only measure 0 of every part is scanned here; tempos of later measures are
                    // inserted while the parts are walked below, guarded by j > 0.
                    saveTempos(scorePartwise1.part, 0);
                }

                for (int i = 0; i < showableParts.Count; i++)
                {
                    scorepartwisePart part = showableParts[i];
                    // Reset to one staff; a staves count in an attributes element raises it while
                    // the part is read, and prepareGroupSymbols later reads the final value to
                    // suggest a brace for two-staff parts.
                    part.staves = 1;

                    // Every part is walked to the score's maximum measure count so each
                    // MeasureRepresentation receives one measure per part; shorter parts are
                    // padded below.
                    int maxMeasureNumber = musicXMLDataReader.getMaxMeasureNumbers();
                    if (part.measure != null)
                    {
                        // State carried across all measures of this part: the active key per staff
                        // number, the active clef per staff number, open octave shifts (a stopped
                        // one leaves a null slot), and wedge, glissando and tuplet starts waiting
                        // for their stops.
                        List<key> previousKeys = new List<key>();

                        List<clef> previousClef = new List<clef>();

                        List<octaveshift> octaveShifts = new List<octaveshift>();

                        List<wedge> wedges = new List<wedge>();

                        List<glissando> glissandos = new List<glissando>();

                        List<tuplet> tuplets = new List<tuplet>();


                        // Divisions per quarter note of this part; 1 until an attributes element
                        // sets it, and it stays in force in later measures.
                        double efectiveDivisions = 1;
                        for (int j = 0; j < maxMeasureNumber; j++)
                        {
                            // The first part to reach a measure index creates its representation;
                            // later parts add their measure to the same one.
                            if (j >= measureRepresentations.Count)
                            {
                                measureRepresentations.Add(new MeasureRepresentation());
                            }
                            MeasureRepresentation measureRepresentation = measureRepresentations[j];
                            // A part shorter than the score gets an empty measure appended, so
                            // getMeasures() index i always refers to showable part i.
                            List<scorepartwisePartMeasure> measures = new List<scorepartwisePartMeasure>(part.measure);
                            if (j >= measures.Count)
                            {
                                scorepartwisePartMeasure measureTemp = new scorepartwisePartMeasure();
                                measureTemp.Items = new object[0];
                                measures.Add(measureTemp);
                                part.measure = measures.ToArray();
                            }
                            scorepartwisePartMeasure measure = part.measure[j];
                            // Fresh extra-data list; calculateGraphingData later fills it with
                            // new-line attributes and carried-over spans.
                            measure.MeasureExtraData = new List<object>();
                            measureRepresentation.getMeasures().Add(measure);

                            // Position within the measure in divisionsUsed units:
                            // durAcumuladaLocal is where the current non-chord note starts, while
                            // duracionList holds the previous non-chord note's duration until the
                            // next non-chord note, attributes, direction or sound adds it, so
                            // chord members share a start. tempDur keeps the furthest end reached.
                            double durAcumuladaLocal = 0;
                            double tempDur = 0;
                            // Indexed by staff number minus one: a list of time slots, each slot
                            // the notes that start together (a chord).
                            List<List<List<note>>> notesList = new List<List<List<note>>>();

                            // Parallel to notesList: the duration of each slot, read by
                            // updateBeams to cut beam groups.
                            List<List<double>> duracionesAcumulada = new List<List<double>>();

                            double duracionList = 0;

                            // One entry per staff number met in the measure. A second note on the
                            // same staff nulls the entry, so after the measure a non-null entry is
                            // a staff's only note; if it is a rest, it becomes a whole-measure
                            // rest.
                            List<note> noteList = new List<note>();
                            List<int> noteListStaves = new List<int>();
                            List<key> previousKeysMeasure = new List<key>();
                            List<clef> previousClefsMeasure = new List<clef>();
                            // Built at the measure's first note and stored as what a line starting
                            // with this measure shows in front.
                            attributes attributesNewLine = null;

                            // Notes of this measure that show an accidental; fillAccidental lets a
                            // later note of the same pitch number on the same staff follow that
                            // alteration instead of the key.
                            List<note> noteAccidentals = new List<note>();

                            foreach (object obj in measure.Items)
                            {
                                //NOTES///////////////////////
                                if (obj.GetType() == typeof(note))
                                {
                                    note note = (note)obj;
                                    // Reset first; the pass after the measure may set it to yes.
                                    note.setRestMeasure(yesno.no);
                                    int staff = note.getStaffN() - 1;
                                    // Notes without a type get one derived from their duration and
                                    // this part's current divisions.
                                    if (note.type == null)
                                    {
                                        fillMusicXMLNoteType(note, efectiveDivisions);
                                    }
                                    // The first active key serves as fallback when no key carries
                                    // this note's staff number; a key whose number matches
                                    // replaces it.
                                    key key = null;
                                    for (int k = 0; k < previousKeys.Count; k++)
                                    {
                                        if (k == 0)
                                        {
                                            key = previousKeys[k];
                                        }
                                        if (previousKeys[k].getNumberInt() == note.getStaffN())
                                        {
                                            key = previousKeys[k];
                                        }
                                    }

                                    // Only a clef with a matching staff number is used;
                                    // completeAttributes adds a clef for every staff of the first
                                    // measure.
                                    clef clef = null;
                                    for (int k = 0; k < previousClef.Count; k++)
                                    {
                                        if (previousClef[k].getNumberInt() == note.getStaffN())
                                        {
                                            clef = previousClef[k];
                                        }
                                    }

                                    // The last open shift on this staff transposes the drawn
                                    // height; stopped shifts are null slots and are skipped.
                                    octaveshift octaveShift = null;
                                    for (int k = 0; k < octaveShifts.Count; k++)
                                    {
                                        if (octaveShifts[k] != null && octaveShifts[k].getNumberInt() == note.getStaffN())
                                        {
                                            octaveShift = octaveShifts[k];
                                        }
                                    }

                                    // fillAccidental runs first because
                                    // calculateYCoordinateNoteAccidental copies the note's
                                    // default-y onto the accidental it sets.
                                    fillAccidental(note, key, noteAccidentals);
                                    calculateYCoordinateNoteAccidental(note, clef, octaveShift);
                                    // stave holds the showable part index, not the MusicXML staff;
                                    // later code uses it to index getMeasures(), yMeasures and
                                    // slur and tie matching.
                                    note.stave = (short)i;

                                    // Marks the staff as having more than one note; see noteList.
                                    bool noteExists = false;
                                    for (int k = 0; k < noteListStaves.Count; k++)
                                    {
                                        if (noteListStaves[k] == note.getStaffN())
                                        {
                                            noteExists = true;
                                            noteList[k] = null;
                                        }
                                    }
                                    if (!noteExists)
                                    {
                                        noteList.Add(note);
                                        noteListStaves.Add(note.getStaffN());
                                    }

                                    List<List<note>> notesInSameTime = new List<List<note>>();

                                    List<double> staffDuracionList = new List<double>();

                                    // Grows the per-staff lists so index staff exists.
                                    while (staff >= notesList.Count)
                                    {
                                        notesList.Add(new List<List<note>>());
                                        duracionesAcumulada.Add(new List<double>());
                                    }
                                    // Notes on staff numbers outside 1..10 go into a throwaway
                                    // list and are not grouped into slots or beamed.
                                    if (staff >= 0 && staff < 10)
                                    {
                                        notesInSameTime = notesList[staff];
                                    }
                                    // A non-chord note starts a new slot: the pending duration of
                                    // the previous note is added to the position first, then this
                                    // note's converted duration becomes pending and is recorded
                                    // for the slot.
                                    if (!note.hasChord())
                                    {
                                        durAcumuladaLocal += duracionList;
                                        duracionList = 0;
                                        if (note.getDuration() != null)
                                        {
                                            duracionList = getDivisionEquivalent((double)note.getDuration().Value, efectiveDivisions);
                                        }
                                        staffDuracionList = duracionesAcumulada[staff];
                                        staffDuracionList.Add(duracionList);

                                        notesInSameTime.Add(new List<note>());
                                    }


                                    // Chord notes join the most recent slot of their staff; a
                                    // chord note arriving before any slot exists on its staff
                                    // joins none.
                                    if (notesInSameTime.Count > 0)
                                    {
                                        notesInSameTime[notesInSameTime.Count - 1].Add(note);
                                    }


                                    if (note.notations != null)
                                    {

                                        foreach (notations notations in note.notations)
                                        {
                                            foreach (object obj2 in notations.Items)
                                            {

                                                // A glissando start waits in glissandos; a stop
                                                // links both ways to every waiting start with the
                                                // same number and removes them, so the drawing code
                                                // can reach either end. A stop with no waiting start
                                                // stays unlinked.
                                                if (obj2.GetType() == typeof(glissando))
                                                {
                                                    glissando glissando = (glissando)obj2;
                                                    if (glissando.type.Equals(startstop.start))
                                                    {
                                                        glissandos.Add(glissando);
                                                    }
                                                    else
                                                    {
                                                        for (int k = 0; k < glissandos.Count; k++)
                                                        {
                                                            glissando previousGlissando = glissandos[k];
                                                            if (previousGlissando.getNumberInt() == glissando.getNumberInt())
                                                            {
                                                                glissando.otherGlissando = previousGlissando;
                                                                previousGlissando.otherGlissando = glissando;
                                                                glissandos.RemoveAt(k);
                                                                k--;
                                                            }
                                                        }
                                                    }
                                                }
                                                // Tuplets are paired the same way as glissandos,
                                                // through otherTuplet.
                                                if (obj2.GetType() == typeof(tuplet))
                                                {
                                                    tuplet tuplet = (tuplet)obj2;
                                                    if (tuplet.type.Equals(startstop.start))
                                                    {
                                                        tuplets.Add(tuplet);
                                                    }
                                                    else
                                                    {
                                                        for (int k = 0; k < tuplets.Count; k++)
                                                        {
                                                            tuplet prevTuplet = tuplets[k];
                                                            if (prevTuplet.getNumberInt() == tuplet.getNumberInt())
                                                            {
                                                                tuplet.otherTuplet = prevTuplet;
                                                                prevTuplet.otherTuplet = tuplet;
                                                                tuplets.RemoveAt(k);
                                                                k--;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The note is placed in the shared time slots at its start
                                    // position; see insertObject.
                                    insertObject(durAcumuladaLocal, note, measureRepresentation);
                                    // Built once, at the first note: copies of the clefs and keys
                                    // in force at that point, except staves whose clef or key was
                                    // restated earlier in this measure (an unnumbered one counts
                                    // for every staff). Clef copies get default-x 15 and full size
                                    // without touching the originals.
                                    if (attributesNewLine == null)
                                    {
                                        attributesNewLine = new attributes();
                                        List<clef> clefs = new List<clef>();
                                        foreach (clef clefFromList in previousClef)
                                        {
                                            clef clefTemp = copyClef(clefFromList);
                                            clefTemp.defaultx = 15;
                                            clefTemp.size = symbolsize.full;
                                            bool compare = false;
                                            foreach (clef clefFromAttributes in previousClefsMeasure)
                                            {
                                                if (clefFromAttributes.number == null || clefFromAttributes.getNumberInt() == clefTemp.getNumberInt())
                                                {
                                                    compare = true;
                                                }
                                            }

                                            if (!compare)
                                            {
                                                clefs.Add(clefTemp);
                                            }
                                        }

                                        attributesNewLine.clef = clefs.ToArray();

                                        List<key> keys = new List<key>();

                                        foreach (key keyFromList in previousKeys)
                                        {
                                            bool compare = false;
                                            foreach (key keyFromAttributes in previousKeysMeasure)
                                            {
                                                if (keyFromAttributes.number == null || keyFromAttributes.getNumberInt() == keyFromList.getNumberInt())
                                                {
                                                    compare = true;
                                                }
                                            }

                                            if (!compare)
                                            {
                                                keys.Add(copyKey(keyFromList));
                                            }
                                        }

                                        attributesNewLine.key = keys.ToArray();
                                    }

                                }
                                //ATTRIBUTES/////////////////
                                if (obj.GetType() == typeof(attributes))
                                {
                                    // Flushes the pending note duration so attributes sit at the
                                    // position after the previous note.
                                    durAcumuladaLocal += duracionList;
                                    duracionList = 0;
                                    attributes attributes = (attributes)obj;
                                    // Later durations of this part convert with the new divisions.
                                    if (!attributes.isNullDivisions())
                                    {
                                        efectiveDivisions = (double)attributes.divisions;
                                    }

                                    if (attributes.getStaves() != null)
                                    {
                                        part.staves = attributes.getStaves().Value;
                                    }
                                    if (attributes.clef != null)
                                    {
                                        foreach (clef clef in attributes.clef)
                                        {
                                            // Sets the clef's default-y from its line before it
                                            // becomes the active clef.
                                            calculateYClef(clef);
                                            bool clefRepeated = false;
                                            // A clef replaces the active clef of the same staff
                                            // number, or is added for a new staff.
                                            for (int k = 0; k < previousClef.Count; k++)
                                            {
                                                if (previousClef[k].getNumberInt() == clef.getNumberInt())
                                                {
                                                    previousClef[k] = clef;
                                                    clefRepeated = true;
                                                }
                                            }
                                            if (!clefRepeated)
                                            {
                                                previousClef.Add(clef);
                                            }
                                            insertObject(durAcumuladaLocal, clef, measureRepresentation);
                                        }
                                        previousClefsMeasure.AddRange(attributes.clef);
                                    }
                                    // Keys: each is parsed against the active keys and clefs so
                                    // its accidentals get positions and naturals for the previous
                                    // key.
                                    if (attributes.key != null)
                                    {
                                        key matchingKey = null;
                                        //This is required because the copying adds items at the end
                                        List<key> keysParsed = new List<key>(attributes.key);
                                        foreach (key key in attributes.key)
                                        {
                                            parseKey(key, previousKeys, previousClef, durAcumuladaLocal, measureRepresentation);
                                            if (key.number == null)
                                            {
                                                matchingKey = key;
                                            }
                                        }
                                        // An unnumbered key applies to every staff: it is
                                        // renumbered 1 and a numbered copy is parsed and inserted
                                        // for each further staff, because accidental positions
                                        // depend on each staff's clef. With 2 staves one
                                        // unnumbered key becomes keys 1 and 2.
                                        if (matchingKey != null)
                                        {
                                            matchingKey.number = "1";
                                            for (int k = 2; k <= part.staves; k++)
                                            {
                                                key keyC = copyKey(matchingKey);
                                                keyC.number = "" + k;
                                                parseKey(keyC, previousKeys, previousClef, durAcumuladaLocal, measureRepresentation);
                                                keysParsed.Add(keyC);
                                            }
                                        }
                                        // The measure's key array is replaced by the list
                                        // including the copies.
                                        attributes.key = keysParsed.ToArray();
                                        previousKeysMeasure.AddRange(attributes.key);
                                    }
                                    if (attributes.time != null)
                                    {
                                        time matchingTime = null;
                                        //This is required because the copying adds items at the end
                                        List<time> timesFinal = new List<time>();
                                        foreach (time time in attributes.time)
                                        {
                                            // Time signatures sit 10 below the staff top, 20 when
                                            // a symbol is set.
                                            time.defaulty = -10;

                                            if (!time.isNullSymbol())
                                            {
                                                time.defaulty = -20;
                                            }
                                            insertObject(durAcumuladaLocal, time, measureRepresentation);
                                            // As with keys, an unnumbered time is renumbered 1 and
                                            // copies numbered 2..staves are inserted as layout
                                            // objects; the copies are not added to times.
                                            if (time.number == null)
                                            {
                                                matchingTime = time;
                                            }
                                            // Records each time signature with this measure index
                                            // for getTimes and getMeasureNumberTimes.
                                            measureNumberTimes.Add(j);
                                            timesFinal.Add(time);
                                            times.Add(time);
                                        }

                                        if (matchingTime != null)
                                        {
                                            matchingTime.number = "1";
                                            for (int k = 2; k <= part.staves; k++)
                                            {
                                                time timeC = copyTime(matchingTime);
                                                timeC.number = "" + k;
                                                timesFinal.Add(timeC);
                                                insertObject(durAcumuladaLocal, timeC, measureRepresentation);

                                            }
                                        }
                                        attributes.time = timesFinal.ToArray();
                                    }
                                }
                                //DIRECTIONS////////////////
                                if (obj.GetType() == typeof(direction))
                                {
                                    // Directions also flush the pending duration so they sit where
                                    // the next note would start.
                                    durAcumuladaLocal += duracionList;
                                    duracionList = 0;
                                    direction direction = (direction)obj;
                                    if (direction.directiontype != null)
                                    {
                                        foreach (directiontype directiontype in direction.directiontype)
                                        {
                                            // Placement of the direction; a dynamics element
                                            // further down replaces it for the remaining items of
                                            // the same direction type.
                                            abovebelow actual = direction.placement;
                                            for (int k = 0; k < directiontype.ItemsElementName.Length; k++)
                                            {
                                                ItemsChoiceType7 itemsChoiceType7 = directiontype.ItemsElementName[k];

                                                if (itemsChoiceType7 == ItemsChoiceType7.metronome)
                                                {
                                                    metronome metronome = (metronome)directiontype.Items[k];
                                                    // Metronome marks are put above the staff regardless
                                                    // of placement.
                                                    metronome.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
                                                    insertObject(durAcumuladaLocal, metronome, measureRepresentation);

                                                }
                                                if (itemsChoiceType7 == ItemsChoiceType7.octaveshift)
                                                {
                                                    octaveshift octaveShift = (octaveshift)directiontype.Items[k];
                                                    // A stop copies the open shift's type into otherType
                                                    // and empties that slot, keeping list indexes stable
                                                    // for the lookups at each note.
                                                    if (octaveShift.type.Equals(updownstopcontinue.stop))
                                                    {
                                                        for (int j2 = 0; j2 < octaveShifts.Count; j2++)
                                                        {
                                                            if (octaveShifts[j2] != null && octaveShifts[j2].getNumberInt() == octaveShift.getNumberInt())
                                                            {
                                                                octaveShift.otherType = octaveShifts[j2].type;
                                                                octaveShifts[j2] = null;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Any other type replaces the open shift with the
                                                        // same number, or opens a new one.
                                                        bool repeated = false;
                                                        for (int j2 = 0; j2 < octaveShifts.Count; j2++)
                                                        {
                                                            if (octaveShifts[j2] != null && octaveShifts[j2].getNumberInt() == octaveShift.getNumberInt())
                                                            {
                                                                octaveShifts[j2] = octaveShift;
                                                                repeated = true;
                                                            }
                                                        }

                                                        if (!repeated)
                                                        {
                                                            octaveShifts.Add(octaveShift);
                                                        }
                                                    }

                                                    if (actual.Equals(abovebelow.above))
                                                    {
                                                        octaveShift.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
                                                    }
                                                    else
                                                    {
                                                        octaveShift.defaulty = (decimal)(-getStaffLenght() - SEPARATION_OBJECTS_STAFF);
                                                    }

                                                    // Part index, used later to attach a line-spanning
                                                    // copy to the right part's measure.
                                                    octaveShift.stave = (short)i;
                                                    insertObject(durAcumuladaLocal, octaveShift, measureRepresentation);
                                                }
                                                if (itemsChoiceType7 == ItemsChoiceType7.dynamics)
                                                {
                                                    dynamics dynamics = (dynamics)directiontype.Items[k];
                                                    // The dynamics element's own placement decides above
                                                    // or below.
                                                    actual = dynamics.placement;
                                                    foreach (object obj2 in dynamics.Items)
                                                    {

                                                        // Only children of type empty get a position and a
                                                        // slot.
                                                        if (obj2.GetType() == typeof(empty))
                                                        {
                                                            empty empty = (empty)obj2;
                                                            if (actual.Equals(abovebelow.above))
                                                            {
                                                                empty.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
                                                            }
                                                            else
                                                            {
                                                                empty.defaulty = (decimal)(-getStaffLenght() - SEPARATION_OBJECTS_STAFF);
                                                            }
                                                            insertObject(durAcumuladaLocal, empty, measureRepresentation);
                                                        }
                                                    }
                                                }
                                                if (itemsChoiceType7 == ItemsChoiceType7.wedge)
                                                {
                                                    wedge wedge = (wedge)directiontype.Items[k];
                                                    if (actual.Equals(abovebelow.above))
                                                    {
                                                        wedge.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
                                                    }
                                                    else
                                                    {
                                                        wedge.defaulty = (decimal)(-getStaffLenght() - SEPARATION_OBJECTS_STAFF);
                                                    }
                                                    // Part index and offset are kept for line-span
                                                    // copies and for assignX, which shifts the wedge by
                                                    // the offset scaled to the measure width.
                                                    wedge.stave = (short)i;
                                                    wedge.offset = direction.offset;
                                                    insertObject(durAcumuladaLocal, wedge, measureRepresentation);


                                                    // Crescendo or diminuendo opens a wedge; a stop
                                                    // takes its type into otherType and removes every
                                                    // open wedge with the same number.
                                                    if (wedge.type.Equals(wedgetype.crescendo) || wedge.type.Equals(wedgetype.diminuendo))
                                                    {
                                                        wedges.Add(wedge);
                                                    }
                                                    else if (wedge.type.Equals(wedgetype.stop))
                                                    {
                                                        for (int j2 = 0; j2 < wedges.Count; j2++)
                                                        {
                                                            if (wedges[j2].getNumberInt() == wedge.getNumberInt())
                                                            {
                                                                wedge.otherType = wedges[j2].type;
                                                                wedges.RemoveAt(j2);
                                                                j2--;
                                                            }
                                                        }

                                                    }
                                                }
                                                if (itemsChoiceType7 == ItemsChoiceType7.pedal)
                                                {
                                                    pedal pedal = (pedal)directiontype.Items[k];
                                                    if (actual.Equals(abovebelow.above))
                                                    {
                                                        pedal.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
                                                    }
                                                    else
                                                    {
                                                        pedal.defaulty = (decimal)(-getStaffLenght() - SEPARATION_OBJECTS_STAFF);
                                                    }
                                                    insertObject(durAcumuladaLocal, pedal, measureRepresentation);
                                                }
                                                if (itemsChoiceType7 == ItemsChoiceType7.words)
                                                {
                                                    formattedtext words = (formattedtext)directiontype.Items[k];
                                                    setFormattedText(words, actual.Equals(abovebelow.above));
                                                    // Words are left-justified unless the direction
                                                    // carries a sound.
                                                    words.justify = leftcenterright.left;
                                                    if (direction.sound != null) //it is the tempo
                                                    {
                                                        words.justify = leftcenterright.right;
                                                    }
                                                    insertObject(durAcumuladaLocal, words, measureRepresentation);

                                                }
                                            }
                                        }

                                        // The sound is stamped with this measure index;
                                        // insertTempo adds the in-measure position.
                                        if (j > 0 && direction.sound != null && !direction.sound.isNullTempo()) //saveTempos already took those of the first measure
                                        {
                                            direction.sound.measureN = j;
                                            insertTempo(direction, durAcumuladaLocal);
                                        }

                                    }
                                }
                                //SOUNDS////////
                                if (obj.GetType() == typeof(sound))
                                {
                                    durAcumuladaLocal += duracionList;
                                    duracionList = 0;
                                    direction directionSound = new direction();
                                    sound sound = (sound)obj;
                                    directionSound.sound = sound;
                                    sound.measureN = j;
                                    if (j > 0) //saveTempos already took those of the first measure
                                        insertTempo(directionSound, durAcumuladaLocal);
                                }
                                //BARLINES///////////
                                if (obj.GetType() == typeof(barline))
                                {
                                    measureRepresentation.getBarlines().Add((barline)obj);

                                    foreach (barline barlineItem in measureRepresentation.getBarlines())
                                    {
                                        if (barlineItem.ending != null)
                                        {
                                            barlineItem.ending.stave = (short)i;
                                        }
                                    }
                                }
                                // Backup and forward move the position directly without flushing
                                // duracionList; the pending duration is still added at the next
                                // flush, so the resulting sum is the same.
                                if (obj.GetType() == typeof(backup))
                                {
                                    backup backup = (backup)obj;
                                    durAcumuladaLocal -= getDivisionEquivalent((double)backup.duration, efectiveDivisions);
                                }
                                if (obj.GetType() == typeof(forward))
                                {
                                    forward forward = (forward)obj;
                                    durAcumuladaLocal += getDivisionEquivalent((double)forward.duration, efectiveDivisions);
                                }
                                // Furthest end reached so far, including the note still pending;
                                // becomes the measure duration.
                                tempDur = Math.Max(tempDur, durAcumuladaLocal + duracionList);
                            }


                            // When the list exists each part appends exactly one entry per
                            // measure, so entry j belongs to part j, which calculateGraphingData
                            // relies on; a measure without notes contributes an empty attributes.
                            if (measureRepresentation.getNewLineMeasureData() != null)
                            {
                                if (attributesNewLine == null)
                                {
                                    attributesNewLine = new attributes();
                                }
                                measureRepresentation.getNewLineMeasureData().Add(attributesNewLine);
                            }

                            // A staff whose only note is a rest shows it as a whole-measure rest
                            // at default-y -15; assignX later centres it in the measure.
                            foreach (note noteCheck in noteList)
                            {
                                if (noteCheck != null && noteCheck.isRest())
                                {
                                    noteCheck.setRestMeasure(yesno.yes);
                                    noteCheck.defaulty = -(decimal)REST_MEASURE_POSITION;
                                }
                            }
                            // The representation's duration is the longest of all parts' measures
                            // at this index.
                            measureRepresentation.setMeasureDuration(Math.Max(measureRepresentation.getMeasureDuration(), tempDur));
                            // Appended in part order, so index k of these lists belongs to
                            // showable part k.
                            measureRepresentation.getNotesLists().Add(notesList);
                            measureRepresentation.getDurationsInMeasure().Add(duracionesAcumulada);
                        }
                    }
                }

                // Widths are computed only now because every part's objects share the same slots;
                // the new-line width also counts the clefs, keys and times repeated at a line
                // start.
                for (int i = 0; i < measureRepresentations.Count; i++)
                {
                    MeasureRepresentation measureRepresentation = measureRepresentations[i];
                    measureRepresentation.setMeasureWidth(getMeasureWidth(measureRepresentation, false));
                    measureRepresentation.setMeasureWidthNewLine(getMeasureWidth(measureRepresentation, true));
                    durationsMeasures.Add(measureRepresentation.getMeasureDuration());
                }
            }
            // Needs part staves counts, which are final only after all parts are read.
            prepareGroupSymbols(scorePartwise1, showableParts);
            addFirstTempoToScore(scorePartwise1);
            // Playback order comes from the reader, not from the layout data.
            measuresPlayOrder = musicXMLDataReader.getMeasuresPlayOrder();
        }

        /// <summary>
        /// Above gives default-y 30, below gives -70 (staff height 40 plus 30).
        /// </summary>
        private void setFormattedText(formattedtext word, bool above)
        {
            if (above)
            {
                word.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
            }
            else
            {
                word.defaulty = (decimal)(-getStaffLenght() - SEPARATION_OBJECTS_STAFF);
            }
        }

        /// <summary>
        /// Makes the first measure of each part carry complete attributes: a time, a key and a clef
        /// for each staff. Attributes at position zero are merged into the first one, a new
        /// attributes element is added at the front when there is none, and defaults are used when
        /// nothing is given.
        /// </summary>
        private void completeAttributes(List<scorepartwisePart> parts)
        {
            // The time used for parts without one: taken from the first measure of any part before
            // its first note, with the last part that has one winning.
            time firsTime = null;
            foreach (scorepartwisePart part in parts)
            {
                if (part.measure != null && part.measure.Length > 0)
                {
                    scorepartwisePartMeasure measure = part.measure[0];

                    foreach (object obj in measure.Items)
                    {
                        if (obj.GetType() == typeof(attributes))
                        {
                            attributes attributes = (attributes)obj;
                            if (attributes.time != null && attributes.time.Length > 0)
                            {
                                firsTime = attributes.time[0];
                            }
                        }
                        if (obj.GetType() == typeof(note))
                        {
                            break;
                        }
                    }
                }
            }

            if (firsTime == null)
            {
                // No time found anywhere: the writer creates a 4/4 time.
                firsTime = musicXMLDataWriter.createTime(4, 4);
            }

            foreach (scorepartwisePart part in parts)
            {
                if (part.measure != null && part.measure.Length > 0)
                {
                    scorepartwisePartMeasure measure = part.measure[0];
                    attributes initial = null;
                    // Position bookkeeping in divisionsUsed units, used only to tell whether an
                    // attributes element still sits at position zero.
                    double accumulateDuration = 0;
                    double divisions = divisionsUsed;
                    double currentDuration = 0;
                    //First whe have to find the current attritutes considering advance or backs
                    List<object> objectsInMeasure = new List<object>(measure.Items);
                    for (int i = 0; i < objectsInMeasure.Count; i++)
                    {
                        object obj = objectsInMeasure[i];
                        if (obj.GetType() == typeof(attributes))
                        {
                            // Pending note duration is added before judging the attributes'
                            // position.
                            if (currentDuration != 0)
                            {
                                accumulateDuration += convertDivisions(currentDuration, divisions);
                                currentDuration = 0;
                            }
                            attributes attributes = (attributes)obj;
                            if (!attributes.isNullDivisions())
                            {
                                divisions = (double)attributes.divisions;
                            }
                            // Only attributes at position zero are merged; later ones are left as
                            // they are.
                            if (accumulateDuration == 0)
                            {
                                //It is the first attributes encountered
                                if (initial == null)
                                {
                                    initial = attributes;
                                }
                                else
                                {
                                    // The later attributes element stays in the measure, but its
                                    // clef and key arrays are moved into the first one and set to
                                    // null, and its divisions overwrite the first one's.
                                    objectsInMeasure.RemoveAt(i);
                                    i--;
                                    //Since there are more than one we are going to add all that we can
                                    if (!attributes.isNullDivisions())
                                    {
                                        initial.divisions = attributes.divisions;
                                    }
                                    if (attributes.clef != null)
                                    {
                                        if (initial.clef == null)
                                        {
                                            initial.clef = new clef[0];
                                        }

                                        List<clef> clefsTemp = new List<clef>(initial.clef);
                                        clefsTemp.AddRange(attributes.clef);
                                        initial.clef = clefsTemp.ToArray();
                                        attributes.clef = null;
                                    }
                                    if (attributes.key != null)
                                    {
                                        if (initial.key == null)
                                        {
                                            initial.key = new key[0];
                                        }

                                        List<key> keysTemp = new List<key>(initial.key);
                                        keysTemp.AddRange(attributes.key);
                                        initial.key = keysTemp.ToArray();
                                        attributes.key = null;
                                    }

                                }
                            }

                        }

                        if (obj.GetType() == typeof(forward))
                        {
                            forward forward = (forward)obj;
                            accumulateDuration += convertDivisions((double)forward.duration, divisions);
                        }
                        if (obj.GetType() == typeof(backup))
                        {
                            backup backup = (backup)obj;
                            accumulateDuration -= convertDivisions((double)backup.duration, divisions);
                        }
                        if (obj.GetType() == typeof(note))
                        {
                            note note = (note)obj;
                            if (!note.hasChord())
                            {
                                accumulateDuration += convertDivisions(currentDuration, divisions);
                                currentDuration = 0;
                            }
                            if (note.getDuration() != null)
                            {
                                currentDuration = Math.Max(0, (double)note.getDuration().Value);
                            }
                        }
                    }

                    //Initial is null it means that there are no attributes so there is a need to create them
                    if (initial == null)
                    {
                        // Inserted at the front so the first measure starts with attributes.
                        initial = new attributes();

                        List<object> temp = new List<object>(measure.Items);
                        temp.Insert(0, initial);
                        measure.Items = temp.ToArray();
                    }

                    int staves = 1;
                    if (initial.getStaves() != null)
                    {
                        staves = initial.getStaves().Value;
                    }

                    // The same time instance is placed in every part lacking one.
                    if (initial.time == null)
                    {
                        initial.time = new time[0];
                    }

                    if (initial.time.Length == 0)
                    {
                        initial.time = new time[1];
                        initial.time[0] = firsTime;
                    }

                    if (initial.key == null)
                    {
                        initial.key = new key[0];
                    }
                    // Adds the writer's createKey(0, MusicXMLConstants.major) for each staff
                    // without a key; an unnumbered key covers all staves. With 2 staves and no
                    // keys, staff 1 gets an unnumbered key and staff 2 finds it, so one unnumbered
                    // key results.
                    for (int i = 1; i <= staves; i++)
                    {
                        key generic = musicXMLDataWriter.createKey(0, MusicXMLConstants.major);
                        if (staves == 1 || initial.key.Length == 0)
                        {
                            generic.number = null;
                        }
                        else
                        {
                            generic.number = "" + i;
                        }

                        bool found = false;
                        foreach (key actualKey in initial.key)
                        {
                            if (actualKey.number == null)
                            {
                                found = true;
                            }
                            else if (actualKey.getNumberInt() == i)
                            {
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            List<key> keysTemp = new List<key>(initial.key);
                            keysTemp.Add(generic);
                            initial.key = keysTemp.ToArray();
                        }
                    }
                    if (initial.clef == null)
                    {
                        initial.clef = new clef[0];
                    }
                    // Adds the writer's createGClef(1) numbered per staff for each staff without a
                    // clef; an existing unnumbered clef counts for every staff.
                    for (int i = 1; i <= staves; i++)
                    {
                        clef generic = musicXMLDataWriter.createGClef(1);
                        generic.number = "" + i;

                        bool found = false;
                        foreach (clef actualClef in initial.clef)
                        {
                            if (actualClef.number == null)
                            {
                                found = true;
                            }
                            else if (actualClef.getNumberInt() == i)
                            {
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            List<clef> dataTemp = new List<clef>(initial.clef);
                            dataTemp.Add(generic);
                            initial.clef = dataTemp.ToArray();
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Scans measure measureN of every part and inserts each tempo-bearing direction and each
        /// sound element into tempos at its position in the measure. actualDivisions starts at 1,
        /// follows attributes in reading order and carries over from one part to the next.
        /// Unpitched notes are stamped with their part index as track.
        /// </summary>
        private void saveTempos(scorepartwisePart[] parts, int measureN)
        {

            double actualDivisions = 1;
            for (int i = 0; i < parts.Length; i++)
            {
                scorepartwisePart part = parts[i];
                if (part.measure != null && measureN < part.measure.Length)
                {
                    scorepartwisePartMeasure measure = part.measure[measureN];
                    if (measure.Items != null)
                    {
                        double durAcumulada = 0;
                        for (int j = 0; j < measure.Items.Length; j++)
                        {
                            object obj = measure.Items[j];
                            if (obj.GetType() == typeof(note))
                            {
                                note note = (note)obj;
                                // Chord notes do not advance the position.
                                if (note.getDuration() != null && !note.hasChord())
                                {
                                    durAcumulada += getDivisionEquivalent((double)note.getDuration().Value, actualDivisions);
                                }
                                if (note.getUnpitched() != null)
                                {
                                    unpitched unpitched = note.getUnpitched();
                                    unpitched.track = i;
                                }
                            }
                            if (obj.GetType() == typeof(backup))
                            {
                                backup backup = (backup)obj;
                                durAcumulada -= getDivisionEquivalent((double)backup.duration, actualDivisions);
                            }
                            if (obj.GetType() == typeof(forward))
                            {
                                forward forward = (forward)obj;
                                durAcumulada += getDivisionEquivalent((double)forward.duration, actualDivisions);
                            }
                            if (obj.GetType() == typeof(direction))
                            {
                                direction direction = (direction)obj;
                                if (direction.sound != null && !direction.sound.isNullTempo())
                                {
                                    direction.sound.measureN = measureN;
                                    insertTempo(direction, durAcumulada);
                                }
                            }
                            // Bare sound elements are inserted without checking for a tempo value.
                            if (obj.GetType() == typeof(sound))
                            {
                                direction directionSound = new direction();
                                sound sound = (sound)obj;
                                directionSound.sound = sound;
                                sound.measureN = measureN;
                                insertTempo(directionSound, durAcumulada);
                            }
                            if (obj.GetType() == typeof(attributes))
                            {
                                attributes attributes = (attributes)obj;
                                if (!attributes.isNullDivisions())
                                {
                                    actualDivisions = (double)attributes.divisions;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a default tempo when no tempo sits at measure 0, position 0: the writer's tempo at
        /// MIDIConstants.defaultTempoBPM goes to the front of tempos and of the first part's first
        /// measure, and its metronome is placed in the first time slot for layout.
        /// </summary>
        private void addFirstTempoToScore(scorepartwise scorePartwise1)
        {
            bool found = false;
            for (int i = 0; i < tempos.Count; i++)
            {
                sound sound = tempos[i].sound;
                if (sound.measureN == 0 && sound.durAcumuladaInMeasure == 0)
                {
                    found = true;
                }
            }

            if (!found && scorePartwise1.part != null && scorePartwise1.part.Length > 0)
            {
                scorepartwisePart part = scorePartwise1.part[0];
                if (part.measure != null && part.measure.Length > 0)
                {
                    scorepartwisePartMeasure measure = part.measure[0];
                    if (measure.Items != null)
                    {
                        direction tempoDirection = musicXMLDataWriter.createTempo(MIDIConstants.defaultTempoBPM);
                        // Only metronome items of the new direction are placed into the layout
                        // slots.
                        if (measureRepresentations.Count > 0 && tempoDirection.directiontype != null)
                        {
                            foreach (directiontype directiontype in tempoDirection.directiontype)
                            {
                                abovebelow actual = tempoDirection.placement;
                                for (int k = 0; k < directiontype.ItemsElementName.Length; k++)
                                {
                                    ItemsChoiceType7 itemsChoiceType7 = directiontype.ItemsElementName[k];
                                    if (itemsChoiceType7 == ItemsChoiceType7.metronome)
                                    {
                                        metronome metronome = (metronome)directiontype.Items[k];
                                        metronome.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
                                        insertObject(0, metronome, measureRepresentations[0]);
                                    }
                                }
                            }
                        }
                        tempos.Insert(0, tempoDirection);
                        List<object> temp = new List<object>(measure.Items);
                        temp.Insert(0, tempoDirection);
                        measure.Items = temp.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Places a tempo in tempos by measure index, then by position in the measure: entries from
        /// an earlier measure, or from the same measure at an earlier or equal position, move the
        /// insertion point past themselves, so ties go after existing entries. The position is then
        /// stored on the sound.
        /// </summary>
        private void insertTempo(direction directionTempo, double durAcumulada)
        {

            int insertor = 0;
            for (int i = 0; i < tempos.Count; i++)
            {
                if (tempos[i].sound.measureN <= directionTempo.sound.measureN)
                {
                    if (tempos[i].sound.measureN < directionTempo.sound.measureN || durAcumulada >= tempos[i].sound.durAcumuladaInMeasure)
                    {
                        insertor = i + 1;
                    }
                    else
                    {
                        insertor = i;
                    }
                }
            }

            directionTempo.sound.durAcumuladaInMeasure = durAcumulada;
            tempos.Insert(insertor, directionTempo);
        }

        /// <summary>
        /// Copies the drawing fields of a clef so new-line copies can get their own x and size
        /// without changing the clef in the measure.
        /// </summary>
        private clef copyClef(clef clef)
        {
            clef clef2 = new clef();
            clef2.line = clef.line;
            clef2.defaultx = clef.defaultx;
            clef2.defaulty = clef.defaulty;
            clef2.number = clef.number;
            clef2.sign = clef.sign;
            clef2.size = clef.size;
            clef2.clefoctavechange = clef.clefoctavechange;
            return clef2;
        }

        /// <summary>
        /// Only number, default-y, beats and beat type are carried over; other fields of the copy
        /// keep their defaults.
        /// </summary>
        private time copyTime(time time)
        {
            time time2 = new time();

            time2.number = time.number;
            time2.defaulty = time.defaulty;
            time2.beats = time.beats;
            time2.beatType = time.beatType;
            return time2;
        }

        /// <summary>
        /// The Items and ItemsElementName arrays are shared with the source, not duplicated; the
        /// accidentals list is not copied, and parseKey rebuilds it for the copy.
        /// </summary>
        private key copyKey(key key)
        {
            key key2 = new key();
            key2.Items = key.Items;
            key2.ItemsElementName = key.ItemsElementName;
            key2.keyoctave = key.keyoctave;
            key2.number = key.number;
            key2.defaultX = key.defaultX;
            key2.defaultY = key.defaultY;
            return key2;
        }


        /// <summary>
        /// Makes key the active key for its staff number, remembering the key it replaces so
        /// fillAccidentalsKey can add naturals, finds the active clef of the same number for the
        /// accidental heights, and places the key in the time slots.
        /// </summary>
        private void parseKey(key key, List<key> previousKeys, List<clef> previousClefs, double duracionAcumulada, MeasureRepresentation measureRepresentation)
        {
            bool found = false;
            key actualMeasureKey = null;
            clef actualMeasureClef = null;
            for (int k = 0; k < previousKeys.Count; k++)
            {
                if (previousKeys[k].getNumberInt() == key.getNumberInt())
                {
                    actualMeasureKey = previousKeys[k];
                    previousKeys[k] = key;
                    found = true;
                }
            }

            for (int k = 0; k < previousClefs.Count; k++)
            {
                if (previousClefs[k].getNumberInt() == key.getNumberInt())
                {
                    actualMeasureClef = previousClefs[k];
                }
            }

            if (!found)
            {
                previousKeys.Add(key);
            }

            fillAccidentalsKey(actualMeasureClef, actualMeasureKey, key);
            insertObject(duracionAcumulada, key, measureRepresentation);
        }

        /// <summary>
        /// Builds the score's group symbols from the part list. A part-group start opens a symbol;
        /// each shown score part extends the start and end indexes of all open symbols; a matching
        /// stop closes it. Braces are appended after the other symbols, and every two-staff
        /// showable part without a symbol starting at its index gets a brace of its own.
        /// </summary>
        private void prepareGroupSymbols(scorepartwise scorePartwise, List<scorepartwisePart> showableParts)
        {
            if (scorePartwise.partlist != null && scorePartwise.partlist.getMusicData() != null)
            {
                // Counts every score part in list order, shown or not, so indexes follow the part
                // list.
                int locationOnStave = 0;
                scorePartwise.groupSymbols = null;
                List<partgroup> partGroups = new List<partgroup>();
                List<partgroup> priorityPartgroups = new List<partgroup>();
                foreach (object obj in scorePartwise.partlist.getMusicData())
                {
                    if (obj.GetType().Equals(typeof(scorepart)))
                    {
                        scorepart scorepart = (scorepart)obj;
                        if (scorepart.show)
                        {
                            for (int i = 0; i < partGroups.Count; i++)
                            {
                                // The first shown part after a start sets the start index; each
                                // further shown part moves the end index.
                                if (partGroups[i].groupsymbol.startIndex == null)
                                {
                                    partGroups[i].groupsymbol.startIndex = locationOnStave;
                                }
                                partGroups[i].groupsymbol.endIndex = locationOnStave;
                            }
                        }
                        locationOnStave++;
                    }
                    else if (obj.GetType().Equals(typeof(partgroup)))
                    {
                        partgroup partGroup = (partgroup)obj;
                        if (partGroup.type.Equals(startstop.start))
                        {
                            if (partGroup.groupsymbol != null)
                            {
                                partGroup.groupsymbol.startIndex = null;
                                partGroup.groupsymbol.endIndex = null;
                                // Default-x is the symbol's width to the left: -20 for a brace, -5
                                // otherwise.
                                partGroup.groupsymbol.defaultx = (decimal)getGroupSymbolWidth(partGroup.groupsymbol.Value);
                                partGroups.Add(partGroup);
                            }
                        }
                        else if (partGroup.type.Equals(startstop.stop))
                        {
                            for (int i = 0; i < partGroups.Count; i++)
                            {
                                // Groups are matched by number; a group whose start had no group
                                // symbol is never opened, so its stop matches nothing.
                                if (partGroups[i].number != null && partGroup.number != null && partGroups[i].number.Equals(partGroup.number))
                                {

                                    if (scorePartwise.groupSymbols == null)
                                    {
                                        scorePartwise.groupSymbols = new List<groupsymbol>();
                                    }

                                    // Braces are held back and appended after the loop, so
                                    // calculateBeforeXCoordsGroupSymbols handles them after the
                                    // overlapping brackets and places them further left.
                                    if (!partGroups[i].groupsymbol.Value.Equals(groupsymbolvalue.brace))
                                    {
                                        scorePartwise.groupSymbols.Add(partGroups[i].groupsymbol);
                                    }
                                    else
                                    {
                                        priorityPartgroups.Add(partGroups[i]);
                                    }
                                    partGroups.RemoveAt(i);
                                    i--;
                                }
                            }
                        }
                    }
                }
                foreach (partgroup partgroup in priorityPartgroups)
                {
                    scorePartwise.groupSymbols.Add(partgroup.groupsymbol);
                }
                //WE ADD A SUGESTION IF THERE IS A GRAND STAFF
                for (int i = 0; i < showableParts.Count; i++)
                {
                    // Only parts with exactly two staves get the suggested brace, and only when no
                    // symbol starts at their index.
                    int staves = showableParts[i].staves;
                    if (staves == 2)
                    {
                        bool found = false;
                        if (scorePartwise.groupSymbols != null)
                        {
                            foreach (groupsymbol groupSymbol in scorePartwise.groupSymbols)
                            {
                                if (groupSymbol.startIndex != null)
                                {
                                    if (groupSymbol.startIndex == i)
                                    {
                                        found = true;
                                    }
                                }
                            }
                        }

                        if (!found)
                        {
                            groupsymbol groupSymbol = new groupsymbol();
                            groupSymbol.Value = groupsymbolvalue.brace;
                            groupSymbol.startIndex = i;
                            groupSymbol.endIndex = i;
                            groupSymbol.defaultx = (decimal)getGroupSymbolWidth(groupSymbol.Value);
                            if (scorePartwise.groupSymbols == null)
                            {
                                scorePartwise.groupSymbols = new List<groupsymbol>();
                            }
                            scorePartwise.groupSymbols.Add(groupSymbol);
                        }
                    }
                }
            }
            // Runs even without a part list, adjusting whatever symbols the score already holds.
            calculateBeforeXCoordsGroupSymbols(scorePartwise);
        }
        /// <summary>
        /// Leftward extent of a group symbol: -20 for a brace, -5 for any other.
        /// </summary>
        private double getGroupSymbolWidth(groupsymbolvalue groupSymbol)
        {
            if (groupSymbol.Equals(groupsymbolvalue.brace))
            {
                return -20;
            }
            return -5;
        }
        /// <summary>
        /// Processes symbols in list order and moves each one left of every already placed symbol
        /// whose part range overlaps and which it does not already clear. A bracket placed at -5
        /// then an overlapping brace at -20: -20 &lt; -5 - (-5) = 0, so the brace moves to -5 +
        /// (-20 - 3) = -28. The original width is kept in distance for each adjustment.
        /// </summary>
        private void calculateBeforeXCoordsGroupSymbols(scorepartwise scorePartwise)
        {
            if (scorePartwise.groupSymbols != null)
            {
                List<groupsymbol> groupSymbolsOrder = new List<groupsymbol>();
                for (int i = 0; i < scorePartwise.groupSymbols.Count; i++)
                {
                    groupsymbol groupSymbol = scorePartwise.groupSymbols[i];
                    float distance = (float)groupSymbol.defaultx;
                    for (int j = 0; j < groupSymbolsOrder.Count; j++)
                    {
                        if (groupSymbolsOrder[j].startIndex != null && groupSymbolsOrder[j].endIndex != null && groupSymbol.startIndex != null && groupSymbol.endIndex != null
                            && groupSymbol.startIndex <= groupSymbolsOrder[j].endIndex && groupSymbol.endIndex >= groupSymbolsOrder[j].startIndex)
                        {
                            double width = getGroupSymbolWidth(groupSymbolsOrder[j].Value);
                            if (groupSymbol.defaultx < groupSymbolsOrder[j].defaultx - (decimal)width)
                            {
                                groupSymbol.defaultx = groupSymbolsOrder[j].defaultx + (decimal)(distance - 3);
                            }
                        }
                    }
                    insertGroupSymbol(groupSymbol, groupSymbolsOrder);
                }
            }
        }

        /// <summary>
        /// Keeps the placed symbols ordered by default-x from right to left: a symbol goes before
        /// the first one further left, else at the end.
        /// </summary>
        private void insertGroupSymbol(groupsymbol groupSymbol, List<groupsymbol> groupSymbolsOrder)
        {
            bool added = false;
            for (int i = 0; i < groupSymbolsOrder.Count; i++)
            {
                if (groupSymbol.defaultx > groupSymbolsOrder[i].defaultx)
                {
                    groupSymbolsOrder.Insert(i, groupSymbol);
                    added = true;
                    break;
                }
            }

            if (!added)
            {
                groupSymbolsOrder.Add(groupSymbol);
            }
        }

        private void calculateYClef(clef clef)
        {
            if (clef.line != null)
            {
                clef.defaulty = (decimal)(-SEPARATION_LINES_IN_STAFF * (5 - int.Parse(clef.line)));
            }

            if (clef.sign.Equals(clefsign.percussion))
            {
                clef.defaulty = -20.5m;
            }

        }

        /// <summary>
        /// Reads page size from the score's page layout and then removes the layout. Each credit
        /// word is aligned right when its x lies in the right half of the page, left otherwise, and
        /// top when its y lies in the upper half; with a 1200 wide page x 700 aligns right.
        /// </summary>
        private void fillAllignCredits(scorepartwise scorePartwise)
        {
            if (scorePartwise.defaults != null && scorePartwise.defaults.pagelayout != null)
            {
                pageWidth = (double)scorePartwise.defaults.pagelayout.pagewidth;
                pageHeight = (double)scorePartwise.defaults.pagelayout.pageheight;
                scorePartwise.defaults.pagelayout = null;
            }
            if (pageWidth >= 0 && pageHeight >= 0)
            {
                if (scorePartwise.credit != null)
                {
                    foreach (credit credit in scorePartwise.credit)
                    {
                        if (credit.Items != null)
                        {
                            foreach (formattedtext creditWords in credit.Items)
                            {
                                if ((double)creditWords.defaultx > pageWidth / 2)
                                {
                                    creditWords.halign = leftcenterright.right;
                                }
                                else
                                {
                                    creditWords.halign = leftcenterright.left;
                                }
                                if ((double)creditWords.defaulty > pageHeight / 2)
                                {
                                    creditWords.valign = topbottom.top;
                                }
                                else
                                {
                                    creditWords.valign = topbottom.bottom;
                                }
                            }
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Replaces the score's credits with five built from the reader's title, subtitle,
        /// composer, lyricist and rights, with fixed sizes and heights, and removes the work
        /// element. x positions come from updateXCoordinatesCredits.
        /// </summary>
        private void fillCredits(scorepartwise scorePartwise)
        {
            List<credit> creditsFinal = new List<credit>();

            formattedtext title = musicXMLDataReader.getTitle();
            title.defaulty = 85;
            title.valign = topbottom.top;
            title.justify = leftcenterright.center;
            title.fontsize = 35;
            creditsFinal.Add(createCredit(title, MusicXMLConstants.creditTitle));

            formattedtext subTitle = musicXMLDataReader.getSubTitle();
            // The subtitle moves down 40 for each line break in the title: one '\n' puts it at 180
            // instead of 140.
            subTitle.defaulty = 140 + 40 * countNewLineOcurrences(title.Value);
            subTitle.valign = topbottom.top;
            subTitle.justify = leftcenterright.center;
            subTitle.fontsize = 20;
            creditsFinal.Add(createCredit(subTitle, MusicXMLConstants.creditSubTitle));

            formattedtext composer = musicXMLDataReader.getComposer();
            composer.defaulty = 140;
            composer.fontsize = FONT_SIZE_WORDS;
            composer.valign = topbottom.top;
            composer.justify = leftcenterright.right;
            creditsFinal.Add(createCredit(composer, MusicXMLConstants.creditComposer));

            formattedtext poet = musicXMLDataReader.getPoet();
            poet.defaulty = 140;
            poet.valign = topbottom.top;
            poet.justify = leftcenterright.left;
            poet.fontsize = FONT_SIZE_WORDS;
            creditsFinal.Add(createCredit(poet, MusicXMLConstants.creditLyricist));

            formattedtext rights = musicXMLDataReader.getRights();
            rights.defaulty = 40.386m;
            rights.fontsize = MusicXMLConstants.DEFAULT_COPYRIGHT_FONT_SIZE;
            rights.valign = topbottom.bottom;
            rights.justify = leftcenterright.center;
            rights.fontsize = FONT_SIZE_WORDS;
            creditsFinal.Add(createCredit(rights, MusicXMLConstants.creditRights));

            scorePartwise.credit = creditsFinal.ToArray();
            scorePartwise.work = null;
            updateXCoordinatesCredits();
        }


        /// <summary>
        /// Recomputes credit x from the current pageWidth: title, subtitle and rights centred,
        /// composer 60 from the right edge, lyricist at 80. calculateGraphingData calls it again
        /// after setting a new page width.
        /// </summary>
        private void updateXCoordinatesCredits()
        {
            formattedtext title = musicXMLDataReader.getTitle();
            title.defaultx = (decimal)pageWidth / 2;

            formattedtext subTitle = musicXMLDataReader.getSubTitle();
            subTitle.defaultx = (decimal)pageWidth / 2;

            formattedtext composer = musicXMLDataReader.getComposer();
            composer.defaultx = (decimal)pageWidth - 60;

            formattedtext poet = musicXMLDataReader.getPoet();
            poet.defaultx = 80;

            formattedtext rights = musicXMLDataReader.getRights();
            rights.defaultx = (decimal)pageWidth / 2;
        }

        /// <summary>
        /// Number of '\n' characters in the string; "a\nb\nc" gives 2.
        /// </summary>
        private int countNewLineOcurrences(string strVal)
        {
            int nLines = 0;
            foreach (char c in strVal.ToCharArray())
            {
                if (c == '\n')
                {
                    nLines++;
                }
            }

            return nLines;
        }

        /// <summary>
        /// A credit with a single item, typed when type is not null.
        /// </summary>
        private credit createCredit(formattedtext creditVal, string type)
        {
            credit credit = new credit();
            if (type != null)
            {
                credit.credittype = new string[1];
                credit.credittype[0] = type;
            }
            credit.Items = new object[1];
            credit.Items[0] = creditVal;
            return credit;
        }

        /// <summary>
        /// Derives a note type and dots from its duration. The duration is scaled so that TQN
        /// divisions become 256, Constants.log2 of that picks the type index, and the remainder
        /// ratio to 2^index adds one dot at 1.5 or more, another at 1.25 after subtracting 0.5, and
        /// a third at 1.125 after subtracting 0.25. If log2 gives 8 for 384 (a duration of 1.5 *
        /// TQN), the ratio is 1.5 and one dot is added.
        /// </summary>
        public void fillMusicXMLNoteType(note note, double? TQN)
        {
            if (note.getDuration() != null && TQN != null)
            {
                double dur = (double)note.getDuration().Value;
                double localDuration = (dur) * 256 / TQN.Value;
                int index = Constants.log2((int)localDuration);
                notetype notetype = new notetype();
                notetype.Value = MusicXMLConstants.musicXMLTypes[index];
                note.type = notetype;
                localDuration = localDuration / (Math.Pow(2, index));
                List<emptyplacement> emptyPlacements = new List<emptyplacement>();
                if (localDuration >= 1.5)
                {
                    emptyPlacements.Add(new emptyplacement());
                    localDuration -= 0.5;
                }
                if (localDuration >= 1.25)
                {
                    emptyPlacements.Add(new emptyplacement());
                    localDuration -= 0.25;
                }
                if (localDuration >= 1.125)
                {
                    emptyPlacements.Add(new emptyplacement());
                }
                note.dot = emptyPlacements.ToArray();
            }
        }

        /// <summary>
        /// Decides whether a pitched note shows an accidental. The alteration the key implies for
        /// this step is found from the key's fifths; an earlier note of this measure with the same
        /// pitch number on the same staff overrides it; the note shows an accidental only when its
        /// own alteration differs. With two sharps, an unaltered note on a sharpened step gets a
        /// natural.
        /// </summary>
        private void fillAccidental(note note, key key, List<note> noteAccidentals)
        {
            pitch pitch = note.getPitch();
            if (pitch != null)
            {
                int[] accidentalNotes = Constants.KEY_SIGNATURE_SHARPS;

                int initial = 0;
                if (key.getFifthsInt() < 0)
                {
                    // For flat keys the loop runs over negative indexes, so Math.Abs reads
                    // KEY_SIGNATURE_SHARPS from its end backwards: with 7 entries and -2 fifths,
                    // indexes 6 and 5 are checked.
                    initial = -accidentalNotes.Length + 1;
                }

                int total = initial + Math.Abs(key.getFifthsInt());

                int alreadyAccidented = 0;

                for (int i = initial; i < total; i++)
                {
                    if (MusicXMLConstants.musicXMLPitches[accidentalNotes[Math.Abs(i)]].Equals((note.getPitch().step)))
                    {
                        alreadyAccidented = Math.Sign(key.getFifthsInt());
                    }
                }

                foreach (note n in noteAccidentals)
                {
                    if (n.getPitch() != null && n.getStaffN() == note.getStaffN())
                    {
                        if (getPitchInt12(n.getPitch()) == getPitchInt12(note.getPitch()))
                        {
                            if (n.getPitch().isAlterNull())
                            {
                                alreadyAccidented = 0;
                            }
                            else
                            {
                                alreadyAccidented = (int)n.getPitch().alter;
                            }
                        }
                    }
                }
                accidental accidental = new accidental();
                int alter = 0;
                if (!note.getPitch().isAlterNull())
                {
                    alter = (int)note.getPitch().alter;
                }

                // A note whose alteration already matches the expected one gets no accidental and
                // is not recorded in noteAccidentals.
                if (alreadyAccidented != alter)
                {
                    accidental.Value = getAccidentalName(alter);
                }


                if (!accidental.isAccidentalValueNull())
                {
                    note.accidental = accidental;
                    noteAccidentals.Add(note);
                }
                else
                {
                    note.accidental = null;
                }
            }
        }
        /// <summary>
        /// Maps an alteration of -2..2 to its accidental; any other value returns koron.
        /// </summary>
        private accidentalvalue getAccidentalName(int accidentalValue)
        {
            if (accidentalValue == 2)
            {
                return accidentalvalue.doublesharp;
            }
            if (accidentalValue == 1)
            {
                return accidentalvalue.sharp;
            }
            if (accidentalValue == 0)
            {
                return accidentalvalue.natural;
            }
            if (accidentalValue == -1)
            {
                return accidentalvalue.flat;
            }
            if (accidentalValue == -2)
            {
                return accidentalvalue.flatflat;
            }
            return accidentalvalue.koron;//not exists
        }

        /*
         * Fills the accidental Coordenates according to the actual clef and the distance from the previous key,
         */
        private void fillAccidentalsKey(clef clef, key previousKey, key newKey)
        {
            // The accidentals are rebuilt for every call, so a key parsed twice does not keep old
            // entries.
            newKey.accidentals = new List<accidental>();
            if (clef != null)
            {
                // Naturals cancel the removed part of the previous key when both keys go the same
                // way or either is zero, placed at the previous key's positions. From three sharps
                // to one sharp, positions 1 and 2 get naturals, then one sharp follows; from
                // sharps to flats no naturals are added.
                if (previousKey != null && ((previousKey.getFifthsInt() * newKey.getFifthsInt())) >= 0)
                {
                    //The number of naturals we are going to display is the difference
                    float[] k1PositionsY = getKeyPositions(clef, previousKey.getFifthsInt());
                    for (int i = Math.Abs(newKey.getFifthsInt()); i < Math.Abs(previousKey.getFifthsInt()); i++)
                    {
                        accidental accidental = new accidental();
                        accidental.Value = accidentalvalue.natural;
                        // Key positions are in staff spaces; multiplying by -10 turns them into
                        // default-y values.
                        accidental.defaulty = (decimal)-k1PositionsY[i] * 10;
                        newKey.accidentals.Add(accidental);
                    }
                }
                // Sharps for positive fifths, flats for negative, each at the clef-dependent
                // position of its order.
                float[] kPositionsY = getKeyPositions(clef, newKey.getFifthsInt());
                for (int i = 0; i < Math.Abs(newKey.getFifthsInt()); i++)
                {
                    accidental accidental = new accidental();
                    if (newKey.getFifthsInt() > 0)
                    {
                        accidental.Value = accidentalvalue.sharp;
                    }
                    else
                    {
                        accidental.Value = accidentalvalue.flat;
                    }
                    accidental.defaulty = (decimal)-kPositionsY[i] * 10;
                    newKey.accidentals.Add(accidental);
                }
            }
        }

        /// <summary>
        /// Sets the vertical position of a note, its accidental and its dots. A pitched note's
        /// height is 5 units per diatonic step from the clef's reference line, minus the stem
        /// length: under a clef whose getClefNoteFirstLine is 30, pitch number 34 gives 4 steps,
        /// 20, and default-y -20. Rests use fixed heights instead.
        /// </summary>
        private void calculateYCoordinateNoteAccidental(note note, clef clef, octaveshift octaveShift)
        {
            pitch pitch = note.getPitch();

            if (pitch == null)
            {
                // Unpitched notes are placed by their display step and octave.
                unpitched unpitched = note.getUnpitched();
                //Parse the pitch
                if (unpitched != null)
                {
                    pitch = new pitch();
                    pitch.step = unpitched.displaystep;
                    pitch.octave = unpitched.displayoctave;

                }
            }
            if (pitch != null)
            {
                // An octave shift of type up with size oct_8 gives -7, so pitchInt grows by 7 and
                // the head is drawn 35 units higher.
                int pitchInt = getPitchInt(pitch) - getOctaveShiftTrans(octaveShift);
                int firstLine = getClefNoteFirstLine(clef);
                float arithmeticNotesDistance = pitchInt - firstLine;
                float idealDistance = SEPARATION_LINES_IN_STAFF * (arithmeticNotesDistance) / 2;

                double locDefaultY = idealDistance - LENGHT_NOTES_VERTICAL_LINE;

                note.defaulty = (decimal)locDefaultY;

            }
            // Dots of rests sit 5 above the rest; dots of notes sit at the note's height.
            float addesNotesN = 0;

            // Rests: -20 by default, -15 for whole rests, -30 for the 64th, 128th and 256th types,
            // overriding any pitch height.
            if (note.isRest())
            {
                addesNotesN = 5;
                double defY = 20;
                if (note.type != null)
                {
                    notetypevalue type = note.type.Value;
                    if (type.Equals(notetypevalue.whole))
                    {
                        defY = 15;
                    }
                    if (type.Equals(notetypevalue.Item64th) || type.Equals(notetypevalue.Item128th) || type.Equals(notetypevalue.Item256th))
                    {
                        defY = 30;
                    }
                }
                note.defaulty = (decimal)-defY;
            }
            if (note.accidental != null)
            {
                note.accidental.defaulty = note.defaulty;
            }
            if (note.dot != null)
            {
                foreach (emptyplacement dot in note.dot)
                {
                    dot.defaulty = note.defaulty + (decimal)addesNotesN;
                }
            }

        }

        /// <summary>
        /// Diatonic pitch number: octave * 7 + index of the step in musicXMLPitches; 0 when pitch
        /// or octave is missing.
        /// </summary>
        private int getPitchInt(pitch pitch)
        {
            if (pitch != null)
            {
                if (pitch.octave != null)
                {
                    int position = MusicXMLConstants.musicXMLPitches.IndexOf(pitch.step);

                    int octave = int.Parse(pitch.octave);
                    return octave * 7 + position;
                }
            }
            return 0;
        }

        /// <summary>
        /// Chromatic pitch number: octave * 12 + the step's entry in NUMBER_NATURAL_NOTES +
        /// alteration, so two spellings that give the same number compare equal in accidental, tie
        /// and slur matching; 0 when pitch or octave is missing.
        /// </summary>
        private int getPitchInt12(pitch pitch)
        {
            if (pitch != null)
            {
                if (pitch.octave != null)
                {
                    int position = Constants.NUMBER_NATURAL_NOTES[MusicXMLConstants.musicXMLPitches.IndexOf(pitch.step)];
                    if (!pitch.isAlterNull())
                    {
                        position += (int)pitch.alter;
                    }

                    int octave = int.Parse(pitch.octave);
                    return octave * 12 + position;
                }
            }
            return 0;
        }

        private int getClefNoteFirstLine(clef clef)
        {
            int result = 0;
            if (clef.sign.Equals(clefsign.G) || clef.sign.Equals(clefsign.percussion))
            {
                result = 32;
            }
            if (clef.sign.Equals(clefsign.C))
            {
                result = 28;
            }
            if (clef.sign.Equals(clefsign.F))
            {
                result = 24;
            }
            if (clef.line != null)
            {
                result -= 2 * (int.Parse(clef.line) - 1);
                if (clef.clefoctavechange != null)
                {
                    result += (int.Parse(clef.clefoctavechange)) * 7;
                }
            }
            return result;
        }

        /// <summary>
        /// Diatonic transposition of an octave shift: 7 for size oct_8, 14 for oct_15, negated for
        /// type up, 0 when absent or without a size.
        /// </summary>
        private int getOctaveShiftTrans(octaveshift octaveShift)
        {
            int initial = 0;
            if (octaveShift != null)
            {
                if (octaveShift.size != null)
                {
                    if (int.Parse(octaveShift.size) == MusicXMLConstants.oct_8)
                    {
                        initial = 7;
                    }
                    if (int.Parse(octaveShift.size) == MusicXMLConstants.oct_15)
                    {
                        initial = 14;
                    }
                    if (octaveShift.type.Equals(updownstopcontinue.up))
                    {
                        initial *= -1;
                    }
                }
            }
            return initial;
        }

        /// <summary>
        /// Heights in staff spaces of up to seven key accidentals for a clef. Every position starts
        /// at 4, is lowered by half the getAddedToNoteFirstLine amount, then each accidental in
        /// KEY_SIGNATURE_SHARPS order (read backwards for flats) is lowered by half its step
        /// distance, modulo 7, above the adjusted reference pitch.
        /// </summary>
        private float[] getKeyPositions(clef clef, int fifths)
        {
            int[] accidentalNotes = Constants.KEY_SIGNATURE_SHARPS;
            float[] kPositionsY = new float[] { 4, 4, 4, 4, 4, 4, 4 };

            int notePosition = getClefNoteFirstLine(clef);
            int adittional = getAddedToNoteFirstLine(notePosition, fifths); //depending on the pitch
            notePosition += adittional;

            for (int i = 0; i < kPositionsY.Length; i++)
            {
                kPositionsY[i] -= adittional * 0.5f; // To get the new Y start
            }

            int initialOrder = 0;
            int loopCount = accidentalNotes.Length - 1;
            if (fifths < 0)
            {
                initialOrder = -loopCount;
                loopCount = 0;
            }

            int counter = 0;

            for (int i = initialOrder; i <= loopCount; i++)
            {
                int index = Math.Abs(i);
                kPositionsY[counter] -= 0.5f * ((7 + accidentalNotes[index] - (notePosition % 7)) % 7);   //To get the real Y
                counter++;
            }

            return kPositionsY;
        }
        /// <summary>
        /// Step offset, looked up by the reference pitch modulo 7, that keeps key accidentals
        /// inside the staff; separate tables for sharps and flats, and 2 when the key has seven or
        /// more accidentals.
        /// </summary>
        private int getAddedToNoteFirstLine(int noteFirstLine, int fifths)
        {
            int position = (noteFirstLine) % 7;
            if (Math.Abs(fifths) < 7)
            {
                if (fifths >= 0)
                {
                    int[] m = { 3, 2, 3, 2, 1, 2, 3 };
                    return m[position];
                }
                else
                {
                    int[] m = { 0, 2, 1, 0, -1, 2, 1 };
                    return m[position];
                }
            }
            return 2;
        }

        /// <summary>
        /// Minimum width of a measure: the lead-in plus the widest object of each time slot, and
        /// for a line start also the repeated clef, key and time widths. Four plain quarter-note
        /// slots give 15 + 4 * 22.5 = 105; the result is at least 60.
        /// </summary>
        private double getMeasureWidth(MeasureRepresentation measureRepresentation, bool newLine) //This search all of the durations and clasify them in 3 sections (clef, key, other)
        {
            double mLenght = MEASURE_START_SEPARATION;

            double clefLenght = 0;
            double keyLenght = 0;
            double timeLenght = 0;
            if (newLine)
            {
                foreach (object obj in measureRepresentation.getNewLineMeasureData())
                {
                    if (obj.GetType() == typeof(attributes))
                    {
                        attributes attributes = (attributes)obj;
                        if (attributes.clef != null && attributes.clef.Length > 0)
                        {
                            List<object> list = new List<object>();
                            list.AddRange(attributes.clef);
                            clefLenght = getInstatWidth(list);
                        }
                        if (attributes.key != null && attributes.key.Length > 0)
                        {
                            List<object> list = new List<object>();
                            list.AddRange(attributes.key);
                            keyLenght = getInstatWidth(list);
                        }
                        if (attributes.time != null && attributes.time.Length > 0)
                        {
                            List<object> list = new List<object>();
                            list.AddRange(attributes.time);
                            timeLenght = getInstatWidth(list);
                        }
                    }
                }
                mLenght += clefLenght;
                mLenght += keyLenght;
                mLenght += timeLenght;
            }

            foreach (List<object> objs in measureRepresentation.getMeasureData())
            {
                mLenght += getInstatWidth(objs);
            }


            return Math.Max(MINIMUN_MEASURE_LENGHT, mLenght);
        }

        /// <summary>
        /// Width of one time slot: the widest of its objects plus, once, the widest stack of
        /// accidentals. A note is 22.5 plus 8 per dot, plus 12.5 when within 5 vertically of the
        /// previous note on the same part, and at least its lyric width; a clef is 40, a time 37, a
        /// key 15 plus 8 per accidental.
        /// </summary>
        private double getInstatWidth(List<object> data)
        {
            double instantWidth = 0f;
            double lastDefY = -1000;
            double accidentalsAdded = 0;
            int accidentalCount = 0;
            int lastStave = 0;
            double lastAccidentalPosition = -1000;
            foreach (object o in data)
            {

                Type type = o.GetType();
                double notesWidth = 0;
                if (type == typeof(note))
                {
                    note note = (note)o;
                    int dotWidth = 0;
                    if (note.dot != null)
                    {
                        dotWidth = note.dot.Length;
                    }
                    notesWidth = MINIMUN_NOTES_WIDTH + dotWidth * ESTIMATED_CHARACTER_LENGHT;

                    if (note.isGraceNote())
                    {
                        notesWidth = MINIMUN_NOTES_WIDTH * Constants.FACTOR_GRACE;
                    }
                    // Accidental stacking restarts when the slot moves to another part.
                    if (lastStave != note.stave)
                    {
                        accidentalCount = 0;
                    }
                    double noteDefY = (double)note.defaulty;
                    double distance = noteDefY - lastDefY;
                    if (Math.Abs(distance) <= 5 && lastStave == note.stave)
                    {
                        notesWidth += NEGRA_WIDTH;
                    }

                    if (note.accidental != null)
                    {
                        // An accidental within 30 vertically of the stack's anchor on the same
                        // part joins the stack; otherwise it starts a new stack anchored at this
                        // note. Three close accidentals add (8 + 4) * 3 = 36.
                        double distanceAccidentals = Math.Abs(lastAccidentalPosition - noteDefY);
                        if (distanceAccidentals < 30 && lastStave == note.stave)
                        {
                            accidentalCount++;
                        }
                        else
                        {
                            accidentalCount = 1;
                            lastAccidentalPosition = (double)note.defaulty;
                        }
                        double aw = ((getAccidentalWidth(note.accidental) + NOTE_SEPARATION_ACCIDENTAL) * accidentalCount);
                        accidentalsAdded = Math.Max(aw, accidentalsAdded);
                    }
                    lastDefY = noteDefY;
                    lastStave = note.stave;
                    // A long lyric syllable can widen the slot beyond the note itself.
                    notesWidth = Math.Max(getLyricsWidth(note), notesWidth);
                }
                if (type == typeof(clef))
                {
                    notesWidth = CLEF_WIDTH + MEASURE_START_SEPARATION;
                }
                if (type == typeof(time))
                {
                    notesWidth = TIME_WIDTH + TIME_MEASURE_SEPARATION;
                }
                if (type == typeof(key))
                {
                    key key = (key)o;
                    if (key.accidentals != null)
                    {
                        notesWidth = KEY_SEPARATION + key.accidentals.Count * ACCIDENTAL_WIDTH;
                    }
                }


                instantWidth = Math.Max(instantWidth, notesWidth);
            }
            instantWidth += accidentalsAdded;
            return instantWidth;
        }

        /// <summary>
        /// Double flats take 12 units; every other accidental, or one with no value, takes
        /// ACCIDENTAL_WIDTH.
        /// </summary>
        private float getAccidentalWidth(accidental accidental)
        {
            if (!accidental.isAccidentalValueNull())
            {
                if (accidental.Value.Equals(accidentalvalue.flatflat))
                {
                    return 12f;
                }
            }
            return ACCIDENTAL_WIDTH;
        }

        /// <summary>
        /// Widest lyric text under a note at 6 units per character, counting 2 extra characters for
        /// a begin or middle syllable: "la" as a begin syllable gives (2 + 2) * 6 = 24.
        /// </summary>
        private int getLyricsWidth(note note)
        {
            int result = 0;
            if (note.lyric != null)
            {
                foreach (lyric lyric in note.lyric)
                {
                    if (lyric.Items != null)
                    {
                        foreach (object obj in lyric.Items)
                        {
                            if (obj.GetType() == typeof(textelementdata))
                            {
                                textelementdata textData = (textelementdata)obj;
                                if (textData.Value != null)
                                {
                                    int charCount = textData.Value.Length;

                                    if (isSylabicBeguinMiddle(lyric))
                                    {
                                        charCount += 2;
                                    }

                                    result = Math.Max(charCount * (ESTIMATED_CHARACTER_LENGHT - 2), result);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same as convertDivisions.
        /// </summary>
        private double getDivisionEquivalent(double divisionsToConvert, double curDivisions) //Regla 3 for convertion
        {
            return convertDivisions(divisionsToConvert, curDivisions);
        }

        /// <summary>
        /// Rule of three into divisionsUsed units: a duration of 2 at 4 divisions per quarter
        /// becomes half of divisionsUsed.
        /// </summary>
        private double convertDivisions(double divisionsToConvert, double curDivisions)
        {
            return divisionsToConvert * divisionsUsed / curDivisions;
        }

        /// <summary>
        /// Places an object in the measure's time slots, kept in parallel lists of start positions
        /// and object lists. A new slot is made after all slots at or before the position, except
        /// that a non-note object at a position whose slot holds notes goes into a new slot just
        /// before the notes. An object of the same type as a slot at the same position joins it,
        /// except that grace and non-grace notes, and grace notes on the same staff, get separate
        /// slots.
        /// </summary>
        private void insertObject(double duracionAcumulada, object notationObj, MeasureRepresentation measureRepresentation)
        {
            List<double> durAcumulas = measureRepresentation.getDuracionesAcumuladas();
            List<List<object>> data = measureRepresentation.getMeasureData();
            int indexForElement = 0;
            int postInsertion = -1;
            for (int i = 0; i < durAcumulas.Count; i++)
            {
                double dur = durAcumulas[i];
                if (dur > duracionAcumulada)
                {
                    break;
                }
                indexForElement = i + 1;
                if (dur == duracionAcumulada && data[i].Count > 0)
                {
                    object objectFirst = data[i][0];
                    if (objectFirst.GetType() == notationObj.GetType())
                    {
                        bool checkIncrement = true;
                        if (objectFirst.GetType() == typeof(note))
                        {
                            note note = (note)objectFirst;
                            note noteFinal = (note)notationObj;
                            // Grace notes carry no duration, so they share the main note's
                            // position; keeping them in their own slots lets each take its own x.
                            if (noteFinal.isGraceNote())
                            {
                                if (note.isGraceNote())
                                {
                                    foreach (object objectSecond in data[i])
                                    {
                                        note n = (note)objectSecond;
                                        if (n.stave == noteFinal.stave && n.getStaffN() == noteFinal.getStaffN())
                                        {
                                            checkIncrement = false;
                                        }
                                    }
                                }
                                else
                                {
                                    checkIncrement = false;
                                }
                            }
                            else
                            {
                                if (note.isGraceNote())
                                {
                                    checkIncrement = false;
                                }
                            }
                        }
                        if (!checkIncrement)
                        {
                            continue;
                        }
                        postInsertion = i;
                        indexForElement = -1;
                        break;
                    }
                    else if (objectFirst.GetType() == typeof(note))
                    {
                        indexForElement = i;
                        break;
                    }
                }
            }
            if (indexForElement >= 0)
            {
                durAcumulas.Insert(indexForElement, duracionAcumulada);
                data.Insert(indexForElement, new List<object>());
                postInsertion = indexForElement;
            }
            if (postInsertion >= 0)
            {
                // All objects in a slot share the type of its first object, so insertObjectInList
                // may cast every element to note.
                insertObjectInList(data[postInsertion], notationObj);
            }
        }

        /// <summary>
        /// Inserts a note before the first note in the slot whose default-y is not higher and whose
        /// part index is not greater, so the slot keeps higher notes first; other objects are
        /// appended.
        /// </summary>
        private void insertObjectInList(List<object> list, object objToInsert)
        {
            bool alredyInserted = false;

            if (objToInsert.GetType() == typeof(note))
            {
                note note = (note)objToInsert;

                for (int i = 0; i < list.Count; i++)
                {
                    note n = (note)list[i];
                    double defa = (double)n.defaulty;
                    double defb = (double)note.defaulty;
                    if (defb >= defa && note.stave >= n.stave)
                    {
                        list.Insert(i, objToInsert);
                        alredyInserted = true;
                        break;
                    }
                }
            }

            if (!alredyInserted)
            {
                list.Add(objToInsert);
            }
        }
        /// <summary>
        /// Second pass: breaks measures into lines using the widths from prepareGraphingData, lays
        /// out each finished line, and moves wedges, slurs and octave shifts that run through a
        /// whole line into that line's first measure. Ends by placing the rights credit below the
        /// last line and storing the score height.
        /// </summary>
        public void calculateGraphingData(scorepartwise scorePartwise, List<scorepartwisePart> showableParts, double pageWidth, double pageHeight, bool usePageDividers)
        {
            this.pageWidth = pageWidth;
            this.pageHeight = pageHeight;
            this.usePageDividers = usePageDividers;
            yStartPage = 0;
            linesInPage = 0;
            pageCount = 0;
            newPage = true;
            updateXCoordinatesCredits();
            // The first line starts after the part names and group symbols; later lines use the
            // default left margin.
            double xMeasureStart = getStartLeftMargin(scorePartwise);
            double yMeasure = 200;
            double lineWidth = pageWidth - xMeasureStart - MusicXMLConstants.DEFAULT_RIGHT_MARGIN;
            double longitudeInLine = 0;

            // New reader on the score passed here; the credit positions above use the earlier
            // reader.
            musicXMLDataReader = new MusicXMLDataReader(scorePartwise);
            bool firstInLine = true;

            MeasureRepresentation actualStartLine = null;
            List<MeasureRepresentation> measureRepresentationsInLine = new List<MeasureRepresentation>();
            List<wedge> wedgesStart = new List<wedge>();
            List<double> wedgesMeasure = new List<double>();
            List<slur> slursStart = new List<slur>();
            List<note> notesSlurStart = new List<note>();
            List<octaveshift> octaveShiftsStart = new List<octaveshift>();
            List<double> octaveShiftsMeasure = new List<double>();

            for (int i = 0; i < measureRepresentations.Count; i++)
            {

                double axuLong = FACTOR_DISTANCE_END_MEASURE * lineWidth;

                double measureWidth = measureRepresentations[i].getMeasureWidth();
                measureRepresentations[i].setMeasureCacheDrawingOperations(null);
                // A measure that does not fit with the reserved 20% ends the current line, which
                // is laid out before this measure starts the next. Lines of 150-unit measures in a
                // 600 line hold three: the fourth gives 450 + 150 + 120, not below 600.
                if (!((longitudeInLine + measureWidth + axuLong) < lineWidth))
                {
                    if (!(measureRepresentationsInLine.Count < MAX_MEASURES_IN_LINE && MAX_MEASURES_IN_LINE != -1))
                    {
                        //Calculate where the actual musicData is
                        if (measureRepresentationsInLine.Count > 0)
                        {
                            // Remembers the first measure of the line being closed, so
                            // continuation copies made while laying it out can be attached to that
                            // line in the loop below.
                            actualStartLine = measureRepresentationsInLine[0];
                        }

                        yMeasure = calculateLineMeasuresXMusicDataPosition(measureRepresentationsInLine, showableParts, xMeasureStart, yMeasure, lineWidth, longitudeInLine, false, wedgesStart, wedgesMeasure, slursStart, notesSlurStart, octaveShiftsStart, octaveShiftsMeasure);
                        measureRepresentationsInLine = new List<MeasureRepresentation>();
                        firstInLine = true;

                        xMeasureStart = MusicXMLConstants.DEFAULT_LEFT_MARGIN;
                        lineWidth = pageWidth - xMeasureStart - MusicXMLConstants.DEFAULT_RIGHT_MARGIN;
                        longitudeInLine = 0;
                    }
                }
                // The first measure of a line counts its repeated clef, key and time; its width is
                // added to the line total before being clamped to the line width.
                if (firstInLine)
                {
                    measureWidth = measureRepresentations[i].getMeasureWidthNewLine();
                }
                longitudeInLine += measureWidth;

                measureWidth = Math.Min(measureWidth, lineWidth);
                measureRepresentations[i].setMeasureWidthFinal(measureWidth);
                measureRepresentationsInLine.Add(measureRepresentations[i]);

                for (int j = 0; j < measureRepresentations[i].getMeasures().Count; j++)
                {
                    scorepartwisePartMeasure scorepartwisePartMeasure = measureRepresentations[i].getMeasures()[j];
                    // Each part's measure is stamped with whether it starts a line, and a line
                    // start carries that part's new-line attributes as extra data for drawing.
                    scorepartwisePartMeasure.NewLine = firstInLine;
                    scorepartwisePartMeasure.MeasureExtraData = new List<object>();
                    if (firstInLine)
                    {
                        attributes attributes = (attributes)measureRepresentations[i].getNewLineMeasureData()[j];
                        scorepartwisePartMeasure.MeasureExtraData.Add(attributes);
                    }
                }

                if (actualStartLine != null)
                {
                    //Wedges
                    for (int j = 0; j < wedgesStart.Count; j++)
                    {
                        // Wedges marked added are full-line continuation copies created when the
                        // previous line was laid out; they are attached to that line's first
                        // measure of their part and removed from the open lists.
                        wedge wedge = wedgesStart[j];
                        if (wedge.added)
                        {
                            direction wedgeDirection = new direction();
                            wedgeDirection.directiontype = new directiontype[1];
                            directiontype directionType = new directiontype();
                            directionType.Items = new object[1];
                            directionType.ItemsElementName = new ItemsChoiceType7[1];
                            directionType.Items[0] = wedge;
                            directionType.ItemsElementName[0] = ItemsChoiceType7.wedge;
                            wedgeDirection.directiontype[0] = directionType;
                            actualStartLine.getMeasures()[wedge.stave].MeasureExtraData.Add(wedgeDirection);
                            wedgesStart.RemoveAt(j);
                            wedgesMeasure.RemoveAt(j);
                            j--;
                        }
                    }

                    //Slurs
                    for (int j = 0; j < slursStart.Count; j++)
                    {
                        // Slur continuation copies are attached the same way; notesSlurStart is
                        // kept parallel.
                        slur slur = slursStart[j];
                        if (slur.added)
                        {
                            actualStartLine.getMeasures()[slur.stave].MeasureExtraData.Add(slur);
                            slursStart.RemoveAt(j);
                            notesSlurStart.RemoveAt(j);
                            j--;
                        }
                    }

                    //OctaveShift

                    for (int j = 0; j < octaveShiftsStart.Count; j++)
                    {
                        // Octave-shift continuation copies are wrapped in a direction like the
                        // wedges.
                        octaveshift octaveShift = octaveShiftsStart[j];
                        if (octaveShift.added)
                        {
                            direction wedgeDirection = new direction();
                            wedgeDirection.directiontype = new directiontype[1];
                            directiontype directionType = new directiontype();
                            directionType.Items = new object[1];
                            directionType.ItemsElementName = new ItemsChoiceType7[1];
                            directionType.Items[0] = octaveShift;
                            directionType.ItemsElementName[0] = ItemsChoiceType7.octaveshift;
                            wedgeDirection.directiontype[0] = directionType;
                            actualStartLine.getMeasures()[octaveShift.stave].MeasureExtraData.Add(wedgeDirection);
                            octaveShiftsStart.RemoveAt(j);
                            octaveShiftsMeasure.RemoveAt(j);
                            j--;
                        }
                    }
                }

                if (firstInLine)
                {
                    firstInLine = false;
                }
            }
            // The last line is laid out with lastLine true, which limits how far a short line is
            // stretched.
            yMeasure = calculateLineMeasuresXMusicDataPosition(measureRepresentationsInLine, showableParts, xMeasureStart, yMeasure, lineWidth, longitudeInLine, true, wedgesStart, wedgesMeasure, slursStart, notesSlurStart, octaveShiftsStart, octaveShiftsMeasure);
            formattedtext rights = musicXMLDataReader.getRights();
            rights.defaulty = (decimal)yMeasure;
            // Space kept under the rights line; the result becomes the score height.
            yMeasure += 65;

            scoreHeight = yMeasure;
        }

        /// <summary>
        /// Left margin of the first line: for each line of each part name, 30 + 8 per character +
        /// the widest group-symbol extent + 5, at least the default and at most the maximum margin.
        /// A 10-character name with a brace extent of 20 gives 30 + 80 + 20 + 5 = 135.
        /// </summary>
        private double getStartLeftMargin(scorepartwise scorePartwise)
        {
            double startGroupSymbol = getMaxGroupSymbol(scorePartwise);

            double initialMargin = MusicXMLConstants.DEFAULT_START_LEFT_MARGIN;
            if (scorePartwise.partlist != null)
            {
                foreach (scorepart part in scorePartwise.partlist.getScoreParts())
                {
                    if (part.partname != null && part.partname.Value != null)
                    {
                        List<string> partNameMultiline = musicXMLDataReader.getPartNameMultiline(part.id);
                        foreach (string singlePartMultiline in partNameMultiline)
                        {
                            double estimatedLenght = 30 + singlePartMultiline.Length * ESTIMATED_CHARACTER_LENGHT + startGroupSymbol + 5;
                            initialMargin = Math.Max(estimatedLenght, initialMargin);
                        }
                    }
                }
            }

            return Math.Min(initialMargin, MusicXMLConstants.MAXIMUM_START_LEFT_MARGIN);
        }

        /// <summary>
        /// Largest leftward extent of any group symbol as a positive number, 0 when there are none.
        /// </summary>
        public double getMaxGroupSymbol(scorepartwise scorePartwise)
        {
            double minValue = 0;
            if (scorePartwise.groupSymbols != null)
            {
                foreach (groupsymbol groupsymbol in scorePartwise.groupSymbols)
                {
                    minValue = Math.Min(minValue, (double)groupsymbol.defaultx);
                }
            }
            return -minValue;
        }

        /// <summary>
        /// Lays out one line: spreads spare width over its measures, sets x for every object slot
        /// by slot, builds beams, ties, slurs, wedges, octave shifts and endings, resolves text
        /// collisions, applies a page break if needed, and stamps each part's measure with its y
        /// and staff offsets. Returns the y of the next line.
        /// </summary>
        private double calculateLineMeasuresXMusicDataPosition(List<MeasureRepresentation> measureRepresentationsInLine, List<scorepartwisePart> showableParts, double xMeasureStart, double yMeasure, double lineWidth, double longitudeInLine, bool lastLine, List<wedge> wedges, List<double> wedgesMeasure, List<slur> noteSlurs, List<note> noteSlurStaves, List<octaveshift> octaveShifts, List<double> octaveShiftsMeasure)
        {
            // Spare width is shared evenly: a 600 line holding 450 gives each of three measures 50
            // more.
            double extraWidth = (lineWidth - longitudeInLine) / measureRepresentationsInLine.Count;
            double remainingWidth = extraWidth;
            // A last line filled under half is stretched by at most lineWidth / 2.5 in total: 200
            // used of 600 gives 400, capped at 240, then divided among the measures.
            if (lastLine && longitudeInLine < lineWidth / 2)
            {
                extraWidth = lineWidth - longitudeInLine;
                if (extraWidth > lineWidth / 2.5)
                {
                    extraWidth = lineWidth / 2.5;
                }
                extraWidth /= measureRepresentationsInLine.Count;
                remainingWidth = extraWidth;
            }
            // Measure widths are never reduced; extraWidth itself is still used as is to spread
            // slots by duration.
            if (remainingWidth < 0)
            {
                remainingWidth = 0;
            }

            if (measureRepresentationsInLine.Count > 0)
            {
                MeasureRepresentation localMeasureRepresentation = measureRepresentationsInLine[0];
                // Space under each staff of each part, starting at 65 and raised by lyrics; used
                // for staff offsets and page tests.
                List<List<double>> yMeasures = new List<List<double>>();

                for (int i = 0; i < localMeasureRepresentation.getMeasures().Count; i++)
                {
                    List<double> yMeasureStaves = new List<double>();
                    for (int j = 0; j < showableParts[i].staves; j++)
                    {
                        yMeasureStaves.Add(65);
                    }
                    yMeasures.Add(yMeasureStaves);
                }
                List<tie> ties = new List<tie>();

                List<note> notesTiesStaves = new List<note>();

                List<ending> starts = new List<ending>();
                List<double> xMeasures = new List<double>();

                double xMeasure = xMeasureStart;

                List<object> formattedTexts = new List<object>();
                List<double> formattedTextsMeasures = new List<double>();
                // Clefs before the first note of the line are full size; later clefs in the line
                // are drawn at cue size.
                symbolsize clefsSymbol = symbolsize.full;

                for (int i = 0; i < measureRepresentationsInLine.Count; i++)
                {
                    MeasureRepresentation measureRepresentation = measureRepresentationsInLine[i];
                    double localWidth = measureRepresentation.getMeasureWidthFinal() + remainingWidth;

                    for (int j = 0; j < localMeasureRepresentation.getMeasures().Count; j++)
                    {
                        scorepartwisePartMeasure scorepartwisePartMeasure = measureRepresentation.getMeasures()[j];
                        // Every part's measure at this index gets the same x and width.
                        scorepartwisePartMeasure.X = (float)xMeasure;
                        scorepartwisePartMeasure.width = (decimal)localWidth;
                    }

                    float xStart = MEASURE_START_SEPARATION;

                    List<List<object>> orderedData = new List<List<object>>();
                    List<double> orderedMomentDur = new List<double>();
                    orderedData.AddRange(measureRepresentation.getMeasureData());
                    orderedMomentDur.AddRange(measureRepresentation.getDuracionesAcumuladas());
                    // In the line's first measure, the repeated clefs join an existing clef slot
                    // found before the first breakpoint, or are inserted as a new slot at that
                    // point with position 0; repeated keys are handled the same way with the
                    // position of the slot they are inserted before.
                    if (i == 0)
                    {
                        for (int j = 0; j < measureRepresentation.getNewLineMeasureData().Count; j++)
                        {
                            object obj = measureRepresentation.getNewLineMeasureData()[j];
                            if (obj.GetType() == typeof(attributes))
                            {
                                attributes attributes = (attributes)obj;
                                if (attributes.clef != null && attributes.clef.Length > 0)
                                {
                                    List<object> data = new List<object>();
                                    data.AddRange(attributes.clef);


                                    int insertorClef = 0;
                                    for (int k = 0; k < orderedData.Count; k++)
                                    {
                                        List<object> curData = orderedData[k];
                                        if (curData.Count > 0)
                                        {
                                            if (curData[0].GetType() == typeof(clef))
                                            {
                                                orderedData[k].AddRange(data);
                                                insertorClef = -1;
                                                break;
                                            }
                                            else if (isBreakPoint(curData))
                                            {
                                                break;
                                            }
                                        }
                                        insertorClef++;
                                    }
                                    if (insertorClef >= 0)
                                    {
                                        orderedData.Insert(insertorClef, data);
                                        orderedMomentDur.Insert(insertorClef, 0);
                                    }
                                }
                                if (attributes.key != null && attributes.key.Length > 0)
                                {
                                    List<object> data = new List<object>();
                                    data.AddRange(attributes.key);

                                    int insertorKey = 0;

                                    for (int k = 0; k < orderedData.Count; k++)
                                    {
                                        List<object> curData = orderedData[k];
                                        if (curData.Count > 0)
                                        {
                                            if (curData[0].GetType() == typeof(key))
                                            {
                                                orderedData[k].AddRange(data);
                                                insertorKey = -1;
                                                break;
                                            }
                                            else if (isBreakPoint(curData))
                                            {
                                                break;
                                            }
                                        }
                                        insertorKey++;
                                    }
                                    if (insertorKey >= 0)
                                    {
                                        orderedData.Insert(insertorKey, data);
                                        orderedMomentDur.Insert(insertorKey, orderedMomentDur[insertorKey]);
                                    }
                                }

                            }
                        }
                    }

                    // Each slot is placed at xStart, then xStart advances by the slot's width plus
                    // a share of the spare width proportional to the time until the next slot:
                    // with 40 spare, a measure of four quarters and one quarter to the next slot,
                    // 10 more.
                    for (int j = 0; j < orderedData.Count; j++)
                    {
                        List<object> data = orderedData[j];
                        assignX(formattedTexts, formattedTextsMeasures, xMeasure, data, xStart, localWidth, clefsSymbol, measureRepresentation.getMeasureDuration());
                        float instantWidth = (float)getInstatWidth(data);
                        xStart += instantWidth;
                        int postIndex = j + 1;
                        if (postIndex < orderedData.Count)
                        {
                            double dur = orderedMomentDur[postIndex] - orderedMomentDur[j];
                            double lenghtDur = dur * extraWidth / measureRepresentation.getMeasureDuration();
                            xStart += (float)lenghtDur;

                        }
                        if (data.Count > 0)
                        {
                            // After the first note slot of the line's first measure, clefs become
                            // cue size.
                            if (data[0].GetType() == typeof(note) && i == 0)
                            {
                                clefsSymbol = symbolsize.cue;
                            }
                            if (data[0].GetType() == typeof(wedge))
                            {
                                updateWedges(data, wedges, wedgesMeasure, xMeasure, xMeasureStart);
                            }
                            if (data[0].GetType() == typeof(octaveshift))
                            {
                                updateOctaveShifts(data, octaveShifts, octaveShiftsMeasure, xMeasure, xMeasureStart);
                            }
                            // Lyrics are placed under each note and the deepest verse raises that
                            // part's staff spacing.
                            if (data[0].GetType() == typeof(note))
                            {
                                for (int n1 = 0; n1 < data.Count; n1++)
                                {
                                    note note = (note)data[n1];
                                    if (note.lyric != null)
                                    {
                                        double localY = fillLyrics(note.lyric, (double)note.defaultx);
                                        double staffY = yMeasures[note.stave][note.getStaffN() - 1];
                                        yMeasures[note.stave][note.getStaffN() - 1] = Math.Max(localY, staffY);
                                    }
                                }
                            }
                        }
                    }
                    //Look for beams in measure, creates them and fills the basic info of the note
                    for (int number = 0; number < measureRepresentation.getNotesLists().Count; number++)
                    {
                        // Beams come first because they set each note's stem, which updateTies
                        // reads for tie orientation.
                        List<List<List<note>>> notesnoteList = measureRepresentation.getNotesLists()[number];
                        updateBeams(notesnoteList, measureRepresentation.getDurationsInMeasure()[number], xMeasure, yMeasure, xMeasureStart, lineWidth);

                        for (int s = 0; s < notesnoteList.Count; s++)
                        {
                            updateTies(notesnoteList[s], ties, notesTiesStaves, xMeasure, xMeasureStart);
                            updateSlurs(notesnoteList[s], noteSlurs, noteSlurStaves, xMeasure, xMeasureStart);
                        }
                    }

                    for (int index = 0; index < measureRepresentation.getBarlines().Count; index++)
                    {
                        // Barlines sit at 7 from the measure start, or at the measure's right edge
                        // when located right; an ending gets the same x and is paired across
                        // measures by updateEnding.
                        float x = SEPARATION_BARLINES;
                        if (measureRepresentation.getBarlines()[index].location.Equals(rightleftmiddle.right))
                        {
                            x = (float)localWidth;
                        }
                        measureRepresentation.getBarlines()[index].X = x;
                        measureRepresentation.getBarlines()[index].Y = 0;
                        ending ending = measureRepresentation.getBarlines()[index].ending;
                        if (ending != null)
                        {
                            ending.defaultx = (decimal)x;
                            ending.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
                            updateEnding(ending, starts, xMeasures, xMeasure, xMeasureStart, localWidth);
                        }
                    }


                    xMeasure += localWidth;
                    clefsSymbol = symbolsize.cue;
                }

                // Text collisions can be resolved only once the whole line has given x to its
                // texts.
                updateFormattedText(formattedTexts, formattedTextsMeasures);

                // Ties still open at the end of the line run to the line's end.
                foreach (tie tie in ties)
                {
                    tie.lenght = xMeasure - ((double)tie.defaultx + tie.measureX);
                }

                // Open slurs that started on this line are ended at the line's end and marked
                // divided; slurs already divided by an earlier line get a full-line copy, attached
                // to this line's first measure by calculateGraphingData.
                for (int index = 0; index < noteSlurs.Count; index++)
                {
                    slur slur = noteSlurs[index];
                    if (!slur.added)
                    {
                        if (slur.divided)
                        {
                            slur slurCopy = copySlur(slur);
                            slurCopy.added = true;
                            slurCopy.lenght = lineWidth;
                            slurCopy.high = 0;
                            slurCopy.defaultx = 0;
                            noteSlurs.Add(slurCopy);
                            noteSlurStaves.Add(noteSlurStaves[index]);
                        }
                        else
                        {
                            slur.lenght = xMeasure - ((double)slur.defaultx + slur.measureX);
                            slur.high = 0;
                            slur.divided = true;
                        }
                    }
                }

                //Wedges for notes
                for (int index = 0; index < wedges.Count; index++)
                {
                    // Wedges follow the same rule as slurs; the copy's otherType repeats its type,
                    // and the copy is appended while the loop runs, but as added it is skipped.
                    wedge wedge = wedges[index];
                    if (!wedge.added)
                    {
                        if (wedge.divided)
                        {
                            wedge wedgeCopy = copyWedge(wedge);
                            wedgeCopy.added = true;
                            wedgeCopy.spacelength = (decimal)lineWidth;
                            wedgeCopy.otherType = wedgeCopy.type;
                            wedgeCopy.defaultx = 0;
                            wedges.Add(wedgeCopy);
                            wedgesMeasure.Add(0);
                        }
                        else
                        {
                            wedge.spacelength = (decimal)(xMeasure - ((double)wedge.defaultx + wedgesMeasure[index]));
                            wedge.divided = true;
                        }
                    }
                }

                for (int index = 0; index < octaveShifts.Count; index++)
                {
                    // Octave shifts follow the same rule as wedges.
                    octaveshift octaveShift = octaveShifts[index];
                    if (!octaveShift.added)
                    {
                        if (octaveShift.divided)
                        {
                            octaveshift octaveShiftCopy = copyOctaveShift(octaveShift);
                            octaveShiftCopy.added = true;
                            octaveShiftCopy.spacelength = (decimal)lineWidth;
                            octaveShiftCopy.defaultx = 0;
                            octaveShifts.Add(octaveShiftCopy);
                            octaveShiftsMeasure.Add(0);
                        }
                        else
                        {
                            octaveShift.spacelength = (decimal)(xMeasure - ((double)octaveShift.defaultx + octaveShiftsMeasure[index]));
                            octaveShift.divided = true;
                        }
                    }
                }


                //Endings for notes
                for (int index = 0; index < starts.Count; index++)
                {
                    // Endings are paired only within one line, so every ending still open is
                    // extended to the line's end.
                    ending ending = starts[index];
                    ending.endlength = (decimal)xMeasure - (ending.defaultx + (decimal)xMeasures[index]);
                    ending.divided = true;
                }

                newPage = false;

                // A line goes to a new page when its full height (all staves plus 65) would pass
                // the current page's bottom and the page already has lines; the new page starts at
                // the later of the old page end and the current y, and the line is placed 265
                // below it.
                if (usePageDividers)
                {
                    double testLenght = getStaffLenght(yMeasures) + 65;

                    double posTest = yMeasure + testLenght;
                    if (posTest > yStartPage + pageHeight && linesInPage > 0)
                    {
                        newPage = true;
                        linesInPage = 0;
                        yStartPage = Math.Max(yStartPage + pageHeight, yMeasure);
                        yMeasure = yStartPage + 265;
                    }
                }

                linesInPage++;
                double yMeasureRes = yMeasure;
                // All measures of the line share the same y: yMeasure is reset for each measure
                // and then grows through the parts, so after the loop it is below the last part.
                for (int i = 0; i < measureRepresentationsInLine.Count; i++)
                {
                    MeasureRepresentation measureRepresentation = measureRepresentationsInLine[i];
                    yMeasure = yMeasureRes;
                    for (int j = 0; j < localMeasureRepresentation.getMeasures().Count; j++)
                    {
                        scorepartwisePartMeasure scorepartwisePartMeasure = measureRepresentation.getMeasures()[j];
                        if (j == 0 && i == 0)
                        {
                            scorepartwisePartMeasure.NewPage = newPage;
                            pageCount++;
                        }
                        else
                        {
                            scorepartwisePartMeasure.NewPage = false;
                        }
                        scorepartwisePartMeasure.Y = (float)yMeasure;
                        scorepartwisePartMeasure.YStaves = new List<double>();
                        double accumY = 0;
                        // Staff offsets within a part: each staff starts 40 plus the previous
                        // staff's spacing below the one before, so with two staves at 65 they are
                        // 0 and 105.
                        for (int s = 0; s < showableParts[j].staves; s++)
                        {
                            scorepartwisePartMeasure.YStaves.Add(accumY);
                            accumY += yMeasures[j][s] + getStaffLenght();
                        }
                        yMeasure += accumY;
                    }
                }
            }
            // Next line start: one part with one staff at default spacing moves y by 105 + 51 =
            // 156.
            return (float)yMeasure - 65 + 116;
        }
        /// <summary>
        /// Settles vertical positions of words and metronome marks in one line. First each is
        /// snapped to 30 above or -70 below by its sign; then each one is compared with all earlier
        /// ones and, on a horizontal overlap, moved 30 further from the staff than the one it hits;
        /// positions past 90 above or -130 below fall back to 30 or -70.
        /// </summary>
        private void updateFormattedText(List<object> formattedTexts, List<double> measureX)
        {

            // Fixed sample text whose length stands in for every metronome mark's width in the
            // collision test.
            string wordsTempo = "Allegreto (d = 120)";
            int spaceBetweenLines = 2;
            // With 2 extra rows: 90 above and -130 below, so texts can use up to three rows on
            // each side.
            decimal maxPos = 30 + (30 * spaceBetweenLines);
            decimal minPos = -(decimal)getStaffLenght() - 30 - (30 * spaceBetweenLines);
            for (int i = 0; i < formattedTexts.Count; i++)
            {
                if (formattedTexts[i].GetType() == typeof(formattedtext))
                {
                    formattedtext formattedtext = (formattedtext)formattedTexts[i];
                    if (formattedtext.defaulty > 0)
                    {
                        formattedtext.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
                    }
                    else
                    {
                        formattedtext.defaulty = (decimal)(-getStaffLenght() - SEPARATION_OBJECTS_STAFF);
                    }
                }
                if (formattedTexts[i].GetType() == typeof(metronome))
                {
                    metronome metronome = (metronome)formattedTexts[i];
                    if (metronome.defaulty > 0)
                    {
                        metronome.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
                    }
                    else
                    {
                        metronome.defaulty = (decimal)(-getStaffLenght() - SEPARATION_OBJECTS_STAFF);
                    }
                }
            }

            // Starts at 1 because the first text has nothing earlier to collide with.
            for (int i = 1; i < formattedTexts.Count; i++)
            {
                double localX = 0;
                string text = "";
                formattedtext formattedtext = null;
                metronome metronome = null;
                if (formattedTexts[i].GetType() == typeof(formattedtext))
                {
                    formattedtext = (formattedtext)formattedTexts[i];
                    localX = measureX[i] + (double)formattedtext.defaultx;
                    text = formattedtext.Value;
                }
                if (formattedTexts[i].GetType() == typeof(metronome))
                {
                    metronome = (metronome)formattedTexts[i];
                    localX = measureX[i] + (double)metronome.defaultx.Value;
                    text = wordsTempo;
                }
                for (int j = 0; j < i; j++)
                {
                    double prevX = 0;
                    string prevText = "";
                    if (formattedTexts[j].GetType() == typeof(formattedtext))
                    {
                        formattedtext prevformattedtext = (formattedtext)formattedTexts[j];
                        prevX = measureX[j] + (double)prevformattedtext.defaultx;
                        prevText = prevformattedtext.Value;
                        if (collideText(text, localX, prevText, prevX))
                        {
                            if (formattedtext != null)
                            {
                                formattedtext.defaulty = prevformattedtext.defaulty + 30 * Math.Sign(prevformattedtext.defaulty);
                            }
                            if (metronome != null)
                            {
                                metronome.defaulty = prevformattedtext.defaulty + 30 * Math.Sign(prevformattedtext.defaulty);
                            }
                        }
                    }
                    if (formattedTexts[j].GetType() == typeof(metronome))
                    {
                        metronome prevformattedtext = (metronome)formattedTexts[j];
                        prevX = measureX[j] + (double)prevformattedtext.defaultx.Value;
                        prevText = wordsTempo;
                        if (collideText(text, localX, prevText, prevX))
                        {
                            if (formattedtext != null)
                            {
                                formattedtext.defaulty = (decimal)(prevformattedtext.defaulty + 30 * Math.Sign(prevformattedtext.defaulty.Value));
                            }
                            if (metronome != null)
                            {
                                metronome.defaulty = prevformattedtext.defaulty + 30 * Math.Sign(prevformattedtext.defaulty.Value);
                            }
                        }

                    }

                }
                if (formattedtext != null)
                {
                    if (formattedtext.defaulty > maxPos)
                    {
                        formattedtext.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
                    }
                    if (formattedtext.defaulty < minPos)
                    {
                        formattedtext.defaulty = (decimal)(-getStaffLenght() - SEPARATION_OBJECTS_STAFF);
                    }
                }
                if (metronome != null)
                {
                    if (metronome.defaulty > maxPos)
                    {
                        metronome.defaulty = (decimal)SEPARATION_OBJECTS_STAFF;
                    }
                    if (metronome.defaulty < minPos)
                    {
                        metronome.defaulty = (decimal)(-getStaffLenght() - SEPARATION_OBJECTS_STAFF);
                    }
                }

            }
        }

        /// <summary>
        /// Compares estimated extents of two texts at 18 * 0.55 = 9.9 units per character; they
        /// collide when either start or end lies inside the other. A 10-character text at 100
        /// reaches 199, so a text starting at 150 collides.
        /// </summary>
        private bool collideText(string text1, double x1, string text2, double x2)
        {
            double finalX1 = x1 + FONT_SIZE_WORDS * text1.Length * 0.55f;

            double finalX2 = x2 + FONT_SIZE_WORDS * text2.Length * 0.55f;

            if (x2 >= x1 && x2 <= finalX1)
            {
                return true;
            }
            if (finalX2 >= x1 && finalX2 <= finalX1)
            {
                return true;
            }
            if (x1 >= x2 && x1 <= finalX2)
            {
                return true;
            }
            if (finalX1 >= x2 && finalX1 <= finalX2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Slot types at which the search for an existing clef or key slot at a line start stops.
        /// </summary>
        private bool isBreakPoint(List<object> curData)
        {
            if (curData[0].GetType() == typeof(time) || curData[0].GetType() == typeof(note) || curData[0].GetType() == typeof(dynamics) || curData[0].GetType() == typeof(wedge))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Total height of one line: for every staff of every part, its spacing plus the staff
        /// height.
        /// </summary>
        private double getStaffLenght(List<List<double>> yMeasures)
        {
            double sum = 0;

            for (int i = 0; i < yMeasures.Count; i++)
            {
                for (int j = 0; j < yMeasures[i].Count; j++)
                {
                    sum += yMeasures[i][j] + getStaffLenght();
                }
            }
            return sum;
        }

        /// <summary>
        /// Places each verse below the staff, 35 below for the first and 15 more for each next: two
        /// verses get -75 and -90 and the method returns 65, the depth reached.
        /// </summary>
        private double fillLyrics(lyric[] lyrics, double x)
        {
            double height = 35;

            foreach (lyric lyric in lyrics)
            {
                lyric.defaultx = (decimal)x;
                lyric.defaulty = (decimal)(-height - getStaffLenght());
                height += SEPARATION_LYRICS;
            }

            return height;
        }

        /// <summary>
        /// Copies the fields a continuation segment needs; length and x are set by the caller.
        /// </summary>
        private wedge copyWedge(wedge wedge)
        {
            wedge wedgeCopy = new wedge();
            wedgeCopy.defaulty = wedge.defaulty;
            wedgeCopy.number = wedge.number;
            wedgeCopy.otherType = wedge.otherType;
            wedgeCopy.type = wedge.type;
            wedgeCopy.stave = wedge.stave;
            wedgeCopy.divided = wedge.divided;
            return wedgeCopy;
        }

        private slur copySlur(slur slur)
        {
            slur slurCopy = new slur();
            slurCopy.defaulty = slur.defaulty;
            slurCopy.number = slur.number;
            slurCopy.type = slur.type;
            slurCopy.divided = slur.divided;
            return slurCopy;
        }

        private octaveshift copyOctaveShift(octaveshift octaveShift)
        {
            octaveshift octaveShiftCopy = new octaveshift();
            octaveShiftCopy.defaulty = octaveShift.defaulty;
            octaveShiftCopy.number = octaveShift.number;
            octaveShiftCopy.type = octaveShift.type;
            octaveShiftCopy.size = octaveShift.size;
            octaveShiftCopy.stave = octaveShift.stave;
            octaveShiftCopy.divided = octaveShift.divided;
            return octaveShiftCopy;
        }

        /// <summary>
        /// Matches ties of one staff's slots. Stops are handled before starts on each note, so a
        /// note that ends one tie and starts another closes the old one first. A stop pairs with
        /// the earliest open start on the same part and the same chromatic pitch and sets the
        /// start's length to this note; starts record x, y and stem orientation and wait in
        /// noteTies.
        /// </summary>
        private void updateTies(List<List<note>> listData, List<tie> noteTies, List<note> noteTiesStaves, double xMeasure, double xMeasureStart)
        {
            for (int index = 0; index < listData.Count; index++)
            {
                for (int j = 0; j < listData[index].Count; j++)
                {
                    note note = listData[index][j];
                    bool orientationUp = false;
                    // Stems are set by fillBeams, which runs for the measure before this method.
                    if (note.stem.Value.Equals(stemvalue.up))
                    {
                        orientationUp = true;
                    }
                    if (note.Items != null)
                    {
                        foreach (object obj in note.Items)
                        {
                            if (obj.GetType() == typeof(tie))
                            {
                                tie tie = (tie)obj;
                                tie.lenght = null;
                                if (tie.type.Equals(startstop.stop))
                                {
                                    bool checker = false;
                                    for (int i = 0; i < noteTiesStaves.Count; i++)
                                    {
                                        if (noteTiesStaves[i].stave == note.stave && getPitchInt12(noteTiesStaves[i].getPitch()) == getPitchInt12(note.getPitch()))
                                        {
                                            double x2 = xMeasure + (double)note.defaultx + SEPARATION_DOTS * 1.25;
                                            double x1 = (double)noteTies[i].defaultx + noteTies[i].measureX;
                                            double lenght = x2 - x1;
                                            noteTies[i].lenght = lenght;
                                            noteTies[i].orientationUp = orientationUp;
                                            noteTiesStaves.RemoveAt(i);
                                            noteTies.RemoveAt(i);
                                            checker = true;
                                            break;
                                        }
                                    }
                                    if (!checker)
                                    {
                                        tie.defaultx = (decimal)((float)note.defaultx + SEPARATION_DOTS * 1.25);
                                        tie.defaulty = note.defaulty;
                                        tie.lenght = -(xMeasure + (double)note.defaultx + SEPARATION_DOTS * 1.25 - xMeasureStart);
                                    }
                                }
                            }
                        }
                        foreach (object obj in note.Items)
                        {
                            if (obj.GetType() == typeof(tie))
                            {
                                tie tie = (tie)obj;
                                tie.lenght = null;
                                if (tie.type.Equals(startstop.start))
                                {
                                    tie.measureX = xMeasure;
                                    tie.defaultx = (decimal)((float)note.defaultx + SEPARATION_DOTS * 1.25);
                                    tie.defaulty = note.defaulty;
                                    tie.orientationUp = orientationUp;
                                    noteTies.Add(tie);
                                    noteTiesStaves.Add(note);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places slurs of one staff's slots. The highest (yStart) and lowest (yEnd) points of
        /// heads and stem ends are found first, with first-slot notes resetting both; each slur's
        /// side and height come from these. A start waits in noteSlurs; a stop pairs by part and
        /// number with its start.
        /// </summary>
        private void updateSlurs(List<List<note>> listData, List<slur> noteSlurs, List<note> noteSlursStaves, double xMeasure, double xMeasureStart)
        {
            double yStart = 0;
            double yEnd = 0;
            for (int index = 0; index < listData.Count; index++)
            {
                for (int j = 0; j < listData[index].Count; j++)
                {
                    note note = listData[index][j];
                    double defaulty = (double)note.defaulty;

                    if (defaulty > yStart || index == 0)
                    {
                        yStart = defaulty;
                    }
                    if (defaulty < yEnd || index == 0)
                    {
                        yEnd = defaulty;
                    }

                    if (note.yAddStick != null)
                    {
                        defaulty = defaulty + note.yAddStick.Value;
                    }

                    if (defaulty > yStart)
                    {
                        yStart = defaulty;
                    }
                    if (defaulty < yEnd)
                    {
                        yEnd = defaulty;
                    }
                }
            }
            for (int index = 0; index < listData.Count; index++)
            {
                for (int j = 0; j < listData[index].Count; j++)
                {
                    note note = listData[index][j];
                    if (note.notations != null)
                    {
                        foreach (notations notations in note.notations)
                        {
                            if (notations.Items != null)
                            {
                                foreach (object obj in notations.Items)
                                {
                                    if (obj.GetType() == typeof(slur))
                                    {
                                        overunder overunder = getSlurOrientation(note, yStart, yEnd);
                                        slur slur = ((slur)obj);
                                        slur.divided = false;
                                        slur.stave = note.stave;
                                        slur.lenght = null;
                                        slur.orientation = overunder;
                                        double yLoc = 0;
                                        if (overunder.Equals(overunder.over))
                                        {
                                            yLoc = yEnd;
                                        }
                                        else
                                        {
                                            yLoc = yStart;
                                        }
                                        if (slur.type.Equals(startstopcontinue.start))
                                        {
                                            slur.measureX = xMeasure;
                                            slur.defaultx = (decimal)((float)note.defaultx + SEPARATION_DOTS * 1.25);
                                            slur.defaulty = (decimal)yLoc;
                                            noteSlurs.Add(slur);
                                            noteSlursStaves.Add(note);
                                        }
                                        else if (slur.type.Equals(startstopcontinue.stop))
                                        {
                                            bool checker = false;
                                            for (int i = 0; i < noteSlursStaves.Count; i++)
                                            {
                                                if (noteSlursStaves[i].stave == note.stave && slur.getNumberInt() == noteSlurs[i].getNumberInt())
                                                {
                                                    // A start already divided by a line end is not
                                                    // measured here; the stop instead becomes its own
                                                    // segment from the line start.
                                                    if (!noteSlurs[i].divided)
                                                    {
                                                        double x2 = xMeasure + (double)note.defaultx + SEPARATION_DOTS * 1.25;
                                                        double x1 = (double)noteSlurs[i].defaultx + noteSlurs[i].measureX;
                                                        double lenght = x2 - x1;
                                                        if (noteSlurs[i].orientation.Equals(overunder.over))
                                                        {
                                                            yLoc = yEnd;
                                                        }
                                                        else
                                                        {
                                                            yLoc = yStart;
                                                        }
                                                        noteSlurs[i].lenght = lenght;
                                                        noteSlurs[i].high = yLoc - (double)noteSlurs[i].defaulty;
                                                        checker = true;
                                                    }
                                                    noteSlursStaves.RemoveAt(i);
                                                    noteSlurs.RemoveAt(i);
                                                    break;
                                                }
                                            }
                                            if (!checker)
                                            {
                                                // Unpaired stop: the segment starts at the line's
                                                // left edge and reaches this note, with zero height.
                                                double x2 = xMeasure + (double)note.defaultx + SEPARATION_DOTS * 1.25 - xMeasureStart;
                                                slur.defaultx = (decimal)((double)note.defaultx + SEPARATION_DOTS * 1.25 - x2);
                                                slur.defaulty = (decimal)yLoc;
                                                slur.lenght = x2;
                                                slur.high = 0;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Over when the note is farther from the top than from the bottom, under otherwise: with y
        /// -40, top 0 and bottom -50, 40 &gt; 10 gives over.
        /// </summary>
        private overunder getSlurOrientation(note note, double yMax, double yMin)
        {
            double distanceToUp = yMax - (double)note.defaulty;
            double distanceToDown = yMin - (double)note.defaulty;

            if (Math.Abs(distanceToUp) > Math.Abs(distanceToDown))
            {
                return overunder.over;
            }

            return overunder.under;
        }

        /// <summary>
        /// Pairs ending start and stop barlines by number and part. A matched stop sets the start's
        /// length from its measure's x to this ending's x; an unmatched stop becomes a segment
        /// reaching back to the line's start and is marked divided.
        /// </summary>
        private void updateEnding(ending ending, List<ending> endingsStart, List<double> endingsMeasure, double xMeasure, double xMeasureStart, double measureWidth)
        {
            ending.divided = false;
            if (ending.type.Equals(startstopdiscontinue.start))
            {
                endingsStart.Add(ending);
                endingsMeasure.Add(xMeasure);
            }
            else if (ending.type.Equals(startstopdiscontinue.stop))
            {
                bool first = true;
                for (int i = 0; i < endingsStart.Count; i++)
                {
                    if (ending.number != null && endingsStart[i].number != null && ending.stave == endingsStart[i].stave && ending.number.Equals(endingsStart[i].number))
                    {
                        endingsStart[i].endlength = (decimal)(xMeasure + (double)ending.defaultx - endingsMeasure[i]);
                        endingsStart.RemoveAt(i);
                        endingsMeasure.RemoveAt(i);
                        i--;
                        first = false;
                    }
                }
                if (first)
                {
                    ending.endlength = (decimal)(-xMeasure - (double)ending.defaultx + xMeasureStart);
                    ending.divided = true;
                }
            }
        }


        /// <summary>
        /// Pairs wedge starts and stops in one slot. A crescendo or diminuendo is opened at this
        /// measure's x. A stop measures the first open wedge of the same number and part from its x
        /// to the stop; when none is open or it was already divided by a line end, the stop
        /// measures from the line's start and is marked divided.
        /// </summary>
        private void updateWedges(List<object> listData, List<wedge> wedgesStart, List<double> wedgesMeasure, double xMeasure, double xMeasureStart)
        {
            foreach (object obj in listData)
            {
                if (obj.GetType() == typeof(wedge))
                {
                    wedge wedge = (wedge)obj;
                    wedge.spacelength = 0;
                    wedge.divided = false;
                    if (wedge.type.Equals(wedgetype.crescendo) || wedge.type.Equals(wedgetype.diminuendo))
                    {
                        wedgesStart.Add(wedge);
                        wedgesMeasure.Add(xMeasure);
                    }
                    else if (wedge.type.Equals(wedgetype.stop))
                    {
                        bool first = true;
                        for (int i = 0; i < wedgesStart.Count; i++)
                        {
                            wedge wedgeStart = wedgesStart[i];
                            if (wedgeStart.getNumberInt() == wedge.getNumberInt() && wedgeStart.stave == wedge.stave)
                            {
                                if (!wedgeStart.divided)
                                {
                                    wedgeStart.spacelength = (decimal)(xMeasure + (float)wedge.defaultx - (wedgesMeasure[i] + (float)wedgeStart.defaultx));
                                    first = false;
                                }
                                wedgesStart.RemoveAt(i);
                                wedgesMeasure.RemoveAt(i);
                                break;
                            }
                        }
                        if (first)
                        {
                            wedge.spacelength = (decimal)(xMeasure + (double)wedge.defaultx - xMeasureStart);
                            wedge.divided = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs octave shifts like updateWedges; any type other than stop opens a shift.
        /// </summary>
        private void updateOctaveShifts(List<object> listData, List<octaveshift> octaveShiftsStart, List<double> octaveShiftsMeasure, double xMeasure, double xMeasureStart)
        {
            foreach (object obj in listData)
            {
                if (obj.GetType() == typeof(octaveshift))
                {
                    octaveshift octaveShift = (octaveshift)obj;
                    octaveShift.spacelength = 0;
                    octaveShift.divided = false;
                    if (!octaveShift.type.Equals(updownstopcontinue.stop))
                    {
                        octaveShiftsStart.Add(octaveShift);
                        octaveShiftsMeasure.Add(xMeasure);
                    }
                    else
                    {
                        bool first = true;
                        for (int i = 0; i < octaveShiftsStart.Count; i++)
                        {
                            octaveshift octaveShiftStart = octaveShiftsStart[i];
                            if (octaveShiftStart.getNumberInt() == octaveShift.getNumberInt() && octaveShiftStart.stave == octaveShift.stave)
                            {
                                if (!octaveShiftStart.divided)
                                {
                                    octaveShiftStart.spacelength = (decimal)(xMeasure + (float)octaveShift.defaultx - (octaveShiftsMeasure[i] + (float)octaveShiftStart.defaultx));
                                    first = false;
                                }
                                octaveShiftsStart.RemoveAt(i);
                                octaveShiftsMeasure.RemoveAt(i);
                                break;
                            }
                        }
                        if (first)
                        {
                            octaveShift.spacelength = (decimal)(xMeasure + (float)octaveShift.defaultx - xMeasureStart);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets x of every object in one slot starting at xStart. Notes within 5 vertically of the
        /// previous note on the same part and staff alternate between xStart and xStart + 12.5;
        /// accidentals are stacked left to right and then all notes move right by the widest stack.
        /// Words and metronome marks are collected with their measure x for the collision pass.
        /// </summary>
        private void assignX(List<object> formattedTexts, List<double> formattedTextsMeasures, double xMeasureLocal, List<object> data, double xStart, double measureWidth, symbolsize clefSize, double measureDuration)
        {
            double lastDefY = -1000;
            double lastAccidentalPosition = -1000;
            double lastStave = 0;
            double lastStaffN = 0;
            double lastSteam = -1;
            double totalAccidentalsAdded = 0;
            int totalAccidentals = 0;
            for (int k = 0; k < data.Count; k++)
            {
                //AssignX
                object obj = data[k];
                if (obj.GetType() == typeof(note))
                {
                    note note = (note)obj;
                    if (lastStave != note.stave || lastStaffN != note.getStaffN())
                    {
                        lastSteam = -1;
                        totalAccidentals = 0;
                    }
                    double defY = (double)note.defaulty;
                    double distance = Math.Abs(lastDefY - defY);
                    // The sign flips for each close neighbour, so a chord second is set beside its
                    // neighbour rather than on top of it.
                    if (distance <= 5 && lastStave == note.stave && lastStaffN == note.getStaffN())
                    {
                        lastSteam *= -1;
                    }
                    lastDefY = defY;

                    if (note.accidental != null)
                    {
                        double distanceAccidentals = Math.Abs(lastAccidentalPosition - defY);

                        // Same stacking rule as getInstatWidth: the second close accidental sits
                        // at xStart + 12, the third at xStart + 24.
                        if (distanceAccidentals < 30 && lastStave == note.stave && lastStaffN == note.getStaffN())
                        {
                            totalAccidentals++;
                        }
                        else
                        {
                            totalAccidentals = 1;
                            lastAccidentalPosition = (double)note.defaulty;
                        }

                        float accidentalWidth = getAccidentalWidth(note.accidental);
                        double aw = ((accidentalWidth + NOTE_SEPARATION_ACCIDENTAL) * totalAccidentals);

                        double acw = ((accidentalWidth + NOTE_SEPARATION_ACCIDENTAL) * (totalAccidentals - 1));
                        totalAccidentalsAdded = Math.Max(aw, totalAccidentalsAdded);
                        note.accidental.defaultx = (decimal)(xStart + acw);
                    }

                    lastStave = note.stave;
                    lastStaffN = note.getStaffN();


                    note.defaultx = (decimal)(xStart + NEGRA_WIDTH / 2 + lastSteam * NEGRA_WIDTH / 2);

                    // A whole-measure rest is centred in the measure: with xStart 15 and width
                    // 100, 0 + 100/2 - 6 gives 44.
                    if (note.isRestMeasureYes())
                    {
                        double xStartTemp = (xStart - MEASURE_START_SEPARATION);
                        note.defaultx = (decimal)(xStartTemp + (measureWidth - xStartTemp) / 2 - REST_WHOLE_WIDTH / 2);
                    }
                    updateDots(note);
                }
                if (obj.GetType() == typeof(clef))
                {
                    clef clef = (clef)obj;

                    clef.defaultx = (decimal)xStart;
                    clef.size = clefSize;
                }
                if (obj.GetType() == typeof(key))
                {
                    key key = (key)obj;

                    if (key.accidentals != null)
                    {
                        // Key accidentals are spaced by ACCIDENTAL_WIDTH from the slot start.
                        for (int i = 0; i < key.accidentals.Count; i++)
                        {
                            key.accidentals[i].defaultx = (decimal)(xStart + i * ACCIDENTAL_WIDTH);
                        }
                    }
                }
                if (obj.GetType() == typeof(time))
                {
                    time time = (time)obj;

                    time.defaultx = (decimal)xStart;
                    if (!time.isNullSymbol())
                    {
                        time.defaultx = (decimal)(xStart - SEPARATION_LINES_IN_STAFF);
                    }
                }
                if (obj.GetType() == typeof(wedge))
                {
                    wedge wedge = (wedge)obj;
                    wedge.defaultx = (decimal)xStart;

                    // The offset is scaled by measure width over measure duration and added to x.
                    if (wedge.offset != null)
                    {
                        double dur = (double)wedge.offset.Value * measureWidth / measureDuration;
                        wedge.defaultx = (decimal)(xStart + dur);


                    }

                }
                if (obj.GetType() == typeof(metronome))
                {
                    metronome metronome = (metronome)obj;
                    metronome.defaultx = (decimal)xStart;

                    formattedTexts.Add(metronome);
                    formattedTextsMeasures.Add(xMeasureLocal);
                }
                if (obj.GetType() == typeof(empty))
                {
                    empty empty = (empty)obj;
                    // Dynamics and pedal marks are moved 8 to the left of the slot start.
                    empty.defaultx = (decimal)(xStart - 8);
                }
                if (obj.GetType() == typeof(pedal))
                {
                    pedal pedal = (pedal)obj;
                    pedal.defaultx = (decimal)(xStart - 8);
                }
                if (obj.GetType() == typeof(octaveshift))
                {
                    octaveshift octaveShift = (octaveshift)obj;
                    octaveShift.defaultx = (decimal)xStart;
                }
                if (obj.GetType() == typeof(formattedtext))
                {
                    formattedtext formattedtext = ((formattedtext)obj);
                    formattedtext.defaultx = (decimal)xStart;
                    formattedTexts.Add(formattedtext);
                    formattedTextsMeasures.Add(xMeasureLocal);
                }
            }

            // Notes move right by the widest accidental stack, and their dots follow.
            if (totalAccidentalsAdded > 0)
            {

                for (int i = 0; i < data.Count; i++)
                {
                    object obj = data[i];
                    if (obj.GetType() == typeof(note))
                    {

                        note note = (note)obj;
                        note.defaultx = (decimal)((double)note.defaultx + totalAccidentalsAdded);
                        updateDots(note);

                    }
                }

            }
        }

        /// <summary>
        /// Dot i sits 12.5 + 5 * (i + 1) to the right of the head: a head at 20 gets dots at 37.5
        /// and 42.5.
        /// </summary>
        private void updateDots(note note)
        {
            if (note.dot != null)
            {
                for (int i = 0; i < note.dot.Length; i++)
                {
                    note.dot[i].defaultx = (decimal)((double)note.defaultx + NEGRA_WIDTH + SEPARATION_DOTS * (i + 1));
                }
            }
        }

        /// <summary>
        /// Cuts each staff's slots into beam groups and passes each to fillBeams. A group ends at a
        /// beam end, a rest, or when the next slot is a quarter or longer, a rest, on another staff
        /// or voice, differs in grace state, or lies within a head width; at the last slot; or once
        /// a quarter's duration accumulates outside an explicit begin or continue. Four unmarked
        /// eighths form two groups of two.
        /// </summary>
        private void updateBeams(List<List<List<note>>> notesnoteList,List<List<double>> durations, double xMeasure, double yMeasure, double xMeasureStart, double lineWidth)
        {
            for (int st = 0; st < notesnoteList.Count; st++)
            {
                List<List<note>> notesList = notesnoteList[st];
                double lastBeam = 0;
                int nextIndex = 0;
                decimal lastXReference = -1000;
                for (int i = 0; i < notesList.Count; i++)
                {

                    int stopIndex = -1;

                    bool existsInNotBeam = false;

                    note note = null;
                    lastBeam += durations[st][i];
                    if (notesList[i].Count > 0)
                    {
                        note = notesList[i][0];


                        lastXReference = note.defaultx;
                        if (note.beam != null)
                        {
                            // A begin or continue keeps the group open against the duration limit,
                            // though later checks in this iteration can still close it.
                            if (note.beam.Length > 0)
                            {
                                foreach (beam beam in note.beam)
                                {
                                    if (beam.Value.Equals(beamvalue.end))
                                    {
                                        stopIndex = i;
                                    }
                                    if (!beam.Value.Equals(beamvalue.begin) && !beam.Value.Equals(beamvalue.@continue))
                                    {
                                        continue;
                                    }
                                    stopIndex = -1;
                                    existsInNotBeam = true;
                                    break;
                                }
                            }
                        }
                        if (note.isRest())
                        {
                            stopIndex = i;
                        }
                        if (i + 1 < notesList.Count)
                        {
                            List<note> secondlist = notesList[i + 1];
                            if (secondlist.Count > 0)
                            {
                                note secondNote = secondlist[0];
                                int indexTemp = getIndexTypeNote(secondNote);

                                bool prevGraceNote = false;
                                if (secondNote.isGraceNote())
                                {
                                    prevGraceNote = true;
                                }
                                bool postGraceNote = false;
                                if (note.isGraceNote())
                                {
                                    postGraceNote = true;
                                }
                                if (indexTemp >= MusicXMLConstants.indexQuarter || secondNote.isRest() || secondNote.getStaffN() != note.getStaffN() || postGraceNote != prevGraceNote || secondNote.voice != note.voice)
                                {
                                    stopIndex = i;

                                }
                                if (Math.Abs(secondNote.defaultx - note.defaultx) <= (decimal)NEGRA_WIDTH)
                                {
                                    stopIndex = i;
                                }

                            }
                        }
                    }
                    if ((lastBeam >= divisionsUsed && !existsInNotBeam) || i + 1 == notesList.Count)
                    {
                        stopIndex = i;
                    }
                    if (stopIndex >= 0)
                    {
                        fillBeams(notesList, nextIndex, stopIndex, xMeasure, yMeasure, xMeasureStart, lineWidth);
                        nextIndex = i + 1;
                        lastBeam = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Sets stems and beams for slots startIndex..endIndex. Stem direction is shared by the
        /// group; each slot's stem runs from its lowest note to 40 above its highest (up) or the
        /// reverse (down). The beam passes through the extreme note of the group with the smallest
        /// slope seen from it, limited to 10 of rise over the span, and each stem is extended to
        /// that line. Beam begin, continue, end and hook entries are then built per level, and
        /// notations are placed.
        /// </summary>
        private void fillBeams(List<List<note>> notes, int startIndex, int endIndex, double xMeasure, double yMeasure, double xMeasureStart, double lineWidth)
        {
            stemvalue stemValue = getSteamNotes(notes, startIndex, endIndex);

            note maxYNote = null;
            note minYNote = null;
            note baseNote = null;
            List<note> maxNotes = new List<note>();
            List<note> minNotes = new List<note>();

            for (int i = startIndex; i <= endIndex; i++)
            {
                note maxYListNote = null;
                note minYListNote = null;
                double leftExtreme = 0;
                double rigthExtreme = 0;
                for (int j = 0; j < notes[i].Count; j++)
                {
                    //This is to erase any previos beam
                    note note = notes[i][j];
                    // Clears earlier stems, beams and flags before recomputing.
                    stem stem = new stem();
                    stem.Value = stemValue;
                    note.stem = stem;
                    note.corcheas = 0;
                    note.beam = null;
                    note.xAddStick = 0;
                    note.yAddStick = null;
                    if (j == 0)
                    {
                        maxYListNote = note;
                        minYListNote = note;
                        leftExtreme = (double)note.defaultx;
                        rigthExtreme = (double)note.defaultx;
                    }
                    if (note.defaulty > maxYListNote.defaulty)
                    {
                        maxYListNote = note;
                    }
                    if (note.defaulty < minYListNote.defaulty)
                    {
                        minYListNote = note;
                    }
                    leftExtreme = Math.Min((double)note.defaultx, leftExtreme);
                    rigthExtreme = Math.Max((double)note.defaultx, rigthExtreme);
                }
                maxNotes.Add(maxYListNote);
                minNotes.Add(minYListNote);
                if (i == startIndex)
                {
                    maxYNote = maxYListNote;
                    minYNote = minYListNote;
                }
                if (maxYListNote.defaulty > maxYNote.defaulty)
                {
                    maxYNote = maxYListNote;
                }
                if (minYListNote.defaulty < minYNote.defaulty)
                {
                    minYNote = minYListNote;
                }

                int indexType = MusicXMLConstants.musicXMLTypes.IndexOf(minYListNote.type.Value);

                int corcheaNumer = MusicXMLConstants.indexQuarter - indexType;

                // Only note types whose index lies between 0 and indexHalf receive a stem.
                if (indexType <= MusicXMLConstants.indexHalf && indexType >= 0)
                {
                    if (stemValue.Equals(stemvalue.up))
                    {
                        double graceRelativeSize = 1;
                        if (minYListNote.isGraceNote())
                        {
                            graceRelativeSize = Constants.FACTOR_GRACE;
                        }

                        // An up-stem goes on the right of the head (12.5) when the lowest note is
                        // the leftmost of the slot; a down-stem goes on the left.
                        if (leftExtreme == (double)minYListNote.defaultx)
                        {
                            minYListNote.xAddStick = NEGRA_WIDTH * graceRelativeSize;
                        }
                        else
                        {
                            minYListNote.xAddStick = 0;
                        }
                        minYListNote.yAddStick = (((double)maxYListNote.defaulty) + LENGHT_NOTES_VERTICAL_LINE - (double)minYListNote.defaulty) * graceRelativeSize;
                        // Flags are set only for a single-slot group shorter than a quarter; their
                        // count is indexQuarter minus the type index.
                        if (indexType < MusicXMLConstants.indexQuarter && startIndex == endIndex)
                        {
                            minYListNote.corcheas = corcheaNumer;
                        }
                    }
                    else
                    {
                        double graceRelativeSize = 1;
                        if (maxYListNote.isGraceNote())
                        {
                            graceRelativeSize = Constants.FACTOR_GRACE;
                        }

                        if (rigthExtreme == (double)maxYListNote.defaultx)
                        {
                            maxYListNote.xAddStick = 0;
                        }
                        else
                        {
                            maxYListNote.xAddStick = NEGRA_WIDTH * graceRelativeSize;
                        }
                        maxYListNote.yAddStick = (((double)minYListNote.defaulty) - LENGHT_NOTES_VERTICAL_LINE - (double)maxYListNote.defaulty) * graceRelativeSize;
                        if (indexType < MusicXMLConstants.indexQuarter && startIndex == endIndex)
                        {
                            maxYListNote.corcheas = corcheaNumer;
                        }
                    }
                }
            }
            ///
            ///Calculate concordancia con las corcheas cercanas.
            ///Explora si se puede conectar con corchea cercana, distancias
            ///
            int order = 1;
            // Up-stem groups take the top notes as reference, down-stem groups the bottom notes
            // with order -1, so stem length is added or subtracted.
            List<note> maxLists = new List<note>();
            if (stemValue.Equals(stemvalue.up))
            {
                baseNote = maxYNote;
                maxLists = maxNotes;
            }
            else
            {
                baseNote = minYNote;
                maxLists = minNotes;
                order = -1;
            }

            double min = 10000f;


            float baseX = (float)baseNote.defaultx;
            double? xa = baseNote.xAddStick;
            float baseXT = (float)(baseX + xa.Value);
            float baseY = (float)baseNote.defaulty;

            float minDefX = 0;
            float maxDefX = 0;

            for (int i = 0; i < maxLists.Count; i++)
            {
                double localBaseX = (double)maxLists[i].defaultx;
                xa = maxLists[i].xAddStick;
                float localXT = (float)(localBaseX + xa.Value);
                float localY = (float)maxLists[i].defaulty;
                float dX = localXT - baseXT;
                float dY = localY - baseY;
                float m = dY / dX;
                // Smallest absolute slope from the base note's stem to any other; slots straight
                // above it (dX 0) are ignored.
                if (dX != 0 && Math.Abs(m) < Math.Abs(min))
                {
                    min = m;
                }

                if (i == 0)
                {
                    minDefX = localXT;
                }

                maxDefX = localXT;

            }
            if (stemValue.Equals(stemvalue.up))
            {
                maxLists = minNotes;
            }
            else
            {
                maxLists = maxNotes;
            }

            // Example: up-stems at x 0 and 40 with top notes at -20 and 0. The base is the note at
            // 0, the slope to the other is 0.5, the limit 10/40 = 0.25 applies, and the beam runs
            // from 30 at x 0 to 40 at x 40.
            if (maxLists.Count > 1)
            {
                float defw = maxDefX - minDefX;
                float minW = Math.Abs(MAX_BEAM_DY / defw);
                if (minW < Math.Abs(min))
                {
                    min = minW * Math.Sign(min);

                }



                for (int i = 0; i < maxLists.Count; i++)
                {
                    double localBaseX = (double)maxLists[i].defaultx;
                    xa = maxLists[i].xAddStick;
                    double localX = localBaseX + xa.Value;
                    double m = min;
                    double baseXDouble = (double)baseNote.defaultx;
                    xa = baseNote.xAddStick;
                    double baseXTDouble = baseXDouble + xa.Value;
                    double yaddition = m * (localX - baseXTDouble) + (double)baseNote.defaulty;
                    yaddition += order * LENGHT_NOTES_VERTICAL_LINE;
                    double graceRelativeSize = 1;
                    if (maxLists[i].isGraceNote())
                    {
                        graceRelativeSize = Constants.FACTOR_GRACE;
                    }
                    maxLists[i].yAddStick = ((yaddition - (double)(maxLists[i].defaulty))) * graceRelativeSize;
                }

                // Beam levels: continue for levels shared with both neighbours, begin for levels
                // shared only with the next slot (the stem tip is pushed as a start point), end
                // for levels shared only with the previous slot (the last start point is popped
                // and both ends are offset 8 per deeper level).
                List<PointF> pointsFinal = new List<PointF>();
                for (int index = startIndex; index <= endIndex; index++)
                {
                    int index2 = index - startIndex;

                    //We see how many backhooks beams
                    int beamsPrev = 0;
                    if (index - 1 >= startIndex && notes[index - 1].Count > 0)
                    {
                        beamsPrev = getBeamsNote(notes[index - 1][0]);
                    }
                    int beamsPost = 0;

                    if (index + 1 <= endIndex && notes[index + 1].Count > 0)
                    {
                        beamsPost = getBeamsNote(notes[index + 1][0]);
                    }
                    int beamsLocal = 0;
                    if (notes[index].Count > 0)
                    {
                        beamsLocal = getBeamsNote(notes[index][0]);
                    }

                    //Add the beams
                    List<beam> localBeams = new List<beam>();

                    int mid = Math.Min(beamsPrev, beamsPost);

                    mid = Math.Min(mid, beamsLocal);

                    for (int i = 0; i < mid; i++)
                    {
                        beam b = new beam();
                        b.number = "" + (i + 1);
                        b.Value = beamvalue.@continue;
                        localBeams.Add(b);
                    }

                    int end = pointsFinal.Count;

                    int mid2 = Math.Min(beamsLocal, beamsPost);

                    for (int i = mid; i < mid2; i++)
                    {
                        beam b = new beam();
                        b.number = "" + (i + 1);
                        b.Value = beamvalue.begin;
                        double x = (double)maxLists[index2].defaultx + maxLists[index2].xAddStick.Value;

                        double y = (double)maxLists[index2].defaulty + maxLists[index2].yAddStick.Value;
                        PointF pf = new PointF((float)x, (float)(y));
                        pointsFinal.Add(pf);
                    }

                    int end2 = pointsFinal.Count;

                    int mid3 = Math.Min(beamsLocal, beamsPrev);

                    double offSetY = BEAM_HOOK_VERTICAL_SEPARATION;
                    if (notes[index][0].isGraceNote())
                    {
                        offSetY *= Constants.FACTOR_GRACE;
                    }

                    for (int i = mid; i < mid3; i++)
                    {
                        beam b = new beam();
                        b.number = "" + (i + 1);
                        b.Value = beamvalue.end;
                        localBeams.Add(b);
                        int posY = pointsFinal.Count - 1;
                        if (pointsFinal.Count > 0)
                        {
                            PointF pf = pointsFinal[pointsFinal.Count - 1];
                            pointsFinal.RemoveAt(pointsFinal.Count - 1);
                            pf.y -= (float)(order * offSetY * posY);
                            b.startPoint = pf;
                        }
                        double x = (double)maxLists[index2].defaultx + maxLists[index2].xAddStick.Value;
                        double y = (double)maxLists[index2].defaulty + maxLists[index2].yAddStick.Value - order * offSetY * posY;
                        PointF pf2 = new PointF((float)x, (float)y);
                        b.endPoint = pf2;
                    }

                    // Levels beyond both neighbours become hooks of length 10 along the beam
                    // slope: forward when the next slot has at least as many levels as the
                    // previous and exists, backward otherwise.
                    if (beamsPost >= beamsPrev && index + 1 <= endIndex)
                    {
                        for (int i = beamsPost; i < beamsLocal; i++)
                        {
                            beam b = new beam();
                            b.number = "" + (i + 1);
                            b.Value = beamvalue.forwardhook;
                            localBeams.Add(b);
                            int par = end2 + (i - beamsPost);
                            double x = (double)maxLists[index2].defaultx + maxLists[index2].xAddStick.Value;
                            double y = (double)maxLists[index2].defaulty + maxLists[index2].yAddStick.Value - order * offSetY * par;
                            PointF pf = new PointF((float)x, (float)y);
                            b.startPoint = pf;
                            double x2 = x + BEAM_HOOK_HORIZONTAL_LENGHT;
                            double y2 = min * (x2 - x) + y;
                            PointF pf2 = new PointF((float)x2, (float)y2);
                            b.endPoint = pf2;
                        }
                    }
                    else if (index - 1 >= startIndex)
                    {
                        for (int i = beamsPrev; i < beamsLocal; i++)
                        {
                            beam b = new beam();
                            b.number = "" + (i + 1);
                            b.Value = beamvalue.backwardhook;
                            localBeams.Add(b);
                            int par = end + (i - beamsPrev);
                            double x = (double)maxLists[index2].defaultx + maxLists[index2].xAddStick.Value;
                            double y = (double)maxLists[index2].defaulty + maxLists[index2].yAddStick.Value - order * offSetY * par;
                            PointF pf = new PointF((float)x, (float)y);
                            b.startPoint = pf;
                            double x2 = x - BEAM_HOOK_HORIZONTAL_LENGHT;
                            double y2 = min * (x2 - x) + y;
                            PointF pf2 = new PointF((float)x2, (float)y2);
                            b.endPoint = pf2;
                        }
                    }

                    if (notes[index].Count > 0 && localBeams.Count > 0)
                    {
                        notes[index][0].beam = localBeams.ToArray();
                    }

                }
            }
            // Notations of every note in the group are placed using its slot's top and bottom
            // notes.
            for (int i = 0; i < maxLists.Count; i++)
            {
                for (int j = 0; j < notes[startIndex + i].Count; j++)
                {
                    fillNoteData(notes[startIndex + i][j], notes[startIndex + i], (double)maxNotes[i].defaulty, (double)maxNotes[i].defaultx, (double)minNotes[i].defaulty, xMeasure, yMeasure, xMeasureStart, lineWidth);
                }

            }
        }

        /// <summary>
        /// Stem direction of a group: the note farthest from the point 20 below its default-y
        /// reference decides, down when 20 + default-y is 0 or more, up otherwise. A note at -80
        /// gives -60 and up; at +10 it gives 30 and down. A grace note sets it to up when met,
        /// though later notes can still change it.
        /// </summary>
        private stemvalue getSteamNotes(List<List<note>> notes, int startIndex, int endIndex)
        {
            stemvalue stemValue = stemvalue.up;
            double maxAproximation = 0;

            for (int i = startIndex; i <= endIndex; i++)
            {
                double yLocal = 0;
                foreach (note note in notes[i])
                {
                    double defaultYFinal = LENGHT_NOTES_VERTICAL_LINE / 2;
                    note.beam = null;
                    yLocal = defaultYFinal + (double)note.defaulty;
                    if (Math.Abs(yLocal) > maxAproximation)
                    {
                        if (yLocal >= 0)
                        {
                            stemValue = stemvalue.down;
                        }
                        else
                        {
                            stemValue = stemvalue.up;
                        }
                        maxAproximation = Math.Abs(yLocal);
                    }
                    if (note.isGraceNote())
                    {
                        stemValue = stemvalue.up;
                    }
                }
            }
            return stemValue;
        }

        /// <summary>
        /// Beam levels of a note: indexQuarter minus its type index, never below 0.
        /// </summary>
        private int getBeamsNote(note note)
        {
            return Math.Max(0, MusicXMLConstants.indexQuarter - getIndexTypeNote(note));
        }

        /// <summary>
        /// Notes without a type count as quarters, so they get no beams.
        /// </summary>
        private int getIndexTypeNote(note note)
        {
            int result = MusicXMLConstants.indexQuarter;
            if (note.type != null)
            {
                result = MusicXMLConstants.musicXMLTypes.IndexOf(note.type.Value);
            }
            return result;
        }

        /// <summary>
        /// Stacks the note's notations outside its head and stem. The reserved bounds start at
        /// least 15 beyond the staff (15 above the top, 15 below -55) and beyond the note and its
        /// stem; each ornament, fermata, articulation and technical group adds to the bound it
        /// uses. Arpeggios, glissandos and tuplets get fixed offsets.
        /// </summary>
        private void fillNoteData(note note, List<note> notes, double yExtremeUp, double xExtremeUp, double yExtremeDown, double xMeasure, double yMeasure, double xMeasureStart, double lineWidth)
        {
            double yMax = SEPARATION_NOTATIONS_NOTES;
            double yMin = -getStaffLenght() - SEPARATION_NOTATIONS_NOTES;
            double yTotalMax = (double)note.defaulty;
            double yTotalMin = (double)note.defaulty;
            if (note.yAddStick != null)
            {
                yTotalMax = Math.Max(yTotalMax, yTotalMax + note.yAddStick.Value);
                yTotalMin = Math.Min(yTotalMin, yTotalMin + note.yAddStick.Value);
            }
            double yExtremeUpExtra = Math.Max(yExtremeUp + SEPARATION_NOTATIONS_NOTES, yMax + SEPARATION_NOTATIONS_NOTES);
            yExtremeUpExtra = Math.Max(yExtremeUpExtra, yTotalMax + SEPARATION_NOTATIONS_NOTES);
            double yExtremeDownExtra = Math.Min(yExtremeDown - SEPARATION_NOTATIONS_NOTES, yMin - SEPARATION_NOTATIONS_NOTES);
            yExtremeDownExtra = Math.Min(yExtremeDownExtra, yTotalMin - SEPARATION_NOTATIONS_NOTES);
            if (note.notations != null)
            {
                foreach (notations notations in note.notations)
                {
                    foreach (object obj in notations.Items)
                    {
                        if (obj.GetType() == typeof(ornaments))
                        {
                            List<double> d = fillOrnaments((ornaments)obj, note, yExtremeUpExtra, yExtremeDownExtra, yExtremeUp, yExtremeDown, xExtremeUp);
                            yExtremeUpExtra = d[0];
                            yExtremeDownExtra = d[1];
                        }
                        if (obj.GetType() == typeof(fermata))
                        {
                            List<double> d = fillFermata((fermata)obj, note, yExtremeUpExtra, yExtremeDownExtra, yExtremeUp, yExtremeDown, xExtremeUp);
                            yExtremeUpExtra = d[0];
                            yExtremeDownExtra = d[1];
                        }
                        if (obj.GetType() == typeof(articulations))
                        {
                            List<double> d = fillArticulations((articulations)obj, note, yExtremeUpExtra, yExtremeDownExtra, yExtremeUp, yExtremeDown, xExtremeUp);
                            yExtremeUpExtra = d[0];
                            yExtremeDownExtra = d[1];
                        }
                        if (obj.GetType() == typeof(technical))
                        {
                            List<double> d = fillTechnicals((technical)obj, note, yExtremeUpExtra, yExtremeDownExtra, yExtremeUp, yExtremeDown, xExtremeUp);
                            yExtremeUpExtra = d[0];
                            yExtremeDownExtra = d[1];
                        }

                        if (obj.GetType() == typeof(arpeggiate))
                        {
                            arpeggiate arpeggiate = (arpeggiate)obj;
                            // The arpeggio sits 8.333333 left of the leftmost head or accidental
                            // of the chord and spans from its lowest to its highest note.
                            arpeggiate.defaultx = (decimal)(getXStartNoteBeforeAccidental(notes) - 8.333333f);
                            arpeggiate.defaulty = (decimal)(yExtremeDown);
                            arpeggiate.stick = yExtremeUp - yExtremeDown;
                        }

                        if (obj.GetType() == typeof(glissando))
                        {
                            glissando glissando = (glissando)obj;
                            glissando.defaultx = (decimal)((double)note.defaultx + NEGRA_WIDTH);
                            glissando.defaulty = (decimal)(note.defaulty + 5);
                            glissando.xMeasure = xMeasure;
                            glissando.yMeasure = yMeasure;
                            glissando.xLineStart = xMeasureStart;
                            glissando.xLineEnd = xMeasureStart + lineWidth;
                        }
                        if (obj.GetType() == typeof(tuplet))
                        {
                            tuplet tuplet = (tuplet)obj;
                            if (tuplet.type.Equals(startstop.start))
                            {
                                tuplet.defaultx = note.defaultx;
                            }
                            else
                            {
                                tuplet.defaultx = (decimal)((double)note.defaultx + NEGRA_WIDTH);
                            }
                            // Tuplet marks sit 7 below the upper bound reserved so far; a start
                            // uses the head x, a stop the head's right edge.
                            tuplet.defaulty = (decimal)(yExtremeUpExtra - SEPARATION_BARLINES);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leftmost x of a chord: the first note's x or any accidental further left.
        /// </summary>
        private double getXStartNoteBeforeAccidental(List<note> notes)
        {
            double pos = 0;
            for (int i = 0; i < notes.Count; i++)
            {
                if (i == 0)
                {
                    pos = (double)notes[i].defaultx;
                }
                if (notes[i].accidental != null)
                {
                    pos = Math.Min(pos, (double)notes[i].accidental.defaultx);
                }

            }
            return pos;

        }

        /// <summary>
        /// Ornaments stack upward from yMax: turns 10 left and 5 up with 20 more space, mordents
        /// and trill marks 15 each. A tremolo is placed by stem: beside an up-stem at the top plus
        /// 20, or beside the bottom minus 25, each lowered 3 per stroke, and reserves 15.
        /// </summary>
        private List<double> fillOrnaments(ornaments ornaments, note note, // The ordenaments in MUSICXML 2.0 does not hava a unified x value so we calculate manually without the usage of a defaultx.
                                     //We were going to use the X provided in 2.0 but barely anyone uses it in the MUSICXML. This value was obtained empirically, the idea is to separate it sufficiently (not using a value very far away to obtain the same effect.
                                     //GUIDELINE recomends to always user defaultx.
           double yMax, double yMin, double yExtremeUp, double yExtremeDown, double xExtremeUp)
        {
            if (ornaments.ItemsElementName != null)
            {
                for (int z = 0; z < ornaments.ItemsElementName.Length; z++)
                {
                    ItemsChoiceType2 itemsChoiceType2 = ornaments.ItemsElementName[z];
                    if (itemsChoiceType2 == ItemsChoiceType2.turn)
                    {
                        horizontalturn horizontalTurn = (horizontalturn)ornaments.Items[z];
                        horizontalTurn.defaultx = (decimal)xExtremeUp - 10;
                        horizontalTurn.defaulty = (decimal)(yMax + 5);
                        yMax += 20;
                    }
                    if (itemsChoiceType2 == ItemsChoiceType2.invertedturn)
                    {
                        horizontalturn horizontalTurn = (horizontalturn)ornaments.Items[z];
                        horizontalTurn.defaultx = (decimal)xExtremeUp - 10;
                        horizontalTurn.defaulty = (decimal)(yMax + 5);
                        yMax += 20;
                    }
                    if (itemsChoiceType2 == ItemsChoiceType2.mordent)
                    {
                        mordent mordent = (mordent)ornaments.Items[z];
                        mordent.defaultx = (decimal)xExtremeUp;
                        mordent.defaulty = (decimal)(yMax);
                        yMax += 15;
                    }
                    if (itemsChoiceType2 == ItemsChoiceType2.invertedmordent)
                    {
                        mordent mordent = (mordent)ornaments.Items[z];
                        mordent.defaultx = (decimal)xExtremeUp;
                        mordent.defaulty = (decimal)(yMax);
                        yMax += 15;
                    }
                    if (itemsChoiceType2 == ItemsChoiceType2.trillmark)
                    {
                        emptytrillsound emptyTrillsound = (emptytrillsound)ornaments.Items[z];
                        emptyTrillsound.defaultx = (decimal)xExtremeUp;
                        emptyTrillsound.defaulty = (decimal)(yMax);
                        yMax += 15;
                    }
                    if (itemsChoiceType2 == ItemsChoiceType2.tremolo)
                    {
                        tremolo tremolo = (tremolo)ornaments.Items[z];
                        int type = 0;
                        if (tremolo.Value != null)
                        {
                            type = int.Parse(tremolo.Value);
                        }
                        if (note.stem != null)
                        {
                            if (note.stem.Value.Equals(stemvalue.up))
                            {
                                tremolo.defaultx = (decimal)(xExtremeUp + SEPARATION_DOTS);
                                tremolo.defaulty = (decimal)(yExtremeUp + LENGHT_NOTES_VERTICAL_LINE / 2 - type * 3);
                            }
                            else
                            {
                                tremolo.defaultx = (decimal)(xExtremeUp - SEPARATION_DOTS);
                                tremolo.defaulty = (decimal)(yExtremeDown - LENGHT_NOTES_VERTICAL_LINE / 2 - SEPARATION_DOTS - type * 3);
                            }
                        }
                        else
                        {
                            tremolo.defaultx = (decimal)(xExtremeUp - SEPARATION_DOTS);
                            tremolo.defaulty = (decimal)(yExtremeDown - LENGHT_NOTES_VERTICAL_LINE / 2 - SEPARATION_DOTS - type * 3);
                        }


                        yMax += 15;

                    }
                }
            }
            return getExtremes(yMax, yMin);
        }

        /// <summary>
        /// Fermatas sit 10 left of the note at the upper bound, 10 higher when inverted, and
        /// reserve 25 more.
        /// </summary>
        private List<double> fillFermata(fermata fermata, note note, double yMax, double yMin, double yExtremeUp, double yExtremeDown, double xExtremeUp)
        {
            fermata.defaultx = (decimal)xExtremeUp - 10;
            fermata.defaulty = (decimal)yMax;
            if (fermata.type.Equals(uprightinverted.inverted))
            {
                fermata.defaulty = (decimal)(yMax + 10);
            }
            yMax += 25;

            return getExtremes(yMax, yMin);
        }

        /// <summary>
        /// Accents, strong accents and detached legato go below when the stem is up (lowering yMin
        /// by 15) and above otherwise; tenuto always goes above. Staccato and staccatissimo sit 15,
        /// or 22.5, beyond the note on the side away from the stem and do not change the bounds.
        /// </summary>
        private List<double> fillArticulations(articulations articulations, note note, double yMax, double yMin, double yExtremeUp, double yExtremeDown, double xExtremeUp)
        {
            if (articulations.Items != null)
            {
                for (int z = 0; z < articulations.ItemsElementName.Length; z++)
                {
                    ItemsChoiceType4 itemsChoiceType4 = articulations.ItemsElementName[z];
                    if (itemsChoiceType4 == ItemsChoiceType4.accent)
                    {
                        emptyplacement emptyPlacement = (emptyplacement)articulations.Items[z];
                        emptyPlacement.defaultx = (decimal)xExtremeUp;
                        if (note.stem != null)
                        {
                            if (note.stem.Value.Equals(stemvalue.up))
                            {
                                emptyPlacement.defaulty = (decimal)yMin;
                                yMin -= 15;
                            }
                            else
                            {
                                emptyPlacement.defaulty = (decimal)yMax;
                                yMax += 15;
                            }
                        }
                        else
                        {
                            emptyPlacement.defaulty = (decimal)yMax;
                            yMax += 15;
                        }
                    }
                    if (itemsChoiceType4 == ItemsChoiceType4.strongaccent)
                    {
                        strongaccent strongAccent = (strongaccent)articulations.Items[z];
                        strongAccent.defaultx = (decimal)xExtremeUp;
                        if (note.stem != null)
                        {
                            if (note.stem.Value.Equals(stemvalue.up))
                            {
                                strongAccent.defaulty = (decimal)yMin;
                                yMin -= 15;
                            }
                            else
                            {
                                strongAccent.defaulty = (decimal)yMax;
                                yMax += 15;
                            }
                        }
                        else
                        {
                            strongAccent.defaulty = (decimal)yMax;
                            yMax += 15;
                        }
                    }
                    if (itemsChoiceType4 == ItemsChoiceType4.tenuto)
                    {
                        emptyplacement emptyPlacement = (emptyplacement)articulations.Items[z];
                        emptyPlacement.defaultx = (decimal)xExtremeUp;
                        emptyPlacement.defaulty = (decimal)yMax;
                        yMax += 15;
                    }
                    if (itemsChoiceType4 == ItemsChoiceType4.staccato)
                    {
                        emptyplacement emptyPlacement = (emptyplacement)articulations.Items[z];
                        emptyPlacement.defaultx = (decimal)(xExtremeUp + NOTE_SEPARATION_ACCIDENTAL);
                        if (note.stem != null)
                        {
                            if (note.stem.Value.Equals(stemvalue.up))
                            {
                                emptyPlacement.defaulty = (decimal)(yExtremeDown - SEPARATION_NOTATIONS_NOTES);
                            }
                            else
                            {
                                emptyPlacement.defaulty = (decimal)(yExtremeUp + SEPARATION_NOTATIONS_NOTES);
                            }
                        }
                        else
                        {
                            emptyPlacement.defaulty = (decimal)(yExtremeUp + SEPARATION_NOTATIONS_NOTES);
                        }
                    }
                    if (itemsChoiceType4 == ItemsChoiceType4.staccatissimo)
                    {
                        emptyplacement emptyPlacement = (emptyplacement)articulations.Items[z];
                        emptyPlacement.defaultx = (decimal)xExtremeUp;
                        if (note.stem != null)
                        {
                            if (note.stem.Value.Equals(stemvalue.up))
                            {
                                emptyPlacement.defaulty = (decimal)(yExtremeDown - SEPARATION_NOTATIONS_NOTES - 7.5);
                            }
                            else
                            {
                                emptyPlacement.defaulty = (decimal)(yExtremeUp + SEPARATION_NOTATIONS_NOTES + 7.5);
                            }
                        }
                        else
                        {
                            emptyPlacement.defaulty = (decimal)(yExtremeUp + SEPARATION_NOTATIONS_NOTES + 7.5);
                        }
                    }
                    if (itemsChoiceType4 == ItemsChoiceType4.detachedlegato)
                    {
                        emptyplacement emptyPlacement = (emptyplacement)articulations.Items[z];
                        emptyPlacement.defaultx = (decimal)xExtremeUp;
                        if (note.stem != null)
                        {
                            if (note.stem.Value.Equals(stemvalue.up))
                            {
                                emptyPlacement.defaulty = (decimal)yMin;
                                yMin -= 15;
                            }
                            else
                            {
                                emptyPlacement.defaulty = (decimal)yMax;
                                yMax += 15;
                            }
                        }
                        else
                        {
                            emptyPlacement.defaulty = (decimal)yMax;
                            yMax += 15;
                        }
                    }
                }
            }
            return getExtremes(yMax, yMin);
        }

        /// <summary>
        /// Every listed technical mark stacks above at the current upper bound and raises it by 15.
        /// </summary>
        private List<double> fillTechnicals(technical technicals, note note, double yMax, double yMin, double yExtremeUp, double yExtremeDown, double xExtremeUp)
        {
            if (technicals.Items != null)
            {
                for (int z = 0; z < technicals.ItemsElementName.Length; z++)
                {
                    ItemsChoiceType3 itemsChoiceType3 = technicals.ItemsElementName[z];
                    if (itemsChoiceType3 == ItemsChoiceType3.upbow)
                    {
                        emptyplacement emptyPlacement = (emptyplacement)technicals.Items[z];
                        emptyPlacement.defaultx = (decimal)xExtremeUp;
                        emptyPlacement.defaulty = (decimal)yMax;
                        yMax += 15;
                    }
                    if (itemsChoiceType3 == ItemsChoiceType3.downbow)
                    {
                        emptyplacement emptyPlacement = (emptyplacement)technicals.Items[z];
                        emptyPlacement.defaultx = (decimal)xExtremeUp;
                        emptyPlacement.defaulty = (decimal)yMax;
                        yMax += 15;
                    }
                    if (itemsChoiceType3 == ItemsChoiceType3.harmonic)
                    {
                        harmonic harmonic = (harmonic)technicals.Items[z];
                        harmonic.defaultx = (decimal)xExtremeUp;
                        harmonic.defaulty = (decimal)yMax;
                        yMax += 15;
                    }
                    if (itemsChoiceType3 == ItemsChoiceType3.stopped)
                    {
                        emptyplacement emptyPlacement = (emptyplacement)technicals.Items[z];
                        emptyPlacement.defaultx = (decimal)xExtremeUp;
                        emptyPlacement.defaulty = (decimal)yMax;
                        yMax += 15;
                    }
                    if (itemsChoiceType3 == ItemsChoiceType3.snappizzicato)
                    {
                        emptyplacement emptyPlacement = (emptyplacement)technicals.Items[z];
                        emptyPlacement.defaultx = (decimal)xExtremeUp;
                        emptyPlacement.defaulty = (decimal)yMax;
                        yMax += 15;
                    }
                    if (itemsChoiceType3 == ItemsChoiceType3.doubletongue)
                    {
                        emptyplacement emptyPlacement = (emptyplacement)technicals.Items[z];
                        emptyPlacement.defaultx = (decimal)xExtremeUp;
                        emptyPlacement.defaulty = (decimal)yMax;
                        yMax += 15;
                    }
                    if (itemsChoiceType3 == ItemsChoiceType3.tripletongue)
                    {
                        emptyplacement emptyPlacement = (emptyplacement)technicals.Items[z];
                        emptyPlacement.defaultx = (decimal)xExtremeUp;
                        emptyPlacement.defaulty = (decimal)yMax;
                        yMax += 15;
                    }
                    if (itemsChoiceType3 == ItemsChoiceType3.bend)
                    {
                        bend bend = (bend)technicals.Items[z];
                        bend.defaultx = (decimal)xExtremeUp;
                        bend.defaulty = (decimal)yMax;
                        yMax += 15;
                    }
                }
            }
            return getExtremes(yMax, yMin);
        }

        /// <summary>
        /// Packs the two bounds for the caller: index 0 the upper, index 1 the lower.
        /// </summary>
        private List<double> getExtremes(double yMax, double yMin)
        {
            List<double> yExtremes = new List<double>();
            yExtremes.Add(yMax);
            yExtremes.Add(yMin);
            return yExtremes;
        }

        /// <summary>
        /// Vertical offset of a clef's octave mark: above (negative) for a positive octave change,
        /// below otherwise. A cue G clef with +1 gives -50 * 0.83 = -41.5.
        /// </summary>
        public float getClefOctaveDesp(clef clef)
        {
            float despy = 0;
            if (int.Parse(clef.clefoctavechange) > 0)
            {
                despy = -getClefSuperiorDesp(clef.sign, clef.size);
            }
            else
            {
                despy = getClefInferiorDesp(clef.sign, clef.size);
            }
            return despy;
        }

        private float getClefSuperiorDesp(clefsign sign, symbolsize size)
        {
            float local = 0;
            if (sign.Equals(clefsign.G))
            {
                local = 50;
            }
            if (sign.Equals(clefsign.F))
            {
                local = 18;
            }
            if (sign.Equals(clefsign.C))
            {
                local = 30;
            }
            if (sign.Equals(clefsign.percussion))
            {
                local = 20;
            }

            if (size.Equals(symbolsize.cue))
            {
                local *= FACTOR_CLEF;
            }
            return local;

        }
        private float getClefInferiorDesp(clefsign sign, symbolsize size)
        {
            float local = 0;
            if (sign.Equals(clefsign.G))
            {
                local = 45;
            }
            if (sign.Equals(clefsign.F))
            {
                local = 46;
            }
            if (sign.Equals(clefsign.C))
            {
                local = 43;
            }
            if (sign.Equals(clefsign.percussion))
            {
                local = 22;
            }
            if (size.Equals(symbolsize.cue))
            {
                local *= FACTOR_CLEF;
            }
            return local;
        }

        /// <summary>
        /// "15" when the clef's octave change is two octaves either way, "8" otherwise.
        /// </summary>
        public string getClefOctaveDisplay(clef clef)
        {
            string display = "8";
            if (Math.Abs(int.Parse(clef.clefoctavechange)) == 2)
            {
                display = "15";
            }
            return display;
        }

        /// <summary>
        /// Two control points for an arc from (x1, y1) to (x2, y2): at one and three quarters of
        /// the chord, pushed sideways by a quarter of its length clamped to 4..50, to the other
        /// side when orientationUp. From (0, 0) to (100, 0) this gives (25, -25) and (75, -25), or
        /// y +25 when orientationUp.
        /// </summary>
        public List<PointF> getArcMiddlePoints(float x1, float y1, float x2, float y2, bool orientationUp)
        {
            float dx = (x2 - x1) / 4;
            float dy = (y2 - y1) / 4;

            float xm1 = x1 + dx;
            float ym1 = y1 + dy;

            float xm2 = x2 - dx;
            float ym2 = y2 - dy;

            float xd = x2 - x1;
            float yd = y2 - y1;
            float ut = Math.Min(50f, (float)Math.Sqrt(xd * xd + yd * yd) / 4);
            ut = Math.Max(4f, ut);
            if (orientationUp)
            {
                ut *= -1;
            }
            double angle = Math.Atan2(y1 - y2, x2 - x1) + Math.PI / 2;

            xm1 += ut * (float)Math.Cos(angle);
            ym1 -= ut * (float)Math.Sin(angle);

            xm2 += ut * (float)Math.Cos(angle);
            ym2 -= ut * (float)Math.Sin(angle);

            List<PointF> result = new List<PointF>();

            result.Add(new PointF(xm1, ym1));
            result.Add(new PointF(xm2, ym2));

            return result;
        }

        /// <summary>
        /// Text for a metronome mark: wordsTempo, a space, the finder's tempo character, " = " and
        /// the first per-minute value truncated to an integer (120.7 gives 120), in parentheses
        /// when requested. Returns null when no per-minute value is present.
        /// </summary>
        public String getTempoDisplay(metronome metronome, string wordsTempo, MusicFontCharacterFinder musicFontCharacterFinder)
        {
            double? bpm = null;

            foreach (object obj in metronome.Items)
            {
                if (obj.GetType() == typeof(perminute))
                {
                    perminute perminute = (perminute)obj;
                    if (perminute.Value != null)
                    {
                        bpm = double.Parse(perminute.Value);
                    }

                    if (bpm != null)
                    {
                        string note = musicFontCharacterFinder.getCharacterTempo() + " = " + (int)bpm;

                        if (metronome.parentheses.Equals(yesno.yes))
                        {
                            note = "(" + note + " )";
                        }

                        return wordsTempo + " " + note;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True when the lyric has a syllabic of begin or middle; getLyricsWidth then reserves two
        /// extra characters.
        /// </summary>
        public bool isSylabicBeguinMiddle(lyric lyric)
        {
            foreach (object obj in lyric.Items)
            {
                if (obj.GetType() == typeof(syllabic))
                {
                    syllabic syllabic = (syllabic)obj;
                    if (syllabic.Equals(syllabic.begin) || syllabic.Equals(syllabic.middle))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public List<double> getDurationsMeasures()
        {
            return durationsMeasures;
        }

        public void setDurationsMeasures(List<double> durationsMeasures)
        {
            this.durationsMeasures = durationsMeasures;
        }

        public double getDivisionsUsed()
        {
            return divisionsUsed;
        }

        public void setDivisionsUsed(double divisionsUsed)
        {
            this.divisionsUsed = divisionsUsed;
        }

        public List<direction> getTempos()
        {
            return tempos;
        }

        public List<int> getMeasureNumberTimes()
        {
            return measureNumberTimes;
        }

        public void setMeasureNumberTimes(List<int> measureNumberTimes)
        {
            this.measureNumberTimes = measureNumberTimes;
        }

        public List<time> getTimes()
        {
            return times;
        }

        public void setTimes(List<time> times)
        {
            this.times = times;
        }

        /// <summary>
        /// Top of staff n when each staff takes 65 plus the staff height: staff 2 gives 210.
        /// </summary>
        private double getYStartStaff(int stave)
        {
            return stave * (65 + getStaffLenght());
        }

        public List<int> getMeasuresPlayOrder()
        {
            return measuresPlayOrder;
        }

        /// <summary>
        /// Counts laid-out lines, since it is incremented once per line.
        /// </summary>
        public int getPageCount()
        {
            return pageCount;
        }

        public float getSEPARATION_LINES_IN_STAFF()
        {
            return SEPARATION_LINES_IN_STAFF;
        }

        public float getSEPARATION_BARLINES()
        {
            return SEPARATION_BARLINES;
        }

        public float getSEPARATION_BALINES_DOTS()
        {
            return SEPARATION_BALINES_DOTS;
        }

        public float getNEGRA_WIDTH()
        {
            return NEGRA_WIDTH;
        }

        public float getCLEF_WIDTH()
        {
            return CLEF_WIDTH;
        }

        public float getESTIMATED_CHARACTER_LENGHT()
        {
            return ESTIMATED_CHARACTER_LENGHT;
        }

        public float getLENGHT_NOTES_VERTICAL_LINE()
        {
            return LENGHT_NOTES_VERTICAL_LINE;
        }

        public float getFACTOR_CLEF()
        {
            return FACTOR_CLEF;
        }

        public float getBEAM_HOOK_VERTICAL_SEPARATION()
        {
            return BEAM_HOOK_VERTICAL_SEPARATION;
        }

        /// <summary>
        /// Staff height used throughout placement; it returns the stem length constant, 40.
        /// </summary>
        public float getStaffLenght()
        {
            return LENGHT_NOTES_VERTICAL_LINE;
        }

        public double getScoreHeight()
        {
            return scoreHeight;
        }

        public List<MeasureRepresentation> getMeasureRepresentations()
        {
            return measureRepresentations;
        }

        public void setMeasureRepresentations(List<MeasureRepresentation> measureRepresentations)
        {
            this.measureRepresentations = measureRepresentations;
        }


    }
}
