using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelteRix.midi;
using WelteRix.sf2;
using WelteRix.softSynth;
using WelteRix.utilities;
using WelteRix.environmentModels;
using WelteRix.xamarinFormsDrawingSkia;
using WelteRix.Droid;
using Xamarin.Forms;

namespace WelteRix.midiTools
{
    /// <summary>
    /// Reproduce la partitura desde la posicion actual por la salida elegida (SoftSynth, fluidsynth o USB),
    /// con el metronomo y el loop, y lleva la posicion que sigue el cursor.
    /// La posicion es en divisiones (480 por negra) de la reproduccion: los compases en orden de reproduccion,
    /// como los coloca MusicXMLMidiConversor.
    /// </summary>
    public class MidiPlayer
    {
        private ScoreUI scoreUI;
        private SoftSynth softSynth;
        private MidiPlayerFluidsynth midiPlayerFluidsynth;
        private MidiUsbPlayer midiUsbPlayer;
        private MidiPlayerModel player;
        private FileManagerPlatform fileManagerPlatform = new FileManagerPlatform();
        private SF2 sf2 = new SF2();
        private readonly object lockPlay = new object();

        private MidiMetronome midiMetronome;
        private List<double> dursMeasures = new List<double>();
        private List<int> playOrder = new List<int>();
        private bool metronomeStart;
        private bool metronomeTrack;
        private int metronomeMeasure;
        private int volumeMetronome = 127;
        private byte beatNote = MIDIConstants.metronomeBeat;

        private double currentPos;
        private long startPos;
        private long endPos;
        private long countIn;
        private bool playing;
        private bool started;
        private int playId;

        private bool loop;
        // una vuelta del loop dura hasta el final de su ultimo compas (ms), aunque acabe en silencio
        private double loopTime;
        private List<double[]> loopTempoMap;
        private int loopDivisions;
        private double roundTime;
        private System.Diagnostics.Stopwatch roundClock = new System.Diagnostics.Stopwatch();
        private MIDIFile midiToPlay;
        private List<List<long>> absoluteTimes;

        public MidiPlayer(ScoreUI scoreUI, SoftSynth softSynth)
        {
            this.scoreUI = scoreUI;
            this.softSynth = softSynth;
            softSynth.setMidiPlayer(this);
        }

        public void setMetronomeData(List<time> times, List<int> measureNumberTimes, List<double> dursMeasures, List<int> playOrder)
        {
            this.dursMeasures = dursMeasures;
            this.playOrder = playOrder;
            midiMetronome = new MidiMetronome(times, measureNumberTimes, dursMeasures, playOrder);
            midiMetronome.setBeatNote(beatNote);
        }

        public void setMetronomeConfig(bool metronomeStart, bool metronomeTrack, int metronomeMeasure)
        {
            this.metronomeStart = metronomeStart;
            this.metronomeTrack = metronomeTrack;
            this.metronomeMeasure = metronomeMeasure;
        }

        public void setVolumeMetronome(int volumeMetronome)
        {
            this.volumeMetronome = volumeMetronome;
        }

        public void setBeatNote(byte beatNote)
        {
            this.beatNote = beatNote;
            if (midiMetronome != null)
            {
                midiMetronome.setBeatNote(beatNote);
            }
        }

        /// <summary>
        /// Reproduce el midi desde la posicion actual (o desde el principio).
        /// </summary>
        public void playMidi(MIDIFile midiFile, bool fromCurrentPosition, int outputMode, scorepartwise score)
        {
            // currentPos can be fractional because getCurrentPosition interpolates it, so it is
            // rounded to whole ticks for slicing the tracks.
            long from = fromCurrentPosition ? (long)Math.Round(currentPos) : 0;
            play(midiFile, from, -1, metronomeMeasure, outputMode, score, false);
        }

