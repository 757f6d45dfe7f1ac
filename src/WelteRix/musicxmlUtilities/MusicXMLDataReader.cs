/*
 * Reads a parsed MusicXML score-partwise document and answers what the rest of the program needs
 * from it: which parts are shown or audible, the header texts, part names and abbreviations,
 * per-part MIDI settings, percussion glyphs, and the order in which measures are played once
 * repeats, endings, da capo, dal segno, coda and fine are expanded. Every query reads the one
 * score object given to the constructor. getPartInHeader is the shared lookup from a part id to
 * its part-list entry, and the visibility, naming, MIDI and audibility queries all go through it.
 * Header texts use fallback chains: a typed credit first, then an untyped credit picked by its
 * position, then identification or work data, and finally a default. getMeasuresPlayOrder writes
 * ids into sound elements of the score, so it changes the shared object.
 */
using WelteRix.sf2;
using WelteRix.midi;
using WelteRix.utilities;
using WelteRix.viewers;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelteRix.musicxmlUtilities
{
    /// <summary>
    /// Keeps only the score reference. Sound elements whose id is -1 get an id during
    /// getMeasuresPlayOrder, so later calls on the same score see those ids.
    /// </summary>
    public class MusicXMLDataReader
    {
        /// <summary>
        /// Score root read by every query; it is set once in the constructor.
        /// </summary>
        private scorepartwise scorepartwise1;

        public MusicXMLDataReader(scorepartwise scorepartwise1)
        {
            this.scorepartwise1 = scorepartwise1;
        }

        /// <summary>
        /// Parts keep their document order. The result is empty when the score has no parts, and a
        /// part whose id has no part-list entry is left out.
        /// </summary>
        public List<scorepartwisePart> getShowableParts()
        {
            List<scorepartwisePart> list = new List<scorepartwisePart>();
            if(scorepartwise1.part!=null)
                for (int i = 0;i< scorepartwise1.part.Length; i++)
                    if(isShowablePart(scorepartwise1.part[i]))
                        list.Add(scorepartwise1.part[i]);
            return list;
        }

        /// <summary>
        /// Shown only if the part-list entry for this id exists and its show flag is set; an
        /// unknown id gives false.
        /// </summary>
        public bool isShowablePart(scorepartwisePart part)
        {
            scorepart scorePart = getPartInHeader(part.id);
            if (scorePart != null && scorePart.show)
                return true;
            return false;
        }

        /// <summary>
        /// Fallback order: the credit typed as title, then the first untyped credit that is
        /// top-aligned and centred, then the work title, then the movement title, then the literal
        /// "&lt;Title&gt;". The result is never null.
        /// </summary>
        public formattedtext getTitle()
        {
            /*
            <credit>
                <credit-words default-x="611.00" default-y="1506.06" justify="right" valign="top" font-family="Times New Roman" font-weight="bold" font-size="28.00">
                    Un poco tranquilo e
                </credit-words>
            </credit>
            */
            formattedtext result = getCreditType(MusicXMLConstants.creditTitle);
            if (result == null)
                result = getCreditWordWithParams(1, topbottom.top, leftcenterright.center);
            if (result == null && scorepartwise1.work != null && scorepartwise1.work.worktitle != null)
                result = createFormatedText(scorepartwise1.work.worktitle);
            if (result == null && scorepartwise1.movementtitle != null)
                result = createFormatedText(scorepartwise1.movementtitle);
            if(result==null)
                result = createFormatedText("<Title>");
            return result;
        }

        /// <summary>
        /// Like getTitle, but the positional fallback takes the second top-centred untyped credit,
        /// because the first one is taken as the title.
        /// </summary>
        public formattedtext getSubTitle()
        {
            /*
            <credit>
                <credit-words default-x="623.00" default-y="1506.06" justify="left" valign="top" font-family="Times New Roman" font-weight="bold" font-size="28.00">
                    (1899)
                </credit-words>
            </credit>
            */
            formattedtext result = getCreditType(MusicXMLConstants.creditSubTitle);
            if (result == null)
                result = getCreditWordWithParams(2, topbottom.top, leftcenterright.center);
            // The work number is used only when the score has no credit elements at all. If it has
            // untyped credits that match nothing, the subtitle stays empty rather than showing the
            // number.
            if (result == null && scorepartwise1.work != null && scorepartwise1.work.worknumber != null && scorepartwise1.credit == null) {
                result = new formattedtext();
                result.Value = scorepartwise1.work.worknumber;
            }
            if (result == null)
                result = createFormatedText("");
            return result;
        }

        /// <summary>
        /// Falls back from the composer credit type to the first top-right untyped credit, then to
        /// an identification creator typed as composer, then to an empty string.
        /// </summary>
        public formattedtext getComposer()
        {
            formattedtext result = getCreditType(MusicXMLConstants.creditComposer);
            if (result == null)
                result = getCreditWordWithParams(1, topbottom.top, leftcenterright.right);
            if (result == null)
                result = getCreatorWithType(MusicXMLConstants.creditComposer);
            if (result == null)
                result = createFormatedText("");

            // Si existe opusnumber, se añade también
            formattedtext opusNumber = getCreditType(MusicXMLConstants.creditOpus);
            if(opusNumber != null)
                result = createFormatedText(result.Value + "\n" + opusNumber.Value);
            return result;
        }

        /// <summary>
        /// Same chain as getComposer, with the lyricist type and top-left justification.
        /// </summary>
        public formattedtext getPoet()
        {
            formattedtext result = getCreditType(MusicXMLConstants.creditLyricist);
            if (result == null)
                result = getCreditWordWithParams(1, topbottom.top, leftcenterright.left);
            if (result == null)
                result = getCreatorWithType(MusicXMLConstants.creditLyricist);
            if (result == null)
                result = createFormatedText("");
            return result;
        }

        /// <summary>
        /// Identification rights are checked before any positional credit. Once a rights array
        /// exists, the result is non-null even if every entry has a null value, so the
        /// bottom-credit fallback is skipped.
        /// </summary>
        public formattedtext getRights()
        {
            formattedtext result = getCreditType(MusicXMLConstants.creditRights);
            if(result == null && scorepartwise1.identification!=null && scorepartwise1.identification.rights!=null)
            {
                String rigths = "";
                // Each non-null right is followed by a newline, so "A" and "B" give "A\nB\n" with
                // a trailing newline.
                foreach (typedtext text in scorepartwise1.identification.rights)
                    if (text.Value != null)
                        rigths += text.Value + "\n";
                result = createFormatedText(rigths);
            }
            // Passing null for justification matches bottom credits of any justification; the
            // first one wins.
            if (result == null)
                result = getCreditWordWithParams(1, topbottom.bottom, null);
            if (result == null)
                result = createFormatedText("");
            return result;
        }

        /// <summary>
        /// Wraps plain text in a formattedtext whose other attributes keep their defaults.
        /// </summary>
        private formattedtext createFormatedText(string titleVal)
        {
            formattedtext titleResult = new formattedtext();
            titleResult.Value = titleVal;
            return titleResult;
        }

        /// <summary>
        /// Scans credits in document order and returns the first formattedtext item of the first
        /// credit whose credit-type list contains the type exactly. Items of any other runtime type
        /// are skipped. Returns null when nothing matches or the score has no credits.
        /// </summary>
        private formattedtext getCreditType(string type)
        {
            if(scorepartwise1.credit != null)
                foreach (credit currCredit in scorepartwise1.credit)
                    if(currCredit.credittype!=null)
                        foreach (String currType in currCredit.credittype)
                            if (((type.Equals(currType)) && (currCredit.Items != null && currCredit.Items.Length > 0)))
                                foreach (Object currItemCredit in currCredit.Items)
                                    if(currItemCredit.GetType() == typeof(formattedtext))
                                        return (formattedtext)currItemCredit;
            return null;
        }

        /// <summary>
        /// Looks only at credits without a credit-type. Matching formattedtext items are counted
        /// across all those credits in document order, and the N-th one (1-based) is returned. A
        /// null filter matches anything. Example: with N=2 and top/center, the first top-centred
        /// item moves the counter to 2 and the next one is returned.
        /// </summary>
        private formattedtext getCreditWordWithParams(int N, topbottom? vallign, leftcenterright? justify)
        {
            int i = 1;
            if (scorepartwise1.credit != null)
                foreach (credit currCredit in scorepartwise1.credit)
                    if ((currCredit.Items != null && currCredit.Items.Length > 0 && currCredit.credittype==null))
                        foreach (Object currItemCredit in currCredit.Items)
                            if (currItemCredit.GetType() == typeof(formattedtext))
                            {
                                formattedtext result = (formattedtext)currItemCredit;
                                bool matchParameters = true;
                                if(vallign != null && !vallign.Equals(result.valign)) matchParameters = false;
                                if (justify != null && !justify.Equals(result.justify)) matchParameters = false;
                                if (matchParameters)
                                {
                                    if (i == N)
                                        return result;
                                    i++;
                                }
                            }
            return null;
        }

        /// <summary>
        /// Returns the first creator whose type equals the given string and whose value is
        /// non-null, or null.
        /// </summary>
        public formattedtext getCreatorWithType(string type)
        {
            if (scorepartwise1.identification != null && scorepartwise1.identification.creator != null)
                foreach (typedtext texto in scorepartwise1.identification.creator)
                    if (texto.type != null && texto.Value != null && texto.type.Equals(type))
                    {
                        return createFormatedText(texto.Value);
                    }
            return null;
        }

        /// <summary>
        /// Get the max of numer of measures of the tracks
        /// </summary>
        /// <returns></returns>
        public int getMaxMeasureNumbers()
        {
            // Counts array entries, not the measure number attributes. The result is 0 when there
            // are no parts or no part has measures.
            int max = 0;
            if (scorepartwise1.part != null)
                foreach (scorepartwisePart part in scorepartwise1.part)
                    if(part.measure != null)
                        max = Math.Max(max, part.measure.Length);
            return max;
        }
        

        /// <summary>
        /// Prefers the part-list abbreviation. Otherwise it takes up to three characters of the
        /// part name plus a dot: "Violin" gives "Vio.", "Ob" gives "Ob.". An unknown id gives "."
        /// because the name is empty, and a null id gives "".
        /// </summary>
        public String getPartAbreviation(String partId)
        {
            if(partId!=null)
            {
                scorepart scorePart = getPartInHeader(partId);
                if (scorePart != null && scorePart.partabbreviation != null && scorePart.partabbreviation.Value != null)
                {
                    return scorePart.partabbreviation.Value;
                }
                String partName = getPartName(partId);
                return partName.Substring(0,Math.Min(3, (partName.Length))) + ".";
            }
            return "";
        }

        /// <summary>
        /// Returns "" when there is no part list, no entry for the id, or no name value.
        /// </summary>
        public String getPartName(String partId)
        {
            if (scorepartwise1.partlist != null)
            {
                scorepart scorePart = getPartInHeader(partId);
                if (scorePart != null && scorePart.partname != null && scorePart.partname.Value != null)
                    return scorePart.partname.Value;
            }
            return "";
        }
        public List<String> getPartNameMultiline(String partId)
        {
            String partName = getPartName(partId);
            return getMultilineText(partName);
        }

        /// <summary>
        /// Splits on '\n' only, so any '\r' stays in the lines. An empty string gives a list with
        /// one empty entry.
        /// </summary>
        public List<String> getMultilineText(String text)
        {
            String[] vals = text.Split('\n');
            List<String> result = new List<String>();
            foreach (String val in vals)
                result.Add(val);
            return result;
        }

        /// <summary>
        /// Null-safe: a null word or null value gives "".
        /// </summary>
        public String getWordsStr(formattedtext word)
        {
            String result = "";
            if (word != null && word.Value != null)
                result += word.Value;
            return result;
        }

        /// <summary>
        /// Maps the note's instrument to a MIDI unpitched number and asks the finder for a
        /// percussion glyph. If no glyph is found, it uses the glyph for
        /// MIDIConstants.firsPercussionInstrument.
        /// </summary>
        public String getPercussionSymbolNote(note note, int track, MusicFontCharacterFinder musicFontCharacterFinder)
        {
            int numberNote = getMidiUnpitchedNote(note.instrument, track);
            String character = musicFontCharacterFinder.getCharacterPercussion(numberNote);
            if (character == null)
                character = musicFontCharacterFinder.getCharacterPercussion(MIDIConstants.firsPercussionInstrument);
            if (note.type != null)
            {
                // Note types that come after the quarter in MusicXMLConstants.musicXMLTypes are
                // switched to the half-symbol equivalent. A type not in the list gives -1 and
                // keeps the base glyph.
                int idx = MusicXMLConstants.musicXMLTypes.IndexOf(note.type.Value);
                if (idx > MusicXMLConstants.indexQuarter)
                    character = musicFontCharacterFinder.getCharacterHalfPercussionSymbolEquivalents(character);
            }
            return character;
        }

        /// <summary>
        /// track is an index into the score's part array, not a part id. The instrument id is
        /// matched against the midi-instrument entries of that part's header.
        /// </summary>
        public int getMidiUnpitchedNote(instrument instrument, int track)
        {
            if(instrument!=null && instrument.id!=null)
            {
                String partId = scorepartwise1.part[track].id;
                scorepart scorePart = getPartInHeader(partId);
                if(scorePart!=null && scorePart.midiinstrument!=null)
                    foreach(midiinstrument instru in scorePart.midiinstrument)
                        if(instrument.id.Equals(instru.id))
                            if(instru.midiunpitched != null)
                            {
                                // MusicXML midi-unpitched values are 1-based, so 36 gives 35. A
                                // non-numeric value makes Int32.Parse throw.
                                return Int32.Parse(instru.midiunpitched)-1;
                            }
            }
            // Returned when there is no instrument, no matching midi-instrument or no unpitched
            // value.
            return 30;
        }

        /// <summary>
        /// Linear search of the part list; the first entry whose id equals partId wins, and null
        /// means no match.
        /// </summary>
        public scorepart getPartInHeader(String partId)
        {
            if (scorepartwise1.partlist != null)
                foreach (scorepart score in scorepartwise1.partlist.getScoreParts())
                    if (score.id.Equals(partId))
                        return score;
            return null;
        }

        /// <summary>
        /// Get the list of indexes to iterate that handle correctly the repeats, symbols, etc.
        /// </summary>
        /// <returns></returns>
        public List<int> getMeasuresPlayOrder()
        {
            // Holds indices into the measure array of the longest part, in the order they are
            // played. An empty list is returned for a score without parts.
            List<int> result = new List<int>();
            //Control de errores
            if (scorepartwise1.part == null|| scorepartwise1.part.Length == 0)
            { 
                return result;
            }
            // The longest part drives the order, and other parts are expected to be indexed the
            // same way. If no part has measures, part[0] is used.
            scorepartwisePart part = getMaxMeasureParts();
            // repeatStartPos and repeatEndPos are the measure indices of the forward and backward
            // repeat barlines. repeatCurrCount is -1 when no repeat is active, otherwise the
            // number of passes already finished.
            int repeatStartPos = -1;
            int repeatEndPos = -1;
            int repeatMaxNumberOfTimes = 2;
            int repeatCurrCount = -1;
            // Defaults to 0, so a dal segno with no segno seen before it jumps to the first
            // measure.
            int segnoPosition = 0;
            // The two TimesCount values are 1 after their jump has been taken and 0 otherwise.
            // dalSound holds the sound id of the last jump handled, so a sound with a lower id is
            // not handled again.
            int dalSegnoControl = -1;
            int dalSegnoTimesCount = 0;
            int dalCapoTimesCount = 0;
            int dalSound = -1;
            int fineSound = -1;
            // Each entry pairs a coda number (x) with the measure index where that coda was first
            // seen (y).
            List<WelteRix.utilities.PointF> positionOfCodas = new List<WelteRix.utilities.PointF>();
            // The repeat currently being looped, so that a backward barline is counted only for
            // its own loop.
            repeat lastRepeat = null;
            // Next id to assign to sounds without one; ids follow the order in which sounds are
            // first met.
            int controlSectionVal = 1;
            for (int i = 0; i < part.measure.Length; i++)
            {
                scorepartwisePartMeasure measure = part.measure[i];
                // The measure is added before its items are read. Jumps set i to target minus one
                // so the loop's i++ lands on the target, and the current measure stays in the
                // result.
                result.Add(i);
                bool addToList = true;
                if (measure.Items != null)
                    for (int j = 0; j < measure.Items.Length; j++)
                    {
                        Object obj = measure.Items[j];
                        if (obj.GetType() == typeof(direction))
                        {
                            direction dir = (direction)obj;
                            if (dir.directiontype != null)
                                foreach (directiontype dirtype in dir.directiontype)
                                    foreach (ItemsChoiceType7 elem in dirtype.ItemsElementName)
                                        if (elem == ItemsChoiceType7.segno)
                                        {
                                            // The most recent segno before a jump is the one used.
                                            segnoPosition = i;
                                        }
                            if (dir.sound != null)
                            {
                                //Control
                                if (dir.sound.id == -1)
                                {
                                    // The id is stored back into the score, so re-reading a sound
                                    // after a jump, or calling again later, sees the same ordinal.
                                    dir.sound.id = controlSectionVal;
                                    controlSectionVal++;
                                }

                                // Si hay un dalSegno y todavia no lo he trabajado
                                if (dir.sound.dalsegno != null && dalSound <= dir.sound.id)
                                {
                                    // First time this jump is reached it goes to the segno. When
                                    // the replay reaches the same sound, its id equals dalSound,
                                    // the count is reset and play continues past it. So the jump
                                    // is taken once.
                                    if (dalSegnoTimesCount == 0)
                                    {
                                        i = segnoPosition - 1;
                                        dalSegnoTimesCount++;
                                    }
                                    else
                                    {
                                        dalSegnoTimesCount = 0;
                                    }
                                    //Control
                                    dalSound = dir.sound.id;
                                }

                                // Si hay un dalCapo y todavia no lo he trabajado
                                if (dir.sound.dacapo.Equals(yesno.yes) && dalSound <= dir.sound.id)
                                {
                                    if (dalCapoTimesCount == 0)
                                    {
                                        // -1 so the loop's increment restarts at measure 0. Like
                                        // dal segno, the da capo is taken once and passed through
                                        // on the replay.
                                        i = -1;
                                        dalCapoTimesCount++;
                                    }
                                    else
                                    {
                                        dalCapoTimesCount = 0;
                                    }
                                    //Control
                                    dalSound = dir.sound.id;
                                }

                                //Coda
                                if (dir.sound.coda != null)
                                {
                                    int posCoda = 0;

                                    // A coda value that does not parse becomes 0. Only the first
                                    // measure recorded for each coda number is kept.
                                    Int32.TryParse(dir.sound.coda, out posCoda);

                                    bool placed = false;

                                    foreach (var item in positionOfCodas)
                                    {
                                        if ((int)item.x == posCoda) { placed = true; }
                                    }

                                    if (!placed) { positionOfCodas.Add(new WelteRix.utilities.PointF(posCoda, i)); }

                                }

                                //ToCoda
                                if (dir.sound.tocoda != null)
                                {
                                    // To-coda only acts after a D.S. or D.C. jump. On the first
                                    // pass it is ignored, and the later coda gets recorded. On the
                                    // replay it jumps to that coda's measure. If the coda number
                                    // was never recorded, nothing happens.
                                    if (dalSegnoTimesCount > 0 || dalCapoTimesCount > 0)
                                    {
                                        int posToCoda = 0;

                                        Int32.TryParse(dir.sound.tocoda, out posToCoda);

                                        foreach (var item in positionOfCodas)
                                        {
                                            if ((int)item.x == posToCoda)
                                            {
                                                i = (int)item.y - 1;
                                                break;
                                            }
                                        }
                                    }

                                }

                                //fine
                                if (dir.sound.fine != null && dir.sound.fine.Equals(MusicXMLConstants.YES))
                                {
                                    //Si es el primer fine
                                    if (fineSound == -1)
                                    {

                                        // The first fine met is only recorded. A fine met again
                                        // while a D.S. or D.C. is in effect ends the play order.
                                        fineSound = i;
                                    }
                                    else
                                        if (dalSegnoTimesCount > 0 || dalCapoTimesCount > 0)
                                    {
                                        addToList = false;
                                        // Leaves the item loop only. The outer loop is stopped by
                                        // the addToList check below, and the fine measure stays in
                                        // the result because it was added already.
                                        break;
                                    }
                                }

                            }
                        }
                        if (obj.GetType() == typeof(barline))
                        {
                            barline barLine = (barline)obj;
                            ending ending = barLine.ending;
                            if (ending != null && ending.type.Equals(startstopdiscontinue.start))
                            {
                                List<int> numbers = getNumbersList(ending.number);
                                // On a pass whose next number (count + 1) is not among this
                                // ending's numbers, and with the repeat end at or after this
                                // measure, skip past the repeat end. Example: forward repeat at 0,
                                // ending 1 plus backward repeat at 4, ending 2 at 5 gives
                                // 0,1,2,3,4,0,1,2,3,5.
                                if (repeatCurrCount >= 0 && !(numbers.Contains(repeatCurrCount + 1)) && repeatEndPos >= i)
                                {
                                    // Fin de la repeticion por Ending
                                    // Desapuntamos el repeat y volvemos al punto de partida del repeat
                                    i = repeatEndPos;
                                    repeatEndPos = -1;
                                    repeatCurrCount = -1;
                                    // Del result se ha añadido tambien, se tiene que eliminar
                                    result.RemoveAt(result.Count - 1);
                                    // Stops reading this measure so its backward repeat is not
                                    // handled on the skipped pass.
                                    break;
                                }
                            }
                            repeat repeat = barLine.repeat;
                            if(repeat != null)
                            {
                                backwardforward direction = repeat.direction;
                                // A forward barline is taken only when no repeat is active, so one
                                // met during a replay does not move the start.
                                if (direction.Equals(backwardforward.forward) && repeatCurrCount < 0)
                                {
                                    // Situamos el lugar desde el que hacer los repeats
                                    // Siempre que no nos hayamos movido en el marco de un final (ending)
                                    repeatStartPos = i;
                                    repeatCurrCount = 0;
                                }
                                if (direction.Equals(backwardforward.backward))
                                {
                                    // Situamos el final donde tiene que iterar el repeat
                                    // Se hará por primera vez y luego se volverá a iterar
                                    // en funcion del numero de veces que se haya indicado
                                    repeatEndPos = i;
                                    // Plays the section twice by default. A times value that fails
                                    // to parse becomes 0, so the section is not replayed.
                                    repeatMaxNumberOfTimes = 2;
                                    if (repeat.times != null)
                                        Int32.TryParse(repeat.times, out repeatMaxNumberOfTimes);
                                    if (repeatCurrCount < 0)
                                    {
                                        // No ha empezado ningún repeat
                                        repeatStartPos = 0;
                                        repeatCurrCount = 0;
                                    }
                                    // Si no es la primera vez que entramos en este repeat (pueden
                                    // haber repeats anidados)
                                    if((repeatCurrCount > 0 && repeat.Equals(lastRepeat)) || repeatCurrCount == 0)
                                    {
                                        repeatCurrCount++;
                                        if (repeatStartPos >= 0 && repeatCurrCount < repeatMaxNumberOfTimes)
                                        {
                                            // Repite la iteración
                                            i = repeatStartPos - 1;
                                            lastRepeat = repeat;
                                        }
                                        else
                                        {
                                            // Ya ha terminado con el repeat. Inicializamos a -1
                                            repeatCurrCount = -1;
                                            lastRepeat = null;
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                if (addToList == false)
                {
                    break;
                }

            
            }
            return result;
        }

        /// <summary>
        /// Removes spaces, splits on commas and parses each piece, so "1, 2" gives [1, 2]. An empty
        /// piece such as in "1,,2", or non-numeric text, makes Int32.Parse throw.
        /// </summary>
        public List<int> getNumbersList(String numbers)
        {
            //Primero pasamos la cadena para quitar todos los espacios
            for (int i = 0; i < numbers.Length; i++)
            {
                char[] chr = numbers.ToCharArray();
                if (chr[i] == ' ')
                    numbers = numbers.Substring(0, i) + numbers.Substring(i+1);
            }
            //Nos la recorremos para ver cuantas "," tiene
            int numMin = 0;
            List<string> split = new List<string>();
            int j = 0;
            while ((j = numbers.IndexOf(",", numMin)) >= 0)
            {
                split.Add(numbers.Substring(numMin, j - numMin));      
                numMin = j + 1;
            }
            //Non cogemos la ultima parte
            split.Add(numbers.Substring(numMin));

            List<int> result = new List<int>();

            foreach(String s in split)
                result.Add(Int32.Parse(s));

            return result;
        }

        /// <summary>
        /// Takes the first part with the strictly greatest measure count, so ties keep the earlier
        /// part. The result is part[0] when no part has measures.
        /// </summary>
        private scorepartwisePart getMaxMeasureParts()
        {
            int max = 0;
            scorepartwisePart result = scorepartwise1.part[0];
            foreach (scorepartwisePart part in scorepartwise1.part)
                if (part.measure != null && part.measure.Length > max)
                {
                    max = Math.Max(max, part.measure.Length);
                    result = part;
                }
            return result;
        }

        /// <summary>
        /// Returns the partId of the audible tracks of the score
        /// </summary>
        /// <returns></returns>
        public List<String> getAudibleTracks()
        {
            List<String> result = new List<String>();

            bool someTracksHavePlaymodeSpecified = false;
            if (scorepartwise1.part != null)
                for (int i = 0; i < scorepartwise1.part.Length; i++)
                {
                    scorepart scorePart = getPartInHeader(scorepartwise1.part[i].id);
                    if (scorePart != null)
                        if (scorePart.playMode == scorepartPlayMode.mono)
                            someTracksHavePlaymodeSpecified = true;
                }

            //Mirar sobre todo en el caso que la cancion sea de 2 pianos
            if (scorepartwise1.part != null)
                for (int i = 0; i < scorepartwise1.part.Length; i++)
                {
                    scorepart scorePart = getPartInHeader(scorepartwise1.part[i].id);
                    if (scorePart != null)
                    {
                        if (someTracksHavePlaymodeSpecified)
                        {
                            if (scorePart.playMode == scorepartPlayMode.mono)
                                result.Add(scorepartwise1.part[i].id);
                        }
                        else
                        {
                            if (scorePart.playMode != scorepartPlayMode.solo)
                                result.Add(scorepartwise1.part[i].id);
                        }
                    }
                }
            return result;
        }

        /// <summary>
        /// Reads the first midi-instrument only. The channel defaults to 1, and a non-numeric value
        /// throws.
        /// </summary>
        public int getMidiChannel(scorepart scorePart)
        {
            midiinstrument midiInstrument = getMidiInstrument(scorePart);
            if (midiInstrument != null && midiInstrument.midichannel != null)
            {
                return Int32.Parse( midiInstrument.midichannel);
            }
            return 1;
        }

        /// <summary>
        /// The bank is kept at 1 or more, so "0" gives 1. An absent value also gives 1.
        /// </summary>
        public int getMidiBank(scorepart scorePart)
        {
            midiinstrument midiInstrument = getMidiInstrument(scorePart);
            if (midiInstrument != null && midiInstrument.midibank != null)
            {
                return Math.Max(Int32.Parse(midiInstrument.midibank), 1);
            }
            return 1;
        }

        /// <summary>
        /// Defaults to program 1. Unlike the bank, a parsed value is not clamped.
        /// </summary>
        public int getMidiProgram(scorepart scorePart)
        {
            midiinstrument midiInstrument = getMidiInstrument(scorePart);
            if (midiInstrument != null && midiInstrument.midiprogram != null)
            {
                return Int32.Parse(midiInstrument.midiprogram);
            }
            return 1;
        }

        /// <summary>
        /// A volume of -1 means unset and falls back to 80.
        /// </summary>
        public int getVolume(scorepart scorePart)
        {
            midiinstrument midiInstrument = getMidiInstrument(scorePart);
            if (midiInstrument != null && midiInstrument.volume != -1)
            {
                return (int)midiInstrument.volume;
            }
            return 80;
        }

        /// <summary>
        /// There is no unset value for pan: any midi-instrument returns its pan, and only a part
        /// without one gives 0.
        /// </summary>
        public int getPan(scorepart scorePart)
        {
            midiinstrument midiInstrument = getMidiInstrument(scorePart);
            if (midiInstrument != null)
            {
                return (int)midiInstrument.pan;
            }
            return 0;
        }

        /// <summary>
        /// Returns only the first midi-instrument, or null when there is none. A null scorePart
        /// throws.
        /// </summary>
        public midiinstrument getMidiInstrument(scorepart scorePart)
        {
            if (scorePart.midiinstrument != null && scorePart.midiinstrument.Length > 0)
            {
                return scorePart.midiinstrument[0];
            }
            return null;
        }

        /// <summary>
        /// Shifts a speed value by Constants.MIN_PLAY_SPEED.
        /// </summary>
        public int getTempoValue(int value)
        {
            return Constants.MIN_PLAY_SPEED+value;
        }

        public int getIndexProgram(List<Preset> presetsAsosiated, scorepart scorePart, SF2 sf2)
        {
            // An empty midiinstrument stands in when the part has none, so the SF2 lookup always
            // gets an object.
            midiinstrument midiInstrument = getMidiInstrument(scorePart) ?? new midiinstrument();
            return  sf2.getIndexPreset(midiInstrument, presetsAsosiated);

        }

        /// <summary>
        /// Maps -180..180 to 0..100 with integer division: -180 gives 0, 0 gives 50, 90 gives 75,
        /// and 1 gives 50.
        /// </summary>
        private int convertPanScale_1_100(int pan)
        {
            pan += 180;
            return (pan*100)/360;          
        }

        /// <summary>
        /// Inverse of convertPanScale_1_100: 0 gives -180, 50 gives 0, 75 gives 90.
        /// </summary>
        private int convertPanScaleNormal(int progres)
        {
            progres -= 50;
            return (progres * 180) / 50;
        }
    }
}
