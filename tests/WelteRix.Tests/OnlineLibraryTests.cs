using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using WelteRix.paoBibliothek;
using WelteRix.paoBibliothek.UI;
using WelteRix.xamarinFormsModals;
using SkiaSharp.Views.Forms;
using WelteRixServer;
using Xamarin.Forms;
using Xunit;

namespace WelteRix.Tests
{
    // The online library and the soundfont downloads against the server stand-in, started in-process on a folder of
    // 30 scores (Song 01..Song 29, Waltz: the duet as a .pao) with blank thumbnails and two accounts.
    public class OnlineLibraryTests : AppTestBase
    {
        private const string PAID = "paid@mail.example";
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own served folder and
        /// server, both removed in Dispose.
        /// </summary>
        private readonly string served = Directory.CreateTempSubdirectory("server").FullName;
        private readonly LibraryServer server;

        public OnlineLibraryTests()
        {
            Directory.CreateDirectory(Path.Combine(served, "library"));
            Directory.CreateDirectory(Path.Combine(served, "soundfonts"));
            // The lines are "user:password". Both accounts start unpaid, and setPaid makes one
            // active.
            File.WriteAllLines(Path.Combine(served, "accounts.txt"), new[] { PAID + ":right", "unpaid@mail.example:right" });
            // Every title serves the same duet. The thumbnails are empty files because only their
            // URLs are checked.
            byte[] pao = ModelTests.pack(".pao", ModelTests.duet());
            foreach (string title in Enumerable.Range(1, 29).Select(i => "Song " + i.ToString("00")).Append("Waltz"))
            {
                File.WriteAllBytes(Path.Combine(served, "library", title + ".pao"), pao);
                File.WriteAllBytes(Path.Combine(served, "library", title + "-150x150.png"), new byte[0]);
            }
            server = new LibraryServer(served);
            server.start();
            // These settings point the app at this server, so they must be set before launch.
            setting("WELTERIX_LIBRARY_URL", server.getLibraryURL());
            setting("WELTERIX_FILES_URL", server.getFilesURL());
            setting("WELTERIX_SOUNDFONTS_URL", server.getSoundfontsURL());
        }

        public override void Dispose()
        {
            server.stop();
            Directory.Delete(served, true);
            base.Dispose();
        }

        private static T shown<T>() where T : Page
        {
            Assert.True(waitFor(() => Screen.Current is T));
            return (T)Screen.Current;
        }

        // The library shown, once it shows the server's answer (its page label reads "Page n / m")
        private static PaoBibliothek library()
        {
            PaoBibliothek page = shown<PaoBibliothek>();
            Assert.True(waitFor(() => page.FindByName<Label>("lblPage").Text.Contains("/")));
            return page;
        }

        // The score screen shown, once the display has drawn it
        private static ScoreScreen drawn()
        {
            ScoreScreen shown = scoreShown();
            CanvasScreen.Draw(shown.FindByName<SKCanvasView>("canvasView")).Dispose();
            return shown;
        }

        private static void login(string user, string password)
        {
            shown<PaoLogin>().FindByName<Entry>("txtUserName").Text = user;
            Screen.Current.FindByName<Entry>("txtPassword").Text = password;
            press("Login");
        }

        private bool alerted(string message)
        {
            // The screen log records alerts as "alert: Error: " + message.
            return waitFor(() => screen.ToString().Contains("alert: Error: " + message));
        }

        [Fact]
        public void LoginRefusesAWrongPasswordAndAnUnpaidMemberAndRemembersThePaidOne()
        {
            // a server that answers with an error status, one that answers with no json, and none that answers
            foreach (string failing in new[] { server.getLibraryURL() + "gone/", server.getSoundfontsURL() + "list.html", "http://127.0.0.1:1/api/" })
            {
                setting("WELTERIX_LIBRARY_URL", failing);
                // The log is cleared so that an alert from an earlier round cannot satisfy this
                // one.
                screen.GetStringBuilder().Clear();
                launch();
                tap("btnDropbox");
                login(PAID, "right");
                // All three failures give the same message.
                Assert.True(alerted("Error authenticating, please try again"));
            }
            setting("WELTERIX_LIBRARY_URL", server.getLibraryURL());

            launch();
            tap("btnDropbox");
            login(PAID, "wrong");
            Assert.True(alerted("Access denied: wrong email or password"));
            login("unpaid@mail.example", "right");
            Assert.True(alerted("Your subscription is not active"));
            Assert.IsType<PaoLogin>(Screen.Current);
            tap("lblSignup");
            // The signup label opens the membership page outside the app.
            Assert.Contains("open: https://music-library.example/membership/", screen.ToString());
            press("Skip");
            Assert.IsType<MainScreen>(Screen.Current);

            // the unpaid member was logged out: the button asks again
            tap("btnDropbox");
            server.setPaid(PAID);
            login(PAID, "right");
            library();

            launch();
            tap("btnDropbox");
            // Credentials remembered at the last login fill the fields on the next launch.
            Assert.Equal(PAID, shown<PaoLogin>().FindByName<Entry>("txtUserName").Text);
            Assert.Equal("right", Screen.Current.FindByName<Entry>("txtPassword").Text);
            // without remember-me nothing is kept for the next start
            tap("customCheckbox");
            press("Login");
            library();
            launch();
            tap("btnDropbox");
            Assert.Equal("", shown<PaoLogin>().FindByName<Entry>("txtUserName").Text);
        }

