/*
 * Backs one temperature-sensor card. The three picker lists have to be filled before their indexes
 * are assigned, and the first assignment of every field becomes the reference its colour is judged
 * against. The mode picker's setter also switches which of the other fields are enabled. Text
 * fields store only text that parses and lies in range; rejected text changes the colour, but the
 * getter keeps returning the last accepted value. Reference values are kept in object fields so
 * that null can mean not yet assigned.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveRel.ViewModels
{
    /// <summary>
    /// Temperature-sensor card, made like the pressure and flow cards: every editable field
    /// remembers its first value and colours itself White when equal to it, Yellow when changed and
    /// Red when not a number or out of range (0 to 180 'C).
    /// </summary>
    public class DatchikiTemperatureModel : BaseViewModel
    {
        /// <summary>
        /// Plain bindable text with no checks.
        /// </summary>
        private string peremenText;
        public string PeremenText
        {
            get { return peremenText; }
            set { SetProperty(ref peremenText, value); }
        }

        /// <summary>
        /// Assigned from outside the card; the card itself never runs it.
        /// </summary>
        private ICommand saveButton;
        public ICommand SaveButton
        {
            get { return saveButton; }
            set { SetProperty(ref saveButton, value); }
        }

        /// <summary>
        /// Read by the Switch_temperatura setter to bound the index, so it has to be assigned
        /// before that setter runs.
        /// </summary>
        private List<string> switch_temperatura_Items;
        public List<string> Switch_temperatura_Items
        {
            get { return switch_temperatura_Items; }
            set { SetProperty(ref switch_temperatura_Items, value); }
        }

        /// <summary>
        /// Besides tracking change, setting the mode drives the enabled flags of the four other
        /// editable fields.
        /// </summary>
        private int switch_temperatura;
        public int Switch_temperatura
        {
            get { return switch_temperatura; }
            set
            {
                // Same rules as the pressure card: the list must be set first, an index past its
                // end falls back to 0 and shows as changed.
                if (value >= Switch_temperatura_Items.Count)
                {
                    // With the reference at -1, no index can equal it, so the field stays Yellow
                    // from then on: with 3 items, setting 5 stores 0 and Yellow, and setting 0
                    // later is still Yellow.
                    value = 0;
                    switch_temperatura_original = -1;
                }

                // Only the first assignment records the reference; later ones compare against it.
                if (switch_temperatura_original == null)
                { switch_temperatura_original = value; }

                // Unboxes the reference stored as an int.
                if (value != (int)switch_temperatura_original)
                { Switch_temperatura_color = Color.Yellow; }
                else
                { Switch_temperatura_color = Color.White; }

                // Stored before the switch so the switch reads the new mode; the colour has
                // already been set by now.
                SetProperty(ref switch_temperatura, value);
                // Mode 0 (sensor) enables type, resistance, min and max; mode 1 (constant) only
                // the value; mode 2 (off) none of them.
                switch (switch_temperatura)
                {
                    case 0:
                        Type_datchikov_temperatur_IsEnabled = true;
                        Ro_datchikov_temperatur_IsEnabled = true;
                        Temperatura_value_IsEnabled = false;
                        Temperatura_MinValue_IsEnabled = true;
                        Temperatura_MaxValue_IsEnabled = true;
                        break;
                    case 1:
                        Type_datchikov_temperatur_IsEnabled = false;
                        Ro_datchikov_temperatur_IsEnabled = false;
                        Temperatura_value_IsEnabled = true;
                        Temperatura_MinValue_IsEnabled = false;
                        Temperatura_MaxValue_IsEnabled = false;
                        break;
                    case 2:
                        Type_datchikov_temperatur_IsEnabled = false;
                        Ro_datchikov_temperatur_IsEnabled = false;
                        Temperatura_value_IsEnabled = false;
                        Temperatura_MinValue_IsEnabled = false;
                        Temperatura_MaxValue_IsEnabled = false;
                        break;
                    // Any other index leaves the enabled flags as they were.
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Boxed int: null before the first assignment, -1 after an out-of-range index.
        /// </summary>
        private object switch_temperatura_original;
        private Color switch_temperatura_color;
        public Color Switch_temperatura_color
        {
            get { return switch_temperatura_color; }
            set { SetProperty(ref switch_temperatura_color, value); }
        }

        /// <summary>
        /// The enabled flags start true and change only when the mode is assigned.
        /// </summary>
        private bool type_datchikov_temperatur_IsEnabled = true;
        public bool Type_datchikov_temperatur_IsEnabled
        {
            get { return type_datchikov_temperatur_IsEnabled; }
            set { SetProperty(ref type_datchikov_temperatur_IsEnabled, value); }
        }

        /// <summary>
        /// Has to be assigned before Type_datchikov_temperatur, whose setter reads its Count.
        /// </summary>
        private List<string> type_datchikov_temperatur_Items;
        public List<string> Type_datchikov_temperatur_Items
        {
            get { return type_datchikov_temperatur_Items; }
            set { SetProperty(ref type_datchikov_temperatur_Items, value); }
        }

        /// <summary>
        /// Same change tracking as the mode picker, without any effect on other fields.
        /// </summary>
        private int type_datchikov_temperatur;
        public int Type_datchikov_temperatur
        {
            get { return type_datchikov_temperatur; }
            set
            {
                // Same rules as the pressure card: the list must be set first, an index past its
                // end falls back to 0 and shows as changed.
                if (value >= Type_datchikov_temperatur_Items.Count)
                {
                    value = 0;
                    type_datchikov_temperatur_original = -1;
                }

                if (type_datchikov_temperatur_original == null)
                { type_datchikov_temperatur_original = value; }

                if (value != (int)type_datchikov_temperatur_original)
                { Type_datchikov_temperatur_color = Color.Yellow; }
                else
                { Type_datchikov_temperatur_color = Color.White; }

                SetProperty(ref type_datchikov_temperatur, value);
            }
        }
        /// <summary>
        /// Null until the first assignment, -1 after an index past the list's end.
        /// </summary>
        private object type_datchikov_temperatur_original;
        private Color type_datchikov_temperatur_color;
        public Color Type_datchikov_temperatur_color
        {
            get { return type_datchikov_temperatur_color; }
            set { SetProperty(ref type_datchikov_temperatur_color, value); }
        }

        /// <summary>
        /// Toggled only by the mode setter: true for mode 0, false for modes 1 and 2.
        /// </summary>
        private bool ro_datchikov_temperatur_IsEnabled = true;
        public bool Ro_datchikov_temperatur_IsEnabled
        {
            get { return ro_datchikov_temperatur_IsEnabled; }
            set { SetProperty(ref ro_datchikov_temperatur_IsEnabled, value); }
        }

        /// <summary>
        /// Has to be assigned before Ro_datchikov_temperatur, whose setter reads its Count.
        /// </summary>
        private List<string> ro_datchikov_temperatur_Items;
        public List<string> Ro_datchikov_temperatur_Items
        {
            get { return ro_datchikov_temperatur_Items; }
            set { SetProperty(ref ro_datchikov_temperatur_Items, value); }
        }

        /// <summary>
        /// Same change tracking as the type picker.
        /// </summary>
        private int ro_datchikov_temperatur;
        public int Ro_datchikov_temperatur
        {
            get { return ro_datchikov_temperatur; }
            set
            {
                // Same rules as the pressure card: the list must be set first, an index past its
                // end falls back to 0 and shows as changed.
                if (value >= Ro_datchikov_temperatur_Items.Count)
                {
                    value = 0;
                    ro_datchikov_temperatur_original = -1;
                }

                if (ro_datchikov_temperatur_original == null)
                { ro_datchikov_temperatur_original = value; }

                if (value != (int)ro_datchikov_temperatur_original)
                { Ro_datchikov_temperatur_color = Color.Yellow; }
                else
                { Ro_datchikov_temperatur_color = Color.White; }

                SetProperty(ref ro_datchikov_temperatur, value);
            }
        }
        /// <summary>
        /// Null until the first assignment, -1 after an index past the list's end.
        /// </summary>
        private object ro_datchikov_temperatur_original;
        private Color ro_datchikov_temperatur_color;
        public Color Ro_datchikov_temperatur_color
        {
            get { return ro_datchikov_temperatur_color; }
            set { SetProperty(ref ro_datchikov_temperatur_color, value); }
        }

        /// <summary>
        /// Toggled only by the mode setter: true only in mode 1, when a constant replaces the
        /// sensor.
        /// </summary>
        private bool temperatura_value_IsEnabled = true;
        public bool Temperatura_value_IsEnabled
        {
            get { return temperatura_value_IsEnabled; }
            set { SetProperty(ref temperatura_value_IsEnabled, value); }
        }

        /// <summary>
        /// The first text assigned becomes the reference, even if it does not parse.
        /// </summary>
        private object temperatura_value_original;
        private string temperatura_value;
        public string Temperatura_value
        {
            get { return temperatura_value; }
            set
            {
                // The first value is stored at once, so the getter has text even when the checks
                // below then mark it Red.
                if (temperatura_value_original == null)
                { temperatura_value_original = value; SetProperty(ref temperatura_value, value); }

                // A text comparison, not a numeric one: with reference "20", entering "20.0" shows
                // Yellow though the numbers are equal.
                if (value != (string)temperatura_value_original)
                { Temperatura_color = Color.Yellow; }
                else
                { Temperatura_color = Color.White; }

                // A comma is read as the decimal point, so "36,6" and "36.6" both parse.
                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Temperatura_color = Color.Red;
                    return;
                }
                // Both bounds are inclusive: 180 passes, 180.1 turns Red.
                if (val < 0 || val > 180)
                {
                    Temperatura_color = Color.Red;
                    return;
                }

                // Reached only by text that parses and is in range; rejected text leaves the
                // previous value in place.
                SetProperty(ref temperatura_value, value);
            }
        }
        private Color temperatura_value_color;
        public Color Temperatura_color
        {
            get { return temperatura_value_color; }
            set { SetProperty(ref temperatura_value_color, value); }
        }

        /// <summary>
        /// Toggled only by the mode setter: true only in mode 0.
        /// </summary>
        private bool temperatura_MinValue_IsEnabled = true;
        public bool Temperatura_MinValue_IsEnabled
        {
            get { return temperatura_MinValue_IsEnabled; }
            set { SetProperty(ref temperatura_MinValue_IsEnabled, value); }
        }

        /// <summary>
        /// First text assigned, kept as the reference for the colour.
        /// </summary>
        private object temperatura_MinValue_original;
        private string temperatura_MinValue;
        public string Temperatura_MinValue
        {
            get { return temperatura_MinValue; }
            set
            {
                // As for the value, the first text is stored before it is checked.
                if (temperatura_MinValue_original == null)
                { temperatura_MinValue_original = value; SetProperty(ref temperatura_MinValue, value); }

                // A text comparison, as for Temperatura_value.
                if (value != (string)temperatura_MinValue_original)
                { Temperatura_MinValue_color = Color.Yellow; }
                else
                { Temperatura_MinValue_color = Color.White; }

                // Same comma handling as Temperatura_value.
                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Temperatura_MinValue_color = Color.Red;
                    return;
                }
                // Checked only against 0 and 180, not against Temperatura_MaxValue.
                if (val < 0 || val > 180)
                {
                    Temperatura_MinValue_color = Color.Red;
                    return;
                }

                // Only accepted text is stored.
                SetProperty(ref temperatura_MinValue, value);
            }
        }
        private Color temperatura_MinValue_color;
        public Color Temperatura_MinValue_color
        {
            get { return temperatura_MinValue_color; }
            set { SetProperty(ref temperatura_MinValue_color, value); }
        }

        /// <summary>
        /// Toggled only by the mode setter: true only in mode 0.
        /// </summary>
        private bool temperatura_MaxValue_IsEnabled = true;
        public bool Temperatura_MaxValue_IsEnabled
        {
            get { return temperatura_MaxValue_IsEnabled; }
            set { SetProperty(ref temperatura_MaxValue_IsEnabled, value); }
        }

        /// <summary>
        /// First text assigned, kept as the reference for the colour.
        /// </summary>
        private object temperatura_MaxValue_original;
        private string temperatura_MaxValue;
        public string Temperatura_MaxValue
        {
            get { return temperatura_MaxValue; }
            set
            {
                // The first text is stored before it is checked, as for the minimum.
                if (temperatura_MaxValue_original == null)
                { temperatura_MaxValue_original = value; SetProperty(ref temperatura_MaxValue, value); }

                // A text comparison, so a differently written equal number still shows Yellow.
                if (value != (string)temperatura_MaxValue_original)
                { Temperatura_MaxValue_color = Color.Yellow; }
                else
                { Temperatura_MaxValue_color = Color.White; }

                // Same comma handling as the other two text fields.
                if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                {
                    Temperatura_MaxValue_color = Color.Red;
                    return;
                }
                // Checked only against 0 and 180, not against Temperatura_MinValue.
                if (val < 0 || val > 180)
                {
                    Temperatura_MaxValue_color = Color.Red;
                    return;
                }

                // Only accepted text is stored; rejected text leaves the previous maximum.
                SetProperty(ref temperatura_MaxValue, value);
            }
        }
        private Color temperatura_MaxValue_color;
        public Color Temperatura_MaxValue_color
        {
            get { return temperatura_MaxValue_color; }
            set { SetProperty(ref temperatura_MaxValue_color, value); }
        }
    }
}
