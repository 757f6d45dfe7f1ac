// Stand-in for the app's port of Java Sound's javax.sound.midi: MidiChannel, Soundbank (a MeltySynth SoundFont),
// MidiSystem.getSoundbank and MidiUnavailableException.
using System;
using System.IO;
using MeltySynth;
using streams;

namespace javax.sound.midi
{
    public interface MidiChannel
    {
        void noteOn(int noteNumber, int velocity);

        void noteOff(int noteNumber, int velocity);

        void programChange(int program);

        void controlChange(int controller, int value);

        // bend: 0..16383, 8192 the centre
        void setPitchBend(int bend);

        void setPolyPressure(int noteNumber, int pressure);
    }

    public class Soundbank
    {
        internal readonly SoundFont soundFont;

        internal Soundbank(SoundFont soundFont)
        {
            this.soundFont = soundFont;
        }
    }

    public class MidiSystem
    {
        // Reads a SoundFont 2 soundbank to the end of the stream.
        public static Soundbank getSoundbank(InputStream stream)
        {
            MemoryStream data = new MemoryStream();
            sbyte[] b = new sbyte[65536];
            int n;
            while ((n = stream.read(b, 0, b.Length)) > 0)
                data.Write((byte[])(object)b, 0, n);
            data.Position = 0;
            return new Soundbank(new SoundFont(data));
        }
    }

    public class MidiUnavailableException : Exception
    {
        public MidiUnavailableException(string message) : base(message)
        {
        }
    }
}
