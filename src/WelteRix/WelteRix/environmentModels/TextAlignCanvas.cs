using WelteRix.utilities;

namespace WelteRix.environmentModels
{
    /// <summary>The text alignments a DrawPerformer takes</summary>
    public static class TextAlignCanvas
    {
        public const int LEFT = Constants.ALLIGN_LEFT;
        public const int CENTER = Constants.ALLIGN_CENTER;
        public const int RIGHT = Constants.ALLIGN_RIGHT;
    }

    /// <summary>The typefaces a DrawPerformer takes for normal text</summary>
    public static class TypefaceCanvas
    {
        public const int NORMAL = Constants.TYPEFACE_NORMAL;
        public const int BOLD = Constants.TYPEFACE_BOLD;
        public const int ITALIC = Constants.TYPEFACE_ITALIC;
        public const int ITALIC_BOLD = Constants.TYPEFACE_ITALIC_BOLD;
    }
}
