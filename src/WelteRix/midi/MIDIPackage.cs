/*
 * Pairs a numeric delta time with a raw byte array; the getter returns the stored array itself,
 * with no copy and no checks.
 */
namespace WelteRix.midi
{
    public class MIDIPackage
    {
        private long deltaTime;
        private byte[] data;

        public long getDeltaTime()
        {
            return deltaTime;
        }

        public void setDeltaTime(long deltaTime)
        {
            this.deltaTime = deltaTime;
        }

        public byte[] getData()
        {
            return data;
        }

        public void setData(byte[] data)
        {
            this.data = data;
        }
    }
}
