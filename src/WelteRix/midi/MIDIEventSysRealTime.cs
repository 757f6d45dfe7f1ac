namespace WelteRix.midi
{
    /// <summary>
    /// Represent a MIDI System Real Time event
    /// http://www.somascape.org/midi/tech/mfile.html#realtime
    /// </summary>
    public class MIDIEventSysRealTime : MIDIEvent
    {
        public MIDIEventSysRealTime()
        {
        }
    }
}
