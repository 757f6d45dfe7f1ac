using System;
using System.Collections.Generic;
using WelteRix.midi;
using WelteRix.midiTools;
using WelteRix.utilities;

namespace WelteRix.musicxmlUtilities
{

    /// <summary>
    /// It converts a MusicXML file to a MIDI file.
    /// </summary>
    public class MusicXMLMidiConversor
    {
        /// <summary>
        /// Gives access to header data (part list, channels, programs, volume, pan, play order,
        /// unpitched instrument notes). It is set by the score constructor and rebuilt on every
        /// musicXMLToMidi call, so it always matches the score being converted there.
        /// </summary>
        private MusicXMLDataReader dataReader;

        /// <summary>
        /// Semitone offsets of the seven natural steps above C (C D E F G A B).
        /// musicXMLPitchToMidiPitch indexes it in the same order as
        /// MusicXMLConstants.musicXMLPitches, and getNaturalNote uses it as the set of natural
        /// pitch classes.
        /// </summary>
        private readonly int[] numbersNote = { 0, 2, 4, 5, 7, 9, 11 };
        /// <summary>
        /// Set at the start of musicXMLToMidi and read by parseSound, which takes score.playSpeed
        /// to scale every tempo it emits.
        /// </summary>
        private scorepartwise score;

        /// <summary>
        /// A crescendo or diminuendo is drawn as eventosCrescendo + 1 expression events (k = 0..12)
        /// and moves the staff's volume by aumentoCrescendo before clamping; for example, 75 rises
        /// to 123.
        /// </summary>
        private const int eventosCrescendo = 12;
        private const int aumentoCrescendo = 48;
        private const int fractionGraceNoteTQN = 16;

        /// <summary>
        /// Trill notes last TQN / factorTrino ticks each. The same fraction caps glissando steps,
        /// and a mordent uses three of these units.
        /// </summary>
        private const int factorTrino = 8;
        /// <summary>
        /// Arpeggiated chord notes are staggered by multiples of min(chord duration, TQN) /
        /// factorArpegio.
        /// </summary>
        private const int factorArpegio = 8;

        /// <summary>
        /// A turn splits min(duration, TQN) into this many slices and plays its four notes in the
        /// last four of them.
        /// </summary>
        private const int grupetoIterations = 5;


        /// <summary>
        /// Number of pitch-bend events emitted across a bent note's duration; the last one always
        /// resets the wheel to centre.
        /// </summary>
        private const int pitchSteps = 8;

        /// <summary>
        /// Codes returned by getStaccato and tested in musicXMLToMidi to shorten a note.
        /// </summary>
        public const int staccato = 1;
        public const int staccatissimo = 2;

        /// <summary>
        /// Codes returned by getAccent; createAccent adds 24 to the base volume for accent and 36
        /// for strongAccent.
        /// </summary>
        public const int accent = 1;
        public const int strongAccent = 2;

        /// <summary>
        /// Signed codes from getMordent: the sign picks the auxiliary note below (mordent) or above
        /// (invertedMordent).
        /// </summary>
        public const int mordent = -1;
        public const int invertedMordent = 1;

        /// <summary>
        /// Signed codes from getArpegio; getArpegiateList sorts pitches descending for a negative
        /// code and ascending otherwise.
        /// </summary>
        public const int arpegioDown = -1;
        public const int arpegioUp = 1;

        /// <summary>
        /// increaseType codes from getTrino and getGrupeto. getIncreaseInScale, getDecreaseInScale
        /// and modifyIncrease read them to choose a plain scale step or one forced natural, sharp
        /// or flat.
        /// </summary>
        public const int increseNormal = 1;
        public const int increseNatural = 2;
        public const int increseSharp = 3;
        public const int increseFlat = 4;

        /// <summary>
        /// Lazily built cache from key fifths (-7..7) to the tonic's semitone offset above C; see
        /// getIncreaseScaleKey.
        /// </summary>
        private Dictionary<int, int> increaseScaleKeySignature;
        
        private readonly MidiUtilities midiutilites = new MidiUtilities();

        /// <summary>
        /// It builds the conversion class.
        /// </summary>
        /// <param name="score">the score object of the music.</param>
        public MusicXMLMidiConversor(scorepartwise score)
        {
            // Builds the reader up front so public helpers such as getIntPitch can look up
            // unpitched notes before any conversion; the parameterless constructor leaves
            // dataReader null until musicXMLToMidi runs.
            dataReader = new MusicXMLDataReader(score);
        }

        /// <summary>
        /// It builds the conversion class.
        /// </summary>
        public MusicXMLMidiConversor()
        {

        }

