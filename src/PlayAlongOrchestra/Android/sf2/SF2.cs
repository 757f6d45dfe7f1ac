/*
 * Reads SoundFont 2 data and a soundfont configuration list to build preset catalogues and to
 * choose which soundfont files a score needs. The configuration is a UTF-8 list of paths that
 * getCFGSoundfontFile writes and getSF2FilesFromCFGFile reads back. Each file's bytes go through
 * getPresetListFromSoundfontPath, and getPresetsFromCFG merges the per-file lists so that later
 * files override earlier ones. Score instruments are matched against the merged list by program,
 * bank and channel, and getSoundfontPaths also adds the file of every percussion preset.
 * orderMidiPresets sorts a list for display and appends a none entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WelteRix.midi;

namespace WelteRix.sf2
{
    public class SF2
    {
        // Get an unique list of the presets from the Soudndfonts added in the Config File
        public List<Preset> getPresetsFromCFG (List<List<Preset>> PresetsAllSoundfonts)
        {
            List<Preset> UniquePresets = new List<Preset>();

            // Presets are keyed by program and bank. A preset from a later list replaces the
            // matching entry in place, so it keeps the first one's position. For example, lists
            // [A(0,0), B(1,0)] and [C(0,0)] give [C, B].
            foreach (List<Preset> presetList in PresetsAllSoundfonts) {
                for (int i = 0; i < presetList.Count; i++) {
                    int pos = -1;
                    // Matches are replaced rather than added, so at most one entry can match and
                    // pos ends at that index.
                    for (int j = 0; j < UniquePresets.Count; j++) {
                        if (UniquePresets [j].program == presetList [i].program && UniquePresets [j].bank == presetList [i].bank)
                            pos = j;
                    }

                    if (pos >= 0) {
                        {
                            UniquePresets.RemoveAt (pos);
                            UniquePresets.Insert (pos, presetList [i]);
                        }
                    } else {
                        UniquePresets.Add (presetList [i]);
                    }
                }
            }
            return UniquePresets;
        }

        public List<String> getSF2FilesFromCFGFile (byte[] config_file)
        {
            //Fill the list with the soundfonts contained in the configuration file.
            List<String> config_file_soundfonts_path = new List<string>();
            string temp="";
            string config = Encoding.UTF8.GetString (config_file);
            // A ':' ends a path and every ';' is dropped, so "a.sf2:;b.sf2" yields "a.sf2" and
            // "b.sf2". Paths themselves must not contain either character, and empty input yields
            // an empty list.
            for (int i = 0; i < config.Length; i++) {
                if (config [i] == ':') {
                    config_file_soundfonts_path.Add (temp);
                    temp = "";
                } else if (config [i] != ';')
                    temp += config [i].ToString ();
            }
            // The last path has no trailing ':', so it is added here; an empty remainder is
            // ignored.
            if (!temp.Equals(""))
                config_file_soundfonts_path.Add (temp);
            return config_file_soundfonts_path;
        }

        // Create the raw file for the configuraiton file
        public byte[] getCFGSoundfontFile (List<String> sf2FilesPath)
        {
            String soundfontsNames = "";
            // Paths are joined with ":;", which the reader splits on. No separator follows the
            // last path, and an empty list gives zero bytes.
            for (int i = 0; i < sf2FilesPath.Count; i++) {
                if (i > 0)
                    soundfontsNames += (":" + ";");
                soundfontsNames += sf2FilesPath [i];
            }
            return Encoding.UTF8.GetBytes (soundfontsNames);
        }

        // Get the list of presets from a soundfont file path
        public List<Preset> getPresetListFromSoundfontPath (byte[] inputFile, string soundfontPath)
        {
            List<Preset> PresetList = new List<Preset>();

            int counter = 0;

            // Scans byte by byte for four-character RIFF chunk IDs instead of walking the chunk
            // tree. The counter + 3 bound keeps all four ID reads inside the array.
            while (counter + 3 < inputFile.Length) {

                char chunk_id = (char)inputFile [counter++];
                if (chunk_id == 's') {
                    char chunk2 = (char)inputFile [counter++];
                    char chunk3 = (char)inputFile [counter++];
                    char chunk4 = (char)inputFile [counter++];
                    // Sample data chunks are skipped whole using their size field, so sample bytes
                    // are never taken for a phdr ID.
                    if ((chunk2 == 'm' && chunk3 == 'p' && chunk4 == 'l') || (chunk2 == 'm' && chunk3 == '2' && chunk4 == '4')) {
                        int size = read_int_inv (inputFile, counter);
                        counter += 4;
                        counter += size;
                    }
                } else if (chunk_id == 'p') {
                    char chunk2 = (char)inputFile [counter++];
                    char chunk3 = (char)inputFile [counter++];
                    char chunk4 = (char)inputFile [counter++];
                    if (chunk2 == 'h' && chunk3 == 'd' && chunk4 == 'r') {
                        int size = read_int_inv (inputFile, counter);
                        counter += 4;

                        // Each preset header record is 38 bytes: a 20-byte name, then the preset
                        // and bank numbers, then 14 bytes that are skipped. The SoundFont format
                        // ends this list with a terminal record, which the > 38 test leaves out; a
                        // size of 114 reads two presets.
                        while (size > 38) {
                            String preset_name = "";
                            bool has_ended = false;
                            for (int k = 0; k < 20; k++) {
                                byte tempByte = inputFile [counter++];
                                // The name stops at the first zero byte, but all 20 bytes are
                                // still consumed so that the number fields line up.
                                if (tempByte == 0x00) {
                                    has_ended = true;
                                }
                                if (!has_ended)
                                    preset_name += ((char)tempByte).ToString ();
                            }
                            short preset_number = read_short (inputFile, counter);
                            counter += 2;
                            short bank_number = read_short (inputFile, counter);
                            counter += 2;
                            counter += 14;
                            size -= 38;
                            PresetList.Add (new Preset (preset_name, preset_number, bank_number, soundfontPath));
                        }
                        // Only the first phdr chunk is read, and scanning stops here.
                        break;
                    }
                }
            }

            return PresetList;
        }

        //Get the list of soundfont paths according to the selected instruments of the score.
        public List<String> getSoundfontPaths (List<Preset> presetList, scorepartwise scorePartwise)
        {
            List<String> soundfontPathsList = new List<string>();
            // Instrument list from the score
            if (scorePartwise != null && scorePartwise.partlist != null) {
                var partList = scorePartwise.partlist.getScoreParts ();
                foreach (scorepart scorepart in partList) {
                    midiinstrument mi = null;
                    if ((scorepart.midiinstrument != null) && (scorepart.midiinstrument.Length > 0))
                        mi = scorepart.midiinstrument [0];
                    if (mi != null) {
                        int ind = getIndexPreset (mi, presetList);
                        if (ind >= 0 && ind < presetList.Count) {
                            Preset p = presetList [ind];
                            if (!soundfontPathsList.Contains (p.Soundfont_path)) {
                                soundfontPathsList.Add (p.Soundfont_path);
                            }
                        }
                    }
                }
            }

            // Add the percussion instruments of every file (whether or for they are used or not).
            for (int j = 0; j < presetList.Count; j++) {
                // Percussion presets are those in bank 120 or above. Their files come after the
                // score's files, whether or not any part uses them.
                Preset p = presetList [j];
                if (this.isPercussionPreset(p) && !soundfontPathsList.Contains (p.Soundfont_path)) {
                    soundfontPathsList.Add (p.Soundfont_path);
                }
            }

            return soundfontPathsList;
        }

        /// <summary>
        /// A missing program, bank or channel defaults to 1. These values are 1-based and are
        /// shifted to 0-based in getPresetByProgramAndBank. Non-numeric text makes int.Parse throw.
        /// </summary>
        public int getIndexPreset (midiinstrument midiInstrument, List<Preset> presetList)
        {
            // Get program, bank and channel for the instrument
            int program = 1;
            if (midiInstrument.midiprogram != null)
                program = int.Parse (midiInstrument.midiprogram);
            int bank = 1;
            if (midiInstrument.midibank != null)
                bank = int.Parse (midiInstrument.midibank);
            int channel = 1;
            if (midiInstrument.midichannel != null)
                channel = int.Parse (midiInstrument.midichannel);

            // From the program and the bank, get the index in the complete preset list.
            return this.getPresetByProgramAndBank (presetList, program, bank, channel);
        }

        /// <summary>
        /// On a non-percussion channel, returns the first preset that matches both program and
        /// bank. On the percussion channel, the first percussion preset wins whatever the program.
        /// Otherwise it falls back to the last preset with the same program, or to -1 if there is
        /// none. For example, program "41", bank "2" and channel "1" look for program 40 in bank 1.
        /// </summary>
        public int getPresetByProgramAndBank (List<Preset> presetList, int program, int bank, int channel)
        {
            int defaultPreset = -1;
            //Look in the Soundfont cfg for the correspondign preset.
            for (int i = 0; i < presetList.Count; i++) {
                Preset preset = presetList [i];
                if (preset.program == (program - 1)) {
                    defaultPreset = i;
                    if (preset.bank == (bank - 1) && (channel-1) != MIDIConstants.percussionChannel) {
                        return i;
                    }
                }
                if(this.isPercussionPreset(preset) && (channel-1) == MIDIConstants.percussionChannel){
                    return i;
                }
            }
            return defaultPreset;
        }

      /// <summary>
      /// BitConverter reads in the platform's byte order, and RIFF fields are little-endian.
      /// </summary>
      public int read_int_inv(byte[] data, int startIndex)
		{
			return BitConverter.ToInt32(data, startIndex);
		}

		public short read_short(byte[] data, int startIndex)
		{
			return BitConverter.ToInt16(data, startIndex);
		}

		public List<Preset> getGeneralMidiInstrumentsOrdered (){
			return orderMidiPresets (MIDIConstants.getGeneralMidiInstruments ());
		}

        public List<Preset> orderMidiPresets(List<Preset> instrumentos_soundfonts)
		{
			List<Preset> instrumentos_ordered = new List<Preset> ();
			bool has_none = false;

			// Insertion sort by bank, then by program. A preset equal to existing ones is placed
			// after them, so ties keep their input order.
			foreach (var preset in instrumentos_soundfonts) {
                int position = 0;
				for (int i = 0; i < instrumentos_ordered.Count; i++) {
					if (instrumentos_ordered [i].bank > preset.bank || (instrumentos_ordered [i].bank == preset.bank && instrumentos_ordered [i].program > preset.program))
						break;
					position = i + 1;
				}
				instrumentos_ordered.Insert (position, preset);
                if(preset.program == -1 && preset.bank == -1)
                    has_none= true;                
			}

			// The none entry (program and bank -1) is appended last unless the input already holds
			// one; an existing one sorts to the front instead.
			if (!has_none)
				instrumentos_ordered.Add (new Preset ("- None -", -1, -1, ""));

			return instrumentos_ordered;
		}

		/// <summary>
		/// The program prefix is added first, so when both flags are set the bank leads. For
		/// example, bank 0, program 40 and "Violin" give "000 - - 040 - - Violin".
		/// </summary>
		private void renamePreset (Preset preset, bool showBank, bool showProgram)
		{
			if (showProgram)
				preset.Preset_Name = this.get3DigitsNumber (preset.program) + " - - " + preset.Preset_Name;
			if (showBank)
				preset.Preset_Name = this.get3DigitsNumber (preset.bank) + " - - " + preset.Preset_Name;
		}

		private String get3DigitsNumber (int original)
		{
			String result = original + "";
			// Pads with leading zeros to three characters, so 7 gives "007"; values of three or
			// more characters are unchanged.
			while (result.Length < 3) {
				result = "0" + result;
			}
			return result;
		}

        public bool isPercussionPreset(Preset preset){
            return this.isPercussionPreset (preset.bank);
        }
		/// <summary>
		/// Banks 120 and above count as percussion.
		/// </summary>
		private bool isPercussionPreset (int bank)
		{
			if (bank >= 120)
				return true;
			else
				return false;
		}
    }
}
