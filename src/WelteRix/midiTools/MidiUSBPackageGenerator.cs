using System;
using System.Collections.Generic;
using System.Linq;
using WelteRix.midi;

namespace WelteRix.midiTools
{
	// Genera los paquetes USB-MIDI de un archivo MIDI: cada evento de canal con los milisegundos a esperar
	// antes de enviarlo y sus bytes como paquete de evento USB-MIDI (cable y codigo, luego el mensaje MIDI)
	public class MidiUSBPackageGenerator
	{
		private const int CABLE = 0;
		private const int DEFAULT_TEMPO = 500000;
		private MidiUtilities midiUtilities = new MidiUtilities();

		public List<MIDIPackage> generateMidiPackages(MIDIFile midiFile)
		{
			// Taken as ticks per quarter note; the tick-to-microsecond step below relies on that.
			int division = (short)midiFile.getTimeDivisions();
			// eventos de todos los tracks con su tiempo absoluto en ticks, ordenados en el tiempo
			List<KeyValuePair<long, MIDIEvent>> events = new List<KeyValuePair<long, MIDIEvent>>();
			foreach (MIDITrack track in midiFile.getTrack())
			{
				long ticks = 0;
				foreach (MIDIEvent midiEvent in track.getEvent())
				{
					// Delta times are per track, so each track's ticks are summed to absolute
					// ticks before the tracks are merged.
					ticks += midiEvent.getDeltaTime();
					events.Add(new KeyValuePair<long, MIDIEvent>(ticks, midiEvent));
				}
			}

			List<MIDIPackage> packages = new List<MIDIPackage>();
			int tempo = DEFAULT_TEMPO;
			long lastTicks = 0;
			double microseconds = 0;
			long lastPackageTime = 0;
			// OrderBy is stable: events at the same tick keep track order, then their order within
			// the track.
			foreach (KeyValuePair<long, MIDIEvent> timedEvent in events.OrderBy(e => e.Key))
			{
				// Each interval uses the tempo in force before it. At 500000 µs per quarter and a
				// division of 480, 240 ticks = 250000 µs = 250 ms.
				microseconds += (double)(timedEvent.Key - lastTicks) * tempo / division;
				lastTicks = timedEvent.Key;
				MIDIEvent midiEvent = timedEvent.Value;
				if (MIDIConstants.isMetaEvent((byte)midiEvent.getEvent()))
				{
					MIDIEventMeta meta = (MIDIEventMeta)midiEvent;
					if (meta.getType() == MIDIConstants.MetaEventSetTempo && meta.getData() != null && meta.getData().Length >= 3)
					{
						tempo = midiUtilities.StrTempoToIntTempo(meta.getData());
					}
				}
				else if (MIDIConstants.isChannelEvent((byte)midiEvent.getEvent()))
				{
					// Waits are differences of rounded absolute times, so rounding never
					// accumulates. Events 0.4 ms apart give times 0, 1, 1, 2 and waits 0, 1, 0, 1.
					long time = (long)Math.Round(microseconds / 1000);
					packages.Add(createPackage(time - lastPackageTime, (MIDIEventChannel)midiEvent));
					lastPackageTime = time;
				}
			}
			return packages;
		}

		public MIDIEventChannel convertMIDIPackageToMIDIEvent(MIDIPackage package)
		{
			byte[] data = package.getData();
			byte status = data[1];
			byte? parameter2 = null;
			// Program change and channel aftertouch carry a single data byte, so byte 3 is ignored
			// for them.
			if ((status & 0xf0) != MIDIConstants.ChannelEventProgramChange && (status & 0xf0) != MIDIConstants.ChannelEventChannelAftertouch)
			{
				parameter2 = data[3];
			}
			MIDIEventChannel midiEvent = new MIDIEventChannel((byte)(status & 0xf0), (byte)(status & 0x0f), data[2], parameter2);
			// la espera del paquete ya se ha hecho: el evento suena ya
			midiEvent.setDeltaTime(0);
			return midiEvent;
		}

		// paquetes de "all notes off" para los 16 canales
		public List<MIDIPackage> crearPaquetesSilenciaNotas()
		{
			List<MIDIPackage> packages = new List<MIDIPackage>();
			for (byte channel = 0; channel < 16; channel++)
			{
				packages.Add(createPackage(0, new MIDIEventChannel((byte)MIDITrack.MidiOTRControlMessages.CONTROL_CHANGE, channel, MIDIConstants.MidiControllerAllNotesOff, (byte)0)));
			}
			return packages;
		}

		private MIDIPackage createPackage(long waitMiliseconds, MIDIEventChannel midiEvent)
		{
			// For channel messages the code index is the status high nibble: a note-on with status
			// 0x92 gets header 0x09. A missing parameter is sent as 0.
			byte status = (byte)midiEvent.getEvent();
			MIDIPackage package = new MIDIPackage();
			package.setDeltaTime(waitMiliseconds);
			// cabecera: numero de cable y codigo de indice (el tipo de mensaje de canal)
			package.setData(new byte[] { (byte)((CABLE << 4) | (status >> 4)), status, midiEvent.getParameter1() ?? 0, midiEvent.getParameter2() ?? 0 });
			return package;
		}
	}
}
