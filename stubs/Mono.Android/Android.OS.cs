// Stand-in for Mono.Android (Xamarin.Android): Android.OS — Bundle and the device's storage.
using System.IO;

namespace Android.OS
{
    // The state an activity saved, handed back to OnCreate; a first launch gets none (null).
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public static class Environment
    {
        // The folder of WELTERIX_STORAGE, by default ~/.welterix/storage; made when first asked for.
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string path = System.Environment.GetEnvironmentVariable("WELTERIX_STORAGE");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".welterix", "storage");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}
