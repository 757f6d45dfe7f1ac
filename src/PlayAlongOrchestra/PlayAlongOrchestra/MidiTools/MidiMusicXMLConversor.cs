/*
 * Converts a parsed MIDI file into a MusicXML score-partwise tree in two passes. The first pass
 * walks every track's events. It snaps delta times to a fixed grid and appends notes, chords and
 * rests in order into a single scratch measure 0 for that track. Along the way it collects time
 * signatures, tempos, keys and lyrics, sorted by tick. A track becomes a part only if it had a
 * sounding note-on, and its opening clef comes from percussion use or its average pitch. The
 * second pass re-reads each part's scratch measure and cuts it into real measures sized by the
 * time signature in force. It adds attributes, tempos, lyrics, ties across barlines,
 * forward/backup elements and clef changes, pads every part with a rest to a common length, and
 * finally drops measure 0. The dataReader and dataWriter fields are bound to the score built by
 * the current call and are shared by the helper methods.
 */
using WelteRix.midi;
using WelteRix.musicxmlUtilities;
using WelteRix.sf2;
using WelteRix.utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelteRix.midiTools
{
    class MidiMusicXMLConversor
    {
        /// <summary>
        /// Used to split the input into channels and to turn tempo meta data into beats per minute.
        /// </summary>
        private MidiUtilities midiutilites = new MidiUtilities();
        /// <summary>
        /// Used in the second pass to turn a note's MusicXML pitch back into a MIDI number for
        /// choosing clef changes.
        /// </summary>
        private MusicXMLMidiConversor musicXMLMidiConversor = new MusicXMLMidiConversor();
        private IOManager ioManager = new IOManager();
        /// <summary>
        /// Both fields are replaced at the start of each midiToMusicXML call and bound to that
        /// call's score. parseClefs, removeNote and getMaxDurationAllMeasures read the writer
        /// field, so they only work after that call has set it.
        /// </summary>
        private MusicXMLDataReader dataReader;
        private MusicXMLDataWriter dataWriter;

        /// <summary>
        /// Every note, rest and clef this class creates goes into this one voice.
        /// </summary>
        private const int voice = 1;

        /// <summary>
        /// The input is modified. Event delta times are overwritten with quantized values, and a
        /// closing note-off event is appended to each track that has channel events.
        /// </summary>
        public scorepartwise midiToMusicXML(MIDIFile midiFile, int indexPresition)
        {
            midiutilites.separateChannels(midiFile);
            scorepartwise score = new scorepartwise();
            dataReader = new MusicXMLDataReader(score);
            dataWriter = new MusicXMLDataWriter(score, dataReader);

            score.version = "3.0";
            dataWriter.createGroupScoreHeader(score);

            // Starts empty so that later copies and Length reads work. Only tracks kept by the
            // first pass are appended, so part indices here can differ from track indices.
            score.part = new scorepartwisePart[0];

            //Variables para titulo, compositor y letrista
            bool titleAdded = false;
            bool composerAdded = false;
            bool lyricistAdded = false;

            // Ticks per quarter note are read only when the time division comes back as a boxed
            // short. Any other type leaves 0.
            int ticksPerQuarter = 0;
            if (midiFile.getTimeDivisions().GetType() == typeof(short))
            {
                ticksPerQuarter = (short)midiFile.getTimeDivisions();
            }

            // The grid that every delta time is snapped to. It is ticksPerQuarter halved once for
            // each step from indexQuarter down to index64, so two steps would turn 480 into 120.
            double minimalDuration = getMinimalDuration(ticksPerQuarter, MusicXMLConstants.index64);
            double requiredMinimalDuration = getMinimalDuration(ticksPerQuarter, indexPresition);

            // Each value list is paired with a tick list of equal length, and both are kept in
            // ascending tick order through findIndex. Time signatures and tempos are global across
            // tracks.
            List<time> times = new List<time>();
            List<long> duracionesTime = new List<long>();
            List<int> bpms = new List<int>();
            List<long> duracionesBPMs = new List<long>();
            List<key> keys = new List<key>();
            List<long> duracionesKeys = new List<long>();

            // One key list per kept part, in the same order as score.part. The keys/duracionesKeys
            // pair above ends up holding the kept track with the most key events, which serves as
            // the fallback for parts that have none.
            List<List<key>> keysList = new List<List<key>>();
            List<List<long>> duracionesKeysList = new List<List<long>>();

            // Lyrics are only collected until some track has supplied them. trackWithLyrics then
            // holds the part index they are attached to.
            List<string> lyrics = new List<string>();
            List<long> lyricsDurations = new List<long>();
            int trackWithLyrics = -1;

            // claves gets one opening clef per kept track. duraciones gets each kept track's final
            // tick.
            List<clef> claves = new List<clef>();
            List<long> duraciones = new List<long>();

            for (int i = 0; i < midiFile.getTrack().Count; i++)
            {
                List<key> keysForTrack = new List<key>();

                List<long> duracionesKeysForTrack = new List<long>();

                MIDITrack track = midiFile.getTrack()[i];

                // Everything for this track goes into one scratch measure 0 in time order. The
                // second pass redistributes it into real measures and then removes it.
                scorepartwisePart part = dataWriter.createPart(i);
                scorepartwisePartMeasure measure = dataWriter.createMeasure(0);

                List<scorepartwisePartMeasure> measuresTemp = new List<scorepartwisePartMeasure>(part.measure);
                measuresTemp.Add(measure);
                part.measure = measuresTemp.ToArray();

                // The part-list entry whose first midi-instrument receives channel, volume, pan,
                // bank and program as the events are read.
                scorepart partInHeader = dataWriter.createScorePart(i);
                midiinstrument instrument = partInHeader.midiinstrument[0];

                // tickAcum is the quantized absolute tick of the current event, and lastNoteStart
                // is the tick of the latest note-on. lastnoteEnded carries the rounding remainder
                // into the next event's delta. firstPitch turns true on the first sounding
                // note-on, which is what keeps the track.
                long tickAcum = 0;
                long lastNoteStart = 0;
                long lastnoteEnded = 0;
                bool firstPitch = false;

                //Contadores para determinar que clave se pone al inicio de cada pentagrama
                bool lastNoteChord = false;
                int pitchSum = 0;
                int nPitches = 0;
                bool firstDrum = false;

                //Contadores para inicializar los componentes del pentagrama
                bool volumeChanged = false;
                bool panChanged = false;
                bool midibank = false;
                bool midiprogram = false;

                // The rest currently being lengthened during silence. It is cleared as soon as any
                // note sounds, so the next silence starts a new rest.
                note lastNote = null;
                // activeNotes and activeNoteOffs are parallel: index k of each is the same
                // sounding note and the note-on event that started it. pendingNoteOffs holds
                // note-ons whose note ended at zero length and must be closed once time advances.
                List<note> activeNotes = new List<note>();
                List<MIDIEventChannel> activeNoteOffs = new List<MIDIEventChannel>();
                List<MIDIEventChannel> pendingNoteOffs = new List<MIDIEventChannel>();

                // notesToAccumulate are the notes (or rest) begun at the latest onset. Their
                // durAcumulada grows by every elapsed tick, which gives the distance to the next
                // onset. The other two lists record notes that ended and the tick at which each
                // ended.
                List<note> notesToAccumulate = new List<note>();
                List<note> notesOffBeforeRest = new List<note>();
                List<long> durAcumuladaBeforeRest = new List<long>();

                // -2 means no channel event has been seen yet. The first channel is stored here,
                // and -1 marks that the closing note-off has already been appended.
                int tempChannel = -2;

                // The channel of the most recent channel event. It decides whether notes ending
                // before a rest get percussion rounding.
                int lastActiveChannel = -1;

                // Count is re-read on each pass, so the note-off appended on the last event is
                // processed in the following iteration.
                for (int eventIndex = 0; eventIndex < track.getEvent().Count; eventIndex++)
                {
                    // On reaching the last event, a note-off for key 60 on the first channel is
                    // appended with a delta of four quarter notes. Its positive delta closes
                    // pending zero-length notes and lengthens whatever is sounding or resting at
                    // the end.
                    if (eventIndex == track.getEvent().Count - 1 && tempChannel >= 0) //Añadir evento de notaOff al final de la pista
                    {
                        MIDIEventChannel dummyNoteOff = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOff, (byte)tempChannel, 60, 127);
                        dummyNoteOff.setDeltaTime(ticksPerQuarter * 4);
                        track.getEvent().Add(dummyNoteOff);
                        tempChannel = -1;
                    }
                    MIDIEvent midievent = track.getEvent()[eventIndex];
                    // Quantization with carry: the raw delta plus the previous remainder is
                    // rounded to the nearest grid multiple, and the new remainder, possibly
                    // negative, is carried on. With a grid of 30, a delta of 44 becomes 30 and
                    // carries 14. A next delta of 20 then gives 34, which becomes 30 and carries
                    // 4.
                    long eventDeltaTime = midievent.getDeltaTime() + lastnoteEnded;
                    midievent.setDeltaTime((long)roundNoteDuration(eventDeltaTime, minimalDuration));
                    lastnoteEnded = eventDeltaTime - midievent.getDeltaTime();
                    long tickDuration = midievent.getDeltaTime();
                    // Zero-length notes were already given one grid unit in removeNote. Now that
                    // time advances, they are closed for real, and removeNote removes them because
                    // their duration is no longer zero.
                    if (tickDuration > 0 && pendingNoteOffs.Count > 0) //Si llega el evento de delta mayor que 0, los noteOff pendientes cierran sus respectivos noteOn, y se cierran en ese instante
                    {
                        while (pendingNoteOffs.Count > 0)
                        {
                            MIDIEventChannel eventOnPending = pendingNoteOffs[0];
                            pendingNoteOffs.RemoveAt(0);
                            removeNote(activeNotes, activeNoteOffs, pendingNoteOffs, eventOnPending, minimalDuration, notesOffBeforeRest, durAcumuladaBeforeRest, tickAcum);
                        }
                        // If silence follows, the grid unit already given to the closed notes is
                        // taken off this delta so that the rest does not count it twice. A delta
                        // of 120 on a grid of 30 becomes 90.
                        if (activeNotes.Count == 0)
                        {
                            tickDuration = tickDuration - (long)minimalDuration;
                            midievent.setDeltaTime(tickDuration);
                        }
                    }
                    tickAcum = tickAcum + tickDuration;
                    decimal tickDurationDecimal = midievent.getDeltaTime();

                    // Silence with time passing starts or lengthens a rest.
                    if (activeNotes.Count == 0 && tickDuration > 0)
                    {
                        // Only on entering silence, before any rest exists: the notes that ended
                        // just before it are snapped to written values, and the rest length is
                        // worked out from what remains.
                        if (lastNote == null)
                        {
                            for (int i2 = 0; i2 < notesOffBeforeRest.Count; i2++)
                            {
                                note activeNote = notesOffBeforeRest[i2];

                                // roundedDuration is the largest plain or dotted value that fits,
                                // and sobrante is the excess over it. addAcum is the span from the
                                // note's start to the current tick, found as the ticks since its
                                // note-off plus its own length.
                                double roundedDuration = getRoundedDuration((double)activeNote.getDuration().Value, ticksPerQuarter, MusicXMLConstants.index64);
                                double sobrante = (double)activeNote.getDuration().Value - roundedDuration;
                                double addAcum = tickAcum - durAcumuladaBeforeRest[i2] + (double)activeNote.getDuration().Value;

                                // The first ended note's span seeds the rest length, and the
                                // Math.Min below lowers it.
                                if (i2 == 0)
                                {
                                    tickDurationDecimal = (decimal)addAcum;
                                }
                                // Drum hits keep their rounded value. A hit shorter than a quarter
                                // stretches to the rounded span up to now, capped at one quarter.
                                // At 480 per quarter, a 60-tick hit followed by silence up to 300
                                // ticks after its start becomes 240.
                                if (lastActiveChannel == MIDIConstants.percussionChannel)
                                {
                                    decimal durPitch = (decimal)roundedDuration;
                                    if (activeNote.getDuration() < ticksPerQuarter)
                                    {
                                        durPitch = (decimal)Math.Min(getRoundedDuration(addAcum, ticksPerQuarter, MusicXMLConstants.index64), (double)ticksPerQuarter);
                                    }
                                    dataWriter.setDuration(activeNote, durPitch);
                                }
                                else if (sobrante > 0)
                                {
                                    double nextDuration1 = getRoundedDurationWithDots((double)activeNote.getDuration().Value, ticksPerQuarter, MusicXMLConstants.index64, 1);
                                    double nextDuration2 = getRoundedDurationWithDots((double)activeNote.getDuration().Value, ticksPerQuarter, MusicXMLConstants.index64, 2);
                                    double staccatoDuration = nextDuration1 * 2;

                                    if (staccatoDuration <= addAcum && nextDuration1 <= ticksPerQuarter) //Staccato en la nota
                                    {
                                        dataWriter.setDuration(activeNote, (decimal)staccatoDuration);
                                        dataWriter.addStaccato(activeNote);
                                    }
                                    else if (nextDuration1 == nextDuration2 && nextDuration2 + nextDuration2 / 2 <= addAcum && nextDuration1 <= ticksPerQuarter)
                                    {
                                        dataWriter.setDuration(activeNote, (decimal)(nextDuration2 + nextDuration2 / 2));
                                    }
                                    else
                                    {
                                        dataWriter.setDuration(activeNote, (decimal)nextDuration2);
                                    }
                                }
                                // The silence left after this note's written value. The rest
                                // becomes the smallest such gap, so a 240-tick note in a 300-tick
                                // span leaves 60.
                                addAcum = addAcum - (double)activeNote.getDuration().Value;
                                tickDurationDecimal = Math.Min(tickDurationDecimal, (decimal)addAcum);
                            }

                            // Together with the addition after this block, the onset group gains
                            // the whole delta even when only part of it becomes the rest.
                            foreach (note note in notesToAccumulate)
                            {
                                note.durAcumulada = note.durAcumulada + (double)((decimal)midievent.getDeltaTime() - tickDurationDecimal);
                            }
                        }

                        // A rest is created only once per silence and appended to the scratch
                        // measure. It then forms the new onset group on its own, and each later
                        // silent delta lengthens it.
                        if (tickDurationDecimal > 0)
                        {
                            if (lastNote == null)
                            {
                                lastNote = dataWriter.createNoteRest(voice);
                                List<object> notesTemp = new List<object>(measure.Items);
                                dataWriter.addNote(lastNote, notesTemp, -1);
                                measure.Items = notesTemp.ToArray();

                                notesToAccumulate = new List<note>();
                                notesToAccumulate.Add(lastNote);
                            }

                            if (lastNote.getDuration() != null)
                                dataWriter.setDuration(lastNote, (lastNote.getDuration() + tickDurationDecimal).Value);
                        }
                    }

                    if (activeNotes.Count != 0)
                    {
                        lastNote = null;
                    }

                    // durAcumulada tracks ticks from the group's onset to now. The second pass
                    // compares it with the written length to insert forward or backup elements.
                    foreach (note note in notesToAccumulate)
                    {
                        note.durAcumulada = note.durAcumulada + (double)tickDurationDecimal;
                    }

                    // Each sounding note lengthens by the elapsed delta, so its duration is the
                    // time it has sounded so far.
                    for (int ai = 0; ai < activeNotes.Count; ai++)
                    {
                        if (activeNotes[ai].getDuration() != null)
                            dataWriter.setDuration(activeNotes[ai], (activeNotes[ai].getDuration() + (decimal)midievent.getDeltaTime()).Value);
                    }

                    byte? evento = midievent.getEvent();
                    if (MIDIConstants.isChannelEvent(evento.Value))
                    {
                        /*ChannelEvent*/
                        MIDIEventChannel channelevent = (MIDIEventChannel)midievent;
                        if (tempChannel == -2)
                        {
                            tempChannel = channelevent.getMidiChannel();
                        }

                        lastActiveChannel = channelevent.getMidiChannel();

                        // Stored 1-based and overwritten by every channel event, so the last
                        // event's channel wins. The second pass subtracts 1 before comparing with
                        // the percussion channel.
                        partInHeader.midiinstrument[0].midichannel = (channelevent.getMidiChannel() + 1).ToString();

                        if (channelevent.getMidiEvent() == MIDIConstants.ChannelEventNoteOn /*NoteOn*/)
                        {
                            // A note-on with velocity 0 is treated as a note-off, as MIDI allows.
                            if (channelevent.getParameter2() == 0)
                            {
                                removeNote(activeNotes, activeNoteOffs, pendingNoteOffs, channelevent, minimalDuration, notesOffBeforeRest, durAcumuladaBeforeRest, tickAcum);
                            }
                            else
                            {
                                pitchSum = pitchSum + channelevent.getParameter1().Value;
                                nPitches++;

                                // tickAcum never decreases, so this is true only for a note-on on
                                // the same tick as the previous note-on.
                                bool addAsChord = tickAcum <= lastNoteStart && lastNoteChord;
                                int pitchval = channelevent.getParameter1().Value;
                                // Spelled with sharps for now. The second pass respells each pitch
                                // once the key in force is known.
                                pitch pitch = midiPitchToMusicXMLPitch(pitchval, true);
                                note musicXMLNote = dataWriter.createNotePitch(voice, addAsChord, pitch);
                                List<object> notesTemp = new List<object>(measure.Items);
                                dataWriter.addNote(musicXMLNote, notesTemp, -1);
                                measure.Items = notesTemp.ToArray();
                                // Notes on the percussion channel are written as unpitched, with
                                // the MIDI key number passed on to the writer.
                                if (channelevent.getMidiChannel() == MIDIConstants.percussionChannel /*Percussion*/)
                                {
                                    unpitched unpitch = dataWriter.pitchToUnpitched(pitch);
                                    dataWriter.setUnPitched(musicXMLNote, unpitch, (int)channelevent.getParameter1().Value, part.id);
                                    firstDrum = true;
                                }

                                // A new onset (not a chord member) cuts off every sounding note
                                // and starts a new onset group. Notes therefore never overlap
                                // across onsets; only chords sound together.
                                if (!addAsChord)
                                {
                                    while (activeNoteOffs.Count > 0)
                                    {
                                        removeNote(activeNotes, activeNoteOffs, pendingNoteOffs, activeNoteOffs[0], minimalDuration, notesOffBeforeRest, durAcumuladaBeforeRest, tickAcum);
                                    }
                                    notesToAccumulate = new List<note>();
                                    notesOffBeforeRest = new List<note>();
                                    durAcumuladaBeforeRest = new List<long>();
                                }

                                firstPitch = true;

                                activeNotes.Add(musicXMLNote);
                                activeNoteOffs.Add(channelevent);
                                lastNoteStart = tickAcum;
                                lastNoteChord = true;
                                notesToAccumulate.Add(musicXMLNote);
                            }
                        }
                        else if (channelevent.getMidiEvent() == MIDIConstants.ChannelEventNoteOff /*NoteOff*/)
                        {
                            removeNote(activeNotes, activeNoteOffs, pendingNoteOffs, channelevent, minimalDuration, notesOffBeforeRest, durAcumuladaBeforeRest, tickAcum);
                        }
                        else if (channelevent.getMidiEvent() == MIDIConstants.ChannelEventController /*ControlChange*/)
                        {
                            // All-sound-off and all-notes-off controllers close every sounding
                            // note at this tick.
                            if (channelevent.getParameter1() == MIDIConstants.MidiControllerAllSoundOff || channelevent.getParameter1() == MIDIConstants.MidiControllerAllNotesOff /*AllSoundOff, AllNotesOff*/)
                            {
                                while (activeNoteOffs.Count > 0)
                                {
                                    removeNote(activeNotes, activeNoteOffs, pendingNoteOffs, activeNoteOffs[0], minimalDuration, notesOffBeforeRest, durAcumuladaBeforeRest, tickAcum);
                                }
                            }
                            if (channelevent.getParameter1() == MIDIConstants.MSBChangeVolume && !volumeChanged /*ChannelVolume*/)
                            {
                                instrument.volume = midiVolumeToMusicXMLVolume((int)channelevent.getParameter2());
                                volumeChanged = true;
                            }
                            if (channelevent.getParameter1() == MIDIConstants.MSBPan && !panChanged /*ChannelPan*/)
                            {
                                instrument.pan = midiPanToMusicXMLPan((int)channelevent.getParameter2());
                                panChanged = true;
                            }
                            if (channelevent.getParameter1() == MIDIConstants.MSBBankSelect && !midibank /*BankSelect*/)
                            {
                                // The bank select value is stored as value + 1. The program number
                                // below gets the same +1 offset.
                                instrument.midibank = (channelevent.getParameter2() + 1).ToString();
                                midibank = true;
                            }
                        }
                        else if (channelevent.getMidiEvent() == MIDIConstants.ChannelEventProgramChange && !midiprogram /*ProgramChange*/)
                        {
                            instrument.midiprogram = (channelevent.getParameter1() + 1).ToString();
                            midiprogram = true;
                        }
                    }

                    evento = midievent.getEvent();
                    if (MIDIConstants.isMetaEvent(evento.Value))
                    {
                        /*MetaEvent*/
                        MIDIEventMeta metaevent = (MIDIEventMeta)midievent;
                        if (metaevent.getType() == MIDIConstants.MetaEventText /*TextEvent*/)
                        {
                            string datatoAdd = metaevent.getData();
                            // Only text events beginning with "@T" are handled here. The first
                            // becomes the title. Later ones become credits: the first credit is
                            // typed composer and the rest lyricist, with at most three credits
                            // kept in the score.
                            if (datatoAdd.Length >= 2 && datatoAdd.Substring(0, 2).Equals("@T"))
                            {
                                if (!composerAdded)
                                {
                                    dataWriter.setTitle(score, datatoAdd.Substring(2));
                                    composerAdded = true;
                                    titleAdded = true;
                                }
                                else
                                {
                                    credit creditToAdd = new credit();
                                    List<string> creditTypes = new List<string>(creditToAdd.credittype);
                                    List<object> creditTexts = new List<object>(creditToAdd.Items);
                                    formattedtext formattedText = new formattedtext();
                                    formattedText.Value = datatoAdd.Substring(2);
                                    creditTexts.Add(formattedText);

                                    if (!lyricistAdded)
                                    {
                                        creditTypes.Add(MusicXMLConstants.creditComposer);
                                    }
                                    else
                                    {
                                        creditTypes.Add(MusicXMLConstants.creditLyricist);
                                    }
                                    creditToAdd.credittype = creditTypes.ToArray();
                                    creditToAdd.Items = creditTexts.ToArray();
                                    lyricistAdded = true;

                                    List<credit> creditsTemp = new List<credit>();
                                    if (score.credit != null)
                                    {
                                        creditsTemp = new List<credit>(score.credit);
                                    }
                                    if (creditsTemp.Count < 3)
                                    {
                                        creditsTemp.Add(creditToAdd);
                                    }
                                    score.credit = creditsTemp.ToArray();
                                }
                            }
                        }
                        // Spaces are removed only to test for blank names, and the stored text is
                        // the unchanged data. The first track name in the file becomes the title,
                        // and titleAdded is set even when that name is blank. Later names go to
                        // parts that have no name yet.
                        if (metaevent.getType() == MIDIConstants.MetaEventTrackName /*TrackName*/)
                        {
                            string name = metaevent.getData();
                            name = name.Replace(" ", "");
                            if (!titleAdded)
                            {
                                if (name.Length > 0)
                                {
                                    dataWriter.setTitle(score, metaevent.getData());
                                }
                                titleAdded = true;
                            }
                            else if (partInHeader.partname == null)
                            {
                                if (name.Length > 0)
                                {
                                    dataWriter.setTrackName(partInHeader, metaevent.getData());
                                }
                            }
                        }
                        // Lyric and text events after tick 0 are gathered in tick order, but only
                        // until a track with lyrics has been recorded. "@T" text events also
                        // qualify here.
                        if (tickAcum > 0
                            && (metaevent.getType() == MIDIConstants.MetaEventLyrics /*Lyric*/ || metaevent.getType() == MIDIConstants.MetaEventText /*TextEvent*/))
                        {
                            if (metaevent.getData().Length > 0 && trackWithLyrics == -1)
                            {
                                int index = findIndex(lyricsDurations, tickAcum);
                                lyricsDurations.Insert(index, tickAcum);
                                lyrics.Insert(index, metaevent.getData());
                            }
                        }

                        if (metaevent.getType() == MIDIConstants.MetaEventCopyrightNotice /*Copyright*/)
                        {
                            dataWriter.addCopyRight(score, metaevent.getData(), false);
                        }
                        // Time signatures from every track share one global list. When two fall on
                        // the same tick, findIndex places the later one after the earlier.
                        if (metaevent.getType() == MIDIConstants.MetaEventTimeSignature /*TimeSignature*/)
                        {
                            int index = findIndex(duracionesTime, tickAcum);
                            duracionesTime.Insert(index, tickAcum);
                            times.Insert(index, midiTimeSignatureToMusicXMLTimeSignature(metaevent, dataWriter));
                        }
                        if (metaevent.getType() == MIDIConstants.MetaEventKeySignature /*KeySignature*/)
                        {
                            int index = findIndex(duracionesKeysForTrack, tickAcum);
                            duracionesKeysForTrack.Insert(index, tickAcum);
                            keysForTrack.Insert(index, midiKeyToMusicXMLKey(metaevent, dataWriter));
                        }
                        if (metaevent.getType() == MIDIConstants.MetaEventSetTempo /*SetTempo*/)
                        {
                            int index = findIndex(duracionesBPMs, tickAcum);
                            duracionesBPMs.Insert(index, tickAcum);
                            bpms.Insert(index, midiutilites.getBPMFromMidiTempo(metaevent.getData()));
                        }
                    }
                }
                // Set before this track is appended, so it is the index this track will get if
                // kept. If the track is dropped, the next kept track takes that index.
                if (trackWithLyrics == -1 && lyrics.Count > 0)
                    trackWithLyrics = score.part.Length;
                if (firstPitch)
                {
                    if (score.partlist != null)
                    {
                        //PartList
                        List<object> partListItems = new List<object>();
                        if (score.partlist.Items != null)
                        {
                            partListItems = new List<object>(score.partlist.Items);
                        }
                        partListItems.Add(partInHeader);
                        score.partlist.Items = partListItems.ToArray();
                        //Part
                        List<scorepartwisePart> parts = new List<scorepartwisePart>(score.part);
                        parts.Add(part);
                        score.part = parts.ToArray();

                        duraciones.Add(tickAcum);
                        keysList.Add(keysForTrack);
                        duracionesKeysList.Add(duracionesKeysForTrack);

                        // Strictly greater, so on a tie the earliest kept track stays the
                        // fallback.
                        if (keysForTrack.Count > keys.Count)
                        {
                            keys = keysForTrack;
                            duracionesKeys = duracionesKeysForTrack;
                        }
                    }
                    // Any drum note gives a percussion clef. Otherwise the clef is bass if the
                    // average MIDI pitch is below 60 (middle C) and treble if not. nPitches is at
                    // least 1 here because firstPitch was set.
                    if (firstDrum)
                    {
                        claves.Add(dataWriter.createPercussionClef(voice));
                    }
                    else
                    {
                        double averagePitch = (double)pitchSum / (double)nPitches;
                        if (averagePitch < 60)
                        {
                            claves.Add(dataWriter.createFClef(voice));
                        }
                        else
                        {
                            claves.Add(dataWriter.createGClef(voice));
                        }
                    }
                }
            }
            // Keeps the lyric part index in range when the track that supplied lyrics, and every
            // track after it, was dropped.
            if (trackWithLyrics >= score.part.Length)
            {
                trackWithLyrics = score.part.Length - 1;
            }
            List<Preset> instruments = MIDIConstants.getGeneralMidiInstruments();
            // Every part is later padded with a rest to this length, so all parts end together.
            double maxDuration = getMaxDurationAllMeasures(score, times, duracionesTime, ticksPerQuarter);

            // Second pass: one part at a time, the scratch measure's items are moved into real
            // measures.
            for (int i = 0; i < score.part.Length; i++)
            {
                // measureDuration starts at 0, so the first note opens a measure. The two Acum
                // values are ticks filled in the current measure and ticks from the part's start.
                // The i-counters are cursors into the tick-sorted lists. The Separated values and
                // splitAsChord control how a group that overflows the bar is split.
                double measureDuration = 0;
                double actualMeasureDurationAcum = 0;
                double actualDurationAcum = 0;
                scorepartwisePartMeasure measure = null;
                int iTime = 0;
                int iBpm = 0;
                int iKeys = 0;
                int iLyrics = 0;
                double duracionTime = 0;
                // measureSeparated is the written length shared by the current chord group.
                // measurePosSeparated is where split-off remainders are inserted into curMeasure.
                double measureSeparated = -1;
                int measurePosSeparated = -1;
                bool splitAsChord = false;
                bool sharpKey = true;
                // gClef and fClef record a clef change asked for by the current group.
                // attributesAdded is the current measure's attributes element, and indexAdd is
                // where a clef change is inserted.
                clef lastClef = null;
                clef gClef = null;
                clef fClef = null;
                attributes attributesAdded = null;
                int indexAdd = 0;

                // Reads back the header values written in the first pass. The setChannel calls
                // only run for values that differ from the MusicXML defaults.
                scorepart partInHeader = dataReader.getPartInHeader(score.part[i].id);
                int partMidiChannel = dataReader.getMidiChannel(partInHeader);
                int partMidiBank = dataReader.getMidiBank(partInHeader);
                int partMidiProgram = dataReader.getMidiProgram(partInHeader);
                double partVolume = dataReader.getVolume(partInHeader);
                double partPan = dataReader.getPan(partInHeader);
                if (partMidiBank != MusicXMLConstants.defaultBank)
                {
                    dataWriter.setChannelBank(score, dataReader, partMidiBank, partMidiChannel);
                }
                if (partMidiProgram != MusicXMLConstants.defaultProgramNumber)
                {
                    dataWriter.setChannelProgram(score, dataReader, partMidiProgram, partMidiChannel);
                }
                if (partVolume != MusicXMLConstants.defaultVolume)
                {
                    dataWriter.setChannelVolume(score, dataReader, (int)partVolume, partMidiChannel);
                }
                if (partPan != MusicXMLConstants.defaultPan)
                {
                    dataWriter.setChannelPan(score, dataReader, (int)partPan, partMidiChannel);
                }
                // The header channel is 1-based, hence the subtraction before comparing with the
                // percussion channel.
                if (partMidiChannel - 1 == MIDIConstants.percussionChannel)
                {
                    dataWriter.addAllPercussions(partInHeader);
                }

                // Unnamed parts are named "Percussion" with bank 128, or after the General MIDI
                // preset for their 1-based program. A program of 0 or less uses the first preset.
                // A program beyond the list gets the default name plus the part index.
                if (partInHeader.partname == null)
                {
                    if (partMidiChannel - 1 == MIDIConstants.percussionChannel)
                    {
                        dataWriter.setTrackName(partInHeader, "Percussion");
                        dataWriter.setMidiBank(partInHeader, 128);
                    }
                    else
                    {
                        if (partMidiProgram <= instruments.Count)
                        {
                            dataWriter.setTrackName(partInHeader, instruments[Math.Max(partMidiProgram, 1) - 1].Preset_Name);
                        }
                        else
                        {
                            dataWriter.setTrackName(partInHeader, Constants.defaultTrackName + i);
                        }
                    }
                }

                // A part without key events uses the key list of the track that had the most.
                List<key> keysToAdd = keysList[i];
                List<long> duracionKeyToAdd = duracionesKeysList[i];
                if (keysToAdd.Count == 0)
                {
                    keysToAdd = keys;
                    duracionKeyToAdd = duracionesKeys;
                }

                // A working copy of the scratch measure. Split remainders, forwards, backups and
                // the padding rest are inserted into it, and because Count is re-read they are
                // visited later in this same loop.
                List<object> curMeasure = new List<object>(score.part[i].measure[0].Items);
                for (int j = 0; j < curMeasure.Count; j++)
                {
                    object o = curMeasure[j];
                    if (o.GetType() == typeof(note))
                    {
                        note notePlaying = (note)o;

                        double duracion = 0;
                        if (notePlaying.getDuration() != null)
                        {
                            duracion = (double)notePlaying.getDuration().Value;
                        }

                        // A note without the chord flag starts a new group. All bar-line,
                        // attribute, tempo and lyric decisions are made on group starts.
                        if (!notePlaying.hasChord())
                        {
                            // First the clef change asked for by the previous group is applied to
                            // the measure it went into.
                            if (measure != null)
                            {
                                lastClef = parseClefs(lastClef, gClef, fClef, measure, indexAdd, attributesAdded);
                            }
                            // The current measure is full, so a new one is appended to the part.
                            if (actualMeasureDurationAcum >= measureDuration)
                            {
                                actualMeasureDurationAcum = 0;
                                measure = dataWriter.createMeasure(score.part[i].measure.Length);
                                List<scorepartwisePartMeasure> measures = new List<scorepartwisePartMeasure>(score.part[i].measure);
                                measures.Add(measure);
                                score.part[i].measure = measures.ToArray();
                                indexAdd = j;

                                attributes atributtesToAdd = new attributes();
                                // Length 2 means measure 0 plus the first real measure. It gets
                                // divisions, the opening clef, and a default 4/4 in C major, which
                                // a signature at tick 0 overrides in the loops below.
                                if (score.part[i].measure.Length == 2)
                                {
                                    atributtesToAdd.divisions = ticksPerQuarter;
                                    List<clef> clefs = new List<clef>();
                                    clefs.Add(claves[i]);
                                    atributtesToAdd.clef = clefs.ToArray();
                                    lastClef = claves[i];
                                    List<time> timesAdd = new List<time>();
                                    time timeToInit = dataWriter.createTime(4, 4);
                                    timesAdd.Add(timeToInit);
                                    atributtesToAdd.time = timesAdd.ToArray();
                                    measureDuration = dataWriter.calcularDuracionCompas(timeToInit, ticksPerQuarter);
                                    List<key> keysAdd = new List<key>();
                                    keysAdd.Add(dataWriter.createKey(0, MusicXMLConstants.major));
                                    atributtesToAdd.key = keysAdd.ToArray();
                                    attributesAdded = atributtesToAdd;
                                }

                                // Applies every time signature whose tick has been reached. The
                                // last one wins and sets the new measure length. Positions compare
                                // in ticks because the written durations use ticksPerQuarter as
                                // divisions.
                                while (iTime < duracionesTime.Count && actualDurationAcum >= duracionesTime[iTime])
                                {
                                    measureDuration = dataWriter.calcularDuracionCompas(times[iTime], ticksPerQuarter);
                                    List<time> times1 = new List<time>();
                                    times1.Add(times[iTime]);
                                    atributtesToAdd.time = times1.ToArray();
                                    iTime++;
                                }
                                // Same catch-up for keys. Non-negative fifths make later
                                // respelling use sharps, and negative fifths make it use flats.
                                while (iKeys < duracionKeyToAdd.Count && actualDurationAcum >= duracionKeyToAdd[iKeys])
                                {
                                    List<key> keys1 = new List<key>();
                                    keys1.Add(keysToAdd[iKeys]);
                                    atributtesToAdd.key = keys1.ToArray();
                                    int indexKey = keysToAdd[iKeys].getFifthsInt();
                                    if (indexKey >= 0)
                                    {
                                        sharpKey = true;
                                    }
                                    else
                                    {
                                        sharpKey = false;
                                    }
                                    iKeys++;
                                }

                                if (atributtesToAdd.time != null || atributtesToAdd.key != null)
                                {
                                    List<object> measureTemp = new List<object>(measure.Items);
                                    measureTemp.Add(atributtesToAdd);
                                    measure.Items = measureTemp.ToArray();
                                }
                            }
                            fClef = null;
                            gClef = null;
                            attributesAdded = null;

                            if (measure != null)
                            {
                                // A clef change for this group would be inserted before its first
                                // item.
                                indexAdd = measure.Items.Length;
                                // Tempo marks are written only into the first part.
                                if (i == 0)
                                {
                                    while (iBpm < bpms.Count && actualDurationAcum >= duracionesBPMs[iBpm])
                                    {
                                        List<object> measureTemp = new List<object>(measure.Items);
                                        measureTemp.Add(dataWriter.createTempo(bpms[iBpm]));
                                        measure.Items = measureTemp.ToArray();
                                        iBpm++;
                                    }
                                }
                            }

                            // Every lyric whose tick has been reached is attached to this group's
                            // first note, so several can land on one note.
                            if (trackWithLyrics == i)
                            {
                                while (iLyrics < lyricsDurations.Count && actualDurationAcum >= lyricsDurations[iLyrics])
                                {
                                    dataWriter.addNoteLyrics(notePlaying, lyrics[iLyrics], false);
                                    iLyrics++;
                                }
                            }

                            // The group's length is its longest member. Only the part that fits
                            // the bar is written, rounded down to a plain or dotted value. In 4/4
                            // at 480 per quarter (1920 ticks) with 1440 filled, a 960-tick group
                            // is written as 480, and the other 480 becomes a tied remainder.
                            duracion = (double)getLongestDuration(curMeasure, j);
                            measureSeparated = duracion;

                            duracionTime = getRoundedDuration(Math.Min(duracion, measureDuration - actualMeasureDurationAcum), ticksPerQuarter, MusicXMLConstants.index64);
                            measurePosSeparated = dataWriter.getFinalIndex(curMeasure, j, duracionTime);
                            splitAsChord = false;
                        }
                        else
                        {
                            // Chord members take the group's length so that they split at the same
                            // point as the first note.
                            if (measureSeparated != duracion)
                            {
                                dataWriter.setDuration(notePlaying, (decimal)measureSeparated);
                                duracion = measureSeparated;
                            }
                        }

                        // A pitch at or above 72 asks for treble, and one at or below 48 asks for
                        // bass, an octave either side of middle C. parseClefs acts on this only
                        // when the group asked for a single clef.
                        if (notePlaying.getPitch() != null)
                        {
                            int pitch = musicXMLMidiConversor.musicXMLPitchToMidiPitch(notePlaying.getPitch());
                            if (pitch >= 72)
                            {
                                gClef = dataWriter.createGClef(voice);
                            }
                            else if (pitch <= 48)
                            {
                                fClef = dataWriter.createFClef(voice);
                            }
                        }

                        List<object> itemsMeasure = new List<object>(measure.Items);
                        dataWriter.addNote(notePlaying, itemsMeasure, -1);
                        measure.Items = itemsMeasure.ToArray();
                        // Any part beyond the written length becomes a cloned note with a stop
                        // tie, inserted after the group so that it starts the next bar. The first
                        // remainder is not a chord member, and later ones are. A note's onset span
                        // is split between the two notes the same way.
                        double sobrante = duracion - duracionTime;
                        dataWriter.setDuration(notePlaying, (decimal)duracionTime);
                        if (sobrante > 0)
                        {
                            if (!notePlaying.isRest())
                            {
                                dataWriter.AddNoteTie(notePlaying, startstop.start, false);
                            }

                            note noteToAdd = cloneNote(notePlaying);
                            if (notePlaying.durAcumulada > duracionTime)
                            {
                                noteToAdd.durAcumulada = notePlaying.durAcumulada - duracionTime;
                                notePlaying.durAcumulada = duracionTime;
                            }
                            else
                            {
                                noteToAdd.durAcumulada = 0;
                            }

                            if (!notePlaying.isRest())
                            {
                                dataWriter.AddNoteTie(noteToAdd, startstop.stop, true);
                                dataWriter.setChord(noteToAdd, splitAsChord);
                            }

                            dataWriter.setDuration(noteToAdd, (decimal)sobrante);
                            dataWriter.addNote(noteToAdd, curMeasure, measurePosSeparated);

                            measurePosSeparated++;
                            splitAsChord = true;
                        }
                        // The note type is filled from the final written duration, after any
                        // split.
                        dataWriter.fillMusicXMLNoteType(notePlaying, ticksPerQuarter);

                        // Respelled with the sharp or flat preference of the key now in force.
                        pitch noteTypePitch = notePlaying.getPitch();
                        if (noteTypePitch != null)
                        {
                            int pitch = dataWriter.musicXMLPitchToMidiPitch(noteTypePitch);
                            dataWriter.setPitch(notePlaying, midiPitchToMusicXMLPitch(pitch, sharpKey));
                        }

                        // The counters advance by the written length. If the onset span differs, a
                        // forward (span longer) or backup (span shorter) is inserted after the
                        // group, so the next onset lands at its original tick.
                        if (!notePlaying.hasChord())
                        {
                            if (notePlaying.getDuration() != null)
                            {
                                duracion = (double)notePlaying.getDuration().Value;
                            }
                            actualMeasureDurationAcum = actualMeasureDurationAcum + duracion;
                            actualDurationAcum = actualDurationAcum + duracion;

                            double antesDeEsperar = notePlaying.durAcumulada - duracion;

                            if (antesDeEsperar > 0)
                            {
                                int index = dataWriter.getFinalIndex(curMeasure, j, 0);
                                forward forw = new forward();
                                forw.duration = (decimal)antesDeEsperar;
                                curMeasure.Insert(index, forw);
                            }
                            else if (antesDeEsperar < 0)
                            {
                                int index = dataWriter.getFinalIndex(curMeasure, j, 0);
                                backup bac = new backup();
                                bac.duration = (decimal)Math.Abs(antesDeEsperar);
                                curMeasure.Insert(index, bac);
                            }
                        }
                    }
                    // Backups and forwards move the time counters and are copied into the current
                    // real measure.
                    if (o.GetType() == typeof(backup))
                    {
                        backup bac = (backup)o;
                        actualMeasureDurationAcum = actualMeasureDurationAcum - (double)bac.duration;
                        actualDurationAcum = actualDurationAcum - (double)bac.duration;
                        dataWriter.addBackup(bac, measure, -1);
                    }
                    if (o.GetType() == typeof(forward))
                    {
                        forward forw = (forward)o;
                        actualMeasureDurationAcum = actualMeasureDurationAcum + (double)forw.duration;
                        actualDurationAcum = actualDurationAcum + (double)forw.duration;
                        dataWriter.addForward(forw, measure, -1);
                    }
                    // After the last item, a rest up to maxDuration is appended. Its onset span
                    // equals its length, so it gets no forward or backup, and it is split across
                    // bars like any other note.
                    if (curMeasure.Count - 1 == j)
                    {
                        double differenceRemaining = maxDuration - actualDurationAcum;
                        if (differenceRemaining > 0)
                        {
                            note rest = dataWriter.createNoteRest(voice);
                            dataWriter.setDuration(rest, (decimal)differenceRemaining);
                            rest.durAcumulada = differenceRemaining;
                            curMeasure.Add(rest);
                        }
                    }
                }
                if (measure != null)
                {
                    lastClef = parseClefs(lastClef, gClef, fClef, measure, indexAdd, attributesAdded);
                }
                // Removes the scratch measure 0 now that all its items have been moved.
                List<scorepartwisePartMeasure> measuresList = new List<scorepartwisePartMeasure>(score.part[i].measure);
                measuresList.RemoveAt(0);
                score.part[i].measure = measuresList.ToArray();
            }
            return score;
        }

        /// <summary>
        /// Simulates the bar layout of each part from the onset spans of non-chord notes. Each time
        /// the current bar is full, it adds one bar length (using the time signature in force) to
        /// the running total. One more bar is added if the last bar holds anything. It returns the
        /// largest total across parts, the length every part is padded to.
        /// </summary>
        private double getMaxDurationAllMeasures(scorepartwise score, List<time> times, List<long> duracionesTime, int ticksPerQuarter)
        {
            double max = 0;
            for (int i = 0; i < score.part.Length; i++)
            {
                time timeActual = dataWriter.createTime(4, 4);
                double measureDuration = 0;
                double actualMeasureDurationAcum = 0;
                double actualDurationAcum = 0;
                int iTime = 0;
                List<object> curMeasure = new List<object>(score.part[i].measure[0].Items);
                for (int j = 0; j < curMeasure.Count; j++)
                {
                    object o = curMeasure[j];
                    if (o.GetType() == typeof(note))
                    {
                        note notePlaying = (note)o;
                        if (!notePlaying.hasChord())
                        {
                            while (actualMeasureDurationAcum >= measureDuration)
                            {
                                actualMeasureDurationAcum = actualMeasureDurationAcum - measureDuration;
                                while (iTime < duracionesTime.Count && actualDurationAcum >= duracionesTime[iTime])
                                {
                                    timeActual = times[iTime];
                                    iTime++;
                                }
                                measureDuration = dataWriter.calcularDuracionCompas(timeActual, ticksPerQuarter);
                                actualDurationAcum = actualDurationAcum + measureDuration;
                            }
                            actualMeasureDurationAcum = actualMeasureDurationAcum + notePlaying.durAcumulada;
                        }
                    }
                }
                if (actualMeasureDurationAcum > 0)
                {
                    actualDurationAcum = actualDurationAcum + measureDuration;
                }
                max = Math.Max(max, actualDurationAcum);
            }
            return max;
        }

        /// <summary>
        /// Halves ticksPerQuarter once for each index step between indexQuarter and indexPresition.
        /// If indexPresition is not below indexQuarter, ticksPerQuarter is returned unchanged.
        /// </summary>
        private double getMinimalDuration(int ticksPerQuarter, int indexPresition)
        {
            double initialDuration = ticksPerQuarter;
            for (int i = MusicXMLConstants.indexQuarter; i > indexPresition; i--)
            {
                initialDuration = initialDuration / 2;
            }
            return initialDuration;
        }

        /// <summary>
        /// Builds a new note holding only the rest, chord, pitch or unpitched, and duration items,
        /// plus voice and instrument. ItemsElementName must list the same kinds in the same order
        /// as Items. The caller sets ties, chord flag, duration and durAcumulada afterwards.
        /// </summary>
        private note cloneNote(note originalNote)
        {
            note clone = new note();
            List<object> itemsNote = new List<object>();
            List<ItemsChoiceType1> itemsElements = new List<ItemsChoiceType1>();
            if (originalNote.isRest())
            {
                itemsNote.Add(new rest());
                itemsElements.Add(ItemsChoiceType1.rest);
            }
            if (originalNote.hasChord())
            {
                itemsNote.Add(new empty());
                itemsElements.Add(ItemsChoiceType1.chord);
            }
            if (originalNote.getPitch() != null)
            {
                itemsNote.Add(clonePitch(originalNote.getPitch()));
                itemsElements.Add(ItemsChoiceType1.pitch);
            }
            if (originalNote.getUnpitched() != null)
            {
                itemsNote.Add(cloneUnPitch(originalNote.getUnpitched()));
                itemsElements.Add(ItemsChoiceType1.unpitched);
            }
            if (originalNote.getDuration().HasValue)
            {
                itemsNote.Add(originalNote.getDuration());
                itemsElements.Add(ItemsChoiceType1.duration);
            }
            if (originalNote.voice != null)
            {
                clone.voice = originalNote.voice;
            }
            if (originalNote.instrument != null)
            {
                clone.instrument = originalNote.instrument;
            }
            clone.Items = itemsNote.ToArray();
            clone.ItemsElementName = itemsElements.ToArray();
            return clone;
        }

        /// <summary>
        /// A separate pitch object, so respelling the clone leaves the original note's pitch
        /// untouched.
        /// </summary>
        private pitch clonePitch(pitch originalPitch)
        {
            pitch cloned = new pitch();
            cloned.alter = originalPitch.alter;
            cloned.octave = originalPitch.octave;
            cloned.step = originalPitch.step;
            return cloned;
        }

        private unpitched cloneUnPitch(unpitched unpitched)
        {
            return new unpitched(unpitched.displaystep, unpitched.displayoctave);
        }

        /// <summary>
        /// Switches clef only when the group asked for exactly the other clef: from bass to treble
        /// when a high note and no low note appeared, and the reverse. It uses Equals against a
        /// newly created clef. A new attributes element is inserted at indexAdd if the measure has
        /// none, and the clef now in force is returned.
        /// </summary>
        private clef parseClefs(clef curClef, clef GClefToAdd, clef FClefToAdd, scorepartwisePartMeasure measure, int indexAdd, attributes attributesAdded)
        {
            List<object> curMeasure = new List<object>(measure.Items);

            if (curClef != null)
            {
                if (curClef.Equals(dataWriter.createFClef(voice)) && GClefToAdd != null && FClefToAdd == null)
                {
                    if (attributesAdded == null)
                    {
                        attributesAdded = new attributes();
                        curMeasure.Insert((indexAdd), attributesAdded);
                    }
                    List<clef> claves = new List<clef>();
                    claves.Add(GClefToAdd);
                    attributesAdded.clef = claves.ToArray();
                    curClef = GClefToAdd;
                }
                if (curClef.Equals(dataWriter.createGClef(voice)) && FClefToAdd != null && GClefToAdd == null)
                {
                    if (attributesAdded == null)
                    {
                        attributesAdded = new attributes();
                        curMeasure.Insert((indexAdd), attributesAdded);
                    }
                    List<clef> claves = new List<clef>();
                    claves.Add(FClefToAdd);
                    attributesAdded.clef = claves.ToArray();
                    curClef = FClefToAdd;
                }
            }
            measure.Items = curMeasure.ToArray();
            return curClef;
        }

        /// <summary>
        /// Scans from initialIndex over the chord members that follow, skipping non-note items, and
        /// stops at the next non-chord note. A missing duration counts as 0. The -1 only marks that
        /// no note has been read yet.
        /// </summary>
        private decimal? getLongestDuration(List<object> curMeasure, int initialIndex)
        {
            int minValue = -1;
            decimal? maxDuration = minValue;
            for (int i = initialIndex; i < curMeasure.Count; i++)
            {
                object o = curMeasure[i];
                if (o.GetType() == typeof(note))
                {
                    note notePlaying = (note)o;

                    if (!notePlaying.hasChord() && !(i == initialIndex))
                    {
                        break;
                    }
                    decimal? duracion = 0M;
                    if (notePlaying.getDuration() != null)
                    {
                        duracion = notePlaying.getDuration();
                    }

                    if (maxDuration == minValue)
                    {
                        maxDuration = duracion;
                    }
                    else
                    {
                        maxDuration = Math.Max(maxDuration.Value, duracion.Value);
                    }
                }
            }
            return maxDuration;
        }

        /// <summary>
        /// Rounds to the nearest grid multiple, never below 0. Math.Round rounds halves to even, so
        /// on a grid of 30, 45 becomes 60 and 15 becomes 0.
        /// </summary>
        private double roundNoteDuration(double duration, double minimalDuration)
        {
            int multiplier = Math.Max(0, (int)Math.Round(duration / minimalDuration));
            return minimalDuration * multiplier;
        }

        /// <summary>
        /// Starts from the grid unit and doubles while the double still fits, then adds a dot if it
        /// fits, and caps the result at 8 quarters. At 480 per quarter, 700 gives 480 and 750 gives
        /// 720. A duration smaller than the grid unit still returns the unit.
        /// </summary>
        private double getRoundedDuration(double duration, int ticksPerQuarter, int indexPresition)
        {
            double nextDuration = ticksPerQuarter;
            for (int i = MusicXMLConstants.indexQuarter; i > indexPresition; i--)
            {
                nextDuration = nextDuration / 2;
            }

            while (nextDuration * 2 <= duration)
            {
                nextDuration = nextDuration * 2;
            }
            if (nextDuration + nextDuration / 2 <= duration)
            {
                nextDuration = nextDuration + nextDuration / 2;
            }
            return Math.Min(nextDuration, ticksPerQuarter * 8);
        }

        /// <summary>
        /// Same as getRoundedDuration, except the dot is tried only when dots is 2 or more, so dots
        /// = 1 always gives an undotted value.
        /// </summary>
        private double getRoundedDurationWithDots(double duration, int ticksPerQuarter, int indexPresition, int dots)
        {
            double nextDuration = ticksPerQuarter;
            for (int i = MusicXMLConstants.indexQuarter; i > indexPresition; i--)
            {
                nextDuration = nextDuration / 2;
            }

            while (nextDuration * 2 <= duration)
            {
                nextDuration = nextDuration * 2;
            }
            if (dots >= 2 && nextDuration + nextDuration / 2 <= duration)
            {
                nextDuration = nextDuration + nextDuration / 2;
            }
            return Math.Min(nextDuration, ticksPerQuarter * 8);
        }

        /// <summary>
        /// Handles every sounding note on the event's channel and key, so overlapping notes of the
        /// same key all close, each recorded with the current tick. A note still at zero length is
        /// given minimalDuration and queued in notesOffPendientes, and stays sounding until time
        /// advances. Others are removed from both parallel lists, and cont-- keeps the index
        /// aligned after RemoveAt.
        /// </summary>
        public void removeNote(List<note> notesOn, List<MIDIEventChannel> notesMidi, List<MIDIEventChannel> notesOffPendientes, MIDIEventChannel channelevent, double minimalDuration, List<note> notesOffBeforeRest, List<long> durAcumuladaBeforeRest, long durAcumulada)
        {
            for (int cont = 0; cont < notesOn.Count; cont++)
            {
                if (notesMidi[cont].getMidiChannel() == channelevent.getMidiChannel())
                {
                    if (notesMidi[cont].getParameter1() == channelevent.getParameter1())
                    {
                        decimal? duracionPitch = 0M;
                        if (notesOn[cont].getDuration() != null)
                            duracionPitch = notesOn[cont].getDuration();
                        notesOffBeforeRest.Add(notesOn[cont]);
                        durAcumuladaBeforeRest.Add(durAcumulada);
                        if (duracionPitch == 0)
                        {
                            dataWriter.setDuration(notesOn[cont], (decimal)minimalDuration);
                            notesOffPendientes.Add(notesMidi[cont]);
                        }
                        else
                        {
                            notesMidi.RemoveAt(cont);
                            notesOn.RemoveAt(cont);
                            cont--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the position just after the last entry not greater than the value, so equal
        /// ticks insert after existing ones. [0, 960, 1920] with 960 gives 2, and an empty list
        /// gives 0.
        /// </summary>
        private int findIndex(List<long> duraciones, long duracionAcumulada)
        {
            for (int i = duraciones.Count - 1; i >= 0; i--)
            {
                if (duraciones[i] <= duracionAcumulada)
                {
                    return i + 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// The first data byte is the signed count of sharps or flats in two's complement, so 253
        /// becomes -3. The second byte is the MIDI mode.
        /// </summary>
        private key midiKeyToMusicXMLKey(MIDIEventMeta metaevent, MusicXMLDataWriter dataWriter)
        {
            int fifths = (byte)metaevent.getData()[0];
            if (fifths > 127)
            {
                fifths = fifths - 256;
            }
            int mode = (byte)metaevent.getData()[1];
            return dataWriter.createKey(fifths, midiModeToMusicXMLMode(mode));
        }

        /// <summary>
        /// The denominator is stored as a power-of-two exponent, so data 6, 3 gives 6/8.
        /// </summary>
        private time midiTimeSignatureToMusicXMLTimeSignature(MIDIEventMeta metaevent, MusicXMLDataWriter dataWriter)
        {
            int beats = metaevent.getData()[0];
            int beatType = metaevent.getData()[1];

            return dataWriter.createTime(beats, (int)Math.Pow(2, beatType));
        }

        /// <summary>
        /// Maps 0..127 with 64 as center onto roughly -90..90 using integer arithmetic: 0 gives -90
        /// and 127 gives 88. A negative input is treated as center.
        /// </summary>
        public int midiPanToMusicXMLPan(int pan)
        {
            if (pan < 0)
            {
                pan = 64;
            }
            pan = pan - 64;
            return (pan * 90 / 64);
        }

        /// <summary>
        /// Maps 0..127 to 0..100 with integer division, so 100 gives 78. A negative input is
        /// treated as full volume.
        /// </summary>
        public int midiVolumeToMusicXMLVolume(int volume)
        {
            if (volume < 0)
            {
                volume = 127;
            }
            volume = Math.Max(volume, 0);
            return (volume * 100 / 127);
        }

        /// <summary>
        /// Maps a value centered on 64 to -1..1. 127 is raised to 128 so that the top of the range
        /// reaches exactly 1.0.
        /// </summary>
        public double midiPitchBendToMisicXMLBend(int bend)
        {
            if (bend == 127)
            {
                bend = 128;
            }
            bend = bend - 64;
            return (bend / 64.0);
        }

        /// <summary>
        /// 1..64 gives normal vibrato and 65..127 gives wide vibrato. 0 or anything outside that
        /// range gives null.
        /// </summary>
        public string midiVibratoToMisicXMLVibrato(int vibrato)
        {
            if (vibrato > 0 && vibrato <= 64)
            {
                return MusicXMLConstants.vibrato;
            }
            if (vibrato > 64 && vibrato <= 127)
            {
                return MusicXMLConstants.wideVibrato;
            }
            return null;
        }

        /// <summary>
        /// Any mode other than the MIDI major value is treated as minor.
        /// </summary>
        public string midiModeToMusicXMLMode(int mode)
        {
            if (mode == MIDIConstants.major)
            {
                return MusicXMLConstants.major;
            }
            return MusicXMLConstants.minor;
        }

        /// <summary>
        /// Subtracting 12 makes MIDI 60 land in octave 4. A pitch class that is not in
        /// NUMBER_NATURAL_NOTES is moved one semitone down with alter +1 when sostenido is set, or
        /// one semitone up with alter -1 otherwise. The octave always comes from the unaltered
        /// value.
        /// </summary>
        public pitch midiPitchToMusicXMLPitch(int pitch, bool sostenido)
        {
            pitch = pitch - 12;
            global::pitch result = new global::pitch();
            int remainbitNote = pitch % 12;
            int remainbitOctaveIndex = getNoteIndex(Constants.NUMBER_NATURAL_NOTES, remainbitNote);
            int alter = 0;
            if (remainbitOctaveIndex == -1)
            {
                if (sostenido)
                {
                    remainbitNote--;
                    alter = 1;
                }
                else
                {
                    remainbitNote++;
                    alter = -1;
                }
                remainbitNote = remainbitNote % 12;
            }
            remainbitOctaveIndex = getNoteIndex(Constants.NUMBER_NATURAL_NOTES, remainbitNote);
            result.step = MusicXMLConstants.musicXMLPitches[remainbitOctaveIndex];
            result.octave = (pitch / 12 + "");
            if (alter != 0)
            {
                result.alter = alter;
            }
            return result;
        }

        /// <summary>
        /// Linear search that returns the first matching index, or -1 when the value is absent.
        /// </summary>
        private int getNoteIndex(int[] numbersNote, int note)
        {
            for (int i = 0; i < numbersNote.Length; i++)
            {
                if (numbersNote[i] == note)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
