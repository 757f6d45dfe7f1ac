/*
 * Draws a checkbox as two stacked images in a grid and shows or hides the checked image to match a
 * nullable bindable Checked value. Tapping the control flips that value, which updates the image
 * through the property's change callback and raises CheckedChanged for listeners.
 */
using System;
using Xamarin.Forms;
using WelteRix.xamarinFormsCustomComponents;

namespace WelteRix
{
    public class CustomCheckbox : Grid
    {
      
        Image imgChecked = new Image();
        Image imgUnchecked = new Image();
        PAOInterfaceBuilder paoInterfaceBuilder = new PAOInterfaceBuilder();

        /// <summary>
        /// These names are static, so changing them in the constructor affects every instance
        /// created afterwards, not only the current one.
        /// </summary>
        private static string checkedImg = "checked.png";
        private static string uncheckedImg = "unchecked.png";


        public CustomCheckbox()
        {
            // When isPao is true, alternate image names replace the defaults before the sources
            // are assigned. Because the fields are static, the swap stays in place for later
            // instances.
            if( paoInterfaceBuilder.isPao ) {
                checkedImg = "checked01.png";
                uncheckedImg = "unchecked01.png";
            }
            imgChecked.Source = checkedImg;
            imgUnchecked.Source = uncheckedImg;
            // The unchecked image is added first so the checked image sits on top in the same
            // cell. Hiding the checked image reveals the unchecked one underneath.
            this.Children.Add(imgUnchecked);
            this.Children.Add(imgChecked);
            // A null value counts as false, so the first tap from null sets Checked to true.
            TapGestureRecognizer tapRecognizer = new TapGestureRecognizer()
            {
                Command = new Command(() => Checked = !(Checked ?? false)),
                NumberOfTapsRequired = 1
            };
            this.GestureRecognizers.Add(tapRecognizer);
            this.BackgroundColor = Color.Transparent;
            this.WidthRequest= 25;
            this.HeightRequest= 25;
        }

        public bool? Checked
        {
            get
            {
                // A stored null is returned as null; any other stored value is unboxed to bool.
                return (GetValue(CheckedProperty) == null) ? (bool?)null : (bool)GetValue(CheckedProperty);
            }
            set
            {
                // SetValue runs CheckedValueChanged only when the value actually differs. The two
                // calls after it run on every assignment, so CheckedChanged fires even when the
                // same value is set again.
                SetValue(CheckedProperty, value);
                OnPropertyChanged(nameof(Checked));
                RaiseCheckedChanged();
            } 
        }

        public static BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool?), typeof(CustomCheckbox), null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: CheckedValueChanged);

        private static void CheckedValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomCheckbox control = (CustomCheckbox)bindable;
            // Only true shows the checked image; both false and null hide it.
            if (newValue!=null && (bool)newValue == true)
                control.imgChecked.IsVisible = ((bool)newValue == true);
            else
                control.imgChecked.IsVisible = false;
        }

        public event EventHandler CheckedChanged;

        void RaiseCheckedChanged()
        {
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
