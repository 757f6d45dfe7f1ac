/*
 * Turns score element values (clef signs, accidentals, dynamics, time symbols, pedal marks, note
 * and rest durations, percussion numbers, ornaments, articulations, technical marks and octave
 * shifts) into short strings held as private constants, which are characters in a music font. Each
 * method is an independent lookup over those constants. The class keeps no mutable state, so one
 * instance can serve every caller and the methods can be called in any order. Most lookups return
 * null for a value they don't list, and callers must check for that before drawing;
 * getCharacterFermata and the parameterless getters always return a constant.
 * getCharacterHalfPercussionSymbolEquivalents accepts the strings that getCharacterPercussion
 * returns and maps each to a matching counterpart.
 */
namespace WelteRix.viewers
{
	/// <summary>
	/// <para name="es">Encontrador de Caracteres de la MusicFont</para>
	/// <para name="en">MusicFont Character Finder</para>
	/// </summary>
	public class MusicFontCharacterFinder
	{
		// Musical symbols
		private const string CHARACTER_G_CLEF = "&"; // Claves
		/// <summary>
		/// The strings are const, not static readonly, so they can serve as case labels:
		/// getCharacterHalfPercussionSymbolEquivalents switches on several of them directly.
		/// </summary>
		private const string CHARACTER_F_CLEF = "?";
		private const string CHARACTER_C_CLEF = "B";
		private const string CHARACTER_PERCUSSION_CLEF = "Ó";

		/// <summary>
		/// Both flatflat and the two double-sharp enum members map onto this block;
		/// getCharacterAccidental has no separate constant for sharpsharp.
		/// </summary>
		private const string CHARACTER_NATURAL = "k"; // Alteraciones
		private const string CHARACTER_FLAT_FLAT = "·";
		private const string CHARACTER_FLAT = "_";
		private const string CHARACTER_SHARP = "#";
		private const string CHARACTER_DOUBLE_SHARP = "Ù";
				
		private const string CHARACTER_F = "c"; // Dinámicas
		private const string CHARACTER_FF = "Á";
		private const string CHARACTER_FFF = "é";
		private const string CHARACTER_FFFF = "è";
		private const string CHARACTER_FFFFF = "";
		private const string CHARACTER_FFFFFF = "";
		private const string CHARACTER_FP = "ç";
		private const string CHARACTER_FZ = "W";
		private const string CHARACTER_MF = "E";
		private const string CHARACTER_MP = "N";
		private const string CHARACTER_P = "m";
		private const string CHARACTER_PP = "¶";
		private const string CHARACTER_PPP = "µ";
		private const string CHARACTER_PPPP = "¬";
		private const string CHARACTER_PPPPP = "";
		private const string CHARACTER_PPPPPP = "";
		private const string CHARACTER_RF = "";
		private const string CHARACTER_RFZ = "";
		private const string CHARACTER_SF = "P";
		private const string CHARACTER_SFFZ = "";
		private const string CHARACTER_SFP = "~";
		private const string CHARACTER_SFPP = "";
		private const string CHARACTER_SFZ = "¤";
		
		private const string CHARACTER_COMMON = "`"; // Tiempo
		private const string CHARACTER_CUT = "C";

		private const string CHARACTER_PEDAL_START = "\u009E";
		private const string CHARACTER_PEDAL_STOP = "*";

        // Notas/Figuras
        private const string CHARACTER_QUARTER = "Ì";
        /// <summary>
        /// Besides notes, this is the result of getCharacterHalfPercussionSymbolEquivalents for the
        /// quarter-note glyph that getCharacterPercussion gives most unpitched numbers.
        /// </summary>
        private const string CHARACTER_HALF = "÷";
        private const string CHARACTER_WHOLE = "t";
        private const string CHARACTER_BREVE = "T";

