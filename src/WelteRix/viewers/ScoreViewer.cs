/*
 * Runs the per-frame display of a score and its play cursor, and turns touch gestures into zoom,
 * scroll and seek actions. runFrame calls frameCounter, prepareFrame, scaleDisplay, drawFrame and
 * drawCursor in that order. Touch handlers and setters mostly record requests in fields (a pending
 * score, target zoom, tap position, show-all switch, scroll values), and prepareFrame applies them
 * on the next frame, so layout and scrolling change in one place. MusicXMLGraphicsCalculator
 * supplies the layout, ScoreDrawer draws, DrawPerformer handles the view and its scrolling, and
 * MidiPlayer gives and takes the play position.
 */
using System.Collections.Generic;
using System;
using WelteRix.musicxmlUtilities;
using WelteRix.midiTools;
using WelteRix.environmentModels;
using SkiaSharp;
using WelteRix.utilities;

namespace WelteRix.viewers
{

    public class ScoreViewer
    {
        private MusicXMLoader musicXMLoader = new MusicXMLoader();
        private MusicXMLGraphicsCalculator musicXMLGraphicsCalculator;
        private MusicXMLDataReader musicXMLDataReader;
        private MusicXMLDataWriter musicXMLDataWriter;

        private scorepartwise score;
        private scorepartwise pendingScore;
        private List<scorepartwisePart> showableParts;

        private MidiPlayer midiPlayer = null;


        private DrawPerformer drawPerformer;
        private ScoreDrawer scoreDrawer;


        /// <summary>
        /// Pinch zoom is clamped to 0.4 through 1.5. When a score loads, the zoom is set so that
        /// 1800 layout units fill the view, and that starting value is not clamped.
        /// </summary>
        private const float MAXIMUN_ZOOM_LEVEL = 1.5f;
        private const float MINIMUM_ZOOM_LEVEL = 0.4f;
        private const float DEFAULT_PAGE_WIDTH = 1800;

        private const float DEFAULT_ZOOM_LEVEL = 0.7f;
        /// <summary>
        /// Width of the layout in score units: view width divided by zoom, recomputed every frame
        /// while a score is loaded.
        /// </summary>
        private float pageWidth = 1300;
        private float zoomLevel = DEFAULT_ZOOM_LEVEL;
        /// <summary>
        /// Zoom requested by pinch or setZoomLevel; prepareFrame applies it and redoes the layout
        /// when it differs from zoomLevel.
        /// </summary>
        private float changeZoomLevelTo = -1;
        private float previousPageWidth;
        /// <summary>
        /// Tap target in unzoomed score coordinates, set by onActionUp; -1 means no seek is
        /// pending.
        /// </summary>
        private float changeCurPosX = -1;
        private float changeCurPosY = -1;

        /// <summary>
        /// pageHeight is pageWidth divided by this ratio, so a 1300-unit page is about 1838.6 units
        /// tall.
        /// </summary>
        private float WIDTH_HEIGHT_FACTOR = 0.7070707f;

        private float pageHeight;

        private double curPlayPosition;

        /// <summary>
        /// Absolute scroll to apply once on the next moveScroll; -1 in both means none.
        /// </summary>
        private float scrollX = -1, scrollY = -1;
        /// <summary>
        /// One-shot request to scroll to the cursor on the next drawCursor, even when playback is
        /// stopped.
        /// </summary>
        private bool updateVerticalScroll;
        private bool drawAllScore;
        private bool drawcursor = true;
        private bool autoscroll = true;

        private bool usePageDividers;

        /// <summary>
        /// showAll is the current mode; the other two fields carry a requested switch until
        /// prepareFrame applies it.
        /// </summary>
        private bool showAll;
        private bool switchShowAllPending;
        private bool newSwitchAll = true;

        private int playOption; // Playa along, part or full score

        /// <summary>
        /// FPS counts the frames in the current one-second window and restarts at 1 when the window
        /// rolls over.
        /// </summary>
        private int FPS;
        private long timeSinceLastFPS;

