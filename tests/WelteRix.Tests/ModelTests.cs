using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using WelteRix.musicxmlUtilities;
using WelteRix.sf2;
using WelteRix.utilities;
using Xunit;

namespace WelteRix.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// pack builds the .pao key from this same USER that the tests pass to loadFile.
        /// </summary>
        public const string USER = "user@mail.example";

        public static byte[] duet()
        {
            // The data folder sits beside the test binaries, so the path does not depend on the
            // working directory.
            return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "model", "duet.musicxml"));
        }

        public static scorepartwise loadDuet()
        {
            return new FileManager().loadFile(duet(), "duet.musicxml", USER);
        }

        // The containers that hold a MusicXML file, made as the app's writers of them do; a zip holds another .xml before the score its container names
        internal static byte[] pack(string extension, byte[] xml)
        {
            if (extension == ".xml" || extension == ".musicxml")
                return xml;
            if (extension == ".fnfm")
            {
                // The XOR below works in place, so the clone keeps the caller's bytes unchanged.
                byte[] content = (byte[])xml.Clone();
                // Every byte is XORed with all five characters in turn, so the net effect is a
                // single XOR with their combined value.
                foreach (char c in "opus1")
                    for (int i = 0; i < content.Length; i++)
                        content[i] ^= (byte)c;
                // The header is 32 bytes: "FNFA" (4), a version of 1 as a short in host byte order
                // (2), then 26 zero bytes.
                return Encoding.ASCII.GetBytes("FNFA").Concat(BitConverter.GetBytes((short)1)).Concat(new byte[26]).Concat(content).ToArray();
            }
            MemoryStream zip = new MemoryStream();
            // The archive is disposed before ToArray so that its central directory gets written.
            // MemoryStream.ToArray still works after the archive has closed the stream.
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create))
            {
                using (StreamWriter w = new StreamWriter(archive.CreateEntry("META-INF/container.xml").Open()))
                    w.Write("<container><rootfiles><rootfile full-path=\"duet.musicxml\"/></rootfiles></container>");
                archive.CreateEntry("credits.xml");
                using (Stream s = archive.CreateEntry("duet.musicxml").Open())
                    s.Write(xml, 0, xml.Length);
            }
            if (extension == ".mxl")
                return zip.ToArray();
            using (Aes aes = Aes.Create())
            {
                aes.Key = new PaoEncriptor().getKey(true, USER);
                // One 0x01 byte comes first, then the zip under AES-ECB with PKCS7 padding, so the
                // length is 1 plus a multiple of 16.
                return new byte[] { 0x01 }.Concat(aes.EncryptEcb(zip.ToArray(), PaddingMode.PKCS7)).ToArray();
            }
        }

        [Theory]
        [InlineData(".xml")]
        [InlineData(".musicxml")]
        [InlineData(".mxl")]
        [InlineData(".fnfm")]
        [InlineData(".pao")]
        public void LoadFileReadsEachMusicXMLContainer(string extension)
        {
            scorepartwise score = new FileManager().loadFile(pack(extension, duet()), "duet" + extension, USER);

            Assert.Equal(new[] { "P1", "P2" }, score.part.Select(p => p.id));
            Assert.Equal("Flute", score.partlist.getScoreParts()[0].partname.Value);
            Assert.Equal(groupsymbolvalue.bracket, ((partgroup)score.partlist.getMusicData()[0]).groupsymbol.Value);
            scorepartwisePartMeasure m1 = score.part[0].measure[0];
            List<note> notes = m1.Items.OfType<note>().ToList();
            // A chord note is a note element of its own, so the count of 5 includes it.
            Assert.Equal(5, notes.Count);
            Assert.True(notes[1].hasChord());
            Assert.Equal(step.A, notes[1].getPitch().step);
            Assert.True(notes[2].isRest());
            Assert.Equal(-1m, notes[3].getPitch().alter);
            Assert.Equal(notetypevalue.Item16th, notes[4].type.Value);
            // Fifths of -1 is a key with one flat.
            Assert.Equal(-1, m1.Items.OfType<attributes>().Single().key[0].getFifthsInt());
            Assert.Equal(90m, m1.Items.OfType<direction>().Single().sound.tempo);
            Assert.Equal(barstyle.lightheavy, score.part[0].measure[1].Items.OfType<barline>().Single().barstyle);
            Assert.True(score.part[1].measure[1].Items.OfType<note>().Single().isRestMeasureYes());
        }

        [Fact]
        public void LoadFileOfUnknownExtensionIsNull()
        {
            Assert.Null(new FileManager().loadFile(duet(), "duet.txt", USER));
            // the name shown for a file: its folder's dots are no extension
            Assert.Equal("duet", new FileManager().removeFileExtension("/scores/v1.2/duet"));
        }

        private static byte[] vlq(int v)
        {
            // Variable-length quantity: 7 bits a byte, most significant group first, high bit set
            // on all but the last. So 96 gives 0x60 and 192 gives 0x81 0x40. A v of 0 gives a
            // single 0x00.
            List<byte> b = new List<byte> { (byte)(v & 0x7F) };
            while ((v >>= 7) > 0)
                b.Insert(0, (byte)((v & 0x7F) | 0x80));
            return b.ToArray();
        }

        [Fact]
        public void LoadFileConvertsMidi()
        {
            // 96 ticks a quarter, 100 bpm, a violin: C4, a quarter rest, then the chord C4 E4 G4
            List<byte> ev = new List<byte>();
            Action<int, byte[]> add = (delta, data) => { ev.AddRange(vlq(delta)); ev.AddRange(data); };
            // Tempo 0x0927C0 is 600,000 µs a quarter, and 60,000,000 / 600,000 = 100 bpm.
            add(0, new byte[] { 0xFF, 0x51, 3, 0x09, 0x27, 0xC0 });
            // 4/4: the denominator is given as a power of two, and 2 stands for 4.
            add(0, new byte[] { 0xFF, 0x58, 4, 4, 2, 24, 8 });
            // The program change counts from 0, while MusicXML counts from 1, hence the 41
            // asserted below.
            add(0, new byte[] { 0xC0, 40 });
            add(0, new byte[] { 0x90, 60, 100 });
            // The note-off comes 96 ticks later, making a quarter. The next note-on comes 96 ticks
            // after that, leaving a quarter rest.
            add(96, new byte[] { 0x80, 60, 0 });
            add(96, new byte[] { 0x90, 60, 100 });
            add(0, new byte[] { 0x90, 64, 100 });
            add(0, new byte[] { 0x90, 67, 100 });
            // The chord is held 192 ticks, a half note.
            add(192, new byte[] { 0x80, 60, 0 });
            add(0, new byte[] { 0x80, 64, 0 });
            add(0, new byte[] { 0x80, 67, 0 });
            add(0, new byte[] { 0xFF, 0x2F, 0 });
            List<byte> mid = new List<byte>(Encoding.ASCII.GetBytes("MThd"));
            // Header length 6, format 0, one track, 96 ticks a quarter.
            mid.AddRange(new byte[] { 0, 0, 0, 6, 0, 0, 0, 1, 0, 96 });
            mid.AddRange(Encoding.ASCII.GetBytes("MTrk"));
            // MIDI chunk lengths are big-endian. Reverse turns round BitConverter's bytes, which
            // holds on a little-endian host.
            mid.AddRange(BitConverter.GetBytes(ev.Count).Reverse());
            mid.AddRange(ev);

            scorepartwise score = new FileManager().loadFile(mid.ToArray(), "song.mid", USER);

            MusicXMLDataReader reader = new MusicXMLDataReader(score);
            // Single: exactly one part of the conversion may hold notes.
            scorepartwisePart part = score.part.Single(p => p.measure.SelectMany(m => m.Items).OfType<note>().Any());
            List<note> notes = part.measure.SelectMany(m => m.Items).OfType<note>().ToList();
            Assert.Equal(41, reader.getMidiProgram(reader.getPartInHeader(part.id)));
            Assert.Equal("Violin", reader.getPartName(part.id));
            Assert.Equal(step.C, notes[0].getPitch().step);
            Assert.True(notes[1].isRest());
            Assert.Equal(new[] { false, true, true }, notes.Skip(2).Take(3).Select(n => n.hasChord()));
            Assert.Equal(new[] { step.C, step.E, step.G }, notes.Skip(2).Take(3).Select(n => n.getPitch().step));
            // Every part is searched, since the tempo direction need not sit in the notes' part.
            Assert.Contains(score.part.SelectMany(p => p.measure).SelectMany(m => m.Items).OfType<direction>(), d => d.sound != null && d.sound.tempo == 100);
        }

        [Fact]
        public void SF2ListsAndOrdersThePresetsOfASoundfont()
        {
            string path = "/usr/share/sounds/sf2/TimGM6mb.sf2";
            SF2 sf2 = new SF2();
            List<Preset> presets = sf2.getPresetListFromSoundfontPath(File.ReadAllBytes(path), path);
            List<Preset> ordered = sf2.orderMidiPresets(presets);

            Assert.Contains(presets, p => p.program == 40 && p.bank == 0 && p.Soundfont_path == path);
            Assert.Contains(presets, p => sf2.isPercussionPreset(p));
            // The last entry of the ordered list is the added "- None -", so the sort check leaves
            // it out.
            List<Preset> real = ordered.Take(ordered.Count - 1).ToList();
            Assert.Equal(real.OrderBy(p => p.bank).ThenBy(p => p.program).Select(p => p.Preset_Name), real.Select(p => p.Preset_Name));
            Assert.Equal("- None -", ordered.Last().Preset_Name);
            Assert.Equal(presets.Count + 1, ordered.Count);
            // a drum part (channel 10, default program and bank) gets a percussion preset
            Assert.True(sf2.isPercussionPreset(ordered[sf2.getPresetByProgramAndBank(ordered, 1, 1, 10)]));
            // The non-ASCII path checks that the cfg round trip keeps such characters and the
            // order.
            List<string> paths = new List<string> { "/sdcard/Música/piano.sf2", path };
            Assert.Equal(paths, sf2.getSF2FilesFromCFGFile(sf2.getCFGSoundfontFile(paths)));
            // a text file beside the soundfonts holds no chunk: no presets
            Assert.Empty(sf2.getPresetListFromSoundfontPath(System.Text.Encoding.ASCII.GetBytes("Licence of the sounds\n"), "licence.txt"));
        }

        [Fact]
        public void WrittenMidiSettingsAreReadBack()
        {
            scorepartwise score = loadDuet();
            MusicXMLDataReader reader = new MusicXMLDataReader(score);
            MusicXMLDataWriter writer = new MusicXMLDataWriter(score, reader);
            scorepart cello = reader.getPartInHeader("P2");

            Assert.Equal(80, reader.getVolume(cello));
            // The last argument is the MIDI channel. Channel 2 reaches the cello (P2) and leaves
            // the flute as loaded.
            writer.setChannelVolume(score, reader, 64, 2);
            writer.setChannelPan(score, reader, 90, 2);
            writer.setChannelProgram(score, reader, 33, 2);
            writer.setChannelBank(score, reader, 3, 2);

            Assert.Equal(new[] { 64, 90, 33, 3 }, new[] { reader.getVolume(cello), reader.getPan(cello), reader.getMidiProgram(cello), reader.getMidiBank(cello) });
            scorepart flute = reader.getPartInHeader("P1");
            Assert.Equal(new[] { 78, -45, 74 }, new[] { reader.getVolume(flute), reader.getPan(flute), reader.getMidiProgram(flute) });
        }

        [Fact]
        public void LoaderShowsThePartsOfTheHideShowFields()
        {
            scorepartwise score = loadDuet();
            MusicXMLoader loader = new MusicXMLoader();
            MusicXMLDataReader reader = new MusicXMLDataReader(score);

            loader.updateShowParts(score);
            Assert.Equal(new[] { "P1" }, reader.getShowableParts().Select(p => p.id));
            // showAllParts undoes what updateShowParts hid.
            loader.showAllParts(score);
            Assert.Equal(new[] { "P1", "P2" }, reader.getShowableParts().Select(p => p.id));
        }

        [Fact]
        public void SoloAndMuteChooseTheAudibleTracks()
        {
            scorepartwise score = loadDuet();
            MusicXMLDataReader reader = new MusicXMLDataReader(score);
            scorepart flute = reader.getPartInHeader("P1");

            Assert.Equal(new[] { "P1", "P2" }, reader.getAudibleTracks());
            // playMode is set on the header's scorepart. Mute drops that track, and a solo leaves
            // only the soloed one audible.
            flute.playMode = (int)playModes.mute;
            Assert.Equal(new[] { "P2" }, reader.getAudibleTracks());
            flute.playMode = (int)playModes.solo;
            Assert.Equal(new[] { "P1" }, reader.getAudibleTracks());
        }
    }
}
