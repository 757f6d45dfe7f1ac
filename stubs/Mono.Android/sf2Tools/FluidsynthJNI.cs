// Stand-in for the Java class sf2Tools.FluidsynthJNI of the app's Android project (its fluidsynth binding,
// reached through JNIEnv): fluidsynth done with MeltySynth and the soundfonts that its cfg file names,
// sounding in real time through Android's AudioTrack on a background thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Media;
using MeltySynth;

namespace sf2Tools
{
    public static class FluidsynthJNI
    {
        const int SAMPLE_RATE = 44100;
        static readonly object state = new object();
        static List<string> soundfontPaths = new List<string>();
        static Synthesizer[] synths = new Synthesizer[0];
        static Song song;
        static double position;

        // the names of the soundfonts the synth holds, ';' between them
        public static string initFluidsynth()
        {
            lock (state)
                return string.Join(";", synths.Select(s => s.SoundFont.Info.BankName));
        }

        // the cfg file: soundfont paths separated by ':' (';' is left out); the later ones win
        public static void setSoundfonts(string cfgPath)
        {
            lock (state) {
                string cfg = File.Exists(cfgPath) ? System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(cfgPath)).Replace(";", "") : "";
                soundfontPaths = cfg.Split(':').Where(p => p != "").ToList();
            }
        }

        public static void nativeInit()
        {
            lock (state) {
                stopSong();
                List<Synthesizer> loaded = new List<Synthesizer>();
                foreach (string path in soundfontPaths) {
                    try {
                        loaded.Add(new Synthesizer(new SoundFont(path), SAMPLE_RATE));
                    } catch (Exception e) {
                        Console.Error.WriteLine("fluidsynth: error: Unable to load " + path + ": " + e.Message);
                    }
                }
                synths = loaded.ToArray();
            }
        }

        public static void nativeQuit()
        {
            lock (state) {
                stopSong();
                synths = new Synthesizer[0];
            }
        }

        // plays the MIDI file from the given millisecond: 0, or -1 when there is no soundfont or no such song
        public static int loadSong(string path, int miliseconds)
        {
            lock (state) {
                stopSong();
                if (synths.Length == 0)
                    return -1;
                MidiFile midi;
                try {
                    midi = new MidiFile(path);
                } catch (Exception e) {
                    Console.Error.WriteLine("fluidsynth: error: Unable to load " + path + ": " + e.Message);
                    return -1;
                }
                song = new Song(midi, synths, miliseconds);
                return 0;
            }
        }

        public static int isPlaying()
        {
            lock (state)
                return song != null && song.playing ? 1 : 0;
        }

        public static void stopAudio()
        {
            lock (state)
                stopSong();
        }

        public static void setCurrentPosition(long currentPosition)
        {
            lock (state) {
                position = currentPosition;
                if (song != null && song.playing)
                    Interlocked.Exchange(ref song.seekTo, currentPosition);
            }
        }

        public static double getCurrentPosition()
        {
            lock (state)
                return song != null ? Volatile.Read(ref song.position) : position;
        }

        static void stopSong()
        {
            if (song != null) {
                song.stop();
                position = Volatile.Read(ref song.position);
                song = null;
            }
        }

        // A song playing on its own thread. Every channel sounds from the last soundfont that holds its
        // bank and program; the other channel messages go to all the soundfonts' synths.
        sealed class Song
        {
            readonly MidiFile midi;
            readonly Synthesizer[] synths;
            readonly MidiFileSequencer sequencer;
            readonly int[] bank = new int[16];
            readonly int[] program = new int[16];
            readonly int[] owner = new int[16];
            readonly Thread thread;
            volatile bool stopping;
            bool skipping;
            internal volatile bool playing = true;
            internal long seekTo;
            internal double position;
            float[] otherLeft, otherRight;

            internal Song(MidiFile midi, Synthesizer[] synths, long startPosition)
            {
                this.midi = midi;
                this.synths = synths;
                this.seekTo = startPosition;
                sequencer = new MidiFileSequencer(synths[0]);
                sequencer.OnSendMessage = route;
                otherLeft = new float[synths[0].BlockSize];
                otherRight = new float[synths[0].BlockSize];
                thread = new Thread(run) { IsBackground = true, Name = "fluidsynth" };
                thread.Start();
            }

            internal void stop()
            {
                stopping = true;
                thread.Join();
            }