        /// <summary>
        /// Reproduce una y otra vez los compases de loopStart a loopEnd hasta que se pare.
        /// </summary>
        public void playLoop(MIDIFile midiFile, int loopStart, int loopEnd, List<double> dursMeasures, int divisions, List<direction> tempos, List<int> playOrder, int outputMode, scorepartwise score)
        {
            // from is where the first occurrence of loopStart starts in playback order, and to is
            // where the first loopEnd at or after it ends. Example: dursMeasures {1920, 1920,
            // 1440}, playOrder {0, 1, 0, 1, 2}, loopStart 1, loopEnd 2 gives from 1920 and to
            // 9120. If loopStart is never found, from stays -1 and the loop starts at 0. If
            // loopEnd is not found, to stays -1, loopTime is 0 and the loop runs to the end of the
            // midi.
            long from = -1;
            long to = -1;
            long measureStart = 0;
            foreach (int m in playOrder)
            {
                // Entries in playOrder past the known measures end the walk, as in every other
                // walk over playOrder here.
                if (m >= dursMeasures.Count)
                    break;
                if (from < 0 && m == loopStart)
                    from = measureStart;
                measureStart += (long)dursMeasures[m];
                if (from >= 0 && m == loopEnd)
                {
                    to = measureStart;
                    break;
                }
            }
            loopDivisions = divisions;
            loopTempoMap = getTempoMap(tempos, playOrder, dursMeasures, score.playSpeed);
            // loopTime is the length of one round in ms at the tempos of the score.
            loopTime = to < 0 ? 0 : getTimeFromTicks(to, loopTempoMap, divisions) - getTimeFromTicks(Math.Max(from, 0), loopTempoMap, divisions);
            play(midiFile, Math.Max(from, 0), to, loopStart, outputMode, score, true);
        }

        private void play(MIDIFile midiFile, long from, long to, int measure, int outputMode, scorepartwise score, bool loop)
        {
            lock (lockPlay)
            {
                // The lock is reentrant, so stopping here is fine. It also bumps playId, which
                // makes the previous watcher exit without calling onComplete.
                stopPlayBack();
                if (metronomeTrack && midiMetronome != null)
                {
                    // The metronome track is appended to midiFile itself, so absoluteTimes and end
                    // below include it.
                    midiFile.getTrack().Add(midiMetronome.getTrackMetronome(volumeMetronome));
                }
                midiToPlay = midiFile;
                // absoluteTimes[i][j] is the absolute tick of event j of track i. Later slices
                // must read times from here, because startPlayer overwrites the events' own delta
                // times.
                absoluteTimes = new List<List<long>>();
                long end = 0;
                foreach (MIDITrack track in midiFile.getTrack())
                {
                    List<long> times = new List<long>();
                    long time = 0;
                    foreach (MIDIEvent midiEvent in track.getEvent())
                    {
                        time += midiEvent.getDeltaTime();
                        times.Add(time);
                    }
                    end = Math.Max(end, time);
                    absoluteTimes.Add(times);
                }
                MIDITrack countInTrack = null;
                if (metronomeStart && midiMetronome != null)
                {
                    // The count-in plays the measure at the score position where playback starts.
                    countInTrack = midiMetronome.getStartMetronome(measure, volumeMetronome, getScorePosition(from, playOrder, dursMeasures)).getTrack()[0];
                }

                player = getPlayer(outputMode);
                player.setScorePartWise(score);
                this.loop = loop;
                startPos = from;
                endPos = to < 0 ? end : to;
                currentPos = from;
                playing = true;
                startPlayer(countInTrack);
                // Only the watcher holding the current id keeps running. Older ones see a
                // different playId and return.
                int id = ++playId;
                Task.Run(() => watchPlayback(id));
            }
        }

