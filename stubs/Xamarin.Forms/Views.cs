// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the views, layouts, cells and list the app builds its screens from.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public string Name { get; }
        public ContentPropertyAttribute(string name) { Name = name; }
    }

    public class VisualElement : Element
    {
        private bool isVisible = true;
        private Color backgroundColor = Color.Default;

        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; OnPropertyChanged(); }
        }

        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; OnPropertyChanged(); }
        }

        public double WidthRequest { get; set; } = -1;
        public double HeightRequest { get; set; } = -1;
    }

    public class View : VisualElement
    {
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public Thickness Margin { get; set; }
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    public abstract class Layout : View
    {
        public Thickness Padding { get; set; }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        private readonly ElementList<T> children;

        protected Layout() { children = new ElementList<T>(this); }

        public IList<T> Children { get { return children; } }

        internal override IEnumerable<Element> LogicalChildren { get { return children; } }
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; } = 6;
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(Grid), 0);

        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        public static int GetRow(BindableObject bindable) { return (int)bindable.GetValue(RowProperty); }
        public static void SetRow(BindableObject bindable, int value) { bindable.SetValue(RowProperty, value); }
        public static int GetColumn(BindableObject bindable) { return (int)bindable.GetValue(ColumnProperty); }
        public static void SetColumn(BindableObject bindable, int value) { bindable.SetValue(ColumnProperty, value); }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        private View content;

        public ScrollOrientation Orientation { get; set; }

        public View Content
        {
            get { return content; }
            set { content = value; if (value != null) adopt(value); }
        }

        internal override IEnumerable<Element> LogicalChildren { get { return content == null ? Enumerable.Empty<Element>() : new Element[] { content }; } }
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor { get; set; } = Color.Default;
        public FontAttributes FontAttributes { get; set; }
        public double FontSize { get; set; } = -1;
        public string FontFamily { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }

        public Font Font
        {
            get { return new Font { FontFamily = FontFamily, FontSize = FontSize, FontAttributes = FontAttributes }; }
            set { FontFamily = value.FontFamily; FontSize = value.FontSize; FontAttributes = value.FontAttributes; }
        }
    }

    public class Image : View
    {
        private ImageSource source;

        public ImageSource Source
        {
            get { return source; }
            set { source = value; OnPropertyChanged(); }
        }

        public Aspect Aspect { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public FileImageSource Image { get; set; }
        public event EventHandler Clicked;

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Entry : View
    {
        private string text;

        // Setting a different text raises TextChanged, as typing does.
        public string Text
        {
            get { return text; }
            set
            {
                string old = text;
                if (old == value) return;
                text = value;
                OnPropertyChanged();
                TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public Color TextColor { get; set; } = Color.Default;
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public bool IsPassword { get; set; }
        public bool IsSpellCheckEnabled { get; set; } = true;
    }

    public class Slider : View
    {
        // the native view that draws it, once its page has been shown (Xamarin.Forms.Platform.Android)
        public Platform.Android.SliderRenderer Renderer { get; internal set; }

        private double minimum;
        private double maximum = 1;
        private double value;

        public double Minimum
        {
            get { return minimum; }
            // There is no check that Minimum stays below Maximum, where Xamarin.Forms throws an
            // ArgumentException. Here an inverted range pins Value to Maximum, e.g. Minimum 5 and
            // Maximum 1 give Value 1.
            set { minimum = value; Value = this.value; }
        }

        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; Value = this.value; }
        }

        // Kept between Minimum and Maximum; a change raises ValueChanged.
        public double Value
        {
            get { return value; }
            set
            {
                double old = this.value;
                this.value = Math.Min(maximum, Math.Max(minimum, value));
                if (old == this.value) return;
                OnPropertyChanged();
                ValueChanged?.Invoke(this, new ValueChangedEventArgs(old, this.value));
            }
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;
    }

    public class Picker : View
    {
        private int selectedIndex = -1;

        public Picker()
        {
            Items = new ElementList<string>(null, () => SelectedIndex = selectedIndex);
        }

        public IList<string> Items { get; }

        // Kept within the items (-1: none); a change raises SelectedIndexChanged.
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                int old = selectedIndex;
                selectedIndex = Math.Max(-1, Math.Min(Items.Count - 1, value));
                if (old == selectedIndex) return;
                OnPropertyChanged();
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler SelectedIndexChanged;
        public Color TextColor { get; set; } = Color.Default;
    }

    public class ActivityIndicator : View
    {
        public Color Color { get; set; } = Color.Default;
        public bool IsRunning { get; set; }
    }

    public class DataTemplate
    {
        private readonly Func<object> loadTemplate;
        public DataTemplate(Func<object> loadTemplate) { this.loadTemplate = loadTemplate; }
        public object CreateContent() { return loadTemplate(); }
    }

    public abstract class Cell : Element { }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        private View view;

        public View View
        {
            get { return view; }
            set { view = value; if (value != null) adopt(value); }
        }

        internal override IEnumerable<Element> LogicalChildren { get { return view == null ? Enumerable.Empty<Element>() : new Element[] { view }; } }
    }

    // One cell per item of ItemsSource, made from ItemTemplate with the item as its binding context.
    public class ListView : View
    {
        private IEnumerable itemsSource;
        private DataTemplate itemTemplate;
        private readonly List<Element> cells = new List<Element>();

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            // Cells are built only when ItemsSource or ItemTemplate is set. Items added to or
            // removed from an observable collection afterwards change nothing, unlike
            // Xamarin.Forms, which follows INotifyCollectionChanged.
            set { itemsSource = value; makeCells(); }
        }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set { itemTemplate = value; makeCells(); }
        }

        private void makeCells()
        {
            cells.Clear();
            // With no ItemTemplate no cells are made, whereas Xamarin.Forms shows each item as a
            // TextCell holding the item's ToString text.
            if (itemsSource == null || itemTemplate == null) return;
            foreach (object item in itemsSource)
            {
                Element cell = (Element)itemTemplate.CreateContent();
                adopt(cell);
                cell.BindingContext = item;
                cells.Add(cell);
            }
        }

        internal override IEnumerable<Element> LogicalChildren { get { return cells; } }
    }
}
