using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using WelteRix.midi;
using WelteRix.midiTools;
using WelteRix.utilities;
using Xunit;

namespace WelteRix.Tests
{
    public class MidiCoreTests
    {
        static MIDIEventChannel note(byte eventType, byte channel, byte key, byte velocity, long delta)
        {
            MIDIEventChannel e = new MIDIEventChannel(eventType, channel, key, velocity);
            e.setDeltaTime(delta);
            return e;
        }

        static MIDITrack track(params MIDIEvent[] events)
        {
            MIDITrack t = new MIDITrack();
            t.setEvent(new List<MIDIEvent>(events));
            return t;
        }

        [Fact]
        public void SavedMidiReadsBackWithItsDivisionTracksEventsAndTimes()
        {
            MIDIFile midi = new MIDIFile();
            midi.setTimeDivisions((short)96);
            midi.setTrack(new List<MIDITrack> {
                track(note(0x90, 0, 60, 100, 0), note(0x80, 0, 60, 0, 96)),
                track(note(0x90, 1, 64, 90, 48), note(0x80, 1, 64, 0, 200)) });

            MIDIFile read = new MIDIFile();
            read.loadMidi(midi.saveMidi());

            Assert.Equal((short)96, read.getTimeDivisions());
            Assert.Equal(2, read.getTrack().Count);
            MIDIEventChannel last = (MIDIEventChannel)read.getTrack()[1].getEvent()[1];
            Assert.Equal(200, last.getDeltaTime());
            Assert.Equal(0x80, last.getMidiEvent());
            Assert.Equal(1, last.getMidiChannel());
            Assert.Equal((byte)64, last.getParameter1());
            // Saving appends an end-of-track event with delta 0, so the track reads back with
            // three events from two.
            Assert.Equal(new long[] { 0, 96, 0 }, read.getTrack()[0].getEvent().Select(e => e.getDeltaTime()));
            Assert.True(MIDIConstants.isEndOfTrackEvent(read.getTrack()[0].getEvent()[2]));
            Assert.Equal(midi.getTrack()[1].getChunk_size(), read.getTrack()[1].getChunk_size());
            // A channel event with two parameters counts 3 bytes: the status byte plus two data
            // bytes.
            Assert.Equal(3, new MIDIEventChannel(0x90, 0, 60, 100).clone().getCount());

            // as other tools write it: a track of 11 bytes, the note off in running status
            read.loadMidi(new byte[] { 0x4D, 0x54, 0x68, 0x64, 0, 0, 0, 6, 0, 0, 0, 1, 0, 0x60,
                0x4D, 0x54, 0x72, 0x6B, 0, 0, 0, 11, 0, 0x90, 60, 100, 0x60, 60, 0, 0, 0xFF, 0x2F, 0 });
            // The chunk size comes back exactly as written in the track header.
            Assert.Equal(11, read.getTrack()[0].getChunk_size());
            Assert.Equal(new long[] { 0, 96, 0 }, read.getTrack()[0].getEvent().Select(e => e.getDeltaTime()));
        }

