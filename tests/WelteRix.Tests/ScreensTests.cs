using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Plugin.SimpleAudioPlayer;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using WelteRix.midi;
using WelteRix.xamarinFormsModals;
using Xamarin.Forms;
using Xunit;

namespace WelteRix.Tests
{
    public class ScreensTests : AppTestBase
    {
        // A score of a C major scale up and down, a quarter each, in 24 measures: taller than the screen at full zoom
        private string score(string name)
        {
            string[] steps = { "C", "D", "E", "F", "G", "A", "B" };
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><score-partwise version=\"3.0\">" +
                "<part-list><score-part id=\"P1\"><part-name>Piano</part-name></score-part></part-list><part id=\"P1\">");
            for (int m = 0; m < 24; m++)
            {
                xml.Append("<measure number=\"" + (m + 1) + "\">");
                if (m == 0)
                    xml.Append("<attributes><divisions>1</divisions><key><fifths>0</fifths></key><time><beats>4</beats><beat-type>4</beat-type></time><clef><sign>G</sign><line>2</line></clef></attributes>");
                for (int n = 0; n < 4; n++)
                    xml.Append("<note><pitch><step>" + steps[(m * 4 + n) % 7] + "</step><octave>" + (4 + (m * 4 + n) % 14 / 7) +
                        "</octave></pitch><duration>1</duration><type>quarter</type></note>");
                xml.Append("</measure>");
            }
            string path = Path.Combine(storage, name);
            File.WriteAllText(path, xml.Append("</part></score-partwise>").ToString());
            return path;
        }

        private string midi(string name)
        {
            // One C4 on channel 0 lasting 480 ticks, which is a quarter at the 480 divisions set
            // below.
            MIDIEventChannel on = new MIDIEventChannel(0x90, 0, 60, 100);
            MIDIEventChannel off = new MIDIEventChannel(0x80, 0, 60, 0);
            on.setDeltaTime(0);
            off.setDeltaTime(480);
            MIDITrack track = new MIDITrack();
            track.setEvent(new List<MIDIEvent> { on, off });
            MIDIFile file = new MIDIFile();
            file.setTimeDivisions((short)480);
            file.setTrack(new List<MIDITrack> { track });
            string path = Path.Combine(storage, name);
            File.WriteAllBytes(path, file.saveMidi());
            return path;
        }

        private static SKBitmap draw(SKCanvasView view)
        {
            CanvasScreen.Draw(view).Dispose();
            using (SKImage image = CanvasScreen.Draw(view))
                return SKBitmap.FromImage(image);
        }

        private static int darkPixels(SKBitmap bitmap)
        {
            int count = 0;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    if (bitmap.GetPixel(x, y).Red < 128)
                        count++;
            return count;
        }

        [Fact]
        public void LaunchedAppShowsTheMainScreenInPaoBrandingAndPlaysTheIntro()
        {
            MainScreen main = launch();

            Assert.Contains("screen: MainScreen", screen.ToString());
            Assert.Equal("File: pao_logo.png", main.FindByName<Image>("imgForteLogo").Source.ToString());
            Assert.True(main.FindByName<Image>("imgPAOLogoLetters").IsVisible);
            Assert.False(main.FindByName<Label>("txtForte").IsVisible);
            Assert.Equal("Online Library", main.FindByName<Label>("labelDropbox").Text);
            Assert.Equal("Library", main.FindByName<Grid>("btnLibrary").Descendants().OfType<Label>().Single().Text);
            Assert.Equal("Storage", main.FindByName<Grid>("btnStorage").Descendants().OfType<Label>().Single().Text);
            Assert.Equal("-----", main.FindByName<Label>("label01").Text);
            // The intro is already playing by the time the main screen is shown.
            Assert.True(CrossSimpleAudioPlayer.Current.IsPlaying);
        }

