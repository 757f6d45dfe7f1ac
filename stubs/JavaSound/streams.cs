// Stand-in for the app's port of java.io's streams (namespace streams): InputStream and ByteArrayInputStream,
// as SoftSynth hands a soundbank's bytes to MidiSystem.getSoundbank.
using System;

namespace streams
{
    public abstract class InputStream
    {
        // Reads up to len bytes into b from off; the number read, -1 at the end of the stream.
        public abstract int read(sbyte[] b, int off, int len);
    }

    public class ByteArrayInputStream : InputStream
    {
        private readonly sbyte[] buf;
        private int pos;

        public ByteArrayInputStream(sbyte[] buf)
        {
            this.buf = buf;
        }

        public override int read(sbyte[] b, int off, int len)
        {
            if (pos >= buf.Length)
                return -1;
            int n = Math.Min(len, buf.Length - pos);
            Array.Copy(buf, pos, b, off, n);
            pos += n;
            return n;
        }
    }
}