        private static string[] titles()
        {
            // A page has 15 title slots. Unused slots read "" and are dropped.
            return Enumerable.Range(1, 15).Select(i => Screen.Current.FindByName<Label>("lblTtitle" + i).Text).Where(t => t != "").ToArray();
        }

        // A button of the library pressed; the page label once the library shows the answer
        private static string pressed(string button)
        {
            Label page = Screen.Current.FindByName<Label>("lblPage");
            // The text is cleared first, so an answer that leaves it unchanged, such as "Page 2 /
            // 2" again, still counts as new.
            page.Text = null;
            ((Button)Screen.Current.FindByName(button)).SendClicked();
            Assert.True(waitFor(() => page.Text != null));
            return page.Text;
        }

        [Fact]
        public void LibraryShowsPagesOf15SearchesAndOpensTheScoreTapped()
        {
            server.setPaid(PAID);
            launch();
            tap("btnDropbox");
            login(PAID, "right");
            // 30 scores at 15 a page make 2 pages.
            Assert.Equal("Page 1 / 2", library().FindByName<Label>("lblPage").Text);
            Assert.Equal(Enumerable.Range(1, 15).Select(i => "Song " + i.ToString("00")), titles());
            // A thumbnail's URL is the files URL, then the title, then "-150x150.png".
            Assert.Equal(titles().Select(t => "Uri: " + server.getFilesURL() + t + "-150x150.png"),
                Enumerable.Range(1, 15).Select(i => Screen.Current.FindByName<Image>("imgBibliothek" + i).Source.ToString()));

            // Previous on the first page stays on page 1. Next on the last page stays on page 2
            // likewise.
            Assert.Equal("Page 1 / 2", pressed("btnPreviousPage"));
            Assert.Equal("Page 2 / 2", pressed("btnNextPage"));
            // Page 2 holds Song 16 to Song 29 (14 titles) and then Waltz. From 16 on, no zero
            // padding is needed.
            string[] page2 = Enumerable.Range(16, 14).Select(i => "Song " + i).Append("Waltz").ToArray();
            Assert.Equal(page2, titles());
            Assert.Equal("Page 2 / 2", pressed("btnNextPage"));
            Assert.Equal(page2, titles());

            // The search ignores case: "waltz" finds "Waltz".
            Screen.Current.FindByName<Entry>("txtSearch").Text = "waltz";
            Assert.Equal("Page 1 / 1", pressed("searchButton"));
            Assert.Equal(new[] { "Waltz" }, titles());
            // With a single result the second slot is empty, so this tap must open nothing.
            tap("lblTtitle2");
            // the score gone from the server meanwhile: nothing opens, the loading overlay goes
            string waltz = Path.Combine(served, "library", "Waltz.pao");
            File.Move(waltz, waltz + ".gone");
            tap("lblTtitle1");
            // The overlay is the indicator's grandparent. It hides once the load is given up.
            Assert.True(waitFor(() => !((View)Screen.Current.Descendants().OfType<ActivityIndicator>().Single().Parent.Parent).IsVisible));
            File.Move(waltz + ".gone", waltz);
            tap("lblTtitle1");
            Assert.Equal(new[] { "P1", "P2" }, drawn().scoreViewer.getScore().part.Select(p => p.id));
        }

        [Fact]
        public void WhileLoggedInTheButtonOpensTheLibraryStraightAwayUntilLogout()
        {
            server.setPaid(PAID);
            // bibliotekManager is a private field of the main screen that launch returns.
            BibliotekManager manager = field<BibliotekManager>(launch(), "bibliotekManager");
            tap("btnDropbox");
            login(PAID, "right");
            // After popping back, the next tap goes straight to the library with no login screen.
            library().Navigation.PopAsync();
            tap("btnDropbox");
            library();
            // true while logged in, false once logged out.
            Assert.True(manager.updateSongListRequestingNewTockenIfNecesary().Result);
            press("Logout");
            Assert.IsType<MainScreen>(Screen.Current);
            Assert.False(manager.updateSongListRequestingNewTockenIfNecesary().Result);
            tap("btnDropbox");
            shown<PaoLogin>();
            // PaoLogin is logged only twice, for the first login and after the logout. The tap
            // made while logged in never showed it.
            Assert.Equal(2, screen.ToString().Split('\n').Count(l => l == "screen: PaoLogin"));
        }

