/*
 * Restricts what can be typed into an entry. Each text change is checked against an optional
 * integer-only rule, a min/max range and a maximum length, and any edit that breaks one of these
 * rules is reverted to the previous text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelteRix
{
    public class CustomEntry : Entry
    {
        public int MaxLength
        {
            set;
            get;
        }
        public bool IsNumeric
        {
            set;
            get;
        }
        public int MinValue
        {
            set;
            get;
        }
        public int MaxValue
        {
            set;
            get;
        }
        /// <summary>
        /// These defaults leave every limit switched off until a caller sets them.
        /// </summary>
        public CustomEntry()
        {
            IsNumeric = false;
            MaxLength = int.MaxValue;
            MinValue = int.MinValue;
            MaxValue = int.MaxValue;
            TextChanged += this.OnTextChanged;
        }


        public void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;
            // Blank or whitespace-only text is turned into an empty string, and the other checks
            // are skipped.
            if ( string.IsNullOrWhiteSpace(e.NewTextValue) ) {
                entry.Text = string.Empty;
                return;
            }
            if ( IsNumeric == true ) {
                int val;
                bool isNumeric = int.TryParse(e.NewTextValue, out val);
                if ( !isNumeric ) {
                    // Text that is not an integer, such as a lone "-", is replaced by the previous
                    // text.
                    entry.Text = e.OldTextValue;
                    return;
                }
                // Because && binds tighter than ||, a value below the minimum is rejected only
                // once it has as many characters as MinValue. For example, with MinValue 10,
                // typing "1" is kept (1 character < 2), but "05" is reverted.
                if ( val > MaxValue || val < MinValue && e.NewTextValue.Length >= MinValue.ToString().Length) {
                    entry.Text = e.OldTextValue;
                }
            }
            // The length check uses the new text and still runs even if the numeric rule has
            // already reverted it.
            if (e.NewTextValue.Length > MaxLength) {
                entry.Text = e.OldTextValue;
            }
        }

    }
}
