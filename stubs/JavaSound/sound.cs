// Stand-in for the app's port of Gervill and the JDK's sound devices (com.sun.media.sound): SoftSynthesizer and its
// channels sounding through MeltySynth, its output line on the app's MIDIAudioBufferModel and MIDIAudioBufferWriter,
// and the device infos MIDIAudioBufferModel makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using java.util.logging;
using javax.sound.midi;
using javax.sound.sampled;
using MeltySynth;
using WelteRix.softSynth.sound;

namespace com.sun.media.sound
{
    // While open, a background thread renders the synthesizers in blocks of 10 ms and writes them to the output line,
    // whose writes take the real-time rate; channel messages sound from the next block.
    public class SoftSynthesizer
    {
        private static readonly Logger logger = Logger.getLogger("com.sun.media.sound.SoftSynthesizer");

        // one MeltySynth synthesizer per loaded soundbank, in load order (the first is the default soundbank);
        // locked while rendering and while a channel sends to them
        internal readonly List<Synthesizer> synths = new List<Synthesizer>();
        public readonly MidiChannel[] channels = new MidiChannel[16];
        private SourceDataLine line;
        private Thread pusher;
        private volatile bool active;
        private int sampleRate;

        public SoftSynthesizer()
        {
            for (int i = 0; i < channels.Length; i++)
                channels[i] = new SoftChannel(this, i);
        }

        // Loads the default soundbank (setting WELTERIX_SOUNDBANK), opens the output line in 16-bit stereo at 44100 Hz
        // and starts rendering.
        public void open()
        {
            if (active)
                return;
            AudioFormat format = getFormat();
            sampleRate = (int)format.getSampleRate();
            string path = Environment.GetEnvironmentVariable("WELTERIX_SOUNDBANK") ?? "/usr/share/sounds/sf2/TimGM6mb.sf2";
            if (File.Exists(path))
                loadAllInstruments(new Soundbank(new SoundFont(path)));
            else
                logger.warning("default soundbank " + path + " not found");
            line = new DirectSourceDataLine();
            try
            {
                line.open(format);
                line.start();
            }
            catch (Exception e)
            {
                throw new MidiUnavailableException(e.Message);
            }
            active = true;
            pusher = new Thread(push) { IsBackground = true, Name = "SoftSynthesizer" };
            pusher.Start();
        }

        // The device's 16-bit signed little-endian stereo format, at 44100 Hz where it leaves the rate open.
        private AudioFormat getFormat()
        {
            List<object> formats = new List<object>();
            MIDIAudioBufferModel.nGetFormats(0, 0, true, formats);
            foreach (AudioFormat f in formats)
                if (f.getEncoding().ToString() == "PCM_SIGNED" && f.getSampleSizeInBits() == 16 && f.getChannels() == 2 && !f.isBigEndian())
                {
                    float rate = f.getSampleRate() > 0 ? f.getSampleRate() : 44100F;
                    return new AudioFormat(f.getEncoding(), rate, 16, 2, 4, rate, false);
                }
            throw new MidiUnavailableException("no 16-bit stereo PCM format on the audio device");
        }

        // Stops rendering (sounding notes are cut), closes the output line and unloads the soundbanks.
        public void close()
        {
            if (!active)
                return;
            active = false;
            pusher.Join();
            line.close();
            lock (synths)
                synths.Clear();
        }

        // Its programs sound from now on in place of those of the soundbanks loaded before.
        public void loadAllInstruments(Soundbank soundbank)
        {
            Synthesizer synth = new Synthesizer(soundbank.soundFont, sampleRate);
            lock (synths)
                synths.Add(synth);
        }

        private void push()
        {
            int frames = sampleRate / 100;
            float[] left = new float[frames], right = new float[frames], mixLeft = new float[frames], mixRight = new float[frames];
            byte[] block = new byte[frames * 4];
            while (active)
            {
                Array.Clear(mixLeft);
                Array.Clear(mixRight);
                lock (synths)
                    foreach (Synthesizer synth in synths)
                    {
                        synth.Render(left, right);
                        for (int i = 0; i < frames; i++)
                        {
                            mixLeft[i] += left[i];
                            mixRight[i] += right[i];
                        }
                    }
                for (int i = 0; i < frames; i++)
                {
                    short l = (short)Math.Clamp(mixLeft[i] * 32767F, -32768F, 32767F);
                    short r = (short)Math.Clamp(mixRight[i] * 32767F, -32768F, 32767F);
                    block[4 * i] = (byte)l;
                    block[4 * i + 1] = (byte)(l >> 8);
                    block[4 * i + 2] = (byte)r;
                    block[4 * i + 3] = (byte)(r >> 8);
                }
                line.write((sbyte[])(object)block, 0, block.Length);
            }
        }
    }

