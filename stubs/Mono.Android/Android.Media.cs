// Stand-in for Mono.Android (Xamarin.Android): Android.Media — AudioTrack, which takes PCM at the real-time
// rate of its format and writes it to the WAV file of WELTERIX_AUDIO_OUT, and a MediaPlayer for MIDI files.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Android.Media
{
    public enum Stream { Music = 3 }

    public enum ChannelOut { Mono = 4, Stereo = 12 }

    public enum Encoding { Pcm16bit = 2, PcmFloat = 4 }

    public enum AudioTrackMode { Static = 0, Stream = 1 }

    public class AudioTrack : Java.Lang.Object
    {
        const int ERROR_BAD_VALUE = -2;
        const int ERROR_INVALID_OPERATION = -3;

        internal readonly int sampleRate;
        internal readonly int channels;
        internal readonly Encoding encoding;
        readonly double bufferSeconds;
        readonly Stopwatch clock = Stopwatch.StartNew();
        double queueEnd; // clock time (s) at which what was written so far has been played
        bool released;

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
        {
            // streamType and mode go unused, so a Static track is streamed like any other.
            if (GetMinBufferSize(sampleRateInHz, channelConfig, audioFormat) < 0 || bufferSizeInBytes <= 0)
                throw new ArgumentException("Invalid audio format or buffer size");
            sampleRate = sampleRateInHz;
            channels = channelConfig == ChannelOut.Stereo ? 2 : 1;
            encoding = audioFormat;
            bufferSeconds = (double)bufferSizeInBytes / FrameBytes / sampleRate;
        }

        internal int FrameBytes => channels * (encoding == Encoding.PcmFloat ? 4 : 2);

        /// <summary>
        /// Written sound plays out here whether or not Play was called. On Android a track that is
        /// not yet playing holds it, and Write blocks once the buffer is full.
        /// </summary>
        public void Play()
        {
            lock (clock)
                queueEnd = Math.Max(queueEnd, clock.Elapsed.TotalSeconds);
        }

        // Takes the bytes into the WAV and blocks until no more than a buffer's worth is left to play.
        public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            if (released)
                return ERROR_INVALID_OPERATION;
            WavOut.append(this, audioData, offsetInBytes, sizeInBytes);
            double wait;
            lock (clock) {
                double now = clock.Elapsed.TotalSeconds;
                queueEnd = Math.Max(queueEnd, now) + (double)sizeInBytes / FrameBytes / sampleRate;
                wait = queueEnd - bufferSeconds - now;
            }
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            return sizeInBytes;
        }

        // what was written plays out; the WAV is complete
        public void Stop()
        {
            WavOut.release(this);
        }

        // drops what is waiting to be played
        public void Flush()
        {
            // Bytes already written stay in the WAV. This also acts on a playing track, where
            // Android flushes only a stopped or paused one.
            lock (clock)
                queueEnd = clock.Elapsed.TotalSeconds;
        }

        public void Release()
        {
            Stop();
            released = true;
        }

        // 20 ms of sound in the format, or ERROR_BAD_VALUE
        public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat)
        {
            if (sampleRateInHz < 4000 || sampleRateInHz > 192000 || !Enum.IsDefined(channelConfig) || !Enum.IsDefined(audioFormat))
                return ERROR_BAD_VALUE;
            return sampleRateInHz / 50 * (channelConfig == ChannelOut.Stereo ? 2 : 1) * (audioFormat == Encoding.PcmFloat ? 4 : 2);
        }
    }

    // The WAV file of WELTERIX_AUDIO_OUT, the device's speaker: tracks that sound at the same time are mixed.
    // A track writes on from where it last wrote, adding to what other tracks wrote there; a track that starts
    // (or starts again after Stop) writes from the end of the file. The file begins anew when WELTERIX_AUDIO_OUT
    // names another file, when the file is gone, or when a track of another format writes. The header's sizes
    // are kept right after every write.
    static class WavOut
    {
        static readonly object writing = new object();
        static FileStream file;
        static string path;
        static (int, int, Encoding) format;
        static long dataBytes;
        static readonly System.Collections.Generic.Dictionary<AudioTrack, long> cursors = new System.Collections.Generic.Dictionary<AudioTrack, long>();

        internal static void append(AudioTrack track, byte[] data, int offset, int count)
        {
            lock (writing) {
                string wanted = Environment.GetEnvironmentVariable("WELTERIX_AUDIO_OUT");
                if (string.IsNullOrEmpty(wanted))
                    return;
                if (file == null || wanted != path || !File.Exists(wanted) || format != (track.sampleRate, track.channels, track.encoding))
                    begin(wanted, track);
                if (!cursors.TryGetValue(track, out long cursor))
                    cursor = dataBytes;
                int overlap = (int)Math.Max(0, Math.Min(count, dataBytes - cursor));
                byte[] mixed = new byte[count];
                file.Seek(44 + cursor, SeekOrigin.Begin);
                file.ReadExactly(mixed, 0, overlap);
                for (int i = 0; i + 1 < count; i += track.encoding == Encoding.PcmFloat ? 4 : 2)
                    mix(mixed, data, offset, i, track.encoding);
                file.Seek(44 + cursor, SeekOrigin.Begin);
                file.Write(mixed, 0, count);
                cursors[track] = cursor + count;
                dataBytes = Math.Max(dataBytes, cursor + count);
                writeInt(4, 36 + dataBytes);
                writeInt(40, dataBytes);
                file.Flush();
            }
        }

        // adds the sample at i of the data to the one in mixed, clipped
        static void mix(byte[] mixed, byte[] data, int offset, int i, Encoding encoding)
        {
            if (encoding == Encoding.PcmFloat) {
                float sum = BitConverter.ToSingle(mixed, i) + BitConverter.ToSingle(data, offset + i);
                BitConverter.GetBytes(Math.Clamp(sum, -1f, 1f)).CopyTo(mixed, i);
            } else {
                int sum = BitConverter.ToInt16(mixed, i) + BitConverter.ToInt16(data, offset + i);
                BitConverter.GetBytes((short)Math.Clamp(sum, short.MinValue, short.MaxValue)).CopyTo(mixed, i);
            }
        }

        internal static void release(AudioTrack track)
        {
            lock (writing)
                cursors.Remove(track);
        }

        static void begin(string wanted, AudioTrack track)
        {
            file?.Dispose();
            path = wanted;
            format = (track.sampleRate, track.channels, track.encoding);
            dataBytes = 0;
            cursors.Clear();
            file = new FileStream(wanted, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            BinaryWriter header = new BinaryWriter(file);
            header.Write("RIFF".ToCharArray());
            header.Write(36);
            header.Write("WAVEfmt ".ToCharArray());
            header.Write(16);
            header.Write((short)(track.encoding == Encoding.PcmFloat ? 3 : 1));
            header.Write((short)track.channels);
            header.Write(track.sampleRate);
            header.Write(track.sampleRate * track.FrameBytes);
            header.Write((short)track.FrameBytes);
            header.Write((short)(track.FrameBytes / track.channels * 8));
            header.Write("data".ToCharArray());
            header.Write(0);
            header.Flush();
        }

        static void writeInt(long position, long value)
        {
            file.Seek(position, SeekOrigin.Begin);
            file.Write(BitConverter.GetBytes((int)Math.Min(value, int.MaxValue)), 0, 4);
        }
    }

    // Plays a MIDI file in time without sounding it: playing from Start until its length has passed or Stop.
    public class MediaPlayer : Java.Lang.Object
    {
        string source;
        TimeSpan length;
        readonly Stopwatch clock = new Stopwatch();
        int startPosition;

        public void SetDataSource(Java.IO.FileDescriptor fd)
        {
            source = fd.path;
        }

        public void Prepare()
        {
            try {
                length = new MeltySynth.MidiFile(source).Length;
            } catch (Exception e) when (!(e is Java.Lang.Throwable)) {
                throw new Java.IO.IOException("Prepare failed: " + e.Message);
            }
        }

        public void SeekTo(int msec)
        {
            startPosition = msec;
            if (clock.IsRunning)
                clock.Restart();
            else
                clock.Reset();
        }

        public void Start()
        {
            clock.Start();
        }

        public void Stop()
        {
            startPosition = CurrentPosition;
            clock.Reset();
        }

        // the player is done with: it plays no more
        public void Release()
        {
            clock.Reset();
        }

        public bool IsPlaying => clock.IsRunning && startPosition + clock.Elapsed.TotalMilliseconds < length.TotalMilliseconds;

        public int CurrentPosition => (int)Math.Min(startPosition + clock.Elapsed.TotalMilliseconds, length.TotalMilliseconds);
    }
}