		// Notas de percusion
		private const string CHARACTER_PERCUSSION1 = "½"; // Q+
		private const string CHARACTER_PERCUSSION2 = "ß"; // H
		private const string CHARACTER_PERCUSSION3 = "ï"; // W+

		/// <summary>
		/// Each _HALF constant is paired with the constant of the same number above and is returned
		/// only through getCharacterHalfPercussionSymbolEquivalents.
		/// </summary>
		private const string CHARACTER_PERCUSSION1_HALF = "×"; // Q+
		private const string CHARACTER_PERCUSSION2_HALF = "Þ"; // H
		private const string CHARACTER_PERCUSSION3_HALF = "¿"; // W+

		// Silencios
		private const string CHARACTER_REST_LONGA = "ï";
		/// <summary>
		/// Shared by half and whole rests in getCharacterRest and returned on its own by
		/// getCharacterRestHalf, so changing it changes all three.
		/// </summary>
		private const string CHARACTER_REST_HALF = "ë";
		private const string CHARACTER_REST_128th = "â";
		private const string CHARACTER_REST_64th = "ñ";
		private const string CHARACTER_REST_32nd = "¥";
		private const string CHARACTER_REST_16th = "Â";
		private const string CHARACTER_REST_eighth = "á";
		private const string CHARACTER_REST_quarter = "Ë";
		
		// Adornos
		private const string CHARACTER_TRILL_MARK = "Ö";
		private const string CHARACTER_MORDENT = "K";
		private const string CHARACTER_MORDENT_LONG = "\u0094";
		private const string CHARACTER_INVERTED_MORDENT = "j";
		private const string CHARACTER_INVERTED_MORDENT_LONG = "²";
		private const string CHARACTER_TURN = "Q";
		private const string CHARACTER_INVERTED_TURN = "ü";
		private const string CHARACTER_SHAKE = "Õ";
		private const string CHARACTER_TREMOLO_CORCHEA = "!";
		private const string CHARACTER_TREMOLO_SEMICORCHEA = "@";
		private const string CHARACTER_TREMOLO_FUSA = "»";
		private const string CHARACTER_TREMOLO_SEMIFUSA = "ý";

		private const string CHARACTER_FERMATA_UP = "R";
		private const string CHARACTER_FERMATA_DOWN = "r";

		private const string CHARACTER_ACENT = ">"; // Articulaciones
		private const string CHARACTER_TENUTO = "-";
		private const string CHARACTER_STACCATO = "h";
		private const string CHARACTER_STACCATISSIMO_UP = "Î";
		private const string CHARACTER_STACCATISSIMO_DOWN = "D";
		private const string CHARACTER_DETACHEDLEGATO_UP = "<";
		private const string CHARACTER_DETACHEDLEGATO_DOWN = "õ";
		private const string CHARACTER_STRONG_ACENT_UP = "s";
		private const string CHARACTER_STRONG_ACENT_DOWN = "[";

		private const string CHARACTER_LLAVES_SUPERIOR = "\u0080";
		private const string CHARACTER_LLAVES_INFERIOR = "\u0081";
		private const string CHARACTER_BRACKET_SUPERIOR = "\u0097";
		private const string CHARACTER_BRACKET_INFERIOR = "\u0098";

		private const string CHARACTER_SEGNO = "%";
		private const string CHARACTER_CODA = "Û";

		// Articulacion tecnica

		private const string CHARACTER_UPBOW = "¯";
		private const string CHARACTER_DOWNBOW = "°";
		private const string CHARACTER_STOPPED = "ó";

		private const string CHARACTER_SNAPPIZZICATO = "È";

		private const string CHARACTER_HARMONIC = "l";

		private const string CHARACTER_DOUBLETONGUE = "É";
		private const string CHARACTER_TRIPLETONGUE = "Ê";

		private const string CHARACTER_BEND = "|";

		private const string CHARACTER_TEMPO = "\u007F";

