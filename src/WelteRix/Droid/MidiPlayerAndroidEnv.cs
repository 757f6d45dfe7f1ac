/*
 * MidiPlayerModel implementation that plays a MIDIFile through Android's built-in MediaPlayer.
 * Each play serializes the file to one fixed path on external storage, points a fresh MediaPlayer
 * at that file's descriptor and starts from the beginning. Only one MediaPlayer is held at a time;
 * stopPlayback, isPlaying and getCurrentPosition all read it and handle it being null before the
 * first play.
 */
using WelteRix.midi;
using WelteRix.midiTools;
using WelteRix.utilities;
using WelteRix.environmentModels;
using Android.Media;

namespace WelteRix.Droid {
    class MidiPlayerAndroidEnv : MidiPlayerModel {
        private MediaPlayer midiPlayerOS;
        public MidiPlayerAndroidEnv() {
        }
        // reproducir archivos midi en Android OS
        public void playMidiFile(WelteRix.midi.MIDIFile midiFile) {

            try {
                // The same path is reused on every call; FileMode.Create truncates any earlier
                // file.
                string filepath = "./sdcard/tempFile.mid";
                System.IO.FileStream tempFilestream = new System.IO.FileStream(filepath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                byte[] midiBytes = midiFile.saveMidi();
                tempFilestream.Write(midiBytes, 0, midiBytes.Length);
                tempFilestream.Close();

                Java.IO.FileInputStream midiFilestream = new Java.IO.FileInputStream(filepath);

                // The previous player is released before a new one replaces it, so only one player
                // holds native resources.
                if (midiPlayerOS != null) midiPlayerOS.Release();
                midiPlayerOS = new MediaPlayer();
                midiPlayerOS.SetDataSource(midiFilestream.FD);
                // The descriptor is only needed for SetDataSource, so the stream is closed before
                // Prepare.
                midiFilestream.Close();
                midiPlayerOS.Prepare();
                midiPlayerOS.SeekTo(0);
                midiPlayerOS.Start();

            } catch (Java.IO.IOException e) {
                e.PrintStackTrace();
            } catch (Java.Lang.IllegalAccessException e) {
                e.PrintStackTrace();
            }
        }

        public void stopPlayback() {
            if (midiPlayerOS != null && midiPlayerOS.IsPlaying) {
                midiPlayerOS.Stop();
            }
        }

        public bool isPlaying() {
            if (midiPlayerOS != null && midiPlayerOS.IsPlaying) {
                return true;
            }

            return false;
        }

        public long getCurrentPosition() {
            if (midiPlayerOS != null) {
                return midiPlayerOS.CurrentPosition;
            }
            // 0 when nothing has been played yet.
            return 0;
        }

        public void setScorePartWise(scorepartwise scorePartwise) {
        }
    }
}
