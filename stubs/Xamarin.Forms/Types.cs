// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): colours, layout values, fonts, image sources, event arguments, commands and gestures.
using System;
using System.Globalization;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public struct Color
    {
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public Color(double r, double g, double b, double a)
        {
            // Components are kept as given, unlike Xamarin.Forms, which clamps each one to 0 to 1.
            // So here a negative alpha, as in new Color(0, 0, 0, -0.5), counts as Default.
            R = r; G = g; B = b; A = a;
        }

        public bool IsDefault { get { return A < 0; } }

        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color LightGreen = FromRgb(144, 238, 144);
        public static readonly Color LightGray = FromRgb(211, 211, 211);

        public static Color FromRgb(int r, int g, int b) { return FromRgba(r, g, b, 255); }
        public static Color FromRgba(int r, int g, int b, int a) { return new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0); }
        public static Color FromRgb(double r, double g, double b) { return new Color(r, g, b, 1); }

        // #RGB, #ARGB, #RRGGBB or #AARRGGBB; anything else is Default.
        public static Color FromHex(string hex)
        {
            hex = hex == null ? "" : hex.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                string longer = "";
                foreach (char c in hex) longer += new string(c, 2);
                hex = longer;
            }
            uint v;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
                return Default;
            int a = hex.Length == 8 ? (int)(v >> 24) : 255;
            return FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, a);
        }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment; Expands = expands;
        }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public struct Thickness
    {
        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }

        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public GridLength(double value, GridUnitType type)
        {
            Value = value; GridUnitType = type;
        }
    }

    public class RowDefinition { public GridLength Height { get; set; } }
    public class ColumnDefinition { public GridLength Width { get; set; } }

    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both }
    public enum TextAlignment { Start, Center, End }
    public enum Aspect { AspectFit, AspectFill, Fill }

    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    // "Bold,Verdana,Italic,24" in XAML: attributes, a family and a size.
    public struct Font
    {
        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
    }

    public class Keyboard
    {
        public static readonly Keyboard Default = new Keyboard();
        public static readonly Keyboard Numeric = new Keyboard();
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) { return new FileImageSource { File = file }; }
        public static ImageSource FromUri(Uri uri) { return new UriImageSource { Uri = uri }; }

        // An absolute http(s) address is an image from the web, anything else a file of the app.
        public static implicit operator ImageSource(string source)
        {
            Uri uri;
            // Only http and https count as web addresses here. Xamarin.Forms takes any absolute
            // address whose scheme is not file as a UriImageSource, so an ftp address becomes a
            // file name in this stub.
            if (Uri.TryCreate(source, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
                return FromUri(uri);
            return FromFile(source);
        }
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() { return "File: " + File; }
        public static implicit operator FileImageSource(string file) { return new FileImageSource { File = file }; }
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public override string ToString() { return "Uri: " + Uri; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public string OldTextValue { get; }
        public string NewTextValue { get; }
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue; NewTextValue = newTextValue;
        }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public double OldValue { get; }
        public double NewValue { get; }
        public ValueChangedEventArgs(double oldValue, double newValue)
        {
            OldValue = oldValue; NewValue = newValue;
        }
    }

    public class Command : ICommand
    {
        private readonly Action execute;
        public Command(Action execute) { this.execute = execute; }
        /// <summary>
        /// Handlers added here are dropped, unlike Xamarin.Forms, which keeps them and raises them
        /// from ChangeCanExecute.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) { return true; }
        public void Execute(object parameter) { execute(); }
    }

    public interface IGestureRecognizer { }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        /// <summary>
        /// Not read: Screen.Tap runs the gesture on one tap whatever this count is, whereas
        /// Xamarin.Forms waits for this many taps.
        /// </summary>
        public int NumberOfTapsRequired { get; set; } = 1;
        public event EventHandler Tapped;

        internal void sendTapped(View view)
        {
            Tapped?.Invoke(view, EventArgs.Empty);
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }
}
