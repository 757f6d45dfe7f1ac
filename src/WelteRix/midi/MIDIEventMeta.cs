/*
 * Models a MIDI meta event made of the meta status byte set in the constructor, a type byte, a
 * length kept as raw variable-length bytes, and text data. MIDIFile.readMidiEvent fills it from a
 * file, passing the length bytes as read to setLenght. Before saving, MIDIFile.prepareMidi calls
 * setLength with the data's Length, so the written length follows the current text. getCount and
 * write walk the same non-null fields in the same order.
 */
using System;
using System.Collections.Generic;

namespace WelteRix.midi
{
    /**
     * Represent a meta event of midi file
     */
    public class MIDIEventMeta : MIDIEvent
    {
        public enum metaEventTypes : byte
        {
            COPYRIGHT = 0x02,
            TRACK_NAME = 0x03,
            INSTRUMENT_NAME = 0x04,
            LYRICS = 0x05
        }

        IOManager ioManager = new IOManager();
        private byte? type;
        /// <summary>
        /// Stored encoded, as the variable-length bytes that appear in the file, and decoded on
        /// demand by getLength.
        /// </summary>
        private List<byte> length;
        private String data;

        public MIDIEventMeta()
        {
            this.event1 = MIDIConstants.MetaEvent;
        }

        public byte? getType()
        {
            return type;
        }

        public void setType(byte type)
        {
            this.type = type;
        }

        public long getLength()
        {
            return getVariableLegthValueFromByteList(length);
        }

        public void setLength(long length)
        {
            this.length = getByteListFromVariableLength(length);
        }

        /// <summary>
        /// Takes the bytes exactly as read from the file, without re-encoding them.
        /// </summary>
        public void setLenght(List<byte> length)
        {
            this.length = length;
        }

        public String getData()
        {
            return data;
        }

        public void setData(String data)
        {
            this.data = data;
        }

        public override int getCount()
        {
            int count = base.getCount();
            if (type != null)
            {
                count++;
            }
            if (length != null)
            {
                count += length.Count;
            }
            if (data != null)
            {
                // Data is counted by its string Length, the same figure prepareMidi stores as the
                // length.
                count += data.Length;
            }
            return count;
        }

        public override void write(List<byte> stream)
        {
            // Writes the base part, then the type, the length bytes and the data, which is the
            // order readMidiEvent parses a meta event in.
            base.write(stream);
            if (type != null)
            {
                stream.Add(type.Value);
            }
            if (length != null)
            {
                foreach (byte b in this.length)
                {
                    stream.Add(b);
                }
            }
            if (data != null)
            {
                ioManager.writeString(data, stream);
            }
        }

        public MIDIEventMeta clone()
        {
            MIDIEventMeta midiEventMeta = new MIDIEventMeta();
            midiEventMeta.event1 = this.event1;
            midiEventMeta.deltaTime = this.deltaTime == null ? null : new List<byte>(this.deltaTime);
            midiEventMeta.type = this.type;
            if (length != null)
            {
                // The list is copied so the clone's length bytes can change independently; data is
                // a string and can be shared.
                midiEventMeta.length = new List<byte>(this.length);
            }
            midiEventMeta.data = this.data;
            return midiEventMeta;
        }
    }
}
