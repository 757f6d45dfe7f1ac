/*
 * Adds a bindable selected-background color, defaulting to Color.Default, to a view cell.
 */
using Xamarin.Forms;

namespace WelteRix.xamarinFormsCustomComponents
{
	internal class CustomViewCell:ViewCell
	{
		public static readonly BindableProperty SelectedBackgroundColorProperty =
			BindableProperty.Create("SelectedBackgroundColor", typeof(Color), typeof(CustomViewCell), Color.Default);

		public Color SelectedBackgroundColor
		{
			// The value lives in the bindable property store, so bindings and styles can set it.
			get { return (Color)GetValue(SelectedBackgroundColorProperty); }
			set { SetValue(SelectedBackgroundColorProperty, value); }
		}
	}
}
