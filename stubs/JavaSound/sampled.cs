// Stand-in for the app's port of Java Sound's javax.sound.sampled: the types that its Mixer, SourceDataLine and
// TargetDataLine interfaces and MIDIAudioBufferModel name.
using System;

namespace javax.sound.sampled
{
    public interface Line
    {
        void close();
    }

    public interface DataLine : Line
    {
        void start();
    }

    public class Line_Info
    {
        private readonly Type lineClass;

        public Line_Info(Type lineClass)
        {
            this.lineClass = lineClass;
        }
    }

    public class Mixer_Info
    {
        private readonly string name, vendor, description, version;

        public Mixer_Info(string name, string vendor, string description, string version)
        {
            this.name = name;
            this.vendor = vendor;
            this.description = description;
            this.version = version;
        }
    }

    /// <summary>
    /// There is no Equals here, so two encodings of the same name are unequal, unlike Java Sound,
    /// which compares their names.
    /// </summary>
    public class AudioFormat_Encoding
    {
        private readonly string name;

        public AudioFormat_Encoding(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    // sampleRate and frameRate -1: not specified (the device takes any)
    public class AudioFormat
    {
        private readonly AudioFormat_Encoding encoding;
        private readonly float sampleRate, frameRate;
        private readonly int sampleSizeInBits, channels, frameSize;
        private readonly bool bigEndian;

        public AudioFormat(AudioFormat_Encoding encoding, float sampleRate, int sampleSizeInBits, int channels, int frameSize, float frameRate, bool bigEndian)
        {
            this.encoding = encoding;
            this.sampleRate = sampleRate;
            this.sampleSizeInBits = sampleSizeInBits;
            this.channels = channels;
            this.frameSize = frameSize;
            this.frameRate = frameRate;
            this.bigEndian = bigEndian;
        }

        public AudioFormat_Encoding getEncoding() { return encoding; }

        public float getSampleRate() { return sampleRate; }

        public int getSampleSizeInBits() { return sampleSizeInBits; }

        public int getChannels() { return channels; }

        public bool isBigEndian() { return bigEndian; }
    }
}
