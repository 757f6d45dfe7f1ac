/*
 * A DataLine opened with an AudioFormat, reading into slices of sbyte arrays.
 */
namespace javax.sound.sampled
{
    public interface TargetDataLine : DataLine, Line
    {
        void open(AudioFormat format, int bufferSize);

        void open(AudioFormat format);

        int read(sbyte[] b, int off, int len);
    }
}
