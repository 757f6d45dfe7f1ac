/*
 * Renders a parsed score-partwise model through a DrawPerformer and tracks a playback cursor over
 * it. drawScore stores its inputs in fields, opens page 0, draws the header texts, then visits
 * every measure index. For each measure in view, it replays that measure's cached drawing
 * operations, or builds the cache first if none exists. A cache is built by sending each part's
 * measure items (attributes, notes, directions, barlines, slurs) to helper methods, which append
 * lines, points, paths and font glyphs to the shared measureCacheDrawingOperations field. Those
 * helpers are valid only after drawMeasure has set that field. drawCursor separately maps a play
 * position to a measure and an event, records the MIDI pitches sounding there, and draws the
 * cursor rectangle. The scroll-bar sizes computed by drawScrolling are read back by
 * moveScoreAcordingScrollBar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelteRix.environmentModels;

using WelteRix.musicxmlUtilities;
using WelteRix.utilities;
using WelteRix.cacheDrawingOperations;

namespace WelteRix.viewers
{
    public class ScoreDrawer
    {

		/// <summary>
		/// Font sizes handed to the draw operations. Glyph sizes such as notes, clefs and rests are
		/// scaled further for grace notes and cue clefs where the code multiplies them.
		/// </summary>
		private const float FONT_SIZE_DYMANICS = 30;
		private const float FONT_SIZE_PEDAL = 40;
		private const float FONT_SIZE_NOTE_TYPES = 43;
		private const float FONT_SIZE_TEMPO_QUARTER_TEXT = 16;
		private const float FONT_SIZE_CLEFS = 42;
		private const float FONT_SIZE_TIME = 40;
		private const float FONT_SIZE_REST = 38;
		private const float FONT_SIZE_ACCIDENTAL = 32;
		private const float FONT_SIZE_CHORCHEAS = 28;
		private const float FONT_SIZE_BRACKET = 50;
		private const float FONT_SIZE_NOTATIONS = 45;
		private const float FONT_SIZE_NUMBERS = 18;
		private const float FONT_SIZE_LYRICS = 16;
		private const float FONT_SIZE_OCTAVE = 16;
		private const float FONT_SIZE_ENDINGS = 20;
		private const float FONT_SIZE_WORDS = 18;
		private const float FONT_SIZE_REPEATS = 21;
		private const float FONT_SIZE_SEGNO = 30;
		private const float FONT_SIZE_CODA = 60;
		private const float FONT_SIZE_OCTAVE_SHIFTS = 40;

		/// <summary>
		/// The brace font size grows with the system height (0.4 × height) and its text width
		/// shrinks with it (150 / height), so one glyph pair stretches to fit any number of staves.
		/// </summary>
		private const float CONSTANT_FONT_SIZE__BRACE = 0.4f;
		private const float CONSTANT_FONT_WIDTH_BRACE = 150f;

		/// <summary>
		/// Full vertical opening of a wedge; half of it goes above the wedge line and half below.
		/// </summary>
		private const float LENGHT_CRESCENDO = 20;
		/// <summary>
		/// Ledger line length, centred on the notehead.
		/// </summary>
		private const float LINES_NOTES_OVER_STAFF_LENGHT = 20;
		/// <summary>
		/// Fixed staff spacing used for ledger lines, the arpeggio step and the segno/coda x
		/// offset, while other spacings come from
		/// musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF().
		/// </summary>
		private const float SEPARATION_LINES_IN_STAFF = 10;
        private const float SEPARATION_MEASURE_NUMBER = 15;
		private const float BEAM_HOOK_VERTICAL_SEPARATION = 8;
		private const float VERTICAL_LENGHT_TUPLET = 10;
		private const float LENGHT_NOTES_VERTICAL_LINE = 40;
		/// <summary>
		/// Height of the band drawn above a new page's top edge by drawRectPageDivision.
		/// </summary>
		private const float LENGHT_NEW_PAGE_DIVISION = 25;

        private const float CODA_TEXT_WIDTH = 0.7f;
        private const float GRACE_LINE_WIDTH = 2.5f;

        /// <summary>
        /// Octave-shift dash length; dashes repeat every twice this value and the end hook is built
        /// from multiples of it.
        /// </summary>
        private const int LENGHT_LINE_OCTAVE_SHIFT = 5;

        private const int NORMAL_LINE_WIDTH = 1;
		/// <summary>
		/// Also used for heavy barlines, line/bracket group symbols and (outside grace notes)
		/// beams.
		/// </summary>
		private const int BEAM_LINE_WIDTH = 4;

        private const int NORMAL_TEXT_WIDTH = 1;
        private const int DOT_WIDTH = 4;
		private const int PATH_WIDTH = 3;

		/// <summary>
		/// Scroll bar width in screen pixels; it is divided by zoomLevel wherever it is compared
		/// with page coordinates.
		/// </summary>
		private const int SCROLL_BAR_WIDTH = 20;

		private MusicFontCharacterFinder musicFontCharacterFinder = new MusicFontCharacterFinder();

        /// <summary>
        /// When true, every measure is drawn; otherwise isDrawableArea limits drawing to measures
        /// that overlap the scrolled view.
        /// </summary>
        private bool drawAllScore;
        /// <summary>
        /// When true, drawMeasure discards each drawn measure's cache and rebuilds it; drawScore
        /// resets it to false at the end of a pass.
        /// </summary>
        private bool refreshDrawingCacheData;

        private float zoomLevel;
        /// <summary>
        /// View height read in drawScrolling; moveScoreAcordingScrollBar divides by it, so it must
        /// have been set by a previous drawScore.
        /// </summary>
        private float heightScreen;

        /// <summary>
        /// Widest group symbol, computed once per pass in drawScoreParts; part names are shifted
        /// left by it so they clear braces and brackets.
        /// </summary>
        private float groupSymbolsLength;

		private float pageWidth;
		/// <summary>
		/// Scroll thumb offset within the track and thumb height, both in page units, recomputed by
		/// each drawScrolling.
		/// </summary>
		private float startY;
		private float heightSmall;
		/// <summary>
		/// Page counter for newPage; reset to 0 by drawScore and incremented by drawNewPage.
		/// </summary>
		private int curPage;

		/// <summary>
		/// Cursor results from the last drawCursor call, exposed through the getters at the end of
		/// the class.
		/// </summary>
		private int curMeasure;
		private double nextInstantDuration;
		private double previousInstantDuration;
		/// <summary>
		/// MIDI pitches of the event under the cursor; drawCursor replaces this list with a new
		/// instance rather than clearing it.
		/// </summary>
		private List<int> notasTocadas = new List<int>();

		private scorepartwise score;
		private DrawPerformer drawPerformer;
        private MusicXMLDataReader musicXMLDataReader;
		private List<scorepartwisePart> showableParts;
        private MusicXMLGraphicsCalculator musicXMLGraphicsCalculator;
		private MusicXMLMidiConversor midiConversor;
        /// <summary>
        /// Cache currently being filled or replayed; every draw helper appends to this object, so
        /// it must be set before any helper runs.
        /// </summary>
        private MeasureCacheDrawingOperations measureCacheDrawingOperations;

		public ScoreDrawer(DrawPerformer drawPerformer)
		{
			this.drawPerformer = drawPerformer;
		}

		/// <summary>
		/// Finds the measure holding curPlayPosition by adding measure durations until the running
		/// end passes it. Example: durations 4, 4, 4 and position 5 give end 4 (not past), then end
		/// 8 (past), so curMeasure = 1 with measureStartDuration = 4. A position beyond the whole
		/// score leaves curMeasure on the last measure. The method then picks the event inside that
		/// measure, collects its pitches and x, draws the cursor, and returns the cursor's top y,
		/// or 0 when there is nothing to place it on.
		/// </summary>
		public double drawCursor(double curPlayPosition)
		{

			double measureStartDuration = 0;
			double startNextInstant = 0;
			// Reset so that the no-measures path leaves curMeasure at 0.
			curMeasure = 0;
			if (musicXMLGraphicsCalculator != null && musicXMLGraphicsCalculator.getMeasureRepresentations().Count > 0)
			{

				for (int i = 0; i < musicXMLGraphicsCalculator.getMeasureRepresentations().Count; i++)
				{

					curMeasure = i;
					startNextInstant = measureStartDuration + musicXMLGraphicsCalculator.getDurationsMeasures()[i];
					if (startNextInstant > curPlayPosition)
					{
						break;
					}
					measureStartDuration = startNextInstant;

				}

				MeasureRepresentation measureRepresentation = musicXMLGraphicsCalculator.getMeasureRepresentations()[curMeasure];
				decimal xMeasureCursor = 0;
				double yMeasureCursorStart = 0;
				double yMeasureCursorEnd = 0;
				int curNoteIndex = 0;
				if (measureRepresentation.getMeasureData().Count > 0)
				{

					// Default for the next instant is the end of the measure; it is kept when
					// every event of the measure has already started.
					nextInstantDuration = startNextInstant;

					// Events are scanned in order: each started event whose first object is a
					// non-grace note becomes the current one, and the first event that starts
					// after the position gives nextInstantDuration and stops the scan. Grace notes
					// never become current, so the cursor stays on the preceding real note.
					for (int i = 0; i < measureRepresentation.getMeasureData().Count; i++)
					{

						if (curPlayPosition >= measureStartDuration + measureRepresentation.getDuracionesAcumuladas()[i])
						{
							List<object> musicalEvents = measureRepresentation.getMeasureData()[i];
							if (musicalEvents.Count > 0)
							{
								object obj = musicalEvents[0];
								if (obj.GetType() == typeof(note))
								{
									note note = (note)obj;
									if (!note.isGraceNote())
									{
										curNoteIndex = i;
									}
								}
							}
						}
						else
						{
							nextInstantDuration = measureStartDuration + measureRepresentation.getDuracionesAcumuladas()[i];
							break;
						}

					}

					// Start of the current event less 0.05. Example: measure start 4 and
					// accumulated offset 1.5 give 5.45.
					previousInstantDuration = measureStartDuration + measureRepresentation.getDuracionesAcumuladas()[curNoteIndex] - 0.05;
					List<object> curMusicalEvents = measureRepresentation.getMeasureData()[curNoteIndex];
					// A new list, so a list returned earlier by getNotasTocadas keeps the previous
					// pitches.
					notasTocadas = new List<int>();
					if (curMusicalEvents.Count > 0)
					{

						// -1 marks that no note has been seen yet; afterwards the minimum defaultx
						// keeps the cursor on the leftmost note of the event across all its parts.
						decimal firstXnote = -1;
						foreach (object obj in curMusicalEvents)
						{

							if (obj.GetType() == typeof(note))
							{

								note note = (note)obj;

								if (note.getPitch() != null || note.getUnpitched() != null)
								{

									// A converter is built for each pitched or unpitched note from
									// the current score.
									midiConversor = new MusicXMLMidiConversor(score);

									if (note.getUnpitched() != null)
									{
										// Unpitched notes pass their own track to getIntPitch;
										// pitched notes pass 0.
										notasTocadas.Add(midiConversor.getIntPitch(note, note.getUnpitched().track));
									}
									else
									{
										notasTocadas.Add(midiConversor.getIntPitch(note, 0));
									}

								}
								if (firstXnote == -1)
								{
									firstXnote = note.defaultx;
								}
								firstXnote = Math.Min(firstXnote, note.defaultx);

							}
						}

						xMeasureCursor = firstXnote;

					}
				}



				// x becomes absolute by adding the first measure's X. The cursor spans from the
				// first measure's top to the bottom of the last measure's lowest staff, so it
				// crosses every part of the system.
				if (measureRepresentation.getMeasures().Count > 0)
				{
					xMeasureCursor += (decimal)measureRepresentation.getMeasures()[0].X;
					yMeasureCursorStart = measureRepresentation.getMeasures()[0].Y;
					int lastMeasureIndex = measureRepresentation.getMeasures().Count - 1;
					scorepartwisePartMeasure measure = measureRepresentation.getMeasures()[lastMeasureIndex];
					int yMeasureCursorEndIndex = measure.YStaves.Count - 1;
					yMeasureCursorEnd = measure.Y + measure.YStaves[yMeasureCursorEndIndex] + musicXMLGraphicsCalculator.getStaffLenght();
				}

				// The rectangle starts half a quarter-note width left of the notehead and ends two
				// widths right of it, and extends LENGHT_NOTES_VERTICAL_LINE above and below the
				// staves.
				drawPerformer.drawRectCursor(
					((float)xMeasureCursor - musicXMLGraphicsCalculator.getNEGRA_WIDTH() / 2),
					(float)(yMeasureCursorStart - LENGHT_NOTES_VERTICAL_LINE),
					((float)xMeasureCursor +
					musicXMLGraphicsCalculator.getNEGRA_WIDTH() * 2),
					(float)(yMeasureCursorEnd + LENGHT_NOTES_VERTICAL_LINE));

				// Top y of the cursor's first measure, before the LENGHT_NOTES_VERTICAL_LINE
				// margin.
				return yMeasureCursorStart;

			}

			return 0;
		}

		/// <summary>
		/// Entry point for a full redraw. The stored fields are read by every helper and later by
		/// drawCursor, drawScrolling's partner moveScoreAcordingScrollBar, and isScrollArea, so one
		/// call to this method must come before those.
		/// </summary>
		public void drawScore(scorepartwise score,MusicXMLDataReader musicXMLDataReader,
		MusicXMLGraphicsCalculator musicXMLGraphicsCalculator,List<scorepartwisePart> showableParts,	
		bool drawAllScore,float zoomLevel, float pageWidth)
		{

			this.musicXMLDataReader = musicXMLDataReader;
			this.showableParts = showableParts;
			this.musicXMLGraphicsCalculator = musicXMLGraphicsCalculator;
			this.drawAllScore = drawAllScore;
            this.zoomLevel = zoomLevel;
			this.pageWidth = pageWidth;
			this.score = score;

			// Page 0 opens at y 0; drawNewPage may close it and open further pages, and the final
			// endPage closes whichever page is open last.
			curPage = 0;
			drawPerformer.newPage(0, curPage);
			drawScore();
			drawPerformer.endPage();

            // Caches rebuilt in this pass are kept for the next one unless
            // setRefreshDrawingCacheData(true) is called again.
            refreshDrawingCacheData = false;

		}

		/// <summary>
		/// Header texts come first, then the measures, then the rights text, and the scroll bar is
		/// added after everything else in the pass.
		/// </summary>
		private void drawScore()
		{

			drawTitle();
			drawSubtitle();
			drawComposer();
			drawPoet();

			drawScoreParts();

			drawCopyright();
            drawScrolling();

		}

		/// <summary>
		/// Each header text uses its own defaultx/defaulty, font size, justification and style;
		/// drawFormatedText skips absent texts.
		/// </summary>
		private void drawTitle()
		{
			drawFormatedText(musicXMLDataReader.getTitle());
		}
		private void drawSubtitle()
		{
			drawFormatedText(musicXMLDataReader.getSubTitle());
		}
		private void drawComposer()
		{
			drawFormatedText(musicXMLDataReader.getComposer());
		}
		private void drawPoet()
		{
			drawFormatedText(musicXMLDataReader.getPoet());
		}
		private void drawCopyright()
		{
			drawFormatedText(musicXMLDataReader.getRights());
		}

        /// <summary>
        /// Draws the scroll bar track over the currently visible window and the thumb inside it.
        /// actHeight is the scroll position in page units. The thumb offset and height scale with
        /// view/score height. Example: view 500, score height 2000, scroll 400 at zoom 1 give
        /// actHeight 400, startY = 500 × 400 / 2000 = 100 and heightSmall = 500 × 500 / 2000 = 125.
        /// </summary>
        private void drawScrolling()
        {
            float shadeFactor = 1.2f;
            float actHeight = drawPerformer.getScrollYPos() / zoomLevel;
            heightScreen = drawPerformer.getHeightView();
            startY = (float)(heightScreen * actHeight / musicXMLGraphicsCalculator.getScoreHeight());
            heightSmall = heightScreen * (float)(heightScreen / musicXMLGraphicsCalculator.getScoreHeight());

            drawPerformer.drawRect(pageWidth - SCROLL_BAR_WIDTH / zoomLevel
                , actHeight, pageWidth, actHeight + heightScreen, 224, 231, 233, 255);
            // The thumb colour is the track colour divided by 1.2 with byte truncation: 224, 231,
            // 233 become 186, 192, 194.
            drawPerformer.drawRect(pageWidth - SCROLL_BAR_WIDTH / zoomLevel
				, (actHeight + startY), pageWidth, (actHeight + startY) + heightSmall
                , (byte)(224 / shadeFactor), (byte)(231 / shadeFactor), (byte)(233 / shadeFactor), 255);
        }

		/// <summary>
		/// Converts a pointer y on the scroll bar into a score scroll position, with the pointer
		/// treated as the thumb's centre. Example with heightSmall 125, zoom 1, heightScreen 500,
		/// score height 2000: y 162.5 gives 100, 100 / 500 = 0.2 and 0.2 × 2000 = 400. The local
		/// startY hides the field of the same name. Before any drawScrolling, heightScreen is 0 and
		/// the float division gives infinity or NaN instead of throwing.
		/// </summary>
		public float moveScoreAcordingScrollBar(float y)
		{
			float halfHeightSmall = (heightSmall / 2) * zoomLevel;
			float startY = y - halfHeightSmall;
			float Porcent = startY / heightScreen;
			float newPos = (float)(musicXMLGraphicsCalculator.getScoreHeight() * Porcent);
			return newPos;
		}

		/// <summary>
		/// x is in screen pixels and is divided by zoom before the comparison. Example: pageWidth
		/// 800 and zoom 2 put the limit at 800 − 10 = 790 page units, which is 1580 screen pixels.
		/// </summary>
		public bool isScrollArea(float x)
		{
			return x / zoomLevel >= pageWidth - SCROLL_BAR_WIDTH / zoomLevel;
		}

		/// <summary>
		/// Skipped when the text element or its value is null.
		/// </summary>
		private void drawFormatedText(formattedtext formattedtext1)
		{

			if (formattedtext1 != null && formattedtext1.Value != null)
			{
				drawPerformer.drawTextNormalSymbol(
                    formattedtext1.Value,
					(float)formattedtext1.defaultx,
					(float)formattedtext1.defaulty,
					formattedtext1.fontsize,
					getAllign(formattedtext1),
					getTypeface(formattedtext1)
				);
			}

		}

		/// <summary>
		/// Any justification other than center or right, including an unset one, gives LEFT.
		/// </summary>
		private int getAllign(formattedtext formattedText)
		{

			if (formattedText.justify.Equals(leftcenterright.center))
			{
				return TextAlignCanvas.CENTER;
			}
			else if (formattedText.justify.Equals(leftcenterright.right))
			{
				return TextAlignCanvas.RIGHT;
			}
			else
			{
				return TextAlignCanvas.LEFT;
			}

		}

		/// <summary>
		/// Italic and bold together give ITALIC_BOLD. Otherwise bold is tested before italic, so
		/// each combination maps to exactly one typeface.
		/// </summary>
		private int getTypeface(formattedtext formattedText)
		{

			if (formattedText.fontstyle.Equals(fontstyle.italic))
			{

				if (formattedText.fontweight.Equals(fontweight.bold))
				{
					return TypefaceCanvas.ITALIC_BOLD;
				}

			}

			if (formattedText.fontweight.Equals(fontweight.bold))
			{
				return TypefaceCanvas.BOLD;
			}
			else if (formattedText.fontstyle.Equals(fontstyle.italic))
			{
				return TypefaceCanvas.ITALIC;
			}
			else
			{
				return TypefaceCanvas.NORMAL;
			}

		}

		/// <summary>
		/// Measures are visited by index up to the largest measure count; nothing is drawn when
		/// there are no showable parts.
		/// </summary>
		private void drawScoreParts()
		{

			if (showableParts != null && showableParts.Count > 0)
			{

				int measureNumbers = musicXMLDataReader.getMaxMeasureNumbers();
				groupSymbolsLength = (float)musicXMLGraphicsCalculator.getMaxGroupSymbol(score);

				for (int i = 0; i < measureNumbers; i++)
				{
					drawMeasure(i);
				}

			}

		}

		/// <summary>
		/// Only measures passing the visibility test have their page breaks and contents drawn, so
		/// curPage counts only the page breaks met in this pass.
		/// </summary>
		private void drawMeasure(int measureNumber)
		{

			if (drawAllScore || isDrawableArea(measureNumber))
			{

                drawNewPage(measureNumber);

                // Dropping the cache forces the cache-miss branch below to rebuild this measure.
                if (refreshDrawingCacheData)
                {
                    musicXMLGraphicsCalculator.getMeasureRepresentations()[measureNumber].setMeasureCacheDrawingOperations(null);
                }

				// On a miss, the new cache is stored on the measure representation before
				// drawNormalMeasure runs, because every helper appends to this field.
				measureCacheDrawingOperations = musicXMLGraphicsCalculator.getMeasureRepresentations()[measureNumber].getMeasureCacheDrawingOperations();
				if (measureCacheDrawingOperations == null)
				{

                    measureCacheDrawingOperations = new MeasureCacheDrawingOperations();
					musicXMLGraphicsCalculator.getMeasureRepresentations()[measureNumber].setMeasureCacheDrawingOperations(measureCacheDrawingOperations);
					drawNormalMeasure(measureNumber);

				}

				// Runs for new and reused caches alike; this is the only place the measure reaches
				// the DrawPerformer.
				measureCacheDrawingOperations.drawCacheMeasure(drawPerformer);

			}

		}

		/// <summary>
		/// Compares the system's vertical extent with the scrolled window. The top is the first
		/// part's measure Y minus DEFAULT_SYSTEM_DISTANCE. The bottom is the last part's Y plus
		/// twice (staff length + STAFF_DISTANCE). Both are scaled by zoom. A measure is drawn
		/// unless its top is below the window's bottom or its bottom is above the scroll position.
		/// </summary>
		private bool isDrawableArea(int measureNumber)
		{

			scorepartwisePartMeasure firstMeasure = showableParts[0].measure[measureNumber];
			scorepartwisePartMeasure lastMeasure = showableParts[showableParts.Count - 1].measure[measureNumber];

			float y = (float)((firstMeasure.Y - MusicXMLConstants.DEFAULT_SYSTEM_DISTANCE) * zoomLevel);
			if (y > drawPerformer.getScrollYPos() + drawPerformer.getHeightView() * zoomLevel)
			{
				return false;
			}

			double y2 = (float)((lastMeasure.Y + ((musicXMLGraphicsCalculator.getStaffLenght() + MusicXMLConstants.STAFF_DISTANCE) * 2)) * zoomLevel);
			if (y2 < drawPerformer.getScrollYPos())
			{
				return false;
			}

			return true;

		}

		/// <summary>
		/// The new-page flag is read from the first showable part only; the current page is closed
		/// and a new one opened at the system's top, with a division band just above it.
		/// </summary>
		private void drawNewPage(int measureNumber)
		{

            scorepartwisePartMeasure measure = showableParts[0].measure[measureNumber];

			if (measure.NewPage)
			{

				float yStart = (float)(measure.Y - MusicXMLConstants.DEFAULT_SYSTEM_DISTANCE);

				curPage += 1;
				drawPerformer.endPage();
				drawPerformer.newPage(yStart, curPage);

				drawPerformer.drawRectPageDivision(yStart - LENGHT_NEW_PAGE_DIVISION, pageWidth, LENGHT_NEW_PAGE_DIVISION);

			}

		}

		/// <summary>
		/// track is the index in showableParts, not in the score; parts with fewer measures than
		/// measureNumber are skipped.
		/// </summary>
		private void drawNormalMeasure(int measureNumber)
		{

			for (int track = 0; track < showableParts.Count; track++)
			{
				scorepartwisePart part = showableParts[track];
				if (part.measure != null && measureNumber < part.measure.Length)
				{
					scorepartwisePartMeasure measure = part.measure[measureNumber];
					drawMeasureOfPart(measure, measureNumber, track);
				}
			}

		}

		/// <summary>
		/// At the start of a line, group symbols are drawn for every part. The measure number and
		/// the system's left vertical line are drawn only for the first part. The measure number is
		/// also skipped for the first measure. Every part gets its name. Staff lines and contents
		/// are drawn for each measure.
		/// </summary>
		private void drawMeasureOfPart(scorepartwisePartMeasure measure, int measureNumber, int track)
		{

			if (measure.NewLine)
			{
				//If is a new Line, then...
				drawGroupSymbols(measureNumber);
				if (track == 0)
				{
					if (measureNumber > 0)
					{
						drawMeasureNumber(measure, measureNumber);
					}
					drawVerticalLine(measureNumber);
				}
				drawPartName(measure, measure.X, measure.Y, track, measureNumber);
			}
			// One staff per YStaves entry, each placed at its offset below the measure's Y.
			for (int i = 0; i < measure.YStaves.Count; i++)
			{
				drawStaffLines(measure, (float)measure.YStaves[i]);
			}
			drawMusicData(measure, track);

		}

		/// <summary>
		/// Five horizontal lines spaced by the calculator's staff spacing, plus vertical borders at
		/// the measure's left and right edges from the top line down to staff length.
		/// </summary>
		private void drawStaffLines(scorepartwisePartMeasure measure, float yStaffAdded)
		{

			float x1 = measure.X + (float)measure.width;
			float y1 = measure.Y + yStaffAdded;
			float y2 = y1 + musicXMLGraphicsCalculator.getStaffLenght();

			for (int i = 0; i < 5; i++)
			{
				float yAux = y1 + (musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF() * i);
				measureCacheDrawingOperations.getDrawLineList().Add(
                   new drawLine(measure.X, yAux, x1, yAux, NORMAL_LINE_WIDTH));
			}
			measureCacheDrawingOperations.getDrawLineList().Add(
                  new drawLine(measure.X, y1, measure.X, y2, NORMAL_LINE_WIDTH));
			measureCacheDrawingOperations.getDrawLineList().Add(
                  new drawLine(x1, y1, x1, y2, NORMAL_LINE_WIDTH));
		}

		/// <summary>
		/// The line runs from the first part's measure top to the top of the last part's lowest
		/// staff, at the first part's X.
		/// </summary>
		private void drawVerticalLine(int measureNumber)
		{

			scorepartwisePartMeasure firstMeasure = showableParts[0].measure[measureNumber];
			scorepartwisePartMeasure lastMeasure = showableParts[showableParts.Count - 1].measure[measureNumber];

            measureCacheDrawingOperations.getDrawLineList().Add(
                new drawLine(firstMeasure.X, firstMeasure.Y, firstMeasure.X,
                    lastMeasure.Y + (float)lastMeasure.YStaves[lastMeasure.YStaves.Count - 1], NORMAL_LINE_WIDTH));

		}

		/// <summary>
		/// The label is the index plus one (index 4 shows "5"), centred on the measure's X and
		/// SEPARATION_MEASURE_NUMBER above its Y.
		/// </summary>
		private void drawMeasureNumber(scorepartwisePartMeasure measure, int measureNumber)
		{

			formattedtext fontstyle = new formattedtext();
			fontstyle.justify = leftcenterright.center;
			int number = measureNumber + 1;
			string text = "" + number;

            measureCacheDrawingOperations.getDrawTextNormalSymbolList().Add(new drawTextNormalSymbol(
                text, measure.X, measure.Y - SEPARATION_MEASURE_NUMBER, FONT_SIZE_NUMBERS,
                    getAllign(fontstyle), getTypeface(fontstyle)));

		}

		/// <summary>
		/// Each group symbol with both part indices set and both inside showableParts spans from
		/// the start part's top to the bottom of the end part's lowest staff, shifted by its
		/// defaultx. Values other than brace, line, bracket and square draw nothing.
		/// </summary>
		private void drawGroupSymbols(int measureNumber)
		{

			if (score.groupSymbols != null)
			{
				foreach (groupsymbol g in score.groupSymbols)
				{
					if (g.startIndex != null && g.endIndex != null)
					{

						int startTrack = (int)g.startIndex;
						int endTrack = (int)g.endIndex;

						if (startTrack < showableParts.Count && endTrack < showableParts.Count)
						{
							scorepartwisePartMeasure start = showableParts[startTrack].measure[measureNumber];
							scorepartwisePartMeasure end = showableParts[endTrack].measure[measureNumber];

							float xMeasureStart = start.X + (float)g.defaultx;
							float yMeasureEnd = end.Y + (float)end.YStaves[end.YStaves.Count - 1] + musicXMLGraphicsCalculator.getStaffLenght();

							if (g.Value.Equals(groupsymbolvalue.brace))
							{
								drawBrace(xMeasureStart, start.Y, yMeasureEnd);
							}
							else if (g.Value.Equals(groupsymbolvalue.line))
							{
								drawLine(xMeasureStart, start.Y, yMeasureEnd);
							}
							else if (g.Value.Equals(groupsymbolvalue.bracket))
							{
								drawBracket(xMeasureStart, start.Y, yMeasureEnd);
							}
							else if (g.Value.Equals(groupsymbolvalue.square))
							{
								drawSquare(xMeasureStart, start.Y, yMeasureEnd);
							}

						}
                        
					}

				}

			}

		}

		/// <summary>
		/// Draws the upper and lower brace glyphs, both anchored at the vertical midpoint. Example:
		/// a span of 200 gives font size 80 and text width 0.75.
		/// </summary>
		private void drawBrace(float xMeasureStart, float yMeasureStart, float yMeasureEnd)
		{

			float yAux = (yMeasureStart + yMeasureEnd) / 2;

			float deltaY = yMeasureEnd - yMeasureStart;

			float fontSize = CONSTANT_FONT_SIZE__BRACE * deltaY;
			float textWidth = CONSTANT_FONT_WIDTH_BRACE / deltaY;

			measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                musicFontCharacterFinder.getCharacterLlavesSuperior(), xMeasureStart, yAux, fontSize, textWidth, TextAlignCanvas.LEFT));

            measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                musicFontCharacterFinder.getCharacterLlavesInferior(), xMeasureStart, yAux, fontSize, textWidth, TextAlignCanvas.LEFT));

		}

		/// <summary>
		/// A single thick vertical line.
		/// </summary>
		private void drawLine(float xMeasureStart, float yMeasureStart, float yMeasureEnd)
		{

            measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xMeasureStart, yMeasureStart, xMeasureStart, yMeasureEnd, BEAM_LINE_WIDTH));

		}

		/// <summary>
		/// A thick line plus top and bottom bracket hooks, each moved 2 left and 4 toward the
		/// centre.
		/// </summary>
		private void drawBracket(float xMeasureStart, float yMeasureStart, float yMeasureEnd)
		{

            measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xMeasureStart, yMeasureStart, xMeasureStart, yMeasureEnd, BEAM_LINE_WIDTH));
            measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                musicFontCharacterFinder.getCharacterBracketSuperior(), xMeasureStart - 2, yMeasureStart + 4, FONT_SIZE_BRACKET, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));
            measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                musicFontCharacterFinder.getCharacterBracketInferior(), xMeasureStart - 2, yMeasureEnd - 4, FONT_SIZE_BRACKET, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));

		}

		/// <summary>
		/// A thin vertical line with 5-unit ticks to the right at both ends.
		/// </summary>
		private void drawSquare(float xMeasureStart, float yMeasureStart, float yMeasureEnd)
		{

            measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xMeasureStart, yMeasureStart, xMeasureStart, yMeasureEnd, NORMAL_LINE_WIDTH));
            measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xMeasureStart, yMeasureStart, xMeasureStart + 5, yMeasureStart, NORMAL_LINE_WIDTH));
            measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xMeasureStart, yMeasureEnd, xMeasureStart + 5, yMeasureEnd, NORMAL_LINE_WIDTH));

		}

		/// <summary>
		/// The first measure shows the full (possibly multi-line) part name; later line starts show
		/// the abbreviation as a single entry. Text is right-aligned 10 units plus the group symbol
		/// width left of the measure. The first line sits 5 below the middle of the part. Example:
		/// YStaves [0, 80] and staff length 40 put the first line at Y + 65 and a second line at Y
		/// + 85.
		/// </summary>
		private void drawPartName(scorepartwisePartMeasure measure, float xMesure, float yMeasure, int track, int measureNumber)
		{

			List<string> names = new List<string>();

			if (measureNumber > 0)
			{
				names.Add(musicXMLDataReader.getPartAbreviation(showableParts[track].id));
			}
			else
			{
				names = musicXMLDataReader.getPartNameMultiline(showableParts[track].id);
			}

			int displacement = 0;
			formattedtext format = new formattedtext();
			format.justify = leftcenterright.right;

			for (int j = 0; j < names.Count; j++)
			{

				string name = names[j];
				float yStaffLength = (float)((measure.YStaves[measure.YStaves.Count - 1] + musicXMLGraphicsCalculator.getStaffLenght()) / 2);

                measureCacheDrawingOperations.getDrawTextNormalSymbolList().Add(new drawTextNormalSymbol(
                    name, (xMesure - 10 - groupSymbolsLength), (yMeasure + displacement + yStaffLength + 5),
                    FONT_SIZE_NUMBERS, getAllign(format), getTypeface(format)));

				displacement += 20;

			}

		}

		/// <summary>
		/// Extra data is drawn before the measure's own items.
		/// </summary>
		private void drawMusicData(scorepartwisePartMeasure measure, int track)
		{

			if (measure.MeasureExtraData != null)
			{
				foreach (object musicData in measure.MeasureExtraData)
				{
					parseMusicData(musicData, measure, track);
				}
			}
			if (measure.Items != null)
			{
				foreach (object musicData in measure.Items)
				{
					parseMusicData(musicData, measure, track);
				}
			}

		}

		/// <summary>
		/// Dispatch uses exact runtime type equality, so a derived type would match none of the
		/// branches. A note is placed on its own staff, whose number is 1-based.
		/// </summary>
		private void parseMusicData(object musicData, scorepartwisePartMeasure measure, int track)
		{

			if (musicData.GetType() == typeof(attributes))
			{
				drawAttributes((attributes)musicData, measure, measure.X, measure.Y, track);
			}
			if (musicData.GetType() == typeof(note))
			{
				note note = (note)musicData;
				float yStaffAdded = measure.Y + (float)measure.YStaves[note.getStaffN() - 1];
				if (note.isRest())
				{
					drawRest(note, measure.X, yStaffAdded);
				}
				else
				{
					drawNote(note, measure.X, yStaffAdded, track);
				}
			}
			if (musicData.GetType() == typeof(direction))
			{
				drawDirection(measure, (direction)musicData, measure.X, measure.Y);
			}
			if (musicData.GetType() == typeof(barline))
			{
				drawBarline(measure, (barline)musicData, measure.X, measure.Y);
			}
			if (musicData.GetType() == typeof(slur))
			{
				drawSlur((slur)musicData, measure.X, measure.Y);
			}

		}

		/// <summary>
		/// The clef, key and time numbers are 1-based staff indices; int.Parse throws when a key or
		/// time number is null or not numeric.
		/// </summary>
		private void drawAttributes(attributes attributes, scorepartwisePartMeasure measure, float measureX, float measureY, int track)
		{
			if (attributes.clef != null)
			{
				foreach (clef clef in attributes.clef)
				{
					float yStaffAdded = (float)measure.YStaves[clef.getNumberInt() - 1];
					drawClef(clef, measureX, measureY + yStaffAdded);
				}
			}

			if (attributes.key != null)
			{
				foreach (key key in attributes.key)
				{
					float yStaffAdded = (float)measure.YStaves[int.Parse(key.number) - 1];
					drawKeySignature(key, measureX, measureY + yStaffAdded);
				}
			}

			if (attributes.time != null)
			{
				foreach (time time in attributes.time)
				{
					float yStaffAdded = (float)measure.YStaves[int.Parse(time.number) - 1];
					drawTimeSignature(time, measureX, measureY + yStaffAdded);
				}
			}
		}

		/// <summary>
		/// The clef glyph is placed at defaultx and at defaulty subtracted from the staff top. Cue
		/// clefs scale the glyph, the octave text and its horizontal offset by the same factor.
		/// </summary>
		private void drawClef(clef clef1, float measureX, float measureY)
		{

            string symbol1 = musicFontCharacterFinder.getCharacterClef(clef1.sign);

            float actClefX = (measureX + (float)clef1.defaultx);
			float actClefY = (measureY - (float)clef1.defaulty);

			float fontSize = FONT_SIZE_CLEFS;
			float fontOctaveSize = FONT_SIZE_OCTAVE;

			float separacion = musicXMLGraphicsCalculator.getCLEF_WIDTH() / 2; ;

			if (clef1.size.Equals(symbolsize.cue))
			{
				fontSize *= musicXMLGraphicsCalculator.getFACTOR_CLEF();
				fontOctaveSize *= musicXMLGraphicsCalculator.getFACTOR_CLEF();
				separacion *= musicXMLGraphicsCalculator.getFACTOR_CLEF();
			}
            
			measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(
				new drawTextForteSymbol(symbol1, actClefX, actClefY, fontSize, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));

			// The octave text is centred half a clef width right of the clef, with its vertical
			// offset from the calculator.
			if (clef1.clefoctavechange != null)
			{

				formattedtext format = new formattedtext();
				format.justify = leftcenterright.center;

				string octaveDisplay = musicXMLGraphicsCalculator.getClefOctaveDisplay(clef1);
				float actcliffOctaveY = actClefY + (float)musicXMLGraphicsCalculator.getClefOctaveDesp(clef1);

				measureCacheDrawingOperations.getDrawTextNormalSymbolList().Add(new drawTextNormalSymbol(
                    octaveDisplay, actClefX + separacion, actcliffOctaveY,
                    fontOctaveSize, getAllign(format), getTypeface(format)));

			}

		}

		private void drawKeySignature(key key1, float measureX, float measureY)
		{
			if (key1.accidentals != null)
			{
				foreach (accidental accidental in key1.accidentals)
				{
					drawAccidental(accidental, measureX, measureY);
				}
			}
		}

		/// <summary>
		/// Nothing is drawn when the accidental has no value or the font has no glyph for it.
		/// </summary>
		private void drawAccidental(accidental accidental, float measureX, float measureY)
		{
			if (!accidental.isAccidentalValueNull())
			{
				string symbol = musicFontCharacterFinder.getCharacterAccidental(accidental.Value);
				if (symbol != null)
				{
					measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                        symbol, measureX + (float)accidental.defaultx, measureY - (float)accidental.defaulty, FONT_SIZE_ACCIDENTAL, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));
				}
			}
		}

		/// <summary>
		/// A time symbol is drawn as one glyph. Otherwise each numerator string is centred at the
		/// time position and each denominator is centred two staff spaces lower.
		/// </summary>
		private void drawTimeSignature(time time, float measureX, float measureY)
		{

			float actTimeX = measureX + (float)time.defaultx;
			float actTimeY = measureY - (float)time.defaulty;

			if (!time.isNullSymbol())
			{

                string symbol = musicFontCharacterFinder.getCharacterTimeSignature(time.symbol);

                measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                    symbol, actTimeX, actTimeY, FONT_SIZE_TIME, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));

			}
			else
			{

				if (time.beats != null && time.beats.Length > 0)
				{
					foreach (object numerator in time.beats)
					{
						string num = (string)numerator;
                        measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                            num, actTimeX, actTimeY, FONT_SIZE_TIME, NORMAL_TEXT_WIDTH, TextAlignCanvas.CENTER));
					}
				}

				if (time.beats != null && time.beatType.Length > 0)
				{
					foreach (object denominator in time.beatType)
					{
						string den = (string)denominator;
                        measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                            den, actTimeX, actTimeY + (musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF() * 2), FONT_SIZE_TIME, NORMAL_TEXT_WIDTH, TextAlignCanvas.CENTER));
					}
				}

			}

		}

		/// <summary>
		/// barline1.X is where the second line goes; the first line sits getSEPARATION_BARLINES to
		/// its left. Both lines run from the measure top to the bottom of the lowest staff. Repeat
		/// dots and the repeat count are added only when a repeat is present.
		/// </summary>
		private void drawBarline(scorepartwisePartMeasure measure, barline barline1, float measureX, float measureY)
		{

			//Las barline van desplazadas
			float x = barline1.X;
			float xx = x - musicXMLGraphicsCalculator.getSEPARATION_BARLINES();
            float yy = (float)measure.YStaves[measure.YStaves.Count - 1] + musicXMLGraphicsCalculator.getStaffLenght();

            drawLinesBarline(barline1, measureX, measureY, yy, xx, x);

            if (barline1.repeat != null)
            {
                drawPointsBarline(measure, barline1, measureX, measureY, xx, x);
                drawNumberBarline(barline1, measureX, measureY, xx);
            }
            if (barline1.ending != null)
			{
				drawEndingBarline(barline1.ending, measureX, measureY);
			}

		}

        /// <summary>
        /// The bar style's enum name is split after its fifth character: the first part styles the
        /// left line and the rest the right line. For example, a name of "lightheavy" would give a
        /// light line at xBarline and a heavy one at xBarline2. A name of five or fewer characters
        /// draws nothing.
        /// </summary>
        private void drawLinesBarline(barline barline1, float measureX, float measureY, float heightBarline, 
            float xBarline, float xBarline2)
        {

            if (barline1.barstyle != null)
            {
                string barstyle = Enum.GetName(typeof(barstyle), barline1.barstyle);

                if (barstyle != null && barstyle.Length > 5)
                {
                    drawLinesBar(barstyle.Substring(0, 5), measureX + xBarline, measureY, heightBarline);
                    drawLinesBar(barstyle.Substring(5), measureX + xBarline2, measureY, heightBarline);
                }
            }

        }

		/// <summary>
		/// Heavy parts use BEAM_LINE_WIDTH (4); any other part uses width 1.
		/// </summary>
		private void drawLinesBar(string style, float xBarline, float yBarline,
		                          float heightBarline)
		{

			float width = NORMAL_LINE_WIDTH;
			if (style.Equals(MusicXMLConstants.BarStyleHeavy))
			{
				width = BEAM_LINE_WIDTH;
			}
            measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xBarline, yBarline, xBarline, yBarline + heightBarline, width));

		}

        /// <summary>
        /// Dots go getSEPARATION_BALINES_DOTS left of the first line, or right of the second line
        /// for a forward repeat. Each staff gets two dots, half a staff space above and below its
        /// middle.
        /// </summary>
        private void drawPointsBarline(scorepartwisePartMeasure measure, barline barline1, float measureX, float measureY, float xBarline, float xBarline2)
        {
            repeat repeat1 = barline1.repeat;
            float xAux = xBarline - musicXMLGraphicsCalculator.getSEPARATION_BALINES_DOTS();

            if (repeat1.direction.Equals(backwardforward.forward))
            {

                xAux = xBarline2 + musicXMLGraphicsCalculator.getSEPARATION_BALINES_DOTS();

            }

            for (int t = 0; t < measure.YStaves.Count; t++)
            {

                float yStaffAdded = (float)measure.YStaves[t] + (musicXMLGraphicsCalculator.getStaffLenght() / 2);

                measureCacheDrawingOperations.getDrawPointList().Add(new drawPoint(measureX + xAux, measureY + (yStaffAdded - (musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF() / 2)), DOT_WIDTH));

                measureCacheDrawingOperations.getDrawPointList().Add(new drawPoint(measureX + xAux, measureY + (yStaffAdded + (musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF() / 2)), DOT_WIDTH));

            }

        }

        /// <summary>
        /// The repeat count is centred over the first line, one staff space above the barline's Y.
        /// </summary>
        private void drawNumberBarline(barline barline1, float measureX, float measureY, float xBarline)
        {

            repeat repeat1 = barline1.repeat;

            if (repeat1.times != null)
            {

                measureCacheDrawingOperations.getDrawTextNormalSymbolList().Add(new drawTextNormalSymbol(
                    repeat1.times, (measureX + xBarline), (measureY + barline1.Y - musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF()),
                    FONT_SIZE_REPEATS, TextAlignCanvas.CENTER, TypefaceCanvas.NORMAL));

            }

        }

		/// <summary>
		/// A start ending draws its left hook, the top line up to 5 short of endlength, and the
		/// "N." label 5 right and two staff spaces down. It also draws a right hook unless divided.
		/// A divided stop ending draws only a left hook and top line.
		/// </summary>
		private void drawEndingBarline(ending ending1, float measureX, float measureY)
		{

			float actEndingX = measureX + (float)ending1.defaultx;
			float actEndingY = measureY - (float)ending1.defaulty;

			float actTextEndingX = actEndingX + 5;
			float actTextEndingY = actEndingY + (musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF() * 2);

            float endLine = (actEndingX + (float)ending1.endlength - 5);

			if(ending1.type.Equals(startstopdiscontinue.start)){

				if(!ending1.divided)
					measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(endLine, actEndingY, endLine, actEndingY + (musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF() * 2), NORMAL_LINE_WIDTH));	

				measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(actEndingX, actEndingY, actEndingX, actEndingY + (musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF() * 2), NORMAL_LINE_WIDTH));	
				measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(actEndingX, actEndingY, endLine, actEndingY, NORMAL_LINE_WIDTH));

				if(ending1.number != null)
				{
                    string number = ending1.number + ".";
                    measureCacheDrawingOperations.getDrawTextNormalSymbolList().Add(new drawTextNormalSymbol(
                        number, actTextEndingX, actTextEndingY, FONT_SIZE_ENDINGS, TextAlignCanvas.LEFT, TypefaceCanvas.NORMAL));
				}

			}

			if(ending1.type.Equals(startstopdiscontinue.stop) && ending1.divided){

				measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(actEndingX, actEndingY, actEndingX, actEndingY + (musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF() * 2), NORMAL_LINE_WIDTH));	
				measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(actEndingX, actEndingY, endLine, actEndingY, NORMAL_LINE_WIDTH));

			}

		}

		/// <summary>
		/// Offsets y to the direction's staff (1-based). Items and ItemsElementName are parallel
		/// arrays. Within one direction-type the last metronome and last words are kept. A
		/// metronome wins and receives the words as tempo text, and words alone are drawn only when
		/// no metronome is present.
		/// </summary>
		private void drawDirection(scorepartwisePartMeasure measure, direction direction1, float measureX, float measureY)
		{

			if (direction1.directiontype != null)
			{

				measureY += (float)measure.YStaves[direction1.getStaffN() - 1];

				foreach (directiontype directiontype in direction1.directiontype)
				{

					if (directiontype.Items != null)
					{

						metronome metronome = null;
						formattedtext formattedtext = null;

						for (int i = 0; i < directiontype.Items.Length; i++)
						{

							ItemsChoiceType7 choiceType = directiontype.ItemsElementName[i];
							object obj = directiontype.Items[i];

							if (choiceType == ItemsChoiceType7.dynamics)
							{

								dynamics dynamics = (dynamics)obj;
                                
								// Each dynamic has its own glyph and defaultx/defaulty.
								for (int j = 0; j < dynamics.ItemsElementName.Length; j++)
								{

									empty empty1 = (empty)dynamics.Items[j];
									ItemsChoiceType5 choiceType1 = dynamics.ItemsElementName[j];
									drawDynamic(choiceType1, empty1, measureX, measureY);

								}

							}
							if (choiceType == ItemsChoiceType7.pedal)
							{
								drawPedal((pedal)obj, measureX, measureY);
							}
							if (choiceType == ItemsChoiceType7.wedge)
							{
								drawCrescendo((wedge)obj, measureX, measureY);
							}
							if (choiceType == ItemsChoiceType7.octaveshift)
							{
								drawOctaveShift((octaveshift)obj, measureX, measureY);
							}
							if (choiceType == ItemsChoiceType7.segno)
							{
								drawSegno(measureX, measureY);
							}
							if (choiceType == ItemsChoiceType7.coda)
							{
								drawCoda(measureX, measureY);
							}
							if (choiceType == ItemsChoiceType7.metronome)
							{
								metronome = (metronome)obj;
							}
							if (choiceType == ItemsChoiceType7.words)
							{
								formattedtext = (formattedtext)obj;
							}

						}

						if (metronome != null)
						{
							string wordsTempo = musicXMLDataReader.getWordsStr(formattedtext);
							drawTempoMark(metronome, wordsTempo, measureX, measureY);
						}
						else if (formattedtext != null)
						{
							drawWords(formattedtext, measureX, measureY);
						}                        

					}

				}

			}

		}

		/// <summary>
		/// Nothing is drawn when the font has no glyph for this dynamic.
		/// </summary>
		private void drawDynamic(ItemsChoiceType5 dynamics, empty empty1, float measureX, float measureY)
		{

			string symbol = musicFontCharacterFinder.getCharacterDynamic(dynamics);

			if (symbol != null)
			{

                measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                    symbol, measureX + (float)empty1.defaultx, measureY - (float)empty1.defaulty,
                    FONT_SIZE_DYMANICS, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));

			}

		}

		private void drawPedal(pedal pedal1, float measureX, float measureY)
		{
			string symbol = musicFontCharacterFinder.getCharacterPedal(pedal1.type);
			measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                symbol, measureX + (float)pedal1.defaultx, measureY - (float)pedal1.defaulty,
                FONT_SIZE_PEDAL, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));
		}

		/// <summary>
		/// Skipped when spacelength is missing. A crescendo opens from ±dis to ±10, and a
		/// diminuendo closes from ±10 to ±dis. dis is 5 for an added start or a divided diminuendo,
		/// else 0. Example: measureX 300, measureY 100, defaultx 20, defaulty -60, spacelength 100,
		/// crescendo, not added: lines from (320, 160) to (420, 150) and (420, 170).
		/// </summary>
		private void drawCrescendo(wedge wedge1, float measureX, float measureY)
		{

			if (!wedge1.isSpaceLenghtNull())
			{

				float dis = 0;
				if (wedge1.added)
				{
					dis = LENGHT_CRESCENDO / 4;
				}

				float xCrescStart = measureX + (float)wedge1.defaultx;
				float xCrescEnd = xCrescStart + (float)wedge1.spacelength;
				float yCresc = measureY - (float)wedge1.defaulty;

				wedgetype? wedgeType = wedge1.type;

				if (wedgeType.Equals(wedgetype.crescendo))
				{

                    measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xCrescStart, yCresc - dis, xCrescEnd, yCresc - (LENGHT_CRESCENDO / 2), NORMAL_LINE_WIDTH));
                    measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xCrescStart, yCresc + dis, xCrescEnd, yCresc + (LENGHT_CRESCENDO / 2), NORMAL_LINE_WIDTH));

				}
				if (wedgeType.Equals(wedgetype.diminuendo))
				{

					if (wedge1.divided)
					{
						dis = LENGHT_CRESCENDO / 4;
					}

                    measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xCrescStart, yCresc - (LENGHT_CRESCENDO / 2), xCrescEnd, yCresc - dis, NORMAL_LINE_WIDTH));
                    measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xCrescStart, yCresc + (LENGHT_CRESCENDO / 2), xCrescEnd, yCresc + dis, NORMAL_LINE_WIDTH));

				}
				// A stop wedge ends at its own defaultx and reaches spacelength back; its shape
				// comes from otherType.
				if (wedgeType.Equals(wedgetype.stop))
				{

					xCrescEnd = measureX + (float)wedge1.defaultx;
					xCrescStart = xCrescEnd - (float)wedge1.spacelength;

					wedgeType = wedge1.otherType;

					if (wedgeType != null)
					{

						if (wedgeType.Equals(wedgetype.crescendo))
						{
							if (wedge1.divided)
							{
								dis = LENGHT_CRESCENDO / 4;
							}

                            measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xCrescStart, yCresc - dis, xCrescEnd, yCresc - (LENGHT_CRESCENDO / 2), NORMAL_LINE_WIDTH));
                            measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xCrescStart, yCresc + dis, xCrescEnd, yCresc + (LENGHT_CRESCENDO / 2), NORMAL_LINE_WIDTH));

						}
						if (wedgeType.Equals(wedgetype.diminuendo))
						{

                            measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xCrescStart, yCresc - (LENGHT_CRESCENDO / 2), xCrescEnd, yCresc - dis, NORMAL_LINE_WIDTH));
                            measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(xCrescStart, yCresc + (LENGHT_CRESCENDO / 2), xCrescEnd, yCresc + dis, NORMAL_LINE_WIDTH));

						}

					}

				}

			}

		}

		/// <summary>
		/// Skipped without spacelength. dir is -5 when the line is above the staff and +5 when
		/// defaulty is negative. The end hook is two segments, from 0 to -dir and from -2·dir to
		/// -3·dir. Example: defaulty 30 gives segments from y to y + 5 and from y + 10 to y + 15.
		/// </summary>
		private void drawOctaveShift(octaveshift octaveShift1, float measureX, float measureY)
		{

			if (octaveShift1.isSpaceLenghtNull())
			{
				return;
			}

			float dir = -LENGHT_LINE_OCTAVE_SHIFT;
			float yAbsolute = measureY - (float)octaveShift1.defaulty;

			if (octaveShift1.defaulty < 0)
			{
				dir *= -1;
			}

			float startX = measureX + (float)octaveShift1.defaultx;
			float endX = startX + (float)octaveShift1.spacelength;

			updownstopcontinue? otherType = octaveShift1.type;

			// A stop element ends at its own defaultx and extends spacelength back.
			if (otherType.Equals(updownstopcontinue.stop))
			{
				endX = measureX + (float)octaveShift1.defaultx;
				startX = endX - (float)octaveShift1.spacelength;
			}

			if (octaveShift1.otherType.HasValue)
			{
				otherType = octaveShift1.otherType;
			}

			// Dashes start 20 after startX to leave room for the glyph, then run 5 long every 10.
			// Example: startX 100, endX 150 give dashes 120–125, 130–135, 140–145.
			for (float i = startX + (LENGHT_LINE_OCTAVE_SHIFT * 4); i < endX; i += (LENGHT_LINE_OCTAVE_SHIFT * 2))
			{
                measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(i, yAbsolute, i + LENGHT_LINE_OCTAVE_SHIFT, yAbsolute, NORMAL_LINE_WIDTH));
			}
            // The glyph key is the enum name of otherType (or type) followed by the size; no glyph
            // is drawn when the lookup returns null.
            string octavename = Enum.GetName(typeof(updownstopcontinue), otherType);
            string symbol = musicFontCharacterFinder.getCharacterOctaveShift(octavename + octaveShift1.size);
            if (symbol != null)
            {
                measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                    symbol, startX, yAbsolute, FONT_SIZE_OCTAVE_SHIFTS, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));
            }

			if (!octaveShift1.divided)
			{
				measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(endX, yAbsolute, endX, yAbsolute - dir, NORMAL_LINE_WIDTH));
				measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(endX, yAbsolute - (dir * 2), endX, yAbsolute - (dir * 3), NORMAL_LINE_WIDTH));
			}

		}

		/// <summary>
		/// Segno and coda sit 8 units left of the measure start and two staff spaces above its top;
		/// coda also uses a narrower text width.
		/// </summary>
		private void drawSegno(float measureX, float measureY)
		{
			measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                musicFontCharacterFinder.getCharacterSegno(), measureX - (SEPARATION_LINES_IN_STAFF * 0.8f), 
                    (measureY - (musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF() * 2)), FONT_SIZE_SEGNO, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));
		}

		private void drawCoda(float measureX, float measureY)
		{
			measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                musicFontCharacterFinder.getCharacterCoda(), measureX - (SEPARATION_LINES_IN_STAFF * 0.8f),
                    (measureY - (musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF() * 2)), FONT_SIZE_CODA, CODA_TEXT_WIDTH, TextAlignCanvas.LEFT));
		}

		/// <summary>
		/// Drawn only when both defaultx and defaulty are set; the text is built by getTempoDisplay
		/// from the metronome and any words.
		/// </summary>
		private void drawTempoMark(metronome metronome1, string wordsTempo, float measureX, float measureY)
		{

			if (metronome1.defaultx != null)
			{

				if (metronome1.defaulty != null)
				{

					float actTempoX = measureX + (float)metronome1.defaultx;
					float actTempoY = measureY - (float)metronome1.defaulty;

                    string tempoDisplay = musicXMLGraphicsCalculator.getTempoDisplay(metronome1, wordsTempo, musicFontCharacterFinder);
					measureCacheDrawingOperations.getDrawTextNormalSymbolList().Add(new drawTextNormalSymbol(
                        tempoDisplay, actTempoX, actTempoY, FONT_SIZE_WORDS,
                        TextAlignCanvas.LEFT, TypefaceCanvas.NORMAL));

				}

			}

		}

		private void drawWords(formattedtext word, float measureX, float measureY)
		{

			float actWordX = (measureX + (float)word.defaultx);
			float actWordY = (measureY - (float)word.defaulty);

			measureCacheDrawingOperations.getDrawTextNormalSymbolList().Add(new drawTextNormalSymbol(
                word.Value, actWordX, actWordY, FONT_SIZE_WORDS, getAllign(word), getTypeface(word)));

		}

		/// <summary>
		/// The notehead, ledger lines and stem are drawn only when the note has a type. A note with
		/// beam data draws beam segments; otherwise drawCorcheas adds flags when stem data allows.
		/// </summary>
		private void drawNote(note note, float measureX, float measureY, int track)
		{

			if (note.type != null)
			{
				drawNoteSymbol(note, measureX, measureY, track);
				drawLinesOver(note, measureX, measureY);
				drawStick(note, measureX, measureY);
			}
			if (note.notations != null)
			{
				drawNotations(note, note.stem, measureX, measureY);
			}
			if (note.accidental != null)
			{
				drawAccidental(note.accidental, measureX, measureY);
			}
			if (note.dot != null)
			{
				drawDots(note.dot, measureX, measureY);
			}
			if (note.ItemsElementName != null)
			{
				for (int i = 0; i < note.ItemsElementName.Length; i++)
				{
					if (note.ItemsElementName[i] == ItemsChoiceType1.tie)
					{
						drawTies((tie)note.Items[i], measureX, measureY);
					}
				}
			}
			if (note.lyric != null)
			{
				drawLyrics(note.lyric, measureX, measureY);
			}

			if (note.beam != null)
			{
				drawBeams(note, measureX, measureY);
			}
			else
			{
				drawCorcheas(note, measureX, measureY);
			}

		}

        /// <summary>
        /// Any unpitched item replaces the type glyph with a percussion glyph from the reader.
        /// Grace notes shrink by FACTOR_GRACE.
        /// </summary>
        private void drawNoteSymbol(note note, float measureX, float measureY, int track)
        {
            string symbol = musicFontCharacterFinder.getCharacterNote(note.type.Value);
            if (note.Items != null)
            {
                foreach (object o in note.Items)
                {
                    if (o.GetType() == typeof(unpitched))
                    {
                        symbol = musicXMLDataReader.getPercussionSymbolNote(note, track, musicFontCharacterFinder);
                    }
                }
            }
            if (symbol != null)
            {

                float noteSize = FONT_SIZE_NOTE_TYPES;
                if (note.isGraceNote())
                {
                    noteSize *= (float)Constants.FACTOR_GRACE;
                }

                measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                    symbol, measureX + (float)note.defaultx, measureY - (float)note.defaulty,
                    noteSize, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));

            }
        }

		/// <summary>
		/// Each dot is placed by its own defaultx/defaulty.
		/// </summary>
		private void drawDots(emptyplacement[] dots, float measureX, float measureY)
		{

			for (int i = 0; i < dots.Length; i++)
			{

                measureCacheDrawingOperations.getDrawPointList().Add(new drawPoint(measureX + (float)(dots[i].defaultx),
                    measureY - (float)(dots[i].defaulty), DOT_WIDTH));

			}

		}

		private void drawLinesOver(note note, float measureX, float measureY)
		{

			float x1 = (measureX + (float)note.defaultx) + (musicXMLGraphicsCalculator.getNEGRA_WIDTH() / 2) - (LINES_NOTES_OVER_STAFF_LENGHT / 2);
			float x2 = (measureX + (float)note.defaultx) + (musicXMLGraphicsCalculator.getNEGRA_WIDTH() / 2) + (LINES_NOTES_OVER_STAFF_LENGHT / 2);

			int loops;

			loops = (int)(((float)note.defaulty) / SEPARATION_LINES_IN_STAFF);
			for (int i = 1; i <= loops; i++)
			{

				float yAux = measureY - (i * SEPARATION_LINES_IN_STAFF);
                measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(x1, yAux, x2, yAux, NORMAL_LINE_WIDTH));

			}

			loops = (int)((-musicXMLGraphicsCalculator.getStaffLenght() - ((float)note.defaulty)) / SEPARATION_LINES_IN_STAFF);
			for (int i = 1; i <= loops; i++)
			{

				float yAux = measureY + musicXMLGraphicsCalculator.getStaffLenght() + (i * SEPARATION_LINES_IN_STAFF);
                measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(x1, yAux, x2, yAux, NORMAL_LINE_WIDTH));

			}

		}

		/// <summary>
		/// A horizontal arc of length lenght starting at the tie's position, skipped when lenght is
		/// missing.
		/// </summary>
		private void drawTies(tie tie1, float measureX, float measureY)
		{

			if (tie1.lenght != null)
			{

				float xAux = measureX + (float)tie1.defaultx;
				float yAux = measureY - (float)tie1.defaulty;

				float xLenght = xAux + (float)tie1.lenght;

				drawArc(xAux, yAux, xLenght, yAux, tie1.orientationUp);

			}

		}

		/// <summary>
		/// The note's stem is passed on because some articulation glyphs depend on stem direction.
		/// </summary>
		private void drawNotations(note note, stem steam, float measureX, float measureY)
		{

			foreach (notations notations in note.notations)
			{

				if (notations.Items != null)
				{

					foreach (object notation in notations.Items)
					{

						if (notation.GetType() == typeof(glissando))
						{
							drawGlissando((glissando)notation, measureX, measureY);
						}
						if (notation.GetType() == typeof(ornaments))
						{
							drawOrnaments((ornaments)notation, measureX, measureY);
						}
						if (notation.GetType() == typeof(fermata))
						{
							drawFermata((fermata)notation, measureX, measureY);
						}
						if (notation.GetType() == typeof(articulations))
						{
							drawArticulations((articulations)notation, steam, measureX, measureY);
						}
						if (notation.GetType() == typeof(technical))
						{
							drawTechnical((technical)notation, measureX, measureY);
						}
						if (notation.GetType() == typeof(slur))
						{
							drawSlur((slur)notation, measureX, measureY);
						}
						if (notation.GetType() == typeof(arpeggiate))
						{
							drawArpegiate((arpeggiate)notation, measureX, measureY);
						}
						if (notation.GetType() == typeof(tuplet))
						{
							drawTuplet((tuplet)notation, measureX, measureY, note);
						}

					}

				}

			}

		}

		/// <summary>
		/// Drawn only when paired with its partner. Across systems (different yMeasure), the start
		/// draws from its own position to xLineEnd. The stop draws from one quarter-note width left
		/// of itself to xLineStart, with the end y taken from the partner. On the same system only
		/// the start element draws, from its partner's position less a quarter width to its own
		/// position.
		/// </summary>
		private void drawGlissando(glissando glissando, float measureX, float measureY)
		{

			glissando otherGlissando = glissando.otherGlissando;

			if (otherGlissando != null)
			{
				
				startstop linestart;

				if (otherGlissando.yMeasure != glissando.yMeasure)
				{

					linestart = glissando.type;

					if (linestart.Equals(startstop.start))
					{

						float startLineX = (float)glissando.xMeasure + (float)glissando.defaultx;
						float startLineY = measureY - (float)glissando.defaulty;
                        PointF startPoint = new PointF(startLineX, startLineY);

						float endLineX = (float)glissando.xLineEnd;
						float endLineY = measureY - (float)otherGlissando.defaulty;
                        PointF endPoint = new PointF(endLineX, endLineY);

						drawGlissandoWithPoints(startPoint, endPoint);

					}
					else
					{

						float startLineX = (float)glissando.xMeasure + (float)glissando.defaultx - musicXMLGraphicsCalculator.getNEGRA_WIDTH();
						float startLineY = measureY - (float)glissando.defaulty;
                        PointF startPoint = new PointF(startLineX, startLineY);

						float endLineX = (float)glissando.xLineStart;
						float endLineY = measureY - (float)otherGlissando.defaulty;
                        PointF endPoint = new PointF(endLineX, endLineY);

						drawGlissandoWithPoints(startPoint, endPoint);

					}

				}
				else
				{

					linestart = glissando.type;

					if (linestart.Equals(startstop.start))
					{

						PointF startPoint = new PointF(
							(float)otherGlissando.xMeasure + (float)otherGlissando.defaultx - musicXMLGraphicsCalculator.getNEGRA_WIDTH(), measureY - (float)otherGlissando.defaulty);
						PointF endPoint = new PointF(
							measureX + (float)glissando.defaultx, measureY - (float)glissando.defaulty);

						drawGlissandoWithPoints(startPoint, endPoint);

					}

				}

			}

		}

        /// <summary>
        /// The angle uses the y difference in reverse order. The glyph run is the point distance
        /// less one quarter-note width. Example: start (0, 0) and end (30, −40) give atan2(40, 30)
        /// ≈ 0.927 rad and distance 50.
        /// </summary>
        private void drawGlissandoWithPoints(PointF startPoint, PointF endPoint)
		{ 

			double angRad = Math.Atan2(startPoint.y - endPoint.y, endPoint.x - startPoint.x);

			float deltaX = Math.Abs(endPoint.x - startPoint.x);
			float deltaY = Math.Abs(endPoint.y - startPoint.y);
			double width = Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY)) - musicXMLGraphicsCalculator.getNEGRA_WIDTH();

            measureCacheDrawingOperations.getDrawRotatedGlissandoList().Add(new drawRotatedGlissando(angRad, width, startPoint,
                musicFontCharacterFinder.getCharacterGlissando(), FONT_SIZE_NOTATIONS, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));

		}

		/// <summary>
		/// Each ornament's glyph is looked up by its element name. Turns, trill marks, mordents and
		/// tremolos take their own offsets; other kinds stay at offset 0, the measure's origin.
		/// Mordents with a long value and tremolos with a value append it to the lookup key.
		/// </summary>
		private void drawOrnaments(ornaments Ornaments, float measureX, float measureY)
		{
			for (int i = 0; i < Ornaments.Items.Length; i++)
			{

				string ornament = Enum.GetName(typeof(ItemsChoiceType2), Ornaments.ItemsElementName[i]);
				object obj = Ornaments.Items[i];

				string symbol = musicFontCharacterFinder.getCharacterOrnament(ornament);
				double xDeltaDefault = 0;
				double yDeltaDefault = 0;

				if (Ornaments.ItemsElementName[i] == ItemsChoiceType2.turn)
				{

					horizontalturn horizontalTurn = (horizontalturn)obj;

					xDeltaDefault = (float)horizontalTurn.defaultx;
					yDeltaDefault = (float)horizontalTurn.defaulty;

				}

				if (Ornaments.ItemsElementName[i] == ItemsChoiceType2.invertedturn)
				{

					horizontalturn horizontalTurn = (horizontalturn)obj;
					xDeltaDefault = (float)horizontalTurn.defaultx;
					yDeltaDefault = (float)horizontalTurn.defaulty;

				}

				if (Ornaments.ItemsElementName[i] == ItemsChoiceType2.trillmark)
				{

					emptytrillsound emptytrillsound = (emptytrillsound)obj;

					xDeltaDefault = (float)emptytrillsound.defaultx;
					yDeltaDefault = (float)emptytrillsound.defaulty;

				}

				if (Ornaments.ItemsElementName[i] == ItemsChoiceType2.invertedmordent)
				{

					mordent mordent = (mordent)obj;

					if (mordent.@long != yesno.nullVal)
					{
						symbol = musicFontCharacterFinder.getCharacterOrnament("invertedmordent" + mordent.@long);
					}

					xDeltaDefault = (float)mordent.defaultx;
					yDeltaDefault = (float)mordent.defaulty;

				}

				if (Ornaments.ItemsElementName[i] == ItemsChoiceType2.mordent)
				{

					mordent mordent = (mordent)obj;

					if (mordent.@long != yesno.nullVal)
					{
						symbol = musicFontCharacterFinder.getCharacterOrnament("mordent" + mordent.@long);
					}

					xDeltaDefault = (float)mordent.defaultx;
					yDeltaDefault = (float)mordent.defaulty;


				}

				if (Ornaments.ItemsElementName[i] == ItemsChoiceType2.tremolo)
				{

					tremolo tremolo = (tremolo)obj;

					if (tremolo.Value != null)
					{
						symbol = musicFontCharacterFinder.getCharacterOrnament("tremolo" + tremolo.Value);
					}

					xDeltaDefault = (float)tremolo.defaultx;
					yDeltaDefault = (float)tremolo.defaulty;

				}

				if (symbol != null)
				{
					measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                        symbol, (float)(measureX + xDeltaDefault), (float)(measureY - yDeltaDefault),
                        FONT_SIZE_NOTATIONS, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));

				}

			}

		}

		private void drawFermata(fermata fermata1, float measureX, float measureY)
		{

			string symbol = musicFontCharacterFinder.getCharacterFermata(fermata1.type);

			if (symbol != null)
			{
				measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                    symbol, measureX + (float)fermata1.defaultx, measureY - (float)fermata1.defaulty,
                    FONT_SIZE_NOTATIONS, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));
			}

		}

		/// <summary>
		/// The stem direction name is appended to the key for strong accents, staccatissimo and
		/// detached legato to pick a stem-side glyph; staccatissimo is also drawn at 0.7 size.
		/// Tenuto moves 5 right and 5 down from its defaults. Kinds not listed keep offset 0.
		/// </summary>
		private void drawArticulations(articulations articulations, stem steam, float measureX, float measureY)
		{

			string stemTipo = Enum.GetName(typeof(stemvalue), steam.Value);

			for (int i = 0; i < articulations.ItemsElementName.Length; i++)
			{

				string articulation = Enum.GetName(typeof(ItemsChoiceType4), articulations.ItemsElementName[i]);

				string symbol = musicFontCharacterFinder.getCharacterArticulations(articulation);
				double xDeltaDefault = 0;
				double yDeltaDefault = 0;

				float fontSize = FONT_SIZE_NOTATIONS;

				if (articulations.ItemsElementName[i] == ItemsChoiceType4.accent)
				{

					emptyplacement accent = (emptyplacement)articulations.Items[i];

					xDeltaDefault = (float)accent.defaultx;
					yDeltaDefault = (float)accent.defaulty;

				}
				if (articulations.ItemsElementName[i] == ItemsChoiceType4.strongaccent)
				{

					string articulationWithStemtipo = articulation + stemTipo;
					symbol = musicFontCharacterFinder.getCharacterArticulations(articulationWithStemtipo);

					strongaccent strongaccent = (strongaccent)articulations.Items[i];

					xDeltaDefault = (float)strongaccent.defaultx;
					yDeltaDefault = (float)strongaccent.defaulty;

				}
				if (articulations.ItemsElementName[i] == ItemsChoiceType4.tenuto)
				{

					emptyplacement tenuto = (emptyplacement)articulations.Items[i];

					xDeltaDefault = (float)tenuto.defaultx + 5;
					yDeltaDefault = (float)tenuto.defaulty - 5;

				}
				if (articulations.ItemsElementName[i] == ItemsChoiceType4.staccato)
				{

					emptyplacement staccato = (emptyplacement)articulations.Items[i];

					xDeltaDefault = (float)staccato.defaultx;
					yDeltaDefault = (float)staccato.defaulty;

				}
				if (articulations.ItemsElementName[i] == ItemsChoiceType4.staccatissimo)
				{

					fontSize *= 0.7f;

					string newArticulation = "staccatissimo" + stemTipo;
					symbol = musicFontCharacterFinder.getCharacterArticulations(newArticulation);

					emptyplacement staccatissimo = (emptyplacement)articulations.Items[i];

					xDeltaDefault = (float)staccatissimo.defaultx;
					yDeltaDefault = (float)staccatissimo.defaulty;

				}
				if (articulations.ItemsElementName[i] == ItemsChoiceType4.detachedlegato)
				{

					string newArticulation = "detachedlegato" + stemTipo;
					symbol = musicFontCharacterFinder.getCharacterArticulations(newArticulation);

					emptyplacement detachedLegato = (emptyplacement)articulations.Items[i];

					xDeltaDefault = (float)detachedLegato.defaultx;
					yDeltaDefault = (float)detachedLegato.defaulty;

				}

				if (symbol != null)
				{

					measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                        symbol, (float)(measureX + xDeltaDefault), (float)(measureY - yDeltaDefault),
                        fontSize, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));

				}

			}

		}

		/// <summary>
		/// Each technical mark's glyph is looked up by element name; the listed kinds take their
		/// defaultx/defaulty and any other kind is drawn at the measure origin.
		/// </summary>
		private void drawTechnical(technical technicals, float measureX, float measureY)
		{

			for (int i = 0; i < technicals.ItemsElementName.Length; i++)
			{

				ItemsChoiceType3 choice = technicals.ItemsElementName[i];
				string technical = Enum.GetName(typeof(ItemsChoiceType3), choice);

				string symbol = musicFontCharacterFinder.getCharacterTechnical(technical);
				double xDeltaDefault = 0;
				double yDeltaDefault = 0;

				if (choice == ItemsChoiceType3.upbow)
				{

					emptyplacement upbow = (emptyplacement)technicals.Items[i];

					xDeltaDefault = (double)upbow.defaultx;
					yDeltaDefault = (double)upbow.defaulty;

				}

				if (choice == ItemsChoiceType3.downbow)
				{

					emptyplacement downbow = (emptyplacement)technicals.Items[i];

					xDeltaDefault = (double)downbow.defaultx;
					yDeltaDefault = (double)downbow.defaulty;

				}

				if (choice == ItemsChoiceType3.harmonic)
				{

					harmonic harmonic = (harmonic)technicals.Items[i];

					xDeltaDefault = (double)harmonic.defaultx;
					yDeltaDefault = (double)harmonic.defaulty;


				}

				if (choice == ItemsChoiceType3.stopped)
				{
					emptyplacement stopped = (emptyplacement)technicals.Items[i];

					xDeltaDefault = (double)stopped.defaultx;
					yDeltaDefault = (double)stopped.defaulty;


				}

				if (choice == ItemsChoiceType3.snappizzicato)
				{
					emptyplacement snappizzicato = (emptyplacement)technicals.Items[i];

					xDeltaDefault = (double)snappizzicato.defaultx;
					yDeltaDefault = (double)snappizzicato.defaulty;

				}

				if (choice == ItemsChoiceType3.doubletongue)
				{

					emptyplacement doubletongue = (emptyplacement)technicals.Items[i];

					xDeltaDefault = (double)doubletongue.defaultx;
					yDeltaDefault = (double)doubletongue.defaulty;

				}

				if (choice == ItemsChoiceType3.tripletongue)
				{

					emptyplacement tripletongue = (emptyplacement)technicals.Items[i];

					xDeltaDefault = (double)tripletongue.defaultx;
					yDeltaDefault = (double)tripletongue.defaulty;

				}

				if (choice == ItemsChoiceType3.bend)
				{

					bend bend = (bend)technicals.Items[i];

					xDeltaDefault = (double)bend.defaultx;
					yDeltaDefault = (double)bend.defaulty;

				}

				if (symbol != null)
				{
					measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                        symbol, (float)(measureX + xDeltaDefault), (float)(measureY - yDeltaDefault),
                        FONT_SIZE_NOTATIONS, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));
				}

			}

		}

		/// <summary>
		/// The arc runs from the slur's position to lenght further right, with the end y raised by
		/// high; over draws it above, anything else below.
		/// </summary>
		private void drawSlur(slur slur1, float measureX, float measureY)
		{

			if (slur1.lenght != null)
			{

				float xAux = measureX + (float)slur1.defaultx;
				float yAux = measureY - (float)slur1.defaulty;

				float xLenght = xAux + (float)slur1.lenght;
				float yHighSlur = yAux - (float)slur1.high;

				bool above = true;
				if (slur1.orientation.Equals(overunder.over))
				{
					above = true;
				}
				else
				{
					above = false;
				}
                
				drawArc(xAux, yAux, xLenght, yHighSlur, above);

			}

		}

		/// <summary>
		/// Stacks arpeggio glyphs every 10 units from defaulty − 5 while below the top bound
		/// defaulty + stick + 5 − 10. Up arpeggios swap the last glyph for an up arrow; down
		/// arpeggios swap the first for a down arrow. Example: defaulty 0 and stick 30 give glyphs
		/// at −5, 5, 15 and 25, with the arrow at 25 for up.
		/// </summary>
		private void drawArpegiate(arpeggiate arpeggiate1, double measureX, double measureY)
		{

			double deltaY = SEPARATION_LINES_IN_STAFF;
			double actHigh = ((float)arpeggiate1.defaulty) + arpeggiate1.stick + (SEPARATION_LINES_IN_STAFF / 2);
			double actLow = ((float)arpeggiate1.defaulty) - (SEPARATION_LINES_IN_STAFF / 2);

			for (double i = actLow; i <= actHigh - deltaY; i += deltaY)
			{

				float yActual = (float)i;
				string symbol = musicFontCharacterFinder.getCharacterArpegiate();
				if (arpeggiate1.direction.Equals(updown.up))
				{
					if (i + deltaY > actHigh - deltaY)
					{
						symbol = musicFontCharacterFinder.getCharacterArpegiateUp();
					}
				}
				else
				if (arpeggiate1.direction.Equals(updown.down))
				{
					if (i == actLow)
					{
						symbol = musicFontCharacterFinder.getCharacterArpegiateDown();
					}
				}
                measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                    symbol, (float)measureX + (float)arpeggiate1.defaultx, (float)measureY - yActual,
                    FONT_SIZE_NOTATIONS, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));

			}

		}

		/// <summary>
		/// Only a start element with a partner draws. A bracket has 10-unit hooks at both ends and
		/// two sloped segments that leave a 15-unit gap in the middle. Example: start (0, 0), end
		/// (100, 20): deltaXStart 42.5 and deltaYStart 8.5, so the gap runs from x 42.5 to 57.5.
		/// The actual-notes count is centred at the midpoint, 5 above it.
		/// </summary>
		private void drawTuplet(tuplet tuplet1, double measureX, double measureY, note note)
		{

			tuplet other = tuplet1.otherTuplet;
			if (other != null)
			{

				if (tuplet1.type.Equals(startstop.start))
				{

					float startTupletX = (float)measureX + (float)tuplet1.defaultx;
					float startTupletY = (float)measureY - (float)tuplet1.defaulty;
					float endTupletX = (float)measureX + (float)other.defaultx;
					float endTupletY = (float)measureY - (float)other.defaulty;

					if (tuplet1.bracket.Equals(yesno.yes))
					{

                        measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(startTupletX, startTupletY, startTupletX, startTupletY - VERTICAL_LENGHT_TUPLET, NORMAL_LINE_WIDTH));
                        measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(endTupletX, endTupletY, endTupletX, endTupletY - VERTICAL_LENGHT_TUPLET, NORMAL_LINE_WIDTH));

						float extra = SEPARATION_MEASURE_NUMBER;
						float deltaXStart = (endTupletX - startTupletX - extra) / 2;
						float porcent = (deltaXStart) / (endTupletX - startTupletX);
						float deltaYStart = (endTupletY - startTupletY) * porcent;

                        measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(startTupletX, startTupletY - VERTICAL_LENGHT_TUPLET,
                            startTupletX + deltaXStart, startTupletY + deltaYStart - VERTICAL_LENGHT_TUPLET, NORMAL_LINE_WIDTH));
                        measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(endTupletX - deltaXStart, endTupletY - deltaYStart - VERTICAL_LENGHT_TUPLET,
                            endTupletX, endTupletY - VERTICAL_LENGHT_TUPLET, NORMAL_LINE_WIDTH));

					}

                    if (note.timemodification != null)
                    {
                        formattedtext alignAux = new formattedtext();
                        alignAux.justify = leftcenterright.center;
                        string numeroTuplet = note.timemodification.actualnotes;
                        if (numeroTuplet == null)
                        {
                            numeroTuplet = "";
                        }
                        measureCacheDrawingOperations.getDrawTextNormalSymbolList().Add(new drawTextNormalSymbol(
                            numeroTuplet, (startTupletX + endTupletX) /2, (startTupletY + endTupletY) /2 - VERTICAL_LENGHT_TUPLET/2, FONT_SIZE_TEMPO_QUARTER_TEXT,
                                getAllign(alignAux), getTypeface(alignAux)));
                    }

				}

			}

		}

		/// <summary>
		/// A cubic path whose two control points come from the calculator.
		/// </summary>
		private void drawArc(float x1, float y1, float x2, float y2, bool orientationUp)
		{

			List<PointF> middlePoints = musicXMLGraphicsCalculator.getArcMiddlePoints(x1, y1, x2, y2, orientationUp);

			measureCacheDrawingOperations.getDrawPathList().Add(new drawPath(x1, y1, middlePoints[0].x, middlePoints[0].y,
			                                  middlePoints[1].x, middlePoints[1].y, x2, y2, PATH_WIDTH));

		}

		/// <summary>
		/// Each text element is centred at the lyric's position; " -" is appended when the
		/// calculator reports a beginning or middle syllable.
		/// </summary>
		private void drawLyrics(lyric[] lyrics, float measureX, float measureY)
		{

			formattedtext center = new formattedtext();
			center.justify = leftcenterright.center;

			foreach (lyric lyric in lyrics)
			{

				if (lyric.Items != null)
				{

					foreach (object item in lyric.Items)
					{

						if (item.GetType() == typeof(textelementdata))
						{
							textelementdata textElement = (textelementdata)item;
							if (textElement.Value != null)
							{
                                string word = textElement.Value;
                                if (musicXMLGraphicsCalculator.isSylabicBeguinMiddle(lyric)) {
                                    word += " -";
                                }
								measureCacheDrawingOperations.getDrawTextNormalSymbolList().Add(new drawTextNormalSymbol(
                                    word, measureX + (float)lyric.defaultx, measureY - (float)lyric.defaulty, FONT_SIZE_LYRICS,
                                    getAllign(center), getTypeface(center)));
							}
						}
					}

				}

			}

		}

		/// <summary>
		/// Flags need both stem offsets and a positive count. Each flag is drawn at the stem end
		/// and stacked 8 apart (scaled for grace notes): downward for stems up, upward otherwise.
		/// Example: two flags on an up stem at y0 and y0 + 8.
		/// </summary>
		private void drawCorcheas(note note, float measureX, float measureY)
		{

			if (note.xAddStick != null)
			{
				if (note.yAddStick != null)
				{
					if (note.corcheas > 0)
					{
						for (int i = 0; i < note.corcheas; i++)
						{

							float xDeltaBeamHook = (float)note.xAddStick;
							float yDeltaBeamHook = (float)note.yAddStick;

							float fontSize = FONT_SIZE_CHORCHEAS;
							float beamHookVerticalSeparation = BEAM_HOOK_VERTICAL_SEPARATION;

							if (note.isGraceNote())
							{
								fontSize = FONT_SIZE_CHORCHEAS * (float)Constants.FACTOR_GRACE;
								beamHookVerticalSeparation = BEAM_HOOK_VERTICAL_SEPARATION * (float)Constants.FACTOR_GRACE;
							}

							float actX = measureX + (float)note.defaultx + xDeltaBeamHook;
							float actY = measureY - ((float)note.defaulty + yDeltaBeamHook);

							if (note.stem.Value.Equals(stemvalue.up))
							{
								actY += beamHookVerticalSeparation * i;
								measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                                    musicFontCharacterFinder.getCharacterCorcheasSuperior(), actX, actY,
                                    fontSize, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));
							}
							else
							{
								actY -= beamHookVerticalSeparation * i;
								measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                                    musicFontCharacterFinder.getCharacterCorcheasInferior(), actX, actY,
                                    fontSize, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));
							}

						}

					}

				}

			}

		}

		/// <summary>
		/// Each beam with both end points becomes a thick line; grace notes use width 2.5 instead
		/// of 4.
		/// </summary>
		private void drawBeams(note note, float measureX, float measureY)
		{

			float beamWidth = BEAM_LINE_WIDTH;

			if (note.isGraceNote())
			{
                beamWidth = GRACE_LINE_WIDTH;
			}

			foreach (beam beam in note.beam)
			{

				if (beam.startPoint != null && beam.endPoint != null)
				{
					measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(measureX + beam.startPoint.x, measureY - beam.startPoint.y,
						measureX + beam.endPoint.x, measureY - beam.endPoint.y, beamWidth));
				}

			}

		}

		/// <summary>
		/// The stem runs from the notehead's y by yAddStick, at x = defaultx + xAddStick.
		/// </summary>
		private void drawStick(note note, float measureX, float measureY)
		{

			if (note.xAddStick != null)
			{
				if (note.yAddStick != null)
				{

					float stickX = (float)(measureX + (float)note.defaultx + note.xAddStick);
					float stickY = measureY - (float)note.defaulty;
					measureCacheDrawingOperations.getDrawLineList().Add(new drawLine(stickX, stickY, stickX, stickY - (float)note.yAddStick, NORMAL_LINE_WIDTH));

				}

			}

		}

		/// <summary>
		/// For a whole-measure rest, any type other than breve, long or maxima uses the
		/// getCharacterRestHalf glyph, and its dots are not drawn.
		/// </summary>
		private void drawRest(note note, float measureX, float measureY)
		{
			string symbol = musicFontCharacterFinder.getCharacterRest(note.type.Value);
			float xRest = measureX + (float)note.defaultx;
			float yRest = measureY - (float)note.defaulty;
			bool restHalf = false;

			if (note.isRestMeasureYes())
			{
				if (!note.type.Value.Equals(notetypevalue.breve))
				{
					if (!note.type.Value.Equals(notetypevalue.@long))
					{
						if (!note.type.Value.Equals(notetypevalue.maxima))
						{
							symbol = musicFontCharacterFinder.getCharacterRestHalf();
							restHalf = true;
						}
					}
				}
			}
			if (!restHalf)
			{
				if (note.dot != null)
				{
					drawDots(note.dot, measureX, measureY);
				}
			}
			if (symbol != null)
			{
				measureCacheDrawingOperations.getDrawTextForteSymbolList().Add(new drawTextForteSymbol(
                    symbol, xRest, yRest, FONT_SIZE_REST, NORMAL_TEXT_WIDTH, TextAlignCanvas.LEFT));
			}

		}

		/// <summary>
		/// The getters return values set by the last drawCursor call.
		/// </summary>
		public double getNextInstantDuration()
		{
			return nextInstantDuration;
		}

		public double getPreviousInstantDuration()
		{
			return previousInstantDuration;
		}

		public int getCurMeasure()
		{
			return curMeasure;
		}

		public List<int> getNotasTocadas()
		{
			return notasTocadas;
		}

        /// <summary>
        /// Setting true makes the next drawScore rebuild the caches of the measures it draws.
        /// </summary>
        public void setRefreshDrawingCacheData(bool refreshDrawingCacheData) {
            this.refreshDrawingCacheData = refreshDrawingCacheData;
        }
    }
}
