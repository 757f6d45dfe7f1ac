using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SkiaSharp;
using WelteRix.midi;
using WelteRix.midiTools;
using WelteRix.musicxmlUtilities;
using WelteRix.platform;
using WelteRix.utilities;
using WelteRix.viewers;
using Xunit;

namespace WelteRix.Tests
{
    public class DrawingTests
    {
        private static Stream font(string name)
        {
            Assembly app = typeof(ScoreDrawer).Assembly;
            // Single throws unless exactly one embedded resource name ends with name.
            return app.GetManifestResourceStream(app.GetManifestResourceNames().Single(n => n.EndsWith(name)));
        }

        // Lays the score out and draws it as ScoreViewer does, at zoom 1, on a white bitmap
        public static SKBitmap render(scorepartwise score, MusicXMLGraphicsCalculator calculator, float pageWidth)
        {
            MusicXMLDataReader reader = new MusicXMLDataReader(score);
            List<scorepartwisePart> parts = reader.getShowableParts();
            // prepareGraphingData runs before calculateGraphingData, with the same parts and
            // width.
            calculator.prepareGraphingData(score, parts, pageWidth);
            // The page height is the width divided by 0.7070707. For 1800 that is about 2545.7.
            calculator.calculateGraphingData(score, parts, pageWidth, pageWidth / 0.7070707f, false);
            // The bitmap is 200 pixels taller than the calculated score. white() scans to
            // bitmap.Height, so these extra rows must also stay blank.
            SKBitmap bitmap = new SKBitmap((int)pageWidth, (int)calculator.getScoreHeight() + 200);
            using (SKCanvas canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                DrawPerformerPlatforms performer = new DrawPerformerPlatforms(font("MidisoftClassic.ttf"), font("Roboto-Regular.ttf"),
                    font("Roboto-Bold.ttf"), font("Roboto-Italic.ttf"), font("Roboto-BoldItalic.ttf"), font("SimSun.ttf"));
                performer.setCanvas(canvas);
                performer.scaleDisplay(1);
                new ScoreDrawer(performer).drawScore(score, reader, calculator, parts, true, 1, pageWidth);
            }
            return bitmap;
        }

