/*
 * Plays parsed MIDI files through a software synthesizer that is opened at construction.
 * playMidiFile starts a background task that loads the soundfonts the file needs, turns the file
 * into timed packages, waits out each package's delay and sends the converted event to the
 * matching synthesizer channel. The playing flag is shared between that task and stopPlayback,
 * which ends the loop at its next check; extra packages are then sent. currentPlayPosition sums
 * the time waited. setMidiPlayer must be called before playback, because the preset lists and
 * soundfont bytes come from that player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using com.sun.media.sound;
using WelteRix.midi;
using WelteRix.midiTools;
using WelteRix.environmentModels;
using WelteRix.sf2;
using WelteRix.utilities;
using WelteRix.xamarinFormsDrawingSkia;
using WelteRix.softSynth.sound;
using javax.sound.midi;
using streams;

namespace WelteRix.softSynth
{
    public class SoftSynth:MidiPlayerModel
    {
        private SoftSynthesizer synth;
        private MidiUSBPackageGenerator packageGenerator=new MidiUSBPackageGenerator();
        /// <summary>
        /// Soundfont paths already chosen by loadSoundfonts in any earlier play. It is never
        /// cleared, so each file is returned for loading at most once per instance.
        /// </summary>
        private List<string> alreadyLoadedsf2Files = new List<string>();
        private SF2 soundfontParser = new SF2();
        private FileManagerPlatform fileManagerPlatform = new FileManagerPlatform();
        private bool playing;
        private long currentPlayPosition;
        private MidiPlayer midiPlayer;

        /// <summary>
        /// The synthesizer is opened here and stays open until destroy.
        /// </summary>
        public SoftSynth()
        {
            synth = new SoftSynthesizer();
            synth.open();
        }

        /// <summary>
        /// Reads the embedded soundfont through ExtractResource, passes the array as the sbyte[]
        /// the Java-style stream takes by casting through object, and loads every instrument in it.
        /// </summary>
        public void loadDefaultSoundfont()
        {
            byte[] bytes = ExtractResource("__Florestan_Basic_GM_GS.sf2");
            InputStream inputStream = new ByteArrayInputStream((sbyte[])(object)bytes);
            Soundbank soundbank = MidiSystem.getSoundbank(inputStream);
            synth.loadAllInstruments(soundbank);
        }
        /// <summary>
        /// Locates the resource in the assembly that defines ScoreScreen and reads its whole length
        /// into one array with a single Read call.
        /// </summary>
        public byte[] ExtractResource(string filename)
        {
            var asm = typeof(ScoreScreen).GetTypeInfo().Assembly;
            using (var resFilestream = GetEmbeddedResourceStream(asm, filename))
            {
                if (resFilestream == null) return null;
                var ba = new byte[resFilestream.Length];
                resFilestream.Read(ba, 0, ba.Length);
                return ba;
            }
        }
        /// <summary>
        /// Matches on a case-insensitive name suffix because manifest resource names carry a
        /// namespace prefix. Throws when no name, or more than one name, ends with the given file
        /// name, so the match must be unique.
        /// </summary>
        public Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            var resourceNames = assembly.GetManifestResourceNames();
            var resoureceNames = resourceNames.Where(x => x.EndsWith(resourceFileName, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (!resoureceNames.Any()) throw new Exception(string.Format("Resource ending with {0} not found.", resourceFileName));
            if (resoureceNames.Count() > 1)
                throw new Exception(string.Format("Multiple resources ending with {0} found: {1}{2}", resourceFileName, Environment.NewLine, string.Join(Environment.NewLine, resoureceNames)));
            return assembly.GetManifestResourceStream(resoureceNames.Single());
        }

        public void setScorePartWise(scorepartwise scorePartwise)
        {

        }

        /// <summary>
        /// Returns at once while playback runs on a thread-pool task; a MidiUnavailableException
        /// there is caught and ignored.
        /// </summary>
        public void playMidiFile(MIDIFile midiFile)
        {
            Task.Run(async () =>
            {
                try
                {
                    await playMidiFile(midiFile, synth);
                }
                catch (MidiUnavailableException)
                {

                }
            });

        }
        /// <summary>
        /// Sets channel 0 to program 3, starts note 60 at velocity 127 and blocks the calling
        /// thread for 8 seconds.
        /// </summary>
        public void noteOn()
        {
            MidiChannel[] channels = synth.channels;
            MidiChannel c1 = channels[0];
            c1.programChange(3);
            c1.noteOn(60, 127);

            Task.Delay(8000).Wait();
        }

        /// <summary>
        /// Each sf2 path from loadSoundfonts is read through midiPlayer, and all of its instruments
        /// are added to the given synthesizer before any event is sent.
        /// </summary>
        public async Task playMidiFile(MIDIFile midiToPlay, SoftSynthesizer synth)
        {
            
           List<string> sf2Files = await loadSoundfonts(midiToPlay);
           foreach (string sf2 in sf2Files)
           {

               byte[] bytes = await midiPlayer.getByteArrayFromFile(sf2);
               InputStream inputStream = new ByteArrayInputStream((sbyte[])(object)bytes);
               Soundbank soundbank = MidiSystem.getSoundbank(inputStream);
               synth.loadAllInstruments(soundbank);
           }

           currentPlayPosition = 0;
           playing = true;
           MidiChannel[] channels = synth.channels;
           List<MIDIPackage> packages = packageGenerator.generateMidiPackages(midiToPlay);



            // Delta times are waited out with Task.Delay, so they are treated as milliseconds.
            // Waiting in slices of at most MAX_TIME_MIDI_PACKG lets a stop be noticed between
            // slices. With a cap of 100, a delta of 250 is slept as 100, 100 and 50, which adds
            // 250 to the position.
            foreach (MIDIPackage package in packages)
            {
                long time = package.getDeltaTime();
                while (time > 0 && playing)
                {
                    long currentTimeSleep = Math.Min(time, Constants.MAX_TIME_MIDI_PACKG);
                    await Task.Delay((int)currentTimeSleep);
                    currentPlayPosition += currentTimeSleep;
                    time -= currentTimeSleep;
                }

                // The package's event is still sent if playing turned false during the wait; the
                // break after it then ends the loop.
                MIDIEventChannel midiEvent = packageGenerator.convertMIDIPackageToMIDIEvent(package);
                playEvent(midiEvent, channels);

                if (!playing)
                    break;

            }
            // Only after a stop, the packages from crearPaquetesSilenciaNotas are converted and
            // sent the same way; playing is then cleared in every case.
            if (!playing)
            {
                List<MIDIPackage> lastPackages = packageGenerator.crearPaquetesSilenciaNotas();
                foreach (MIDIPackage package in lastPackages)
                {

                    MIDIEventChannel midiEvent = packageGenerator.convertMIDIPackageToMIDIEvent(package);
                    playEvent(midiEvent, channels);

                }
            }
            playing = false;


        }

        public void setMidiPlayer(MidiPlayer midiPlayer)
        {
            this.midiPlayer = midiPlayer;
        }

        /// <summary>
        /// Collects the soundfont paths to load. For every program-change event in any track, each
        /// preset whose program equals the event's first parameter contributes its file, and every
        /// percussion preset contributes its file too. Matching uses the program number alone. A
        /// path already in alreadyLoadedsf2Files is skipped, so two program changes to the same
        /// program yield that file once, and a file taken in an earlier play is not returned again.
        /// </summary>
        async Task<List<string>> loadSoundfonts(MIDIFile midiToPlay)
        {
            List<string> sf2Files = new List<string>();
            List<Preset> presets = await midiPlayer.getPresetListAllSoundfonts();
      
            foreach (MIDITrack t in midiToPlay.getTrack())
            {
                foreach (MIDIEvent midiEvent in t.getEvent())
                {
                    if (MIDIConstants.isChannelEvent((byte)midiEvent.getEvent()))
                    {
                        MIDIEventChannel channelEvent = (MIDIEventChannel)midiEvent;
                        if (channelEvent.getMidiEvent() == MIDIConstants.ChannelEventProgramChange)
                        {
                            foreach (Preset p in presets)
                            {
                                if (channelEvent.getParameter1() == p.program && !alreadyLoadedsf2Files.Contains(p.Soundfont_path))
                                {
                                    sf2Files.Add(p.Soundfont_path);
                                    alreadyLoadedsf2Files.Add(p.Soundfont_path);
                                }
                            }
                        }

                    }
                }
            }
            foreach (Preset p in presets)
            {
                if (soundfontParser.isPercussionPreset(p) && !alreadyLoadedsf2Files.Contains(p.Soundfont_path))
                {
                    sf2Files.Add(p.Soundfont_path);
                    alreadyLoadedsf2Files.Add(p.Soundfont_path);
                }
            }

            return sf2Files;
        }
        /// <summary>
        /// Dispatches on the event type to the channel numbered by getMidiChannel. Note on, note
        /// off, aftertouch and controller events use both parameters; pitch bend and program change
        /// use only the first; other types are ignored.
        /// </summary>
        void playEvent(MIDIEventChannel midiEvent,MidiChannel[] channels)
        {
            if (midiEvent.getMidiEvent() == MIDIConstants.ChannelEventNoteOn)
            {
                channels[midiEvent.getMidiChannel()].noteOn(midiEvent.getParameter1().Value, midiEvent.getParameter2().Value);

            }
            if (midiEvent.getMidiEvent() == MIDIConstants.ChannelEventNoteOff)
            {
                channels[midiEvent.getMidiChannel()].noteOff(midiEvent.getParameter1().Value, midiEvent.getParameter2().Value);

            }
            if (midiEvent.getMidiEvent() == MIDIConstants.ChannelEventPitchBend)
            {
                channels[midiEvent.getMidiChannel()].setPitchBend(midiEvent.getParameter1().Value);

            }
            if (midiEvent.getMidiEvent() == MIDIConstants.ChannelEventProgramChange)
            {
                channels[midiEvent.getMidiChannel()].programChange(midiEvent.getParameter1().Value);

            }
            if (midiEvent.getMidiEvent() == MIDIConstants.ChannelEventNoteAftertouch)
            {
                channels[midiEvent.getMidiChannel()].setPolyPressure(midiEvent.getParameter1().Value, midiEvent.getParameter2().Value);

            }
            if (midiEvent.getMidiEvent() == MIDIConstants.ChannelEventController)
            {
                channels[midiEvent.getMidiChannel()].controlChange(midiEvent.getParameter1().Value, midiEvent.getParameter2().Value);

            }
        }

        /// <summary>
        /// Only clears the flag; the playing task sees it at its next wait slice or package.
        /// </summary>
        public void stopPlayback()
        {
            playing = false;
        }

        /// <summary>
        /// Closes the synthesizer, then calls MIDIAudioBufferWriter.nClose with 0 and false.
        /// </summary>
        public void destroy()
        {
            synth.close();
            MIDIAudioBufferWriter.nClose(0, false);
        }

        public bool isPlaying()
        {
            return playing;
        }

        /// <summary>
        /// Milliseconds waited since the current or last playback started; the value is reset to 0
        /// at each start.
        /// </summary>
        public long getCurrentPosition()
        {
            return currentPlayPosition;
        }
    }
}
