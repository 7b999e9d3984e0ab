/*
 * Backs an editing form with a mode selector and five numeric text fields. Each property treats
 * the first value assigned to it as its original. Later edits turn its color yellow when they
 * differ from that original and white when they match. Text that fails to parse or falls outside
 * the field's range turns red and is not stored. The selector's setter decides which fields are
 * enabled. Switch_davlenie_Items must therefore be set before Switch_davlenie, and the initial
 * load must come before any user edit so the baselines are the loaded values.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveRel.ViewModels
{
    public class DatchikiDavleniyaModel : BaseViewModel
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
        /// Its Count bounds Switch_davlenie, so it must be assigned before the selector, or reading
        /// Count throws.
        /// </summary>
        private List<string> switch_davlenie_Items;
        public List<string> Switch_davlenie_Items
        {
            get { return switch_davlenie_Items; }
            set { SetProperty(ref switch_davlenie_Items, value); }
        }

        private int switch_davlenie;
        public int Switch_davlenie
        {
            get { return switch_davlenie; }
            set
            {
                // An index at or past the end is replaced with 0 and the original is forced to -1,
                // so the selector shows yellow. With three items, assigning 5 stores 0 in yellow.
                // Negative indexes pass through unchanged.
                if (value >= Switch_davlenie_Items.Count)
                {
                    value = 0;
                    switch_davlenie_original = -1;
                }

                // The first accepted index becomes the baseline: loading 1 keeps the color white,
                // and a later 0 turns it yellow.
                if (switch_davlenie_original == null)
                { switch_davlenie_original = value; }

                if (value != (int)switch_davlenie_original)
                { Switch_davlenie_color = Color.Yellow; }
                else
                { Switch_davlenie_color = Color.White; }

                // After the index is stored, it chooses which fields are editable.
                SetProperty(ref switch_davlenie, value);
                switch (switch_davlenie)
                {
                    // Mode 0 enables every field except Davlenie_value.
                    case 0:
                        Davlenie_P_max_IsEnabled = true;
                        Davlenie_Io_IsEnabled = true;
                        Davlenie_Imax_IsEnabled = true;
                        Davlenie_value_IsEnabled = false;
                        Davlenie_value_ON_NS_IsEnabled = true;
                        break;
                    // Mode 1 is the reverse: only Davlenie_value can be edited.
                    case 1:
                        Davlenie_P_max_IsEnabled = false;
                        Davlenie_Io_IsEnabled = false;
                        Davlenie_Imax_IsEnabled = false;
                        Davlenie_value_IsEnabled = true;
                        Davlenie_value_ON_NS_IsEnabled = false;
                        break;
                    // Mode 2 disables all five fields, and any other index leaves the enabled
                    // flags as they were.
                    case 2:
                        Davlenie_P_max_IsEnabled = false;
                        Davlenie_Io_IsEnabled = false;
                        Davlenie_Imax_IsEnabled = false;
                        Davlenie_value_IsEnabled = false;
                        Davlenie_value_ON_NS_IsEnabled = false;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Typed as object so null can mean no baseline yet. Once set it holds a boxed int, which
        /// is unboxed with (int) for the comparison.
        /// </summary>
        private object switch_davlenie_original;
        private Color switch_davlenie_color;
        public Color Switch_davlenie_color
        {
            get { return switch_davlenie_color; }
            set { SetProperty(ref switch_davlenie_color, value); }
        }

        /// <summary>
        /// Starts false, unlike the other four enabled flags, until a selector mode sets it.
        /// </summary>
        private bool davlenie_P_max_IsEnabled;
        public bool Davlenie_P_max_IsEnabled
        {
            get { return davlenie_P_max_IsEnabled; }
            set { SetProperty(ref davlenie_P_max_IsEnabled, value); }
        }
        private string davlenie_P_max;
        public string Davlenie_P_max
        {
            get { return davlenie_P_max; }
            set
            {
                // On the first assignment the value becomes the baseline and is stored at once,
                // before validation, so even an invalid first text is kept.
                if (davlenie_P_max_original == null)
                { davlenie_P_max_original = value; SetProperty(ref davlenie_P_max, value); }

                // The cast makes this a string content comparison, so retyping the original text
                // turns the color back to white.
                if (value != (string)davlenie_P_max_original)
                { Davlenie_P_max_color = Color.Yellow; }
                else
                { Davlenie_P_max_color = Color.White; }

                // A comma is read as the decimal point whatever the phone's culture, so "0.5" and
                // "0,5" both parse as one half. A null value throws here.
                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Davlenie_P_max_color = Color.Red;
                    return;
                }
                // The bounds are inclusive: 1.6 is stored, while "1,7" parses to 1.7, turns red,
                // and leaves the last valid text in place.
                if (val < 0 || val > 1.6)
                {
                    Davlenie_P_max_color = Color.Red;
                    return;
                }

                // Only valid input reaches this line, so while the field is red the getter keeps
                // returning the previous value.
                SetProperty(ref davlenie_P_max, value);
            }
        }
        private object davlenie_P_max_original;
        private Color davlenie_P_max_color;
        public Color Davlenie_P_max_color
        {
            get { return davlenie_P_max_color; }
            set { SetProperty(ref davlenie_P_max_color, value); }
        }

        private bool davlenie_Io_IsEnabled = true;
        public bool Davlenie_Io_IsEnabled
        {
            get { return davlenie_Io_IsEnabled; }
            set { SetProperty(ref davlenie_Io_IsEnabled, value); }
        }
        private object davlenie_Io_original;
        private string davlenie_Io;
        public string Davlenie_Io
        {
            get { return davlenie_Io; }
            set
            {
                // Follows the same baseline-then-validate flow as Davlenie_P_max, but with an
                // inclusive range of 0 to 20.
                if (davlenie_Io_original == null)
                { davlenie_Io_original = value; SetProperty(ref davlenie_Io, value); }

                if (value != (string)davlenie_Io_original)
                { Davlenie_Io_color = Color.Yellow; }
                else
                { Davlenie_Io_color = Color.White; }

                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Davlenie_Io_color = Color.Red;
                    return;
                }
                // NumberStyles.Float also accepts exponents and surrounding spaces, so " 2e1 "
                // reads as 20 and is stored, while 20.5 turns red.
                if (val < 0 || val > 20)
                {
                    Davlenie_Io_color = Color.Red;
                    return;
                }

                SetProperty(ref davlenie_Io, value);
            }
        }
        private Color davlenie_Io_color;
        public Color Davlenie_Io_color
        {
            get { return davlenie_Io_color; }
            set { SetProperty(ref davlenie_Io_color, value); }
        }

        private bool davlenie_Imax_IsEnabled = true;
        public bool Davlenie_Imax_IsEnabled
        {
            get { return davlenie_Imax_IsEnabled; }
            set { SetProperty(ref davlenie_Imax_IsEnabled, value); }
        }
        private object davlenie_Imax_original;
        private string davlenie_Imax;
        public string Davlenie_Imax
        {
            get { return davlenie_Imax; }
            set
            {
                // Same flow and 0 to 20 range as Davlenie_Io.
                if (davlenie_Imax_original == null)
                { davlenie_Imax_original = value; SetProperty(ref davlenie_Imax, value); }

                if (value != (string)davlenie_Imax_original)
                { Davlenie_Imax_color = Color.Yellow; }
                else
                { Davlenie_Imax_color = Color.White; }

                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Davlenie_Imax_color = Color.Red;
                    return;
                }
                if (val < 0 || val > 20)
                {
                    Davlenie_Imax_color = Color.Red;
                    return;
                }

                SetProperty(ref davlenie_Imax, value);
            }
        }
        private Color davlenie_Imax_color;
        public Color Davlenie_Imax_color
        {
            get { return davlenie_Imax_color; }
            set { SetProperty(ref davlenie_Imax_color, value); }
        }

        /// <summary>
        /// Starts true, though mode 0 turns it off once the selector is assigned.
        /// </summary>
        private bool davlenie_value_IsEnabled = true;
        public bool Davlenie_value_IsEnabled
        {
            get { return davlenie_value_IsEnabled; }
            set { SetProperty(ref davlenie_value_IsEnabled, value); }
        }
        private object davlenie_value_original;
        private string davlenie_value;
        public string Davlenie_value
        {
            get { return davlenie_value; }
            set
            {
                // Same flow as Davlenie_P_max, limited to 0 through 1.6.
                if (davlenie_value_original == null)
                { davlenie_value_original = value; SetProperty(ref davlenie_value, value); }

                if (value != (string)davlenie_value_original)
                { Davlenie_value_color = Color.Yellow; }
                else
                { Davlenie_value_color = Color.White; }

                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Davlenie_value_color = Color.Red;
                    return;
                }
                if (val < 0 || val > 1.6)
                {
                    Davlenie_value_color = Color.Red;
                    return;
                }

                SetProperty(ref davlenie_value, value);
            }
        }
        private Color davlenie_value_color;
        public Color Davlenie_value_color
        {
            get { return davlenie_value_color; }
            set { SetProperty(ref davlenie_value_color, value); }
        }

        private bool davlenie_value_ON_NS_IsEnabled = true;
        public bool Davlenie_value_ON_NS_IsEnabled
        {
            get { return davlenie_value_ON_NS_IsEnabled; }
            set { SetProperty(ref davlenie_value_ON_NS_IsEnabled, value); }
        }
        private object davlenie_value_ON_NS_original;
        private string davlenie_value_ON_NS;
        public string Davlenie_value_ON_NS
        {
            get { return davlenie_value_ON_NS; }
            set
            {
                // Same flow and 0 to 1.6 range; this field is editable only in mode 0.
                if (davlenie_value_ON_NS_original == null)
                { davlenie_value_ON_NS_original = value; SetProperty(ref davlenie_value_ON_NS, value); }

                if (value != (string)davlenie_value_ON_NS_original)
                { Davlenie_value_ON_NS_color = Color.Yellow; }
                else
                { Davlenie_value_ON_NS_color = Color.White; }

                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Davlenie_value_ON_NS_color = Color.Red;
                    return;
                }
                if (val < 0 || val > 1.6)
                {
                    Davlenie_value_ON_NS_color = Color.Red;
                    return;
                }

                SetProperty(ref davlenie_value_ON_NS, value);
            }
        }
        private Color davlenie_value_ON_NS_color;
        public Color Davlenie_value_ON_NS_color
        {
            get { return davlenie_value_ON_NS_color; }
            set { SetProperty(ref davlenie_value_ON_NS_color, value); }
        }
    }
}
