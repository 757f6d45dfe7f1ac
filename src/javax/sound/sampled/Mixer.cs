/*
 * Declares a Line that describes, supplies and counts other lines by Line_Info, lists its source
 * and target lines, and groups arrays of lines.
 */
namespace javax.sound.sampled
{
    public interface Mixer : Line
    {
        Mixer_Info getMixerInfo();

        Line_Info[] getSourceLineInfo();

        Line_Info[] getTargetLineInfo();

        Line_Info[] getSourceLineInfo(Line_Info info);

        Line_Info[] getTargetLineInfo(Line_Info info);

        bool isLineSupported(Line_Info info);

        Line getLine(Line_Info info);

        int getMaxLines(Line_Info info);

        Line[] getSourceLines();

        Line[] getTargetLines();

        /// <summary>
        /// isSynchronizationSupported takes the same arguments, so callers can check a group before
        /// calling this.
        /// </summary>
        void synchronize(Line[] lines, bool maintainSync);

        void unsynchronize(Line[] lines);

        bool isSynchronizationSupported(Line[] lines, bool maintainSync);
    }
}
