/*
 * Draws a piano keyboard twice per frame on a SkiaSharp canvas view. The first copy is full size,
 * zoomed and scrolled sideways below a top strip. The second is a miniature of the whole keyboard
 * inside that strip, with the part the big view does not show darkened. Keys whose MIDI numbers
 * ScoreViewer reports as sounding get a dot. The strip also holds arrow and zoom buttons: onTouch
 * turns taps and drags there into scroll and zoom changes and stores a changed zoom in the
 * application properties. onTouch reads the button widths and keyboard width that drawFrame
 * computes, so it depends on at least one drawn frame.
 */
using SkiaSharp;
using System;
using SkiaSharp.Views.Forms;
using System.Collections.Generic;
using System.IO;
using WelteRix.viewers;
using WelteRix.xamarinFormsCustomComponents;
using WelteRix.utilities;

namespace WelteRix.xamarinFormsDrawingSkia {
    class MusicalInstrumentsView {
        private SKBitmap imgTeclaNegra;
        private SKBitmap imgTeclaBlanca;
        private SKBitmap imgFlecha;
        private SKBitmap imgFlecha2;
        private SKBitmap imgZoomPlus;
        private SKBitmap imgZoomLess;

        /// <summary>
        /// Scale of the big keyboard; onTouch changes it in steps of 0.1 between MIN_ZOOM and
        /// MAX_ZOOM.
        /// </summary>
        private float zoom = 1.2f;
        private float MAX_ZOOM = 1.4f;
        private float MIN_ZOOM = 0.8f;
        /// <summary>
        /// Strip height as a fraction of the key image height: keys 100 px tall give a 30 px strip
        /// before zoom.
        /// </summary>
        private float zoomMiniInstrument = 0.3f;
        /// <summary>
        /// xDesp is the width of one scaled button, xStartMini the miniature's left edge,
        /// widthVisible the miniature width of the big view's visible part, and scrollX the big
        /// keyboard's scroll in canvas pixels.
        /// </summary>
        private float xDesp;
        private float widthVisible;
        private float scrollX;
        private float xStartMini;
        int yInstrumentStart;

        // notas a dibujar
        private List<int> notasTocadas = new List<int>();

        /// <summary>
        /// Measured in unscaled key-image pixels, and 0 until the first draw.
        /// </summary>
        private int instrument_width;
        private int instrument_heigth;

        private PAOInterfaceBuilder paoInterfaceBuilder = new PAOInterfaceBuilder();

        private SKCanvasView instrumentsView;
        private SKPaint blackPaint = new SKPaint() {
            Style = SKPaintStyle.Fill,
            Color = new SKColor(0, 0, 0, 120),
            IsAntialias = true,
            TextSize = 40
        };

        private ScoreViewer scoreViewerField;

        public MusicalInstrumentsView(Stream imgTeclaBlancaStream, Stream imgTeclaNegraStream, Stream imgFlechaStream, Stream imgFlecha2Stream, Stream imgZoomPlusStream, Stream imgZoomLessStream, SKCanvasView instrumentsView, ScoreViewer scoreViewerField) {

            imgTeclaNegra = SKBitmap.Decode(imgTeclaNegraStream);
            imgTeclaBlanca = SKBitmap.Decode(imgTeclaBlancaStream);
            imgFlecha = SKBitmap.Decode(imgFlechaStream);
            imgFlecha2 = SKBitmap.Decode(imgFlecha2Stream);
            imgZoomPlus = SKBitmap.Decode(imgZoomPlusStream);
            imgZoomLess = SKBitmap.Decode(imgZoomLessStream);
            // el primer frame ya dibuja a la altura del piano
            instrument_heigth = imgTeclaBlanca.Height;

            this.instrumentsView = instrumentsView;
            this.scoreViewerField = scoreViewerField;
        }

