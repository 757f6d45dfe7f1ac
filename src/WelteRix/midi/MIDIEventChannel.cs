/*
 * Models a MIDI channel message whose status byte packs the message kind in the high nibble and
 * the channel in the low nibble, followed by zero, one or two data bytes. MIDIFile.readMidiEvent
 * builds these while parsing, and MIDIFile uses getCount and write to size and emit the track
 * chunk. Only parameters that are non-null are counted and written, so a one-data-byte message
 * such as a program change leaves parameter2 null.
 */
using System.Collections.Generic;

namespace WelteRix.midi
{
    /**
     * Represent a MIDI event channel
     */
    public class MIDIEventChannel : MIDIEvent
    {
        public enum MidiControlMessages : byte
        {
            PROGRAM_CHANGE = 0xC0
        }

        private byte? parameter1;
        private byte? parameter2;

        public MIDIEventChannel()
        {
        }

        public MIDIEventChannel(byte? midiEvent, byte? midiChannel, byte? parameter1, byte? parameter2)
        {
            this.event1 = midiEvent;
            // midiChannel must be non-null here, because .Value on an empty nullable throws; the
            // status nibble comes from midiEvent, set on the line above.
            this.setMidiChannel(midiChannel.Value);
            this.parameter1 = parameter1;
            this.parameter2 = parameter2;
        }

        public MIDIEventChannel(byte? midiEvent, byte? parameter1, byte? parameter2)
        {
            this.event1 = midiEvent;
            this.parameter1 = parameter1;
            this.parameter2 = parameter2;
        }

        public byte getMidiEvent()
        {
            return quitChannel();
        }

        public void setMidiChannel(byte channel)
        {
            // Clears the old channel before ORing in the new one, so 0x93 with channel 5 gives
            // 0x90 | 0x05 = 0x95. channel should be 0–15, since any higher bits would merge into
            // the status nibble.
            this.event1 = (byte)((quitChannel() | channel));
        }

        private byte quitChannel()
        {
            // Keeps only the status nibble, so 0x93 becomes 0x90 and comparisons against message
            // kinds ignore the channel.
            return (byte)((event1 & 0xf0));
        }

        public byte getMidiChannel()
        {
            // Low nibble only, so 0x93 yields channel 3.
            return (byte)((event1 & 0x0f));
        }

        /**
         * Note Pressed => note number Control Change => Controller Number Program
         * Change => Preset Number Channel Pressure => Value Pitch Wheel => Value
         * (0-127)
         * 
         * @return
         */
        public byte? getParameter1()
        {
            return parameter1;
        }

        public void setParameter1(byte parameter1)
        {
            this.parameter1 = parameter1;
        }

        /**
         * Note Pressed => Velocity Pressed Control Change => Controller Value
         * 
         * @return
         */
        public byte? getParameter2()
        {
            return parameter2;
        }

        public void setParameter2(byte parameter2)
        {
            this.parameter2 = parameter2;
        }

        public override int getCount()
        {
            int count = base.getCount();
            if (parameter1 != null)
            {
                count++;
            }
            if (parameter2 != null)
            {
                count++;
            }
            return count;
        }

        public override void write(List<byte> stream)
        {
            // Parameters follow the base part with the same order and null-skipping as getCount,
            // so the counted size matches what is written.
            base.write(stream);
            if (parameter1 != null)
            {
                stream.Add(parameter1.Value);
            }
            if (parameter2 != null)
            {
                stream.Add(parameter2.Value);
            }
        }

        public MIDIEventChannel clone()
        {
            MIDIEventChannel midiEventChannel = new MIDIEventChannel();
            midiEventChannel.event1 = this.event1;
            // The delta-time bytes are copied into a new list, so editing the clone's timing
            // leaves the original untouched.
            midiEventChannel.deltaTime = deltaTime == null ? null : new List<byte>(deltaTime);
            midiEventChannel.parameter1 = this.parameter1;
            midiEventChannel.parameter2 = this.parameter2;
            return midiEventChannel;
        }
    }
}