        [Fact]
        public void StorageOpensAPickedScoreDrawnOnTopRefusesOtherFormatsAndACancelDoesNothing()
        {
            MainScreen main = launch();
            // An empty path is a cancelled pick, which leaves the screen as it was and shows no
            // alert.
            pick("");
            Assert.Same(main, Screen.Current);
            Assert.DoesNotContain("alert", screen.ToString());

            string text = Path.Combine(storage, "notes.txt");
            File.WriteAllText(text, "not a score");
            pick(text);
            Assert.Contains("alert: Error: Invalid format. The formats supported are: .xml, .mxl, .musicxml, .mid, .midi, .kar, .fnfm, .pao [Ok]", screen.ToString());
            Assert.Same(main, Screen.Current);

            // a file that cannot be read, or is no score inside, is told and leaves the main screen usable
            string gone = Path.Combine(storage, "gone.musicxml");
            pick(gone);
            Assert.Contains("alert: Error: Could not find file '" + gone + "'. [Ok]", screen.ToString());
            // The same text under a score extension passes the format check and fails in the XML
            // reader instead.
            File.Move(text, Path.Combine(storage, "notes.musicxml"));
            pick(Path.Combine(storage, "notes.musicxml"));
            Assert.True(waitFor(() => screen.ToString().Contains("alert: Error: Data at the root level is invalid. Line 1, position 1. [Ok]")));
            // After the failure is shown, the busy indicator's container is hidden again.
            Assert.True(waitFor(() => !((StackLayout)main.Descendants().OfType<ActivityIndicator>().Single().Parent.Parent).IsVisible));
            Assert.Same(main, Screen.Current);

            ScoreScreen shown = open(score("scale.musicxml"));
            Assert.Equal(new Page[] { main, shown }, main.Navigation.NavigationStack);
            SKCanvasView canvas = shown.FindByName<SKCanvasView>("canvasView");
            CanvasScreen.SavePng(canvas, Path.Combine(storage, "scale.png"));
            using (SKBitmap picture = draw(canvas))
                Assert.InRange(darkPixels(picture), 5000, picture.Width * picture.Height / 4);

            // an extension in upper case is the same format
            tap("btnBack");
            // The return to the main screen is waited for, not assumed right after the tap.
            Assert.True(waitFor(() => Screen.Current == main));
            open(score("SCALE.MUSICXML"));
        }

        [Fact]
        public void EachOpenedFileBecomesRecentOneReopensWithATapAndIsKeptAcrossRestarts()
        {
            MainScreen main = launch();
            string[] files = { score("first.musicxml"), midi("second.mid"), score("third.xml"), score("fourth.musicxml") };
            foreach (string file in files)
            {
                open(file);
                tap("btnBack");
                // Coming back puts the file just opened in the first recent slot, named without
                // its extension.
                Assert.True(waitFor(() => main.FindByName<Label>("label01").Text == Path.GetFileNameWithoutExtension(file)));
            }
            Action<MainScreen> recentShown = shown =>
            {
                // Only three recent files are kept, newest first, so first.musicxml has dropped
                // off.
                Assert.Equal(new[] { "fourth", "third", "second" }, new[] { "label01", "label02", "label03" }.Select(l => shown.FindByName<Label>(l).Text));
                Assert.Equal(new[] { "File: xml_file.png", "File: xml_file.png", "File: midi_file.png" },
                    new[] { "imgRecent1", "imgRecent2", "imgRecent3" }.Select(i => shown.FindByName<Image>(i).Source.ToString()));
            };
            recentShown(main);

            // The third slot holds second.mid, so a MIDI file is reopened and shown as a score.
            tap("btnRecent3");
            ScoreScreen reopened = scoreShown();
            draw(reopened.FindByName<SKCanvasView>("canvasView")).Dispose();
            // The single quarter note converts to one or two measures.
            Assert.InRange(reopened.scoreViewer.getScore().part[0].measure.Length, 1, 2);
            tap("btnBack");
            recentShown(main);

            // a file already recent stays where it is
            open(files[2]);
            Device.BeginInvokeOnMainThread(() => { });
            tap("btnBack");
            recentShown(main);

            // A fresh launch shows the same list, so the list outlives the app's run.
            recentShown(launch());
        }

        [Fact]
        public void TheLibraryListsTheScoresOfItsFolderAndOpensATappedOne()
        {
            Directory.CreateDirectory(Path.Combine(storage, "ForteLibrary", "Duets"));
            File.Move(midi("duet.mid"), Path.Combine(storage, "ForteLibrary", "Duets", "duet.mid"));
            File.Move(score("scale.musicxml"), Path.Combine(storage, "ForteLibrary", "scale.musicxml"));
            File.Move(midi("tune.mid"), Path.Combine(storage, "ForteLibrary", "tune.mid"));
            File.WriteAllText(Path.Combine(storage, "ForteLibrary", "notes.txt"), "not a score");
            MainScreen main = launch();

            tap("btnLibrary");
            LibraryModal library = Assert.IsType<LibraryModal>(Screen.Current);
            List<View> items = library.Descendants().OfType<Grid>().Select(g => (View)g).ToList();
            // The folder is listed alongside the scores, and notes.txt is not listed.
            Assert.Equal(new[] { "Duets", "scale.musicxml", "tune.mid" }, items.Select(i => i.Descendants().OfType<Label>().Single().Text));
            Assert.Equal(new[] { "File: folder_icon.png", "File: xml_file.png", "File: midi_file.png" },
                items.Select(i => i.Descendants().OfType<Image>().Single().Source.ToString()));

            Screen.Tap(items[0]);
            LibraryModal duets = Assert.IsType<LibraryModal>(Screen.Current);
            Assert.Equal("duet.mid", duets.Descendants().OfType<Grid>().Single().Descendants().OfType<Label>().Single().Text);
            // Goes back from the Duets list to the first list before its second item is tapped.
            main.Navigation.PopAsync();

            Screen.Tap(items[1]);
            // A score opened from the library also becomes the most recent file.
            Assert.True(waitFor(() => main.FindByName<Label>("label01").Text == "scale"));
            Assert.IsType<ScoreScreen>(Screen.Current);
        }