        private static T field<T>(object o, string name)
        {
            // GetField returns null for an unknown name, so a misspelt name fails with a
            // NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void DownloadFetchesTheMissingSoundfontsWithProgressCancelStopsAfterTheCurrentFile()
        {
            foreach (string name in new[] { "GM-a.sf2", "GM-b.sf2" })
                File.Copy("/usr/share/sounds/sf2/TimGM6mb.sf2", Path.Combine(served, "soundfonts", name));
            // The folder where the app keeps downloaded soundfonts.
            string folder = Path.Combine(storage, "ForteSoundfonts");
            launch();
            pick(Path.Combine(AppContext.BaseDirectory, "data", "model", "duet.musicxml"));
            drawn();
            tap("mixerButton");
            TracksModal tracks = shown<TracksModal>();
            press("Check Soundfonts");
            DownloadSoundfontsModal modal = shown<DownloadSoundfontsModal>();
            List<string> labels = new List<string>();
            string cancelAt = "GM-b.sf2", missingAt = null;
            foreach (string name in new[] { "lblTitle", "lblSoundfonts", "lblTotalFiles" })
            {
                Label label = field<Label>(modal, name);
                // The handler records a label's text at each of its property changes. Text that
                // stays the same across runs adds nothing, as GM-b.sf2 does in the second run.
                // Cancel is pressed when GM-b.sf2 shows, before it is fetched, so only GM-a stays.
                // The server's copy of missingAt is deleted as its name shows, so that fetch
                // fails.
                label.PropertyChanged += (s, e) => {
                    labels.Add(label.Text);
                    if (label.Text == cancelAt)
                        press("Cancel");
                    if (label.Text == missingAt)
                        File.Delete(Path.Combine(served, "soundfonts", missingAt));
                };
            }
            ActivityIndicator working = field<ActivityIndicator>(modal, "activityIndicator");
            Func<string[]> listed = () => modal.Descendants().OfType<Label>().Select(l => l.Text).Where(t => t.EndsWith(".sf2")).ToArray();

            press("Download Soundfonts");
            Assert.True(waitFor(() => !working.IsRunning));
            // Progress is files done over files to fetch: 1/2 = 50%.
            Assert.Equal(new[] { "GM-a.sf2", "File: 0/2", "Progress: 50%", "GM-b.sf2", "File: 1/2" }, labels);
            Assert.Equal(new[] { "GM-a.sf2" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            Assert.Equal(new[] { "GM-a.sf2" }, listed());

            labels.Clear();
            cancelAt = null;
            press("Download Soundfonts");
            Assert.True(waitFor(() => !working.IsRunning));
            // Only GM-b is missing now, so the count is 0/1. "0%" is recorded only because the
            // label still read 50%.
            Assert.Equal(new[] { "Progress: 0%", "File: 0/1" }, labels);
            Assert.Equal(new FileInfo("/usr/share/sounds/sf2/TimGM6mb.sf2").Length, new FileInfo(Path.Combine(folder, "GM-b.sf2")).Length);
            Assert.Equal(new[] { "GM-a.sf2", "GM-b.sf2" }, listed().OrderBy(n => n));

            // the progress counts what is left to fetch, text files too
            foreach (string name in new[] { "a.txt", "b.txt", "c.txt" })
                File.WriteAllText(Path.Combine(served, "soundfonts", name), "notes");
            labels.Clear();
            press("Download Soundfonts");
            Assert.True(waitFor(() => !working.IsRunning));
            // 1/3 and 2/3 come out as 33% and 66%, rounded down.
            Assert.Equal(new[] { "a.txt", "File: 0/3", "Progress: 33%", "b.txt", "File: 1/3", "Progress: 66%", "c.txt", "File: 2/3" }, labels);

            // a file the server fails to send is not kept as downloaded
            File.WriteAllText(Path.Combine(served, "soundfonts", "d.txt"), "notes");
            missingAt = "d.txt";
            press("Download Soundfonts");
            Assert.True(waitFor(() => !working.IsRunning));
            Assert.False(File.Exists(Path.Combine(folder, "d.txt")));

            // the Soundfonts output offers the downloaded soundfonts' instruments
            press("Done");
            // Picker 0 is the output, and choice 1 is Soundfonts. The flute's picker then names a
            // preset of the downloaded soundfonts.
            Screen.Current.Descendants().OfType<Picker>().First().SelectedIndex = 1;
            Picker flute = Screen.Current.Descendants().OfType<Picker>().ElementAt(1);
            Assert.True(waitFor(() => flute.SelectedIndex >= 0 && flute.Items[flute.SelectedIndex] == "Flute TB"));
        }
    }
}