        [Fact]
        public void SeparateChannelsSplitsATrackPerChannelAt480Ticks()
        {
            MIDIFile midi = new MIDIFile();
            midi.setTimeDivisions((short)240);
            midi.setTrack(new List<MIDITrack> {
                track(note(0x90, 0, 60, 100, 0), note(0x90, 1, 64, 100, 120),
                      note(0x80, 0, 60, 0, 120), note(0x80, 1, 64, 0, 240)) });

            new MidiUtilities().separateChannels(midi);

            // The division goes from 240 to 480, so every time doubles. Channel 0's off at 240
            // moves to 480. Channel 1's on at 120 moves to 240 and its off at 480 moves to 960, a
            // delta of 720.
            Assert.Equal((short)480, midi.getTimeDivisions());
            Assert.Equal(2, midi.getTrack().Count);
            Assert.All(midi.getTrack()[0].getEvent(), e => Assert.Equal(0, ((MIDIEventChannel)e).getMidiChannel()));
            Assert.Equal(new long[] { 0, 480 }, midi.getTrack()[0].getEvent().Select(e => e.getDeltaTime()));
            Assert.Equal(new long[] { 240, 720 }, midi.getTrack()[1].getEvent().Select(e => e.getDeltaTime()));

            // program changes go first among the events of their time, in their order
            List<MIDIEvent> events = new List<MIDIEvent> { note(0x90, 0, 60, 100, 0), note(0x90, 0, 64, 100, 96), note(0xC0, 0, 5, 0, 96), note(0xC0, 0, 7, 0, 96) };
            // Before the call the delta fields hold absolute times, with three events at 96.
            // Afterwards they are real deltas, and both program changes come ahead of note 64.
            new MidiUtilities().calculateEventDurations(events);
            Assert.Equal(new long[] { 0, 96, 0, 0 }, events.Select(e => e.getDeltaTime()));
            Assert.Equal(new byte?[] { 60, 5, 7, 64 }, events.Select(e => ((MIDIEventChannel)e).getParameter1()));
        }

        static byte[] forteFile(string header, short version, byte[] content)
        {
            List<byte> bytes = new List<byte>(Encoding.ASCII.GetBytes(header));
            // The version is two bytes in the machine's byte order.
            bytes.AddRange(BitConverter.GetBytes(version));
            // Reserved zero bytes sit between the version and the content.
            bytes.AddRange(new byte[ForteFileManager.BYTES_FUTURE_USE]);
            // All bytes of FORTE_KEY are XOR-folded into one byte, and every content byte is XORed
            // with it.
            byte key = ForteFileManager.FORTE_KEY.Aggregate((byte)0, (k, c) => (byte)(k ^ c));
            bytes.AddRange(content.Select(b => (byte)(b ^ key)));
            return bytes.ToArray();
        }

        [Fact]
        public void ForteFileIsDecodedAndAWrongHeaderOrVersionIsRefused()
        {
            byte[] content = Encoding.UTF8.GetBytes("<score-partwise/>");
            ForteFileManager manager = new ForteFileManager();

            Assert.Equal(content, manager.openForteFile(forteFile("FNFA", 1, content)));
            // A wrong header throws ArgumentException.
            Assert.Throws<ArgumentException>(() => manager.openForteFile(forteFile("FNFB", 1, content)));
            // The right header with the wrong version is refused the same way.
            Assert.Throws<ArgumentException>(() => manager.openForteFile(forteFile("FNFA", 2, content)));
        }

        [Fact]
        public void PaoDataDecryptsWithItsUsersKeyOnly()
        {
            // 500 repeats of a 21-byte element make 10500 bytes, which is 657 AES blocks after
            // PKCS7 padding.
            byte[] original = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<note><pitch/></note>", 500)));
            PaoEncriptor encriptor = new PaoEncriptor();
            byte[] encrypted;
            using (Aes aes = Aes.Create())
            {
                aes.Key = encriptor.getKey(true, "user@mail.example");
                encrypted = aes.EncryptEcb(original, PaddingMode.PKCS7);
            }

            // Each attempt gets its own copy, so the kept ciphertext is the same for both whatever
            // decryptBytes does with its argument.
            byte[] decrypted = encriptor.decryptBytes((byte[])encrypted.Clone(), true, "user@mail.example");
            Assert.Equal(original, decrypted);
            Assert.Equal(original, encriptor.decryptBytes(encriptor.encryptBytes(original, true, "user@mail.example"), true, "user@mail.example"));

            byte[] otherUser = null;
            // With another user's key, padding may fail with CryptographicException or decryption
            // may return other bytes. Either outcome passes.
            try { otherUser = encriptor.decryptBytes((byte[])encrypted.Clone(), true, "other@mail.example"); }
            catch (CryptographicException) { }
            // Only the first original.Length bytes are compared, in case more come back.
            Assert.True(otherUser == null || !otherUser.Take(original.Length).SequenceEqual(original));
        }
    }
}
