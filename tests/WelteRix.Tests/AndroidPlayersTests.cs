using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using WelteRix.Droid;
using WelteRix.midi;
using WelteRix.sf2;
using Xunit;

namespace WelteRix.Tests
{
    // The Android outputs as MidiPlayer calls them; they read the process-wide settings, so they run with the screen tests' collection.
    [Collection("screen")]
    public class AndroidPlayersTests
    {
        // 480 ticks a quarter at the default 120 bpm: 24 ticks are 25 ms
        static MIDIFile notes(params (int key, long onTick, long offTick)[] keys)
        {
            // OrderBy is stable, so at a shared tick a key's off stays ahead of a later key's on.
            // For example, 60 off and then 64 on at tick 240 in the USB test.
            List<(long tick, MIDIEventChannel e)> timed = keys.SelectMany(k => new[] {
                (k.onTick, new MIDIEventChannel(0x90, 0, (byte)k.key, 100)), (k.offTick, new MIDIEventChannel(0x80, 0, (byte)k.key, 0)) })
                .OrderBy(t => t.Item1).ToList();
            long last = 0;
            foreach (var (tick, e) in timed) {
                // Delta times come from the absolute ticks. For example, ticks 288 and 576 give
                // deltas 288 and 288.
                e.setDeltaTime(tick - last);
                last = tick;
            }
            MIDITrack track = new MIDITrack();
            track.setEvent(timed.Select(t => (MIDIEvent)t.e).ToList());
            MIDIFile midi = new MIDIFile();
            midi.setTimeDivisions((short)480);
            midi.setTrack(new List<MIDITrack> { track });
            return midi;
        }

        static void withSettings(Dictionary<string, string> settings, Action run)
        {
            // A variable that was unset is kept as null, and setting null removes it again.
            Dictionary<string, string> old = settings.Keys.ToDictionary(k => k, Environment.GetEnvironmentVariable);
            try {
                foreach (var s in settings)
                    Environment.SetEnvironmentVariable(s.Key, s.Value);
                run();
            } finally {
                foreach (var s in old)
                    Environment.SetEnvironmentVariable(s.Key, s.Value);
            }
        }

        static bool waitFor(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // This polls every 5 ms for up to 5 s. The final check still counts a condition that
            // turns true just at the timeout.
            while (!condition() && clock.ElapsedMilliseconds < 5000)
                Thread.Sleep(5);
            return condition();
        }

