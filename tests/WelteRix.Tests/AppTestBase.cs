using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace WelteRix.Tests
{
    // The app launched as Android does on a storage folder of its own, driven by taps, touches and console answers;
    // the console (the screen's lines) is kept in `screen`. Settings: name → value, set for the test and restored after.
    [Collection("screen")]
    public abstract class AppTestBase : IDisposable
    {
        /// <summary>
        /// Captured while the field initialisers run, before the constructor redirects Console.Out,
        /// so Dispose can put back the writer the test run started with.
        /// </summary>
        private readonly TextWriter console = Console.Out;
        protected readonly StringWriter screen = new StringWriter();
        protected readonly string storage = Directory.CreateTempSubdirectory("app").FullName;
        private readonly Dictionary<string, string> oldSettings = new Dictionary<string, string>();
        private readonly List<MainScreen> launched = new List<MainScreen>();

        protected AppTestBase()
        {
            setting("WELTERIX_STORAGE", storage);
            Console.SetOut(screen);
        }

        protected void setting(string name, string value)
        {
            // Only the first value seen for a name is kept. Setting the same name twice in one
            // test must not replace the value that Dispose restores.
            if (!oldSettings.ContainsKey(name))
                oldSettings[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        // The app's process ends: the synth each launch opened is closed, so it no longer sounds into later tests.
        public virtual void Dispose()
        {
            foreach (MainScreen main in launched)
                ((WelteRix.softSynth.SoftSynth)typeof(MainScreen).GetField("softSynth", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main)).destroy();
            Console.SetOut(console);
            foreach (KeyValuePair<string, string> old in oldSettings)
                Environment.SetEnvironmentVariable(old.Key, old.Value);
        }

        // The USB receiver a player registered goes with its app's process: unregistered, it hears no later grant.
        internal static void unregisterUsb(WelteRix.midiTools.MidiPlayer player)
        {
            object usbPlayer = typeof(WelteRix.midiTools.MidiPlayer).GetField("midiUsbPlayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player);
            ((WelteRix.Droid.MidiUsbPlayer)usbPlayer)?.unregisterReceiver(Android.App.Application.Context);
        }

        protected MainScreen launch()
        {
            Android.App.Activity.LaunchMain(typeof(App).Assembly);
            // Recorded so that Dispose closes the synth of every launch, not only the last one.
            launched.Add((MainScreen)Screen.Current);
            return (MainScreen)Screen.Current;
        }

        protected static void tap(string name)
        {
            Screen.Tap(Screen.Current.FindByName<View>(name));
        }

        // A press on the button of the page shown that reads text
        protected static void press(string text)
        {
            // First throws when no button on the current page has exactly this text.
            Screen.Current.Descendants().OfType<Button>().First(b => b.Text == text).SendClicked();
        }

        // The storage button, answering the file picker's question with path
        protected static void pick(string path)
        {
            // The answer is queued on the console before the tap, because the picker reads it
            // while the tap is being handled.
            Console.SetIn(new StringReader(path + "\n"));
            tap("btnStorage");
        }

        protected static bool waitFor(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Polls every 10 ms for up to 10 s. The final check at the return means a condition
            // that becomes true right at the deadline still passes.
            while (!condition() && clock.ElapsedMilliseconds < 10000)
                Thread.Sleep(10);
            return condition();
        }

        protected static ScoreScreen scoreShown()
        {
            Assert.True(waitFor(() => Screen.Current is ScoreScreen));
            return (ScoreScreen)Screen.Current;
        }

        protected static ScoreScreen open(string path)
        {
            pick(path);
            return scoreShown();
        }
    }
}
