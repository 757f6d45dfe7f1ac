/*
 * Generates metronome clicks as MIDI note-on events on the percussion channel, either as a
 * one-track count-in file for a single measure or as a whole track that follows the measure
 * playback order. The constructor takes parallel lists: times holds time signatures and
 * measureNumberTimes the measure each one starts at, while durationMeasures gives each measure's
 * length in ticks, indexed by measure number. Both builders read the signature through getBeats
 * and getBeatsType, which keep the passed default (4/4 at the start) when a value is missing or
 * unparsable. Each run of clicks ends with a velocity-zero note-on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelteRix.midi;
using WelteRix.utilities;

namespace WelteRix.midiTools
{
    class MidiMetronome
    {
        List<time> times;
        List<double> durationMeasures;
        List<int> measureNumberTimes;
        MidiUtilities midiutilites;
        List<int> orderMeasures;
        /// <summary>
        /// Note number used for every click; setBeatNote changes it only for events built
        /// afterwards.
        /// </summary>
        byte beatNote = MIDIConstants.metronomeBeat;


        public MidiMetronome(List<time> times, List<int> measureNumberTimes, List<double> durationMeasures, List<int> orderMeasures)
        {
            this.times = times;
            this.measureNumberTimes = measureNumberTimes;
            this.durationMeasures = durationMeasures;
            midiutilites = new MidiUtilities();
            this.orderMeasures = orderMeasures;
        }



        /// <summary>
        /// Builds clicks for measureN, using the signature in effect there, and limits them to a
        /// tick budget derived from the current position.
        /// </summary>
        public MIDIFile getStartMetronome(int measureN, int volume, double durCurrentPos)
        {
            MIDIFile midiFile = new MIDIFile();
            midiFile.setTimeDivisions(Constants.TQN);
            midiFile.setTrack(new List<MIDITrack>());

            MIDITrack midiTrack = new MIDITrack();
            midiTrack.setEvent(new List<MIDIEvent>());
            midiFile.getTrack().Add(midiTrack);

            time time = getFirstTime(measureN);
            int beats = getBeats(time, 4);
            int beatsType = getBeatsType(time, 4);
            // Theoretical measure length in ticks, e.g. 3/4 gives 3 * (1920 / 4) = 1440.
            double minDur = (beats * (1920 / beatsType));

            long durMeasure = (long)durationMeasures[measureN];
            // At a measure boundary the helper returns 0, so the budget equals the measure length;
            // this case is reset to 0 here and later restored to the possibly stretched length.
            long durToEndMeasure = durMeasure - getDurToEndMeasure((long)durCurrentPos);

            if (durToEndMeasure == durMeasure)
            {
                durToEndMeasure = 0;
            }

            // A measure shorter than its signature is stretched to the full signature length, and
            // the budget grows by the same difference.
            if (durMeasure < minDur)
            {
                durToEndMeasure += (long)(minDur - durMeasure);
                durMeasure = (long)minDur;
            }

            if (durToEndMeasure == 0)
            {
                durToEndMeasure = durMeasure;
            }

            // Emits up to beats + 1 events, with each later delta capped by the remaining budget.
            // For a 4/4 measure of 1920 ticks starting at a boundary, this gives deltas 5, 480,
            // 480, 480, 480, and the loop stops when the budget reaches 0.
            MIDIEventChannel lastMidiSendEvent = null;
            //Beat
            for (int i = 0; i <= beats; i++)
            {
                byte eventType = MIDIConstants.ChannelEventNoteOn;
                long durSend = 1920 / beatsType;

                if (durSend > durToEndMeasure)
                {
                    durSend = durToEndMeasure;
                }

                lastMidiSendEvent = new MIDIEventChannel(eventType, MIDIConstants.percussionChannel, beatNote, (byte)volume);
                if (i == 0)
                {
                    // The first click comes after a fixed 5-tick delay and uses none of the
                    // budget.
                    lastMidiSendEvent.setDeltaTime(5);
                }
                else
                {
                    durToEndMeasure -= durSend;
                    lastMidiSendEvent.setDeltaTime(durSend);
                }
                midiTrack.getEvent().Add(lastMidiSendEvent);

                if (durToEndMeasure <= 0)
                {
                    break;
                }
            }

            if (lastMidiSendEvent != null)
            {
                // A note-on with velocity 0 acts as note-off, so the final event ends the click
                // run.
                lastMidiSendEvent.setParameter2(0);
            }
            return midiFile;
        }



        /// <summary>
        /// Sums measure lengths until the total reaches the position, then returns the gap. With
        /// 1920-tick measures and position 2400, the total stops at 3840, giving 1440; past the
        /// last measure the result can be negative.
        /// </summary>
        private  long getDurToEndMeasure(long durCurrentPos)
        {
            long durationMeasure = 0;
            for (int i = 0; i < durationMeasures.Count; i++)
            {
                if (durationMeasure >= durCurrentPos)
                {
                    return (durationMeasure - durCurrentPos);
                }

                durationMeasure += (long)durationMeasures[i];

            }
            return (durationMeasure - durCurrentPos);
        }



       /// <summary>
       /// Walks orderMeasures, so repeated measures produce repeated clicks. Event deltas chain
       /// across measures into one continuous track.
       /// </summary>
       public MIDITrack getTrackMetronome(int volume)
        {
            MIDITrack midiTrack = new MIDITrack();
            midiTrack.setEvent(new List<MIDIEvent>());

        
            int beats = 4;
            int beatsType = 4;

            long minBeatDur = 0;
            foreach (int tN in orderMeasures)
            {
                if (tN < durationMeasures.Count)
                {
                    // Every matching entry is applied, so the last one listed for a measure wins.
                    // The signature and beat length carry over to later measures that have no
                    // entry.
                    for (int i = 0; i < measureNumberTimes.Count; i++)
                    {
                        if (measureNumberTimes[i] == tN)
                        {
                            time time = times[i];
                            beats = getBeats(time, beats);
                            beatsType = getBeatsType(time, beatsType);
                            minBeatDur = 0;
                        }
                    }

                    if (minBeatDur == 0)
                    {
                        minBeatDur = (1920 / beatsType);
                    }

                    double theoretDurmeasure = beats * (1920 / beatsType);
                    double measureDuration = durationMeasures[tN];
                    // The ticks a short pickup measure lacks are skipped from the start. In 4/4 a
                    // 480-tick measure gets delay 1440, so only the beat at 1440 and the silent
                    // end at 1920 are added.
                    double delayDuration = Math.Max(theoretDurmeasure - measureDuration,0);
                    double currentTime = 0;
                    for (int j = 0; j <= beats; j++)
                    {
                       long durSend = (long)(currentTime - delayDuration);

                        MIDIEventChannel midiMetEvent = createMidiBeatEvent(durSend, volume);
                        if (currentTime >= delayDuration)
                        {
                            if (j == beats)
                            {
                                midiMetEvent.setParameter2(0);
                            }
                            midiTrack.getEvent().Add(midiMetEvent);
                            // After the first event is emitted, each later delta becomes exactly
                            // one beat length.
                            delayDuration = currentTime;
                        }
                        currentTime += minBeatDur;
                    }
 
                }
            }
            return midiTrack;
        }


        private MIDIEventChannel createMidiBeatEvent(long durSend, int volume)
        {
            MIDIEventChannel midiMetEvent = new MIDIEventChannel(MIDIConstants.ChannelEventNoteOn, MIDIConstants.percussionChannel, beatNote, (byte)volume);//Note on
            midiMetEvent.setDeltaTime(durSend);
            return midiMetEvent;

        }


        /// <summary>
        /// Returns the signature with the largest start measure at or below measureN, or null if
        /// none applies.
        /// </summary>
        private time getFirstTime(int measureN)
        {
            if (measureNumberTimes.Count > 0)
            {
                int timeN = -1;
                int lastMN = 0;
                for (int k = 0; k < measureNumberTimes.Count; k++)
                {
                    if (measureNumberTimes[k] >= lastMN && measureNumberTimes[k] <= measureN)
                    {
                        timeN = k;
                        lastMN = measureNumberTimes[k];
                    }
                }
                if (timeN >= 0)
                {
                    return times[timeN];
                }
            }
            return null;
        }


        /// <summary>
        /// The first string is parsed as a double and truncated, so "6.0" gives 6.
        /// </summary>
        private int getBeats(time time, int curBeats)
        {
            if (time != null && time.beats != null && time.beats.Length > 0)
            {
                try
                {
                    return (int)double.Parse(time.beats[0]);
                }
                catch(Exception e)
                {

                }
            }
            return curBeats;
        }

        private int getBeatsType(time time, int curBeatsType)
        {
            if (time != null && time.beatType != null && time.beatType.Length > 0)
            {
                try
                {
                    return (int)double.Parse(time.beatType[0]);
                }
                catch (Exception e)
                {

                }
            }
            return curBeatsType;
        }



        public byte getBeatNote()
        {
            return beatNote;
        }

        public void setBeatNote(byte beatNote)
        {
            this.beatNote = beatNote;
        }


    }
}
