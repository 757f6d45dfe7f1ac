/*
 * Reads a Standard MIDI File from a byte array into its header fields and a list of MIDITrack
 * objects, and writes the same structure back out. Loading runs loadMidi, then readHeader, then
 * readTrack for each chunk. readTrack calls readMidiEvent for each event, and that in turn calls
 * readVariableLenght; each of these helpers returns a List<object> holding the parsed value and
 * the next index into the array. Saving must go through prepareMidi before writeMidi, as saveMidi
 * does. prepareMidi appends missing end-of-track events, folds empty events away, and recomputes
 * meta and sysex lengths and each track's chunk_size.
 */
using System;
using System.Collections.Generic;

namespace WelteRix.midi
{
    /// <summary>
    /// A Midi file contains a Track (or serveral Tracks) of midi Events
    /// </summary>
    public class MIDIFile
    {
        IOManager ioManager = new IOManager();
        private const string chunk_ID = "MThd";
        private const int chunk_size = 6;
        private short? format;
        private short? trackCount;
        /// <summary>
        /// Holds ticks per quarter note when non-negative; a negative value instead carries a frame
        /// rate and ticks per frame, as getTimeDivisions and setTimeDivisions encode them.
        /// </summary>
        private short? timeDivisions;
        private List<MIDITrack> track;

        public short? getFormat()
        {
            return format;
        }

        public void setFormat(short format)
        {
            this.format = format;
        }

        public short? getTrackCount()
        {
            return this.trackCount;
        }

        public void setTrackCount(short trackCount)
        {
            this.trackCount = trackCount;
        }

        /// <summary>
        /// Returns a boxed short when the value is non-negative, otherwise a FramesPerSecond
        /// decoded from it: the low byte gives ticks per frame and bits 8–14 the frame rate. For
        /// 0x9928, ticks = 0x28 = 40 and frame rate = 0x1900 / 256 = 25.
        /// </summary>
        public object getTimeDivisions()
        {
            if (timeDivisions >= 0)
            {
                return timeDivisions;
            }
            FramesPerSecond framesPerSecond = new FramesPerSecond();
            framesPerSecond.setTicksPerFrame((byte)(timeDivisions & 0x00ff));
            framesPerSecond.setFrameRate((byte)((timeDivisions & 0x7f00) / 256));
            return framesPerSecond;
        }

        public void setTimeDivisions(object timeDivisions)
        {
            // Only a boxed short is stored as ticks; any other argument must be a FramesPerSecond,
            // or the cast below throws.
            if (timeDivisions.GetType() == typeof(short))
            {
                this.timeDivisions = (short)timeDivisions;
            }
            else
            {
                FramesPerSecond fps = (FramesPerSecond)timeDivisions;
                // Adding 128 sets the top bit so the stored short is negative. Frame rate 25 with
                // 40 ticks gives 153 * 256 + 40 = 39208, which is 0x9928 and wraps to -26328 as a
                // short.
                this.timeDivisions = (short)((128 + fps.getFrameRate()) * 256 + fps.getTicksPerFrame());
            }
        }

        public List<MIDITrack> getTrack()
        {
            return track;
        }

        public void setTrack(List<MIDITrack> track)
        {
            this.track = track;
        }

        /// <summary>
        /// Replaces any existing track list. Tracks are read back to back after the 14-byte header,
        /// and the loop stops once no more than 8 bytes remain; the header's trackCount does not
        /// bound it.
        /// </summary>
        public void loadMidi(byte[] stream)
        {
            int index = readHeader(stream);
            setTrack(new List<MIDITrack>());
            while (index < stream.Length - 8)
            {
                List<object> returns = readTrack(stream, index);
                MIDITrack tmpTrack = (MIDITrack)returns[0];
                index = (int)returns[1];
                getTrack().Add(tmpTrack);
            }
        }

        /// <summary>
        /// Checks the "MThd" tag, a chunk size of 6 and a format of 0, 1 or 2, then returns 14, the
        /// offset just past the header.
        /// </summary>
        private int readHeader(byte[] stream)
        {
            int index = 0;
            // This local shadows the class constant, so the comparison names the constant as
            // MIDIFile.chunk_ID.
            string chunk_ID = ioManager.readString(stream, 4, index);
            if (!chunk_ID.Equals(MIDIFile.chunk_ID))
            {
                throw new InvalidProgramException("Invalid chunk_ID of midi file");
            }

            index += 4;
            // The file stores integers big-endian, so each value BitConverter reads is passed
            // through SwapEndianness before use.
            int chunk_size = ioManager.SwapEndianness(BitConverter.ToInt32(stream, index));
            if (chunk_size != MIDIFile.chunk_size)
            {
                throw new InvalidProgramException("Invalid chunk_size of midi file");
            }

            index += 4;
            this.format = ioManager.SwapEndianness(BitConverter.ToInt16(stream, index));

            if (this.format < 0 || this.format > 2)
            {
                throw new InvalidProgramException("Invalid format of midi file");
            }

            index += 2;
            this.trackCount = ioManager.SwapEndianness(BitConverter.ToInt16(stream, index));

            index += 2;
            this.timeDivisions = ioManager.SwapEndianness(BitConverter.ToInt16(stream, index));

            index += 2;
            // A negative value means SMPTE frame timing, which loading rejects; only ticks per
            // quarter note is accepted here.
            if (this.timeDivisions < 0)
            {
                throw new InvalidProgramException("This midi file use SMPTE timecode wich is not supported in this software");
            }
            return index;
        }