        /// <summary>
        /// It converts a MusicXMLClass to a MIDIFile Class.
        /// </summary>
        /// <param name="score">the music class that will be converted.</param>
        /// <returns>the MIDIFile.</returns>
        public MIDIFile musicXMLToMidi(scorepartwise score, List<double> durationMeasures, List<direction> tempos, int tempoPercent, int volumeGeneral)
        {
            // Kept in the field so parseSound can read playSpeed while events are built.
            this.score = score;
            // Runs before the reader is built: it sets score.playSpeed and rewrites the metronome
            // per-minute text of each tempo direction from its sound tempo.
            updatePlayBackSpeedAllTempos(score, tempos, tempoPercent);
            dataReader = new MusicXMLDataReader(score);
        
            var midiFile = new MIDIFile();
            // All tick values below are in TQN ticks per quarter note; MusicXML durations are
            // rescaled to this unit by getDivisionEquivalent.
            midiFile.setTimeDivisions(Constants.TQN);
            midiFile.setTrack(new List<MIDITrack>());

            var firstTrack = new MIDITrack();
            firstTrack.setEvent(new List<MIDIEvent>());
            midiFile.getTrack().Add(firstTrack);

            firstTrack.getEvent().Add(midiutilites.createTrackNameEvent(dataReader.getTitle().Value));

            var rights = dataReader.getRights().Value;
            if (rights != null)
            {
                firstTrack.getEvent().Add(midiutilites.createCopyrightEvent(rights));
            }

            // measuresPlayOrder lists measure indexes in playing order, so a measure can appear
            // more than once. tracksToExecute decides, after each part is converted, whether its
            // staff tracks are kept.
            var tracksToExecute = dataReader.getAudibleTracks();
            var measuresPlayOrder = dataReader.getMeasuresPlayOrder();

            for (var curPartNumber = 0; curPartNumber < score.part.Length; curPartNumber++)
            {
                // Per-part conversion state, reset for each part. staves grows from attributes and
                // limits how many staff tracks are output.
                int staves = 1;
                // timeLocal is the start tick of the current non-chord note. durAcum holds that
                // note's duration and is added only when the next non-chord note arrives, so chord
                // notes share one start. timeGlobal sums the durations supplied in
                // durationMeasures.
                var timeLocal = 0L;
                var timeGlobal = 0L;
                var durAcum = 0L;

                // Holds the fifths of the latest key signature; ornament helpers pass it as the
                // key for scale steps.
                var alter2 = 0;

                // Arpeggio state set on the first note of a chord and reused by its chord notes:
                // the sorted pitch list, the chord duration that caps the stagger, and the
                // direction code.
                List<int> arpegiatoActual = null;
                var durArpegiatoActual = (long) Constants.TQN;
                var arpegioType = 0;
                var tremolo = 0;
                var stacato = 0;

                // Parallel lists of open glissandos: glissando number, start pitch and start tick.
                // createGlissando adds an entry on start and removes it on the matching stop.
                var glissandosNumbers = new List<int>();
                var glissandosNotes = new List<byte>();
                var glissandosDurs = new List<long>();

                var xmlPart = dataReader.getPartInHeader(score.part[curPartNumber].id);

                // The reader's channel is one-based; subtracting one gives the zero-based MIDI
                // channel used by every channel event of this part.
                var partMidiChannel = dataReader.getMidiChannel(xmlPart) - 1;
                int grace = 0;
                // Volume to restore with an expression event at the end of the next sounding note.
                // It is -1 when nothing is pending, set by an accent or by a two-value dynamic
                // such as fz.
                int accentOff = -1;

                var increaseTranspose = 0;

                // Two staff tracks always exist so staff indexes 0 and 1 are valid before any
                // attributes element; more are added when staves grows.
                var staffTracks = new List<MIDITrack>();
                staffTracks.Add(new MIDITrack());
                staffTracks[0].setEvent(new List<MIDIEvent>());

                staffTracks.Add(new MIDITrack());
                staffTracks[1].setEvent(new List<MIDIEvent>());


                // Per-staff parallel lists, kept at the same length as staffTracks. crescInitDurs
                // is the start tick of an open wedge (-1 when none), isCrescList gives its
                // direction, and initsVols is the staff's current base volume (starting at 127).
                var crescInitDurs = new List<long>();
                crescInitDurs.Add(-1);
                crescInitDurs.Add(-1);

                var isCrescList = new List<bool>();
                isCrescList.Add(false);
                isCrescList.Add(false);

                var initsVols = new List<byte>();
                initsVols.Add(127);
                initsVols.Add(127);


                var curTrackName = dataReader.getPartName(score.part[curPartNumber].id);
                if (curTrackName != null)
                {
                    staffTracks[0].getEvent().Add(midiutilites.createTrackNameEvent(curTrackName));
                }

                // Bank select and program change are skipped on the percussion channel.
                if (partMidiChannel != MIDIConstants.percussionChannel)
                {
                    // Bank select is written only for bank values up to 128, as bank minus one.
                    if (dataReader.getMidiBank(xmlPart) <= 128)
                    {
                        staffTracks[0].getEvent()
                            .Add(midiutilites.createBankSelectEvent(dataReader.getMidiBank(xmlPart) - 1,
                                partMidiChannel));
                    }

                    // Programs are one-based in the reader; Math.Max maps 0 or less to program 1,
                    // so the byte sent is never negative, e.g. 1 → 0 and 25 → 24.
                    var bankEv = new MIDIEventChannel(MIDIConstants.ChannelEventProgramChange, (byte) partMidiChannel,
                        (byte) (Math.Max(dataReader.getMidiProgram(xmlPart), 1) - 1), null);
                    bankEv.setDeltaTime(0);
                    staffTracks[0].getEvent().Add(bankEv);
                }

                var midiVolume = MusicXMLVolumeTomidiVolume(dataReader.getVolume(xmlPart));

                // Scales the part's MIDI volume by the caller's percentage, e.g. a part volume of
                // 100 with volumeGeneral 80 gives 80.
                var volumeRate = (int) (midiVolume * volumeGeneral / 100f);

                var volumeEv = midiutilites.createVolumeEvent(volumeRate, partMidiChannel);
                staffTracks[0].getEvent().Add(volumeEv);

                // Volume and pan are sent at tick 0 of the first staff track only, since the
                // channel is shared by all staves of the part.
                var midiPan = MusicXMLPanTomidiPan(dataReader.getPan(xmlPart));
                var panMidiEv = midiutilites.createPanEvent(midiPan, partMidiChannel);
                staffTracks[0].getEvent().Add(panMidiEv);
                // Current MusicXML divisions per quarter note. An attributes element replaces it,
                // and every duration in the part is divided by it when converted to ticks.
                var tqn = (double) Constants.TQN;
                // Toggled by "pizz." and "arco" direction words; while set, note durations shrink
                // to 30 percent.
                var pizzicato = false;
                foreach (var curMeasureNumber in measuresPlayOrder)
                {
                    // Play-order indexes past this part's last measure end the part's conversion,
                    // not just skip that entry.
                    if (curMeasureNumber >= score.part[curPartNumber].measure.Length)
                        break;

                    var curMeasure = score.part[curPartNumber].measure[curMeasureNumber];
                    if (curMeasure.Items == null) continue;


                    for (var curPosition = 0; curPosition < curMeasure.Items.Length; curPosition++)
                    {
                        var xmlObj = curMeasure.Items[curPosition];


                        if (xmlObj.GetType() == typeof(note))
                        {
                            var note1 = (note) xmlObj;

                            // Staff numbers are one-based in MusicXML and index staffTracks here.
                            var curStaff = note1.getStaffN() - 1;

                            var durNum = (long) 0;
                            // Converts the note's duration from divisions to ticks, e.g. 1
                            // division with divisions = 2 gives TQN / 2. A note with no duration,
                            // such as a grace note, gets 0.
                            if (note1.getDuration() != null)
                                durNum = (long) getDivisionEquivalent((double) note1.getDuration(), tqn);

                            // Only a non-chord note advances time. It adds the previous note's
                            // duration and stores its own, and it reads tremolo, staccato and
                            // arpeggio settings that the following chord notes reuse.
                            if (!note1.hasChord())
                            {
                                timeLocal = timeLocal + durAcum;

                                durAcum = durNum;

                                tremolo = getTremolo(note1);
                                stacato = getStaccato(note1);
                                arpegioType = getArpegio(note1);
                                // The arpeggio list covers notes from this position onward, so
                                // each chord note later finds its rank by pitch.
                                if (arpegioType != 0)
                                {
                                    durArpegiatoActual = durNum;
                                    arpegiatoActual = getArpegiateList(curMeasure, curPosition, curPartNumber, arpegioType);
                                }

                                // An up-bow mark rebuilds the list as a downward arpeggio even
                                // without an arpeggiate element, and it keeps the
                                // durArpegiatoActual of the last arpeggio.
                                if (hasArcoArriba(note1))
                                {
                                    arpegioType = arpegioDown;
                                    arpegiatoActual = getArpegiateList(curMeasure, curPosition, curPartNumber, arpegioType);
                                }
                            }

                            if (!note1.isRest())
                            {
                                // The reader pitch plus the latest chromatic transpose; arpeggio
                                // lookups subtract the transpose again because getArpegiateList
                                // stores untransposed pitches.
                                var notePitch = getIntPitch(note1, curPartNumber) + increaseTranspose;

                                var alter = 0;
                                if (note1.getPitch() != null && !note1.getPitch().isAlterNull())
                                    alter = (int) note1.getPitch().alter;

                           
                                string lyrics;

                                // A grace note moves time forward past the pending duration and
                                // sounds for 30 ticks from there. grace stays at 30 so the next
                                // normal note's note-on is delayed by that amount.
                                if (note1.isGraceNote())
                                {
                                    timeLocal = timeLocal + durAcum;
                                    durAcum = 0;
                                    grace = 30;
                                    createGraceNote(notePitch, partMidiChannel, timeLocal, grace, staffTracks,
                                        curStaff);
                                }

                                else
                                {
                                    // The grace delay is dropped when the main note is not longer
                                    // than it.
                                    if (grace >= durNum)
                                    {
                                        grace = 0;
                                    }

                                    var durEspGracia = grace;
                                    grace = 0;

                                    // duracion de staccato
                                    if (stacato > 0)
                                    {
                                        // Staccato halves the sounding length and staccatissimo
                                        // keeps about a quarter, e.g. 480 ticks → 240 or 240 − 120
                                        // = 120; the note still occupies its full duration in
                                        // time.
                                        if (stacato == staccato) //staccato
                                            durNum /= 2;
                                        if (stacato == staccatissimo) //staccatissimo
                                            durNum = durNum / 2 - durNum / 4;
                                    }

                                    // arpegio
                                    if (arpegioType != 0)
                                        if (arpegiatoActual != null)
                                            durEspGracia = arpegiatoActual.IndexOf(notePitch - increaseTranspose) * Convert.ToInt32(Math.Min(durArpegiatoActual, Constants.TQN) / factorArpegio);

                                    // For an arpeggio, durEspGracia was just set to the note's
                                    // rank in the sorted list times the stagger unit, e.g. rank 2
                                    // with a chord of at least TQN gives 2 × TQN / 8. A start
                                    // offset at or beyond the note's end is pulled back to 60
                                    // ticks before the end, and any negative result (including a
                                    // pitch missing from the list, whose rank is -1) becomes 0.
                                    if (durEspGracia >= durNum)
                                        durEspGracia = (int) (durNum - 60);
                                    if (durEspGracia < 0)
                                        durEspGracia = 0;

                                    // Applied after the staccato cut, so both shorten together,
                                    // e.g. 480 → 240 → 72.
                                    if (pizzicato)
                                        durNum = durNum * 30 / 100;

                                    // Both events carry full velocity. The note-off lands one tick
                                    // before timeLocal + durNum, the point where a following note
                                    // at the same tick would start.
                                    var noteOnEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOn, (byte) partMidiChannel,
                                        (byte) notePitch, (byte) 127);
                                    noteOnEv.setDeltaTime(timeLocal + durEspGracia);
                                    var noteOffEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOff, (byte) partMidiChannel,
                                        (byte) notePitch, (byte) 127);
                                    noteOffEv.setDeltaTime(timeLocal + durNum - 1);

                                    var trino = getTrino(note1); //trino

                                    glissando glissandoNote = getNoteGlissando(note1);

                                    // A trilled note gets no plain events because createTrino
                                    // supplies every note of the trill. A glissando start note
                                    // gets none either, since its sound comes from the run written
                                    // at the glissando stop.
                                    if (trino == 0)
                                    {
                                        if (glissandoNote == null || glissandoNote.type.Equals(startstop.stop))
                                        {
                                            // Ties join notes into one sound: a note ending a tie
                                            // adds no note-on and a note starting a tie adds no
                                            // note-off. A middle note with both adds neither, so
                                            // only the first note-on and last note-off remain.
                                            if (!containsTied(note1, startstop.stop))
                                            {
                                                staffTracks[curStaff].getEvent().Add(noteOnEv); //NOTE
                                            }

                                            if (!containsTied(note1, startstop.start))
                                            {
                                                staffTracks[curStaff].getEvent().Add(noteOffEv); //NOTE
                                            }
                                        }
                                    }

                                    // duracion de tremolo

                                    if (tremolo > 0)
                                        createTremolo(Constants.TQN, tremolo, timeLocal, durNum, curStaff,
                                            partMidiChannel, notePitch, staffTracks);

                                    // Ornaments are added on top of the note events above; the
                                    // turn, mordent and trill helpers all use alter2 as the key's
                                    // fifths.
                                    var grupetoIncrease = getGrupeto(note1);
                                    if (grupetoIncrease != null)
                                    {
                                        createGrupeto(notePitch, alter, alter2, durNum, Constants.TQN,
                                            partMidiChannel, timeLocal, staffTracks, curStaff, grupetoIncrease);
                                    }

                                    // This local shadows the mordent field and holds -1, 1 or 0
                                    // from getMordent.
                                    var mordent = getMordent(note1);
                                    if (mordent != 0)
                                    {
                                        createMordent(Constants.TQN, curStaff, staffTracks, durNum, timeLocal, notePitch,
                                            alter,
                                            alter2, partMidiChannel, mordent);
                                    }

                                    // createTrino writes all of the trilled note's on and off
                                    // events, replacing the plain pair skipped above.
                                    if (trino != 0)
                                    {
                                        createTrino(Constants.TQN, trino, curStaff, staffTracks, durNum, timeLocal,
                                            notePitch,
                                            alter, alter2, partMidiChannel);
                                    }

                                    // The bend amount lies in [-1, 1] and is spread as pitchSteps
                                    // events over the note's shortened duration.
                                    var pitchBendValue = getPitchBend(note1);
                                    if (pitchBendValue != 0)
                                    {
                                        createPitch(pitchBendValue, timeLocal, durNum, curStaff, staffTracks,
                                            partMidiChannel);
                                    }

                                    // Every note with a glissando element reaches createGlissando,
                                    // which opens a run on start and renders it on stop using the
                                    // tick stored at the start.
                                    if (glissandoNote != null && glissandoNote.GetType() != null)
                                        createGlissando(glissandosNumbers, glissandosNotes, glissandosDurs,
                                            notePitch, staffTracks, curStaff, glissandoNote.type, timeLocal,
                                            alter2, Constants.TQN, partMidiChannel, glissandoNote.getNumberInt());

                                    // Vibrato is only reported for the two other-technical texts
                                    // getVibrato accepts; it turns modulation on at the note start
                                    // and off at its end.
                                    var vibrato = getVibrato(note1);
                                    if (vibrato != null)
                                    {
                                        createVibrato(vibrato, timeLocal, durNum, curStaff, partMidiChannel, staffTracks);
                                    }



                                    // Aplica accent
                                    {
                                        // An accent raises the expression controller at the note
                                        // start and schedules a return to the staff's current base
                                        // volume.
                                        var accent = getAccent(note1);
                                        if (accent > 0)
                                        {
                                            createAccent(curStaff, accent, initsVols, timeLocal, partMidiChannel,
                                                staffTracks);
                                            accentOff = initsVols[curStaff];
                                        }

                                        // Any pending restore, from this accent or from an earlier
                                        // fz/sf-style dynamic, is written at the end of this note
                                        // and then cleared. Rests and grace notes never consume
                                        // it.
                                        if (accentOff >= 0)
                                        {
                                            var accentEnd = new MIDIEventChannel(MIDIConstants.ChannelEventController, (byte) partMidiChannel,
                                                MIDIConstants.MSBExpressionController, (byte) accentOff);
                                            accentEnd.setDeltaTime(timeLocal + durNum);
                                            staffTracks[curStaff].getEvent().Add(accentEnd);
                                            accentOff = -1;
                                        }

                                    } // Calcula accent

                                    
                                }

                                // Lyrics are attached to every non-rest note, including grace
                                // notes, at the note's start tick; empty text adds nothing.
                                lyrics = getNoteLyrics(note1); //lyric
                                if (lyrics.Length > 0)
                                {
                                    var lyricsEv = midiutilites.createLyricsEvent(lyrics);
                                    lyricsEv.setDeltaTime(timeLocal);
                                    staffTracks[curStaff].getEvent().Add(lyricsEv);
                                }



                            }


                        } else
                        {
                            // Non-note elements are timed at the end of the current note, where
                            // MusicXML places them.
                            var eventTime = timeLocal + durAcum;
                            if (xmlObj.GetType() == typeof(backup))
                            {
                                var backup = (backup) xmlObj;
                                // MusicXML backups and forwards are relative to the end of the
                                // last note. timeLocal is moved while durAcum stays pending, so
                                // the next non-chord note lands at timeLocal + durAcum − backup,
                                // e.g. back to the measure start for a second voice.
                                timeLocal -= (long) getDivisionEquivalent((double) backup.duration, tqn);
                            }

                            if (xmlObj.GetType() == typeof(forward))
                            {
                                var forward = (forward) xmlObj;
                                timeLocal += (long) getDivisionEquivalent((double) forward.duration, tqn);
                            }

                            if (xmlObj.GetType() == typeof(attributes))
                            {
                                var attributes = (attributes) xmlObj;

                                //increase transpose
                                if (attributes.transpose != null)
                                {
                                    var transposes = attributes.transpose;
                                    // Only the last transpose element's chromatic value is kept,
                                    // and it replaces the previous value rather than adding to it.
                                    foreach (var transpose in transposes)
                                    {
                                        increaseTranspose = (int) transpose.chromatic;
                                    }
                                }

                                //staves
                                if (attributes.getStaves() != null)
                                    staves = (int) attributes.getStaves();
                                // Grows staffTracks and its three parallel lists together so every
                                // staff index used later is valid. The lists never shrink when
                                // staves decreases.
                                for (var s = staffTracks.Count; s < staves; s++)
                                {
                                    staffTracks.Add(new MIDITrack());
                                    staffTracks[s].setEvent(new List<MIDIEvent>());
                                    crescInitDurs.Add(-1);
                                    isCrescList.Add(false);
                                    initsVols.Add(127);
                                }


                                //divisions
                                if (!attributes.isNullDivisions())
                                    tqn = (int) attributes.divisions;

                                //time ignature
                                var cur_time = attributes.time;
                                // Time signatures are written only while converting the first
                                // part, so parts sharing the same meter do not duplicate them on
                                // the first track.
                                if (cur_time != null && cur_time.Length > 0)
                                {
                                    var curTime = cur_time[0];
                                    if (curPartNumber == 0)
                                    {
                                        var timeEv = MusicXMLTimeToMidiTime(curTime);
                                        timeEv.setDeltaTime(eventTime);
                                        firstTrack.getEvent().Add(timeEv);

                                    }
                                }

                                // key
                                var key_ = attributes.key;
                                if (key_ != null && key_.Length > 0)
                                {
                                    var curKey = key_[0];

                                    var keyEv = MusicXMLKeyToMidiKey(curKey);

                                    // The key's fifths also become alter2, the key used by later
                                    // ornament scale steps in this part, whichever staff the key
                                    // applies to.
                                    var alter = curKey.getFifthsInt();

                                    var track = curKey.getNumberInt() - 1;
                                    alter2 = alter;
                                    // The key event goes to the staff named by the key's number
                                    // attribute, converted to a zero-based index; numbers past the
                                    // current staff count are not written.
                                    if (keyEv != null && track < staffTracks.Count)
                                    {
                                        keyEv.setDeltaTime(eventTime);
                                        staffTracks[track].getEvent().Add(keyEv);
                                    }
                                }
                            }

                            if (xmlObj.GetType() == typeof(direction))
                            {
                                var dirObj = (direction) xmlObj;
                                // setea tempo
                                if (dirObj.sound != null)
                                {
                                    // Tempo changes always go to the first track at eventTime,
                                    // scaled by playSpeed in parseSound.
                                    parseSound(dirObj.sound, firstTrack, eventTime);
                                }

                                if (dirObj.directiontype != null)
                                {
                                    // The direction's staff selects which staff track and which
                                    // per-staff volume state its dynamics, pedals and wedges use.
                                    var curStaff = dirObj.getStaffN() - 1;
                                    foreach (var dirType in dirObj.directiontype)
                                    {

                                        if (dirType.Items != null)
                                        {
                                            // Text collects all words items of one direction-type.
                                            // The pizzicato test compares the whole collected
                                            // string, so it matches only when the text so far is
                                            // exactly "pizz." or "arco".
                                            var words = "";
                                            for (var j = 0; j < dirType.ItemsElementName.Length; j++)
                                            {
                                                if (dirType.ItemsElementName[j] == ItemsChoiceType7.dynamics)
                                                {
                                                    // Indica una acentuacion
                                                    var curDynamics = (dynamics) dirType.Items[j];
                                                    foreach (var curDynamic in curDynamics.ItemsElementName)
                                                    {
                                                        // Each dynamic mark is rendered in order, and the
                                                        // last one's return value replaces accentOff. Plain
                                                        // levels return -1, while fz, sf and similar return
                                                        // the volume to restore after the next note.
                                                        var volAcentuation = musicXMLAcentuationToMidiAcentuation(curDynamic);
                                                        accentOff = createAcentuation(volAcentuation, crescInitDurs,
                                                            curStaff, eventTime, partMidiChannel, initsVols,
                                                            staffTracks, curDynamic);
                                                    }
                                                }

                                                if (dirType.ItemsElementName[j] == ItemsChoiceType7.pedal)
                                                {
                                                    // indica algun pedal
                                                    var pedal = (pedal) dirType.Items[j];
                                                    // The pedal is written on the direction's staff
                                                    // track but on the part's channel.
                                                    createPedal(pedal.type, eventTime, curStaff, staffTracks, partMidiChannel);
                                                }

                                                if (dirType.ItemsElementName[j] == ItemsChoiceType7.wedge)
                                                {
                                                    var wedge = (wedge) dirType.Items[j];
                                                    // Indica si el volumen aumenta o disminuye 
                                                    if (wedge.type.Equals(wedgetype.crescendo))
                                                    {
                                                        // A wedge start only records where and in which
                                                        // direction the ramp begins; the events are written
                                                        // when its stop arrives.
                                                        crescInitDurs[curStaff] = eventTime;
                                                        isCrescList[curStaff] = true;
                                                    }

                                                    if (wedge.type.Equals(wedgetype.diminuendo))
                                                    {
                                                        crescInitDurs[curStaff] = eventTime;
                                                        isCrescList[curStaff] = false;
                                                    }

                                                    // A stop without an open wedge writes nothing and
                                                    // only resets the start tick to -1.
                                                    if (wedge.type.Equals(wedgetype.stop))
                                                        createCrescendo(curStaff, crescInitDurs, initsVols,
                                                            isCrescList, staffTracks, partMidiChannel, eventTime);
                                                }

                                                if (dirType.ItemsElementName[j] == ItemsChoiceType7.words)
                                                {
                                                    var words2 = (formattedtext) dirType.Items[j];
                                                    words += words2.Value;

                                                    // The flag persists across measures until the
                                                    // opposite word appears.
                                                    if (words.Equals("pizz."))
                                                        pizzicato = true;
                                                    else if (words.Equals("arco"))
                                                        pizzicato = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }


                            if (xmlObj.GetType() == typeof(sound))
                            {
                                var sound = (sound) xmlObj;
                                parseSound(sound, firstTrack, eventTime);
                            }

                        }


                        // After the last item of a measure, the pending note duration is added. If
                        // the caller supplied measure durations, time then jumps to the running
                        // sum of those durations, so measure starts follow that list rather than
                        // the notes' own durations.
                        if (curPosition == curMeasure.Items.Length - 1)
                        {
                            timeLocal += durAcum;
                            durAcum = 0;

                            // Indexed by measure number rather than by play position, so a
                            // repeated measure adds its listed duration again each time it is
                            // played.
                            if (durationMeasures != null && curMeasureNumber < durationMeasures.Count)
                            {
                                timeGlobal += (long)durationMeasures[curMeasureNumber];
                                timeLocal = timeGlobal;
                            }
                        }
                    }
                }

                // The part's events carry absolute tick positions until now; each kept staff list
                // goes through calculateEventDurations, and staff tracks left empty are not added
                // to the file.
                if (tracksToExecute.Contains(xmlPart.id))
                {
                    for (var i = 0; i < staffTracks.Count && i < staves; i++)
                    {
                        midiutilites.calculateEventDurations(staffTracks[i].getEvent());
                        if (staffTracks[i].getEvent().Count > 0)
                            midiFile.getTrack().Add(staffTracks[i]);
                    }
                }
            }

            // The shared first track is processed last, after every part has added its tempo and
            // time-signature events.
            midiutilites.calculateEventDurations(firstTrack.getEvent());

            return midiFile;

        }

        /// <summary>
        /// Stores the chosen playback speed on the score and writes each tempo direction's sound
        /// tempo into its metronome as per-minute text. An existing per-minute item is replaced,
        /// otherwise one is appended; directions whose sound has no tempo are left unchanged.
        /// </summary>
        public void updatePlayBackSpeedAllTempos(scorepartwise score, List<direction> tempos, int newPlaySpeed)
        {
            if (score != null)
            {
                score.playSpeed = newPlaySpeed;
                for (var it = 0; it < tempos.Count; it++)
                {
                    if (tempos[it].directiontype != null)
                        foreach (var dirType in tempos[it].directiontype)
                            foreach (var item in dirType.Items)
                                if (item.GetType() == typeof(metronome))
                                {
                                    var perMinute_ = new perminute();
                                    if (!tempos[it].sound.isNullTempo())
                                    {
                                        // The text comes from sound.tempo as stored, not scaled by
                                        // newPlaySpeed; scaling happens later through
                                        // getTempoValue.
                                        perMinute_.Value = "" + tempos[it].sound.tempo;
                                        var metronome = (metronome) item;
                                        var newMetItems = new List<object>(metronome.Items);
                                        var containsPerMinute = false;
                                        for (var k = 0; k < newMetItems.Count; k++)
                                            if (newMetItems[k].GetType() == typeof(perminute))
                                            {
                                                newMetItems[k] = perMinute_;
                                                containsPerMinute = true;
                                            }

                                        if (!containsPerMinute)
                                            newMetItems.Add(perMinute_);
                                        // The metronome's item array is replaced, not edited in
                                        // place, because the list copy is where items were swapped
                                        // or added.
                                        metronome.Items = newMetItems.ToArray();
                                    }
                                }
                }
            }
        }

        /// <summary>
        /// Returns the tremolo's text value parsed as an integer (the MusicXML count of tremolo
        /// strokes), or 0 when there is no tremolo or no value.
        /// </summary>
        private int getTremolo(note note)
        {
            var tremolo =  findInOrnaments(note, ItemsChoiceType2.tremolo) as tremolo;
            if (tremolo != null && tremolo.Value != null)
                return Int32.Parse(tremolo.Value);

            return 0;
        }
        /// <summary>
        /// Staccato is checked first, so a note marked with both gets the staccato code.
        /// </summary>
        private int getStaccato(note note)
        {
            var staccato = findInArticulations(note, ItemsChoiceType4.staccato);
            if (staccato != null)
                return MusicXMLMidiConversor.staccato;

            staccato = findInArticulations(note, ItemsChoiceType4.staccatissimo);
            if (staccato != null)
                return staccatissimo;
            return 0;
        }

        /// <summary>
        /// An arpeggiate element whose direction is down gives arpegioDown, and any other direction
        /// gives arpegioUp; 0 means no arpeggiate element.
        /// </summary>
        private int getArpegio(note note1)
        {
            var arpegio = (arpeggiate) findInNotations(note1, typeof(arpeggiate));
            if (arpegio != null)
            {
                if (arpegio.direction.Equals(updown.down))
                    return arpegioDown;
                return arpegioUp;
            }

            return 0;
        }

        /// <summary>
        /// True when the note's technical container holds an up-bow mark, which musicXMLToMidi
        /// renders as a downward arpeggio.
        /// </summary>
        private bool hasArcoArriba(note note)
        {
            var arco = findInTechnicals(note, ItemsChoiceType3.upbow);
            if (arco != null)
                return true;
            return false;
        }

        /// <summary>
        /// Returns 0 without a trill mark, otherwise an increaseType. The first accidental mark
        /// that is natural, sharp or flat decides it; with none, the result is increseNormal (1).
        /// </summary>
        private int getTrino(note note)
        {
            var trill = findInOrnaments(note, ItemsChoiceType2.trillmark);
            if (trill != null)
            {
                var ornaments = (ornaments) findInNotations(note, typeof(ornaments));
                if (ornaments.accidentalmark != null)
                    foreach (var accidentalmark in ornaments.accidentalmark)
                    {
                        if (accidentalmark.Value.Equals(accidentalvalue.natural))
                            return increseNatural;
                        if (accidentalmark.Value.Equals(accidentalvalue.sharp))
                            return increseSharp;
                        if (accidentalmark.Value.Equals(accidentalvalue.flat))
                            return increseFlat;
                    }
                return increseNormal;
            }

            return 0;
        }

        /// <summary>
        /// Returns the first glissando element in the note's notations, or null.
        /// </summary>
        private glissando getNoteGlissando(note note1)
        {
            return (glissando) findInNotations(note1, typeof(glissando));
        }

        /// <summary>
        /// True when any tie child of the note has the given type; a note with both start and stop
        /// matches either query.
        /// </summary>
        private bool containsTied(note note1, startstop tieType)
        {
            if (note1.ItemsElementName != null)
                foreach (var noteChildren in note1.Items)
                    if (noteChildren.GetType() == typeof(tie))
                    {
                        var tie = (tie) noteChildren;
                        if (tie.type.Equals(tieType))
                            return true;
                    }

            return false;
        }

        /// <summary>
        /// Returns null without a turn. Otherwise x is the step above and y the step below as
        /// increaseType codes, both negated for an inverted turn. The first accidental mark sets x
        /// and the second sets y, e.g. an inverted turn with one sharp gives (-3, -1).
        /// </summary>
        private PointF getGrupeto(note note1)
        {
            var turnHorizontal = (horizontalturn) findInOrnaments(note1, ItemsChoiceType2.turn);
            var invertedTurn = (horizontalturn) findInOrnaments(note1, ItemsChoiceType2.invertedturn);

            if (turnHorizontal != null || invertedTurn != null)
            {
                var ornaments = (ornaments) findInNotations(note1, typeof(ornaments));

                var factor = increseNormal; //normal
                if (invertedTurn != null) factor = -increseNormal;

                var turnIntervals = new PointF(increseNormal * factor, increseNormal * factor);

                var accidentalCount = 0;
                if (ornaments.accidentalmark != null)
                    foreach (var accidentalmark in ornaments.accidentalmark)
                    {
                        var aux = 0;
                        if (accidentalmark.Value.Equals(accidentalvalue.natural)) //natural
                            aux = increseNatural;
                        if (accidentalmark.Value.Equals(accidentalvalue.sharp)) //sharp
                            aux = increseSharp;
                        if (accidentalmark.Value.Equals(accidentalvalue.flat)) //flat
                            aux = increseFlat;
                        if (accidentalCount == 0)
                            turnIntervals.x = aux * factor; //escalon anterior
                        else
                            turnIntervals.y = aux * factor; //escalon posterior

                        accidentalCount++;
                    }

                return turnIntervals;
            }

            return null;
        }
        /// <summary>
        /// A mordent mark wins over an inverted mordent on the same note; 0 means neither.
        /// </summary>
        private int getMordent(note note1)
        {
            var mordant = findInOrnaments(note1, ItemsChoiceType2.mordent);
            var invertedMordant = findInOrnaments(note1, ItemsChoiceType2.invertedmordent);
            if (mordant != null)
                return mordent;
            else if (invertedMordant != null )
                return invertedMordent;

            return 0;
        }

        /// <summary>
        /// A bend's alter is clamped to [-1, 1], e.g. 2 → 1 and -0.5 stays -0.5. Without a bend, a
        /// doit or a scoop both give a full upward bend of 1.
        /// </summary>
        private double getPitchBend(note note1)
        {
            var bend = (bend) findInTechnicals(note1, ItemsChoiceType3.bend);
            if (bend != null)
                if (bend.bendalter < -1)
                    return -1;
                else if (bend.bendalter > 1)
                    return 1;
                else
                    return (double) bend.bendalter;

            if (findInArticulations(note1, ItemsChoiceType4.doit) != null)
                return 1;
            if (findInArticulations(note1, ItemsChoiceType4.scoop) != null)
                return 1;

            return 0;
        }

        /// <summary>
        /// An accent mark is checked before a strong accent, so a note with both gets the smaller
        /// boost.
        /// </summary>
        private int getAccent(note note1)
        {
            var accent = findInArticulations(note1, ItemsChoiceType4.accent);
            if (accent != null)
                return MusicXMLMidiConversor.accent;
            var strongAccent = findInArticulations(note1, ItemsChoiceType4.strongaccent);
            if (strongAccent != null)
                return MusicXMLMidiConversor.strongAccent;
            return 0;
        }

        /// <summary>
        /// Returns the other-technical text only when it equals one of the two vibrato constants;
        /// any other text gives null.
        /// </summary>
        private string getVibrato(note note1)
        {
            var vibrato = (placementtext) findInTechnicals(note1, ItemsChoiceType3.othertechnical);
            if (vibrato != null)
                if (vibrato.Value != null)
                    if (vibrato.Value.Equals(MusicXMLConstants.vibrato) || vibrato.Value.Equals(MusicXMLConstants.wideVibrato))
                        return vibrato.Value;

            return null;
        }

        /// <summary>
        /// Joins the text elements of every lyric on the note, across all verses and in document
        /// order, so two verses "la" and "lo" give "lalo".
        /// </summary>
        private string getNoteLyrics(note note1)
        {
            var lyrics = "";
            if (note1.lyric != null)
                foreach (var lyric in note1.lyric)
                    if (lyric.Items != null)
                        for (var k = 0; k < lyric.Items.Length; k++)
                            if (lyric.ItemsElementName[k] == ItemsChoiceType6.text)
                            {
                                var val = (textelementdata) lyric.Items[k];
                                lyrics += val.Value;
                            }

            return lyrics;
        }

        /// <summary>
        /// Looks only inside the first technical container found in the notations and returns the
        /// first item tagged with the requested element name.
        /// </summary>
        private object findInTechnicals(note note1, ItemsChoiceType3 classToFind)
        {

            var technicalContainer = (technical)findInNotations(note1, typeof(technical));
            if (technicalContainer != null)
                for (var k = 0; k < technicalContainer.ItemsElementName.Length; k++)
                    if (technicalContainer.ItemsElementName[k] == classToFind)
                        return technicalContainer.Items[k];
            return null;
        }

        /// <summary>
        /// Same search over the first ornaments container; a container with no items yields null.
        /// </summary>
        private object findInOrnaments(note note1, ItemsChoiceType2 classToFind)
        {

            var ornamentsContainer = (ornaments)findInNotations(note1, typeof(ornaments));
            if (ornamentsContainer != null && ornamentsContainer.Items != null)
                for (var k = 0; k < ornamentsContainer.ItemsElementName.Length; k++)
                    if (ornamentsContainer.ItemsElementName[k] == classToFind)
                        return ornamentsContainer.Items[k];

            return null;
        }

        /// <summary>
        /// Returns the matched element name itself, so callers only test it for null to learn
        /// whether the articulation is present.
        /// </summary>
        private ItemsChoiceType4? findInArticulations(note note1, ItemsChoiceType4 classToFind)
        {
            var articulationsContainer = (articulations)findInNotations(note1, typeof(articulations));
           
            if (articulationsContainer != null)
                for (var k = 0; k < articulationsContainer.ItemsElementName.Length; k++)
                    if (articulationsContainer.ItemsElementName[k] == classToFind)
                        return articulationsContainer.ItemsElementName[k];
            return null;
        }


        /// <summary>
        /// Searches every notations entry in order and returns the first item whose runtime type is
        /// exactly the requested type.
        /// </summary>
        private object findInNotations(note note1, Type classToFind)
        {
            if (note1.notations != null)
                foreach (var notation in note1.notations)
                    if (notation.Items != null)
                        foreach (var containerNotations in notation.Items)
                            if (containerNotations.GetType() == classToFind)
                                return containerNotations;

            return null;
        }

        /// <summary>
        /// The tempo is scaled by the score's playSpeed through getTempoValue and written at
        /// durActual; a sound without a tempo adds nothing.
        /// </summary>
        private void parseSound(sound sound, MIDITrack firstTrack1, long durActual)
        {
            if (sound != null && !sound.isNullTempo())
            {
                var tempoEv = MusicXMLTempoToMidiTempo((double) sound.getTempoValue(score.playSpeed));
                tempoEv.setDeltaTime(durActual);
                firstTrack1.getEvent().Add(tempoEv);
            }
        }

        /// <summary>
        /// Rescales a duration from the current divisions to TQN ticks, e.g. 3 with divisions 2
        /// gives 1.5 × TQN. Callers cast the result to long, dropping any fraction.
        /// </summary>
        private double getDivisionEquivalent(double divisionsToConvert, double divisionsActual)
        {
            return divisionsToConvert * Constants.TQN / divisionsActual;
        }

        /// <summary>
        /// Measure length in the given divisions: beats × divisions × 4 / beat type, e.g. 3/4 gives
        /// 3 × divisions and 6/8 also gives 3 × divisions. Without both values it falls back to
        /// TQN.
        /// </summary>
        public double calcularDuracionCompas(time time, double divisions)
        {
            if (time.beats != null && time.beats.Length != 0 && time.beatType != null && time.beatType.Length != 0)
                return double.Parse(time.beats[0]) * divisions * 4 / double.Parse(time.beatType[0]);
            return Constants.TQN;
        }

        /// <summary>
        /// Collects the reader pitch of every note from curPos up to getFinalIndex, without
        /// transpose, and sorts them ascending, or descending for a negative code. Rests and other
        /// non-pitched notes contribute 0, and duplicate pitches share the rank of their first copy
        /// in IndexOf.
        /// </summary>
        private List<int> getArpegiateList(scorepartwisePartMeasure curMeasure, int curPos, int track, int arpegio)
        {
            var lastArpMeasure = getFinalIndex(curMeasure, curPos);

            var list = new List<int>();
            for (var m = curPos; m < lastArpMeasure; m++)
            {
                var xmlObj = curMeasure.Items[m];
                if (xmlObj.GetType() == typeof(note))
                {
                    var note1 = (note) xmlObj;
                    var curPitch = getIntPitch(note1, track);

                    list.Add(curPitch);
                }
            }

            if (arpegio < 0)
            {
                list.Sort();
                list.Reverse();
            }
            else
            {
                list.Sort();
            }

            return list;
        }

        /// <summary>
        /// Scans from initialIndex and returns one past the latest grace note once a chord-flagged
        /// grace note follows it. For items [note, grace, chord grace] scanned from 0, it returns
        /// 2; with no such pair it returns the measure's item count.
        /// </summary>
        public int getFinalIndex(scorepartwisePartMeasure curMeasure, int initialIndex)
        {
            var posFirstGrace = -1;
            for (var m = initialIndex; m < curMeasure.Items.Length; m++)
            {
                if (curMeasure.Items[m].GetType() == typeof(note))
                {
                    var note = (note)curMeasure.Items[m];
                    if (note != null)
                    {
                        if (note.isGraceNote())
                        {
                            if (note.hasChord() && posFirstGrace != -1)
                            {
                                return posFirstGrace + 1;
                            }

                            posFirstGrace = m;

                        }
                    }

                }
            }

            return curMeasure.Items.Length;
        }

        /// <summary>
        /// Crea gracenotes
        /// </summary>
        private void createGraceNote(int pitch, int channel, long duracionAcumulada, long durGraceToSend,
            List<MIDITrack> staffTracks, int curStaff)
        {
            // The note-off reuses the note-on's pitch byte and is placed durGraceToSend ticks
            // after the start; musicXMLToMidi passes 30.
            var noteOnEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOn, (byte) channel, (byte) pitch, (byte) 127);
            noteOnEv.setDeltaTime(duracionAcumulada);
            var noteOffEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOff, (byte) channel, (byte) noteOnEv.getParameter1(), (byte) 127);
            noteOffEv.setDeltaTime(duracionAcumulada + durGraceToSend);

            staffTracks[curStaff].getEvent().Add(noteOnEv);
            staffTracks[curStaff].getEvent().Add(noteOffEv);
        }

        /// <summary>
        /// Crea grupeto
        /// </summary>
        private void createGrupeto(int pitch, int alter, int fifths, long duration, int TQN, int channel,
            long duracionAcumulada, List<MIDITrack> staffTracks, int curStaff, PointF grupetoIncrease)
        {
            //calcular escala incremental
            var incrementUpper = getIncreaseInScale(pitch, fifths, Math.Abs((int) grupetoIncrease.x)) *
                                 Math.Sign(grupetoIncrease.x);
            var incrementLower = getDecreaseInScale(pitch, fifths, Math.Abs((int) grupetoIncrease.y)) *
                                 Math.Sign(grupetoIncrease.y);


            // The turn uses min(duration, TQN) split into five slices, and resDur is the leftover
            // time before it. For duration 2 × TQN, with TQN divisible by five, resDur is TQN, and
            // the four turn notes fill the last quarter note, ending exactly at the note's end.
            var fracDur = (Math.Min((int) duration, TQN) / grupetoIterations);

            var resDur = (int) (duration - (fracDur * grupetoIterations));
            var inc = 0;

            // Steps i = 1..4 play the upper neighbour, the main note, the lower neighbour and the
            // main note, each one slice long. For an inverted turn the signs of the increments
            // flip, so the order becomes lower, main, upper, main.
            for (var i = 1; i < grupetoIterations; i++)
            {
                if (i == 1)
                    inc = incrementUpper;
                if (i == 2)
                    inc = 0;
                if (i == 3)
                    inc = -incrementLower;
                if (i == 4)
                    inc = 0;

                //note on
                var noteOnEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOn, (byte) channel, (byte) pitch, (byte) 127);
                noteOnEv.setParameter1((byte) (noteOnEv.getParameter1() + inc));
                noteOnEv.setDeltaTime(duracionAcumulada + resDur + fracDur * i);

                staffTracks[curStaff].getEvent().Add(noteOnEv);

                //note of
                var noteOffEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOff, (byte) channel, (byte) pitch, (byte) 127);
                noteOffEv.setParameter1((byte) (noteOffEv.getParameter1() + inc));
                noteOffEv.setDeltaTime(duracionAcumulada + resDur + fracDur * (i + 1));
                staffTracks[curStaff].getEvent().Add(noteOffEv);
            }
        }

