/*
 * Shows a MusicXML score on a Skia canvas, with an optional keyboard canvas, and drives its
 * playback through the ScoreViewer's MidiPlayer. The constructor loads embedded fonts and images,
 * builds the renderer, and attaches single-tap recognizers that send each image button to a
 * private handler. It also starts a 60 Hz timer that redraws both canvases while the page stays on
 * the navigation stack. Loop, metronome and tracks modals report back through the public
 * on...Closed callbacks, which store settings in fields. playScore reads those fields on the next
 * playback, so changes take effect only when playback is started again. The output mode is
 * persisted in Application.Current.Properties and decides which preset list is loaded.
 */
namespace WelteRix
{
    using WelteRix.environmentModels;
    using WelteRix.platform;
    using WelteRix.utilities;
    using WelteRix.sf2;
    using WelteRix.xamarinFormsCustomComponents;
    using WelteRix.xamarinFormsDrawingSkia;
    using WelteRix.xamarinFormsModals;
    using SkiaSharp;
    using SkiaSharp.Views.Forms;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using WelteRix.softSynth;
    using WelteRix.viewers;
    using WelteRix.midiTools;
    using WelteRix.musicxmlUtilities;
    using WelteRix.midi;
    using LocalizationDemo;

    /// <summary>
    /// Pantalla de la partitura y algunas opciones sobre la misma.
    /// </summary>
    public partial class ScoreScreen : ContentPage, ScoreUI
    {
        /// <summary>
        /// Key for the persisted output mode. The constructor reads it and onTracksModalClosed
        /// writes it.
        /// </summary>
        public static string OUTPUT_MODE_KEY = "outputMode";
        /// <summary>
        /// Key for the saved keyboard zoom. The constructor unboxes the stored value as a float and
        /// passes it to the instruments view.
        /// </summary>
        public static string ZOOM_KEY = "zoom_keyboard";
        private ScoreViewer scoreViewerField;
        private DrawPerformerPlatforms drawPerformerPlatforms;
        private MusicalInstrumentsView musicalInstrumentsView;
        /// <summary>
        /// True between StartPlayBack and StopPlayBack. It picks the branch in playButtonClicked,
        /// and a touch release on the score stops playback while it is set.
        /// </summary>
        private bool playing;
        /// <summary>
        /// Set when the tracks modal is pushed and cleared in onTracksModalClosed, so repeated taps
        /// on the mixer button open a single modal.
        /// </summary>
        private bool pressedEnableTracks = false;
        /// <summary>
        /// True while updatePresetsAsociated waits for the soundfont preset list. enableTracks
        /// refuses to open the tracks modal while it is set.
        /// </summary>
        private bool loadingSoundfonts = false;

        // MODO EN EL QUE ESTA EL PROGRAMA (0-SOFTSYNTH O 1-FLUIDSYNTH)
        private int outputMode;

        /// <summary>
        /// Loop bounds are 1-based measure numbers as the loop modal reports them. playScore
        /// subtracts one before calling playLoop, so loopStart 3 becomes index 2.
        /// </summary>
        private int loopStart = 1;

        private int loopEnd = 1;

        // ACTIVA O DESACTIVA EL LOOP
        private bool loopActivated;

        /// <summary>
        /// One of the Constants metronome modes. playScore turns it into two flags: count-in (up)
        /// and during the song (down).
        /// </summary>
        private int metronomeMode = Constants.NOT_USE_METRONOME;

        /// <summary>
        /// Passed to setVolumeMetronome on every playback. Nothing in this class assigns it after
        /// initialization.
        /// </summary>
        private int volumeMetronome = 127;

        /// <summary>
        /// Used by moveTempo to localize the "Tempo" label text.
        /// </summary>
        private TranslateExtension translateExt = new TranslateExtension();

        private Slider sliderTempo;

        private Label labelZoom;

        private Label labelTempo;

        private Slider sliderVolume;

        private Slider sliderZoom;

        private StackLayout stkLayout;

        private Image changeCursor;

        private Image playButtonOptions1;

        private Image metronomeButtonOptions1;

        private StackLayout lyMetronomeOptions1;

        private StackLayout lyPlayOptions1;

        private SKCanvasView instrumentsView1;

        private SF2 soundfontParser;

        /// <summary>
        /// Preset list handed to the tracks modal and replaced with whatever that modal returns. It
        /// starts out either as all soundfont presets or as the SF2 parser's ordered General MIDI
        /// list.
        /// </summary>
        private List<Preset> presetsAsosiated;