		// Arpegios
		private const string CHARACTER_ARPEGIATE = "d";
		private const string CHARACTER_ARPEGIATE_UP = "\u0083";
		private const string CHARACTER_ARPEGIATE_DOWN = "\u0082";

		// Octavas
		private const string CHARACTER_OCTAVE_SHIFT_UP_8 = "Ô";
		/// <summary>
		/// Holds the same string as the up_8 constant, so getCharacterOctaveShift returns identical
		/// text for "up8" and "up15".
		/// </summary>
		private const string CHARACTER_OCTAVE_SHIFT_UP_15 = "Ô";
		private const string CHARACTER_OCTAVE_SHIFT_DOWN_8 = "À";
		private const string CHARACTER_OCTAVE_SHIFT_DOWN_15 = "Ø";

		private const string CHARACTER_CORCHEAS_SUPERIOR = "ø";
		private const string CHARACTER_CORCHEAS_INFERIOR = "í";

		// Glisando
		private const string CHARACTER_GLISSANDO = "{";
        
        //----------------------------CHARACTER---------------------------------------------
        /// <summary>
        /// <para name="es">Retorna en string de el caracter de clave asignado, null para no encontrado</para>
        /// <para name="en">Return the string of the clef character assigned, null for not found</para>
        /// </summary>
        /// <param name="clefValue"></param>
        /// <returns></returns>
        public string getCharacterClef(clefsign clefValue)
        {
			// Matches the four listed clef signs; any other member of the enum falls to the
			// default and yields null.
			switch (clefValue)
			{
				case clefsign.G:
					return CHARACTER_G_CLEF;
				case clefsign.F:
					return CHARACTER_F_CLEF;
				case clefsign.C:
					return CHARACTER_C_CLEF;
				case clefsign.percussion:
					return CHARACTER_PERCUSSION_CLEF;
				default: return null;
			}
        }

