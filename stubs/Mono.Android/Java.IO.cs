// Stand-in for Mono.Android (Xamarin.Android): Java.IO — files and streams, on real files.
using System.IO;
using System.Linq;

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        public static string Separator => System.IO.Path.DirectorySeparatorChar.ToString();

        static readonly System.Random random = new System.Random();

        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            // Failure throws here; Java's mkdirs returns false instead.
            Directory.CreateDirectory(Path);
            return true;
        }

        // null when this is not a folder, as in Java
        public File[] ListFiles()
        {
            if (!Directory.Exists(Path))
                return null;
            return Directory.GetFileSystemEntries(Path).OrderBy(p => p, System.StringComparer.Ordinal).Select(p => new File(p)).ToArray();
        }

        // a new empty file prefix + digits + suffix (".tmp" if null) in the given folder
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            // Unlike Java, a prefix under three characters is not refused, and a null directory
            // throws rather than meaning the temp folder.
            if (!Directory.Exists(directory.Path))
                throw new IOException("No such directory: " + directory.Path);
            while (true) {
                string path;
                lock (random)
                    path = System.IO.Path.Combine(directory.Path, prefix + (long)(random.NextDouble() * long.MaxValue) + (suffix ?? ".tmp"));
                try {
                    new FileStream(path, FileMode.CreateNew).Dispose();
                    return new File(path);
                } catch (System.IO.IOException) when (System.IO.File.Exists(path)) {
                }
            }
        }
    }

    // An open file as the player of the media framework takes it.
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path)
        {
            this.path = path;
        }

        internal readonly string path;
    }

    public class FileInputStream : Java.Lang.Object
    {
        readonly FileStream stream;
        readonly string path;

        public FileInputStream(string path)
        {
            this.path = path;
            try {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            } catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException) {
                throw new FileNotFoundException(path + " (" + e.Message + ")");
            }
        }

        public FileDescriptor FD => new FileDescriptor(path);

        public int Available()
        {
            return (int)System.Math.Min(int.MaxValue, stream.Length - stream.Position);
        }

        // fills the buffer as far as the file goes; -1 at its end
        public int Read(byte[] buffer)
        {
            if (buffer.Length == 0)
                return 0;
            int read = stream.ReadAtLeast(buffer, buffer.Length, false);
            return read == 0 ? -1 : read;
        }

        public void Close()
        {
            stream.Dispose();
        }
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public void Write(byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
        }

        public abstract void Write(byte[] buffer, int offset, int count);

        public abstract void Flush();

        public abstract void Close();
    }

    public class FileOutputStream : OutputStream
    {
        readonly FileStream stream;

        public FileOutputStream(string path)
        {
            try {
                stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            } catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException) {
                throw new FileNotFoundException(path + " (" + e.Message + ")");
            }
        }

        public FileOutputStream(File file) : this(file.Path)
        {
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override void Close()
        {
            stream.Dispose();
        }
    }
}
