/*
 * A DataLine opened with an AudioFormat, writing slices of sbyte arrays.
 */
namespace javax.sound.sampled
{
    public interface SourceDataLine : DataLine, Line
    {
        void open(AudioFormat format, int bufferSize);

        void open(AudioFormat format);

        int write(sbyte[] b, int off, int len);
    }
}
