/*
 * Builds and edits pieces of a MusicXML score-partwise object model: header identification,
 * part-list entries with their MIDI instruments, parts, measures, notes, ties, lyrics and tempo
 * directions. Most note edits copy a note's parallel Items and ItemsElementName arrays into lists,
 * change both lists at the same positions and write both back, so entry i of one always names
 * entry i of the other. A typical build goes createScorePart and createPart, then createMeasure,
 * then createNotePitch or createNoteRest, setDuration and fillMusicXMLNoteType, and finally
 * addNote into the measure's item list. Channel-wide MIDI changes read channels through the
 * MusicXMLDataReader and scan the part list of the score given to the constructor.
 */
using System;
using System.Collections.Generic;
using WelteRix.midi;
using WelteRix.utilities;
using WelteRix.musicxmlUtilities;
using System.Linq;

namespace WelteRix.musicxmlUtilities
{
    public class MusicXMLDataWriter
    {
        /// <summary>
        /// The score whose part list getAllTracksWithSameChannel scans, so channel-wide MIDI edits
        /// always act on this score and not on any score passed to a method.
        /// </summary>
        private scorepartwise scorePartwise;
        /// <summary>
        /// Used to find a part's header entry, its MIDI channel and its midiinstrument; it must
        /// describe the same score as scorePartwise.
        /// </summary>
        private MusicXMLDataReader dataReader;
        /// <summary>
        /// Lookup used by setUnPitched: a pitch number found here replaces the unpitched value the
        /// caller passes.
        /// </summary>
        private Dictionary<int, unpitched> unpitchedList = MusicXMLConstants.getUnpitchedList();

        public MusicXMLDataWriter(scorepartwise scorePartwise, MusicXMLDataReader dataReader)
        {
            this.scorePartwise = scorePartwise;
            this.dataReader = dataReader;
        }

        /// <summary>
        /// Pairs a sound element carrying the exact tempo with a metronome display mark. For 120.7
        /// the sound keeps 120.7 while the metronome shows "120". The accumulated in-measure
        /// duration starts at 0.
        /// </summary>
        public direction createTempo(double tempo)
        {
            sound sound;
            directiontype dirtype;
            direction tempoDirection;

            sound = new sound();
            sound.tempo = (decimal)tempo;
            sound.durAcumuladaInMeasure = 0;

            tempoDirection = new direction();
            tempoDirection.sound = sound;

            tempoDirection.directiontype = new directiontype[1];

            dirtype = new directiontype();
            dirtype.Items = new object[1];
            dirtype.ItemsElementName = new ItemsChoiceType7[1];
            dirtype.Items[0] = createMetronome(tempo);
            dirtype.ItemsElementName[0] = ItemsChoiceType7.metronome;
            tempoDirection.directiontype[0] = dirtype;

            return tempoDirection;

        }

        /// <summary>
        /// The quarter-note type string goes first and the per-minute value second. The value is
        /// cut to an int before it becomes text, so 99.9 is shown as "99".
        /// </summary>
        public metronome createMetronome(double tempo)
        {
            metronome metronome;
            perminute beatMinute;
            
            metronome = new metronome();
            metronome.Items = new object[2];
            metronome.Items[0] = MusicXMLConstants.musicXMLTypes[MusicXMLConstants.indexQuarter]; //Quarter
            beatMinute = new perminute();
            beatMinute.Value = ((int)tempo).ToString();
            metronome.Items[1] = beatMinute;

            return metronome;
        }

        /// <summary>
        /// Beats and beat type are each stored as a one-element string array, which getBeats and
        /// getBeatsType read back from index 0.
        /// </summary>
        public time createTime(int beats, int beatType)
        {
            time time;

            time = new time();
            time.beats = new string[1];
            time.beats[0] = beats.ToString();
            time.beatType = new string[1];
            time.beatType[0] = beatType.ToString();

            return time;
        }

        /// <summary>
        /// Fifths and mode sit at positions 0 and 1, with ItemsElementName marking which is which
        /// in the same order.
        /// </summary>
        public key createKey(int fifths, string mode)
        {
            key k;

            k = new key();
            k.Items = new object[2];
            k.ItemsElementName = new ItemsChoiceType8[2];
            k.Items[0] = fifths.ToString();
            k.Items[1] = mode;
            k.ItemsElementName[0] = ItemsChoiceType8.fifths;
            k.ItemsElementName[1] = ItemsChoiceType8.mode;

            return k;
        }

        public clef createGClef(int voice)
        {
            clef clef;

            clef = new clef();
            clef.sign = clefsign.G;
            clef.line = "2";
            clef.number = voice.ToString();

            return clef;
        }

