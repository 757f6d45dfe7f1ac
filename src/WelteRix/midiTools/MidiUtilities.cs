using System;
using System.Collections.Generic;
using WelteRix.midi;
using WelteRix.utilities;


namespace WelteRix.midiTools
{

    public class MidiUtilities
    {
        IOManager ioManager = new IOManager();
		/// <summary>
		/// Rescales every delta to TQN ticks per quarter, then replaces each track with one track
		/// per sounding channel.
		/// </summary>
		public void separateChannels(MIDIFile midiFile)
		{
			// Calculo el factor global del archivo para mantenerlo a una perTicksQuarterNote de 480
			double factor = (double)Constants.TQN / (short)midiFile.getTimeDivisions();
			midiFile.setTimeDivisions(Constants.TQN);


			// Recorro todos los TRACKS para separar los canales en cada uno.
			// El separador genera una nueva lista de tracks (en el caso de que en un mismo tracks
			// haya más de un canal con eventos) que empiezan en una posición especéfica
			for (int pos = 0; pos < midiFile.getTrack().Count; pos++)
			{
				List<MIDITrack> newTracks = separateChannels(midiFile.getTrack()[pos], factor);

				// Borro el track que teníamos antes y lo sustituyo por los que acabo de extraer.
				// Si el track tiene un solo canal, la lista newTracks tiene 1 solo elemento
				// y la uso para sustituir el elemento de la lista.
				// Si en el mismo track hay varios canales, la lista newTracks cambiará el tamaño
				// del track existente antes de ser sustituido
				midiFile.getTrack().RemoveAt(pos);
				// pos then jumps past the inserted tracks so they are not split again.
				midiFile.getTrack().InsertRange(pos, newTracks);

				// El índice de la lista de tracks también debe cambiar de posición, por eso la
				// incremento con el tamaño de la lista newTracks -1 ya que anteriormente la he incrementado
				pos += newTracks.Count - 1;
			}
		}
		// Un archivo MIDI puede tener varios canales en un mismo track, lo que hace es
		// indicar en cada evento el canal que lo va a reproducir.
		// Lo que hacemos es separar los canales de cada track y crear tantos tracks como canales
		// haya en cada track. Esto nos va a permitir hacer una separación lógica entre
		// tracks y a generar la partitura en diferenets particellas.
		// Para poder completar bien los eventos de cada track, hay eventos que tienen anotados
		// su DTIM, que es la diferencia de tiempo entre el evento anterior y él.
		// Cada qüe se crea un nuevo track, debe de sumarse a su DTIM la diferencia de tiempo
		// con el evento anterior, ya que en track distintos, el DTIM es individual.
		private List<MIDITrack> separateChannels(MIDITrack midiTrack, double factor)
		{
			// Creo una lista para colocar los nuevos tracks que voy a crear.
			List<MIDITrack> returnTracks = new List<MIDITrack>();

			// Recorro los eventos para obtener los distintos canales que tengo, ya que hay
			// eventos que no tienen canal.
			List<int> channels = getMidiChannels(midiTrack);
			// Guardo el tiempo acumulado que me he ido encontrando en cada track porque estoy
			// partiendo el track en varios, me va a permitir reconstruir la lista de eventos
			// y guardar en el campo DTIM de cada evento el tiempo acumulado desde el último.
			// Con esto ya lo tendré todo colocado correctamente.
			double[] acumulatedTime = new double[channels.Count];

			// Añado tantos tracks como canales tenga y los inicializo para poder trabajar sin
			// problemas.
			for (int pos = 0; pos < channels.Count; pos++)
			{
				returnTracks.Add(new MIDITrack());
				returnTracks[pos].setEvent(new List<MIDIEvent>());
				acumulatedTime[pos] = 0;
			}

			int metaControlChange = 0;
			// Recorro todos los eventos para poder separarlos.
			for (int pos = 0; pos < midiTrack.getEvent().Count; pos++)
			{
				MIDIEvent midiEvent = midiTrack.getEvent()[pos];
				// Incremento el tiempo acumulado multiplicándolo por el factor, para mantener
				// la relación de proporción entre esas notas que vienen de valores sin cuantizar.
				double DTIMTime = midiEvent.getDeltaTime() * factor;

				// Obtengo el canal del evento. Si es un evento sin canal, lo inicializo a -1.
				int MIDIChannel = -1;
				if (MIDIConstants.isChannelEvent((byte)midiEvent.getEvent()))
				{
					MIDIEventChannel midiEventChannel = (MIDIEventChannel)midiEvent;
					MIDIChannel = midiEventChannel.getMidiChannel();
				}
				int metaControlChangeIn = 0;
				if (MIDIConstants.isMetaEvent((byte)midiEvent.getEvent()))
				{
					MIDIEventMeta midiMetaEvent = (MIDIEventMeta)midiEvent;
					if (midiMetaEvent.getType() == (int)MIDIEventMeta.metaEventTypes.INSTRUMENT_NAME)
					{
						// Channel-less events go to the track chosen by the count of instrument
						// names: the first and second names go to track 0, the third to track 1.
						// Every other channel-less event goes to track 0.
						metaControlChangeIn = metaControlChange - 1;
						if (metaControlChangeIn < 0) metaControlChangeIn = 0;
						metaControlChange++;
					}
				}
				// Recorro todos los tracks creados para ver a cuál lo tengo que añadir. Además
				// debo de colocar en cada uno de los tracks creados, el DTIM acumulado en todos
				// ellos.
				for (int suspos = 0; suspos < returnTracks.Count; suspos++)
				{
					// Every new track accumulates every event's delta, so each keeps correct
					// timing across events it does not receive.
					acumulatedTime[suspos] += DTIMTime;

					// Los eventos sin canal los coloco en el track indicado por el contador de
					// metaeventos. Los eventos que SI tengan canal, sólo los coloco en aquel
					// track que hace referencia a ese canal.
					if (channels[suspos] == MIDIChannel || (MIDIChannel == -1 && metaControlChangeIn == suspos))
					{
						// Only the whole ticks are written, and the fraction carries to that
						// track's next event. Scaled deltas 1.5 and 1.5 become 1 and 2.
						midiEvent.setDeltaTime((long)acumulatedTime[suspos]);
						returnTracks[suspos].getEvent().Add(midiEvent);
						acumulatedTime[suspos] = acumulatedTime[suspos] - (long)acumulatedTime[suspos];
					}
				}
			}

			return returnTracks;
		}