        /// <summary>
        /// The big keyboard is drawn first, and each Translate and Scale is undone by hand so the
        /// next drawing starts from the original transform. Then come the miniature, the darkened
        /// areas and the buttons, and finally HeightRequest is adjusted when the drawn height and
        /// the canvas height disagree.
        /// </summary>
        public void drawFrame(SKCanvas canvas) {
            float factrMiniX = this.zoomMiniInstrument;
            yInstrumentStart = (int)(instrument_heigth * factrMiniX);

            // Translating before scaling keeps scrollX in canvas pixels, while the keyboard is
            // drawn yInstrumentStart units down and magnified by zoom.
            canvas.Translate(-scrollX, 0);
            canvas.Scale(zoom, zoom);
            drawInstrument(canvas, instrumentsView, yInstrumentStart, 0);
            canvas.Scale(1 / zoom, 1 / zoom);
            canvas.Translate(scrollX, 0);

            // Buttons are scaled to the zoomed strip height. The miniature starts after three
            // buttons: back arrow, zoom out and zoom in.
            float escala_flecha = (yInstrumentStart * zoom) / imgFlecha.Height;
            xDesp = imgFlecha.Width * escala_flecha;
            xStartMini = xDesp * 3;

            // Squeezes the whole keyboard between the three left buttons and the right arrow. With
            // a 1000 px canvas and 40 px buttons there are 1000 − 160 = 840 px, so a 2000 px
            // keyboard gets scaleX 0.42.
            float scaleX = (instrumentsView.CanvasSize.Width - (xStartMini + xDesp)) / instrument_width;
            canvas.Translate(xStartMini, 0);
            // The vertical scale factrMiniX × zoom makes the miniature exactly the zoomed strip
            // height.
            canvas.Scale(scaleX, factrMiniX * zoom);

            drawInstrument(canvas, instrumentsView, 0, escala_flecha);
            canvas.Scale(1 / scaleX, 1 / (factrMiniX * zoom));
            canvas.Translate(-xStartMini, 0);

            float factorWidth = getFactorWidth();
            // Maps the big view's visible width into the miniature: with the numbers above, at
            // zoom 1.2, 840 × 1000 / 2400 = 350 px.
            widthVisible = (instrumentsView.CanvasSize.Width - (xStartMini + xDesp)) * factorWidth;

            // zonas oscurecidas
            float widthMini = instrumentsView.CanvasSize.Width - (xStartMini + xDesp);
            // Maps the scroll into the miniature the same way: scrollX 600 gives 840 × 600 / 2400
            // = 210 px.
            float offsetXInstrument = (widthMini * (scrollX) / (instrument_width * zoom));

            blackPaint.Color = new SKColor(0, 0, 0, 120);
            canvas.DrawRect(new SKRect(xStartMini, 0, xStartMini + offsetXInstrument, yInstrumentStart * zoom), blackPaint);
            canvas.DrawRect(new SKRect(xStartMini + offsetXInstrument + widthVisible, 0,
                instrumentsView.CanvasSize.Width - xDesp, yInstrumentStart * zoom), blackPaint);
            // flechas
            dibujarFlechas(canvas, instrumentsView, yInstrumentStart, escala_flecha);
            // The height needed is the strip plus the full key height, both times zoom.
            int altoActual = (int)((instrument_heigth + yInstrumentStart) * zoom);

            // ajustar el alto de este componente, si ha cambiado el zoom
            float diffAlto = Math.Abs(instrumentsView.CanvasSize.Height - altoActual);

            // Differences of 2 px or less leave the size alone.
            if (diffAlto > 2) {
                // ya se ha pintado una vez
                if (instrumentsView.HeightRequest > 0 || instrumentsView.HeightRequest < 0) {
                    // This ratio compares the real canvas height in pixels with the requested
                    // height in layout units, and dividing by it converts the needed height: 300
                    // px for a request of 100 gives ratio 3, so a needed 360 px becomes a request
                    // of 120.
                    float ratioErrorAltura = (float)(instrumentsView.CanvasSize.Height / instrumentsView.HeightRequest);

                    if (Math.Abs(ratioErrorAltura) > 0.05f)
                        instrumentsView.HeightRequest = altoActual / ratioErrorAltura;
                }
            }
        }