        [Fact]
        public void HelpOpensWithItsTextAndClosesAndAboutOpensThePaoLink()
        {
            MainScreen main = launch();
            tap("btnHelp");
            HelpModal help = Assert.IsType<HelpModal>(Screen.Current);
            Assert.StartsWith("PlayAlong Orchestra opens", help.Descendants().OfType<Label>().First().Text);
            help.Descendants().OfType<Button>().Single().SendClicked();
            Assert.Same(main, Screen.Current);

            tap("btnAbout");
            Assert.Contains("open: https://music-library.example/", screen.ToString());
        }

        [Fact]
        public void ScoreScreenMovesTheCursorZoomsScrollsSwitchesAndGoesBack()
        {
            MainScreen main = launch();
            ScoreScreen shown = open(score("scale.musicxml"));
            SKCanvasView canvas = shown.FindByName<SKCanvasView>("canvasView");
            WelteRix.viewers.ScoreViewer viewer = shown.scoreViewer;
            Func<double> cursor = () => { draw(canvas).Dispose(); return viewer.getMidiPlayer().getCurrentPos(); };
            Action<string> press = name => { tap(name); draw(canvas).Dispose(); };
            draw(canvas).Dispose();

            // a tap on the third note of the second measure; positions in 480ths of a quarter
            CanvasScreen.Touch(canvas, 1, SKTouchAction.Pressed, 303, 150);
            CanvasScreen.Touch(canvas, 1, SKTouchAction.Released, 303, 150);
            // The second measure starts 4 quarters in, so its third note is at 6 quarters.
            Assert.Equal(6 * 480, cursor());
            // btnPlay6 moves from 6 to 7 quarters, btnPlay1 back into the quarter at 6, btnPlay5
            // to the end of the 96 quarters, and btnPlay2 to 0.
            press("btnPlay6");
            Assert.Equal(7 * 480, cursor());
            press("btnPlay1");
            Assert.InRange(cursor(), 6 * 480, 7 * 480 - 0.01);
            press("btnPlay5");
            Assert.Equal(96 * 480, cursor());
            press("btnPlay2");
            Assert.Equal(0, cursor());

            press("ChangeCursor");
            Assert.False(viewer.isDrawcursor());
            Assert.Equal("File: cursor_out.png", shown.FindByName<Image>("ChangeCursor").Source.ToString());
            press("ChangeCursor");
            Assert.True(viewer.isDrawcursor());
            Assert.Equal("File: cursor_on_pao.png", shown.FindByName<Image>("ChangeCursor").Source.ToString());
            // The footswitch button has no name, so it is found by its image.
            Button footswitch = shown.Descendants().OfType<Button>().Single(b => b.Image.ToString() == "File: footswitch_on.png");
            footswitch.SendClicked();
            Assert.False(viewer.isAutoscroll());
            Assert.Equal("File: footswitch_off.png", footswitch.Image.ToString());

            // two fingers moving apart zoom in
            float zoom = viewer.getZoomLevel();
            CanvasScreen.Touch(canvas, 1, SKTouchAction.Pressed, 500, 400);
            CanvasScreen.Touch(canvas, 2, SKTouchAction.Pressed, 600, 400);
            for (int x = 620; x <= 700; x += 20)
                CanvasScreen.Touch(canvas, 2, SKTouchAction.Moved, x, 400);
            CanvasScreen.Touch(canvas, 2, SKTouchAction.Released, 700, 400);
            CanvasScreen.Touch(canvas, 1, SKTouchAction.Released, 500, 400);
            draw(canvas).Dispose();
            Assert.True(viewer.getZoomLevel() > zoom);

            shown.FindByName<Slider>("SliderZoom").Value = 150;
            Assert.Equal("Zoom  150%", shown.FindByName<Label>("LabelZoom").Text);
            draw(canvas).Dispose();
            // A slider value of 150 is a zoom level of 1.5.
            Assert.Equal(1.5f, viewer.getZoomLevel());

            // a drag upwards scrolls down
            CanvasScreen.Touch(canvas, 1, SKTouchAction.Pressed, 600, 600);
            for (int y = 550; y >= 300; y -= 50)
                CanvasScreen.Touch(canvas, 1, SKTouchAction.Moved, 600, y);
            CanvasScreen.Touch(canvas, 1, SKTouchAction.Released, 600, 300);
            // Scrolling leaves the cursor where it was.
            Assert.Equal(0, cursor());
            Assert.True(viewer.getDrawPerformer().getScrollYPos() > 0);

            tap("btnBack");
            Assert.Equal(new Page[] { main }, main.Navigation.NavigationStack);
            // the page gone, its canvases are no longer redrawn
            System.Threading.Thread.Sleep(100);
            draw(canvas).Dispose();
            System.Threading.Thread.Sleep(100);
            // After the page is gone, the canvas has no redraw pending.
            Assert.False(CanvasScreen.NeedsDrawing(canvas));
        }