        private List<object> readTrack(byte[] stream, int startindex)
        {
            MIDITrack midiTrack = new MIDITrack();
            string chunk_ID = ioManager.readString(stream, 4, startindex);
            if (!chunk_ID.Equals(midiTrack.getChunk_ID()))
            {
                throw new InvalidProgramException("Invalid midi track header");
            }

            startindex += 4;
            int chunk_size = ioManager.SwapEndianness(BitConverter.ToInt32(stream, startindex));

            // The size from the file is stored but does not bound reading, since events are read
            // until an end-of-track meta event; prepareMidi recomputes the size before saving.
            midiTrack.setChunk_size(chunk_size);
            startindex += 4;
            midiTrack.setEvent(new List<MIDIEvent>());

            // lastEvent remembers the latest channel event so readMidiEvent can resolve running
            // status, where a data byte follows the delta time with no status byte.
            MIDIEvent lastEvent = null;
            MIDIEvent midiEvent = null;
            // Reads events until the one just appended is an end-of-track event, so that event
            // stays in the track.
            while (!MIDIConstants.isEndOfTrackEvent(midiEvent))
            {
                List<object> returns = readMidiEvent(stream, startindex, lastEvent);
                midiEvent = (MIDIEvent)returns[0];
                startindex = (int)returns[1];

                if (MIDIConstants.isChannelEvent((byte)midiEvent.getEvent()))
                {
                    lastEvent = midiEvent;
                }
                midiTrack.getEvent().Add(midiEvent);
            }

            List<object> output = new List<object>();
            output.Add(midiTrack);
            // The returned index points just past the end-of-track event, where loadMidi expects
            // the next chunk.
            output.Add(startindex);
            return output;
        }

