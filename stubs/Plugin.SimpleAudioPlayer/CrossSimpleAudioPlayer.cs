// Stand-in for Plugin.SimpleAudioPlayer: a plain device that keeps what it loads and whether it is playing.
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);
        void Play();
        void Stop();
        bool IsPlaying { get; }
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayer();
    }

    internal class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        private byte[] sound;

        public bool IsPlaying { get; private set; }

        public bool Load(Stream audioStream)
        {
            Stop();
            MemoryStream copy = new MemoryStream();
            audioStream.CopyTo(copy);
            sound = copy.ToArray();
            return true;
        }

        /// <summary>
        /// No sound plays, and IsPlaying stays true until Stop or Load, where the plugin turns it
        /// false when the sound ends.
        /// </summary>
        public void Play() { IsPlaying = sound != null; }

        public void Stop() { IsPlaying = false; }
    }
}
