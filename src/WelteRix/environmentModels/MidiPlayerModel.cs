using WelteRix.midi;

namespace WelteRix.environmentModels {
    // salida de audio para reproducir los archivos midi (SoftSynth, fluidsynth, MIDI USB, reproductor de Android)
    public interface MidiPlayerModel {
        /// <summary>
        /// Playback may start asynchronously, so isPlaying can be true before any sound.
        /// </summary>
        void playMidiFile(MIDIFile midiFile);

        void stopPlayback();

        bool isPlaying();

        // milisegundos reproducidos
        long getCurrentPosition();

        // la partitura en pantalla (instrumentos usados)
        void setScorePartWise(scorepartwise scorePartwise);
    }
}