        public clef createFClef(int voice)
        {
            clef clef;

            clef = new clef();
            clef.sign = clefsign.F;
            clef.line = "4";
            clef.number = voice.ToString();

            return clef;
        }

        public clef createPercussionClef(int voice)
        {
            clef clef;

            clef = new clef();
            clef.sign = clefsign.percussion;
            clef.line = "2";
            clef.number = voice.ToString();

            return clef;

        }

        /// <summary>
        /// Sets the default title and software name, then replaces any existing part list with an
        /// empty one, so call it before adding score parts.
        /// </summary>
        public void createGroupScoreHeader(scorepartwise score){
            partlist pl;

            setTitle(score, Constants.defaultTitle);
            setSoftware(score, Constants.softwareName);

            pl = new partlist();
            score.partlist = pl;
        }

        /// <summary>
        /// Replaces the whole work element, so any other work data already on the score is lost.
        /// </summary>
        public void setTitle(scorepartwise score, string title)
        {
            score.work = new work();
            score.work.worktitle = title;
        }

        public void addCopyRight(scorepartwise score, string copyRight, bool replace)
        {
            if(score.identification == null)
            {
                score.identification = new identification();
            }

            if (score.identification.rights == null || replace)
            {   
                typedtext[] typedtexts = new typedtext[1];
                typedtext typedtext = new typedtext();
                typedtext.Value = copyRight;
                typedtexts[0] = typedtext;
                score.identification.rights = typedtexts;
            }
        }

        /// <summary>
        /// Creates identification and encoding when they are absent, then sets the software entry.
        /// Every existing software entry is overwritten in place, keeping its position; when none
        /// exists, one is appended to both lists so the value/name pairs stay aligned.
        /// </summary>
        public void setSoftware(scorepartwise score, string softwareName)
        {
            if (score.identification == null)
            {
                score.identification = new identification();
            }
            if (score.identification.encoding == null)
            {
                score.identification.encoding = new encoding();
            }

            List<object> encodeValues = new List<object>();
            if (score.identification.encoding.Items != null)
                encodeValues = new List<object>(score.identification.encoding.Items);

            List<ItemsChoiceType> encodeType = new List<ItemsChoiceType>();
            if (score.identification.encoding.ItemsElementName != null)
                encodeType = new List<ItemsChoiceType>(score.identification.encoding.ItemsElementName);

            bool exist = false;
            for (int i = 0; i < encodeType.Count; i++)
            {
                if (encodeType[i] == ItemsChoiceType.software)
                {
                    encodeValues[i] = softwareName;
                    exist = true;
                }
            }

            if (!exist)
            {
                encodeValues.Add(softwareName);
                encodeType.Add(ItemsChoiceType.software);
            }

            score.identification.encoding.Items = encodeValues.ToArray();
            score.identification.encoding.ItemsElementName = encodeType.ToArray();
        }

        /// <summary>
        /// Creates a part with id "P" plus the number, for example "P3", and an empty measure
        /// array. The id must match the score part made by createScorePart with the same number.
        /// </summary>
        public scorepartwisePart createPart(int id)
        {
            scorepartwisePart scorepartwisePart;

            scorepartwisePart = new scorepartwisePart();
            scorepartwisePart.id = createScorePartId(id);
            scorepartwisePart.measure = new List<scorepartwisePartMeasure>().ToArray();

            return scorepartwisePart;
        }

        /// <summary>
        /// Builds the part-list entry for a part number, with one score instrument and one MIDI
        /// instrument that share the id "P{n}-I1". The channel is (id % 16) + 1, so ids 0, 15 and
        /// 16 get channels 1, 16 and 1. Parts whose numbers differ by 16 therefore share a channel,
        /// and the setVolume-style methods change them together.
        /// </summary>
        public scorepart createScorePart(int id)
        {
            scorepart scorepart;
            scoreinstrument[] scoreinstruments;
            scoreinstrument scoreinstrument;
            midiinstrument[] midiinstruments;
            midiinstrument midiinstrument;

            scorepart = new scorepart();
            scorepart.id = createScorePartId(id);
            scoreinstrument = new scoreinstrument();
            scoreinstrument.id = createInstrumentId(id);
            scoreinstruments = new scoreinstrument[1];
            scoreinstruments[0] = scoreinstrument;
            scorepart.scoreinstrument = scoreinstruments;

            midiinstrument = new midiinstrument();
            midiinstrument.id = createInstrumentId(id);
            // Mapping into 1..16 lets any non-negative part number produce a valid MIDI channel.
            midiinstrument.midichannel = ((id % 16) + 1).ToString();
            midiinstrument.midiprogram = MusicXMLConstants.defaultProgramNumber.ToString();
            midiinstrument.midibank = MusicXMLConstants.defaultBank.ToString();
            midiinstrument.pan = 0;
            midiinstrument.volume = 100;
            midiinstruments = new midiinstrument[1];
            midiinstruments[0] = midiinstrument;
            scorepart.midiinstrument = midiinstruments;

            return scorepart;
        }

