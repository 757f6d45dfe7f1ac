/*
 * MidiPlayerModel implementation that plays MIDI through the native synth behind FluidsynthJNI,
 * loading only the soundfonts that the current score needs. On each play it rewrites a config that
 * lists every file in the soundfont folder on external storage, reads the presets from those
 * files, asks SF2 which soundfont paths match the score set by setScorePartWise, and writes those
 * to a second, filtered config. The synth is then restarted with the filtered config, and the MIDI
 * bytes are written to a temp file in the app cache for the synth to load. initSynth must run
 * before play or stop, because both use the FluidsynthJNI instance that it creates.
 */
using WelteRix.midi;
using WelteRix.midiTools;
using WelteRix.sf2;
using WelteRix.utilities;
using WelteRix.environmentModels;
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Usb;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Media;
using Java.IO;

namespace WelteRix.Droid {
    class MidiPlayerFluidsynth : MidiPlayerModel {
        FluidsynthJNI fluidsynth;
        SF2 sf2;
        scorepartwise scorePartwise;
        // el midi de la ultima reproduccion, se borra al empezar la siguiente
        Java.IO.File tempFile;

        public MidiPlayerFluidsynth() {
            sf2 = new SF2();
        }

        // inicializa fluidsynth
        public void initSynth() {
            this.fluidsynth = new FluidsynthJNI();
            fluidsynth.initFluidsynth();
        }

        // los presets usados en la partitura que esta actualmente en pantalla, se usan para no cargar todos los sonidos
        public void setScorePartWise(scorepartwise scorePartwise) {
            this.scorePartwise = scorePartwise;
        }

        public void playMidiFile(WelteRix.midi.MIDIFile midiFile) {
            // codigo para reproducir en midifile en android
            saveCFGSoundfontsFilteredFile();
            // The synth is shut down first, because soundfonts are set before nativeInit; the new
            // filtered config takes effect on this restart.
            fluidsynth.nativeQuit();
            fluidsynth.setSoundfonts(getCFGPathFiltered());
            Android.Runtime.JNIEnv.FindClass(typeof(FluidsynthJNI));
            fluidsynth.nativeInit();
            // Resets the position so the new song starts at 0.
            fluidsynth.setCurrentPosition(0);

            // Only the latest temp MIDI file is kept: the previous one is deleted before a new one
            // is created. On the first call tempFile is null and nothing is deleted.
            if (tempFile != null) System.IO.File.Delete(tempFile.AbsolutePath);
            tempFile = Java.IO.File.CreateTempFile("tempFile", "mid", new Java.IO.File(getTmpDirectory()));
            byte[] midiBytes = midiFile.saveMidi();

            System.IO.File.WriteAllBytes(tempFile.AbsolutePath, midiBytes);
            // loadSong gets the absolute path of the file just written and 0 as its int argument.
            fluidsynth.loadSong(tempFile.AbsolutePath, 0);
        }

        /// <summary>
        /// Rewrites the all-soundfonts config, reads it back and gets the sf2 paths from it, then
        /// reads each listed soundfont fully into memory to collect its presets.
        /// SF2.getPresetsFromCFG merges the per-file lists and orderMidiPresets sorts the result.
        /// An IOException at any step gives an empty list.
        /// </summary>
        public List<Preset> getPresetListAllSoundfonts() {
            try {
                // se guarda un fichero con todos los sonidos
                this.saveCFGAllSoundfonts();

                FileInputStream fileInputStream = new FileInputStream(getCFGPath());
                byte[] archivoCFGbytes = new byte[fileInputStream.Available()];
                fileInputStream.Read(archivoCFGbytes);
                fileInputStream.Close();
                // obtenemos paths de los sf2 de ese archivo cfg
                List<string> sf2Paths = this.sf2.getSF2FilesFromCFGFile(archivoCFGbytes);
                List<List<Preset>> presets = new List<List<Preset>>();
                foreach (string sf2Path in sf2Paths) {
                    byte[] sf2Bytes = getByteArrayFromFile(sf2Path);
                    List<Preset> presetList = sf2.getPresetListFromSoundfontPath(sf2Bytes, sf2Path);
                    presets.Add(presetList);
                }

                return sf2.orderMidiPresets(sf2.getPresetsFromCFG(presets));
            } catch (IOException) {
            }
            return new List<Preset>();
        }

