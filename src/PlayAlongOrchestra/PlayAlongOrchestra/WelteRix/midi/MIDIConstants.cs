/*
 * Holds the byte values of MIDI file formats, status bytes, meta-event types, controller numbers
 * and velocity levels. It also has static helpers that classify a status byte and build name
 * tables for General MIDI programs and percussion notes. Each classifier compares a byte against
 * ranges built from these constants. 0xFF is both MetaEvent and SysRealTimeReset, so the order in
 * which those tests are applied decides how that byte is read. Percussion names live in a static
 * list that is filled on the first request and looked up by a note's offset from
 * firsPercussionInstrument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelteRix.sf2;

namespace WelteRix.midi
{
    /// <summary>
    ///  This class implements some midi constants that represents MIDI commands.</summary>
    public class MIDIConstants
    {

        /**
         * MIDI Types
         */

        /**
         * Single Track.
         * Synchronous, only contains one track. 
         * Can be DivisionType 1 or 2.
         */
        public const Int16 MIDIFormatSingleTrack = 0;
        /**
         * Multiple Track.
         * Synchronous, contains more than one track. 
         * The first track should be containing tempo map data, and ideally not MIDI events.
         * Cannot be DivisionType 2.
         */
        public const Int16 MIDIFormatMultipleTrack = 1;

        /**
         * Multiple Song.
         * Asynchronous, contains more than one track. Each track is a different song. 
         * The first track should be containing tempo map data, and ideally not MIDI events. 
         * Cannot be DivisionType 2.
         */
        public const Int16 MIDIFormatMultipleSong = 2;

        /**
         * MIDI STATUS BYTES
         * status identification bytes
         */
        //metaevents. It must be seen as one whole event. So a metaEvent+otherByte(puede que se requiera tambien para delimitar el evento)
        public const Byte MetaEvent = (Byte)0xFF;
        //en realidad para sequences... no para tracks
        public const Byte MetaEventSequenceNumber = (Byte)0x00;
        /// <summary>
        /// Meta types 0x01 through 0x07 each carry a text payload whose length is the
        /// variable-length value after the type byte; only the type byte tells them apart.
        /// </summary>
        public const Byte MetaEventText = (Byte)0x01;
        public const Byte MetaEventCopyrightNotice = (Byte)0x02;
        public const Byte MetaEventTrackName = (Byte)0x03;
        public const Byte MetaEventInstrumentName = (Byte)0x04;
        public const Byte MetaEventLyrics = (Byte)0x05;
        public const Byte MetaEventMarker = (Byte)0x06;
        public const Byte MetaEventCuePoint = (Byte)0x07;
        /// <summary>
        /// Channel prefix carries one data byte, a channel from 0 to 15, which applies to the meta
        /// and system exclusive events that follow it in the track.
        /// </summary>
        public const Byte MetaEventChannelPrefix = (Byte)0x20;
        /// <summary>
        /// End of track has a data length of zero; isEndOfTrackEvent compares a meta event's type
        /// against this value.
        /// </summary>
        public const Byte MetaEventEndOfTrack = (Byte)0x2F;
        /// <summary>
        /// Set tempo carries three bytes giving microseconds per quarter note. At defaultTempoBPM
        /// of 120 that is 60,000,000 / 120 = 500,000, stored as 0x07 0xA1 0x20.
        /// </summary>
        public const Byte MetaEventSetTempo = (Byte)0x51;
        /**
         * SMTPE, whose data bytes are hr mn se fr ff, where hr is the hour (24 hr
         * clock), mn is minutes, se is seconds, fr is frames, and ff is
         * fractional frames in hundredths of a frame.
         * This event needs to always appear no later than the first event in addition to the one at beginning of the track.
         */
        public const Byte MetaEventSMPTEOffset = (Byte)0x54;
        /// <summary>
        /// Time signature carries four bytes: the numerator, the denominator as a power of two,
        /// MIDI clocks per metronome click, and 32nd notes per quarter. For example, 6/8 starts
        /// with 0x06 0x03 because 2^3 = 8.
        /// </summary>
        public const Byte MetaEventTimeSignature = (Byte)0x58;
        //4 bytes. sf mi /sf = -7 -> 7 flats, 0-> Cmaj..., 7 -> 7 sharps |mi = 0 major, 1 = minor
        public const Byte MetaEventKeySignature = (Byte)0x59;
        //Data = defined by sequencer. Length = varies.
        //Sometimes used by sequencers to identify incompatibilities with other manufactureres.
        public const Byte MetaEventSequencerSpecific = (Byte)0x7F;

        /// <summary>
        /// 0xF0 opens a system exclusive event. In a file, 0xF7 both ends one and starts an escaped
        /// or continued packet. isSysExEvent accepts either byte.
        /// </summary>
        public const Byte SysEx1 = (Byte)0xF0;
        public const Byte SysEx2 = (Byte)0xF7;

        /*system common messages*/
        public const Byte SysCommonMIDITimeCodeQuarterFrame = (Byte)0xF1;
        /// <summary>
        /// The system common range runs from 0xF1 to 0xF6, and isSystemCommonMessage tests it as
        /// one span. Song position pointer takes two data bytes and song select takes one.
        /// </summary>
        public const Byte SysCommonSongPositionPointer = (Byte)0xF2;
        public const Byte SysCommonSongSelect = (Byte)0xF3;
        /// <summary>
        /// 0xF4 has the same value as emptyMidiEvent, so an empty event byte also passes
        /// isSystemCommonMessage.
        /// </summary>
        public const Byte SysCommonUndefined1 = (Byte)0xF4;
        public const Byte SysCommonUndefined2 = (Byte)0xF5;
        public const Byte SysCommonTuneRequest = (Byte)0xF6;

        /* system realtime messages */
        public const Byte SysRealTimeTimingClock = (Byte)0xF8;
        public const Byte SysRealTimeUndefined1 = (Byte)0xF9;
        public const Byte SysRealTimeStart = (Byte)0xFA;
        public const Byte SysRealTimeContinue = (Byte)0xFB;
        public const Byte SysRealTimeStop = (Byte)0xFC;
        public const Byte SysRealTimeUndefined2 = (Byte)0xFD;
        public const Byte SysRealTimeActiveSensing = (Byte)0xFE;
        /// <summary>
        /// Reset shares the value 0xFF with MetaEvent. In file data 0xFF introduces a meta event,
        /// yet isSystemRealTimeMessage also returns true for it.
        /// </summary>
        public const Byte SysRealTimeReset = (Byte)0xFF;

        /* ChannelEvents 
    * 0x80 Note Off, 0x90 Note On: 2 data bytes, the note and the velocity (0-127).
    * 0xA0 Polyphonic Key Pressure (Aftertouch): 2 data bytes, the key and the pressure value.
    * 0xB0 Control Change: 2 data bytes, the CC number and the value.
    * 0xC0 Program Change: 1 data byte, the instrument.
    * 0xD0 Channel Pressure (Aftertouch): 1 data byte.
    * 0xE0 Pitch Bend: 2 data bytes with 14-bit precision.
    */
        public const Byte ChannelEventNoteOff = (Byte)0x80;
        /// <summary>
        /// Channel status bytes keep the message type in the high nibble and the channel (0 to 15)
        /// in the low nibble, so Note On for channel 3 is 0x90 | 3 = 0x93. A Note On with velocity
        /// 0 acts as a Note Off.
        /// </summary>
        public const Byte ChannelEventNoteOn = (Byte)0x90;
        public const Byte ChannelEventNoteAftertouch = (Byte)0xA0;
        /// <summary>
        /// The Midi*, MSB* and LSB* constants below are controller numbers. Each is sent as the
        /// first data byte after this status, with the controller value as the second.
        /// </summary>
        public const Byte ChannelEventController = (Byte)0xB0;
        public const Byte ChannelEventProgramChange = (Byte)0xC0;//este solo recibe un parametro
        public const Byte ChannelEventChannelAftertouch = (Byte)0xD0;//este solo recibe un parametro
        /// <summary>
        /// Pitch bend sends the low 7 bits first, then the high 7 bits, and the value is high * 128
        /// + low. The center value 8192 is therefore sent as 0x00 0x40.
        /// </summary>
        public const Byte ChannelEventPitchBend = (Byte)0xE0;

        /**
    * Controller List
    * http://www.midi.org/techspecs/midimessages.php
    */
        public const Byte MidiControllerDamperPedalSustain = (Byte)0x40;
        /**
        * Portamento is a smooth Gliss between notes. 
        * Varies in effect by length of the note and level of controller... must be used associated to MidiControllerPortamentoTime.
        */
        public const Byte MidiControllerPortamento = (Byte)0x41;
        /// <summary>
        /// Controllers 0x40 to 0x45 act as switches: values 0 to 63 mean off and 64 to 127 mean on.
        /// This is why pedalStart and pedalStop use 0x7F and 0x00.
        /// </summary>
        public const Byte MidiControllerSostenuto = (Byte)0x42;
        public const Byte MidiControllerSoftPedal = (Byte)0x43;
        public const Byte MidiControllerLegatoFootswitch = (Byte)0x44;
        public const Byte MidiControllerHold2 = (Byte)0x45;
        /// <summary>
        /// The depths for effects 1 to 5 occupy the consecutive controller numbers 0x5B to 0x5F,
        /// one per effect.
        /// </summary>
        public const Byte MidiControllerEffects1Depth = (Byte)0x5B;
        public const Byte MidiControllerEffects2Depth = (Byte)0x5C;
        public const Byte MidiControllerEffects3Depth = (Byte)0x5D;
        public const Byte MidiControllerEffects4Depth = (Byte)0x5E;
        public const Byte MidiControllerEffects5Depth = (Byte)0x5F;
        /// <summary>
        /// Data increment and decrement step the parameter most recently chosen with the RPN or
        /// NRPN numbers below, instead of setting it through data entry.
        /// </summary>
        public const Byte MidiControllerDataIncrement = (Byte)0x60;
        public const Byte MidiControllerDataDecrement = (Byte)0x61;

        /// <summary>
        /// Controllers 0x78 to 0x7F are channel mode messages. They use the Control Change status
        /// but change how the whole channel behaves rather than a single sound parameter.
        /// </summary>
        public const Byte
        MidiControllerAllSoundOff = (Byte)0x78,
        MidiControllerResetAllControllers = (Byte)0x79,
        MidiControllerLocalControl = (Byte)0x7A,
        MidiControllerAllNotesOff = (Byte)0x7B,
        MidiControllerOmniModeOff = (Byte)0x7C,
        MidiControllerOmniModeOn = (Byte)0x7D,
        MidiControllerMonoModeOn = (Byte)0x7E,
        MidiControllerPolyModeOn = (Byte)0x7F;

        /** //translations at http://www.midi.org/techspecs/table3.php
    * Bankselect Most Significant Byte – Categorizes sets of instruments
    * IMPORTANT -> For General Midi Bank MSB must be zero. Additonal Banks permit 128 more 
    * instrument sets  (e.g. many more variations on our Harpsichord instrument.)
    */
        public const Byte
        MSBBankSelect = (Byte)0x00,
        MSBModulationWheelorLever = (Byte)0x01,
        MSBBreathController = (Byte)0x02,
        MSBFootController = (Byte)0x04,
        MSBPortamentoTime = (Byte)0x05,
        MSBDataEntry = (Byte)0x06,
        MSBChangeVolume = (Byte)0x07,
        MSBBalance = (Byte)0x08,
        MSBPan = (Byte)0x0A,
        MSBExpressionController = (Byte)0x0B,
        MSBEffectControl1 = (Byte)0x0C,
        MSBEffectControl2 = (Byte)0x0D,
        MSBGeneralPurposeController1 = (Byte)0x10,
        MSBGeneralPurposeController2 = (Byte)0x11,
        MSBGeneralPurposeController3 = (Byte)0x12,
        MSBGeneralPurposeController4 = (Byte)0x13,
        MSBNonRegisteredParameterNumber = (Byte)0x63,
        MSBRegisteredParameterNumber = (Byte)0x65;

        //these change the "fine values" for each of the MSB CC's
        public const Byte LSBBankSelect = (Byte)0x20;
        /// <summary>
        /// Each LSB number here is its MSB partner plus 0x20, so volume 0x07 pairs with 0x27.
        /// Together they form a 14-bit value, MSB * 128 + LSB; for example, MSB 100 and LSB 0 give
        /// 12,800.
        /// </summary>
        public const Byte LSBModulationWheelorLever = (Byte)0x21;
        public const Byte LSBBreathController = (Byte)0x22;
        public const Byte LSBFootController = (Byte)0x24;
        public const Byte LSBPortamentoTime = (Byte)0x25;
        public const Byte LSBDataEntry = (Byte)0x26;
        public const Byte LSBChangeVolume = (Byte)0x27;
        public const Byte LSBBalance = (Byte)0x28;
        public const Byte LSBPan = (Byte)0x2A;
        public const Byte LSBExpressionController = (Byte)0x2B;
        public const Byte LSBEffectControl1 = (Byte)0x2C;
        public const Byte LSBEffectControl2 = (Byte)0x2D;
        public const Byte LSBGeneralPurposeController1 = (Byte)0x30;
        public const Byte LSBGeneralPurposeController2 = (Byte)0x31;
        public const Byte LSBGeneralPurposeController3 = (Byte)0x32;
        public const Byte LSBGeneralPurposeController4 = (Byte)0x33;
        public const Byte LSBSoundController1 = (Byte)0x46;
        public const Byte LSBSoundController2 = (Byte)0x47;
        public const Byte LSBSoundController3 = (Byte)0x48;
        public const Byte LSBSoundController4 = (Byte)0x49;
        public const Byte LSBSoundController5 = (Byte)0x4A;
        public const Byte LSBSoundController6 = (Byte)0x4B;
        public const Byte LSBSoundController7 = (Byte)0x4C;
        public const Byte LSBSoundController8 = (Byte)0x4D;
        public const Byte LSBSoundController9 = (Byte)0x4E;
        public const Byte LSBSoundController10 = (Byte)0x4F;
        public const Byte LSBGeneralPurposeController5 = (Byte)0x50;
        public const Byte LSBGeneralPurposeController6 = (Byte)0x51;
        public const Byte LSBGeneralPurposeController7 = (Byte)0x52;
        public const Byte LSBGeneralPurposeController8 = (Byte)0x53;
        public const Byte LSBPortamentoControl = (Byte)0x54;
        public const Byte LSBHighResolutionVelocityPrefix = (Byte)0x58;
        /// <summary>
        /// To change a registered or non-registered parameter, its number is sent with these LSB
        /// controllers and the matching MSB ones. Its value then follows through data entry
        /// (0x06/0x26) or increment/decrement (0x60/0x61).
        /// </summary>
        public const Byte LSBNonRegisteredParameterNumber = (Byte)0x62;
        public const Byte LSBRegisteredParameterNumber = (Byte)0x64;

        /**
         * default tempo 120 BPM
         */
        public const Byte defaultTempoBPM = (Byte)120;

        /**
         * Empty MIDI Event, Byte event 0xF4
         */
        public const Byte emptyMidiEvent = (Byte)0xF4;

        /**
         * Modulation, wide vibrato
         */
        public const Byte wideVibrato = (Byte)0x7F;//max 1111111


        /**
         * Modulation, vibrato
         */
        public const Byte vibrato = (Byte)0x40;


        /**
         * pedal start and stop
         */
        public const Byte pedalStart = (Byte)0x7F;
        /// <summary>
        /// The pedal values sit at the two ends of the 0 to 127 controller range, so any
        /// switch-type controller reads pedalStart as on and pedalStop as off.
        /// </summary>
        public const Byte pedalStop = (Byte)0x00;


        /**
         * Key_Signature
         */
        public const Byte major = (Byte)0x00;
        /// <summary>
        /// This is the second data byte of the key signature meta event: 0 for major, 1 for minor.
        /// C minor, with three flats, is sent as sf = 0xFD (−3) and mi = 0x01.
        /// </summary>
        public const Byte minor = (Byte)0x01;

        /**
         * CR byte
         */
        public const Char endOfLine = (char)0x0D;

        /**
         * LF byte
         */
        public const Char endOfParagraph = (char)0x0A;

        /* Percussion instruments constant */
        public const Byte percussionChannel = 9;
        /// <summary>
        /// This percussion note number maps to index 0 of the percussion name list, and
        /// getPercussionName subtracts it from a note. The percussionChannel value 9 above is the
        /// zero-based form of channel 10, which General MIDI reserves for drums.
        /// </summary>
        public const int firsPercussionInstrument = 27;


        /// <summary>
        /// Read as a note on the percussion list, 0x4C = 76 gives index 76 − 27 = 49, which
        /// getPercussionName returns as "Hi Wood Block".
        /// </summary>
        public const Byte metronomeBeat = (Byte)0x4C;

        /// <summary>
        /// Read as a note on the percussion list, 0x21 = 33 gives index 33 − 27 = 6, which
        /// getPercussionName returns as "Metronome Click".
        /// </summary>
        public const Byte metronomeBeatAndroidOS = (Byte)0x21;


        /**
         * Dynamics velocities
         */
        public const Byte Ffff = (Byte)0x7F;
        /// <summary>
        /// Velocities fall in steps of 13: Ffff 127, Fff 114, Ff 101, F 88, Mf 75, Mp 62 and P 49.
        /// They then drop by 9, 5 and 5 to Pp 40, Ppp 35 and Pppp 30, all staying inside the 1 to
        /// 127 Note On range.
        /// </summary>
        public const Byte Fff = (Byte)0x72;
        public const Byte Ff = (Byte)0x65;
        public const Byte F = (Byte)0x58;
        public const Byte Mf = (Byte)0x4B;
        public const Byte Mp = (Byte)0x3E;
        public const Byte P = (Byte)0x31;
        public const Byte Pp = (Byte)0x28;
        public const Byte Ppp = (Byte)0x23;
        public const Byte Pppp = (Byte)0x1E;




        /**
         * Percussion Maps
         */
        private static List<String> MidiPercussionNames;
        private static List<String> ExtendedPercussionNames;
        private static List<int> ExtendedPercussionNotes;



        /// <summary>
        /// Widens a status byte to Int16 for the range comparisons in the classifiers below. A C#
        /// Byte is already unsigned, so the result is its value from 0 to 255; for example, 0xF0
        /// gives 240.
        /// </summary>
        public static Int16 getPositiveByteValue(Byte event1)
        {
            if (event1 < 0)
            {
                return (Int16)(event1 + 256);
            }
            return event1;
        }

        /// <summary>
        /// Returns true for 0x80 through 0xEF, that is, from the Note Off status up to Pitch Bend
        /// plus the highest channel offset of 15. For example, 0x93 (147) lies within 128–239 and
        /// passes, while 0xF0 (240) fails, as does any data byte below 0x80.
        /// </summary>
        public static bool isChannelEvent(Byte event1)
        {
            if ((getPositiveByteValue(event1) >= getPositiveByteValue(ChannelEventNoteOff))
                    && (getPositiveByteValue(event1) <= (getPositiveByteValue(ChannelEventPitchBend) + 15)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only for 0xF0 and 0xF7.
        /// </summary>
        public static bool isSysExEvent(Byte event1)
        {
            if ((event1 == MIDIConstants.SysEx1)
                    || (event1 == MIDIConstants.SysEx2))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only for 0xFF. isSystemRealTimeMessage also accepts that byte, so a caller
        /// that tests the real-time range first never reaches the meta branch for it.
        /// </summary>
        public static bool isMetaEvent(Byte event1)
        {

            if (MIDIConstants.MetaEvent == event1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts 0xF1 to 0xF6 inclusive. 0xF0 and 0xF7 fall outside this range and are matched by
        /// isSysExEvent instead.
        /// </summary>
        public static bool isSystemCommonMessage(Byte event1)
        {
            if ((getPositiveByteValue(event1) >= getPositiveByteValue(SysCommonMIDITimeCodeQuarterFrame))
                && (getPositiveByteValue(event1) <= getPositiveByteValue(SysCommonTuneRequest)))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Accepts 0xF8 to 0xFF inclusive, which is the top end of the byte range.
        /// </summary>
        public static bool isSystemRealTimeMessage(Byte event1)
        {
            if ((getPositiveByteValue(event1) >= getPositiveByteValue(SysRealTimeTimingClock))
                && (getPositiveByteValue(event1) <= getPositiveByteValue(SysRealTimeReset)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A null event returns false. Any event whose getEvent() is 0xFF is cast to MIDIEventMeta,
        /// so such events must be created as that type or the cast throws InvalidCastException.
        /// Only a meta type of 0x2F returns true.
        /// </summary>
        public static bool isEndOfTrackEvent(MIDIEvent event1)
        {
            if (event1 != null)
            {
                if (event1.getEvent() == (MetaEvent))
                {
                    if (((MIDIEventMeta)event1).getType() == MIDIConstants.MetaEventEndOfTrack)
                    {
                        return true;
                    }

                }
            }

            return false;
        }

       
        /// <summary>
        /// Builds a new list on each call, so callers may change it without affecting others. Each
        /// entry before the last takes midiInstruments.Count as its number before being added. The
        /// 128 General MIDI names thus get 0 ("Acoustic Grand Piano") through 127 ("Gunshot"),
        /// matching their list index, and inserting or removing a line shifts every later number.
        /// </summary>
        public static List<Preset> getGeneralMidiInstruments()
        {
            List<Preset> midiInstruments = new List<Preset>();

            midiInstruments.Add(new Preset("Acoustic Grand Piano", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Bright Acoustic Piano", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Electric Grand Piano", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Honky-tonk Piano", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Electric Piano 1", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Electric Piano 2", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Harpsichord", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Clavinet", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Celesta", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Glockenspiel", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Music Box", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Vibraphone", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Marimba", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Xylophone", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Tubular Bells", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Dulcimer", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Drawbar Organ", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Percussive Organ", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Rock Organ", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Church Organ", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Reed Organ", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Accordion", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Harmonica", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Tango Accordion", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Acoustic Guitar (nylon)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Acoustic Guitar (steel)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Electric Guitar (jazz)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Electric Guitar (clean)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Electric Guitar (muted)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Overdriven Guitar", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Distortion Guitar", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Guitar Harmonics", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Acoustic Bass", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Electric Bass (finger)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Electric Bass (pick)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Fretless Bass", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Slap Bass 1", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Slap Bass 2", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Synth Bass 1", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Synth Bass 2", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Violin", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Viola", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Cello", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Contrabass", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Tremolo Strings", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Pizzicato Strings", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Orchestral Harp", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Timpani", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("String Ensemble 1", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("String Ensemble 2", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Synth Strings 1", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Synth Strings 2", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Choir Aahs", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Voice Oohs", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Synth Choir", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Orchestra Hit", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Trumpet", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Trombone", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Tuba", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Muted Trumpet", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("French Horn", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Brass Section", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Synth Brass 1", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Synth Brass 2", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Soprano Sax", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Alto Sax", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Tenor Sax", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Baritone Sax", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Oboe", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("English Horn", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Bassoon", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Clarinet", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Piccolo", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Flute", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Recorder", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Pan Flute", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Blown Bottle", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Shakuhachi", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Whistle", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Ocarina", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Lead 1 (square)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Lead 2 (sawtooth)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Lead 3 (calliope)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Lead 4 (chiff)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Lead 5 (charang)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Lead 6 (voice)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Lead 7 (fifths)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Lead 8 (bass + lead)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Pad 1 (new age)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Pad 2 (warm)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Pad 3 (polysynth)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Pad 4 (choir)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Pad 5 (bowed)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Pad 6 (metallic)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Pad 7 (halo)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Pad 8 (sweep)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("FX 1 (rain)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("FX 2 (soundtrack)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("FX 3 (crystal)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("FX 4 (atmosphere)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("FX 5 (brightness)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("FX 6 (goblins)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("FX 7 (echoes)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("FX 8 (sci-fi)", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Sitar", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Banjo", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Shamisen", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Koto", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Kalimba", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Bagpipe", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Fiddle", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Shanai", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Tinkle Bell", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Agogo", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Steel Drums", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Woodblock", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Taiko Drum", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Melodic Tom", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Synth Drum", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Reverse Cymbal", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Guitar Fret Noise", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Breath Noise", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Seashore", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Bird Tweet", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Telephone Ring", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Helicopter", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Applause", midiInstruments.Count, 0, ""));
            midiInstruments.Add(new Preset("Gunshot", midiInstruments.Count, 0, ""));
            // The last entry is the 129th item, but it passes 0 and 128 explicitly rather than the
            // running count. Its list index of 128 therefore differs from its number arguments.
            midiInstruments.Add(new Preset("Percusion", 0, 128, ""));


            return midiInstruments;
        }


        /// <summary>
        /// Fills the shared static list on the first call and returns the same instance afterwards.
        /// A caller that changes the returned list changes what every later lookup sees.
        /// </summary>
        public static List<String> getMidiPercussionNames()
        {
            if (MidiPercussionNames == null)
            {
                fillMidiPercussionNames();
            }
            return MidiPercussionNames;
        }

        /// <summary>
        /// The order of this list is the mapping from note to name: index i stands for note i + 27
        /// (firsPercussionInstrument). So "High Q" is note 27, "Acoustic Bass Drum" at index 8 is
        /// note 35, and the 61st name, "Open Surdo", is note 87. Adding, removing or reordering a
        /// line shifts every later note.
        /// </summary>
        private static void fillMidiPercussionNames()
        {
            MidiPercussionNames = new List<string>();
            MidiPercussionNames.Add("High Q");
            MidiPercussionNames.Add("Slap");
            MidiPercussionNames.Add("Scratch Push");
            MidiPercussionNames.Add("Scratch Pull");
            MidiPercussionNames.Add("Sticks");
            MidiPercussionNames.Add("Square Click");
            MidiPercussionNames.Add("Metronome Click");
            MidiPercussionNames.Add("Metronome Bell");
            MidiPercussionNames.Add("Acoustic Bass Drum");
            MidiPercussionNames.Add("Bass Drum 1");
            MidiPercussionNames.Add("Side Stick");
            MidiPercussionNames.Add("Acoustic Snare");
            MidiPercussionNames.Add("Hand Clap");
            MidiPercussionNames.Add("Electric Snare");
            MidiPercussionNames.Add("Low Floor Tom");
            MidiPercussionNames.Add("Closed Hi Hat");
            MidiPercussionNames.Add("High Floor Tom");
            MidiPercussionNames.Add("Pedal Hi-Hat");
            MidiPercussionNames.Add("Low Tom");
            MidiPercussionNames.Add("Open Hi-Hat");
            MidiPercussionNames.Add("Low-Mid Tom");
            MidiPercussionNames.Add("Hi-Mid Tom");
            MidiPercussionNames.Add("Crash Cymbal 1");
            MidiPercussionNames.Add("High Tom");
            MidiPercussionNames.Add("Ride Cymbal 1");
            MidiPercussionNames.Add("Chinese Cymbal");
            MidiPercussionNames.Add("Ride Bell");
            MidiPercussionNames.Add("Tambourine");
            MidiPercussionNames.Add("Splash Cymbal");
            MidiPercussionNames.Add("Cowbell");
            MidiPercussionNames.Add("Crash Cymbal 2");
            MidiPercussionNames.Add("Vibraslap");
            MidiPercussionNames.Add("Ride Cymbal 2");
            MidiPercussionNames.Add("High Bongo");
            MidiPercussionNames.Add("Low Bongo");
            MidiPercussionNames.Add("Mute Hi Conga");
            MidiPercussionNames.Add("Open Hi Conga");
            MidiPercussionNames.Add("Low Conga");
            MidiPercussionNames.Add("High Timbale");
            MidiPercussionNames.Add("Low Timbale");
            MidiPercussionNames.Add("High Agogo");
            MidiPercussionNames.Add("Low Agogo");
            MidiPercussionNames.Add("Cabasa");
            MidiPercussionNames.Add("Maracas");
            MidiPercussionNames.Add("Short Wistle");
            MidiPercussionNames.Add("Long Wistle");
            MidiPercussionNames.Add("Short Guiro");
            MidiPercussionNames.Add("Long Guiro");
            MidiPercussionNames.Add("Claves");
            MidiPercussionNames.Add("Hi Wood Block");
            MidiPercussionNames.Add("Low Wood Block");
            MidiPercussionNames.Add("Mute Cuica");
            MidiPercussionNames.Add("Open Cuica");
            MidiPercussionNames.Add("Mute Triangle");
            MidiPercussionNames.Add("Open Triangle");
            MidiPercussionNames.Add("Shaker");
            MidiPercussionNames.Add("Jingle Bell");
            MidiPercussionNames.Add("Bell Tree");
            MidiPercussionNames.Add("Castinets");
            MidiPercussionNames.Add("Mute Surdo");
            MidiPercussionNames.Add("Open Surdo");
        }

        /**
         * Method to get the name of instruments on the Percussion Bank.
         * If the note don't corresponds to a percussion note, then returns "Undefined"
         * @param note
         * @return
         */
        public String getPercussionName(int note)
        {
            // This method reads only static data, but it is declared as an instance method, so a
            // MIDIConstants object is needed to call it.
            List<String> percussionNames = getMidiPercussionNames();

            // Accepts notes from 27 up to 27 + Count − 1, which is 87 with the 61 names. Note 35
            // gives index 8, "Acoustic Bass Drum". Note 26 fails the first test, and note 88 gives
            // index 61, which is not below Count, so both return "Undefined".
            if ((note >= firsPercussionInstrument) && ((note - firsPercussionInstrument) < percussionNames.Count))
            {
                return percussionNames[(note - firsPercussionInstrument)];
            }

            return "Undefined";
        }
    }
}
