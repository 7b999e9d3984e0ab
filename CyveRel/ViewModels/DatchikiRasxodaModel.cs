/*
 * Backs an editing form with a selector and four numeric text fields, using the same baseline and
 * color rules as DatchikiDavleniyaModel. The first value assigned to each property is its
 * baseline. Edits that differ show yellow, and unparseable or out-of-range text shows red and is
 * not stored. Mode 0 enables all four fields and mode 1 disables them, so Switch_volume_Items must
 * be set before Switch_volume.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveRel.ViewModels
{
    public class DatchikiRasxodaModel : BaseViewModel
    {
        private string peremenText;
        public string PeremenText
        {
            get { return peremenText; }
            set { SetProperty(ref peremenText, value); }
        }

        private ICommand saveButton;
        public ICommand SaveButton
        {
            get { return saveButton; }
            set { SetProperty(ref saveButton, value); }
        }


        /// <summary>
        /// Switch_volume is checked against this list's Count, so the list must be assigned first
        /// or that check throws.
        /// </summary>
        private List<string> switch_volume_Items;
        public List<string> Switch_volume_Items
        {
            get { return switch_volume_Items; }
            set { SetProperty(ref switch_volume_Items, value); }
        }

        private int switch_volume;
        public int Switch_volume
        {
            get { return switch_volume; }
            set
            {
                // Indexes past the end become 0 with a baseline of -1, so they always show yellow.
                // With two items, assigning 2 stores 0 in yellow. Negative indexes are not caught
                // here.
                if (value >= Switch_volume_Items.Count)
                {
                    value = 0;
                    switch_volume_original = -1;
                }

                // The first index given becomes the baseline: loading 1 shows white, and a later 0
                // shows yellow.
                if (switch_volume_original == null)
                { switch_volume_original = value; }

                if (value != (int)switch_volume_original)
                { Switch_volume_color = Color.Yellow; }
                else
                { Switch_volume_color = Color.White; }

                SetProperty(ref switch_volume, value);
                // Mode 0 enables all four fields and mode 1 disables all four; any other index
                // keeps the current flags.
                switch (switch_volume)
                {
                    case 0:
                        Rasxod_Bimpulsa_IsEnabled = true;
                        Rasxod_MinValue_IsEnabled = true;
                        Rasxod_PerValue_IsEnabled = true;
                        Rasxod_MaxValue_IsEnabled = true;
                        break;
                    case 1:
                        Rasxod_Bimpulsa_IsEnabled = false;
                        Rasxod_MinValue_IsEnabled = false;
                        Rasxod_PerValue_IsEnabled = false;
                        Rasxod_MaxValue_IsEnabled = false;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Typed as object so null marks no baseline yet; it is unboxed as int for the comparison.
        /// </summary>
        private object switch_volume_original;
        private Color switch_volume_color;
        public Color Switch_volume_color
        {
            get { return switch_volume_color; }
            set { SetProperty(ref switch_volume_color, value); }
        }

        /// <summary>
        /// Starts false while the other three flags start true, until mode 0 enables it.
        /// </summary>
        private bool rasxod_Bimpulsa_IsEnabled;
        public bool Rasxod_Bimpulsa_IsEnabled
        {
            get { return rasxod_Bimpulsa_IsEnabled; }
            set { SetProperty(ref rasxod_Bimpulsa_IsEnabled, value); }
        }
        private string rasxod_Bimpulsa;
        public string Rasxod_Bimpulsa
        {
            get { return rasxod_Bimpulsa; }
            set
            {
                // The first assignment sets both the baseline and the stored value before
                // validation, so even an invalid first text is kept.
                if (rasxod_Bimpulsa_original == null)
                { rasxod_Bimpulsa_original = value; SetProperty(ref rasxod_Bimpulsa, value); }

                if (value != (string)rasxod_Bimpulsa_original)
                { Rasxod_Bimpulsa_color = Color.Yellow; }
                else
                { Rasxod_Bimpulsa_color = Color.White; }

                // "2.5" and "2,5" both parse, whatever the phone's culture; a null value throws.
                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Rasxod_Bimpulsa_color = Color.Red;
                    return;
                }
                // The range is inclusive from 0 to 1000000: 1000000 is stored, while 1000001 turns
                // red and the previous text stays.
                if (val < 0 || val > 1000000)
                {
                    Rasxod_Bimpulsa_color = Color.Red;
                    return;
                }

                // Raises PropertyChanged only if the text differs from what is already stored.
                SetProperty(ref rasxod_Bimpulsa, value);
            }
        }
        private object rasxod_Bimpulsa_original;
        private Color rasxod_Bimpulsa_color;
        public Color Rasxod_Bimpulsa_color
        {
            get { return rasxod_Bimpulsa_color; }
            set { SetProperty(ref rasxod_Bimpulsa_color, value); }
        }

        private bool rasxod_MinValue_IsEnabled = true;
        public bool Rasxod_MinValue_IsEnabled
        {
            get { return rasxod_MinValue_IsEnabled; }
            set { SetProperty(ref rasxod_MinValue_IsEnabled, value); }
        }
        private string rasxod_MinValue;
        public string Rasxod_MinValue
        {
            get { return rasxod_MinValue; }
            set
            {
                // Same baseline-then-validate flow as Rasxod_Bimpulsa, with the smaller range of 0
                // through 10000.
                if (rasxod_MinValue_original == null)
                { rasxod_MinValue_original = value; SetProperty(ref rasxod_MinValue, value); }

                if (value != (string)rasxod_MinValue_original)
                { Rasxod_MinValue_color = Color.Yellow; }
                else
                { Rasxod_MinValue_color = Color.White; }

                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Rasxod_MinValue_color = Color.Red;
                    return;
                }
                // For example, "10000,0" becomes 10000.0 and is stored, while "10000,5" exceeds
                // the limit and turns red.
                if (val < 0 || val > 10000)
                {
                    Rasxod_MinValue_color = Color.Red;
                    return;
                }

                SetProperty(ref rasxod_MinValue, value);
            }
        }
        private object rasxod_MinValue_original;
        private Color rasxod_MinValue_color;
        public Color Rasxod_MinValue_color
        {
            get { return rasxod_MinValue_color; }
            set { SetProperty(ref rasxod_MinValue_color, value); }
        }

        private bool rasxod_PerValue_IsEnabled = true;
        public bool Rasxod_PerValue_IsEnabled
        {
            get { return rasxod_PerValue_IsEnabled; }
            set { SetProperty(ref rasxod_PerValue_IsEnabled, value); }
        }
        private string rasxod_PerValue;
        public string Rasxod_PerValue
        {
            get { return rasxod_PerValue; }
            set
            {
                // Same flow and 0 to 10000 range as Rasxod_MinValue.
                if (rasxod_PerValue_original == null)
                { rasxod_PerValue_original = value; SetProperty(ref rasxod_PerValue, value); }

                // Returning to the original text sets white again, even after the field had been
                // red, and that text is then stored.
                if (value != (string)rasxod_PerValue_original)
                { Rasxod_PerValue_color = Color.Yellow; }
                else
                { Rasxod_PerValue_color = Color.White; }

                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Rasxod_PerValue_color = Color.Red;
                    return;
                }
                if (val < 0 || val > 10000)
                {
                    Rasxod_PerValue_color = Color.Red;
                    return;
                }

                SetProperty(ref rasxod_PerValue, value);
            }
        }
        private object rasxod_PerValue_original;
        private Color rasxod_PerValue_color;
        public Color Rasxod_PerValue_color
        {
            get { return rasxod_PerValue_color; }
            set { SetProperty(ref rasxod_PerValue_color, value); }
        }

        private bool rasxod_MaxValue_IsEnabled = true;
        public bool Rasxod_MaxValue_IsEnabled
        {
            get { return rasxod_MaxValue_IsEnabled; }
            set { SetProperty(ref rasxod_MaxValue_IsEnabled, value); }
        }
        private string rasxod_MaxValue;
        public string Rasxod_MaxValue
        {
            get { return rasxod_MaxValue; }
            set
            {
                // Validated only against its own range of 0 to 10000, independently of
                // Rasxod_MinValue and Rasxod_PerValue.
                if (rasxod_MaxValue_original == null)
                { rasxod_MaxValue_original = value; SetProperty(ref rasxod_MaxValue, value); }

                if (value != (string)rasxod_MaxValue_original)
                { Rasxod_MaxValue_color = Color.Yellow; }
                else
                { Rasxod_MaxValue_color = Color.White; }

                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Rasxod_MaxValue_color = Color.Red;
                    return;
                }
                if (val < 0 || val > 10000)
                {
                    Rasxod_MaxValue_color = Color.Red;
                    return;
                }

                SetProperty(ref rasxod_MaxValue, value);
            }
        }
        private object rasxod_MaxValue_original;
        private Color rasxod_MaxValue_color;
        public Color Rasxod_MaxValue_color
        {
            get { return rasxod_MaxValue_color; }
            set { SetProperty(ref rasxod_MaxValue_color, value); }
        }
    }
}