		/// <summary>
		/// <para name="es">Retorna el caracter de la alteración asignada, null para no encontrado</para>
        /// <para name="en">Returns the assigned alteration character, null if not found</para>
        /// </summary>
        /// <param name="accidentalValue"></param>
        /// <returns></returns>
        public string getCharacterAccidental(accidentalvalue accidentalValue)
		{
			// Two enum members, sharpsharp and doublesharp, reach the same constant, so a caller
			// cannot tell them apart from the returned string.
			switch (accidentalValue)
			{
				case accidentalvalue.natural:
					return CHARACTER_NATURAL;
				case accidentalvalue.flatflat:
					return CHARACTER_FLAT_FLAT;
				case accidentalvalue.flat:
					return CHARACTER_FLAT;
				case accidentalvalue.sharp:			
					return CHARACTER_SHARP;
				case accidentalvalue.sharpsharp:
					return CHARACTER_DOUBLE_SHARP;
				case accidentalvalue.doublesharp:
					return CHARACTER_DOUBLE_SHARP;
				// Any accidental not listed here, for example a quarter-tone value if the enum has
				// one, returns null and the caller gets no glyph.
				default: return null;
			}
		}
        /// <summary>
        /// <para name="es">Retorna el caracter de el valor de dinámica assigniado, null para no encontrado</para>
        /// <para name="en">Returns the character of the assigned dynamic value, null for not found</para>
        /// </summary>
        /// <param name="dynamicValue"></param>
        /// <returns></returns>
        public string getCharacterDynamic(ItemsChoiceType5 dynamicValue)
        {
			// One case per dynamic marking, each returning its own constant; a member of
			// ItemsChoiceType5 that is not a listed marking returns null.
			switch (dynamicValue)
			{
				case ItemsChoiceType5.f:
					return CHARACTER_F;
				case ItemsChoiceType5.ff:
					return CHARACTER_FF;
				case ItemsChoiceType5.fff:
					return CHARACTER_FFF;
				case ItemsChoiceType5.ffff:
					return CHARACTER_FFFF;
				case ItemsChoiceType5.fffff:
					return CHARACTER_FFFFF;
				case ItemsChoiceType5.ffffff:
					return CHARACTER_FFFFFF;
				case ItemsChoiceType5.fp:
					return CHARACTER_FP;
				case ItemsChoiceType5.fz:
					return CHARACTER_FZ;
				case ItemsChoiceType5.mf:
					return CHARACTER_MF;
				case ItemsChoiceType5.mp:
					return CHARACTER_MP;
				case ItemsChoiceType5.p:
					return CHARACTER_P;
				case ItemsChoiceType5.pp:
					return CHARACTER_PP;
				case ItemsChoiceType5.ppp:
					return CHARACTER_PPP;
				case ItemsChoiceType5.pppp:
					return CHARACTER_PPPP;
				case ItemsChoiceType5.ppppp:
					return CHARACTER_PPPPP;
				case ItemsChoiceType5.pppppp:
					return CHARACTER_PPPPPP;
                case ItemsChoiceType5.rf:
					return CHARACTER_RF;
				case ItemsChoiceType5.rfz:
					return CHARACTER_RFZ;
				case ItemsChoiceType5.sf:
					return CHARACTER_SF;
				case ItemsChoiceType5.sffz:
					return CHARACTER_SFFZ;
				case ItemsChoiceType5.sfp:
					return CHARACTER_SFP;
				case ItemsChoiceType5.sfpp:
					return CHARACTER_SFPP;
				case ItemsChoiceType5.sfz:
					return CHARACTER_SFZ;
				default: return null;
			}
		}
        /// <summary>
        /// <para name="es">Retorna el caracter asignado a el simbolo de tiempo, null para no encontrado</para>
        /// <para name="en">Returns the character assigned to the time symbol, null for not found</para>
        /// </summary>
        /// <param name="timeSignatureSymbol"></param>
        /// <returns></returns>
        public string getCharacterTimeSignature(timesymbol timeSignatureSymbol)
        {
			// Only the common and cut symbols have glyphs; any other symbol value returns null, so
			// a numeric time signature has to be drawn without this lookup.
			switch (timeSignatureSymbol)
			{
				case timesymbol.common:
					return CHARACTER_COMMON;
				case timesymbol.cut:
					return CHARACTER_CUT;
				default: return null;
			}
		}
        /// <summary>
        /// <para name="es">Retorna el caracter de el tipo de pedal determinado, null para no encontrado</para>
        /// <para name="en">Returns the character of the given pedal type, null for not found</para>
        /// </summary>
        /// <param name="pedalType"></param>
        /// <returns></returns>
        public string getCharacterPedal(startstopchangecontinue pedalType)
		{
			// Only start and stop have glyphs; change and continue fall to the default and return
			// null, so nothing is drawn for them through this method.
			switch (pedalType)
			{
				case startstopchangecontinue.start:
					return CHARACTER_PEDAL_START;
				case startstopchangecontinue.stop:
					return CHARACTER_PEDAL_STOP;
				default: return null;
			}
		}
        /// <summary>
        /// <para name="es">Retorna el caracter de el tipo de nota determinado, null para no encontrado</para>
        /// <para name="en">Returns the character of determined notetype, null for not found</para>
        /// </summary>
        /// <param name="noteType"></param>
        /// <returns></returns>
        public string getCharacterNote(notetypevalue noteType)
		{
			switch (noteType)
			{
				// Every duration from 1024th up to quarter falls through to one glyph, the
				// notehead without any duration distinction; for example both eighth and quarter
				// return CHARACTER_QUARTER.
				case notetypevalue.Item1024th:
				case notetypevalue.Item512th:
				case notetypevalue.Item256th:
				case notetypevalue.Item128th:
				case notetypevalue.Item64th:
				case notetypevalue.Item32nd:
				case notetypevalue.Item16th:
				case notetypevalue.eighth:
				case notetypevalue.quarter:

					return CHARACTER_QUARTER;
				// Half and whole each keep their own glyph, unlike getCharacterRest where they
				// share one.
				case notetypevalue.half:
					return CHARACTER_HALF;
				case notetypevalue.whole:
					return CHARACTER_WHOLE;
				// Breve, long and maxima all return the same glyph, so durations longer than a
				// whole note look alike.
				case notetypevalue.breve:
				case notetypevalue.@long:
				case notetypevalue.maxima:
					return CHARACTER_BREVE;
				default: return null;
			}
		}
        /// <summary>
        /// <para name="es">Retorna el caracter del silencio determinado, null para no encontrado</para>
        /// <para name="en">Returns the character of the determined silence, null if not found</para>
        /// </summary>
        /// <param name="restType"></param>
        /// <returns></returns>
        public string getCharacterRest(notetypevalue restType)
		{
			switch (restType)
			{
                // 512th and 256th return an empty, non-null string, so a null check treats them as
                // found; 1024th is not listed and returns null.
                case notetypevalue.Item512th:
                case notetypevalue.Item256th:
                    return "";
                case notetypevalue.Item128th:
                    return CHARACTER_REST_128th;
                case notetypevalue.Item64th:
                    return CHARACTER_REST_64th;
                case notetypevalue.Item32nd:
                    return CHARACTER_REST_32nd;
                case notetypevalue.Item16th:
                    return CHARACTER_REST_16th;
                case notetypevalue.eighth:
                    return CHARACTER_REST_eighth;
                case notetypevalue.quarter:
                    return CHARACTER_REST_quarter;                                        
                // Half and whole rests share one glyph; for example a whole rest returns the same
                // string as getCharacterRestHalf.
                case notetypevalue.half:
                case notetypevalue.whole:
                    return CHARACTER_REST_HALF;
                // Breve, long and maxima rests share CHARACTER_REST_LONGA.
                case notetypevalue.breve:
                case notetypevalue.@long:
                case notetypevalue.maxima:
                    return CHARACTER_REST_LONGA;
			default: return null;
			}
		}
        /// <summary>
        /// <para name="es">Retorna el caracter de percusion a usar con la instrumentación de Percusión, null para no encontrado</para>
        /// <para name="en">Returns the percussion character to use with Percussion instrumentation, null for not found</para>
        /// </summary>
        /// <param name="percussionNum"></param>
        /// <returns></returns>
        public string getCharacterPercussion(int percussionNum)
		{
			// The number is matched only against the exact values below; anything outside them,
			// such as 26, 88 or a negative number, returns null.
			switch (percussionNum)
			{
				// Silenciadores
				case 27: // highq
				case 28: // slap
				case 29: // sidestick
				case 30: // shesitcq
				case 32: // metronomeclick
				case 33: // metronomebell
				case 34: // bassdrum
				case 35: // afoot
				case 36: // snareDrum
				case 38: // low-Q
				case 39:
				case 40: // pihgueoh
				case 41: // mutehitimpani
				case 43:
				case 45: // shigari
				case 47: // openhitimpani
				case 48: // mutetumba			
				case 50: // opentumba
				case 60:
				case 61:
				case 62:
				case 63:
				case 64: // vibraslap
				case 69: // shaker
				case 70:
				case 71:
				case 72:
				case 73:
				case 74:
				case 75:
				case 76:
				case 77:
				case 78:
				case 79:
				case 80:
				case 81:
				case 82:
				case 83:
				case 84:
				case 85:
				case 86:
				case 87:

					return CHARACTER_QUARTER;
				// Notas Redondas
				case 31:
				case 37:
				case 42:
				case 44:
				case 46:
				case 49:
				case 51:
				case 52:
				case 53:
				case 54:
				case 55:
				case 56:
				case 57:
				case 58:
				case 59:
					return CHARACTER_PERCUSSION1;
				// Triángulos
				case 65:
					return CHARACTER_PERCUSSION3;
				// campanas tubulares
				case 66:
					return CHARACTER_PERCUSSION3;
				// 67 and 68 are the only numbers that get the second percussion glyph.
				case 67:
				case 68:
					return CHARACTER_PERCUSSION2;
				default: return null;
			}
		}
		