        private List<object> readMidiEvent(byte[] stream, int startindex, MIDIEvent lastEvent)
        {
            List<object> returns = new List<object>();
            // Each event starts with its delta time, kept as raw variable-length bytes.
            List<object> output = readVariableLenght(stream, startindex);
            startindex = (int)output[1];
            
            List<byte> deltaTime = (List<byte>)output[0];

            byte firstEventByte = stream[startindex];
            startindex += 1;

            byte? secondEventByte = null;
            
            // A first byte below 0x80 is a data byte, which means running status: the previous
            // channel event's status byte applies and this byte becomes the first parameter. After
            // 90 3C 64, the bytes 10 3E 64 read as delta 0x10, status 0x90 and parameters 0x3E and
            // 0x64.
            if (firstEventByte < 0x80)
            {
                if (lastEvent == null)
                {
                    throw new InvalidProgramException("Expected channel event when no specified event, found: " + firstEventByte);
                }
                secondEventByte = firstEventByte;
                firstEventByte = (byte)lastEvent.getEvent();

                if (!MIDIConstants.isChannelEvent(firstEventByte))
                {
                    throw new InvalidProgramException("Expected channel event when no specified event, found: " + firstEventByte);
                }
            }

            if (MIDIConstants.isChannelEvent(firstEventByte))
            {
                if (secondEventByte == null)
                {
                    secondEventByte = stream[startindex];
                    startindex += 1;
                }
                MIDIEventChannel midiEventChannel = new MIDIEventChannel(firstEventByte, (byte)secondEventByte, null);
                midiEventChannel.setDeltaTime(deltaTime);

                // getMidiEvent drops the channel nibble, so program change and channel aftertouch
                // match on any channel. Those two carry one data byte; every other channel message
                // reads a second one.
                if (midiEventChannel.getMidiEvent() != MIDIConstants.ChannelEventProgramChange && midiEventChannel.getMidiEvent() != MIDIConstants.ChannelEventChannelAftertouch)
                {
                    midiEventChannel.setParameter2(stream[startindex]);
                    startindex += 1;
                }

                returns.Add(midiEventChannel);
            }
            else if (MIDIConstants.isMetaEvent(firstEventByte))
            {
                MIDIEventMeta midiEventMeta = new MIDIEventMeta();
                midiEventMeta.setDeltaTime(deltaTime);
                // After the meta status byte come the type, then a variable-length length, then
                // that many data bytes.
                midiEventMeta.setType(stream[startindex]);

                startindex += 1;
                output = readVariableLenght(stream, startindex);
                startindex = (int)output[1];
                midiEventMeta.setLenght((List<byte>)output[0]);

                // checkLength keeps the decoded length within the bytes left in the array before
                // it is used as a count.
                int metaLength = checkLength(stream, midiEventMeta.getLength(), startindex);
                midiEventMeta.setData(ioManager.readString(stream, metaLength, startindex));
                startindex += metaLength;
                returns.Add(midiEventMeta);
            }
            else if (MIDIConstants.isSysExEvent(firstEventByte))
            {
                MIDIEventSysEx midiEventSysEx = new MIDIEventSysEx();
                midiEventSysEx.setDeltaTime(deltaTime);
                // The status byte itself is stored, so it is written back unchanged; the length
                // and message follow as in the meta case, but without a type byte.
                midiEventSysEx.setEvent(firstEventByte);

                output = readVariableLenght(stream, startindex);
                startindex = (int)output[1];
                midiEventSysEx.setLenght((List<byte>)output[0]);
                int sysExLength = checkLength(stream, midiEventSysEx.getLenght(), startindex);
                midiEventSysEx.setMessage(ioManager.readString(stream, sysExLength, startindex));
                startindex += sysExLength;
                returns.Add(midiEventSysEx);
            }
            else if (MIDIConstants.isSystemCommonMessage(firstEventByte))
            {
                MIDIEventSysCommon midiEventSysCommon = new MIDIEventSysCommon();
                midiEventSysCommon.setDeltaTime(deltaTime);
                midiEventSysCommon.setEvent(firstEventByte);

                // Quarter frame and song select carry one data byte, and song position pointer
                // carries two (LSB then MSB); any other system common message is read with no data
                // bytes.
                if (firstEventByte == MIDIConstants.SysCommonMIDITimeCodeQuarterFrame || firstEventByte == MIDIConstants.SysCommonSongSelect) {
                    midiEventSysCommon.setParam1(stream[startindex]);
                    startindex += 1;
                } else if (firstEventByte == MIDIConstants.SysCommonSongPositionPointer) {
                    midiEventSysCommon.setParam1(stream[startindex]);
                    startindex += 1;
                    midiEventSysCommon.setParam2(stream[startindex]);
                    startindex += 1;
                }
                returns.Add(midiEventSysCommon);
            }
            else if (MIDIConstants.isSystemRealTimeMessage(firstEventByte))
            {
                // Real-time messages have no data bytes, so only the delta time and status byte
                // are kept.
                MIDIEventSysRealTime midiEventSysRealTime = new MIDIEventSysRealTime();
                midiEventSysRealTime.setDeltaTime(deltaTime);
                midiEventSysRealTime.setEvent(firstEventByte);
                returns.Add(midiEventSysRealTime);
            }
            else
            {
                throw new InvalidProgramException("Unknow event: " + firstEventByte);
            }
            // This index, added last, points at the next event's delta time.
            returns.Add(startindex);
            return returns;
        }

        private static int checkLength(byte[] stream, long length, int startindex)
        {
            // Rejects negative lengths and lengths that run past the array end, such as length 12
            // with 10 bytes left; on success the long narrows to int.
            if (length < 0 || length > stream.Length - startindex)
            {
                throw new InvalidProgramException("Invalid event length in midi file");
            }
            return (int)length;
        }

        /// <summary>
        /// Returns the raw, still-encoded bytes and the index after them. Each byte with the top
        /// bit set continues the value, and the first byte without it ends the value and is
        /// included. So 81 40 yields [0x81, 0x40] and advances two bytes; in MIDI's encoding that
        /// is 1 * 128 + 0x40 = 192.
        /// </summary>
        private List<object> readVariableLenght(byte[] stream, int startindex)
        {
            List<object> returns = new List<object>();
            List<byte> vetor = new List<byte>();
            byte? aux = stream[startindex];
            startindex += 1;
            while ((aux & 0x80) > 0x7F)
            {
                // 0x7f = 0x80 - 1 (menos o bit de continuidade)
                vetor.Add((byte)aux);
                aux = stream[startindex];

                startindex += 1;
            }
            vetor.Add((byte)aux);

            returns.Add(vetor);
            returns.Add(startindex);
            return returns;
        }

        /// <summary>
        /// prepareMidi changes the tracks in place so that chunk sizes and lengths match the events
        /// about to be written.
        /// </summary>
        public byte[] saveMidi()
        {
            prepareMidi();
            return writeMidi();
        }

