/*
 * Draws score elements with SkiaSharp onto a canvas supplied from outside, as this platform's
 * DrawPerformer. One SKPaint is shared by every drawing call and each call sets only what it
 * needs, so stroke width, typeface, text size and alignment carry over to later calls; only the
 * colour is reset to opaque black after the rectangle calls. setCanvas must run before any drawing
 * or measuring call, and scrollToPos stores the offset that scaleDisplay later applies with the
 * zoom.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using WelteRix.utilities;
using WelteRix.musicxmlUtilities;
using WelteRix.xamarinFormsCustomComponents;
using LocalizationDemo;
using WelteRix.environmentModels;

namespace WelteRix.platform
{
    public class DrawPerformerPlatforms : DrawPerformer
    {
        private SKCanvas canvas;
        SKTypeface midisoft;
        SKTypeface robotoFont;
        SKTypeface robotoBoldFont;
        SKTypeface robotoItalicFont;
        SKTypeface robotoItalicBoldFont;
        SKTypeface simsunFont;

        private float translateX;
        private float translateY;

        private SKPaint blacPaing = new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.Black,
            IsAntialias = true,
            TextSize = 40,
        };

        /// <summary>
        /// The constructor replaces this with blue, because a newly created PAOInterfaceBuilder has
        /// isPao set to true.
        /// </summary>
        private SKColor cursorColor = SKColors.Green;
        private PAOInterfaceBuilder paoInterfaceBuilder = new PAOInterfaceBuilder();

        public DrawPerformerPlatforms(Stream midisoftFont, Stream robotoFont, Stream robotoFontBold, Stream robotoFontItalic, Stream robotoFontItalicBold, Stream simsunFont)
        {
            this.midisoft = SKTypeface.FromStream(midisoftFont);
            this.robotoFont = SKTypeface.FromStream(robotoFont);
            this.robotoBoldFont = SKTypeface.FromStream(robotoFontBold);
            this.robotoItalicFont = SKTypeface.FromStream(robotoFontItalic);
            this.robotoItalicBoldFont = SKTypeface.FromStream(robotoFontItalicBold);
            this.simsunFont = SKTypeface.FromStream(simsunFont);

            if (paoInterfaceBuilder.isPao)
            {
                cursorColor = SKColors.Blue;
            }
        }

        public void setCanvas(SKCanvas canvas)
        {
            this.canvas = canvas;
        }

        public void drawLine(float x0, float y0, float x1, float y1, float strokeWidth)
        {
            // The drawn width is the requested width plus 0.015, so 1.0 becomes 1.015 and a
            // request of 0 gives 0.015 rather than Skia's zero-width hairline.
            blacPaing.StrokeWidth = strokeWidth + 0.015f;
            canvas.DrawLine(x0, y0, x1, y1, blacPaing);
        }

        /// <summary>
        /// Builds a closed band: a cubic from (x1,y1) to (x2,y2), then a cubic back to the start
        /// whose control points are the same two moved down by grosor and taken in reverse order.
        /// The curves share their ends, so the filled shape is pointed at both ends; the gap is
        /// 3·grosor·t(1−t), reaching 0.75·grosor at the middle.
        /// </summary>
        public void drawPath(float x1, float y1, float xm1, float ym1, float xm2, float ym2, float x2, float y2, float grosor)
        {
            using SKPath path = new SKPath();
            path.MoveTo(x1, y1);
            SKPoint p1 = new SKPoint(xm1, ym1);
            SKPoint p2 = new SKPoint(xm2, ym2);
            SKPoint p3 = new SKPoint(x2, y2);
            path.CubicTo(p1, p2, p3);
            SKPoint p4 = new SKPoint(xm2, ym2 + grosor);
            SKPoint p5 = new SKPoint(xm1, ym1 + grosor);
            SKPoint p6 = new SKPoint(x1, y1);
            path.CubicTo(p4, p5, p6);
            canvas.DrawPath(path, blacPaing);
        }

        public void drawPoint(float x, float y, float strokeWidth)
        {
            blacPaing.StrokeWidth = strokeWidth + 0.02f;
            canvas.DrawPoint(x, y, blacPaing);
        }

        public void drawRectCursor(float xStart, float yStart, float xEnd, float yEnd)
        {
            // Alpha 30 of 255 makes the cursor a faint tint; afterwards the colour is set to
            // opaque black, whatever it was before.
            blacPaing.Color = cursorColor.WithAlpha(30);
            canvas.DrawRect(new SKRect(xStart, yStart, xEnd, yEnd), blacPaing);
            blacPaing.Color = new SKColor(0, 0, 0, 255);
        }

        public void drawRect(float xStart, float yStart, float xEnd, float yEnd, byte r, byte g, byte b, byte a)
        {
            blacPaing.Color = new SKColor(r, g, b, a);
            canvas.DrawRect(new SKRect(xStart, yStart, xEnd, yEnd), blacPaing);
            blacPaing.Color = new SKColor(0, 0, 0, 255);
        }

        public void drawRectPageDivision(float yDraw, float pageWidth, float heightRectangle)
        {
        }

        /// <summary>
        /// Rotates about the start point by minus angulo radians and repeats glissandoChar every 15
        /// units along the rotated x axis while the offset is below distance; a distance of 40
        /// gives glyphs at 0, 15 and 30. Save and Restore keep the rotation from reaching later
        /// drawing.
        /// </summary>
        public void drawRotatedGlissando(double angulo, double distance, PointF pointStartGlissando, string glissandoChar, float fontSize, float fontScaleWidth, int allign)
        {
            canvas.Save();
            canvas.RotateRadians((float)-angulo, pointStartGlissando.x, pointStartGlissando.y);
            for (float x = 0; x < distance; x = x + 15)
            {
                drawTextForteSymbol(glissandoChar, pointStartGlissando.x + x, pointStartGlissando.y, fontSize, fontScaleWidth, allign);
            }
            canvas.Restore();
        }

        public void drawTextForteSymbol(string val, float x, float y, float fontSize, float fontScaleWidth, int allign)
        {
            allignText(allign);
            blacPaing.Typeface = midisoft;
            blacPaing.TextSize = fontSize;
            // The canvas is squeezed horizontally by fontScaleWidth, so x is divided by it to land
            // where requested: with scale 0.8 and x 100 the text is drawn at 125, which the scale
            // maps back to 100. The second Scale undoes the first; fontScaleWidth must be nonzero
            // because both steps divide by it.
            canvas.Scale(fontScaleWidth, 1);
            canvas.DrawText(val, x / fontScaleWidth, y, blacPaing);
            canvas.Scale(1 / fontScaleWidth, 1);
        }

        public void drawTextNormalSymbol(string val, float x, float y, float fontSize, int allign, int typeFace)
        {
            allignText(allign);
            // Text with CJK ideographs always uses SimSun; a typeFace matching none of the four
            // constants leaves whatever typeface the shared paint last held.
            if (IsChinese(val))
            {
                blacPaing.Typeface = simsunFont;
            }
            else
            {
                if (typeFace == TypefaceCanvas.NORMAL)
                {
                    blacPaing.Typeface = robotoFont;
                }

                if (typeFace == TypefaceCanvas.BOLD)
                {
                    blacPaing.Typeface = robotoBoldFont;
                }

                if (typeFace == TypefaceCanvas.ITALIC)
                {
                    blacPaing.Typeface = robotoItalicFont;
                }

                if(typeFace == TypefaceCanvas.ITALIC_BOLD)
                {
                    blacPaing.Typeface = robotoItalicBoldFont;
                }
            }
            blacPaing.TextSize = fontSize;
            canvas.DrawText(val, x, y, blacPaing);
        }

        public Boolean IsChinese(string text)
        {
            // True when any character lies in U+4E00 to U+9FFF, the CJK Unified Ideographs block;
            // an empty string gives false.
            return text.Any(c => c >= 0x4E00 && c <= 0x9FFF);
        }

        public void endPage()
        {
        }

        public int getHeightView()
        {
            // Clip bounds are in the canvas's current coordinates, so after scaleDisplay at zoom 2
            // this value halves.
            return (int)canvas.LocalClipBounds.Height;
        }

        public float getScrollXPos()
        {
            return this.translateX;
        }

        public float getScrollYPos()
        {
            return this.translateY;
        }

        public float getWidthView()
        {
            return (int)canvas.LocalClipBounds.Width;
        }

        public void newPage(float yStart, int numPage)
        {
        }

        public void scaleDisplay(float zoomLevel)
        {
            // Translate then Scale puts a content point p at p times zoom minus the offset, so the
            // offset is in screen pixels: at zoom 2 and scroll 100, content x 100 appears at 100.
            // Canvas transforms accumulate, so a second call on the same canvas state applies
            // both.
            canvas.Translate(-translateX, -translateY);
            canvas.Scale(zoomLevel);
        }

        public void scrollToPos(float scrollx, float scrolly)
        {
            this.translateX = scrollx;
            this.translateY = scrolly;
        }

        private void allignText(int allignOriginal)
        {
            // A value matching none of the three constants leaves the previous alignment in the
            // shared paint.
            if (allignOriginal == TextAlignCanvas.LEFT)
            {
                blacPaing.TextAlign = SKTextAlign.Left;
            }

            if (allignOriginal == TextAlignCanvas.CENTER)
            {
                blacPaing.TextAlign = SKTextAlign.Center;
            }

            if (allignOriginal == TextAlignCanvas.RIGHT)
            {
                blacPaing.TextAlign = SKTextAlign.Right;
            }
        }
    }
}