        /// <summary>
        /// Gesture state: the previous drag y and previous pinch distance (-1 when no gesture is in
        /// progress), the scroll speed in pixels per frame, and a scroll target in pixels (-1 when
        /// coasting instead).
        /// </summary>
        private float Touch_y_anterior = -1;
        private double radio_anterior = -1;
        private double velocidad_scrollY = 0;
        float expectedYScroll = -1;

        /// <summary>
        /// Set once a gesture drags more than 3 pixels or zooms, so lifting the finger does not
        /// also seek.
        /// </summary>
        private bool moved = false;

        /// <summary>
        /// The reader starts with no score, so getMusicXMLDataReader is not null before the first
        /// score arrives. setMidiPlayer must be called before the first frame, because drawCursor
        /// asks the player whether it is playing on every frame while the cursor is shown.
        /// </summary>
        public ScoreViewer(DrawPerformer drawPerformer, bool usePageDividers)
        {
            this.drawPerformer = drawPerformer;
            this.usePageDividers = usePageDividers;
            musicXMLGraphicsCalculator = new MusicXMLGraphicsCalculator();

            scoreDrawer = new ScoreDrawer(this.drawPerformer);
            changeZoomLevelTo = zoomLevel;
            musicXMLDataReader = new MusicXMLDataReader(null);
        }

        /// <summary>
        /// Order matters: prepareFrame applies pending requests and refreshes the play position
        /// before drawing. drawCursor runs last so the cursor sits above the score and its y can
        /// steer autoscroll.
        /// </summary>
        public void runFrame()
        {
            frameCounter();
            prepareFrame();
            scaleDisplay();
            drawFrame();
            drawCursor();
        }

        /// <summary>
        /// timeSinceLastFPS starts at 0, so the first call always opens a new window.
        /// </summary>
        public void frameCounter()
        {

            if((currentTimeMillis()) - timeSinceLastFPS >= 1000)
            {
                timeSinceLastFPS = currentTimeMillis();
                FPS = 0;
            }
            FPS++;
        }

      

