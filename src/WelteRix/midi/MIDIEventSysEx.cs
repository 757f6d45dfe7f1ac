/*
 * Models a system exclusive event made of the event byte, a length held as raw variable-length
 * bytes, and the message read as a string. readMidiEvent stores the length bytes as read.
 * prepareMidi resets them from message.Length before saving, so message must be set by then.
 */
using System;
using System.Collections.Generic;

namespace WelteRix.midi
{
    /// <summary>
    /// Represent a midi system exclusive event
    /// http://www.somascape.org/midi/tech/mfile.html#sysex
    /// </summary>
    public class MIDIEventSysEx : MIDIEvent
    {
        IOManager ioManager = new IOManager();
        /// <summary>
        /// Encoded form, exactly as written to the file; getLenght decodes it on demand.
        /// </summary>
        private List<byte> lenght;
        private String message;

        public MIDIEventSysEx()
        {
        }

        public long getLenght()
        {
            return getVariableLegthValueFromByteList(this.lenght);
        }

        public void setLenght(long lenght)
        {
            this.lenght = getByteListFromVariableLength(lenght);
        }

        public void setLenght(List<byte> lenght)
        {
            this.lenght = lenght;
        }

        public String getMessage()
        {
            return message;
        }

        public void setMessage(String message)
        {
            this.message = message;
        }

        public override int getCount()
        {
            int count = base.getCount();
            if (lenght != null)
            {
                count += lenght.Count;
            }
            if (message != null)
            {
                count += message.Length;
            }
            return count;
        }

        public override void write(List<byte> stream)
        {
            // Emits the base part, then the length bytes, then the message, mirroring the parse
            // order and the null checks of getCount.
            base.write(stream);
            if (lenght != null)
            {
                foreach (byte item in lenght)
                {
                    stream.Add(item);
                }
            }
            if (message != null)
            {
                ioManager.writeString(message, stream);
            }
        }

    }
}
