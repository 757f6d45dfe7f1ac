using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WelteRix.environmentModels;
using WelteRix.midiTools;
using WelteRix.musicxmlUtilities;
using WelteRix.softSynth;
using WelteRix.utilities;
using Xunit;

namespace WelteRix.Tests
{
    // repeat_tempo: measure 1 (C4) at 240 bpm, measure 2 (D4) at 480 bpm, a repeat of both, measure 3 (E4):
    // played 1 2 1 2 3, each measure 1920 divisions, 1000 ms at 240 bpm and 500 ms at 480 bpm.
    // The players read the process-wide settings and sound into its one audio device: with the screen tests' collection.
    [Collection("screen")]
    public class PlaybackTests : ScoreUI
    {
        private int completed;
        private scorepartwise score;
        private MusicXMLGraphicsCalculator calculator = new MusicXMLGraphicsCalculator();
        private MidiPlayer player;

        public PlaybackTests()
        {
            // The tempos, play order and measure durations that both tests use all come from the
            // calculator, so it is prepared here before any test runs.
            score = new FileManager().loadFile(File.ReadAllBytes("data/playback/repeat_tempo.musicxml"), "repeat_tempo.musicxml", "user@mail.example");
            calculator.prepareGraphingData(score, new MusicXMLDataReader(score).getShowableParts(), 1300);
        }

        public void onComplete()
        {
            completed++;
        }

        private double position()
        {
            return player.getCurrentPosition(480, calculator.getTempos(), calculator.getMeasuresPlayOrder(), calculator.getDurationsMeasures(), score.playSpeed);
        }

        private void start(int outputMode)
        {
            player.playMidi(new MusicXMLMidiConversor().musicXMLToMidi(score, calculator.getDurationsMeasures(), calculator.getTempos(), 100, 100), true, outputMode, score);
        }

        // the score position that sounds after some milliseconds played from the start
        private static double expected(double ms)
        {
            // 1920 divisions in 1000 ms is 1.92 a ms, and in 500 ms it is 3.84. The repeat starts
            // over at 1500 ms and measure 2 returns at 2500 ms, so expected(2750) = 1920 + 250 *
            // 3.84 = 2880. Past 3000 ms, measure 3 continues at the same rate from 3840.
            if (ms < 1000) return ms * 1.92;
            if (ms < 1500) return 1920 + (ms - 1000) * 3.84;
            if (ms < 2500) return (ms - 1500) * 1.92;
            return 1920 + (ms - 2500) * 3.84;
        }

        [Fact]
        public void PositionFollowsTheTempoChangeAndTheRepeat()
        {
            SoftSynth softSynth = new SoftSynth();
            player = new MidiPlayer(this, softSynth);
            start(Constants.PLAY_MODE_OS_SYNTH);
            List<double> checkedTimes = new List<double>();
            // The limit turns a player that never completes into a failed assertion on completed
            // instead of a hang.
            DateTime limit = DateTime.Now.AddSeconds(20);
            while (completed == 0 && DateTime.Now < limit)
            {
                // The synth position is read on both sides of position(), and a sample counts only
                // if it did not move in between, so both describe the same instant.
                long before = softSynth.getCurrentPosition();
                double pos = position();
                if (softSynth.isPlaying() && softSynth.getCurrentPosition() == before)
                {
                    // Two divisions either way is about 1 ms at 240 bpm and 0.5 ms at 480 bpm.
                    Assert.InRange(pos, expected(before) - 2, expected(before) + 2);
                    checkedTimes.Add(before);
                }
                Thread.Sleep(20);
            }
            Assert.Equal(1, completed);
            Assert.False(player.isPlaying());
            // The samples must cover the faster second measure, the repeated first measure and
            // measure 3, not only the start.
            Assert.Contains(checkedTimes, t => t > 1100 && t < 1400);
            Assert.Contains(checkedTimes, t => t > 1600 && t < 2400);
            Assert.Contains(checkedTimes, t => t > 3100);
            softSynth.destroy();
        }

        [Fact]
        public void PlayAfterMoveToStartsThereAndKeepsTheProgram()
        {
            string usb = Path.GetTempFileName();
            SoftSynth softSynth = new SoftSynth();
            player = new MidiPlayer(this, softSynth);
            player.moveTo(1920, 480, calculator.getTempos(), calculator.getMeasuresPlayOrder(), calculator.getDurationsMeasures(), score.playSpeed);
            Environment.SetEnvironmentVariable("WELTERIX_USB_MIDI", usb);
            try {
                start(Constants.PLAY_MODE_USB);
                DateTime limit = DateTime.Now.AddSeconds(20);
                while (completed == 0 && DateTime.Now < limit)
                    Thread.Sleep(20);
            } finally {
                // Cleared in finally so that no later test sends its output to the temporary file.
                Environment.SetEnvironmentVariable("WELTERIX_USB_MIDI", null);
                softSynth.destroy();
                AppTestBase.unregisterUsb(player);
            }

            byte[] sent = File.ReadAllBytes(usb);
            // Four bytes a packet, with the status in byte 1, the note in byte 2 and the velocity
            // in byte 3. A partial packet at the end is dropped.
            List<byte[]> packets = Enumerable.Range(0, sent.Length / 4).Select(i => sent.Skip(i * 4).Take(4).ToArray()).ToList();
            // A note-on with velocity 0 stops a note, so it is left out.
            List<byte[]> notesOn = packets.Where(p => (p[1] & 0xF0) == 0x90 && p[3] > 0).ToList();
            Assert.Equal(1, completed);
            // Starting at 1920, the start of measure 2, gives D4, then the repeat back to C4 and
            // D4, then E4.
            Assert.Equal(new byte[] { 62, 60, 62, 64 }, notesOn.Select(p => p[2]));
            // != compares arrays by reference, which works because notesOn holds the same arrays
            // as packets. A program change must come before the first note even when play starts
            // partway through.
            Assert.Contains(packets.TakeWhile(p => p != notesOn[0]), p => (p[1] & 0xF0) == 0xC0);
        }
    }
}