        /// <summary>
        /// crea tremolo
        /// </summary>
        private void createTremolo(int TQN, int tremolo, long duracionAcumulada, long duration, int curStaff,
            int channel, int pitch, List<MIDITrack> staffTracks)
        {
            // Tremolo spacing is an eighth by default, a sixteenth or a thirty-second for the
            // matching constants, e.g. TQN / 4 for semicorchea.
            var curTremolo = TQN / 2;
            if (tremolo == MusicXMLConstants.tremoloSemicorchea)
                curTremolo = TQN / 4;
            if (tremolo == MusicXMLConstants.tremoloFusa)
                curTremolo = TQN / 8;
            // Only note-on events are added, at each slot after the first, since the note's own
            // note-on covers slot 0. For duration TQN with TQN / 4 spacing, re-strikes land at TQN
            // / 4, TQN / 2 and 3 × TQN / 4.
            var tremolos = duration / curTremolo;
            for (var t = 0; t < tremolos; t++)
            {
                if (t > 0)
                {
                    var noteOnEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOn, (byte) channel, (byte) pitch, (byte) 127);
                    noteOnEv.setDeltaTime(duracionAcumulada + curTremolo * t);
                    staffTracks[curStaff].getEvent().Add(noteOnEv);
                }
            }

        }

        /// <summary>
        /// Crea trino
        /// </summary>
        private void createTrino(int TQN, int trinoType, int curStaff, List<MIDITrack> staffTracks, long duration,
            long duracionAcumulada, int pitch, int alter, int fifths, int channel)
        {
            // The trill is cut into TQN / 8 slices and any remainder is dropped, e.g. duration TQN
            // gives 8 notes, alternating main and upper: main, upper, main, … .
            var durTrino = TQN / factorTrino;
            var trinos = (int) (duration / durTrino);
            var alterCounter = 0;

            var incUp = getIncreaseInScale(pitch, fifths, trinoType);

            for (var j = 0; j < trinos; j++)
            {
                var noteOnEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOn, (byte) channel, (byte) (pitch + alterCounter), (byte) 127);
                noteOnEv.setDeltaTime(duracionAcumulada + durTrino * j);
                staffTracks[curStaff].getEvent().Add(noteOnEv);

                var noteOffEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOff, (byte) channel, (byte) (pitch + alterCounter), (byte) 127);
                noteOffEv.setDeltaTime(duracionAcumulada + durTrino * (j + 1));
                staffTracks[curStaff].getEvent().Add(noteOffEv);

                // alterCounter alternates between 0 and the scale step; if the step computes to 0,
                // every slice repeats the main pitch.
                if (alterCounter == incUp)
                    alterCounter = 0;
                else
                    alterCounter = incUp;
            }

        }

        /// <summary>
        /// crea mordent
        /// </summary>
        private void createMordent(int TQN, int curStaff, List<MIDITrack> staffTracks, long duration,
            long duracionAcumulada, int pitch, int alter,
            int fifths, int channel, int mordent)
        {
            // The mordent spans at most three trill units, e.g. 3 × TQN / 8 for any note of at
            // least that length, and shorter notes use their whole duration.
            var dur = Math.Min(duration, 3 * (TQN / factorTrino));

            var incUp = getIncreaseInScale(pitch, fifths, 1);
            var incDown = getDecreaseInScale(pitch, fifths, 1);

            var curPitch = (byte) pitch;
            // At one third of the span the main pitch is released and the auxiliary starts: above
            // for invertedMordent, below for mordent. At two thirds it returns to the main pitch,
            // whose note-off comes from the note's own events.
            for (var j = 1; j < 3; j++)
            {
                var tiempo = dur * j / 3;

                //note off
                var noteOffEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOff, (byte) channel, curPitch, (byte) 127);
                noteOffEv.setDeltaTime(duracionAcumulada + tiempo);
                staffTracks[curStaff].getEvent().Add(noteOffEv);

                if (j == 1 && mordent == invertedMordent) curPitch += (byte) incUp;
                if (j == 1 && mordent == -invertedMordent) curPitch -= (byte) incDown;
                if (j == 2) curPitch = (byte) pitch;

                //note on
                var noteOnEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOn, (byte) channel, curPitch, (byte) 127);
                noteOnEv.setDeltaTime(duracionAcumulada + tiempo);
                staffTracks[curStaff].getEvent().Add(noteOnEv);
            }
        }

        /// <summary>
        /// crea un glissando
        /// </summary>
        private void createGlissando(List<int> glissandosNumbers, List<byte> glissandosNotes, List<long> glissandosDurs,
            int pitch, List<MIDITrack> staffTracks, int curStaff,
            startstop glissandoType, long duracionAcumulada, int fifths, int TQN, int channel, int glissandoN)
        {
            // A start only records number, pitch and tick. A stop with no open glissando of the
            // same number (IndexOf finds the oldest match) does nothing.
            if (glissandoType.Equals(startstop.start))
            {
                glissandosNumbers.Add(glissandoN);
                glissandosNotes.Add((byte) pitch);
                glissandosDurs.Add(duracionAcumulada);
            }

            if (glissandoType.Equals(startstop.stop))
            {
                // The run spans from the start note's tick to the stop note's tick and is written
                // back at the start position.
                var idGliss = glissandosNumbers.IndexOf(glissandoN);
                if (idGliss >= 0)
                {
                    var dur = duracionAcumulada - glissandosDurs[idGliss];
                    var pitches = new List<int>();
                    var ptcActual = (int) glissandosNotes[idGliss];

                    // Walks scale steps from the start pitch toward the stop pitch, with steps of
                    // at least one semitone, including the start pitch and excluding the stop
                    // pitch. For example, 60 to 64 in C major gives {60, 62}, and 64 down to 60
                    // gives {64, 62}. Equal pitches leave the list empty, and the start pitch is
                    // then used alone.
                    while (pitch > ptcActual)
                    {
                        pitches.Add(ptcActual);
                        int inc = Math.Max(getIncreaseInScale(ptcActual, fifths, 1), 1);
                        ptcActual = ptcActual + inc;
                    }

                    ptcActual = (int) glissandosNotes[idGliss];

                    while (pitch < ptcActual)
                    {
                        pitches.Add(ptcActual);
                        int dec = Math.Max(getDecreaseInScale(ptcActual, fifths, 1), 1);
                        ptcActual = ptcActual - dec;
                    }

                    if (pitches.Count == 0)
                        pitches.Add(glissandosNotes[idGliss]);

                    // Events are inserted two places before the end of the staff's list, ahead of
                    // the last two events added. Inserting repeatedly at the same index puts each
                    // new event before the ones inserted earlier.
                    var countEvs = staffTracks[curStaff].getEvent().Count - 2;
                    if (countEvs < 0)
                        countEvs = 0;

                    // Each run note lasts at most TQN / 8 (and at least 1 tick), and the leftover
                    // time is given to the first note. For 60 to 64 over 2 × TQN, pitch 60 holds 2
                    // × TQN − TQN / 8 and 62 holds the final TQN / 8, ending at the stop note.
                    var durEvent = Math.Min(dur / pitches.Count, TQN / factorTrino);
                    if (durEvent == 0)
                        durEvent = 1;
                    var timeActLocal = (long) 0;
                    var glissandoPre = dur - durEvent * pitches.Count;
                    if (glissandoPre < 0)
                        glissandoPre = 0;

                    // The loop also stops once the accumulated time reaches the run's length,
                    // which drops trailing pitches when dur is shorter than the count of steps.
                    for (var k = 0; k < pitches.Count && timeActLocal < dur; k++)
                    {
                        //note on
                        var noteOnEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOn, (byte) channel, (byte) pitches[k], (byte) 127);
                        noteOnEv.setDeltaTime(glissandosDurs[idGliss] + timeActLocal);
                        staffTracks[curStaff].getEvent().Insert(countEvs, noteOnEv);

                        timeActLocal = timeActLocal + glissandoPre + durEvent;
                        glissandoPre = 0;

                        //note off
                        var noteOffEv = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOff, (byte) channel, (byte) pitches[k], (byte) 127);
                        noteOffEv.setDeltaTime(glissandosDurs[idGliss] + timeActLocal);
                        staffTracks[curStaff].getEvent().Insert(countEvs, noteOffEv);

                    }

                    // Closes this glissando so the same number can open a new one later.
                    glissandosNumbers.RemoveAt(idGliss);
                    glissandosNotes.RemoveAt(idGliss);
                    glissandosDurs.RemoveAt(idGliss);
                }
            }
        }

        /// <summary>
        /// crea un pitchbend
        /// </summary>
        private void createPitch(double pitch, long duracionAcumulada, long duration, int curStaff,
            List<MIDITrack> staffTracks, int channel)
        {
            // Steps the wheel from centre (64) toward 64 ± 64 × amount at each eighth of the
            // duration, then forces the last step back to 64, e.g. amount 0.5 gives 68, 72, …, 92,
            // then 64. Both data bytes carry the same value, and the first step comes at duration
            // / 8, not at the note start.
            var incPitch = (int) (64 * pitch);
            for (var k = 1; k <= pitchSteps; k++)
            {
                var pitchEv = 64 + k * incPitch / pitchSteps;

                if (k == pitchSteps)
                    pitchEv = 64;

                var pitchEvtp = new MIDIEventChannel(MIDIConstants.ChannelEventPitchBend, (byte) channel, (byte) pitchEv, (byte) pitchEv);
                var time = duracionAcumulada + duration * k / pitchSteps;
                pitchEvtp.setDeltaTime(time);
                staffTracks[curStaff].getEvent().Add(pitchEvtp);
            }
        }

        /// <summary>
        /// Writes an expression event at the note start: the staff's base volume plus 24, or plus
        /// 36 for a strong accent, capped at 127, e.g. 101 → 125 or 101 → 127. The base volume
        /// itself is not changed.
        /// </summary>
        private void createAccent(int curStaff, int accent, List<byte> volInicioCrescendo, long duracionAcumulada,
            int channel, List<MIDITrack> staffTracks)
        {
            var newVol = volInicioCrescendo[curStaff] + 24;
            if (accent == strongAccent)
                newVol = volInicioCrescendo[curStaff] + 36;

            if (newVol > 127)
                newVol = 127;

            var accentEv = new MIDIEventChannel(MIDIConstants.ChannelEventController, (byte) channel, MIDIConstants.MSBExpressionController, (byte) newVol);
            accentEv.setDeltaTime(duracionAcumulada);
            staffTracks[curStaff].getEvent().Add(accentEv);
        }

        /// <summary>
        /// crea crescendo
        /// </summary>
        private void createCrescendo(int curStaff, List<long> durInicioCrescendoODecrescendo,
            List<byte> volInicioCrescendo, List<bool> isCrescendo, List<MIDITrack> staffTracks, int channel,
            long durActual)
        {
            // Runs only when a wedge is open. The end volume is the base ± 48, and both ends are
            // clamped to 30..127, so a crescendo from 127 stays flat and a diminuendo from 49 ends
            // at 30.
            if (durInicioCrescendoODecrescendo[curStaff] >= 0)
            {
                int volIni = volInicioCrescendo[curStaff];
                int volFin = volInicioCrescendo[curStaff];
                if (isCrescendo[curStaff])
                {
                    volFin = volIni + aumentoCrescendo;
                }
                else
                {
                    volFin = volIni - aumentoCrescendo;
                }

                volIni = reguleVolume(volIni);
                volFin = reguleVolume(volFin);

                // Writes 13 expression events interpolated linearly in value and time from the
                // wedge start to now, e.g. 75 → 123 reaches 99 at the midpoint. Integer division
                // rounds each step toward zero.
                for (var k = 0; k <= eventosCrescendo; k++)
                {
                    var curVol = volIni + (volFin - volIni) * k / eventosCrescendo;

                    var tiempo = durInicioCrescendoODecrescendo[curStaff] +
                                 (durActual - durInicioCrescendoODecrescendo[curStaff]) *
                                 k / eventosCrescendo;

                    var accentEv = new MIDIEventChannel(MIDIConstants.ChannelEventController, (byte) channel, MIDIConstants.MSBExpressionController, (byte) curVol);
                    accentEv.setDeltaTime(tiempo);
                    staffTracks[curStaff].getEvent().Add(accentEv);
                }

                // The end volume becomes the staff's new base, so later accents and wedges start
                // from it.
                volInicioCrescendo[curStaff] = (byte) volFin;
            }

            durInicioCrescendoODecrescendo[curStaff] = -1;
        }

        /// <summary>
        /// Clamps a volume to 30..127, so wedges never fade a staff below 30.
        /// </summary>
        private int reguleVolume(int curVol)
        {
            curVol = Math.Min(127, curVol);
            curVol = Math.Max(30, curVol);
            return curVol;
        }

        /// <summary>
        /// crea un pedal
        /// </summary>
        private void createPedal(startstopchangecontinue type, long durActual, int curStaff, List<MIDITrack> staffTracks,
            int channel)
        {
            // Only a start presses the sustain pedal; stop, change and continue all release it.
            if (type.Equals(startstopchangecontinue.start))
            {
                var pedalOn = new MIDIEventChannel(MIDIConstants.ChannelEventController, (byte) channel, MIDIConstants.MidiControllerDamperPedalSustain, MIDIConstants.pedalStart);
                pedalOn.setDeltaTime(durActual);
                staffTracks[curStaff].getEvent().Add(pedalOn);
            }
            else
            {
                var pedalOff = new MIDIEventChannel(MIDIConstants.ChannelEventController, (byte) channel, MIDIConstants.MidiControllerDamperPedalSustain, MIDIConstants.pedalStop);
                pedalOff.setDeltaTime(durActual);
                staffTracks[curStaff].getEvent().Add(pedalOff);
            }
        }

        /// <summary>
        /// crea acentuaccion
        /// </summary>
        private int createAcentuation(byte? volume, List<long> durInicioCrescendoODecrescendo, int curStaff,
            long durActual, int channel, List<byte> volInicioCrescendo, List<MIDITrack> staffTracks,
            ItemsChoiceType5 curDynamic)
        {
            // indica una acentuacion.
            if (volume != null)
            {
                // A plain dynamic level becomes the staff's base volume only when no wedge is open
                // or the open wedge starts at or after this point. Inside a running wedge, the
                // base stays the wedge's start volume while the expression event is still written.
                if (durInicioCrescendoODecrescendo[curStaff] >= durActual || durInicioCrescendoODecrescendo[curStaff] == -1)
                {
                    volInicioCrescendo[curStaff] = volume.Value;
                }

                var accentuationEv = new MIDIEventChannel(MIDIConstants.ChannelEventController, (byte) channel, MIDIConstants.MSBExpressionController, volume.Value);
                accentuationEv.setDeltaTime(durActual);
                staffTracks[curStaff].getEvent().Add(accentuationEv);
            }
            else
            {
                // Two-value dynamics write the attack level now and return the level to restore.
                // For example, fp writes 88 and returns 49, and sf writes max(101, base) and
                // returns the base. An unrecognised dynamic returns -1.
                var acentuationsList = musicXMLDIAcentuationToMidiDIAcentuation(curDynamic, volInicioCrescendo[curStaff]);

                if (acentuationsList != null)
                {
                    var acentuationEv = new MIDIEventChannel(MIDIConstants.ChannelEventController, (byte) channel, MIDIConstants.MSBExpressionController, (byte) acentuationsList[0]);
                    acentuationEv.setDeltaTime(durActual);
                    staffTracks[curStaff].getEvent().Add(acentuationEv);
                    return acentuationsList[1];
                }
            }

            return -1;
        }

        /// <summary>
        /// crea un vibrato
        /// </summary>
        private void createVibrato(string vibratoType, long duracionAcumulada, long duration, int curStaff, int channel,
            List<MIDITrack> staffTracks)
        {
            // The modulation wheel is set by vibrato type at the note start and returned to 0 at
            // the note's end.
            byte vibratoVal = 0;
            if (vibratoType.Equals(MusicXMLConstants.wideVibrato)) vibratoVal = MIDIConstants.wideVibrato;
            if (vibratoType.Equals(MusicXMLConstants.vibrato)) vibratoVal = MIDIConstants.vibrato;
            var vibratoOn = new MIDIEventChannel(MIDIConstants.ChannelEventController, (byte) channel, MIDIConstants.MSBModulationWheelorLever, vibratoVal);
            vibratoOn.setDeltaTime(duracionAcumulada);
            staffTracks[curStaff].getEvent().Add(vibratoOn);

            var vibratoOff = new MIDIEventChannel(MIDIConstants.ChannelEventController, (byte) channel, MIDIConstants.MSBModulationWheelorLever, (byte) 0);
            vibratoOff.setDeltaTime(duracionAcumulada + duration);
            staffTracks[curStaff].getEvent().Add(vibratoOff);
        }

        /// <summary>
        /// devuelve el numero OFFSET (POSITIVO) necesario para SUBIR un MEDIO TONO DENTRO DE LA ESCALA de una nota X
        /// </summary>
        public int getIncreaseInScale(int note1, int fifths, int increaseType)
        {
            // Moves the note into the key's C-based position, then steps up. A natural E or B
            // moves one semitone and any other natural moves two; a non-natural is first nudged a
            // semitone (up for sharp, down otherwise) before that step. The result is moved back
            // into the key and adjusted by modifyIncrease. For example, F# (66) in D major (fifths
            // 2) becomes 64, then 65 and 67 (G), giving 1.
            var note = note1;

            note1 -= getIncreaseScaleKey(fifths); //lleva la nota a su forma natural

            if (getNaturalNote(note1, fifths) == note1)
            {
                if ((note1 % 12) == 11 || (note1 % 12) == 4) note1 += (increseNormal);
                else note1 += 2 * (increseNormal);
            }
            else
            {
                if (increaseType == increseSharp) note1 += (increseNormal);
                else note1 += -1 * (increseNormal);

                if ((note1 % 12) == 11 || (note1 % 12) == 4) note1 += (increseNormal);
                else note1 += 2 * (increseNormal);
            }

            note1 += getIncreaseScaleKey(fifths);

            note1 = modifyIncrease(increaseType, note1, fifths);

            return note1 - note;
        }

        /// <summary>
        /// devuelve el numero OFFSET (POSITIVO) necesario para BAJAR un MEDIO TONO DENTRO DE LA ESCALA de una nota X
        /// </summary>
        public int getDecreaseInScale(int note1, int fifths, int increaseType)
        {
            // Mirror of getIncreaseInScale stepping down: a natural C or F drops one semitone and
            // any other natural drops two. For example, in C major 60 → 59 gives 1 and 62 → 60
            // gives 2.
            var note = note1;

            note1 -= getIncreaseScaleKey(fifths); //devuelve la nota a su forma natural

            if (getNaturalNote(note1, fifths) == note1) //si es una nota natural
            {
                if ((note1 % 12) == 0 || (note1 % 12) == 5) note1 -= increseNormal;
                else note1 -= 2 * increseNormal;
            }
            else //si es una nota no natural
            {
                if (increaseType == increseSharp) note1 += increseNormal;
                else note1 += -1 * increseNormal;

                if ((note1 % 12) == 0 || (note1 % 12) == 5) note1 -= increseNormal;
                else note1 -= 2 * increseNormal;
            }

            note1 += getIncreaseScaleKey(fifths);

            note1 = modifyIncrease(increaseType, note1, fifths);

            return note - note1;
        }



        /// <summary>
        /// Forces the stepped pitch for an accidental-marked ornament: one semitone down for flat
        /// and up for sharp when it landed on a natural, and up one for natural when it did not.
        /// The test runs on the pitch in absolute terms, not relative to the key.
        /// </summary>
        private int modifyIncrease(int increaseType, int note1, int fifths)
        {
            if (increaseType == increseFlat && getNaturalNote(note1, fifths) == note1) note1 -= increseNormal;
            if (increaseType == increseSharp && getNaturalNote(note1, fifths) == note1) note1 += increseNormal;
            if (increaseType == increseNatural && getNaturalNote(note1, fifths) != note1) note1 += increseNormal;
            return note1;
        }

        /// <summary>
        /// Pitch class relative to the key's tonic, e.g. 66 with fifths 2 gives 64 % 12 = 4.
        /// </summary>
        private int getNoteInFirstScale(int note1, int fifths)
        {
            note1 -= getIncreaseScaleKey(fifths);
            return note1 % 12;
        }

        /// <summary>
        /// Returns a natural pitch unchanged; otherwise it moves one semitone down when fifths is
        /// positive and up otherwise, e.g. 61 → 60 with fifths 1 and 61 → 62 with fifths 0. Callers
        /// compare the result with the input to test for a natural.
        /// </summary>
        private int getNaturalNote(int note1, int fifths)
        {
            var nota = note1 % 12;
            for (var i = 0; i < numbersNote.Length; i++)
            {
                if (numbersNote[i] == nota)
                    return note1;
            }

            if (fifths > 0) note1--;
            else note1++;

            return note1;
        }
        /// <summary>
        /// convierte una acentuacion de MusicXml a una de midi
        /// </summary>
        private byte? musicXMLAcentuationToMidiAcentuation(ItemsChoiceType5? curDynamic)
        {
            // Maps single dynamic levels to expression values from 127 (ffff and louder) down to
            // 30 (pppp and softer), e.g. mf → 75 and p → 49.
            if (curDynamic == ItemsChoiceType5.ffff || curDynamic == ItemsChoiceType5.fffff ||
                curDynamic == ItemsChoiceType5.ffffff) return 127;
            if (curDynamic == ItemsChoiceType5.fff) return 114;
            if (curDynamic == ItemsChoiceType5.ff) return 101;
            if (curDynamic == ItemsChoiceType5.f) return 88;
            if (curDynamic == ItemsChoiceType5.mf) return 75;
            if (curDynamic == ItemsChoiceType5.mp) return 62;
            if (curDynamic == ItemsChoiceType5.p) return 49;
            if (curDynamic == ItemsChoiceType5.pp) return 40;
            if (curDynamic == ItemsChoiceType5.ppp) return 35;
            if (curDynamic == ItemsChoiceType5.pppp || curDynamic == ItemsChoiceType5.ppppp ||
                curDynamic == ItemsChoiceType5.pppppp) return 30;
            // Two-value dynamics return null so createAcentuation handles them through the
            // attack/restore table; any other unlisted mark defaults to 101.
            if (musicXMLDIAcentuationToMidiDIAcentuation(curDynamic.Value, 0) != null) return null;

            return 101;
        }
        /// <summary>
        /// convierte una acentuacion Definida de musicXml a una de Midi
        /// </summary>
        private List<int> musicXMLDIAcentuationToMidiDIAcentuation(ItemsChoiceType5 dynamic, int curAcentuation)
        {
            // Returns [attack, restore] for fp, fz, sf, sfz, sffz, sfp and sfpp, where
            // curAcentuation is the staff's current base volume. Any other dynamic gives null.
            var returnList = new List<int>();

            if (dynamic == ItemsChoiceType5.fp)
            {
                returnList.Add(88);
                returnList.Add(49);
                return returnList;
            }

            if (dynamic == ItemsChoiceType5.fz)
            {
                returnList.Add(127);
                returnList.Add(curAcentuation);
                return returnList;
            }

            if (dynamic == ItemsChoiceType5.sf || dynamic == ItemsChoiceType5.sfz)
            {
                returnList.Add(Math.Max(101, curAcentuation));
                returnList.Add(curAcentuation);
                return returnList;
            }

            if (dynamic == ItemsChoiceType5.sffz)
            {
                returnList.Add(Math.Max(114, curAcentuation));
                returnList.Add(curAcentuation);
                return returnList;
            }

            if (dynamic == ItemsChoiceType5.sfp)
            {
                returnList.Add(114);
                returnList.Add(49);
                return returnList;
            }

            if (dynamic == ItemsChoiceType5.sfpp)
            {
                returnList.Add(114);
                returnList.Add(40);
                return returnList;
            }

            return null;
        }

        /// <summary>
        /// Any mode other than the major constant, including church modes, is written as minor.
        /// </summary>
        private int musicXMLModeToMidiMode(string mode)
        {
            if (mode.Equals(MusicXMLConstants.major)) return MIDIConstants.major;
            return MIDIConstants.minor;
        }

        /// <summary>
        /// The tempo is truncated to whole beats per minute before conversion, e.g. 92.7 → 92.
        /// </summary>
        private MIDIEventMeta MusicXMLTempoToMidiTempo(double tempo)
        {
            var tempoEv = new MIDIEventMeta();
            tempoEv.setType(MIDIConstants.MetaEventSetTempo);
            tempoEv.setData(this.midiutilites.getMidiTempoFromBPM((int) tempo));
            return tempoEv;
        }

        /// <summary>
        /// convierte un tiempo de musicxml a midi
        /// </summary>
        private MIDIEventMeta MusicXMLTimeToMidiTime(time time)
        {
            var timeEv = new MIDIEventMeta();
            timeEv.setType(MIDIConstants.MetaEventTimeSignature);

            // Missing beats default to 4, and the denominator is stored as a power of two,
            // defaulting to 2 (a quarter); e.g. 6/8 gives 6 and log2(8) = 3.
            byte beats = 4;
            if (time.beats != null && time.beats.Length != 0) beats = (byte) int.Parse(time.beats[0]);
            byte beatType = 2;
            if (time.beatType != null && time.beatType.Length != 0) beatType = (byte) Constants.log2(int.Parse(time.beatType[0]));

            // The event data holds four characters: numerator, denominator exponent, then two
            // fixed bytes.
            timeEv.setData((char) beats + ((char) beatType).ToString() + '\u0018' + '\u0008');
            return timeEv;
        }

        private MIDIEventMeta MusicXMLKeyToMidiKey(key key)
        {
            var keyEv = new MIDIEventMeta();
            keyEv.setType(MIDIConstants.MetaEventKeySignature);

            // The data is two characters, the fifths count then the mode code. A key without a
            // mode item, or with a null mode, is treated as major.
            var fifth = key.getFifthsInt();
            var mode = MusicXMLConstants.major;
            for (var i = 0; i < key.Items.Length; i++)
            {
                if (key.ItemsElementName[i] == ItemsChoiceType8.mode)
                    mode = (string) key.Items[i];
            }

            if (mode == null) mode = MusicXMLConstants.major;

            var scale = musicXMLModeToMidiMode(mode);

            var bData = (char) fifth + ((char) scale).ToString();

            keyEv.setData(bData);
            return keyEv;
        }

        /// <summary>
        /// convierte un volumen de musicxml a uno de midi
        /// </summary>
        private int MusicXMLVolumeTomidiVolume(int volume)
        {
            // Scales the MusicXML volume range to 0..127 with integer division, e.g. MAX_VOLUME →
            // 127.
            return volume * 127 / MusicXMLConstants.MAX_VOLUME;
        }

        /// <summary>
        /// convierte un pan de musicxml a uno de midi
        /// </summary>
        private int MusicXMLPanTomidiPan(int pan)
        {
            // Shifts pan from −MAX_PAN..MAX_PAN to 0..2 × MAX_PAN and scales to MIDI, capped at
            // 127: centre 0 → 64, full left → 0, full right → 128 → 127.
            pan = pan + MusicXMLConstants.MAX_PAN;
            return Math.Min(pan * 64 / MusicXMLConstants.MAX_PAN, 127);
        }

        /// <summary>
        /// convierte un sonido de musicxml a midi
        /// </summary>
        public int getIntPitch(note note1, int track)
        {
            // A pitched note uses its step, alter and octave. An unpitched note with an instrument
            // reference takes the reader's mapped note instead, and anything else, such as a rest,
            // gives 0.
            var intPitch = 0;
            if (note1.getPitch() != null) intPitch = musicXMLPitchToMidiPitch(note1.getPitch());
            if (note1.getUnpitched() != null && note1.instrument != null)
                intPitch = dataReader.getMidiUnpitchedNote(note1.instrument, track);
            return intPitch;
        }

        /// <summary>
        /// convierte un pitch de musicxml a uno de midi
        /// </summary>
        public int musicXMLPitchToMidiPitch(pitch pitch)
        {
            var result = 0;
            if (pitch.octave != null)
            {
                // The step's index selects its semitone offset, then alter is added and each
                // octave adds 12, e.g. C4 → 0 + 60 = 60 and F#3 → 5 + 1 + 48 = 54. The alter is
                // cast to int, and a pitch without an octave gives 0.
                for (var i = 0; i < MusicXMLConstants.musicXMLPitches.Count; i++)
                    if (MusicXMLConstants.musicXMLPitches[i].Equals(pitch.step))
                        result = numbersNote[i];

                result = result + (int) pitch.alter;
                result = 12 * (Int32.Parse(pitch.octave) + 1) + result;
            }

            return result;
        }

        /// <summary>
        /// regresa la distancia con la tonica de una escala
        /// </summary>
        private int getIncreaseScaleKey(int fifths)
        {
            // Built on first use and reused afterwards. Each entry is the tonic's semitone offset
            // above C, e.g. 1 → 7 (G) and -1 → 5 (F). A fifths value outside -7..7 is not a key,
            // so the dictionary lookup throws KeyNotFoundException.
            if (increaseScaleKeySignature == null)
            {
                increaseScaleKeySignature = new Dictionary<int, int>();
                increaseScaleKeySignature[-7] = 11;
                increaseScaleKeySignature[-6] = 6;
                increaseScaleKeySignature[-5] = 1;
                increaseScaleKeySignature[-4] = 8;
                increaseScaleKeySignature[-3] = 3;
                increaseScaleKeySignature[-2] = 10;
                increaseScaleKeySignature[-1] = 5;
                increaseScaleKeySignature[0] = 0;
                increaseScaleKeySignature[1] = 7;
                increaseScaleKeySignature[2] = 2;
                increaseScaleKeySignature[3] = 9;
                increaseScaleKeySignature[4] = 4;
                increaseScaleKeySignature[5] = 11;
                increaseScaleKeySignature[6] = 6;
                increaseScaleKeySignature[7] = 1;
            }

            return increaseScaleKeySignature[fifths];
        }
    }
}
