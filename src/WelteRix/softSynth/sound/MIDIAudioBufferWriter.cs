using Android.Media;
using javax.sound.sampled;
using System;
using System.Collections.Generic;

namespace WelteRix.softSynth.sound
{
    // The playback lines of the audio device, each an Android AudioTrack taking 16-bit PCM; a line's id is what nOpen
    // returns (from 1 on, 0 is no line).
    public static class MIDIAudioBufferWriter
    {
        private static Dictionary<long, AudioTrack> tracks = new Dictionary<long, AudioTrack>();
        private static long lastId;

        public static long nOpen(javax.sound.sampled.AudioFormat format, int bufferSize)
		{
			int sampleRate = (int)format.getSampleRate();
			// Any channel count other than 1 becomes stereo.
			ChannelOut channels = format.getChannels() == 1 ? ChannelOut.Mono : ChannelOut.Stereo;
			// A request below the platform minimum for this rate and layout is raised to it.
			bufferSize = Math.Max(bufferSize, AudioTrack.GetMinBufferSize(sampleRate, channels, Encoding.Pcm16bit));
			AudioTrack track = new AudioTrack(Stream.Music, sampleRate, channels, Encoding.Pcm16bit, bufferSize, AudioTrackMode.Stream);
			lock (tracks)
			{
				// The lock also guards lastId. Ids only grow, so a closed id is never handed out
				// again.
				tracks[++lastId] = track;
				return lastId;
			}
		}

		public static void nStart(long id)
		{
			getTrack(id).Play();
		}

		// Blocks while the line's buffer is full: the bytes go at the real-time rate.
		public static int nWrite(long id, sbyte[] b, int off, int len)
		{
			// Returns the bytes written, or a negative Android error code.
			return getTrack(id).Write((byte[])(object)b, off, len);
		}

		// isSource as in MIDIAudioBufferModel: every line here plays, so the line of the id closes either way;
		// an id that names no open line does nothing.
		public static void nClose(long id, bool isSource)
		{
			AudioTrack track;
			lock (tracks)
			{
				if (!tracks.Remove(id, out track))
					return;
			}
			// Stop and Release run outside the lock, so other lines are not held up meanwhile.
			track.Stop();
			track.Release();
		}

		private static AudioTrack getTrack(long id)
		{
			// An unknown or closed id throws KeyNotFoundException.
			lock (tracks)
				return tracks[id];
		}
    }
}
