using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace WelteRix.midi
{
    /// <summary>
    ///  This class implements some utility methods to use in memory management midi file data.</summary>
    public class IOManager
    {

        /**
        * Auxiliary writing method for write strings to MIDI File.
        * @param value
        * @param midiBytes
        */
        public void writeString(String value, List<byte> midiBytes)
        {
            Char[] array = value.ToCharArray();
            for (int i = 0; i < value.Length; i++)
            {
                midiBytes.Add((Byte)array[i]);

            }

        }
        /**
 * Auxiliary reading method. Returns a string of some size from an inputStream.
 * @param stream
 * @param length
 * @return
 */
        public String readString(Byte[] stream, int length, int startindex)
        {

            String outputString = "";
            for (int i = 0; i < length; i++)
            {
                outputString += ((Char)stream[startindex + i]).ToString();
            }
            return outputString;

        }



        /**
         * Method used to swap the endianness of an integer.
         * @param value
         * @return
         */
        public int SwapEndianness(int value)
        {
            var b1 = (value >> 0) & 0xff;
            var b2 = (value >> 8) & 0xff;
            var b3 = (value >> 16) & 0xff;
            var b4 = (value >> 24) & 0xff;

            return b1 << 24 | b2 << 16 | b3 << 8 | b4 << 0;
        }

        /**
         * Method used to swap the endianness of an integer.
         * @param value
         * @return
         */
        public Int16 SwapEndianness(Int16 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            var temp = bytes[0];
            bytes[0] = bytes[1];
            bytes[1] = temp;
            return BitConverter.ToInt16(bytes, 0);
        }
    }





}
