using System.Collections.Generic;
using System.Linq;
using WelteRix.midi;
using WelteRix.midiTools;
using Xunit;

namespace WelteRix.Tests
{
    public class MidiUsbPackageTests
    {
        static MIDIEvent channelEvent(long delta, byte status, byte p1, byte? p2)
        {
            // The high nybble of the status is the event type and the low nybble is the channel.
            MIDIEventChannel e = new MIDIEventChannel((byte)(status & 0xf0), (byte)(status & 0x0f), p1, p2);
            e.setDeltaTime(delta);
            return e;
        }

        static MIDIEvent tempo(long delta, int microsecondsPerQuarter)
        {
            MIDIEventMeta e = new MIDIEventMeta();
            e.setDeltaTime(delta);
            e.setType(0x51);
            // 500000 µs per quarter is 120 bpm and 250000 is 240 bpm.
            e.setData(new MidiUtilities().IntTempoToStringTempo(microsecondsPerQuarter));
            return e;
        }

        static MIDIFile file(short division, params MIDIEvent[][] tracks)
        {
            MIDIFile midi = new MIDIFile();
            midi.setTimeDivisions(division);
            midi.setTrack(tracks.Select(events => { MIDITrack t = new MIDITrack(); t.setEvent(events.ToList()); return t; }).ToList());
            return midi;
        }

        [Fact]
        public void WaitsFollowDivisionAndTempoWithTracksMergedInTime()
        {
            // 96 ticks a quarter; 120 bpm, then 240 bpm from tick 192
            MIDIFile midi = file(96,
                new[] { tempo(0, 500000), tempo(192, 250000) },
                new[] { channelEvent(0, 0x90, 60, 100), channelEvent(96, 0x90, 62, 100), channelEvent(96, 0x90, 64, 100), channelEvent(96, 0x90, 65, 100) },
                new[] { channelEvent(48, 0x91, 40, 90), channelEvent(192, 0x91, 41, 90) });

            List<MIDIPackage> packages = new MidiUSBPackageGenerator().generateMidiPackages(midi);

            // Waits are in ms. At 120 bpm, 48 ticks of 96 per quarter last 250 ms. After the tempo
            // change at tick 192, 48 ticks last 125 ms. In merged absolute ticks: 60@0, 40@48,
            // 62@96, 64@192, 41@240, 65@288.
            Assert.Equal(new long[] { 0, 250, 250, 500, 125, 125 }, packages.Select(p => p.getDeltaTime()));
            Assert.Equal(new byte[] { 60, 40, 62, 64, 41, 65 }, packages.Select(p => p.getData()[2]));
        }

        [Fact]
        public void PacketsCarryCodeIndexAndMessageAndGiveTheEventBack()
        {
            MidiUSBPackageGenerator generator = new MidiUSBPackageGenerator();
            List<MIDIPackage> packages = generator.generateMidiPackages(file(480,
                new[] { channelEvent(0, 0xC3, 41, null), channelEvent(0, 0x93, 67, 80) }));

            // Byte 0 is the USB-MIDI code index: 0x0C for program change, 0x09 for note-on. A
            // two-byte message is padded with 0.
            Assert.Equal(new byte[] { 0x0C, 0xC3, 41, 0 }, packages[0].getData());
            Assert.Equal(new byte[] { 0x09, 0x93, 67, 80 }, packages[1].getData());
            MIDIEventChannel program = generator.convertMIDIPackageToMIDIEvent(packages[0]);
            Assert.Equal((0xC0, 3, (byte?)41, (byte?)null), (program.getMidiEvent(), program.getMidiChannel(), program.getParameter1(), program.getParameter2()));
            // One packet per channel: controller 123 (all notes off) with code index 0x0B.
            Assert.Equal(Enumerable.Range(0, 16).Select(c => new byte[] { 0x0B, (byte)(0xB0 | c), 123, 0 }), generator.crearPaquetesSilenciaNotas().Select(p => p.getData()));
        }
    }
}