        /// <summary>
        /// Da al reproductor el midi que empieza en startPos (con la cuenta antes) y acaba en endPos.
        /// Los eventos anteriores que no son notas (programa, controles, tempo) se quedan al principio.
        /// </summary>
        private void startPlayer(MIDITrack countInTrack)
        {
            // countIn is the total length of the count-in track in ticks. Every other track is
            // shifted by it, so the music starts after the count. It is 0 on loop restarts, which
            // have no count-in.
            countIn = 0;
            MIDIFile midiFile = new MIDIFile();
            midiFile.setTimeDivisions(midiToPlay.getTimeDivisions());
            midiFile.setTrack(new List<MIDITrack>());
            if (countInTrack != null)
            {
                foreach (MIDIEvent midiEvent in countInTrack.getEvent())
                {
                    countIn += midiEvent.getDeltaTime();
                }
                midiFile.getTrack().Add(countInTrack);
            }
            for (int i = 0; i < midiToPlay.getTrack().Count; i++)
            {
                List<MIDIEvent> state = new List<MIDIEvent>();
                List<MIDIEvent> played = new List<MIDIEvent>();
                long lastTime = 0;
                List<MIDIEvent> events = midiToPlay.getTrack()[i].getEvent();
                // Both bounds are checked, so a track whose event list no longer matches
                // absoluteTimes cannot index past either.
                for (int j = 0; j < events.Count && j < absoluteTimes[i].Count; j++)
                {
                    long time = absoluteTimes[i][j];
                    // la vuelta acaba en endPos: alli solo se apagan las notas que suenan hasta el final
                    if (loop && (time > endPos || time == endPos && !(isNoteEvent(events[j]) && ((MIDIEventChannel)events[j]).getMidiEvent() == MIDIConstants.ChannelEventNoteOff)))
                        break;
                    // Programs, controllers and tempo up to startPos are moved to time 0 so they
                    // are in effect when playback starts. Notes before startPos are dropped.
                    if (time <= startPos && !isNoteEvent(events[j]))
                    {
                        events[j].setDeltaTime(0);
                        state.Add(events[j]);
                    }
                    else if (time >= startPos)
                    {
                        // Deltas are relative to the previous kept event. Example: with startPos
                        // 1920 and countIn 1920, an event at 2400 after none kept gets 2400, and
                        // the next at 2880 gets 480.
                        events[j].setDeltaTime(time - startPos + countIn - lastTime);
                        lastTime = time - startPos + countIn;
                        played.Add(events[j]);
                    }
                }
                // The zero-delta state events go first so they come before any played event.
                state.AddRange(played);
                MIDITrack track = new MIDITrack();
                track.setEvent(state);
                midiFile.getTrack().Add(track);
            }
            started = false;
            if (loop)
                roundTime = loopTime + countIn * getTempoAt(startPos, loopTempoMap) / (1000d * loopDivisions);
            // The clock is started by the watcher once the player reports playing, so it does not
            // count soundfont loading.
            roundClock.Reset();
            player.playMidiFile(midiFile);
        }

        private bool isNoteEvent(MIDIEvent midiEvent)
        {
            if (midiEvent.getEvent() == null || !MIDIConstants.isChannelEvent((byte)midiEvent.getEvent()))
                return false;
            byte type = ((MIDIEventChannel)midiEvent).getMidiEvent();
            return type == MIDIConstants.ChannelEventNoteOff || type == MIDIConstants.ChannelEventNoteOn || type == MIDIConstants.ChannelEventNoteAftertouch;
        }

        /// <summary>
        /// Hilo que sigue la reproduccion: al acabar sola vuelve a empezar el loop, o avisa a la pantalla.
        /// </summary>
        private async Task watchPlayback(int id)
        {
            int waitedStart = 0;
            while (true)
            {
                await Task.Delay(20);
                lock (lockPlay)
                {
                    if (id != playId || !playing)
                        return;
                    if (player.isPlaying())
                    {
                        // Start on a running stopwatch has no effect, so it measures from the
                        // first poll that sees playback.
                        roundClock.Start();
                        started = true;
                        continue;
                    }
                    // el reproductor aun no ha empezado (carga de soundfonts), si queda algo que tocar
                    if (!started && ++waitedStart < 500 && startPos < endPos)
                        continue;
                    // A loop round lasts roundTime even if the player stops earlier, for example
                    // when the loop ends in silence.
                    if (loop && roundClock.ElapsedMilliseconds < roundTime)
                        continue;
                    if (loop)
                    {
                        currentPos = startPos;
                        waitedStart = 0;
                        startPlayer(null);
                        continue;
                    }
                    playing = false;
                    currentPos = 0;
                }
                // This runs outside the lock and on the UI thread.
                Device.BeginInvokeOnMainThread(() => scoreUI.onComplete());
                return;
            }
        }

        private MidiPlayerModel getPlayer(int outputMode)
        {
            // Each output is created and initialised on first use, then reused.
            if (outputMode == Constants.PLAY_MODE_FLUID_SYNTH)
            {
                if (midiPlayerFluidsynth == null)
                {
                    midiPlayerFluidsynth = new MidiPlayerFluidsynth();
                    midiPlayerFluidsynth.initSynth();
                }
                return midiPlayerFluidsynth;
            }
            if (outputMode == Constants.PLAY_MODE_USB)
            {
                if (midiUsbPlayer == null)
                {
                    midiUsbPlayer = new MidiUsbPlayer();
                    midiUsbPlayer.registerReceiver(Android.App.Application.Context);
                }
                return midiUsbPlayer;
            }
            return softSynth;
        }