		/// <summary>
		/// Takes a string previously returned by getCharacterPercussion and returns its counterpart
		/// from the _HALF set, or CHARACTER_HALF for the quarter-note glyph; anything else,
		/// including null (a string switch with no null case goes to default), returns null.
		/// </summary>
		public string getCharacterHalfPercussionSymbolEquivalents(string percussionCharacter)
		{
			switch (percussionCharacter)
			{
				// Notas Redondas
				case CHARACTER_PERCUSSION1:
					return CHARACTER_PERCUSSION1_HALF;
				case CHARACTER_PERCUSSION2:
					return CHARACTER_PERCUSSION2_HALF;
				
				// Triángulos
				// campanas tubulares
				case CHARACTER_PERCUSSION3:
					return CHARACTER_PERCUSSION3_HALF;
				// Silenciadores
				case CHARACTER_QUARTER:
					return CHARACTER_HALF;
				default: return null;
			}
		}


		/// <summary>
		/// Takes no input and never returns null.
		/// </summary>
		public string getCharacterRestHalf()
		{
			return CHARACTER_REST_HALF;
		}


		/// <summary>
		/// Keys are compared as exact, case-sensitive strings, so "mordentyes" and "mordent" never
		/// collide and the order of the cases has no effect; a key in different casing returns
		/// null.
		/// </summary>
		public string getCharacterOrnament(string ornament)
        {
			switch (ornament)
			{
				case "trillmark":
					return CHARACTER_TRILL_MARK;
				// The keys with "yes" appended select the _LONG constants, while the bare names
				// select the short forms.
				case "mordentyes":
					return CHARACTER_MORDENT_LONG;
				case "mordent":
					return CHARACTER_MORDENT;
				case "invertedmordentyes":
					return CHARACTER_INVERTED_MORDENT_LONG;
				case "invertedmordent":
					return CHARACTER_INVERTED_MORDENT;
				case "turn":
					return CHARACTER_TURN;
				case "invertedturn":
					return CHARACTER_INVERTED_TURN;
				case "shake":
					return CHARACTER_SHAKE;
				// The digit in "tremolo1" to "tremolo4" selects one of four tremolo glyphs;
				// "tremolo0", "tremolo5" and others return null.
				case "tremolo1":
					return CHARACTER_TREMOLO_CORCHEA;
				case "tremolo2":
					return CHARACTER_TREMOLO_SEMICORCHEA;
				case "tremolo3":
					return CHARACTER_TREMOLO_FUSA;
				case "tremolo4":
					return CHARACTER_TREMOLO_SEMIFUSA;
				default: return null;
			}
		}