    // Controllers, programs and pitch bend go to every synthesizer; a note sounds on the one of the last loaded
    // soundbank that holds the channel's bank and program (else, as MeltySynth falls back, its GM program), else on
    // the default one; its note-off goes where it sounds.
    public class SoftChannel : MidiChannel
    {
        private readonly SoftSynthesizer synthesizer;
        private readonly int channel;
        private int bank, program;
        private readonly Synthesizer[] sounding = new Synthesizer[128];

        public SoftChannel(SoftSynthesizer synthesizer, int channel)
        {
            this.synthesizer = synthesizer;
            this.channel = channel;
        }

        public void noteOn(int noteNumber, int velocity)
        {
            if (velocity == 0)
            {
                noteOff(noteNumber, 0);
                return;
            }
            List<Synthesizer> synths = synthesizer.synths;
            lock (synths)
            {
                // MeltySynth's percussion channel (10) takes its banks from 128
                int b = channel == 9 ? 128 + bank : bank;
                Synthesizer synth = holder((b << 16) | program) ?? holder(b < 128 ? program : 128 << 16) ?? synths.FirstOrDefault();
                if (synth == null)
                    return;
                synth.NoteOn(channel, noteNumber, velocity);
                sounding[noteNumber] = synth;
            }
        }

        private Synthesizer holder(int presetId)
        {
            return synthesizer.synths.LastOrDefault(s => s.SoundFont.Presets.Any(p => ((p.BankNumber << 16) | p.PatchNumber) == presetId));
        }

        public void noteOff(int noteNumber, int velocity)
        {
            lock (synthesizer.synths)
            {
                sounding[noteNumber]?.NoteOff(channel, noteNumber);
                sounding[noteNumber] = null;
            }
        }

        public void programChange(int program)
        {
            this.program = program;
            send(0xC0, program, 0);
        }

        public void controlChange(int controller, int value)
        {
            if (controller == 0)
                bank = value;
            send(0xB0, controller, value);
        }

        public void setPitchBend(int bend)
        {
            send(0xE0, bend & 0x7F, bend >> 7);
        }

        public void setPolyPressure(int noteNumber, int pressure)
        {
            send(0xA0, noteNumber, pressure);
        }

        private void send(int command, int data1, int data2)
        {
            lock (synthesizer.synths)
                foreach (Synthesizer synth in synthesizer.synths)
                    synth.ProcessMidiMessage(channel, command, data1, data2);
        }
    }

    // The audio device's playback line: MIDIAudioBufferModel gives its buffer size, MIDIAudioBufferWriter sounds it.
    public class DirectSourceDataLine : SourceDataLine
    {
        private long id;

        public void open(AudioFormat format)
        {
            open(format, MIDIAudioBufferModel.nGetBufferSize(id, true));
        }

        public void open(AudioFormat format, int bufferSize)
        {
            id = MIDIAudioBufferWriter.nOpen(format, bufferSize);
        }

        public void start()
        {
            MIDIAudioBufferWriter.nStart(id);
        }

        public int write(sbyte[] b, int off, int len)
        {
            return MIDIAudioBufferWriter.nWrite(id, b, off, len);
        }

        public void close()
        {
            MIDIAudioBufferWriter.nClose(id, true);
        }
    }

    public class DirectAudioDeviceInfo : Mixer_Info
    {
        private readonly int deviceIndex, deviceID, maxSimulLines;

        public DirectAudioDeviceInfo(int deviceIndex, int deviceID, int maxSimulLines, string name, string vendor, string description, string version)
            : base(name, vendor, description, version)
        {
            this.deviceIndex = deviceIndex;
            this.deviceID = deviceID;
            this.maxSimulLines = maxSimulLines;
        }
    }

    public class PortMixerInfo : Mixer_Info
    {
        private readonly int mixerIndex;

        public PortMixerInfo(int mixerIndex, string name, string vendor, string description, string version)
            : base(name, vendor, description, version)
        {
            this.mixerIndex = mixerIndex;
        }
    }
}