        internal string createInstrumentId(int id)
        {
            // Part 3 gives "P3-I1". Each part carries only this single instrument until
            // addAllPercussions replaces it.
            return createScorePartId(id) + "-" + "I1"; //No tenemos más de un instrumento por PartID
        }

        internal string createScorePartId(int id)
        {
            return "P" + id;
        }

        /// <summary>
        /// Appends "-I" and the number to the given id. addAllPercussions passes a part id, so "P3"
        /// with 28 becomes "P3-I28".
        /// </summary>
        internal string createPercussionId(string InstrumentId, int idPercussion)
        {
            return InstrumentId + "-" + "I" + idPercussion;
        }

        /// <summary>
        /// Creates a measure numbered as text with an empty, non-null Items array. addBackup and
        /// addForward depend on Items not being null, because they copy it into a list.
        /// </summary>
        public scorepartwisePartMeasure createMeasure(int number)
        {
            scorepartwisePartMeasure scorepartwisePartMeasure;

            scorepartwisePartMeasure = new scorepartwisePartMeasure();
            scorepartwisePartMeasure.number = number.ToString();
            scorepartwisePartMeasure.Items = new List<object>().ToArray();

            return scorepartwisePartMeasure;
        }

        /// <summary>
        /// Changes the caller's list in place: -1 appends, and any other value inserts before that
        /// position. The caller must write the list back into the measure.
        /// </summary>
        public void addNote(note note, List<object> musicData, int index)
        {
            if (index == -1)
                musicData.Add(note);
            else
                musicData.Insert(index, note);
        }

        //Desde el último sonido hasta donde vuelve (para tener multiples voces en un penta)
        public void addBackup(backup backup, scorepartwisePartMeasure measure, int index)
        {
            // Unlike addNote, this copies the measure's items, inserts, and writes a new array
            // back into the measure. -1 means append.
            List<object> musicData = new List<object>(measure.Items);
            if (index == -1)
                musicData.Add(backup);
            else
                musicData.Insert(index, backup);
            measure.Items = musicData.ToArray();
        }

        //Para mover la posición actual (para tener multiples voces en un penta)
        public void addForward(forward forward, scorepartwisePartMeasure measure, int index)
        {
            // Works like addBackup: copies the items, appends for -1 or inserts at the index, then
            // stores the new array.
            List<object> musicData = new List<object>(measure.Items);
            if (index == -1)
                musicData.Add(forward);
            else
                musicData.Insert(index, forward);
            measure.Items = musicData.ToArray();
        }

        #region Note _ Pitch _ Chord

        /// <summary>
        /// Produces items in the order duration (0), then chord if requested, then pitch. The
        /// placeholder duration is meant to be overwritten later by setDuration.
        /// </summary>
        public note createNotePitch(int voice, bool isChord, pitch pitch)
        {
            note note;
            List<object> noteItems = new List<object>();
            List<ItemsChoiceType1> noteItemsElementName = new List<ItemsChoiceType1>();

            note = createNote(voice);
            setChord(note, isChord);
            if (note.Items != null) noteItems = new List<object>(note.Items);
            if (note.ItemsElementName != null) noteItemsElementName = new List<ItemsChoiceType1>(note.ItemsElementName);
            noteItems.Add(pitch);
            noteItemsElementName.Add(ItemsChoiceType1.pitch);
            note.Items = noteItems.ToArray();
            note.ItemsElementName = noteItemsElementName.ToArray();
            return note;
        }

        /// <summary>
        /// Produces a duration placeholder of 0 followed by a rest element. A rest never gets a
        /// chord marker.
        /// </summary>
        public note createNoteRest(int voice)
        {
            note note;
            List<object> noteItems = new List<object>();
            List<ItemsChoiceType1> noteItemsElementName = new List<ItemsChoiceType1>();

            note = createNote(voice);
            if (note.Items != null) noteItems = new List<object>(note.Items);
            if (note.ItemsElementName != null) noteItemsElementName = new List<ItemsChoiceType1>(note.ItemsElementName);
            noteItems.Add(new rest());
            noteItemsElementName.Add(ItemsChoiceType1.rest);
            note.Items = noteItems.ToArray();
            note.ItemsElementName = noteItemsElementName.ToArray();
            return note;
        }