		/// <summary>
		/// Unlike the other enum lookups this has no null result: only upright picks the up glyph.
		/// </summary>
		public string getCharacterFermata(uprightinverted direction)
        {
			switch (direction)
			{
				case uprightinverted.upright:
					return CHARACTER_FERMATA_UP +"";
				// Every value other than upright, including inverted, gets the down glyph.
				default:
					return CHARACTER_FERMATA_DOWN + "";
			}
		}
		
		/// <summary>
		/// Keys are exact lowercase strings; staccatissimo, strong accent and detached legato need
		/// the direction suffix "up" or "down", so a bare "staccatissimo" returns null.
		/// </summary>
		public string getCharacterArticulations(string articulation)
        {
			switch (articulation)
			{
				case "accent":
					return CHARACTER_ACENT;
				case "tenuto":
					return CHARACTER_TENUTO;
				case "staccato":
					return CHARACTER_STACCATO;
				case "staccatissimoup":
					return CHARACTER_STACCATISSIMO_UP;
				case "staccatissimodown":
					return CHARACTER_STACCATISSIMO_DOWN;
				case "strongaccentup":
					return CHARACTER_STRONG_ACENT_UP;
				case "strongaccentdown":
					return CHARACTER_STRONG_ACENT_DOWN;
				case "detachedlegatoup":
					return CHARACTER_DETACHEDLEGATO_UP;
				case "detachedlegatodown":
					return CHARACTER_DETACHEDLEGATO_DOWN;
				default: return null;
			}
		}

