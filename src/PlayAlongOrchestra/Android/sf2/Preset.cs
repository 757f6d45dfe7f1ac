/*
 * Holds one soundfont preset: its display name, program and bank numbers, and the path of the
 * soundfont file it comes from.
 */
using System;
using WelteRix.midi;

namespace WelteRix.sf2
{
    public class Preset
    {
        public String Preset_Name;
        public int program;
        public int bank;
        public String Soundfont_path;
        public Preset (String Preset_Name, int program, int bank, String Soundfont_path)
        {
            this.Preset_Name = Preset_Name;
            this.program = program;
            this.bank = bank;
            this.Soundfont_path = Soundfont_path;
        }

        /// <summary>
        /// Returns only the name; because it is lowercase, it is a separate method and does not
        /// override ToString.
        /// </summary>
        public String toString ()
        {
            return this.Preset_Name;
        }
    }
}