        /// <summary>
        /// Both the big view and the miniature go through here; the caller's transform sets the
        /// size.
        /// </summary>
        private void drawInstrument(SKCanvas canvas, SKCanvasView instrumentsView, int yStart, float escala) {
            dibujar_piano(canvas, yStart);
        }

        // dibujar el piano
        private void dibujar_piano(SKCanvas canvas, int yStart) {
            int x_start = 0;
            // color tecla
            blackPaint.Color = new SKColor(0, 210, 0);
            if (paoInterfaceBuilder.isPao) {
                blackPaint.Color = new SKColor(216, 161, 107);
            }
            // mientras dura la animacion se actualiza cada vez que se dibuja
            notasTocadas = scoreViewerField.getNotasTocadas();
            // teclas blancas
            for (int nota_midi = Constants.NOTA_MINIMA; nota_midi <= Constants.NOTA_MAXIMA; nota_midi++) {
                int nota = nota_midi % 12;

                if (Es_nota_natural(nota)) {
                    dibujar_tecla_blanca(canvas, x_start, yStart, nota_midi);
                    x_start += imgTeclaBlanca.Width;
                }
            }

            // Starting at −w/4 and adding w at each white key puts each black key w/4 before the
            // right edge of the white key just passed; after a C, the cursor is at 3w/4, so C#
            // straddles the C–D boundary.
            x_start = -imgTeclaBlanca.Width / 4;

            // teclas negras
            for (int nota_midi = Constants.NOTA_MINIMA; nota_midi <= Constants.NOTA_MAXIMA; nota_midi++) {
                int nota = nota_midi % 12;

                if (Es_nota_natural(nota)) {
                    x_start += imgTeclaBlanca.Width;
                }

                if (!Es_nota_natural(nota)) {
                    dibujar_tecla_negra(canvas, x_start, yStart, nota_midi);
                }
            }

            // The cursor ends at the white-key count × w − w/4: 52 white keys 20 px wide give
            // 1035.
            instrument_width = x_start;
            instrument_heigth = imgTeclaBlanca.Height;
        }

        private void dibujar_tecla_blanca(SKCanvas canvas, int x, int y, int nota) {
            canvas.DrawBitmap(imgTeclaBlanca, new SKRect(x, y, x + imgTeclaBlanca.Width, y + imgTeclaBlanca.Height));

            // significa que la nota está en la lista de notas tocadas
            int indexTecla = notasTocadas.IndexOf(nota);

            // A non-negative index means the note is listed as sounding; the dot sits four fifths
            // of the way down the white key, below the black keys.
            if (indexTecla >= 0) {
                canvas.DrawCircle(x + imgTeclaBlanca.Width / 2, y + 4 * imgTeclaBlanca.Height / 5, 5, blackPaint);
            }
        }

        private void dibujar_tecla_negra(SKCanvas canvas, int x, int y, int nota) {
            canvas.DrawBitmap(imgTeclaNegra, new SKRect(x, y, x + imgTeclaNegra.Width, y + imgTeclaNegra.Height));

            int indexTecla = notasTocadas.IndexOf(nota);

            // On black keys the dot is centred, because the key is shorter.
            if (indexTecla >= 0) {
                canvas.DrawCircle(x + imgTeclaNegra.Width / 2, y + imgTeclaNegra.Height / 2, 5, blackPaint);
            }
        }

        /// <summary>
        /// Pitch classes 0, 2, 4, 5, 7, 9 and 11 are C, D, E, F, G, A and B, so these return true
        /// and the five sharps return false.
        /// </summary>
        private bool Es_nota_natural(int nota) {
            nota %= 12;
            switch (nota) {
                case (0):
                case (2):
                case (4):
                case (5):
                case (7):
                case (9):
                case (11):
                    return true;
                default:
                    return false;
            }
        }

