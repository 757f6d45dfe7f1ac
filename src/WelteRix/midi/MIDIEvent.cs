/*
 * Holds one MIDI file event as a delta time and an optional event byte, and writes them in that
 * order. The delta time is stored as variable-length-quantity bytes: it is encoded when set as a
 * number and decoded when read. getCount and write are virtual so subclasses can append bytes,
 * keeping the count equal to the written length.
 */
using System;
using System.Collections.Generic;

namespace WelteRix.midi
{
    /**
     * Represent a event from midi file
     * http://www.somascape.org/midi/tech/mfile.html
     */
    public class MIDIEvent : IComparable<MIDIEvent>
    {
        protected List<byte> deltaTime;
        protected byte? event1;

        public long getDeltaTime()
        {
            return getVariableLegthValueFromByteList(deltaTime);
        }

        public List<byte> getDeltaTimeBytes()
        {
            return deltaTime;
        }

        public void setDeltaTime(long deltaTime)
        {
            this.deltaTime = getByteListFromVariableLength(deltaTime);
        }

        public void setDeltaTime(List<byte> deltaTime)
        {
            this.deltaTime = deltaTime;
        }

        public byte? getEvent()
        {
            return event1;
        }

        public void setEvent(byte event1)
        {
            this.event1 = event1;
        }

        /// <summary>
        /// Emits 7 bits per byte, most significant first, with 0x80 set on every byte but the last.
        /// Example: 200 inserts 72, leaving 1, then prepends 0x80+1, giving [129, 72]; zero gives
        /// [0].
        /// </summary>
        public List<byte> getByteListFromVariableLength(long variableLenght)
        {
            List<byte> bytes = new List<byte>();
            int extendBit = 0x00;
            while (variableLenght >= 128)
            {
                bytes.Insert(0, (byte)(extendBit + variableLenght % 128L));
                variableLenght /= 128;
                extendBit = 0x80;
            }
            bytes.Insert(0, (byte)(extendBit + variableLenght));
            return bytes;
        }

        /// <summary>
        /// Walks from the last byte back, dropping bit 7 and weighting each byte by a power of 128:
        /// [129, 72] gives 72 + 1*128 = 200.
        /// </summary>
        public long getVariableLegthValueFromByteList(List<byte> bytes)
        {
            long value = 0;
            long multiplier = 1;
            for (int i = bytes.Count - 1; i >= 0; i--)
            {
                int aux = bytes[i];
                value += (multiplier * (aux & 0x7f));
                multiplier = multiplier * 0x80;
            }
            return value;
        }

        public virtual int getCount()
        {
            int count = 0;
            if (deltaTime != null)
            {
                count += deltaTime.Count;
            }
            if (event1 != null)
            {
                count++;
            }
            return count;
        }

        public virtual void write(List<byte> stream)
        {
            if (deltaTime != null)
            {
                foreach (byte b in deltaTime)
                {
                    stream.Add(b);
                }
            }
            if (event1 != null)
            {
                stream.Add(event1.Value);
            }
        }

        /// <summary>
        /// Sorts events by their decoded delta time.
        /// </summary>
        public int CompareTo(MIDIEvent other)
        {
            return (int)(getDeltaTime() - other.getDeltaTime());
        }
    }
}
