/*
 * Supplies fixed answers to the static queries of an audio line backend: a format list, device
 * counts and descriptions, a buffer size and capability flags. Reads, positions and availability
 * report zero, and flushing, servicing and setting the byte position do nothing.
 */
using com.sun.media.sound;
using java.util.logging;
using javax.sound.sampled;
using streams;
using System;
using System.Collections.Generic;

namespace WelteRix.softSynth.sound
{
    public class MIDIAudioBufferModel
    {
        /// <summary>
        /// Empties the caller's list and adds four little-endian PCM formats: 8-bit unsigned and
        /// 16-bit signed, first mono and then stereo, with frame sizes of 1, 2, 2 and 4 bytes. The
        /// -1 sample and frame rates are the javax.sound value for not specified.
        /// </summary>
        public static void nGetFormats(int mixerIndex, int deviceID, bool isSource, List<object > formats)
		{
			while (formats.Count > 0)
				formats.RemoveAt(0);
			AudioFormat f11 = new AudioFormat(new AudioFormat_Encoding("PCM_UNSIGNED"), -1F, 8, 1, 1, -1F, false);
			AudioFormat f12 = new AudioFormat(new AudioFormat_Encoding("PCM_SIGNED"), -1F, 16, 1, 2, -1F, false);
			AudioFormat f21 = new AudioFormat(new AudioFormat_Encoding("PCM_UNSIGNED"), -1F, 8, 2, 2, -1F, false);
			AudioFormat f22 = new AudioFormat(new AudioFormat_Encoding("PCM_SIGNED"), -1F, 16, 2, 4, -1F, false);
			
			formats.Add(f11);
			formats.Add(f12);
			formats.Add(f21);
			formats.Add(f22);

		}

		public static int nRead(long id, sbyte[] b, int off, int len, int conversionSize)
		{
			return 0;
		}

		/// <summary>
		/// A fixed size, the same for any id and direction.
		/// </summary>
		public static int nGetBufferSize(long id, bool isSource)
		{
			return 21168;
		}

		public static bool nIsStillDraining(long id, bool isSource)
		{
			return false;
		}

		public static void nFlush(long id, bool isSource)
		{
		}

		public static int nAvailable(long id, bool isSource)
		{
			return 0;
		}

		public static long nGetBytePosition(long id, bool isSource, long javaPos)
		{
			return 0;
		}

		public static void nSetBytePosition(long id, bool isSource, long pos)
		{
		}

		/// <summary>
		/// Always reports that servicing is needed, while nService does nothing.
		/// </summary>
		public static bool nRequiresServicing(long id, bool isSource)
		{
			return true;
		}

		public static void nService(long id, bool isSource)
		{
		}

		/// <summary>
		/// Reports four devices, while nNewDirectAudioDeviceInfo ignores the index and returns the
		/// same description for each of them.
		/// </summary>
		public static int nGetNumDevices()
		{

			return 4;
		}

		public static DirectAudioDeviceInfo nNewDirectAudioDeviceInfo(int deviceIndex)
		{
			return new DirectAudioDeviceInfo(0,0,-1, "Primary Sound Driver", "Unknown Vendor", "Direct Audio Device: DirectSound Playback", "Unknown Version");
		}


		public static bool isBigEndian()
		{
			return false;
		}

		public static bool isSigned8()
		{
			return false;
		}

		public static void loadLibraries()
		{

		}

		public static bool isMidiIOEnabled()
		{
			return false;
		}

		public static bool isPortsEnabled()
		{
			return true;
		}

		public static bool isDirectAudioEnabled()
		{
			return true;
		}

		public static bool isFeatureLibLoaded(int feature)
		{
			return false;
		}

		public static bool nIsBigEndian()
		{
			return false;
		}

		public static bool nIsSigned8()
		{
			return false;
		}

		public static string nGetExtraLibraries()
		{
			return "";
		}

		public static int nGetLibraryForFeature(int feature)
		{
			return 0;
		}

		public static void readProperties()
		{
		}
		

		/// <summary>
		/// Returns 0, unlike nGetNumDevices, which returns 4.
		/// </summary>
		public static  int nGetNumDevices0()
		{
			return 0;
		}
		

		public static PortMixerInfo nNewPortMixerInfo(int mixerIndex)
		{
			return new PortMixerInfo(0, "Port Speakers (Realtek High Definiti", "Unknown Vendor", "Port Mixer", "10.0");
		}
		


	}
}