        [Fact]
        public void FluidsynthSoundsTheNotesAtTheirTimesFromTheStoredSoundfontUntilStopped()
        {
            string dir = Directory.CreateTempSubdirectory("players").FullName;
            string wav = Path.Combine(dir, "out.wav");
            withSettings(new Dictionary<string, string> { { "WELTERIX_STORAGE", dir }, { "WELTERIX_AUDIO_OUT", wav } }, () => {
                string sf2 = Path.Combine(dir, "ForteSoundfonts", "TimGM6mb.sf2");
                Directory.CreateDirectory(Path.GetDirectoryName(sf2));
                // This needs TimGM6mb.sf2 installed at this system path.
                File.Copy("/usr/share/sounds/sf2/TimGM6mb.sf2", sf2);
                MidiPlayerFluidsynth player = new MidiPlayerFluidsynth();

                List<Preset> presets = player.getPresetListAllSoundfonts();
                Preset piano = presets.Single(p => p.program == 0 && p.bank == 0);
                // The piano must come from the copy under WELTERIX_STORAGE.
                Assert.Equal(sf2, piano.Soundfont_path);
                Assert.Contains(presets, p => p.bank == 128);

                // a note from 300 to 600 ms and one at 1200 ms, stopped before it
                player.initSynth();
                player.setScorePartWise(ModelTests.loadDuet());
                Stopwatch clock = Stopwatch.StartNew();
                player.playMidiFile(notes((60, 288, 576), (67, 1152, 1440)));
                Assert.True(player.isPlaying());
                List<long> positions = new List<long>();
                // 700 ms is past the first note's end at 600 ms and before the second note at 1200
                // ms.
                Assert.True(waitFor(() => { positions.Add(player.getCurrentPosition()); return positions.Last() >= 700; }));
                Assert.True(player.isPlaying());
                // Reaching 700 ms must take real time, not a faster-than-real render. 550 leaves
                // 150 ms of slack.
                Assert.True(clock.ElapsedMilliseconds >= 550);
                // The sampled positions never go backwards.
                Assert.Equal(positions.OrderBy(p => p), positions);
                player.stopPlayback();
                Assert.False(player.isPlaying());

                byte[] bytes;
                // FileShare.ReadWrite lets the file be opened while its writer may still hold it.
                using (FileStream stream = new FileStream(wav, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    bytes = new BinaryReader(stream).ReadBytes((int)stream.Length);
                // This skips the 44-byte WAV header. The samples are 16-bit, interleaved left and
                // right.
                short[] samples = new short[(bytes.Length - 44) / 2];
                Buffer.BlockCopy(bytes, 44, samples, 0, samples.Length * 2);
                // Offset 24 of the WAV header holds the sample rate.
                Assert.Equal(44100, BitConverter.ToInt32(bytes, 24));
                double seconds = samples.Length / 2 / 44100.0;
                // The sample index is halved to stereo frames and divided by 44.1 to get ms. The
                // first note starts at 300 ms.
                int firstSound = Array.FindIndex(samples, s => Math.Abs((int)s) > 100) / 2;
                Assert.InRange(firstSound / 44.1, 295, 330);
                // Playback was stopped soon after 700 ms, so the file lasts well under the second
                // note at 1.2 s.
                Assert.InRange(seconds, 0.65, 1.15);

                // the next play sounds again and leaves only its own midi in the cache
                player.playMidiFile(notes((60, 0, 480)));
                Assert.True(player.isPlaying());
                player.stopPlayback();
                // Only the second song's midi may be left in the cache folder.
                Assert.Single(Directory.GetFiles(Path.Combine(dir, "cache")));
            });
        }

        [Fact]
        public void AndroidEnvPlayerPlaysEachSongFromItsOwnFile()
        {
            // the song is written to ./sdcard/tempFile.mid, as on the device
            Directory.CreateDirectory("sdcard");
            try {
                MidiPlayerAndroidEnv player = new MidiPlayerAndroidEnv();
                player.playMidiFile(notes((60, 0, 960), (64, 960, 1920), (67, 1920, 2880)));
                Assert.True(player.isPlaying());
                MIDIFile shorter = notes((60, 0, 480));
                player.playMidiFile(shorter);
                Assert.True(player.isPlaying());
                // The shorter song has overwritten the first one's file.
                Assert.Equal(shorter.saveMidi(), File.ReadAllBytes("sdcard/tempFile.mid"));
                player.stopPlayback();
            } finally {
                Directory.Delete("sdcard", true);
            }
        }

        [Fact]
        public void UsbPlayerSendsThePacketsInTimeAndSilencesOnStopButNeedsADevice()
        {
            string dir = Directory.CreateTempSubdirectory("players").FullName;
            string device = Path.Combine(dir, "usb-midi");
            MidiUsbPlayer player = new MidiUsbPlayer();
            player.registerReceiver(Android.App.Application.Context);
            TextWriter console = Console.Out;
            try {
                // 60 from 0 to 250 ms, 64 from 250 ms, 67 at 1000 ms: stopped before it
                MIDIFile midi = notes((60, 0, 240), (64, 240, 1200), (67, 960, 1200));
                StringWriter screen = new StringWriter();
                Console.SetOut(screen);
                // With no device set, playMidiFile only shows a toast, which this stub prints to
                // the captured console.
                withSettings(new Dictionary<string, string> { { "WELTERIX_USB_MIDI", null } }, () => player.playMidiFile(midi));
                // The console is restored before asserting.
                Console.SetOut(console);
                Assert.Contains("toast: No device found", screen.ToString());
                Assert.False(player.isPlaying());

                withSettings(new Dictionary<string, string> { { "WELTERIX_USB_MIDI", device } }, () => {
                    Stopwatch clock = Stopwatch.StartNew();
                    player.playMidiFile(midi);
                    Assert.True(player.isPlaying());
                    // Each USB MIDI packet is 4 bytes, so file length counts the packets sent.
                    Func<int, bool> sent = count => File.Exists(device) && new FileInfo(device).Length >= 4 * count;
                    Assert.True(waitFor(() => sent(1)));
                    long first = clock.ElapsedMilliseconds;
                    Assert.True(waitFor(() => sent(3)));
                    // Packet 1 is 60 on at 0 ms and packet 3 is 64 on at 250 ms. They must be
                    // apart by real time.
                    Assert.InRange(clock.ElapsedMilliseconds - first, 200, 1000);
                    player.stopPlayback();
                    // Stopping adds 16 packets, one per channel.
                    Assert.True(waitFor(() => sent(3 + 16)));
                });
                byte[] bytes = File.ReadAllBytes(device);
                // 0x09 and 0x08 are the USB MIDI code indexes for note on and note off.
                Assert.Equal(new byte[] { 0x09, 0x90, 60, 100, 0x08, 0x80, 60, 0, 0x09, 0x90, 64, 100 }, bytes.Take(12));
                // Exactly the 16 all-notes-off control changes (0x0B, controller 123) follow. This
                // shows the note at 1000 ms was never sent.
                Assert.Equal(Enumerable.Range(0, 16).SelectMany(c => new byte[] { 0x0B, (byte)(0xB0 | c), 123, 0 }), bytes.Skip(12));
                Assert.False(player.isPlaying());
            } finally {
                Console.SetOut(console);
                // The receiver is unregistered even when an assertion fails.
                player.unregisterReceiver(Android.App.Application.Context);
            }
        }
    }
}