        public static scorepartwise load(string name)
        {
            return new FileManager().loadFile(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "model", name)), name, ModelTests.USER);
        }

        private static bool dark(SKBitmap bitmap, float x, float y, int reach = 1)
        {
            // Scans a square of (2·reach+1)² pixels around the point, truncated to whole pixels:
            // 3×3 for reach 1, a single pixel for reach 0. A red value under 128 counts as dark.
            for (int i = (int)x - reach; i <= (int)x + reach; i++)
                for (int j = (int)y - reach; j <= (int)y + reach; j++)
                    if (bitmap.GetPixel(i, j).Red < 128)
                        return true;
            return false;
        }

        private static bool white(SKBitmap bitmap, int x0, int y0, int x1, int y1)
        {
            for (int i = x0; i < x1; i++)
                for (int j = y0; j < y1; j++)
                    if (bitmap.GetPixel(i, j) != SKColors.White)
                        return false;
            return true;
        }

        private static void assertStaff(SKBitmap bitmap, scorepartwisePartMeasure measure)
        {
            float y = measure.Y + (float)measure.YStaves[0];
            for (int line = 0; line < 5; line++)
                for (float x = measure.X + 5; x < measure.X + (float)measure.width; x += 40)
                    Assert.True(dark(bitmap, x, y + 10 * line), "staff line " + line + " at " + x);
            // The measure line at the right edge is probed at y+15, between the second and third
            // staff lines.
            Assert.True(dark(bitmap, measure.X + (float)measure.width, y + 15), "measure line");
        }

        [Fact]
        public void OnePartScoreDrawsStaffClefNotesAndMeasureLines()
        {
            scorepartwise score = ModelTests.loadDuet();
            new MusicXMLoader().updateShowParts(score);
            MusicXMLGraphicsCalculator calculator = new MusicXMLGraphicsCalculator();
            SKBitmap bitmap = render(score, calculator, 1800);

            // With one part shown, every measure representation holds exactly one measure.
            Assert.All(calculator.getMeasureRepresentations(), r => Assert.Single(r.getMeasures()));
            foreach (MeasureRepresentation representation in calculator.getMeasureRepresentations())
                assertStaff(bitmap, representation.getMeasures()[0]);
            scorepartwisePartMeasure first = calculator.getMeasureRepresentations()[0].getMeasures()[0];
            float staffY = first.Y + (float)first.YStaves[0];
            clef clef = first.Items.OfType<attributes>().Single().clef[0];
            // y+30 is the fourth staff line. Single pixels are tried up to 20 px to the right of
            // the clef's default-x.
            Assert.True(Enumerable.Range(0, 20).Any(dx => dark(bitmap, first.X + (float)clef.defaultx + dx, staffY + 30, 0)), "clef");
            foreach (note note in first.Items.OfType<note>().Where(n => !n.isRest()))
                Assert.True(dark(bitmap, first.X + (float)note.defaultx + 6, staffY - (float)note.defaulty, 6), "note " + note.getPitch().step);
            // From 20 px below the bottom staff line (60 below the top) to the bitmap's end,
            // everything must be white except the last 40 columns.
            Assert.True(white(bitmap, 0, (int)staffY + 60, bitmap.Width - 40, bitmap.Height), "below the staff");

            // a rising arc's control points rise with it; Chinese text takes the Chinese font, Korean does not
            List<PointF> arc = calculator.getArcMiddlePoints(0, 0, 40, 40, true);
            // From (0,0) to (40,40) the first two control points differ equally in x and y,
            // compared to 3 decimal places.
            Assert.Equal(arc[1].x - arc[0].x, arc[1].y - arc[0].y, 3);
            DrawPerformerPlatforms performer = new DrawPerformerPlatforms(font("SimSun.ttf"), font("SimSun.ttf"), font("SimSun.ttf"), font("SimSun.ttf"), font("SimSun.ttf"), font("SimSun.ttf"));
            Assert.True(performer.IsChinese("中文"));
            Assert.False(performer.IsChinese("한국어"));
        }

        [Fact]
        public void TwoPartsDrawBothStavesAndAHiddenPartIsLeftOut()
        {
            scorepartwise score = ModelTests.loadDuet();
            new MusicXMLoader().showAllParts(score);
            MusicXMLGraphicsCalculator calculator = new MusicXMLGraphicsCalculator();
            SKBitmap bitmap = render(score, calculator, 1800);
            // With both parts shown, the second representation holds one measure per part.
            List<scorepartwisePartMeasure> measures = calculator.getMeasureRepresentations()[1].getMeasures();
            Assert.Equal(2, measures.Count);
            measures.ForEach(m => assertStaff(bitmap, m));
            // This is the cello's top staff line. The flute-only render must be white from 5 px
            // above it to 45 px below, which covers the 40 px staff and a margin.
            float celloY = measures[1].Y + (float)measures[1].YStaves[0];

            score.partlist.getScoreParts()[1].show = false;
            SKBitmap flute = render(score, new MusicXMLGraphicsCalculator(), 1800);
            Assert.True(white(flute, 0, (int)celloY - 5, flute.Width - 40, (int)celloY + 45));
        }

        private static scorepartwise longScore()
        {
            scorepartwise score = load("repeats.musicxml");
            // Six copies of the file's four measures give 24 measures. load is called for each
            // copy instead of repeating one array.
            score.part[0].measure = Enumerable.Range(0, 6).SelectMany(i => load("repeats.musicxml").part[0].measure).ToArray();
            return score;
        }

        [Fact]
        public void AWiderPagePutsMoreMeasuresOnALine()
        {
            // Two separate scores are needed because render writes the layout (X, Y, NewLine,
            // width) into the measures themselves.
            scorepartwise narrow = longScore(), wide = longScore();
            render(narrow, new MusicXMLGraphicsCalculator(), 1800);
            render(wide, new MusicXMLGraphicsCalculator(), 3600);

            int narrowLines = narrow.part[0].measure.Count(m => m.NewLine);
            int wideLines = wide.part[0].measure.Count(m => m.NewLine);
            Assert.True(wideLines < narrowLines, wideLines + " lines on the wide page, " + narrowLines + " on the narrow");
            Assert.True(wide.part[0].measure.Last().Y < narrow.part[0].measure.Last().Y);

            // the short last line is not stretched to the end of the line as the full lines are
            scorepartwisePartMeasure[] measures = narrow.part[0].measure;
            // FindLastIndex finds the first measure of the last line, so the one before it ends
            // the last full line. This needs at least two lines.
            scorepartwisePartMeasure endOfFull = measures[Array.FindLastIndex(measures, m => m.NewLine) - 1];
            Assert.True(measures.Last().X + (float)measures.Last().width < endOfFull.X + (float)endOfFull.width - 100);
        }

        [Fact]
        public void CalculatorGivesDurationsTemposTimesAndThePlayOrderOfRepeatsAndEndings()
        {
            scorepartwise score = load("repeats.musicxml");
            MusicXMLGraphicsCalculator calculator = new MusicXMLGraphicsCalculator();
            render(score, calculator, 1800);

            // 480 divisions per quarter. A 4/4 measure is 4 × 480 = 1920 and the closing 2/4
            // measure is 960.
            Assert.Equal(480, calculator.getDivisionsUsed());
            Assert.Equal(new double[] { 1920, 1920, 1920, 960 }, calculator.getDurationsMeasures());
            // Indices start at 0. After measure 1 the repeat returns to 0, and the second pass
            // goes on to 2 instead of 1.
            Assert.Equal(new[] { 0, 1, 0, 2, 3 }, calculator.getMeasuresPlayOrder());
            // Each tempo is written as value@measure index.
            Assert.Equal(new[] { "60@0", "120@2" }, calculator.getTempos().Select(d => d.sound.tempo + "@" + d.sound.measureN));
            Assert.Equal(new[] { "4/4", "2/4" }, calculator.getTimes().Select(t => t.beats[0] + "/" + t.beatType[0]));
            Assert.Single(score.part[0].measure[0].Items.OfType<attributes>().Single().time);
            // The time signature changes at measure indices 0 and 3.
            Assert.Equal(new[] { 0, 3 }, calculator.getMeasureNumberTimes());
            // An empty part with no measures placed first must not change the play order.
            score.part = new[] { new scorepartwisePart { id = "P0" } }.Concat(score.part).ToArray();
            Assert.Equal(new[] { 0, 1, 0, 2, 3 }, new MusicXMLDataReader(score).getMeasuresPlayOrder());

            // piano: its first attributes in two, the divisions in the first, the key for the upper staff only;
            // a tempo in the middle of measure 1 and another at the start of measure 2
            score = load("piano.musicxml");
            calculator = new MusicXMLGraphicsCalculator();
            render(score, calculator, 1800);
            Assert.Equal(new double[] { 1920, 1920 }, calculator.getDurationsMeasures());
            // Each key is written as staff number:fifths. Staff 1 has 2 fifths and staff 2 has 0.
            Assert.Equal(new[] { "1:2", "2:0" }, score.part[0].measure[0].Items.OfType<attributes>().First().key.Select(k => k.number + ":" + k.getFifthsInt()));
            Assert.Equal(new[] { "G1", "F2" }, calculator.getMeasureRepresentations()[0].getMeasureData().SelectMany(d => d).OfType<clef>().Select(c => c.sign + c.number));
            List<int> tempoMeasures = calculator.getTempos().Select(d => d.sound.measureN).ToList();
            // Tempos must come back in measure order, including one from the middle of a measure.
            Assert.Equal(tempoMeasures.OrderBy(m => m), tempoMeasures);
        }

        private static List<(long, MIDIEventChannel)> channelEvents(MIDITrack track)
        {
            List<(long, MIDIEventChannel)> result = new List<(long, MIDIEventChannel)>();
            long at = 0;
            foreach (MIDIEvent e in track.getEvent())
            {
                // Every event's delta is added, meta events included, so the kept channel events
                // carry absolute ticks.
                at += e.getDeltaTime();
                if (e is MIDIEventChannel c)
                    result.Add((at, c));
            }
            return result;
        }

        [Fact]
        public void ScoreToMidiFollowsTheScoreAndMutedPartsAreSilent()
        {
            scorepartwise score = ModelTests.loadDuet();
            MusicXMLGraphicsCalculator calculator = new MusicXMLGraphicsCalculator();
            render(score, calculator, 1800);
            MIDIFile full = new MusicXMLMidiConversor().musicXMLToMidi(score, calculator.getDurationsMeasures(), calculator.getTempos(), 100, 100);

            List<MIDIEventChannel> all = full.getTrack().SelectMany(t => channelEvents(t)).Select(e => e.Item2).ToList();
            // 0x90 is note-on and 0xC0 is program change. The second part plays on channel 1.
            Assert.Contains(all, e => e.getMidiEvent() == 0x90 && e.getMidiChannel() == 1 && e.getParameter1() == 41);
            Assert.Contains(all, e => e.getMidiEvent() == 0xC0 && e.getMidiChannel() == 1 && e.getParameter1() == 42);
            Assert.Contains(full.getTrack()[0].getEvent().OfType<MIDIEventMeta>(), m => m.getEvent() == 0xFF && m.getCount() > 0);

            score.partlist.getScoreParts()[1].playMode = (int)playModes.mute;
            MIDIFile midi = new MusicXMLMidiConversor().musicXMLToMidi(score, calculator.getDurationsMeasures(), calculator.getTempos(), 100, 100);
            List<(long, MIDIEventChannel)> events = midi.getTrack().SelectMany(t => channelEvents(t)).ToList();
            // With part 2 muted, nothing is sent on any channel but 0.
            Assert.DoesNotContain(events, e => e.Item2.getMidiChannel() != 0);
            List<(long, MIDIEventChannel)> ons = events.Where(e => e.Item2.getMidiEvent() == 0x90).ToList();
            // Absolute ticks at 480 per quarter: two notes at 0, then 960 (a half note later) and
            // 1440.
            Assert.Equal(new[] { (0L, 65), (0L, 69), (960L, 70), (1440L, 72) }, ons.Select(e => (e.Item1, (int)e.Item2.getParameter1())));
            long tieEnd = events.First(e => e.Item2.getMidiEvent() == 0x80 && e.Item2.getParameter1() == 70).Item1;
            // The note-off of key 70 falls between 1300 and 1320, before the next note-on at 1440.
            Assert.InRange(tieEnd, 1300, 1320);
            Assert.Contains(events, e => e.Item2.getMidiEvent() == 0xC0 && e.Item2.getParameter1() == 73);
            // Controller 7 (channel volume) is set to 99.
            Assert.Contains(events, e => e.Item2.getMidiEvent() == 0xB0 && e.Item2.getParameter1() == 7 && e.Item2.getParameter2() == 99);

            // an organ on three staves in C minor: p, an inverted turn, sfz; a clarinet in B flat arpeggiating; a violin "pizz." "dolce"
            string part = "<score-part id='P{0}'><midi-instrument id='I{0}'><midi-channel>{0}</midi-channel></midi-instrument></score-part>";
            // With 2 divisions per quarter, a duration of 8 fills a whole 4/4 measure.
            string attributes = "<attributes><divisions>2</divisions><key><fifths>-3</fifths><mode>minor</mode></key><time><beats>4</beats><beat-type>4</beat-type></time>";
            score = new FileManager().loadFile(System.Text.Encoding.UTF8.GetBytes("<score-partwise><part-list>" + string.Format(part, 1) + string.Format(part, 2) + string.Format(part, 3) + "</part-list>"
                + "<part id='P1'><measure number='1'>" + attributes + "<staves>3</staves></attributes><direction><direction-type><dynamics><p/></dynamics></direction-type></direction>"
                + "<note><pitch><step>C</step><octave>5</octave></pitch><duration>4</duration><notations><ornaments><inverted-turn/></ornaments></notations></note>"
                + "<direction><direction-type><dynamics><sfz/></dynamics></direction-type></direction><note><pitch><step>G</step><octave>4</octave></pitch><duration>4</duration></note>"
                + "<backup><duration>8</duration></backup><note><pitch><step>C</step><octave>2</octave></pitch><duration>8</duration><staff>3</staff></note></measure></part>"
                + "<part id='P2'><measure number='1'>" + attributes + "<transpose><diatonic>-1</diatonic><chromatic>-2</chromatic></transpose></attributes>"
                + "<note><pitch><step>D</step><octave>4</octave></pitch><duration>8</duration><notations><arpeggiate/></notations></note>"
                + "<note><chord/><pitch><step>F</step><octave>4</octave></pitch><duration>8</duration></note><note><chord/><pitch><step>A</step><octave>4</octave></pitch><duration>8</duration></note></measure></part>"
                + "<part id='P3'><measure number='1'>" + attributes + "</attributes><direction><direction-type><words>pizz.</words><words>dolce</words></direction-type></direction>"
                + "<note><pitch><step>G</step><octave>4</octave></pitch><duration>8</duration></note></measure></part></score-partwise>"), "organ.musicxml", ModelTests.USER);
            calculator = new MusicXMLGraphicsCalculator();
            render(score, calculator, 1800);
            midi = new MusicXMLMidiConversor().musicXMLToMidi(score, calculator.getDurationsMeasures(), calculator.getTempos(), 100, 100);
            events = midi.getTrack().SelectMany(t => channelEvents(t)).OrderBy(e => e.Item1).ToList();
            // Meta 0x59 is the key signature. A second data byte of 1 marks minor.
            Assert.Contains(midi.getTrack().SelectMany(t => t.getEvent()).OfType<MIDIEventMeta>(), m => m.getType() == 0x59 && m.getData()[1] == 1);
            // Key 36 is C2, the note on the organ's third staff.
            Assert.Contains(events, e => e.Item2.getMidiEvent() == 0x90 && e.Item2.getParameter1() == 36);
            // The inverted turn on C5 (72) sounds its lower neighbour first: 70, the B flat of C
            // minor, before 74.
            Assert.Equal(70, events.Select(e => (int)e.Item2.getParameter1()).First(n => n == 70 || n == 74));
            // Controller 11 on channel 0 goes 49 for p, 101 for sfz, then back to 49.
            Assert.Equal(new[] { 49, 101, 49 }, events.Where(e => e.Item2.getMidiChannel() == 0 && e.Item2.getMidiEvent() == 0xB0 && e.Item2.getParameter1() == 11).Select(e => (int)e.Item2.getParameter2()));
            // The clarinet's arpeggiated chord starts its three notes 60 ticks apart.
            Assert.Equal(new[] { 0L, 60L, 120L }, events.Where(e => e.Item2.getMidiChannel() == 1 && e.Item2.getMidiEvent() == 0x90).Select(e => e.Item1));
            // The pizzicato whole note is cut off before tick 960.
            Assert.InRange(events.First(e => e.Item2.getMidiChannel() == 2 && e.Item2.getMidiEvent() == 0x80).Item1, 0, 959);
        }

        [Fact]
        public void MetronomeCountsInTheBeatsOfTheMeasureItStartsFrom()
        {
            scorepartwise score = load("repeats.musicxml");
            MusicXMLGraphicsCalculator calculator = new MusicXMLGraphicsCalculator();
            render(score, calculator, 1800);
            MidiMetronome metronome = new MidiMetronome(calculator.getTimes(), calculator.getMeasureNumberTimes(), calculator.getDurationsMeasures(), calculator.getMeasuresPlayOrder());

            List<MIDIEventChannel> fourFour = metronome.getStartMetronome(0, 90, 0).getTrack()[0].getEvent().Cast<MIDIEventChannel>().ToList();
            // Measure index 3 begins at tick 5760, which is three 1920-tick measures.
            List<MIDIEventChannel> twoFour = metronome.getStartMetronome(3, 90, 5760).getTrack()[0].getEvent().Cast<MIDIEventChannel>().ToList();

            // Channel 9 is the General MIDI percussion channel.
            Assert.All(fourFour.Concat(twoFour), e => Assert.Equal(9, e.getMidiChannel()));
            Assert.Equal(4, fourFour.Count(e => e.getParameter2() > 0));
            // One 5-tick lead-in, then four beats 480 ticks apart.
            Assert.Equal(new long[] { 5, 480, 480, 480, 480 }, fourFour.Select(e => e.getDeltaTime()));
            Assert.Equal(2, twoFour.Count(e => e.getParameter2() > 0));
        }
    }
}
