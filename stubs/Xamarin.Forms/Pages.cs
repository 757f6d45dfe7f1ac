// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): pages, navigation, the application with its saved properties, and Device.
// The console is the screen: a line for each page shown, alert and opened address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        public string Title { get; set; }
        public string BackgroundImage { get; set; }
        /// <summary>
        /// Every page returns the one shared navigation, so PushAsync works on a page that sits in
        /// no NavigationPage. Xamarin.Forms on Android throws there instead, and gives each
        /// navigation page its own stack.
        /// </summary>
        public INavigation Navigation { get { return Screen.navigation; } }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        internal void sendAppearing() { OnAppearing(); }
        internal void sendDisappearing() { OnDisappearing(); }

        // Printed; the answer is the first button.
        public Task DisplayAlert(string title, string message, string cancel)
        {
            Console.WriteLine("alert: " + title + ": " + message + " [" + cancel + "]");
            return Task.CompletedTask;
        }

        /// <summary>
        /// This returns true at once without waiting, while Xamarin.Forms waits for the user and
        /// gives true only when the accept button is tapped.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            Console.WriteLine("alert: " + title + ": " + message + " [" + accept + ", " + cancel + "]");
            return Task.FromResult(true);
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        private View content;

        public View Content
        {
            get { return content; }
            set { content = value; if (value != null) adopt(value); }
        }

        internal override IEnumerable<Element> LogicalChildren { get { return content == null ? Enumerable.Empty<Element>() : new Element[] { content }; } }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.Create("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        public NavigationPage(Page root) { RootPage = root; }

        public Page RootPage { get; }

        public static void SetHasNavigationBar(BindableObject page, bool value) { page.SetValue(HasNavigationBarProperty, value); }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
        void RemovePage(Page page);
    }

    // The one navigation of the app: its page stack under the main page and the modal pages over it.
    internal class NavigationStacks : INavigation
    {
        internal readonly List<Page> stack = new List<Page>();
        internal readonly List<Page> modals = new List<Page>();

        public IReadOnlyList<Page> NavigationStack { get { return stack.ToList(); } }
        public IReadOnlyList<Page> ModalStack { get { return modals.ToList(); } }

        public Task PushAsync(Page page) { stack.Add(page); Screen.update(); return Task.CompletedTask; }
        public Task PushModalAsync(Page page) { modals.Add(page); Screen.update(); return Task.CompletedTask; }
        public Task<Page> PopAsync() { return Task.FromResult(pop(stack)); }
        public Task<Page> PopModalAsync() { return Task.FromResult(pop(modals)); }
        public void RemovePage(Page page) { stack.Remove(page); Screen.update(); }

        private static Page pop(List<Page> pages)
        {
            if (pages.Count == 0) throw new InvalidOperationException("Nothing to pop");
            Page top = pages[pages.Count - 1];
            pages.RemoveAt(pages.Count - 1);
            Screen.update();
            return top;
        }
    }

    // The device's screen: the page on top, shown by a console line. Hosts drive it from here.
    public static class Screen
    {
        internal static readonly NavigationStacks navigation = new NavigationStacks();
        private static Page shown;

        // Raised for each page coming to the screen (after its OnAppearing): the hook for renderers.
        public static event Action<Page> PageShown;

        public static Page Current
        {
            get
            {
                if (navigation.modals.Count > 0) return navigation.modals.Last();
                return navigation.stack.LastOrDefault();
            }
        }

        internal static void setMainPage(Page page)
        {
            navigation.stack.Clear();
            navigation.modals.Clear();
            // A NavigationPage never becomes Screen.Current itself; its root page does. In
            // Xamarin.Forms the NavigationPage is the main page and shows its root inside it.
            if (page != null) navigation.stack.Add(page is NavigationPage np ? np.RootPage : page);
            update();
        }

        internal static void update()
        {
            Page now = Current;
            if (now == shown) return;
            Page old = shown;
            shown = now;
            old?.sendDisappearing();
            if (now == null) return;
            Console.WriteLine("screen: " + now.GetType().Name);
            now.sendAppearing();
            PageShown?.Invoke(now);
        }

        // A finger's tap on a view: its tap gestures run.
        public static void Tap(View view)
        {
            foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.sendTapped(view);
        }
    }

    public class Application : Element
    {
        private Page mainPage;

        public static Application Current { get; set; }

        public Application()
        {
            Current = this;
            Properties = PropertyStore.load();
        }

        public Page MainPage
        {
            get { return mainPage; }
            set { mainPage = value; if (value != null) adopt(value); Screen.setMainPage(value); }
        }

        public IDictionary<string, object> Properties { get; }

        public Task SavePropertiesAsync()
        {
            PropertyStore.save(Properties);
            return Task.CompletedTask;
        }
    }

    // Application.Properties kept in PropertyStore.forms under WELTERIX_STORAGE, with their types.
    internal static class PropertyStore
    {
        private static readonly Type[] types = { null, typeof(string), typeof(int), typeof(float), typeof(bool), typeof(byte[]) };

        internal static string storage()
        {
            return Android.OS.Environment.ExternalStorageDirectory.Path;
        }

        private static string file() { return Path.Combine(storage(), "PropertyStore.forms"); }

        internal static void save(IDictionary<string, object> properties)
        {
            lock (types)
            {
                Directory.CreateDirectory(storage());
                using (BinaryWriter w = new BinaryWriter(File.Create(file())))
                {
                    w.Write(properties.Count);
                    foreach (var p in properties)
                    {
                        int type = Array.IndexOf(types, p.Value?.GetType());
                        // Values other than null, string, int, float, bool and byte[] throw here,
                        // whereas Xamarin.Forms also serializes other types kept in
                        // Application.Properties.
                        if (type < 0) throw new InvalidOperationException("Property " + p.Key + " of a type the store does not keep");
                        w.Write(p.Key);
                        w.Write((byte)type);
                        switch (p.Value)
                        {
                            case string s: w.Write(s); break;
                            case int i: w.Write(i); break;
                            case float f: w.Write(f); break;
                            case bool b: w.Write(b); break;
                            case byte[] bytes: w.Write(bytes.Length); w.Write(bytes); break;
                        }
                    }
                }
            }
        }

        internal static Dictionary<string, object> load()
        {
            var properties = new Dictionary<string, object>();
            if (!File.Exists(file())) return properties;
            using (BinaryReader r = new BinaryReader(File.OpenRead(file())))
            {
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    string key = r.ReadString();
                    switch (r.ReadByte())
                    {
                        case 0: properties[key] = null; break;
                        case 1: properties[key] = r.ReadString(); break;
                        case 2: properties[key] = r.ReadInt32(); break;
                        case 3: properties[key] = r.ReadSingle(); break;
                        case 4: properties[key] = r.ReadBoolean(); break;
                        case 5: properties[key] = r.ReadBytes(r.ReadInt32()); break;
                    }
                }
            }
            return properties;
        }
    }

    public static class Device
    {
        private static readonly object mainThread = new object();

        // The screen's thread: what is posted to it runs now, one at a time.
        public static void BeginInvokeOnMainThread(Action action)
        {
            // The action runs on the caller's thread before this returns, while Xamarin.Forms
            // queues it on the UI thread and returns at once.
            lock (mainThread) action();
        }

        // Calls back every interval, on its own thread, until the callback answers false.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            new Thread(() =>
            {
                bool again = true;
                while (again)
                {
                    Thread.Sleep(interval);
                    lock (mainThread) again = callback();
                }
            }) { IsBackground = true }.Start();
        }

        public static void OpenUri(Uri uri)
        {
            Console.WriteLine("open: " + uri);
        }
    }
}