        public void stopPlayBack()
        {
            lock (lockPlay)
            {
                if (playing)
                {
                    playing = false;
                    playId++;
                    player.stopPlayback();
                }
            }
        }

        public bool isPlaying()
        {
            return playing;
        }

        /// <summary>
        /// La posicion en la partitura (divisiones) de lo que suena ahora: los milisegundos que da el reproductor
        /// pasados a divisiones con los tempos de la partitura a la velocidad playSpeed.
        /// </summary>
        public double getCurrentPosition(int divisions, List<direction> tempos, List<int> playOrder, List<double> dursMeasures, int playSpeed)
        {
            lock (lockPlay)
            {
                // Once started is set, the position keeps advancing from the player clock without
                // asking the player whether it is playing.
                if (playing && (started || player.isPlaying()))
                {
                    started = true;
                    List<double[]> tempoMap = getTempoMap(tempos, playOrder, dursMeasures, playSpeed);
                    // During the count-in, time is not positive and currentPos stays at the start.
                    double countInTime = countIn * getTempoAt(startPos, tempoMap) / (1000d * divisions);
                    double time = player.getCurrentPosition() - countInTime;
                    if (time > 0)
                    {
                        // Start time plus elapsed ms is mapped back to ticks and clamped to the
                        // end of the range.
                        currentPos = Math.Min(getTicksFromTime(getTimeFromTicks(startPos, tempoMap, divisions) + time, tempoMap, divisions), endPos);
                    }
                }
                return getScorePosition(currentPos, playOrder, dursMeasures);
            }
        }

        /// <summary>
        /// position is a score position, with measures in written order. It becomes the playback
        /// position in the occurrence of that measure nearest to currentPos. Example: if measure 1
        /// is played at 1920 and at 5760 and currentPos is 6000, the second is chosen. If the
        /// measure is never played, currentPos is unchanged.
        /// </summary>
        public void moveTo(double position, int divisions, List<direction> tempos, List<int> playOrder, List<double> dursMeasures, int playSpeed)
        {
            double measureScoreStart = 0;
            for (int m = 0; m < dursMeasures.Count; m++)
            {
                // The last measure takes any position beyond the end of the score.
                if (position < measureScoreStart + dursMeasures[m] || m == dursMeasures.Count - 1)
                {
                    // de las veces que suena el compas, la mas cercana a la posicion actual
                    double best = -1;
                    double measureStart = 0;
                    foreach (int n in playOrder)
                    {
                        if (n >= dursMeasures.Count)
                            break;
                        double candidate = measureStart + position - measureScoreStart;
                        if (n == m && (best < 0 || Math.Abs(candidate - currentPos) < Math.Abs(best - currentPos)))
                            best = candidate;
                        measureStart += dursMeasures[n];
                    }
                    if (best >= 0)
                        currentPos = best;
                    return;
                }
                measureScoreStart += dursMeasures[m];
            }
        }

        public void moveToStart()
        {
            currentPos = 0;
        }

        public void moveToEnd(List<double> dursMeasures, int divisions, List<direction> tempos, List<int> playOrder, List<double> dursMeasuresPlay, int playSpeed)
        {
            // The end is the total playback length of playOrder.
            double end = 0;
            foreach (int m in playOrder)
            {
                if (m >= dursMeasures.Count)
                    break;
                end += dursMeasures[m];
            }
            currentPos = end;
        }

        public double getCurrentPos()
        {
            return currentPos;
        }

        public void setCurrentPosition(double currentPos)
        {
            this.currentPos = currentPos;
        }

        /// <summary>
        /// Pasa una posicion de la reproduccion a la posicion en la partitura (compases en orden).
        /// </summary>
        private double getScorePosition(double position, List<int> playOrder, List<double> dursMeasures)
        {
            // Example: dursMeasures {1920, 1920} and playOrder {0, 1, 0, 1} map 4000 to 160,
            // inside the third entry, which is measure 0. Positions past the end give the end of
            // the last played measure. With an empty playOrder the result is 0.
            double measureStart = 0;
            double scorePosition = 0;
            foreach (int m in playOrder)
            {
                if (m >= dursMeasures.Count)
                    break;
                scorePosition = 0;
                for (int i = 0; i < m; i++)
                    scorePosition += dursMeasures[i];
                if (position < measureStart + dursMeasures[m])
                    return scorePosition + Math.Max(position - measureStart, 0);
                measureStart += dursMeasures[m];
                scorePosition += dursMeasures[m];
            }
            return scorePosition;
        }