		/// <summary>
		/// These keys are PascalCase, unlike the lowercase keys of the ornament and articulation
		/// lookups, so the caller has to build the string in this casing or the result is null.
		/// </summary>
		public string getCharacterTechnical(string technical)
        {
			switch (technical)
			{
				case "UpBow":
					return CHARACTER_UPBOW;
				case "DownBow":
					return CHARACTER_DOWNBOW;
				case "Harmonic":
					return CHARACTER_HARMONIC;
				case "Stopped":
					return CHARACTER_STOPPED;
				case "SnapPizzicato":
					return CHARACTER_SNAPPIZZICATO;
				case "DoubleTongue":
					return CHARACTER_DOUBLETONGUE;
				case "TripleTongue":
					return CHARACTER_TRIPLETONGUE;
				case "Bend":
					return CHARACTER_BEND;
				default: return null;
			}
		}

		/// <summary>
		/// Only the four listed strings match; a shift size other than 8 or 15, or a key written
		/// differently, returns null.
		/// </summary>
		public string getCharacterOctaveShift(string octaveShift)
        {
			switch (octaveShift)
			{
				case "up8":
					return CHARACTER_OCTAVE_SHIFT_UP_8;
				case "up15":
					return CHARACTER_OCTAVE_SHIFT_UP_15;
				case "down8":
					return CHARACTER_OCTAVE_SHIFT_DOWN_8;
				case "down15":
					return CHARACTER_OCTAVE_SHIFT_DOWN_15;
				default: return null;
			}
		}
		
		/// <summary>
		/// From here on each getter returns one fixed constant, takes no input and never returns
		/// null.
		/// </summary>
		public string getCharacterLlavesSuperior()
		{
			return CHARACTER_LLAVES_SUPERIOR;
		}
		public string getCharacterLlavesInferior()
		{
			return CHARACTER_LLAVES_INFERIOR;
		}
		public string getCharacterBracketSuperior()
		{
			return CHARACTER_BRACKET_SUPERIOR;
		}
		public string getCharacterBracketInferior()
		{
			return CHARACTER_BRACKET_INFERIOR;
		}
		public string getCharacterSegno()
		{
			return CHARACTER_SEGNO;
		}
		public string getCharacterCoda()
		{
			return CHARACTER_CODA;
		}
		public string getCharacterTempo()
		{
			return CHARACTER_TEMPO;
		}
		/// <summary>
		/// The three arpeggio getters are independent; picking plain, up or down is left to the
		/// caller.
		/// </summary>
		public string getCharacterArpegiate()
		{
			return CHARACTER_ARPEGIATE;
		}
		public string getCharacterArpegiateUp()
		{
			return CHARACTER_ARPEGIATE_UP;
		}
		public string getCharacterArpegiateDown()
		{
			return CHARACTER_ARPEGIATE_DOWN;
		}
		
		/// <summary>
		/// The superior and inferior variants are two separate constants, and the caller chooses
		/// between them.
		/// </summary>
		public string getCharacterCorcheasSuperior()
		{
			return CHARACTER_CORCHEAS_SUPERIOR;
		}
		public string getCharacterCorcheasInferior()
		{
			return CHARACTER_CORCHEAS_INFERIOR;
		}

		/// <summary>
		/// Like the getters above, returns its constant unchanged on every call.
		/// </summary>
		public string getCharacterGlissando()
        {
			return CHARACTER_GLISSANDO;
        }
    }
}
