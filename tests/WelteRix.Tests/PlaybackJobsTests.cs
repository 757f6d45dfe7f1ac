using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using WelteRix.midiTools;
using WelteRix.softSynth;
using Xamarin.Forms;
using Xunit;

namespace WelteRix.Tests
{
    // The score screen played as a user does. steps: 2/4 at 240 bpm, a quarter C3, E3, G3 in measures 1, 2, 3 (500 ms each).
    public class PlaybackJobsTests : AppTestBase
    {
        /// <summary>
        /// Unique file names per instance. Through the settings in start, the app writes its sound
        /// to wav and its USB packets to usb.
        /// </summary>
        private readonly string wav = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid() + ".wav");
        private readonly string usb = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid() + ".usb");
        private ScoreScreen score;
        private SoftSynth softSynth;

        private void start(string path)
        {
            setting("WELTERIX_AUDIO_OUT", wav);
            setting("WELTERIX_USB_MIDI", usb);
            // softSynth is the main screen's private synth. It is kept so a test can check it
            // stays idle.
            softSynth = (SoftSynth)typeof(MainScreen).GetField("softSynth", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(launch());
            score = open(path);
            CanvasScreen.Refresh();
        }

        // the app's process ends: its USB receiver no longer answers the permission grants of later tests
        public override void Dispose()
        {
            if (score != null) unregisterUsb(score.scoreViewer.getMidiPlayer());
            base.Dispose();
            File.Delete(wav);
            File.Delete(usb);
        }

        // the display shows the screen (redrawn ten times a second) until what it shows meets the condition, 10 s at most
        private static bool showUntil(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            do
            {
                // The sleep comes first, so at least one redraw happens before the first check.
                // The check after the loop decides the result.
                Thread.Sleep(100);
                CanvasScreen.Refresh();
            } while (!condition() && clock.ElapsedMilliseconds < 10000);
            return condition();
        }

        // the play button's image: playing or stopped
        private bool playing()
        {
            string image = score.FindByName<Image>("btnPlayBack").Source.ToString();
            // Only these two images are expected, so any other one fails instead of reading as
            // stopped.
            Assert.Contains(image, new[] { "File: play3.png", "File: play04.png" });
            return image == "File: play3.png";
        }

        private static long length(string file)
        {
            // 0 when the file does not exist yet, so reading starts at its beginning.
            return File.Exists(file) ? new FileInfo(file).Length : 0;
        }

        // The sound written from byte from on: the times (ms) where a note starts (a 10 ms window rising over half the
        // loudest after the sound fell under a quarter of it) and the loudest sample.
        private List<int> onsets(long from, out int peak)
        {
            byte[] bytes;
            // ReadWrite sharing, since the app may still hold the file open for writing.
            using (FileStream stream = new FileStream(wav, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                bytes = new BinaryReader(stream).ReadBytes((int)stream.Length);
            // from is a byte offset. Samples are 16-bit, and an odd trailing byte is dropped.
            short[] samples = new short[(bytes.Length - from) / 2];
            Buffer.BlockCopy(bytes, (int)from, samples, 0, samples.Length * 2);
            List<int> levels = new List<int>();
            // 882 shorts per 10 ms window makes 88,200 a second. A partial last window is skipped.
            for (int window = 0; (window + 1) * 882 <= samples.Length; window++)
                levels.Add(samples.Skip(window * 882).Take(882).Max(s => Math.Abs((int)s)));
            peak = levels.DefaultIfEmpty(0).Max();
            List<int> found = new List<int>();
            bool quiet = true;
            // A peak of 200 or less counts as silence, which gives no onsets.
            for (int window = 0; window < levels.Count && peak > 200; window++)
            {
                if (quiet && levels[window] > peak / 2)
                    found.Add(window * 10);
                // Hysteresis: with a peak of 8000, an onset needs a window above 4000, and the
                // next one counts only after the level falls under 2000, so one note's own swell
                // is not counted twice.
                quiet = quiet ? levels[window] <= peak / 2 : levels[window] < peak / 4;
            }
            return found;
        }

        // the packets sent to the USB device from byte from on
        private List<byte[]> packets(long from)
        {
            byte[] sent = File.Exists(usb) ? File.ReadAllBytes(usb) : new byte[0];
            // The USB device gets 4-byte packets: byte 1 is the status, bytes 2 and 3 the data. A
            // partial trailing packet is dropped.
            return Enumerable.Range(0, (int)(sent.Length - from) / 4).Select(i => sent.Skip((int)from + i * 4).Take(4).ToArray()).ToList();
        }

        private List<byte> notes(long from)
        {
            // A note-on needs velocity above 0, since velocity 0 ends a note. 0x99, a note-on on
            // channel 10 (the metronome clicks), is left out.
            return packets(from).Where(p => (p[1] & 0xF0) == 0x90 && p[1] != 0x99 && p[3] > 0).Select(p => p[2]).ToList();
        }

        // the Tracks modal's output: 0 System Synth, 1 Soundfonts, 2 MidiUSB
        private static void output(int choice)
        {
            tap("mixerButton");
            control<Picker>(0).SelectedIndex = choice;
            press("Done");
        }

        private void faster()
        {
            tap("playButtonOptions");
            score.FindByName<Slider>("SliderTempo").Value = 150;
        }

        [Fact]
        public void PlaySoundsTheScoreAtTheTempoAndVolumeWithTheCursorAndStops()
        {
            start("data/playjobs/steps.musicxml");
            Assert.False(playing());

            long from = length(wav);
            tap("btnPlayBack");
            Assert.True(playing());
            List<int> measures = new List<int>();
            Assert.True(showUntil(() => { measures.Add(score.scoreViewer.getCurMeasure()); return !playing(); }));
            // One reading after the stop, to see the cursor return to measure 0.
            showUntil(() => { measures.Add(score.scoreViewer.getCurMeasure()); return true; });
            Assert.Equal(new[] { 0, 1, 2, 0 }, measures.Where((m, i) => i == 0 || m != measures[i - 1]));
            // Time for the last note's sound to reach the file.
            Thread.Sleep(300);
            List<int> played = onsets(from, out int loud);
            Assert.Equal(3, played.Count);
            // At 240 bpm a quarter is 250 ms, so a 2/4 measure takes 500 ms.
            Assert.InRange(played[1] - played[0], 400, 700);
            Assert.InRange(played[2] - played[1], 400, 700);

            // faster and softer
            faster();
            score.FindByName<Slider>("SliderVolume").Value = 50;
            from = length(wav);
            tap("btnPlayBack");
            Assert.True(showUntil(() => !playing()));
            Thread.Sleep(300);
            played = onsets(from, out int soft);
            Assert.Equal(3, played.Count);
            // These bounds leave out the 500 ms spacing of the unchanged tempo.
            Assert.InRange(played[1] - played[0], 170, 380);
            Assert.InRange(played[2] - played[1], 170, 380);
            Assert.InRange(soft, loud / 10, loud * 2 / 3);

            // stopped after the first note: no more notes
            from = length(wav);
            tap("btnPlayBack");
            Assert.True(showUntil(() => onsets(from, out _).Count == 1));
            tap("btnPlayBack");
            Assert.False(playing());
            Assert.False(score.scoreViewer.getMidiPlayer().isPlaying());
            // 800 ms is longer than a measure at either tempo, so a second note would have shown.
            Thread.Sleep(800);
            Assert.Single(onsets(from, out _));
        }

        // a stored soundfont whose samples can't be read: the play ends (the player waits up to 10 s for the soundfonts
        // to load) with nothing sounded
        [Fact]
        public void APlayWhoseSoundfontFailsToLoadEndsSilently()
        {
            byte[] bank = File.ReadAllBytes("/usr/share/sounds/sf2/TimGM6mb.sf2");
            // ASCII decoding gives one char per byte, so IndexOf yields the byte offset. Adding 3
            // overwrites the last letter of the first "smpl" tag.
            bank[System.Text.Encoding.ASCII.GetString(bank).IndexOf("smpl") + 3] = (byte)'X';
            Directory.CreateDirectory(Path.Combine(storage, "ForteSoundfonts"));
            File.WriteAllBytes(Path.Combine(storage, "ForteSoundfonts", "broken.sf2"), bank);
            start("data/playjobs/steps.musicxml");
            long from = length(wav);
            tap("btnPlayBack");
            // Two 10 s windows cover the player's wait of up to 10 s plus the play itself.
            Assert.True(showUntil(() => !playing()) || showUntil(() => !playing()));
            Assert.Empty(onsets(from, out _));
        }

        [Fact]
        public void MetronomeChoiceAddsTheCountInAndTheBeats()
        {
            start("data/playjobs/steps.musicxml");
            // Output 2 (MidiUSB), so the clicks can be read back as packets.
            output(2);
            faster();
            List<(int, int)> clicks = new List<(int, int)>();
            for (int choice = 0; choice < 3; choice++)
            {
                tap("metronomeButtonOptions");
                tap("metronomeBtn");
                Screen.Current.Descendants().OfType<Picker>().Single().SelectedIndex = choice;
                press("Ok");
                long from = length(usb);
                tap("btnPlayBack");
                Assert.True(showUntil(() => !playing()));
                List<byte[]> sent = packets(from);
                // The first note-on on channel 1 splits the count-in from the beats.
                int firstNote = sent.FindIndex(p => p[1] == 0x90 && p[3] > 0);
                Func<byte[], bool> click = p => p[1] == 0x99 && p[2] == 76 && p[3] > 0;
                clicks.Add((sent.Take(firstNote).Count(click), sent.Skip(firstNote).Count(click)));
            }
            // Choice 1 adds the count-in: 2 clicks, one 2/4 measure. Choice 2 adds the beats too:
            // 3 measures × 2 = 6.
            Assert.Equal(new[] { (0, 0), (2, 0), (2, 6) }, clicks);
        }

        // the loop modal: the loop enabled, from measure start to measure end
        private void loop(string start, string end)
        {
            tap("metronomeButtonOptions");
            score.FindByName<Button>("loopButton").SendClicked();
            // This tap turns the loop on, which assumes it starts off.
            Screen.Tap(Screen.Current.Descendants().OfType<CustomCheckbox>().Single());
            List<Entry> bounds = Screen.Current.Descendants().OfType<Entry>().ToList();
            bounds[0].Text = start;
            bounds[1].Text = end;
            press("Ok");
        }

        [Fact]
        public void LoopPlaysItsMeasuresAgainAndAgainUntilStopped()
        {
            start("data/playjobs/steps.musicxml");
            output(2);
            faster();
            // Measures counted from 1. getCurMeasure counts from 0, hence the 1 and 2 asserted
            // below.
            loop("2", "3");
            // a field emptied keeps its measure
            score.FindByName<Button>("loopButton").SendClicked();
            Screen.Current.Descendants().OfType<Entry>().First().Text = "";
            press("Ok");
            long from = length(usb);
            tap("btnPlayBack");
            List<int> measures = new List<int>();
            Assert.True(showUntil(() => { measures.Add(score.scoreViewer.getCurMeasure()); return notes(from).Count >= 3; }));
            Assert.Equal(new[] { 1, 2 }, measures.Distinct().OrderBy(m => m));
            // a round lasts both measures, the rest that ends the last one too
            Assert.True(waitFor(() => notes(from).Count >= 5));
            Stopwatch round = Stopwatch.StartNew();
            Assert.True(waitFor(() => notes(from).Count >= 7));
            // From the 5th to the 7th note is one round of two measures at the faster tempo.
            Assert.InRange(round.ElapsedMilliseconds, 470, 900);
            Assert.True(playing());
            tap("btnPlayBack");
            List<byte> played = notes(from);
            Thread.Sleep(600);
            Assert.False(playing());
            Assert.Equal(played, notes(from));
            // E3 (52) and G3 (55) alternate. C3 never sounds, since the loop skips measure 1.
            Assert.Equal(Enumerable.Range(0, played.Count).Select(n => (byte)(n % 2 == 0 ? 52 : 55)), played);
        }

        // trill: 2/4 at 240 bpm, a quarter C5, then a quarter D5 trilled to its end; its part names no MIDI instrument
        [Fact]
        public void ALoopRoundEndsTheNotesThatLastToItsEnd()
        {
            start("data/playjobs/trill.musicxml");
            output(2);
            loop("1", "1");
            long from = length(usb);
            tap("btnPlayBack");
            // Three C5 (72) note-ons mean the third round has begun.
            Assert.True(waitFor(() => notes(from).Count(n => n == 72) >= 3));
            tap("btnPlayBack");
            // each round (from its C5) starts with no note sounding
            HashSet<byte> sounding = new HashSet<byte>();
            foreach (byte[] p in packets(from))
            {
                // Note-offs are counted here only as 0x80 on channel 1.
                if (p[1] == 0x90 && p[3] > 0 && p[2] == 72)
                    Assert.Empty(sounding);
                if (p[1] == 0x90 && p[3] > 0)
                    sounding.Add(p[2]);
                if (p[1] == 0x80)
                    sounding.Remove(p[2]);
            }
        }

        // the keyboard drawn: which of C3, E3, G3 show the pressed mark at their centre (40 px white keys from C0, zoomed 1.2)
        private string keysPressed()
        {
            using (SKImage image = CanvasScreen.Draw(score.FindByName<SKCanvasView>("instrumentsView")))
            using (SKBitmap keyboard = SKBitmap.FromImage(image))
                return string.Concat(new[] { ('C', 21), ('E', 23), ('G', 25) }
                    .Where(key => keyboard.GetPixel((int)((key.Item2 * 40 + 20) * 1.2), 264) == new SKColor(216, 161, 107)).Select(key => key.Item1));
        }

        [Fact]
        public void KeyboardViewDrawsTheKeysOfTheSoundingNotesPressed()
        {
            start("data/playjobs/steps.musicxml");
            tap("pianoButton");
            // its first frame already shows the mini keyboard above, darkened beyond the part shown
            using (SKImage image = CanvasScreen.Draw(score.FindByName<SKCanvasView>("instrumentsView")))
            using (SKBitmap first = SKBitmap.FromImage(image))
                Assert.Equal(new SKColor(135, 135, 135), first.GetPixel(1000, 60));
            Assert.True(showUntil(() => keysPressed() == "C"));
            tap("btnPlayBack");
            List<string> pressed = new List<string>();
            Assert.True(showUntil(() => { if (playing()) pressed.Add(keysPressed()); return !playing(); }));
            // one key at a time, in the order of the notes (none during the rests)
            pressed.RemoveAll(keys => keys == "");
            Assert.Equal(new[] { "C", "E", "G" }, pressed.Where((keys, i) => i == 0 || keys != pressed[i - 1]).Take(3));
        }

        // the score drawn: its dark pixels
        private int ink()
        {
            using (SKImage image = CanvasScreen.Draw(score.FindByName<SKCanvasView>("canvasView")))
            using (SKBitmap drawn = SKBitmap.FromImage(image))
                return drawn.Pixels.Count(pixel => pixel.Red < 128);
        }

        private static T control<T>(int n) where T : View
        {
            return Screen.Current.Descendants().OfType<T>().ElementAt(n);
        }

        // pair: piano (channel 1) C4 E4 over bass (channel 2, program 33) C3. The modal's controls: pickers output, then
        // instrument by part; sliders volume and pan by part; checkboxes solo, mute and show by part.
        [Fact]
        public void TracksModalChangesWhatIsPlayedAndDrawnAndTheOutput()
        {
            start("data/playjobs/pair.musicxml");
            int bothShown = ink();
            tap("mixerButton");
            // Output 2 (MidiUSB). Picker 2 is the bass's instrument.
            control<Picker>(0).SelectedIndex = 2;
            control<Picker>(2).SelectedIndex = control<Picker>(2).Items.IndexOf("Violin");
            control<Slider>(2).Value = 50;
            control<Slider>(3).Value = 90;
            Screen.Tap(control<CustomCheckbox>(1));
            Screen.Tap(control<CustomCheckbox>(2));
            press("Done");
            // One part is hidden, so the drawing keeps between a third and three quarters of its
            // ink.
            Assert.InRange(ink(), bothShown / 3, bothShown * 3 / 4);
            long from = length(usb);
            tap("btnPlayBack");
            Assert.True(showUntil(() => !playing()));
            List<byte[]> sent = packets(from);
            // Only the bass's C3 (48) is sent, because the bass is soloed.
            Assert.Equal(new byte[] { 48 }, notes(from));
            // 0xC1 is a program change on channel 2. Violin is program 40 counted from 0.
            Assert.Contains(sent, p => p[1] == 0xC1 && p[2] == 40);
            // Controller 7 (volume) gets 63 for slider value 50, half of 127 rounded down.
            // Controller 10 is pan.
            Assert.Contains(sent, p => p[1] == 0xB1 && p[2] == 7 && p[3] == 63);
            Assert.Contains(sent, p => p[1] == 0xB1 && p[2] == 10 && p[3] == 96);

            // the piano solo, shown again
            tap("mixerButton");
            Assert.True(control<CustomCheckbox>(1).Checked);
            // Soloing the piano clears the bass's solo.
            Screen.Tap(control<CustomCheckbox>(0));
            Assert.False(control<CustomCheckbox>(1).Checked);
            Screen.Tap(control<CustomCheckbox>(2));
            press("Done");
            // With both parts shown again, the ink is back within 10% of the start.
            Assert.InRange(ink(), bothShown * 9 / 10, bothShown * 11 / 10);
            from = length(usb);
            tap("btnPlayBack");
            Assert.True(showUntil(() => !playing()));
            Assert.Equal(new byte[] { 60, 64 }, notes(from));

            // through fluidsynth with the soundfonts stored, not the system synth nor the USB device
            Directory.CreateDirectory(Path.Combine(storage, "ForteSoundfonts"));
            File.Copy("/usr/share/sounds/sf2/TimGM6mb.sf2", Path.Combine(storage, "ForteSoundfonts", "TimGM6mb.sf2"));
            tap("mixerButton");
            control<Picker>(0).SelectedIndex = 1;
            press("Done");
            from = length(usb);
            long sound = length(wav);
            tap("btnPlayBack");
            // The assert inside the condition checks, at every redraw, that the system synth stays
            // silent.
            Assert.True(showUntil(() => { Assert.False(softSynth.isPlaying()); return !playing(); }));
            Thread.Sleep(300);
            Assert.NotEmpty(onsets(sound, out _));
            Assert.Empty(packets(from));
        }
    }
}