            void run()
            {
                int minBuffer = AudioTrack.GetMinBufferSize(SAMPLE_RATE, ChannelOut.Stereo, Encoding.Pcm16bit);
                AudioTrack track = new AudioTrack(Android.Media.Stream.Music, SAMPLE_RATE, ChannelOut.Stereo, Encoding.Pcm16bit, 4 * minBuffer, AudioTrackMode.Stream);
                float[] left = new float[1024], right = new float[1024];
                byte[] pcm = new byte[4 * left.Length];
                restart();
                track.Play();
                int tail = SAMPLE_RATE; // the notes' release after the end
                while (!stopping && tail > 0) {
                    long target = Interlocked.Exchange(ref seekTo, -1);
                    if (target >= 0)
                        seek(target, left, right);
                    render(left, right);
                    if (sequencer.EndOfSequence) {
                        playing = false;
                        tail -= left.Length;
                    }
                    Volatile.Write(ref position, Math.Min(sequencer.Position.TotalMilliseconds, midi.Length.TotalMilliseconds));
                    for (int i = 0; i < left.Length; i++) {
                        BitConverter.TryWriteBytes(pcm.AsSpan(4 * i), (short)(Math.Clamp(left[i], -1f, 1f) * short.MaxValue));
                        BitConverter.TryWriteBytes(pcm.AsSpan(4 * i + 2), (short)(Math.Clamp(right[i], -1f, 1f) * short.MaxValue));
                    }
                    track.Write(pcm, 0, pcm.Length);
                }
                playing = false;
                track.Stop();
                track.Release();
            }

            void restart()
            {
                sequencer.Play(midi, false);
                for (int channel = 0; channel < 16; channel++) {
                    bank[channel] = 0;
                    program[channel] = 0;
                    owner[channel] = ownerOf(channel);
                }
                foreach (Synthesizer synth in synths.Skip(1))
                    synth.Reset();
            }

            // goes to the millisecond without sounding the notes on the way
            void seek(long target, float[] left, float[] right)
            {
                if (target < sequencer.Position.TotalMilliseconds)
                    restart();
                skipping = true;
                while (!stopping && !sequencer.EndOfSequence && sequencer.Position.TotalMilliseconds < target)
                    render(left, right);
                skipping = false;
                foreach (Synthesizer synth in synths)
                    synth.NoteOffAll(true);
            }

            // the sequencer's synth and then the others, block by block so all keep the messages' times
            void render(float[] left, float[] right)
            {
                int block = synths[0].BlockSize;
                for (int start = 0; start < left.Length; start += block) {
                    int count = Math.Min(block, left.Length - start);
                    sequencer.Render(left.AsSpan(start, count), right.AsSpan(start, count));
                    foreach (Synthesizer synth in synths.Skip(1)) {
                        synth.Render(otherLeft.AsSpan(0, count), otherRight.AsSpan(0, count));
                        for (int i = 0; i < count; i++) {
                            left[start + i] += otherLeft[i];
                            right[start + i] += otherRight[i];
                        }
                    }
                }
            }

            void route(Synthesizer sequencerSynth, int channel, int command, int data1, int data2)
            {
                if (command == 0xB0 && data1 == 0)
                    bank[channel] = data2;
                if (command == 0xC0) {
                    program[channel] = data1;
                    owner[channel] = ownerOf(channel);
                }
                if (command == 0x90 && data2 > 0) {
                    if (!skipping)
                        synths[owner[channel]].ProcessMidiMessage(channel, command, data1, data2);
                    return;
                }
                foreach (Synthesizer synth in synths)
                    synth.ProcessMidiMessage(channel, command, data1, data2);
            }

            int ownerOf(int channel)
            {
                int wantedBank = channel == 9 ? 128 : bank[channel];
                int found = lastHolding(p => p.BankNumber == wantedBank && p.PatchNumber == program[channel]);
                if (found < 0)
                    found = lastHolding(p => wantedBank == 128 ? p.BankNumber == 128 : p.BankNumber == 0 && p.PatchNumber == program[channel]);
                return found < 0 ? synths.Length - 1 : found;
            }

            int lastHolding(Func<Preset, bool> preset)
            {
                for (int i = synths.Length - 1; i >= 0; i--)
                    if (synths[i].SoundFont.Presets.Any(preset))
                        return i;
                return -1;
            }
        }
    }
}
