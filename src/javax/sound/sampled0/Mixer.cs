namespace javax.sound.sampled0
{
    public interface Mixer : Line
    {
        Mixer_Info readMixerInfo();

        Line_Info[] readSourceLineInfo();

        Line_Info[] readTargetLineInfo();

        Line_Info[] readSourceLineInfo(Line_Info info);

        Line_Info[] readTargetLineInfo(Line_Info info);

        bool readLineSupported(Line_Info info);

        Line readLine(Line_Info info);

        int readMaxLines(Line_Info info);

        Line[] readSourceLines();

        Line[] readTargetLines();

        void synchronize(Line[] lines, bool maintainSync);

        void unsynchronize(Line[] lines);

        bool readSynchronizationSupported(Line[] lines, bool maintainSync);
    }
}
