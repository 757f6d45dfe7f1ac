using WelteRix.utilities;

namespace WelteRix.environmentModels
{
    /// <summary>
    /// What the score drawing is done on: each platform draws these on its own canvas
    /// (DrawPerformerPlatforms on an SKCanvas). Coordinates are the score's, before zoom and scroll.
    /// </summary>
    public interface DrawPerformer
    {
        void drawLine(float x0, float y0, float x1, float y1, float strokeWidth);

        void drawPath(float x1, float y1, float xm1, float ym1, float xm2, float ym2, float x2, float y2, float grosor);

        void drawPoint(float x, float y, float strokeWidth);

        /// <summary>
        /// The cursor takes no colour, so the platform decides it.
        /// </summary>
        void drawRectCursor(float xStart, float yStart, float xEnd, float yEnd);

        /// <summary>
        /// Each colour channel is a byte, 0 to 255, and a is the opacity.
        /// </summary>
        void drawRect(float xStart, float yStart, float xEnd, float yEnd, byte r, byte g, byte b, byte a);

        void drawRectPageDivision(float yDraw, float pageWidth, float heightRectangle);

        /// <summary>
        /// fontScaleWidth stretches the glyph horizontally. allign uses the same TextAlignCanvas
        /// values as the text methods.
        /// </summary>
        void drawRotatedGlissando(double angulo, double distance, PointF pointStartGlissando, string glissandoChar, float fontSize, float fontScaleWidth, int allign);

        /// <summary>A symbol of the music font; allign is a TextAlignCanvas value</summary>
        void drawTextForteSymbol(string val, float x, float y, float fontSize, float fontScaleWidth, int allign);

        /// <summary>Text; allign is a TextAlignCanvas value, typeFace a TypefaceCanvas value</summary>
        void drawTextNormalSymbol(string val, float x, float y, float fontSize, int allign, int typeFace);

        void newPage(float yStart, int numPage);

        void endPage();

        /// <summary>
        /// Height is an int and width a float, so callers mixing them must convert.
        /// </summary>
        int getHeightView();

        float getWidthView();

        float getScrollXPos();

        float getScrollYPos();

        void scaleDisplay(float zoomLevel);

        void scrollToPos(float scrollx, float scrolly);
    }
}