        /// <summary>
        /// Cambios de tempo en la reproduccion, como los escribe MusicXMLMidiConversor: {posicion, microsegundos por negra}.
        /// </summary>
        private List<double[]> getTempoMap(List<direction> tempos, List<int> playOrder, List<double> dursMeasures, int playSpeed)
        {
            List<double[]> tempoMap = new List<double[]>();
            // The default is 500000 us per quarter (120 bpm) until the first marking. A marking at
            // 0 replaces it, because getTempoAt takes the last change at or before the position.
            tempoMap.Add(new double[] { 0, 500000 });
            double measureStart = 0;
            foreach (int m in playOrder)
            {
                if (m >= dursMeasures.Count)
                    break;
                foreach (direction tempo in tempos)
                {
                    if (tempo.sound != null && !tempo.sound.isNullTempo() && tempo.sound.measureN == m)
                    {
                        // One change is added per marking for each time its measure is played. The
                        // us per quarter comes from an integer division of 60000000 by the bpm.
                        tempoMap.Add(new double[] { measureStart + (double)tempo.sound.durAcumuladaInMeasure, 60000000 / (int)tempo.sound.getTempoValue(playSpeed) });
                    }
                }
                measureStart += dursMeasures[m];
            }
            // OrderBy is stable, so changes at the same position keep their order and the last of
            // them wins.
            return tempoMap.OrderBy(change => change[0]).ToList();
        }

        private double getTempoAt(double ticks, List<double[]> tempoMap)
        {
            double tempo = tempoMap[0][1];
            foreach (double[] change in tempoMap)
            {
                if (change[0] <= ticks)
                    tempo = change[1];
            }
            return tempo;
        }

        private double getTimeFromTicks(double ticks, List<double[]> tempoMap, int divisions)
        {
            double time = 0;
            // Sums ms over the tempo segments up to ticks. Example: {0, 500000} and {960, 1000000}
            // with 480 divisions give 1000 + 1000 = 2000 ms for 1440 ticks.
            for (int i = 0; i < tempoMap.Count && tempoMap[i][0] < ticks; i++)
            {
                double next = i + 1 < tempoMap.Count ? Math.Min(tempoMap[i + 1][0], ticks) : ticks;
                time += (next - tempoMap[i][0]) * tempoMap[i][1] / (1000d * divisions);
            }
            return time;
        }

        private double getTicksFromTime(double time, List<double[]> tempoMap, int divisions)
        {
            for (int i = 0; i < tempoMap.Count; i++)
            {
                // The last segment is unbounded, so any time ends in a segment. The example above
                // maps 2000 ms back to 1440 ticks. 0 is reached only with an empty map, which
                // getTempoMap never builds.
                double segmentTime = i + 1 < tempoMap.Count ? (tempoMap[i + 1][0] - tempoMap[i][0]) * tempoMap[i][1] / (1000d * divisions) : double.MaxValue;
                if (time < segmentTime)
                    return tempoMap[i][0] + time * 1000d * divisions / tempoMap[i][1];
                time -= segmentTime;
            }
            return 0;
        }

        /// <summary>
        /// Los presets de los soundfonts de la carpeta ForteSoundfonts.
        /// </summary>
        public async Task<List<Preset>> getPresetListAllSoundfonts()
        {
            List<List<Preset>> presets = new List<List<Preset>>();
            foreach (string fileName in await fileManagerPlatform.getFileList())
            {
                // The extension is matched without regard to case.
                if (fileName.ToLower().EndsWith(".sf2"))
                {
                    string path = fileManagerPlatform.getSoundfontsPath() + "/" + fileName;
                    presets.Add(sf2.getPresetListFromSoundfontPath(await getByteArrayFromFile(path), path));
                }
            }
            return sf2.orderMidiPresets(sf2.getPresetsFromCFG(presets));
        }

        public async Task<byte[]> getByteArrayFromFile(string path)
        {
            return System.IO.File.ReadAllBytes(path);
        }
    }
}