        /// <summary>
        /// Highlight for toggled buttons. In PAO mode the constructor replaces it with an opaque
        /// color at the end.
        /// </summary>
        private Color pressedBackgroundColor = Color.FromRgba(80, 196, 80, 50);

        /// <summary>
        /// Decided on each press from the touch x coordinate. While true, moves go to onActionMove
        /// and the release is not treated as a tap.
        /// </summary>
        private bool isScrollArea;
        /// <summary>
        /// Gates drag handling on the keyboard canvas so that moves count only after a press on it.
        /// </summary>
        private bool isPressed;
        /// <summary>
        /// Maps touch id to last location. With two or more entries, moves are treated as a pinch
        /// zoom.
        /// </summary>
        private Dictionary<long, SKPoint> dragDictionary = new Dictionary<long, SKPoint>();

        private PAOInterfaceBuilder pAOInterfaceBuilder = new PAOInterfaceBuilder();



        /// <summary>
        /// Constructor de la pantalla de partitura. 
        /// </summary>
        /// <param name="score"></param>
        /// <param name="softSynth"></param>
        public ScoreScreen(scorepartwise score, SoftSynth softSynth)
        {
            // InitializeComponent must run first, because every FindByName below resolves elements
            // created from the XAML.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Each resource is found by file-name suffix. A missing or ambiguous name makes
            // GetEmbeddedResourceStream throw, which aborts the constructor.
            Assembly assembly = typeof(ScoreScreen).GetTypeInfo().Assembly;
            Stream midisoftFontStream = GetEmbeddedResourceStream(assembly, "MidisoftClassic.ttf");
            Stream regularFontStream = GetEmbeddedResourceStream(assembly, "Roboto-Regular.ttf");
            Stream boldFontStream = GetEmbeddedResourceStream(assembly, "Roboto-Bold.ttf");
            Stream italicFontStream = GetEmbeddedResourceStream(assembly, "Roboto-Italic.ttf");
            Stream boldItalicFontStream = GetEmbeddedResourceStream(assembly, "Roboto-BoldItalic.ttf");
            Stream otherFontStream = GetEmbeddedResourceStream(assembly, "SimSun.ttf");
            Stream whiteNote = GetEmbeddedResourceStream(assembly, "tecla.png");
            Stream blackNote = GetEmbeddedResourceStream(assembly, "tecla_negra.png");
            Stream arrow1 = GetEmbeddedResourceStream(assembly, "arrow.png");
            Stream arrow2 = GetEmbeddedResourceStream(assembly, "arrow2.png");
            Stream zoomUp = GetEmbeddedResourceStream(assembly, "zoom+.png");
            Stream zoomDown = GetEmbeddedResourceStream(assembly, "zoom-.png");

            // In PAO mode the default zoom images are disposed and reopened from PAO variants
            // before the streams reach MusicalInstrumentsView.
            if (pAOInterfaceBuilder.isPao)
            {
                zoomUp.Dispose();
                zoomDown.Dispose();
                zoomUp = GetEmbeddedResourceStream(assembly, "zoom+_pao.png");
                zoomDown = GetEmbeddedResourceStream(assembly, "zoom-_pao.png");
            }

            // The fonts go to DrawPerformerPlatforms, which ScoreViewer draws through. It receives
            // its canvas anew in canvasView_PaintSurface on every frame.
            drawPerformerPlatforms = new DrawPerformerPlatforms(midisoftFontStream, regularFontStream, boldFontStream, italicFontStream, boldItalicFontStream, otherFontStream);
            scoreViewerField = new ScoreViewer(drawPerformerPlatforms, false);
            // The MidiPlayer receives this page as its ScoreUI together with the synth passed in.
            scoreViewerField.setMidiPlayer(new MidiPlayer(this, softSynth));
            scoreViewerField.setScore(score);


            //FRAGMENTO DE CODIGO PARA EL CONTROL DEL TEMPO
            labelTempo = this.FindByName<Label>("LabelTempo");
            sliderTempo = this.FindByName<Slider>("SliderTempo");
            // The tempo slider runs 0 to 150 and starts at 50. Its raw value is not shown directly
            // but goes through getTempoValue, both for the label and in playScore.
            sliderTempo.Maximum = 150;
            sliderTempo.Value = 50;





            //DECLARAMOS EL STACK LAYOUT
            stkLayout = this.FindByName<StackLayout>("stackLy");
            lyMetronomeOptions1 = this.FindByName<StackLayout>("lyMetronomeOptions");
            lyPlayOptions1 = this.FindByName<StackLayout>("lyPlayOptions");
            playButtonOptions1 = this.FindByName<Image>("playButtonOptions");
            metronomeButtonOptions1 = this.FindByName<Image>("metronomeButtonOptions");

            //BOTON TRACKS-SOUNDFONTS
            Image buttonTracksSoundfonts = this.FindByName<Image>("mixerButton");
            // An Image has no click event, so each image button gets a one-tap
            // TapGestureRecognizer whose Command calls the matching handler. The same pattern
            // repeats for every button below.
            TapGestureRecognizer tapBtnTracksSoundfonts = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    enableTracks();
                }),
                NumberOfTapsRequired = 1
            };
            buttonTracksSoundfonts.GestureRecognizers.Add(tapBtnTracksSoundfonts);



            //BOTON VISUALIZADOR DE TECLADO
            Image bottonKeyboardViewer = this.FindByName<Image>("pianoButton");
            TapGestureRecognizer tapBottonKeyboardViewer = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    switchKeyboard();
                }),
                NumberOfTapsRequired = 1
            };
            bottonKeyboardViewer.GestureRecognizers.Add(tapBottonKeyboardViewer);




            //BOTON PLAY
            Image btnPlayBack = this.FindByName<Image>("btnPlayBack");
            TapGestureRecognizer tapBtnPlayBack = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    playButtonClicked();
                }),
                NumberOfTapsRequired = 1
            };
            btnPlayBack.GestureRecognizers.Add(tapBtnPlayBack);


            //BOTON METRONOMO
            Image metronomeButtonOptions = this.FindByName<Image>("metronomeButtonOptions");
            TapGestureRecognizer tapMetronomeButtonOptions = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    metronomeShowHideClicked();
                }),
                NumberOfTapsRequired = 1
            };
            metronomeButtonOptions.GestureRecognizers.Add(tapMetronomeButtonOptions);


            //BOTON DE CAMBIAR CURSOR AUTOMATICO
            changeCursor = this.FindByName<Image>("ChangeCursor");
            TapGestureRecognizer tapChangeCursor = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    switchCursor();
                }),
                NumberOfTapsRequired = 1
            };
            changeCursor.GestureRecognizers.Add(tapChangeCursor);


            //OTROS GESTOS DE RECONOCIMIENTO PANTALLA PAGINA DE SCORE

            //FLECHA IZQUIERDA MOVER A COMIENZO
            Image btnPlayToStart = this.FindByName<Image>("btnPlay2");
            TapGestureRecognizer tapBtnPlayToStart = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    moveToStart();
                }),
                NumberOfTapsRequired = 1
            };
            btnPlayToStart.GestureRecognizers.Add(tapBtnPlayToStart);

            //FLECHA DERECHA MOVER AL FINAL
            Image btnPlayGoEnd = this.FindByName<Image>("btnPlay5");
            TapGestureRecognizer tapBtnPlayGoEnd = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    moveToEnd();
                }),
                NumberOfTapsRequired = 1
            };
            btnPlayGoEnd.GestureRecognizers.Add(tapBtnPlayGoEnd);


            //BOTON CON FORMA DE MIXER PERTENECIENTE A LAS OPCIONES DE REPRODUCCION DE PARTITURA
            Image playButtonOptions = this.FindByName<Image>("playButtonOptions");
            TapGestureRecognizer tapPlayButtonOptions = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    playShowHideClicked();
                }),
                NumberOfTapsRequired = 1
            };
            playButtonOptions.GestureRecognizers.Add(tapPlayButtonOptions);


            //BOTON MOVER HACIA EL ELEMENTO ANTERIOR
            Image btnPlayToPrevious = this.FindByName<Image>("btnPlay1");
            TapGestureRecognizer tapBtnPlayToPrevious = new TapGestureRecognizer                  //Los gestos sobre una image button hay que añadirle un reconocedor de gestos
            {
                Command = new Command(() =>
                {
                    moveToPrevious();
                }),
                NumberOfTapsRequired = 1
            };
            btnPlayToPrevious.GestureRecognizers.Add(tapBtnPlayToPrevious);                              //Una vez hemos creado un reconocedor de gestos se le añade al componente


            //BOTON MOVER HACIA EL SIGUIENTE ELEMENTO
            Image btnPlayToNext = this.FindByName<Image>("btnPlay6");                              //Asociado al id=btnPlay6
            TapGestureRecognizer tapBtnPlayToNext = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    moveToNext();
                }),
                NumberOfTapsRequired = 1
            };
            btnPlayToNext.GestureRecognizers.Add(tapBtnPlayToNext);


            //BOTON ATRAS ASOCIADO A BACK_PRESSED
            Image btnButtonBack = this.FindByName<Image>("btnBack");                                 //En primer lugar declaramos el componente asociado al button back
            TapGestureRecognizer tapBtnButtonBack = new TapGestureRecognizer                //a continuación se declara el reconocedor de gestos. Los botones de imagen TAP SIEMPRE HAY QUE AÑADIRLES UN RECONOCEDOR DE GESTOS
            {
                Command = new Command(() =>
                {
                    backPressed();
                }),
                NumberOfTapsRequired = 1
            };
            btnButtonBack.GestureRecognizers.Add(tapBtnButtonBack);              //aquí se le añade el evento de cuantas veces hemos de pulsar sobre la imagen


            //BOTON QUE ABRE LA CONFIGURACION DEL METRONOMO
            Image metronomeButton = this.FindByName<Image>("metronomeBtn");
            TapGestureRecognizer tapMetronomeButton = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    enableMetronome();
                }),
                NumberOfTapsRequired = 1
            };
            metronomeButton.GestureRecognizers.Add(tapMetronomeButton);

            //FIN DE LAS OPCIONES 


            //ocultar ventanas emergentes de opciones
            lyMetronomeOptions1.IsVisible = false;
            lyPlayOptions1.IsVisible = false;


            //Opciones de la reproduccion de la partitura
            //SLIDER CONTROLADOR DE SONIDO
            sliderVolume = this.FindByName<Slider>("SliderVolume");
            sliderZoom = this.FindByName<Slider>("SliderZoom");
            labelZoom = this.FindByName<Label>("LabelZoom");
            // The zoom slider works in percent: a limit of 0.5 becomes 50 and 2.0 becomes 200.
            // moveZoom divides by 100 to return to the factor.
            sliderZoom.Minimum = (int)(scoreViewer.getMINIMUN_ZOOM_LEVEL() * 100);            //Declaramos el valor mínimo del slider de zoom
            sliderZoom.Maximum = (int)(scoreViewer.getMAXIMUN_ZOOM_LEVEL() * 100);            //Declaramos el valor máximo del slider del zoom

            instrumentsView1 = this.FindByName<SKCanvasView>("instrumentsView");
            // The keyboard canvas stays hidden until switchKeyboard toggles it.
            instrumentsView1.IsVisible = false;
            musicalInstrumentsView = new MusicalInstrumentsView(whiteNote, blackNote, arrow1, arrow2, zoomUp, zoomDown, instrumentsView1, scoreViewer);


            // Fires about every 16.7 ms and invalidates both canvases so their PaintSurface
            // handlers run. The callback returns false once this page is gone from the navigation
            // stack, which stops the timer.
            Device.StartTimer(TimeSpan.FromSeconds(1f / 60), () =>
            {
                instrumentsView1.InvalidateSurface();
                canvasView.InvalidateSurface();
                return Navigation.NavigationStack.Contains(this); // True = Repeat again, False = Stop the timer
            });

            // CARGAMOS VALORES PERSISTENTES
            if (Application.Current.Properties.ContainsKey(OUTPUT_MODE_KEY))
            {
                outputMode = (int)Application.Current.Properties[OUTPUT_MODE_KEY];
            }

            // CARGAMOS ZOOM GUARDADO
            if (Application.Current.Properties.ContainsKey(ZOOM_KEY))
            {
                musicalInstrumentsView.setZoom((float)Application.Current.Properties[ZOOM_KEY]);
            }

            // PARSEAMOS LA SOUNDFONT
            soundfontParser = new SF2();

            // In FluidSynth mode the soundfont preset load is started on a pool thread.
            // loadingSoundfonts stays true until the awaited list is assigned, and enableTracks
            // checks that flag.
            if (outputMode == Constants.PLAY_MODE_FLUID_SYNTH)
            {
                Task task = Task.Run(() => this.updatePresetsAsociated());
                task.Wait();

            }
            else
            {
                // Otherwise the tracks modal is offered the General MIDI instruments from the SF2
                // parser.
                presetsAsosiated = soundfontParser.getGeneralMidiInstrumentsOrdered();
            }


            // The PAO builder runs last, after every element has been looked up and wired, so its
            // changes apply to the finished page.
            if (pAOInterfaceBuilder.isPao)
            {
                pAOInterfaceBuilder.buildScoreScreen(this);
                pressedBackgroundColor = Color.FromRgb(249, 222, 198);
            }
        }

        /// <summary>
        /// The flag brackets the awaited load, so other handlers can tell when presetsAsosiated is
        /// still being filled.
        /// </summary>
        private async void updatePresetsAsociated()
        {
            loadingSoundfonts = true;
            presetsAsosiated = await scoreViewerField.getMidiPlayer().getPresetListAllSoundfonts();
            loadingSoundfonts = false;
        }

        /// <summary>
        /// Clears to white and points DrawPerformerPlatforms at this frame's canvas before
        /// runFrame. If the order were reversed, ScoreViewer would draw onto the previous frame's
        /// canvas.
        /// </summary>
        private void canvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            canvas.Clear(SKColors.White);

            drawPerformerPlatforms.setCanvas(canvas);

            scoreViewerField.runFrame();
        }

        /// <summary>
        /// Draws the keyboard canvas. The timer invalidates it even while it is hidden.
        /// </summary>
        private void instrumentsView_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            canvas.Clear(SKColors.White);
            musicalInstrumentsView.drawFrame(canvas);
        }
        /// <summary>
        /// Score canvas touches. A press records the touch and decides whether it lands in the
        /// scroll area. A move either zooms with two fingers, scrolls, or drags. A release drops
        /// the touch, sends a tap when not in the scroll area, and stops any running playback.
        /// </summary>
        private void OnTouch(object sender, SKTouchEventArgs e)
        {
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:

                    scoreViewerField.onActionDown();
                    // The scroll area is decided by the x coordinate alone. A press inside it
                    // moves the view at once to the touch's y position.
                    isScrollArea = scoreViewerField.GetScoreDrawer().isScrollArea(e.Location.X);
                    if (isScrollArea)
                    {
                        scoreViewerField.onActionMove(e.Location.Y);
                    }
                    // The indexer adds a new id or overwrites an existing one, so a repeated press
                    // with the same id never throws.
                    dragDictionary[e.Id] = e.Location;
                    hidePlayBackLayouts();
                    break;
                case SKTouchAction.Moved:
                    // With two or more touches, the first two keys in enumeration order define the
                    // pinch. A third finger is stored but ignored.
                    if (dragDictionary.Keys.Count > 1)
                    {
                        dragDictionary[e.Id] = e.Location;
                        SKPoint? p1 = null;
                        SKPoint? p2 = null;

                        foreach (var id in dragDictionary.Keys)
                        {
                            if (p1 == null)
                            {
                                p1 = dragDictionary[id];

                            }
                            else if (p2 == null)
                            {
                                p2 = dragDictionary[id];
                            }
                        }
                        // Both points are set here, because the count is at least two and the loop
                        // fills p1 and then p2.
                        scoreViewerField.actionZoom(p1.Value.X, p1.Value.Y, p2.Value.X, p2.Value.Y);
                    }
                    else if (dragDictionary.Keys.Count > 0)
                    {
                        if (isScrollArea)
                        {
                            scoreViewerField.onActionMove(e.Location.Y);
                        }
                        else
                        {
                            // Outside the scroll area, a single finger drags the score by its y
                            // coordinate.
                            scoreViewerField.actionMove(e.Location.Y);
                        }
                    }
                    break;
                case SKTouchAction.Released:
                    dragDictionary.Remove(e.Id);
                    // Releasing in the scroll area is not sent as a tap. isScrollArea keeps the
                    // value from the last press, even with several fingers.
                    if (!isScrollArea) scoreViewerField.onActionUp(e.Location.X, e.Location.Y);
                    // Any release on the score during playback stops it.
                    if (playing)
                    {
                        StopPlayBack();
                    }
                    break;

                case SKTouchAction.Cancelled:
                    break;

                case SKTouchAction.Entered:
                    break;

                case SKTouchAction.Exited:
                    break;
            }
            // Marking the event handled keeps SkiaSharp delivering Moved and Released for this
            // touch. The invalidation redraws at once instead of waiting for the timer.
            e.Handled = true;
            ((SKCanvasView)sender).InvalidateSurface();
        }

        /// <summary>
        /// Keyboard canvas touches. The press is passed with false and later moves with true, but
        /// only while isPressed holds. Cancelled or exited touches do not clear isPressed.
        /// </summary>
        private void OnTouchInstrument(object sender, SKTouchEventArgs e)
        {
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    musicalInstrumentsView.onTouch(e.Location.X, e.Location.Y, false);
                    isPressed = true;
                    hidePlayBackLayouts();
                    break;
                case SKTouchAction.Moved:
                    if (isPressed)
                    {
                        musicalInstrumentsView.onTouch(e.Location.X, e.Location.Y, true);
                    }
                    break;

                case SKTouchAction.Released:
                    isPressed = false;
                    break;
            }
            e.Handled = true;
            ((SKCanvasView)sender).InvalidateSurface();
        }

        /// <summary>
        /// Matches manifest names by suffix, ignoring case under the current culture, and requires
        /// exactly one hit. For example, "tecla.png" matches a name ending in tecla.png but not one
        /// ending in tecla_negra.png. The caller owns the returned stream.
        /// </summary>
        public Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            var resourceNames = assembly.GetManifestResourceNames();

            var lst = (from l in resourceNames where l.EndsWith(resourceFileName, StringComparison.CurrentCultureIgnoreCase) select l).ToArray();

            if (!lst.Any())
            {
                throw new Exception(string.Format("Resource ending with {0} not found.", resourceFileName));
            }

            if (lst.Count() > 1)
            {
                throw new Exception(
                    string.Format("Multiple resources ending with {0} found: {1}{2}", resourceFileName,
                        Environment.NewLine, string.Join(Environment.NewLine, lst)));
            }

            return assembly.GetManifestResourceStream(lst.Single());
        }

        /// <summary>
        /// Public access to the same ScoreViewer that the rest of the class uses through
        /// scoreViewerField.
        /// </summary>
        public ScoreViewer scoreViewer
        {
            get
            {
                return scoreViewerField;
            }
            set
            {
                scoreViewerField = value;
            }
        }

        private void moveToPrevious()
        {
            scoreViewerField.moveToPrevious();
        }

        private void moveToStart()
        {
            scoreViewerField.moveToStart();
        }

        /// <summary>
        /// Listener del botón de reproducción.
        /// </summary>
        private void playButtonClicked()
        {
            // Toggles on the playing flag. The option popups are hidden in both cases.
            if (this.playing)
            {
                this.StopPlayBack();
            }
            else
            {
                this.StartPlayBack();
            }
            hidePlayBackLayouts();
        }

        /// <summary>
        /// Para la reproducción.
        /// </summary>
        private void StopPlayBack()
        {
            // Also runs from onComplete and OnDisappearing, so it must cope with playback that is
            // already stopped. It restores the play icon, using the PAO variant when needed, and
            // shows stkLayout again.
            Image btnPlayBack = this.FindByName<Image>("btnPlayBack");

            scoreViewerField.getMidiPlayer().stopPlayBack();
            if (pAOInterfaceBuilder.isPao)
            {
                btnPlayBack.Source = "play04.png"; //cambia la forma de reproducir   
            }
            else
            {
                btnPlayBack.Source = "play4.png";
            }
            this.stkLayout.IsVisible = true;
            this.playing = false;
        }

        /// <summary>
        /// Empieza la reproducción.
        /// </summary>
        private void StartPlayBack()
        {
            // playScore runs before the icon and flag change. If it throws, the page keeps its
            // stopped state.
            Image btnPlayBack = this.FindByName<Image>("btnPlayBack");
            this.playScore();
            btnPlayBack.Source = "play3.png";
            this.stkLayout.IsVisible = false;
            this.playing = true;
        }

        /// <summary>
        /// Inicia la clase MusicXMLMidiConversor encargada de realizar la conversión y la reproducción, asi como los metrónomos. 
        /// </summary>
        private void playScore()
        {
            // The beat note differs for the OS synth output mode. Every other mode uses the
            // default metronome note.
            byte note = MIDIConstants.metronomeBeat;
            //Si esta reproduciendo con Softsynth cambiamos la nota de referencia del metronomo
            if (outputMode == Constants.PLAY_MODE_OS_SYNTH)
            {
                note = MIDIConstants.metronomeBeatAndroidOS;
            }

            // Mode mapping: only-at-start sets the up flag, during-song sets the down flag, both
            // sets both flags, and any other value sets neither.
            bool isUpEnabled = false;
            bool isDownEnabled = false;
            if (metronomeMode == Constants.USE_METRONOME_ONLY_AT_START || metronomeMode == Constants.USE_METRONOME_AT_START_AND_DURING_SONG)
            {
                isUpEnabled = true;
            }
            if (metronomeMode == Constants.USE_METRONOME_DURING_SONG || metronomeMode == Constants.USE_METRONOME_AT_START_AND_DURING_SONG)
            {
                isDownEnabled = true;
            }


            // Metronome timing data and the start measure, the current one, are given to the
            // player before the MIDI file is built.
            scoreViewerField.getMidiPlayer().setMetronomeData(scoreViewerField.getTimes(), scoreViewerField.getMeasureNumberTimes(), scoreViewerField.getDursMeasures(), scoreViewerField.getMeasuresPlayOrder());
            scoreViewerField.getMidiPlayer().setMetronomeConfig(isUpEnabled, isDownEnabled, scoreViewerField.getCurMeasure());
            scoreViewerField.getMidiPlayer().setVolumeMetronome(volumeMetronome);
            scoreViewerField.getMidiPlayer().setBeatNote(note);



            MusicXMLMidiConversor mxmlConversor = new MusicXMLMidiConversor();
            // The tempo comes from the slider through getTempoValue, as in moveTempo, so the label
            // and the playback use the same value. The volume slider value is passed as an int.
            MIDIFile midiFile = mxmlConversor.musicXMLToMidi(scoreViewerField.getScore(), scoreViewerField.getDursMeasures(), scoreViewerField.getTempos(), scoreViewerField.getMusicXMLDataReader().getTempoValue((int)sliderTempo.Value), (int)sliderVolume.Value);



            if (loopActivated)
            {
                // The loop bounds go from 1-based to 0-based here. A loop set to measures 2 to 4
                // plays indices 1 to 3.
                scoreViewerField.getMidiPlayer().playLoop(midiFile, loopStart - 1, loopEnd - 1, scoreViewerField.getDursMeasures(), Constants.TQN, scoreViewerField.getTempos(), scoreViewerField.getMeasuresPlayOrder(), outputMode, scoreViewerField.getScore());
            }
            else
            {
                // Without a loop, the whole converted file is played.
                scoreViewerField.getMidiPlayer().playMidi(midiFile, true, outputMode, scoreViewerField.getScore());
            }
        }

        public void onComplete()
        {
            // Resets the button, layout and flag when the player reports that it has finished.
            this.StopPlayBack();
        }

        private void backPressed()
        {
            // Removes the top page of the stack, which is this page when it is in front. On its
            // next tick the redraw timer sees the page is gone and stops.
            Page old = this.Navigation.NavigationStack.Last<Page>();
            Navigation.RemovePage(old);
        }

        private void moveToEnd()
        {
            scoreViewerField.moveToEnd();
        }

        private void moveToNext()
        {
            scoreViewerField.moveToNext();
        }

        private void playShowHideClicked()
        {
            lyPlayOptions1.IsVisible = true;
            lyMetronomeOptions1.IsVisible = false;

            updateBackgroundButtons();
            // The zoom slider is resynced when the popup opens, because pinch zooming changes the
            // level without moving the slider.
            sliderZoom.Value = (int)(scoreViewer.getZoomLevel() * 100);
        }

        private void metronomeShowHideClicked()
        {
            lyMetronomeOptions1.IsVisible = true;
            lyPlayOptions1.IsVisible = false;

            updateBackgroundButtons();
        }

        /// <summary>
        /// Esconde el mixer de playback.
        /// </summary>
        private void hidePlayBackLayouts()
        {
            // Called on every touch and on most button actions. It closes both popups and clears
            // their button highlights.
            lyMetronomeOptions1.IsVisible = false;
            lyPlayOptions1.IsVisible = false;
            updateBackgroundButtons();
        }

        private void updateBackgroundButtons()
        {
            // Each options button is highlighted exactly while its popup is visible.
            if (lyMetronomeOptions1.IsVisible)
            {
                metronomeButtonOptions1.BackgroundColor = pressedBackgroundColor;
            }
            else
            {
                metronomeButtonOptions1.BackgroundColor = Color.Transparent;
            }

            if (lyPlayOptions1.IsVisible)
            {
                playButtonOptions1.BackgroundColor = pressedBackgroundColor;
            }
            else
            {
                playButtonOptions1.BackgroundColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Habilita el loop mostrando la ventana emergente que lo controla. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void enableLoop(object sender, EventArgs args)
        {
            // The modal gets the current loop settings and this page. The push is not awaited, and
            // the results arrive in onLoopDialogClosed.
            LoopModal loopModal = new LoopModal(this.Navigation, loopActivated, loopStart, loopEnd, this);
            Navigation.PushModalAsync(loopModal);
        }

        /// <summary>
        /// Listener de cierre de la ventana del loop.
        /// </summary>
        /// <param name="loopActivated"></param>
        /// <param name="loopStart"></param>
        /// <param name="loopEnd"></param>
        public void onLoopDialogClosed(bool loopActivated, int loopStart, int loopEnd)
        {
            // The new values are used only by the next playScore, so a playback already running
            // keeps its old loop.
            this.loopActivated = loopActivated;
            this.loopStart = loopStart;
            this.loopEnd = loopEnd;
        }

        private void enableMetronome()
        {
            // The modal receives the current mode and reports the choice through
            // onMetronomeModalClosed.
            MetronomeModal metronomeModal = new MetronomeModal(this.Navigation, this, metronomeMode);
            Navigation.PushModalAsync(metronomeModal);
        }

        public void onMetronomeModalClosed(int metronomeMode)
        {
            this.metronomeMode = metronomeMode;
        }

        private void enableTracks()
        {
            // Opens only when no tracks modal is pending and the preset list is not still loading.
            if (!pressedEnableTracks && !loadingSoundfonts)
            {
                TracksModal tracksModal = new TracksModal(this.Navigation, outputMode, scoreViewerField, presetsAsosiated, soundfontParser, this);
                Navigation.PushModalAsync(tracksModal);
                this.pressedEnableTracks = true;
            }
        }

        public void onTracksModalClosed(int outputMode, List<Preset> presetsAsosiated)
        {
            // Clears the guard so enableTracks can open the modal again.
            this.pressedEnableTracks = false;
            this.outputMode = outputMode;
            this.presetsAsosiated = presetsAsosiated;
            // Setting the same score again lets ScoreViewer rebuild with the new output mode and
            // presets.
            scoreViewer.setScore(scoreViewer.getScore());
            this.hidePlayBackLayouts();

            Application.Current.Properties[OUTPUT_MODE_KEY] = this.outputMode;
            // The output mode is saved without awaiting, so the constructor restores it the next
            // time the page opens.
            Application.Current.SavePropertiesAsync();
        }

        private void moveTempo(object sender, EventArgs args)
        {
            // The label shows the converted tempo value, not the raw slider position. The drawing
            // cache is flagged to refresh on the next frame.
            labelTempo.Text = translateExt.translate("Tempo") + "  " + scoreViewerField.getMusicXMLDataReader().getTempoValue((int)sliderTempo.Value) + "%";
            scoreViewerField.setRefreshDrawingCacheData(true);
        }

        private void moveZoom(object sender, EventArgs args)
        {
            // Converts percent to a factor: a slider at 150 sets a zoom level of 1.5.
            scoreViewerField.setZoomLevel((float)(sliderZoom.Value / 100));
            labelZoom.Text = "Zoom  " + ((int)sliderZoom.Value) + "%";
        }

        private void switchCursor()
        {
            // Toggles first and then reads the new state to choose the icon. The PAO variant
            // applies only to the on state.
            scoreViewerField.switchDrawcursor();
            if (scoreViewerField.isDrawcursor())
            {
                if (pAOInterfaceBuilder.isPao)
                {
                    changeCursor.Source = "cursor_on_pao.png";
                }
                else
                {
                    changeCursor.Source = "cursor_on.png";
                }
            }
            else
            {
                changeCursor.Source = "cursor_out.png";
            }
        }

        private void pedalFootSwitch(object sender, EventArgs args)
        {
            // The sender is assumed to be a Button, and its image follows the auto-scroll state
            // after the toggle.
            Button childButton = (Button)sender;
            scoreViewerField.switchAutoScroll();
            if (scoreViewerField.isAutoscroll())
            {
                childButton.Image = "footswitch_on.png";
            }
            else
            {
                childButton.Image = "footswitch_off.png";
            }
        }

        private void switchKeyboard()
        {
            // Toggles the keyboard canvas and highlights the piano button while it is shown.
            instrumentsView1.IsVisible = !instrumentsView1.IsVisible;

            Image bottonKeyboardViewer = this.FindByName<Image>("pianoButton");
            if (instrumentsView1.IsVisible)
                bottonKeyboardViewer.BackgroundColor = pressedBackgroundColor;
            else
                bottonKeyboardViewer.BackgroundColor = Color.Transparent;

            this.hidePlayBackLayouts();
        }

        protected override void OnAppearing()
        {

        }

        protected override void OnDisappearing()
        {
            // Stops playback whenever the page leaves the screen, including when it is covered by
            // a pushed page.
            StopPlayBack();
        }
    }
}