        public void prepareMidi()
        {
            // Saving always writes format 1 and the actual track count, whatever was loaded.
            format = 1;
            trackCount = (short)track.Count;
            for (int indexTrack = 0; indexTrack < track.Count; indexTrack++)
            {
                int tmpChunkSize = 0;
                for (int indexEvent = 0; indexEvent < track[indexTrack].getEvent().Count; indexEvent++)
                {
                    // The end-of-track check looks at the last event before any folding, and the
                    // appended event raises Count, so the loop reaches it too. An empty event in
                    // last place thereby gains a successor and is folded away. A track with no
                    // events gets nothing appended, since the loop body never runs.
                    if (indexEvent == (track[indexTrack].getEvent().Count - 1)
                        && !MIDIConstants.isEndOfTrackEvent(track[indexTrack].getEvent()[indexEvent]))
                    {
                        track[indexTrack].getEvent().Add(getEndOfTrackEvent());
                    }
                    // An empty placeholder event is removed and its delta time added to the next
                    // event's, so later events keep their timing. indexEvent-- makes the next pass
                    // examine the event that slid into this slot.
                    if (track[indexTrack].getEvent()[indexEvent].getEvent() == MIDIConstants.emptyMidiEvent && indexEvent + 1 < track[indexTrack].getEvent().Count)
                    {
                        track[indexTrack].getEvent()[indexEvent + 1].setDeltaTime(
                                 track[indexTrack].getEvent()[indexEvent].getDeltaTime()
                                 + track[indexTrack].getEvent()[indexEvent + 1].getDeltaTime());
                        track[indexTrack].getEvent().RemoveAt(indexEvent);
                        indexEvent--;
                    }
                    else
                    {
                        if (MIDIConstants.isMetaEvent((byte)track[indexTrack].getEvent()[indexEvent].getEvent()))
                        {
                            MIDIEventMeta tmpMidiEventMeta = (MIDIEventMeta)track[indexTrack].getEvent()[indexEvent];
                            if (tmpMidiEventMeta.getData() != null)
                            {
                                // Meta lengths are rebuilt from the current data, or 0 when data
                                // is null, so edits to the text show in the written length.
                                tmpMidiEventMeta.setLength(tmpMidiEventMeta.getData().Length);
                            }
                            else
                            {
                                tmpMidiEventMeta.setLength(0);
                            }
                        }

                        if (MIDIConstants.isSysExEvent((byte)track[indexTrack].getEvent()[indexEvent].getEvent()))
                        {
                            MIDIEventSysEx tmpMidiEventSysEx = (MIDIEventSysEx)track[indexTrack].getEvent()[indexEvent];
                            // message must be non-null here; its Length becomes the encoded sysex
                            // length.
                            tmpMidiEventSysEx.setLenght(tmpMidiEventSysEx.getMessage().Length);
                        }
                        // Only events kept in the track add to the chunk size.
                        tmpChunkSize += track[indexTrack].getEvent()[indexEvent].getCount();
                    }
                }
                // MIDITrack.write emits this value as the MTrk chunk size.
                track[indexTrack].setChunk_size(tmpChunkSize);
            }
        }

        private MIDIEvent getEndOfTrackEvent()
        {
            MIDIEventMeta eventMeta = new MIDIEventMeta();
            // A zero delta puts the end of the track at the time of the last event. Its length is
            // set to 0 when prepareMidi's loop reaches it, since data stays null.
            eventMeta.setDeltaTime(0);
            eventMeta.setType(MIDIConstants.MetaEventEndOfTrack);
            return eventMeta;
        }

        private byte[] writeMidi()
        {
            List<byte> midiBytes = new List<byte>();
            writeHeader(midiBytes);
            if (track != null)
            {
                foreach (MIDITrack midiTrack in track)
                {
                    midiTrack.write(midiBytes);
                }
            }
            return midiBytes.ToArray();
        }

        private void writeHeader(List<byte> midiBytes)
        {
            ioManager.writeString(chunk_ID, midiBytes);
            // BitConverter gives host byte order, and Array.Reverse turns it into the big-endian
            // order MIDI files use on little-endian hosts. The constant 6 becomes 00 00 00 06.
            byte[] vet = BitConverter.GetBytes(chunk_size);
            Array.Reverse(vet);
            midiBytes.AddRange(vet);
            // Each field is written only when set. After prepareMidi, format and trackCount are
            // always set, while timeDivisions comes from loading or from setTimeDivisions.
            if (format != null)
            {
                vet = BitConverter.GetBytes(format.Value);
                Array.Reverse(vet);
                midiBytes.AddRange(vet);
            }
            if (trackCount != null)
            {
                vet = BitConverter.GetBytes(trackCount.Value);
                Array.Reverse(vet);
                midiBytes.AddRange(vet);
            }
            if (timeDivisions != null)
            {
                vet = BitConverter.GetBytes(timeDivisions.Value);
                Array.Reverse(vet);
                midiBytes.AddRange(vet);
            }
        }
    }
}