        /// <summary>
        /// The buffer is sized from Available() and filled with one Read. IOException is not caught
        /// here; getPresetListAllSoundfonts catches it.
        /// </summary>
        public byte[] getByteArrayFromFile(string soundfontPath) {
            FileInputStream fileInputStream = new FileInputStream(soundfontPath);
            byte[] sf2Bytes = new byte[fileInputStream.Available()];
            fileInputStream.Read(sf2Bytes);
            fileInputStream.Close();
            return sf2Bytes;
        }

        // guardar un archivo cfg con los sonidos definidos en las partituras a reproducir
        private void saveCFGSoundfontsFilteredFile() {
            // Calls getPresetListAllSoundfonts, which rebuilds the full config as a side effect,
            // so the folder is rescanned on every play.
            List<Preset> presetList = this.getPresetListAllSoundfonts();
            List<string> soundfonts = sf2.getSoundfontPaths(presetList, scorePartwise);
            this.saveCFGFile(soundfonts, getCFGPathFiltered());
        }

        // guardar un archivo cfg con todos los archivos de sonido de la sd
        private void saveCFGAllSoundfonts() {
            List<string> soundfonts = getSoundfontListInSDcard();
            this.saveCFGFile(soundfonts, getCFGPath());
        }

        /// <summary>
        /// Writes the bytes from SF2.getCFGSoundfontFile to path and replaces any existing file.
        /// IOException is caught and ignored; finally closes the stream only if it was opened.
        /// </summary>
        private void saveCFGFile(List<string> soundfonts, string path) {
            FileOutputStream fileOutputStream = null;
            try {
                fileOutputStream = new FileOutputStream(
                        new Java.IO.File(path));
                fileOutputStream.Write(sf2.getCFGSoundfontFile(soundfonts));
            } catch (IOException) {

            } finally {
                if (fileOutputStream != null) fileOutputStream.Close();
            }
        }

        // paths a los archivos sf2 guardados
        public List<string> getSoundfontListInSDcard() {
            Java.IO.File soundfontDir = new Java.IO.File(getSoundfontsPath());
            Java.IO.File[] soundfontFileList = soundfontDir.ListFiles();
            List<string> sf2Paths = new List<string>();
            // ListFiles returns null when the folder is missing or cannot be listed, and that case
            // gives an empty list.
            if (soundfontFileList != null) {
                foreach (Java.IO.File file in soundfontFileList) {
                    sf2Paths.Add(file.AbsolutePath);
                }
            }
            return sf2Paths;
        }

        public void stopPlayback() {
            // Stops playback and shuts the synth down; the next playMidiFile starts it again
            // through nativeInit.
            fluidsynth.stopAudio();
            fluidsynth.nativeQuit();
        }

        public bool isPlaying() {
            // The null check lets this be called before initSynth; the native side returns nonzero
            // while a song plays.
            if (fluidsynth != null && fluidsynth.isPlaying() != 0) {
                return true;
            }
            return false;
        }

        public long getCurrentPosition() {
            return (long)fluidsynth.getCurrentPosition();
        }

        public string getStorageDirectory() {
            // Root of external storage, where the soundfont folder and both config files live;
            // temp MIDI files go to the app cache instead.
            return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath.ToString();
        }

        public string getSoundfontsPath() {
            return getStorageDirectory() + Java.IO.File.Separator + "ForteSoundfonts";
        }

        public string getCFGPath() {
            return getStorageDirectory() + Java.IO.File.Separator + "ForteSoundfonts.cfg";
        }

        public string getTmpDirectory() {
            return Android.App.Application.Context.CacheDir.AbsolutePath + Java.IO.File.Separator;
        }

        public string getCFGPathFiltered() {
            return getStorageDirectory() + Java.IO.File.Separator + "ForteSoundfontsFiltered.cfg";
        }


    }
}
