using System;
using WelteRix;
using WelteRix.xamarinFormsCustomComponents;
using Xamarin.Forms;
using Xunit;

namespace WelteRix.Tests
{
    [Collection("screen")]
    public class FormsComponentsTests
    {
        [Fact]
        public void ASliderShownHasItsBarAndThumbInThePaoColour()
        {
            // Forms must be initialised before the page is shown, or the slider gets no renderer
            // to inspect.
            Forms.Init(Android.App.Application.Context, null);
            Slider slider = new Slider();
            new Application().MainPage = new ContentPage { Content = new StackLayout { Children = { slider } } };

            // The colour is compared without '#' and in upper case, matching only the end of the
            // native colour's string.
            string pao = new PAOInterfaceBuilder().getPAOHexColor().TrimStart('#').ToUpperInvariant();
            var control = slider.Renderer.Control;
            Assert.EndsWith(pao, ((Android.Graphics.PorterDuffColorFilter)control.ProgressDrawable.ColorFilter).Color.ToString());
            Assert.EndsWith(pao, ((Android.Graphics.PorterDuffColorFilter)control.Thumb.ColorFilter).Color.ToString());
        }

        [Fact]
        public void CustomEntryKeepsTheOldTextForAWrongOneAndEmptiesOnBlank()
        {
            CustomEntry entry = new CustomEntry { IsNumeric = true, MinValue = 1, MaxValue = 200, MaxLength = 3, Text = "12" };
            // Not a number, so it is refused and the old text stays.
            entry.Text = "1a";
            Assert.Equal("12", entry.Text);
            // 300 is over MaxValue.
            entry.Text = "300";
            Assert.Equal("12", entry.Text);
            // Four characters is over MaxLength.
            entry.Text = "0120";
            Assert.Equal("12", entry.Text);
            entry.Text = "150";
            Assert.Equal("150", entry.Text);
            // Blank input empties the entry instead of being refused.
            entry.Text = "  ";
            Assert.Equal("", entry.Text);

            // a value over ten typed digit by digit
            entry.MinValue = 10;
            // A lone "1" is below MinValue 10 but is kept, so that "15" can still be typed.
            entry.Text = "1";
            entry.Text += "5";
            Assert.Equal("15", entry.Text);
        }

        [Fact]
        public void CustomCheckboxTapChecksShowsTheCheckedImageAndATapUnchecks()
        {
            CustomCheckbox box = new CustomCheckbox { Checked = false };
            // The second child is the image shown while checked.
            Image imgChecked = (Image)box.Children[1];
            int changes = 0;
            box.CheckedChanged += (s, e) => changes++;

            Screen.Tap(box);
            Assert.True(box.Checked);
            Assert.True(imgChecked.IsVisible);
            Assert.Equal("File: checked01.png", imgChecked.Source.ToString());
            Assert.Equal(1, changes);

            Screen.Tap(box);
            Assert.False(box.Checked);
            Assert.False(imgChecked.IsVisible);

            // one never set is unchecked
            box = new CustomCheckbox();
            Screen.Tap(box);
            Assert.True(box.Checked);
        }
    }
}
