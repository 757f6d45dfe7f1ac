/*
 * Unwraps a Forte container into the bytes it carries. openForteFile checks a 4-character FNFA
 * marker and a 2-byte version equal to 1, skips 26 reserved bytes, and XORs the rest with the
 * characters of FORTE_KEY. FileManager then parses the result as MusicXML. The content starts at
 * byte 32, and null input returns null.
 */
using System;
using System.Collections.Generic;
using WelteRix;
using WelteRix.midi;


namespace WelteRix.utilities
{
    class ForteFileManager
    {
        // The Forte indentifier
        public const String FORTE_HEADER = "FNFA";

        // Current Forte version
        public const short HEADER_VERSION = 1;

        // Resting bytes for future use
        public const int BYTES_FUTURE_USE = 26;

        // The encryption key
        public const String FORTE_KEY = "opus1";

        // The file extension
        public const String FORTE_EXTENSION = "fnfm";

        // The file extension
        public const String PAO_EXTENSION = "pao";

        IOManager ioManager = new IOManager();

        public byte[] openForteFile(byte[] fileBytes)
        {

            if (fileBytes != null)
            {

                int initialFilePos = 0;

                // <FNMH>

                // FNF Header - (4 bytes)
                String forteHeader = ioManager.readString(fileBytes, FORTE_HEADER.Length, initialFilePos);

                // Check the forte header
                if (!forteHeader.Equals(FORTE_HEADER))
                {
                    throw new ArgumentException("Forte header should always be FNFA", "Forte header");
                }

                // Moves past the 4 header bytes. The version after them is read by BitConverter in
                // the machine's byte order.
                initialFilePos += FORTE_HEADER.Length;

                // Forte version - (2 bytes)
                short forteVersion = BitConverter.ToInt16(fileBytes, initialFilePos);

                // Check the forte version
                if (forteVersion != HEADER_VERSION)
                {
                    throw new ArgumentException("Header version should always be " + HEADER_VERSION, "Header version");
                }

                // Skips the 2 version bytes and the 26 reserved bytes, reaching offset 32; a
                // shorter file makes GetRange throw.
                initialFilePos += 2 + BYTES_FUTURE_USE;
                // </FNMH>

                // <FNMB>

                // Content
                byte[] content = new List<byte>(fileBytes).GetRange(initialFilePos, fileBytes.Length - initialFilePos).ToArray();

                // The XOR runs in place on the copied content, so the caller's array keeps its
                // bytes.
                XORCipher(content, FORTE_KEY);

                // </FNMB>

                return content;
            }
            return null;
        }

        /// <summary>
        /// Applies every key character to every byte in turn, so each byte ends up XORed with the
        /// combined value of all key characters, and the cast keeps the low 8 bits. XOR undoes
        /// itself, so the same call both applies and reverses the transformation.
        /// </summary>
        void XORCipher(byte[] lpstrBuffer, string strKey)
        {
            for (int i = 0; i < lpstrBuffer.Length; i++)
            {
                for (int j = 0; j < strKey.Length; j++)
                {
                    lpstrBuffer[i] = (byte)(lpstrBuffer[i] ^ strKey[j]);
                }
            }
        }


    }
}