		// Se busca la lista de canales que tiene el track
		private List<int> getMidiChannels(MIDITrack midiTrack)
		{
			List<int> returnChannels = new List<int>();
			// Lista que indica, para cada canal, si tiene algún NOTE_ON
			List<bool> sound = new List<bool>();

			// Miro los canales que tengo.
			for (int pos = 0; pos < midiTrack.getEvent().Count; pos++)
			{
				if (MIDIConstants.isChannelEvent((byte)midiTrack.getEvent()[pos].getEvent()))
				{
					MIDIEventChannel midiEventChannel = (MIDIEventChannel)midiTrack.getEvent()[pos];
					int indexChannel = returnChannels.IndexOf(midiEventChannel.getMidiChannel());
					if (indexChannel == -1)
					{
						returnChannels.Add(midiEventChannel.getMidiChannel());
						sound.Add(false);
						indexChannel = sound.Count - 1;
					}
					// Si el canal tiene una NOTE_ON, lo pongo en la lista de sonoros
					if (midiEventChannel.getMidiEvent() == (byte)MIDITrack.MidiEvents.NOTE_ON)
						sound[indexChannel] = true;
				}
			}

			// pos is decremented after a removal so the shifted entry is still checked.
			for (int pos = 0; pos < sound.Count; pos++)
			{
				// si el canal no es sonoro no lo tendré en cuenta.
				if (!sound[pos])
				{
					sound.RemoveAt(pos);
					returnChannels.RemoveAt(pos);
					pos--;
				}
			}

			// -2 equals no event channel, so such a track receives only the channel-less events
			// routed to index 0.
			if (returnChannels.Count == 0) returnChannels.Add(-2);

			return returnChannels;
		}

		public void calculateEventDurations(List<MIDIEvent> events)
		{
			// Expects absolute times in deltaTime and turns them into deltas in place. A program
			// change at an already reached time is moved in front of the first event at that time
			// and takes over its delta, so the instrument is set before the notes. Several program
			// changes at that time keep their order.
			events.Sort();
			long lastTime=0;
			int lastTimeEvent = 0;
			for (int i = 0; i < events.Count; i++)
			{	
				MIDIEvent actualEvent = events[i];
				long actualTime = actualEvent.getDeltaTime();
				actualEvent.setDeltaTime(actualTime - lastTime);
				if (actualTime > lastTime)
				{
					lastTimeEvent = i;
					lastTime = actualTime;
				}
				else if(MIDIConstants.isChannelEvent((byte)actualEvent.getEvent()))
				{
					MIDIEventChannel MECActEvent = (MIDIEventChannel)actualEvent;
					if (MECActEvent.getMidiEvent() == (byte)MIDIEventChannel.MidiControlMessages.PROGRAM_CHANGE)
					{
							actualEvent.setDeltaTime(events[lastTimeEvent].getDeltaTime());
							events[lastTimeEvent].setDeltaTime(0);
							events.RemoveAt(i);
							events.Insert(lastTimeEvent++, actualEvent);
					}
				}
			}
		}

