// Stand-in for Mono.Android (Xamarin.Android): Android.Content — Context, intents and broadcast receivers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        // receivers registered in the app's process, with their filters and contexts
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter, Context context)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();

        // the app's cache folder: cache/ in the storage folder
        public Java.IO.File CacheDir
        {
            get
            {
                // A cache folder under the external storage folder, created on each read.
                // Android's CacheDir is instead the app's private internal cache.
                string path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "cache");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            // Only "usb" gives a service here and every other name gives null, where Android
            // returns the named system service.
            return name == "usb" ? new Android.Hardware.Usb.UsbManager() : null;
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add((receiver, filter, this));
            // Always null here; Android returns a matching sticky broadcast if one exists.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
                if (receivers.RemoveAll(r => r.receiver == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
        }

        // Delivers the intent to every receiver registered for its action a moment later on another
        // thread, as Android does from its main loop once the sender's code has returned.
        internal static void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver receiver, IntentFilter filter, Context context)> targets;
            lock (receivers)
                targets = receivers.FindAll(r => r.filter.HasAction(intent.Action));
            Task.Delay(10).ContinueWith(_ => {
                foreach (var target in targets)
                    target.receiver.OnReceive(target.context, intent);
            });
        }
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        internal Intent(Intent other)
        {
            Action = other.Action;
            extras = new Dictionary<string, object>(other.extras);
        }

        public string Action { get; set; }

        public Intent PutExtra(string name, bool value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            extras[name] = value;
            return this;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return extras.TryGetValue(name, out object value) && value is bool b ? b : defaultValue;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return extras.TryGetValue(name, out object value) ? value as Java.Lang.Object : null;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return actions.Contains(action);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    // Declares a receiver in the manifest.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0
    }
}
