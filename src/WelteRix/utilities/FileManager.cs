/*
 * Turns the raw bytes of a score file into a deserialized scorepartwise object, choosing the route
 * from the file name's extension. loadFile lowercases the name and dispatches on it. Forte files
 * are unwrapped by ForteFileManager, PAO files are decrypted and then read as MXL or XML, and MXL
 * archives are extracted by MXLLoader; each of these routes ends in loadXMLFile. MIDI files are
 * parsed by MIDIFile and converted by MidiMusicXMLConversor. loadXMLFile first reads the
 * document's declared encoding through getEncoding and then deserializes. An unrecognised
 * extension yields null rather than an exception.
 */
using WelteRix.midi;
using WelteRix.midiTools;
using WelteRix.musicxmlUtilities;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace WelteRix.utilities
{
    internal class FileManager
    {
        /// <summary>
        /// First byte of a PAO file: 0x01 tells the decryptor to use the system user name, and any
        /// other value is treated as not using it.
        /// </summary>
        private const byte USING_SYSTEM_USERNAME = 0x01;
        private const byte NOT_USING_SYSTEM_USERNAME = 0x00;

        /// <summary>
        /// Extensions are checked in this order: .fnfm, .pao, .mxl, .xml, .musicxml, then the MIDI
        /// extensions. The is... helpers compare case-sensitively, so callers outside this method
        /// must lowercase the name themselves.
        /// </summary>
        public scorepartwise loadFile(byte[] data, String filename, String userName)
        {
            filename = filename.ToLowerInvariant(); // an extension in upper case is the same format
            if (isForteFile(filename))
            {
                return loadFNFMFile(data);
            }
            else if (filename.EndsWith(".pao"))
            {
                return loadPAOFile(data, userName);
            }
            else if (filename.EndsWith(".mxl"))
            {
                return loadMXLFile(data);   
            }
            else if (filename.EndsWith(".xml"))
            {
                return loadXMLFile(data);               
            }
            else if (filename.EndsWith(".musicxml"))
            {
                return loadXMLFile(data);                
            }
            else if (isMidiFile(filename))
            {
                return loadMidiFile(data);
            }
            return null;
        }

        public Boolean isMidiFile(string filename)
        {

            if (filename.EndsWith(".mid") || filename.EndsWith(".midi") || filename.EndsWith(".kar"))
            {

                return true;

            }
            return false;
        }

        public Boolean isForteFile(String filename)
        {
            if (filename.EndsWith(".fnfm"))
            {

                return true;

            }
            return false;
        }

        public Boolean isMusicXMLFile(string filename)
        {

            if (filename.EndsWith(".mxl") || filename.EndsWith(".xml") || filename.EndsWith(".musicxml") )
            {

                return true;

            }
            return false;
        }

        public Boolean isPAOFile(string filename)
        {

            if (filename.EndsWith(".pao"))
            {

                return true;

            }
            return false;
        }

        public scorepartwise loadFNFMFile(byte[] data)
        {
            ForteFileManager myFFM = new ForteFileManager();
            {
                return loadXMLFile(myFFM.openForteFile(data));
            }  
        }

        public scorepartwise loadPAOFile(byte[] data, String userName)
        {
            PaoEncriptor paoEnc = new PaoEncriptor();
            // An empty array throws here, because there is no flag byte to read.
            byte typeOfEncryption = data[0];
            byte[] encryptedData = new byte[data.Length - sizeof(byte)];
            System.Array.Copy(data, 1, encryptedData, 0, encryptedData.Length);
            byte[] unencryptedData = paoEnc.decryptBytes(encryptedData, typeOfEncryption == USING_SYSTEM_USERNAME, userName);
            {
                scorepartwise res = loadMXLFile(unencryptedData);
                // If the MXL route yields null, the same decrypted bytes are parsed again as plain
                // XML.
                if (res == null)
                {
                    res = loadXMLFile(unencryptedData);
                }
                return res;
            }
        }

        public scorepartwise loadMXLFile(byte[] data)
        {

            MXLLoader mxlLoader = new MXLLoader();
            return loadXMLFile(mxlLoader.extractMXLFile(data));
                               
        }

        public scorepartwise loadXMLFile(byte[] data)
        {
            // Fix for  - System.ArgumentException: There is an error in XML document (1, 1).
            //            ---> System.ArgumentException: Unable to switch the encoding
            XmlSerializer serializer = new XmlSerializer(typeof(scorepartwise));
            {
                // The stream reader decodes the bytes with the encoding named in the XML
                // declaration (UTF-8 when there is none). The XmlReader therefore receives
                // characters and does not switch encoding itself.
                StreamReader sr = new StreamReader(new MemoryStream(data), getEncoding(data));
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();

                // Ignoring DTDs lets MusicXML files with a DOCTYPE line be read without processing
                // the DTD.
                xmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;

                XmlReader xmlReader = XmlReader.Create(sr, xmlReaderSettings);

                scorepartwise res = (scorepartwise)serializer.Deserialize(xmlReader);
                return res;
            }

        }

        /// <summary>
        /// Parses the entire document into an XmlDocument only to read its declaration, so
        /// malformed XML throws here before deserialization starts. A missing declaration or an
        /// empty encoding attribute gives UTF-8. An encoding name the platform does not know makes
        /// Encoding.GetEncoding throw.
        /// </summary>
        private System.Text.Encoding getEncoding(byte[] data)
        {
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();

            xmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;

            XmlDocument doc = new XmlDocument();

            MemoryStream ms = new MemoryStream(data);

            XmlReader xmlReader = XmlReader.Create(ms, xmlReaderSettings);
            doc.Load(xmlReader);
            XmlDeclaration xmldecl = doc.ChildNodes.OfType<XmlDeclaration>().FirstOrDefault();
            if (xmldecl == null || String.IsNullOrEmpty(xmldecl.Encoding))
            {
                return System.Text.Encoding.UTF8;
            }
            return System.Text.Encoding.GetEncoding(xmldecl.Encoding);

        }

        public scorepartwise loadMidiFile(byte[] data)
        {
            MIDIFile midifile = new MIDIFile();
            midifile.loadMidi(data);

            MidiMusicXMLConversor midi_musicxml = new MidiMusicXMLConversor();
            return midi_musicxml.midiToMusicXML(midifile, MusicXMLConstants.index16);
        }

        /// <summary>
        /// Drops the extension only when the last dot lies after the last slash, then drops the
        /// directory. For example, "songs/my.song.mid" gives "songs/my.song" and then "my.song". In
        /// "dir.v2/file" the dot comes before the slash, so the result is "file". Only forward
        /// slashes count as separators.
        /// </summary>
        public String removeFileExtension(String fileName)
        {
            int ind = fileName.LastIndexOf(".");
            if (ind > fileName.LastIndexOf("/"))
            {
                fileName = fileName.Substring(0, ind);
            }
            int ind2 = fileName.LastIndexOf("/");
            if (ind2 >= 0)
            {
                fileName = fileName.Substring(ind2 + 1);
            }
            return fileName;
        }

    }
}