        /// <summary>
        /// Milliseconds derived from DateTime.Now ticks, at 10,000 ticks per millisecond.
        /// </summary>
        private long currentTimeMillis()
        {
            return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        public void prepareFrame()
        {

            // A new score is swapped in only here. The reader, writer, showable parts and base
            // layout data are rebuilt, and the zoom is reset to fit 1800 units across the view.
            // Setting previousPageWidth to -1 forces the layout step below to run.
            if (pendingScore != null)
            {
                score = pendingScore;
                pendingScore = null;
                musicXMLDataReader = new MusicXMLDataReader(score);
                musicXMLDataWriter = new MusicXMLDataWriter(score, musicXMLDataReader);
                showableParts = musicXMLDataReader.getShowableParts();
                musicXMLGraphicsCalculator.prepareGraphingData(score, showableParts, pageWidth);

                zoomLevel = drawPerformer.getWidthView() / DEFAULT_PAGE_WIDTH;
                changeZoomLevelTo = zoomLevel;

                previousPageWidth = -1;
                scrollX = 0;
                scrollY = 0;
            }

            if (score != null)
            {
                // For a 1260-pixel view at zoom 0.7, this gives a page 1800 units wide and about
                // 2545.7 units tall.
                pageWidth = drawPerformer.getWidthView() / zoomLevel;
                pageHeight = (float)(pageWidth / WIDTH_HEIGHT_FACTOR);
                // The layout is redone when a zoom change is pending or the view width has
                // changed, for example after a resize.
                if (changeZoomLevelTo != zoomLevel || previousPageWidth != pageWidth)
                {
                    scrollX = drawPerformer.getScrollXPos();
                    // Scales the vertical scroll by new zoom over old zoom so the same part of the
                    // score stays at the top: 700 at zoom 0.7 becomes 1400 at zoom 1.4. The
                    // horizontal scroll is kept as it is.
                    scrollY = (int)(drawPerformer.getScrollYPos() * changeZoomLevelTo / zoomLevel);
                    zoomLevel = changeZoomLevelTo;
                    previousPageWidth = pageWidth;
                    // Recomputed with the new zoom, so the layout is built for the width that will
                    // be shown.
                    pageWidth = drawPerformer.getWidthView() / zoomLevel;
                    musicXMLGraphicsCalculator.calculateGraphingData(score, showableParts, pageWidth, pageHeight, usePageDividers);
                    
                }
                // The tap seek runs after any layout change, so measure positions match the
                // current zoom.
                if (changeCurPosX >= 0f && changeCurPosY >= 0f)
                {
                    changeCursorPosition(changeCurPosX, changeCurPosY);
                    
                    changeCurPosX = -1;
                    changeCurPosY = -1;

                }

                if (switchShowAllPending)
                {
                    switchShowAll();
                    switchShowAllPending = false;
                    // Queuing the same score again makes the next frame rebuild the showable parts
                    // through the load path above. That path also resets the zoom and scrolls to
                    // the top.
                    pendingScore = score;
                }

            }
            // These run even without a score, so a fling keeps coasting; updateCurrentPosition
            // checks for the score itself.
            moveScroll();
            updateCurrentPosition();
        }

        /// <summary>
        /// Maps a tap in score coordinates to a play time. A measure representation is considered
        /// when the tap falls in its vertical band, from the first measure's top to the last
        /// staff's bottom, widened by a note stem length each way. Within it, each column with
        /// notes is a candidate when the tap lies right of the column's leftmost note minus half a
        /// quarter-note width, and the latest candidate wins. Only objects of exactly the note type
        /// count, so columns without notes are skipped. If nothing matches, the player is not
        /// moved.
        /// </summary>
        private void changeCursorPosition(float changeCurPosX, float changeCurPosY)
        {
            double duracionAcumuladaCompases = 0;
            double resultadoDuracion = -1;
            for (int i = 0; i < musicXMLGraphicsCalculator.getMeasureRepresentations().Count; i++)
            {
                MeasureRepresentation measureRepresentation = musicXMLGraphicsCalculator.getMeasureRepresentations()[i];
                if (measureRepresentation.getMeasures().Count > 0)
                {
                    scorepartwisePartMeasure comienzo = measureRepresentation.getMeasures()[0];
                    scorepartwisePartMeasure fin = measureRepresentation.getMeasures()[(measureRepresentation.getMeasures().Count - 1)];

                    float finPentagrama = fin.Y + (float)fin.YStaves[fin.YStaves.Count - 1] + musicXMLGraphicsCalculator.getStaffLenght();
                    if (changeCurPosY >= (comienzo.Y - musicXMLGraphicsCalculator.getLENGHT_NOTES_VERTICAL_LINE()) && changeCurPosY <= (finPentagrama + musicXMLGraphicsCalculator.getLENGHT_NOTES_VERTICAL_LINE()))
                    {
                        for (int j = 0; j < measureRepresentation.getMeasureData().Count; j++)
                        {

                            List<object> musicalEvents = measureRepresentation.getMeasureData()[j];
                            if (musicalEvents.Count > 0)
                            {

                                decimal minPos = decimal.MinusOne;

                                foreach (object mev in musicalEvents)
                                {
                                    if (mev.GetType() == typeof(note))
                                    {
                                        note n = (note)mev;
                                        if (minPos == decimal.MinusOne)
                                        {
                                            minPos = n.defaultx;
                                        }
                                        minPos = Math.Min(minPos, n.defaultx);

                                    }

                                }
                                if (minPos >= decimal.Zero && changeCurPosX >= ((comienzo.X + (Double)minPos) - (musicXMLGraphicsCalculator.getNEGRA_WIDTH() / 2f)))
                                {
                                    resultadoDuracion = Math.Max(resultadoDuracion, duracionAcumuladaCompases + measureRepresentation.getDuracionesAcumuladas()[j]);
                                }

                            }
                        }

                    }
                }
                // Durations are summed for every representation, matched or not, so entry i of the
                // measure durations is read alongside representation i. For example, earlier
                // representations summing to 1920 and a matched column at 480 give 2400.
                duracionAcumuladaCompases += musicXMLGraphicsCalculator.getDurationsMeasures()[i];
            }
            if (resultadoDuracion >= 0 && score != null)
            {
                midiPlayer.moveTo(resultadoDuracion,
                                (int)musicXMLGraphicsCalculator.getDivisionsUsed(),
                                musicXMLGraphicsCalculator.getTempos(),
                                musicXMLGraphicsCalculator.getMeasuresPlayOrder(),
                                musicXMLGraphicsCalculator.getDurationsMeasures(),
                                score.playSpeed);
            }
        }

        private void updateCurrentPosition()
        {
            if (score != null)
            {

                // The position is converted with the same divisions, tempos, play order, durations
                // and speed that seeking uses, so the cursor and seeks agree.
                curPlayPosition = midiPlayer.getCurrentPosition((int)musicXMLGraphicsCalculator.getDivisionsUsed(),
                        musicXMLGraphicsCalculator.getTempos(),
                        musicXMLGraphicsCalculator.getMeasuresPlayOrder(),
                        musicXMLGraphicsCalculator.getDurationsMeasures(),
                        score.playSpeed) + 0.025;


            }
        }

        public void scaleDisplay()
        {
            drawPerformer.scaleDisplay(zoomLevel);
        }

        public void drawFrame()
        {
            if (score != null)
            {
                scoreDrawer.drawScore(score, musicXMLDataReader, musicXMLGraphicsCalculator, showableParts, drawAllScore, zoomLevel, pageWidth);
            }
        }

        /// <summary>
        /// ScoreDrawer returns the cursor's y, which updateVerticalScrollSpeed scales by zoom. A
        /// scroll target is set while playing with autoscroll on, or once after a navigation
        /// request.
        /// </summary>
        public void drawCursor()
        {
            if (drawcursor)
            {
                float yCursor = (float)scoreDrawer.drawCursor(curPlayPosition);
                if ((midiPlayer.isPlaying() && autoscroll) || updateVerticalScroll)
                {
                    updateVerticalScrollSpeed(yCursor);
                    updateVerticalScroll = false;
                }

            }
        }

        /// <summary>
        /// With a target, the speed is a tenth of the remaining distance, easing in: 500 pixels
        /// away gives 50, then 45. Without a target, a fling slows by 2 per frame while its speed
        /// is at least 3, so 9 gives 7, 5, 3, 1 and then stops. Any speed under 1 ends the motion,
        /// so a target within 10 pixels counts as reached.
        /// </summary>
        private void moveScroll()
        {
            bool resetCounters = false;
            if (expectedYScroll >= 0f)
            {
                velocidad_scrollY = (expectedYScroll - drawPerformer.getScrollYPos()) / 10f;
            }
            else if (Math.Abs(velocidad_scrollY) >= 3f)
            {
                velocidad_scrollY -= 2f * Math.Sign(velocidad_scrollY);
            }
            else
            {
                resetCounters = true;
            }

            if (Math.Abs(velocidad_scrollY) < 1f)
            {
                resetCounters = true;
            }
            if (resetCounters)
            {
                resetScrollMoveCounters();
            }

            if (velocidad_scrollY != 0)
            {
                // A relative move that hits either end of the score ends the motion.
                bool resetSpeed = performScrollMove((int)drawPerformer.getScrollXPos(), (int)(drawPerformer.getScrollYPos() + velocidad_scrollY));

                if (resetSpeed)
                {
                    resetScrollMoveCounters();
                }
            }

            // An absolute scroll request is applied last, so it wins over a relative move made in
            // the same frame.
            if (scrollX != -1 || scrollY != -1)
            {
                performScrollMove(scrollX, scrollY);
                scrollX = scrollY = -1;
            }
        }

        /// <summary>
        /// Clamps y to between 0 and the score height minus the view height, testing 0 last so a
        /// score shorter than the view stays at 0. x is passed through unchanged. Returns true when
        /// y had to be clamped.
        /// </summary>
        private bool performScrollMove(float scrollx, float scrolly)
        {
            bool resetSpeed = false;
            if (scrolly > getScoreHeight() - drawPerformer.getHeightView())
            {
                scrolly = (float)(getScoreHeight() - drawPerformer.getHeightView());
                resetSpeed = true;
            }
            if (scrolly < 0)
            {
                scrolly = 0;
                resetSpeed = true;
            }

            drawPerformer.scrollToPos(scrollx, scrolly);
            return resetSpeed;
        }

        private void resetScrollMoveCounters()
        {
            velocidad_scrollY = 0;
            expectedYScroll = -1;
        }

        private void updateVerticalScrollSpeed(float yCursor)
        {

            // The target puts the cursor four staff-line separations below the top edge, after
            // converting its y to pixels with the zoom.
            expectedYScroll = (yCursor * zoomLevel) - musicXMLGraphicsCalculator.getSEPARATION_LINES_IN_STAFF() * 4;
        }

        /// <summary>
        /// Each call compares the pinch distance, truncated to whole pixels, with the previous
        /// call's distance. The requested zoom steps by 0.02 when the distance grew or shrank by
        /// more than 5 pixels, and the first call of a gesture only records the distance. Because
        /// the distance is stored on every call, a pinch that moves 5 pixels or less per event
        /// never zooms.
        /// </summary>
        public void actionZoom(float x0, float y0, float x1, float y1)
        {

            try
            {
                float a = x0 - x1;
                float b = y0 - y1;

                int radio = (int)Math.Sqrt(a * a + b * b);
               
                if (radio_anterior > -1)
                {
                    if ((radio - radio_anterior) > 5)
                    {
                        changeZoomLevelTo += 0.02f;
                    }

                    if ((radio - radio_anterior) < -5)
                    {
                        changeZoomLevelTo -= 0.02f;
                    }



                    changeZoomLevelTo = Math.Min(changeZoomLevelTo, MAXIMUN_ZOOM_LEVEL);
                    changeZoomLevelTo = Math.Max(changeZoomLevelTo, MINIMUM_ZOOM_LEVEL);




                }
                radio_anterior = radio;
                moved = true;

            }
            catch { }

            // Clears the drag origin so a drag after the pinch starts without a jump.
            Touch_y_anterior = -1;
        }

        public void actionMove(float y)
        {
            if (Touch_y_anterior != -1)
            {
                // The speed is the drag delta rounded toward zero to a multiple of 3: from 100 to
                // 90 gives 10 - 1 = 9, and from 100 to 110 gives -10 + 1 = -9. Dragging cancels
                // any scroll target.
                velocidad_scrollY = (int)((Touch_y_anterior - y) - ((Touch_y_anterior - y) % 3));
                expectedYScroll = -1;

                if (Math.Abs(Touch_y_anterior - y) > 3f)
                {
                    moved = true;
                }
            }
            Touch_y_anterior = y;
        }

        public void onActionDown()
        {
            moved = false;
        }

        public void onActionMove(float y)
        {
            // Scroll bar drag: the drawer converts the bar position to a score scroll, which is
            // applied on the next frame.
            scrollY = scoreDrawer.moveScoreAcordingScrollBar(y);
            scrollX = 0;
        }

        public void onActionUp(float x, float y)
        {

            Touch_y_anterior = -1;
            radio_anterior = -1;
            // Only a touch that neither dragged nor zoomed seeks. Screen position plus scroll,
            // divided by zoom, gives score units: a scroll of 700 plus y of 140 at zoom 0.7 is
            // 1200.
            if (!moved)
            {
                this.changeCurPosX = (drawPerformer.getScrollXPos() + x) / zoomLevel;
                this.changeCurPosY = (drawPerformer.getScrollYPos() + y) / zoomLevel;
            }
        }

        /// <summary>
        /// Uses the mode stored by setSwitchShowAll and only changes part visibility; prepareFrame
        /// then reloads the score.
        /// </summary>
        private void switchShowAll()
        {
            showAll = newSwitchAll;
           
            if (showAll)
            {
               
                musicXMLoader.showAllParts(score);
               
            }
            else
            {
                
                musicXMLoader.updateShowParts(score);
                
            }
        }

        /**
         * Añadido para las funciones del Loop between
         */
        public void moveToStart()
        {

            midiPlayer.moveToStart();
            // Asks drawCursor to scroll to the cursor even when playback is stopped; the
            // navigation methods below do the same.
            this.updateVerticalScroll = true;

        }

        public void moveToEnd()
        {
           
            if (score != null)
            {
                midiPlayer.moveToEnd(musicXMLGraphicsCalculator.getDurationsMeasures(), (int)musicXMLGraphicsCalculator.getDivisionsUsed(), musicXMLGraphicsCalculator.getTempos(), musicXMLGraphicsCalculator.getMeasuresPlayOrder(), musicXMLGraphicsCalculator.getDurationsMeasures(), score.playSpeed);
            }
            this.updateVerticalScroll = true;
        }

        public void moveToNext()
        {
            if (score != null)
            {
                // The drawer's next instant is truncated to an int before seeking.
                midiPlayer.moveTo((int)scoreDrawer.getNextInstantDuration(), (int)musicXMLGraphicsCalculator.getDivisionsUsed(), musicXMLGraphicsCalculator.getTempos(), musicXMLGraphicsCalculator.getMeasuresPlayOrder(), musicXMLGraphicsCalculator.getDurationsMeasures(), score.playSpeed);
            }
            this.updateVerticalScroll = true;
        }

        public void moveToPrevious()
        {
            if (score != null)
            {
                midiPlayer.moveTo((int)scoreDrawer.getPreviousInstantDuration(), (int)musicXMLGraphicsCalculator.getDivisionsUsed(), musicXMLGraphicsCalculator.getTempos(), musicXMLGraphicsCalculator.getMeasuresPlayOrder(), musicXMLGraphicsCalculator.getDurationsMeasures(), score.playSpeed);
            }
            this.updateVerticalScroll = true;

        }

        /// <summary>
        /// Scrolls to the top at once, cancels any scroll motion, then moves playback to the start.
        /// </summary>
        public void resetScroll()
        {
            drawPerformer.scrollToPos(0, 0);
            this.resetScrollMoveCounters();

            this.moveToStart();
        }

        // MÉTODOS PARA EL DRAWSURFACE------------------------------------------------------------------------------------------

        public void setSwitchShowAll(bool switchShowAll)
        {
            // Applied by prepareFrame only while a score is loaded; until then isSwitchToAll
            // reports true.
            this.switchShowAllPending = true;
            this.newSwitchAll = switchShowAll;
        }

        public void setMidiPlayer(MidiPlayer midiPlayer)
        {
            // A replacement player takes over the old player's position before the cursor position
            // is refreshed.
            if (this.midiPlayer != null)
            {
                midiPlayer.setCurrentPosition(this.midiPlayer.getCurrentPos());
            }
            this.midiPlayer = midiPlayer;
            updateCurrentPosition();
        }

        public ScoreDrawer GetScoreDrawer()
        {
            return scoreDrawer;
        }

        public double getScoreHeight()
        {
            // In zoomed pixels, which is what the scroll clamp compares against the view height.
            return musicXMLGraphicsCalculator.getScoreHeight() * zoomLevel;
        }

        public List<double> getDursMeasures()
        {

            return musicXMLGraphicsCalculator.getDurationsMeasures();

        }

        public List<direction> getTempos()
        {
            return musicXMLGraphicsCalculator.getTempos();

        }

        public List<time> getTimes()
        {

            return musicXMLGraphicsCalculator.getTimes();

        }

        public List<int> getMeasuresPlayOrder()
        {
            return musicXMLGraphicsCalculator.getMeasuresPlayOrder();
        }

        public List<int> getMeasureNumberTimes()
        {
            return musicXMLGraphicsCalculator.getMeasureNumberTimes();
        }

        public int getCurMeasure()
        {
            return scoreDrawer.getCurMeasure();
        }


        // GETTERS AND SETTERS -------------------------------------------------------------------------------------------------

        public void setExpectedYScroll(float expectedYScroll)
        {
            this.expectedYScroll = expectedYScroll;
        }

        public void setVelocidad_scrollY(double velocidad_scrollY)
        {
            this.velocidad_scrollY = velocidad_scrollY;
        }

        public void switchDrawcursor()
        {
            this.drawcursor = !drawcursor;
        }

        public bool isDrawcursor()
        {
            return drawcursor;
        }

        public void switchAutoScroll()
        {
            this.autoscroll = !autoscroll;
        }

        public bool isAutoscroll()
        {
            return autoscroll;
        }

        public void setDrawAllScore(bool drawAllScore)
        {
            this.drawAllScore = drawAllScore;
        }

        public bool isSwitchToAll()
        {
            return switchShowAllPending;
        }

        public void setPageWidth(float pageWidth)
        {
            // While a score is loaded, prepareFrame overwrites this every frame from the view
            // width and zoom.
            this.pageWidth = pageWidth;
        }

        public float getPageWidth()
        {
            return pageWidth;
        }

        public float getMAXIMUN_ZOOM_LEVEL()
        {
            return MAXIMUN_ZOOM_LEVEL;
        }

        public float getMINIMUN_ZOOM_LEVEL()
        {
            return MINIMUM_ZOOM_LEVEL;
        }

        public DrawPerformer getDrawPerformer()
        {
            return drawPerformer;
        }

        public float getZoomLevel()
        {
            return zoomLevel;
        }

        public int getPageCount()
        {
            return musicXMLGraphicsCalculator.getPageCount();
        }

        public float getPageHeight()
        {
            return pageHeight;
        }

        public void setZoomLevel(float zoomLevel)
        {
            // Only a request, applied on the next frame; unlike pinch zoom, it is not clamped to
            // the zoom range.
            this.changeZoomLevelTo = zoomLevel;
        }

        public MidiPlayer getMidiPlayer()
        {
            return midiPlayer;
        }



        public float getWIDTH_HEIGHT_FACTOR()
        {
            return WIDTH_HEIGHT_FACTOR;

        }

        public void setWIDTH_HEIGHT_FACTOR(float WIDTH_HEIGHT_FACTOR)
        {
            this.WIDTH_HEIGHT_FACTOR = WIDTH_HEIGHT_FACTOR;
        }

        public bool isShowAll()
        {
            return showAll;
        }

        public void setShowAll(bool showAll)
        {
            // Sets the flag only; parts are not shown or hidden here.
            this.showAll = showAll;
        }

        public void setPlayMode(scorepartwise score, int newPlayOption)
        {
            // Ignored when the given score is null. It acts on the score passed in, which need not
            // be the one shown.
            if (score != null)
            {
                this.playOption = newPlayOption;
                musicXMLoader.setPlayMode(score, playOption);
            }
        }

        public scorepartwise getScore()
        {
            return score;
        }

        public void setScore(scorepartwise pendingScore)
        {
            // The next prepareFrame takes the score over and also resets zoom and scroll.
            this.pendingScore = pendingScore;
        }

        public MusicXMLDataReader getMusicXMLDataReader()
        {
            return musicXMLDataReader;
        }

        public void setMusicXMLDataReader(MusicXMLDataReader musicXMLDataReader)
        {
            // Replaced by prepareFrame the next time a score loads.
            this.musicXMLDataReader = musicXMLDataReader;
        }

        public MusicXMLDataWriter getMusicXMLDataWriter()
        {
            return musicXMLDataWriter;
        }

        public void setMusicXMLDataWriter(MusicXMLDataWriter musicXMLDataWriter)
        {
            this.musicXMLDataWriter = musicXMLDataWriter;
        }
        public List<int> getNotasTocadas()
        {
            return scoreDrawer.getNotasTocadas();
        }

        public void setRefreshDrawingCacheData(bool refreshDrawingCacheData)
        {
            scoreDrawer.setRefreshDrawingCacheData(refreshDrawingCacheData);
        }

    }
}
