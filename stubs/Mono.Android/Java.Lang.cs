// Stand-in for Mono.Android (Xamarin.Android): Java.Lang — objects, strings and throwables.
using System.Threading;

namespace Java.Lang
{
    // A Java object as C# sees it: an object with a JNI handle.
    public class Object
    {
        static long lastHandle;

        public System.IntPtr Handle { get; } = new System.IntPtr(Interlocked.Increment(ref lastHandle));
    }

    // java.lang.String holding a C# string, as passed to JNI calls.
    public sealed class String : Object
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value;
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }

        public void PrintStackTrace()
        {
            System.Console.Error.WriteLine(GetType().FullName + ": " + Message + "\n" + StackTrace);
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class IllegalAccessException : Exception
    {
        public IllegalAccessException(string message) : base(message)
        {
        }
    }
}