        [Fact]
        public void KeyboardShowsHidesDrawsZoomsScrollsAndKeepsItsZoomForTheNextScore()
        {
            MainScreen main = launch();
            ScoreScreen shown = open(score("scale.musicxml"));
            SKCanvasView keyboard = shown.FindByName<SKCanvasView>("instrumentsView");
            Assert.False(keyboard.IsVisible);
            tap("pianoButton");
            Assert.True(keyboard.IsVisible);
            tap("pianoButton");
            Assert.False(keyboard.IsVisible);
            Assert.Equal(Color.Transparent, shown.FindByName<Image>("pianoButton").BackgroundColor);
            tap("pianoButton");
            Assert.NotEqual(Color.Transparent, shown.FindByName<Image>("pianoButton").BackgroundColor);

            // the keys (200 high) under the mini keyboard (60 high), both at the zoom
            Func<int> firstBlackKey = () =>
            {
                using (SKBitmap picture = draw(keyboard))
                    return Enumerable.Range(0, picture.Width).First(x => picture.GetPixel(x, picture.Height - 150).Red < 128);
            };
            int left = firstBlackKey();
            // (200 + 60) * 1.2 = 312 at the starting zoom, and the 338 below is 260 * 1.3.
            Assert.Equal(312, keyboard.HeightRequest);
            Action<float> touch = x =>
            {
                CanvasScreen.Touch(keyboard, 1, SKTouchAction.Pressed, x, 30);
                CanvasScreen.Touch(keyboard, 1, SKTouchAction.Released, x, 30);
            };
            // A touch near the right end of the mini keyboard scrolls the keys, which moves the
            // first black key.
            touch(1280 - 30);
            Assert.NotEqual(left, firstBlackKey());
            // A touch at 180 zooms in and one at 108 zooms back out, restoring both the height and
            // the key position. Each height is read only after a draw.
            touch(180);
            firstBlackKey();
            Assert.Equal(338, keyboard.HeightRequest);
            touch(108);
            Assert.Equal(left, firstBlackKey());
            Assert.Equal(312, keyboard.HeightRequest);
            // This leaves the zoom at 1.3 for the next score.
            touch(180);
            // a touch on the mini keyboard shows the keys around the spot touched: the window left unshaded is centred there
            draw(keyboard).Dispose();
            touch(640);
            using (SKBitmap picture = draw(keyboard))
            {
                Func<int, bool> shaded = x => picture.GetPixel(x, 60).Red < 200;
                // Red below 200 counts as shaded. The last shaded pixel left of 640 and the first
                // one right of it must be centred within 4 pixels of the touch.
                Assert.InRange((Enumerable.Range(0, 640).Last(shaded) + Enumerable.Range(640, 640).First(shaded)) / 2, 636, 644);
            }

            tap("btnBack");
            // The first recent slot is scale.musicxml again, as the last file opened.
            tap("btnRecent1");
            ScoreScreen next = scoreShown();
            Assert.NotSame(shown, next);
            keyboard = next.FindByName<SKCanvasView>("instrumentsView");
            draw(keyboard).Dispose();
            // A new ScoreScreen opens with the height of zoom 1.3, the zoom the last keyboard was
            // left at.
            Assert.Equal(338, keyboard.HeightRequest);
        }
    }
}