        /// <summary>
        /// Every note starts with a single duration item of 0, so setDuration later finds and
        /// replaces that entry instead of adding a second one.
        /// </summary>
        public note createNote(int voice)
        {
            note note;
            List<object> musicData = new List<object>();
            List<ItemsChoiceType1> musicDataName = new List<ItemsChoiceType1>();
            note = new note();
            note.voice = voice.ToString();
            musicData.Add((decimal)0);
            musicDataName.Add(ItemsChoiceType1.duration);
            note.Items = musicData.ToArray();
            note.ItemsElementName = musicDataName.ToArray();
            return note;
        }

        /// <summary>
        /// Repeated calls are harmless. With true, a chord marker is added only when
        /// note.hasChord() reports none. With false, every chord entry is removed from both lists.
        /// </summary>
        public void setChord(note note, bool chord)
        {
            List<object> musicData = new List<object>();
            List<ItemsChoiceType1> musicDataName = new List<ItemsChoiceType1>();
            if (note.Items != null) musicData = new List<object>(note.Items);
            if (note.ItemsElementName != null) musicDataName = new List<ItemsChoiceType1>(note.ItemsElementName);

            if (chord)
            {
                if (!note.hasChord())//No hay chord
                {
                    musicData.Add(new empty());
                    musicDataName.Add(ItemsChoiceType1.chord);
                }
            }
            else
            {
                if (note.hasChord())//Si hay un chord
                {
                    for (int i = 0; i < musicDataName.Count; i++)
                    {
                        if (musicDataName[i] == ItemsChoiceType1.chord)
                        {
                            // The index is stepped back after each removal so the entry that
                            // slides into position i is checked too.
                            musicData.RemoveAt(i);
                            musicDataName.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
            note.Items = musicData.ToArray();
            note.ItemsElementName = musicDataName.ToArray();
        }

        /// <summary>
        /// Each existing duration entry is overwritten at its own position, keeping the item order.
        /// A duration is appended only when the note has none.
        /// </summary>
        public void setDuration(note note, decimal duration)
        {
            List<object> musicData = new List<object>();
            List<ItemsChoiceType1> musicDataName = new List<ItemsChoiceType1>();
            if (note.Items != null) musicData = new List<object>(note.Items);
            if (note.ItemsElementName != null) musicDataName = new List<ItemsChoiceType1>(note.ItemsElementName);

            bool alreadyContainsDuration = false;
            for (int i = 0; i < musicDataName.Count; i++)
            {
                if (musicDataName[i] == ItemsChoiceType1.duration)
                {
                    alreadyContainsDuration = true;
                    musicData[i] = duration;
                }
            }
            if (!alreadyContainsDuration)
            {
                musicData.Add(duration);
                musicDataName.Add(ItemsChoiceType1.duration);
            }
            note.Items = musicData.ToArray();
            note.ItemsElementName = musicDataName.ToArray();
        }
        #endregion

        #region Part _ Headers
        /// <summary>
        /// Replaces the part name with a new partname holding the given text.
        /// </summary>
        public void setTrackName(scorepart scorePart, string name)
        {
            partname partName;

            partName = new partname();
            partName.Value = name;
            scorePart.partname = partName;
        }

        /// <summary>
        /// For each part in score whose header entry is on the given channel, calls setVolume,
        /// which itself updates every part on that channel in the writer's own score. When several
        /// parts match, the same update simply runs again.
        /// </summary>
        public void setChannelVolume(scorepartwise score, MusicXMLDataReader dataReader, int volume, int channel)
        {
            if (score.part != null)
            {
                for (int i = 0; i < score.part.Length; i++)
                {
                    // Looks the header entry up by the part's id, so each part in score.part needs
                    // a matching entry in the part list.
                    scorepart scorepart = dataReader.getPartInHeader(score.part[i].id);
                    if (dataReader.getMidiChannel(scorepart) == channel)
                    {
                        setVolume(scorepart, volume);
                    }
                }
            }
        }

        /// <summary>
        /// Same channel match as setChannelVolume, applying pan through setPan.
        /// </summary>
        public void setChannelPan(scorepartwise score, MusicXMLDataReader dataReader, int pan, int channel)
        {
            if (score.part != null)
            {
                for (int i = 0; i < score.part.Length; i++)
                {
                    scorepart scorepart = dataReader.getPartInHeader(score.part[i].id);
                    if (dataReader.getMidiChannel(scorepart) == channel)
                    {
                        setPan(scorepart, pan);
                    }
                }
            }
        }

        /// <summary>
        /// Same channel match, applying the program number through setMidiProgram.
        /// </summary>
        public void setChannelProgram(scorepartwise score, MusicXMLDataReader dataReader, int program, int channel)
        {
            if (score.part != null)
            {
                for (int i = 0; i < score.part.Length; i++)
                {
                    scorepart scorepart = dataReader.getPartInHeader(score.part[i].id);
                    if (dataReader.getMidiChannel(scorepart) == channel)
                    {
                        setMidiProgram(scorepart, program);
                    }
                }
            }
        }

        /// <summary>
        /// Same channel match, applying the bank number through setMidiBank.
        /// </summary>
        public void setChannelBank(scorepartwise score, MusicXMLDataReader dataReader, int bank, int channel)
        {
            if (score.part != null)
            {
                for (int i = 0; i < score.part.Length; i++)
                {
                    scorepart scorepart = dataReader.getPartInHeader(score.part[i].id);
                    if (dataReader.getMidiChannel(scorepart) == channel)
                    {
                        setMidiBank(scorepart, bank);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the volume on the MIDI instrument of every part that shares this part's channel,
        /// including the part itself. Parts without a MIDI instrument are skipped.
        /// </summary>
        public void setVolume(scorepart scorePart, int volume)
        {
            List<scorepart> allscorePartsSameChannel = getAllTracksWithSameChannel(scorePart);
            foreach (scorepart scorePartTMP in allscorePartsSameChannel)
            {
                midiinstrument midi = dataReader.getMidiInstrument(scorePartTMP);
                if (midi != null)
                    midi.volume = volume;
            }
        }

        /// <summary>
        /// Sets pan on every part on the same channel, skipping parts with no MIDI instrument.
        /// </summary>
        public void setPan(scorepart scorePart, int pan)
        {
            List<scorepart> allscorePartsSameChannel = getAllTracksWithSameChannel(scorePart);
            foreach (scorepart scorePartTMP in allscorePartsSameChannel)
            {
                midiinstrument midi = dataReader.getMidiInstrument(scorePartTMP);
                if (midi != null)
                    midi.pan = pan;
            }
        }

        /// <summary>
        /// Stores the program number as text on each part on the same channel.
        /// </summary>
        public void setMidiProgram(scorepart scorePart, int program)
        {
            List<scorepart> allscorePartsSameChannel = getAllTracksWithSameChannel(scorePart);
            foreach (scorepart scorePartTMP in allscorePartsSameChannel)
            {
                midiinstrument midi = dataReader.getMidiInstrument(scorePartTMP);
                if (midi != null)
                    midi.midiprogram = program.ToString();
            }
        }

        /// <summary>
        /// Stores the bank number as text on each part on the same channel.
        /// </summary>
        public void setMidiBank(scorepart scorePart, int bank)
        {
            List<scorepart> allscorePartsSameChannel = getAllTracksWithSameChannel(scorePart);
            foreach (scorepart scorePartTMP in allscorePartsSameChannel)
            {
                midiinstrument midi = dataReader.getMidiInstrument(scorePartTMP);
                if (midi != null)
                    midi.midibank = bank.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Compares the MIDI channel the reader reports for each entry in the constructor-supplied
        /// score's part list with this part's channel. The result includes the part itself when it
        /// is in that list.
        /// </summary>
        private List<scorepart> getAllTracksWithSameChannel(scorepart scorePart)
        {
            List<scorepart> allscorePartsSameChannel = new List<scorepart>();
            foreach (scorepart scorePartTMP in scorePartwise.partlist.getScoreParts())
            {
                if (dataReader.getMidiChannel(scorePart) == dataReader.getMidiChannel(scorePartTMP))
                {
                    allscorePartsSameChannel.Add(scorePartTMP);
                }
            }
            return allscorePartsSameChannel;
        }

        /// <summary>
        /// Replaces all of the part's instruments, including the default "-I1" one, with one
        /// score/MIDI instrument pair for each percussion name. All of them are on channel 10 and
        /// have the default program, volume 100 and pan 0.
        /// </summary>
        public void addAllPercussions(scorepart scorePart)
        {
            List<scoreinstrument> scoreInstrumentList = new List<scoreinstrument>();
            List<midiinstrument> midiInstrumentList = new List<midiinstrument>();
            List<string> allPercussionNames = MIDIConstants.getMidiPercussionNames();
            for (int i=0; i<allPercussionNames.Count; i++)
            {
                // Numbering starts at 28, so index 0 gets "P3-I28" with unpitched number 28, and
                // index 8 gets "-I36". setUnPitched builds ids as pitch + 1, so pitch 35 refers to
                // "-I36".
                int id = 28+i;
                string InstrumentId = createPercussionId(scorePart.id, id);
                scoreinstrument scoreInstrument = new scoreinstrument();
                scoreInstrument.id = InstrumentId;
                scoreInstrument.instrumentname = allPercussionNames[i];
                scoreInstrumentList.Add(scoreInstrument);
                midiinstrument midiInstrument = new midiinstrument();
                midiInstrument.id = InstrumentId;
                midiInstrument.midichannel = 10.ToString();
                midiInstrument.midiprogram = MusicXMLConstants.defaultProgramNumber.ToString();
                midiInstrument.midiunpitched = id.ToString();
                midiInstrument.volume = 100;
                midiInstrument.pan = 0;
                midiInstrumentList.Add(midiInstrument);
            }
            scorePart.scoreinstrument = scoreInstrumentList.ToArray();
            scorePart.midiinstrument = midiInstrumentList.ToArray();
        }

        /// <summary>
        /// Picks the note type and dots from the duration. A missing duration counts as 0.
        /// </summary>
        public void fillMusicXMLNoteType(note note, int TQN)
        {
            decimal duration;
            if (!note.getDuration().HasValue)
            {
                duration = 0;
            }
            else
            {
                duration = (decimal)note.getDuration();
            }
            // Scales the duration so that a length equal to TQN becomes 256 units. Constants.log2
            // of the truncated value then selects the entry in musicXMLTypes.
            double durationInNotes = (double)duration * 256 / TQN;
            int log2 = Constants.log2((int)durationInNotes);
            notetype notetype;
            notetype = new notetype();
            notetype.Value = MusicXMLConstants.musicXMLTypes[log2];
            note.type = notetype;

            // Dividing by 2^log2 leaves the length as a multiple of the base type, and each dot
            // then takes off half of the previous dot's share. For example, 1.5 gives one dot;
            // 1.75 gives two dots (1.75, then 1.25, then 1.0); 1.875 gives three.
            durationInNotes = durationInNotes / Math.Pow(2, log2);
            List<emptyplacement> dots = new List<emptyplacement>();
            if (durationInNotes >= 1.5)
            {
                dots.Add(new emptyplacement());
                durationInNotes -= 0.5;
            }
            if (durationInNotes >= 1.25)
            {
                dots.Add(new emptyplacement());
                durationInNotes -= 0.25;
            }
            if (durationInNotes >= 1.125)
                dots.Add(new emptyplacement());
            note.dot = dots.ToArray();
        }

        /// <summary>
        /// Looks up the step in musicXMLPitches and takes the natural-note value at the same index.
        /// A step that matches nothing leaves the value at 0. The alteration is cut to an int, so
        /// 0.5 adds nothing, and the octave adds 12 × (octave + 1). For octave 4, natural value v
        /// and alter 1, the result is 61 + v. A non-numeric octave makes int.Parse throw.
        /// </summary>
        public int musicXMLPitchToMidiPitch(pitch pitch)
        {
            int midiPitch = 0;
            for (int i = 0; i < MusicXMLConstants.musicXMLPitches.Count; i++)
            {
                if (MusicXMLConstants.musicXMLPitches[i].Equals(pitch.step))
                    midiPitch = Constants.NUMBER_NATURAL_NOTES[i];
            }
            midiPitch += (int)pitch.alter;
            midiPitch = 12 * (int.Parse(pitch.octave) + 1) + midiPitch;
            return midiPitch;
        }

        /// <summary>
        /// Adds a tie element of the given type to the note items. With replace, any old tie
        /// elements and tied notations are removed first. Without replace, ties pile up. note.Items
        /// and note.ItemsElementName must not be null, because they are copied into lists.
        /// </summary>
        public void AddNoteTie(note note, startstop type, bool replace)
        {
            List<notations> notationsList = new List<notations>();
            if(note.notations != null)
            {
                notationsList = new List<notations>(note.notations);
            }

            if (replace)
            {
                for (int k = 0; k < notationsList.Count; k++)
                {
                    notations notations = notationsList[k];
                    //remove ties
                    if (notations.Items != null)
                    {
                        List<object> notationItems = new List<object>(notations.Items);
                        for (int i = 0; i < notationItems.Count; i++)
                        {
                            if (notationItems[i].GetType() == typeof(tied))
                            {
                                notationItems.RemoveAt(i);
                                i--;
                            }
                        }
                        // A notations entry left with no items is dropped from the list, and k
                        // steps back so the next entry is not skipped. Entries whose Items were
                        // already null stay.
                        if (notationItems.Count == 0)
                        {
                           
                            notationsList.RemoveAt(k);
                            k--;
                        }
                        else
                            notations.Items = notationItems.ToArray();
                    }
                }                
            }

            
            // Copied after the notations pass. Because the tie append below works on these same
            // lists, the removals made under replace carry into the final arrays.
            List<object> noteItems = new List<object>(note.Items);
            List<ItemsChoiceType1> noteTypeItems = new List<ItemsChoiceType1>(note.ItemsElementName);
            // Borramos rasgados anteriores
            if (replace)
            {
                for (int i = 0; i < noteTypeItems.Count; i++)
                {
                    if (noteTypeItems[i] == ItemsChoiceType1.tie)
                    {
                        noteTypeItems.RemoveAt(i);
                        noteItems.RemoveAt(i);
                        i--;
                    }
                }
                note.Items = noteItems.ToArray();
                note.ItemsElementName = noteTypeItems.ToArray();
            }
            
            // Creamos la tag para el rasgado
            tie tie = new tie();
            tie.type = type;
            // Añadimos rasgado a la nota
            noteItems.Add(tie);
            noteTypeItems.Add(ItemsChoiceType1.tie);
            note.Items = noteItems.ToArray();
            note.ItemsElementName = noteTypeItems.ToArray();

            // Written back even when nothing changed, so a note with null notations ends up with
            // an empty array.
            note.notations = notationsList.ToArray();
        }

        /// <summary>
        /// Starting from the note at initialIndex, which must be a note, adds up durAcumulada over
        /// the following non-chord notes and returns the insertion index once the total reaches
        /// roundedDuration. Chord notes move the index past themselves but add no time, and
        /// non-note items are skipped without moving it. Example: three notes of 2, target 4. Start
        /// at 2 with index 1; the second note makes it 4 with index 2; the third note sees 4 ≥ 4
        /// and returns 2. If the total never reaches the target, the index after the last note is
        /// returned.
        /// </summary>
        public int getFinalIndex(List<object> curMeasure, int initialIndex, double roundedDuration)
        {
            int targetIndex = initialIndex + 1;
            double duration = ((note)curMeasure[initialIndex]).durAcumulada;
            for (int i = initialIndex + 1; i < curMeasure.Count; i++)
            {
                object item = curMeasure[i];
                if (item.GetType() == typeof(note))
                {
                    note curNote = (note)item;
                    if (!curNote.hasChord())
                    {
                        if (duration >= roundedDuration)
                        {
                            return targetIndex;
                        }
                        else
                        {
                            duration += curNote.durAcumulada;
                        }
                    }
                    targetIndex = i + 1;
                }
            }
            return targetIndex;
        }

        /// <summary>
        /// Replaces the note's entire notations array with one holding a staccato articulation, so
        /// any ties or other notations already there are dropped.
        /// </summary>
        public void addStaccato(note note1)
        {
            notations notations1 = new notations();
            articulations articulations = new articulations();
            articulations.Items = new object[1];
            articulations.ItemsElementName = new ItemsChoiceType4[1];
            articulations.Items[0] = new emptyplacement();
            articulations.ItemsElementName[0] = ItemsChoiceType4.staccato;
            notations1.Items = new object[1];
            notations1.Items[0] = articulations;
            note1.notations = new notations[1];
            note1.notations[0] = notations1;
        }

        /// <summary>
        /// Stores one lyric with single syllabic whose text is the existing lyric text followed by
        /// the new text. For example, "la" plus "la" gives "lala". With replace, the old lyrics are
        /// cleared first, so only the new text remains.
        /// </summary>
        public void addNoteLyrics(note note, string lyrics, bool replace)
        {
            if(replace)
                deleteNoteLyrics(note);
            string noteLyrics = getNoteLyrics(note);
            lyric[] lyrics1 = new lyric[]{};
            lyric lyric1 = new lyric();
            lyric1.Items = new object[2];
            lyric1.ItemsElementName = new ItemsChoiceType6[2];
            textelementdata textelementdata = new textelementdata();
            textelementdata.Value = noteLyrics + lyrics;
            lyric1.Items[0] = textelementdata;
            lyric1.ItemsElementName[0] = ItemsChoiceType6.text;
            lyric1.Items[1] = syllabic.single;
            lyric1.ItemsElementName[1] = ItemsChoiceType6.syllabic;
            lyrics1 = new lyric[] { lyric1 };
            note.lyric = lyrics1;
        }

        /// <summary>
        /// Setting null, not an empty array, is what makes getNoteLyrics return an empty string
        /// afterwards.
        /// </summary>
        public void deleteNoteLyrics(note note)
        {            
            note.lyric = null;
        }

        /// <summary>
        /// Joins the text elements of every lyric in order, skipping items of other types. A note
        /// with no lyrics gives "".
        /// </summary>
        public string getNoteLyrics(note note)
        {
            string lyrics = "";
            List<lyric> lyrics1 = note.lyric != null ? new List<lyric>(note.lyric) : null;
            if (lyrics1 != null)
            {
                foreach (lyric lyric1 in lyrics1)
                {
                    foreach (object obj in lyric1.Items)
                    {
                        if (obj.GetType() == typeof(textelementdata))
                        {
                            textelementdata text = (textelementdata)obj;
                            if (text != null)
                            {
                                string txt = text.Value;
                                if (txt != null)
                                {
                                    lyrics = lyrics + txt;
                                }
                            }
                        }
                    }
                }
            }
            return lyrics;
        }

        /// <summary>
        /// Measure length in divisions is beats × divisions × 4 / beat type. With divisions 480,
        /// both 3/4 and 6/8 give 1440. A time with no beats or beat type makes double.Parse throw
        /// on the null it receives.
        /// </summary>
        public double calcularDuracionCompas(time time, double divisions)
        {
            return double.Parse(getBeats(time)) * divisions /* Multiplicador del tiempo base */ * 4 / double.Parse(getBeatsType(time));       
        }

        /// <summary>
        /// Returns only the first beats entry, or null when the array is missing or empty.
        /// </summary>
        public string getBeats(time time)
        {
            if (time.beats != null && time.beats.Length != 0)
            {
                return time.beats[0];
            }
            return null;
        }

        /// <summary>
        /// Same as getBeats, for the beat type.
        /// </summary>
        public string getBeatsType(time time)
        {
            if (time.beatType != null && time.beatType.Length != 0)
            {
                return time.beatType[0];
            }
            return null;
        }

        /// <summary>
        /// Turns a note into a percussion note. It removes the pitch, chooses the table entry for
        /// pitch when there is one (otherwise the unpitched argument), and points the instrument at
        /// createPercussionId(scorePartId, pitch + 1). A null unpitched with no table entry leaves
        /// the note with neither pitch nor unpitched.
        /// </summary>
        public void setUnPitched(note note, unpitched unpitched, int pitch, string scorePartId)
        {
            setPitch(note, null);           
            if (unpitchedList.ContainsKey(pitch))
            {
                unpitched = unpitchedList[pitch];
            }
            setUnpitched(note, unpitched);
            note.instrument = new instrument();
            note.instrument.id = createPercussionId(scorePartId,pitch+1);
        }

        /// <summary>
        /// Passes only the step and octave, so any alteration on the pitch is not carried over.
        /// </summary>
        public unpitched pitchToUnpitched(pitch pitch) {
            return new unpitched(pitch.step, pitch.octave);
        }

        /// <summary>
        /// Removes every pitch entry and appends newPitch when it is not null, so null just clears
        /// the pitch. Existing items are copied only when both arrays are present; otherwise the
        /// note is rebuilt from empty lists.
        /// </summary>
        public void setPitch(note note, pitch newPitch)
        {            
            List<object> noteItems = new List<object>();
            List<ItemsChoiceType1> noteItemsElementName = new List<ItemsChoiceType1>();
            if (note.Items != null && note.ItemsElementName != null)
            {
                noteItems = new List<object>(note.Items);
                noteItemsElementName = new List<ItemsChoiceType1>(note.ItemsElementName);
            }
            for (int i = 0; i < noteItemsElementName.Count; i++)
            {
                if (noteItemsElementName[i] == ItemsChoiceType1.pitch)
                {
                    noteItems.RemoveAt(i);
                    noteItemsElementName.RemoveAt(i);
                    i--;
                }
            }
            if (newPitch != null)
            {
                noteItems.Add(newPitch);
                noteItemsElementName.Add(ItemsChoiceType1.pitch);
            }
            note.Items = noteItems.ToArray();
            note.ItemsElementName = noteItemsElementName.ToArray();
        }

        /// <summary>
        /// Mirror of setPitch for unpitched entries: removes them all and appends the new one when
        /// it is not null.
        /// </summary>
        private void setUnpitched(note note,unpitched upitched)
        {            
            List<object> noteItems = new List<object>();
            List<ItemsChoiceType1> noteItemsElementName = new List<ItemsChoiceType1>();
            if (note.Items != null && note.ItemsElementName != null)
            {
                noteItems = new List<object>(note.Items);
                noteItemsElementName = new List<ItemsChoiceType1>(note.ItemsElementName);
            }
            for (int i = 0; i < noteItemsElementName.Count; i++)
            {
                if (noteItemsElementName[i] == ItemsChoiceType1.unpitched)
                {
                    noteItems.RemoveAt(i);
                    noteItemsElementName.RemoveAt(i);
                    i--;
                }
            }
            if (upitched != null)
            {
                noteItems.Add(upitched);
                noteItemsElementName.Add(ItemsChoiceType1.unpitched);
            }
            note.Items = noteItems.ToArray();
            note.ItemsElementName = noteItemsElementName.ToArray();
        }
    }
}
