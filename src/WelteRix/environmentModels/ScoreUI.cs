namespace WelteRix.environmentModels
{
    /// <summary>
    /// La pantalla de la partitura, a la que avisa el MidiPlayer.
    /// </summary>
    public interface ScoreUI
    {
        // la reproduccion ha llegado al final por si sola
        void onComplete();
    }
}
