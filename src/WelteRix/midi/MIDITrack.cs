/*
 * Holds one MTrk chunk: its declared size and its events in file order. MIDIFile fills it while
 * reading. write emits the "MTrk" tag, chunk_size as four big-endian bytes, and then each event's
 * own bytes. chunk_size is written as stored, so MIDIFile.prepareMidi must set it first for the
 * size to match the events.
 */
using System;
using System.Collections.Generic;

namespace WelteRix.midi
{
    public class MIDITrack
    {
        public enum MidiEvents : byte
        {
            NOTE_ON = 0x90
        }

        public enum MidiOTRControlMessages : byte
        {
            CONTROL_CHANGE = 0xB0
        }

        IOManager ioManager = new IOManager();
        private const string chunk_ID = "MTrk";

        /// <summary>
        /// Comes from the file on load and is recomputed by MIDIFile.prepareMidi before saving.
        /// </summary>
        private int chunk_size;

        private List<MIDIEvent> event1;

        public string getChunk_ID()
        {
            return chunk_ID;
        }

        public int getChunk_size()
        {
            return chunk_size;
        }

        public void setChunk_size(int chunk_size)
        {
            this.chunk_size = chunk_size;
        }

        public List<MIDIEvent> getEvent()
        {
            return event1;
        }

        public void setEvent(List<MIDIEvent> event1)
        {
            this.event1 = event1;
        }

        public void write(List<byte> stream)
        {
            ioManager.writeString(chunk_ID, stream);
            // Reversed from BitConverter's host order into big-endian on little-endian hosts,
            // matching MIDIFile.writeHeader.
            byte[] vet = BitConverter.GetBytes(chunk_size);
            Array.Reverse(vet);
            stream.AddRange(vet);
            if (event1 != null)
            {
                foreach (MIDIEvent item in event1)
                {
                    item.write(stream);
                }
            }
        }
    }
}