        private void dibujarFlechas(SKCanvas canvas, SKCanvasView instrumentsView, int yInstrumentStart, float escala) {
            // After scaling by escala, the buttons match the strip height; x2 is the canvas width
            // in arrow-image units, which places the second arrow flush right.
            float x2 = instrumentsView.CanvasSize.Width / escala;
            canvas.Scale(escala, escala);
            canvas.DrawBitmap(imgFlecha, new SKRect(0, 0, imgFlecha.Width, imgFlecha.Height));
            canvas.DrawBitmap(imgZoomLess, new SKRect(imgFlecha.Width, 0, imgFlecha.Width * 2, imgFlecha.Height));
            canvas.DrawBitmap(imgZoomPlus, new SKRect(imgFlecha.Width + imgFlecha.Width, 0, imgFlecha.Width * 3, imgFlecha.Height));
            canvas.DrawBitmap(imgFlecha2, new SKRect(x2 - imgFlecha.Width, 0, x2, imgFlecha.Height));
            canvas.Scale(1 / escala, 1 / escala);
        }

        // cambiar zoom en flechas y pasar la partitura
        public void onTouch(float x, float y, bool moved) {

            float lastZoomValue = this.zoom;

            // Only touches inside the zoomed strip are handled; touches on the big keyboard change
            // nothing.
            if (y < yInstrumentStart * zoom) {

                // An arrow tap scrolls by one thirtieth of the zoomed keyboard width.
                float desplazamientoClick = (instrument_width * zoom) / 30;

                if (!moved) {
                    // The zoom-out button, in the second slot, works only while the keyboard at
                    // the smaller zoom still fills the canvas width.
                    if (x >= xDesp && x <= xDesp * 2 && zoom > MIN_ZOOM) {

                        if ((instrument_width * (zoom - 0.1)) >= instrumentsView.CanvasSize.Width) {
                            zoom -= (0.1f);
                            // quiero que el el eje se mueva lo justo y no siga moviendose si puede mostrarse todo el instrumento
                            scrollX = 0;
                        }
                    }
                    // The zoom-in button sits in the third slot, and zooming in resets the scroll
                    // to 0.
                    if (x >= xDesp * 2 && x <= xDesp * 3 && zoom < MAX_ZOOM) {
                        zoom += (0.1f);
                        scrollX = 0;
                    }
                }
                // es mini
                if (x < xStartMini) {
                    if (!moved) {
                        scrollX -= desplazamientoClick;
                    }
                } else if (x > instrumentsView.CanvasSize.Width - xDesp) {
                    if (!moved) {
                        scrollX += desplazamientoClick;
                    }
                } else {
                    // Centres the visible window on x: with xStartMini 120, widthVisible 350, a
                    // miniature 840 px wide and a zoomed width of 2400, x = 500 gives (500 − 120 −
                    // 175) × 2400 / 840 ≈ 586.
                    scrollX = (x - xStartMini - widthVisible / 2) * instrument_width * zoom / (instrumentsView.CanvasSize.Width - (xStartMini + xDesp));
                }

                // limites
                scrollX = Math.Max(0, scrollX);
                scrollX = Math.Min((instrument_width * zoom - instrumentsView.CanvasSize.Width), scrollX);
            }

            // guardar el zoom en local si ha cambiado
            if (zoom != lastZoomValue) {
                // Stored under ScoreScreen.ZOOM_KEY; the save task is started but not awaited.
                Xamarin.Forms.Application.Current.Properties[ScoreScreen.ZOOM_KEY] = zoom;
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
        }

        // el factor por el que se multiplica el width en piano para ser equivalente al mini
        private float getFactorWidth() {
            // Canvas width over zoomed keyboard width, so 1000 / 2400 ≈ 0.42 in the example.
            return instrumentsView.CanvasSize.Width / (instrument_width * zoom);
        }

        public float getZoom() {
            return this.zoom;
        }

        public void setZoom(float zoom) {
            this.zoom = zoom;
        }
    }
}