		public int getTicksPerQuarteNote(String tempo,FramesPerSecond frames)
		{			
			// Ticks per minute divided by BPM. At 25 frames of 40 ticks, 60000 ticks a minute at
			// 120 BPM gives 500.
			double frameTicks = frames.getTicksPerFrame() * frames.getFrameRate() * 60;
			double bpm = getBPMFromMidiTempo(tempo);
			return (int)((frameTicks / bpm));
		}
		public int getBPMFromMidiTempo(string tempo)
		{			
			// Integer division: a tempo of 500000 µs per quarter gives 120.
			return 60000000 / StrTempoToIntTempo(tempo);

		}
		public int StrTempoToIntTempo(String tempo)
		{
			// Each char holds one byte of a 3-byte big-endian tempo; the byte cast drops anything
			// above 255. Bytes 0x07 0xA1 0x20 give 500000.
			char[] tempoPart = tempo.ToCharArray();
			return MIDIConstants.getPositiveByteValue((byte)tempoPart[0]) * 256 * 256 + MIDIConstants.getPositiveByteValue((byte)tempoPart[1]) * 256 + MIDIConstants.getPositiveByteValue((byte)tempoPart[2]);
		}

		public string getMidiTempoFromBPM(int BPM)
		{
			return IntTempoToStringTempo(60000000 / BPM);
		}
		public string IntTempoToStringTempo(int tempo)
		{
			string result = "";
			for (int i = 0; i < 3; i++)
			{
				// The low byte is prepended each pass, giving big-endian order. Bits above 24 are
				// lost.
				result = ((char)(byte)(tempo % 256)) + result;
				tempo /= 256;
			}
			return result;
		}

		public long convertDeltaTimeToMiliSeconds(double deltaTime, int TQN, int tempo)
		{
			// Here tempo is in BPM. 480 ticks at TQN 480 and 120 BPM give 500 ms; fractions round
			// up.
			return (long)Math.Ceiling((60000.0 * deltaTime) / (TQN * tempo));
		}
		public long convertMiliSecondsToDeltaTime(long timeInMiliseconds, int TQN, int tempo)
		{
			// The inverse truncates: 500 ms at TQN 480 and 120 BPM gives 480 ticks.
			return (timeInMiliseconds * TQN * tempo) / 60000;
		}

		/// <summary>
		/// Values are cast to byte without a range check; MIDI data bytes must stay within 0 to
		/// 127.
		/// </summary>
		public MIDIEventChannel createBankSelectEvent(int bank, int channel)
		{
			MIDIEventChannel MEC = new MIDIEventChannel();
			MEC.setDeltaTime(0);
			MEC.setEvent((byte)MIDITrack.MidiOTRControlMessages.CONTROL_CHANGE);
			MEC.setMidiChannel((byte)channel);
			MEC.setParameter1(MIDIConstants.MSBBankSelect);
			MEC.setParameter2((byte)bank);
			return MEC;
		}
		public MIDIEventChannel createPanEvent(int pan, int channel)
		{
			MIDIEventChannel MEC = new MIDIEventChannel();
			MEC.setDeltaTime(0);
			MEC.setEvent((byte)MIDITrack.MidiOTRControlMessages.CONTROL_CHANGE);
			MEC.setMidiChannel((byte)channel);
			MEC.setParameter1(MIDIConstants.MSBPan);
			MEC.setParameter2((byte)pan);
			return MEC;
		}
		public MIDIEventChannel createVolumeEvent(int volume, int channel)
		{
			MIDIEventChannel MEC = new MIDIEventChannel();
			MEC.setDeltaTime(0);
			MEC.setEvent((byte)MIDITrack.MidiOTRControlMessages.CONTROL_CHANGE);
			MEC.setMidiChannel((byte)channel);
			MEC.setParameter1(MIDIConstants.MSBChangeVolume);
			MEC.setParameter2((byte)volume);
			return MEC;
		}
		public MIDIEventMeta createTrackNameEvent(String name)
		{
			MIDIEventMeta MME = new MIDIEventMeta();
			MME.setDeltaTime(0);
			MME.setType((int)MIDIEventMeta.metaEventTypes.TRACK_NAME);
			MME.setData(name);
			return MME;
		}
		public MIDIEventMeta createCopyrightEvent(String name)
		{
			MIDIEventMeta MME = new MIDIEventMeta();
			MME.setDeltaTime(0);
			MME.setType((int)MIDIEventMeta.metaEventTypes.COPYRIGHT);
			MME.setData(name);
			return MME;
		}
		public MIDIEventMeta createLyricsEvent(String lyrics)
		{
			MIDIEventMeta MME = new MIDIEventMeta();
			MME.setDeltaTime(0);
			MME.setType((int)MIDIEventMeta.metaEventTypes.LYRICS);
			MME.setData(lyrics);
			return MME;
		}
	}
}
