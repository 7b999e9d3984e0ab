/*
 * View model whose properties are thin wrappers over DataStorage.Instance.Params, so every
 * instance shares one set of values. Each setter raises PropertyChanged only when it actually
 * changes the stored value. Setting Davlenie_P_max, Davlenie_Io or Davlenie_Imax passes the text
 * through DataUpdateBle, stores it if it parses, reruns ControlBaza to recolor the fields, and may
 * send the value through AppShell.authPage.SendParamsBle. Changing Switch_davlenie runs
 * ControlDadleniya, which toggles which fields are enabled and rewrites Davlenie_P_max and
 * Davlenie_Imax through their own setters, so a mode switch can itself trigger sends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BelmeZa.Models;
using Xamarin.Forms;

namespace BelmeZa.ViewModels
{
    public class DatchikiDavleniyaModel : INotifyPropertyChanged
    {

        public string Switch_davlenie
        {
            get { return DataStorage.Instance.Params.Switch_Davlenie; }
            set
            {
                if (DataStorage.Instance.Params.Switch_Davlenie != value)
                {

                    // The new mode is stored before ControlDadleniya runs because ControlDadleniya
                    // reads it back through the getter. The notification for this property is
                    // raised only after the dependent fields have been updated.
                    DataStorage.Instance.Params.Switch_Davlenie = value;
                    Switch_davlenie_color = "#a8ffb2";

                    ControlDadleniya();

                    OnPropertyChanged("Switch_davlenie");
                }
            }
        }

       
        /// <summary>
        /// Items[0] and Items[1] are the two modes that ControlDadleniya and GetModeNameFromCode
        /// compare against.
        /// </summary>
        public List<string> Switch_davlenie_Items
        {
            get
            {
                return DataStorage.Instance.Params.Switch_Davlenie_Items;
            }
        }

        public string Switch_davlenie_color
        {
            get { return DataStorage.Instance.Params.Switch_Davlenie_color; }
            set
            {
                if (DataStorage.Instance.Params.Switch_Davlenie_color != value)
                {
                    DataStorage.Instance.Params.Switch_Davlenie_color = value;
                    OnPropertyChanged("Switch_davlenie_color");
                }
            }
        }

        public string Davlenie_P_max
        {
            get { return DataStorage.Instance.Params.Davlenie_P_max; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_P_max != value)
                {
                    // DataUpdateBle decides both validity and sending. Text that is empty or does
                    // not parse is dropped without storing or notifying, so the stored value stays
                    // as it was.
                    ParameterData data = DataUpdateBle(DataStorage.Instance.Params.Davlenie_P_max, value,
                        DataStorage.Instance.Params.Davlenie_P_max_code, DataStorage.Instance.BLE.IsActiv);

                    if (data.IsValueOk)
                    {
                        // Stored before ControlBaza, which parses the stored Params strings rather
                        // than the incoming value; ControlBaza may turn this white color back to
                        // red.
                        DataStorage.Instance.Params.Davlenie_P_max = value;
                        Davlenie_P_max_color = "white";
                        ControlBaza();
                        OnPropertyChanged("Davlenie_P_max");

                        if (data.SendParamBle)
                        {
                            // The device message is a one-letter prefix plus the stored text: "a"
                            // here, "d" for Io and "e" for Imax. A value of 12.5 goes out as
                            // "a12.5".
                            AppShell.authPage.SendParamsBle(DataStorage.Instance.ParamsValueTitle.NamePmax, "a" + DataStorage.Instance.Params.Davlenie_P_max);
                        }
                    }
                }
            }
        }

        public bool Davlenie_P_max_IsEnabled
        {
            get { return DataStorage.Instance.Params.Davlenie_P_max_IsEnabled; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_P_max_IsEnabled != value)
                {
                    DataStorage.Instance.Params.Davlenie_P_max_IsEnabled = value;
                    OnPropertyChanged("Davlenie_P_max_IsEnabled");
                }
            }
        }

        public string Davlenie_P_max_color
        {
            get { return DataStorage.Instance.Params.Davlenie_P_max_color; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_P_max_color != value)
                {
                    DataStorage.Instance.Params.Davlenie_P_max_color = value;
                    OnPropertyChanged("Davlenie_P_max_color");
                }
            }
        }

        public string Davlenie_Io
        {
            get { return DataStorage.Instance.Params.Davlenie_Io; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_Io != value)
                {
                    // Follows the same validate, store, recheck, notify and optional send sequence
                    // as Davlenie_P_max.
                    ParameterData data = DataUpdateBle(DataStorage.Instance.Params.Davlenie_Io, value,
                        DataStorage.Instance.Params.Davlenie_Io_code, DataStorage.Instance.BLE.IsActiv);

                    if (data.IsValueOk)
                    {
                        DataStorage.Instance.Params.Davlenie_Io = value;
                        Davlenie_Io_color = "white";
                        ControlBaza();
                        OnPropertyChanged("Davlenie_Io");

                        if (data.SendParamBle)
                        {
                            AppShell.authPage.SendParamsBle(DataStorage.Instance.ParamsValueTitle.NameIzero, "d" + DataStorage.Instance.Params.Davlenie_Io);
                        }
                    }
                }
            }
        }

        public bool Davlenie_Io_IsEnabled
        {
            get { return DataStorage.Instance.Params.Davlenie_Io_IsEnabled; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_Io_IsEnabled != value)
                {
                    DataStorage.Instance.Params.Davlenie_Io_IsEnabled = value;
                    OnPropertyChanged("Davlenie_Io_IsEnabled");
                }
            }
        }

        public string Davlenie_Io_color
        {
            get { return DataStorage.Instance.Params.Davlenie_Io_color; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_Io_color != value)
                {
                    DataStorage.Instance.Params.Davlenie_Io_color = value;
                    OnPropertyChanged("Davlenie_Io_color");
                }
            }
        }

        public string Davlenie_Imax
        {
            get { return DataStorage.Instance.Params.Davlenie_Imax; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_Imax != value)
                {
                    ParameterData data = DataUpdateBle(DataStorage.Instance.Params.Davlenie_Imax, value,
                        DataStorage.Instance.Params.Davlenie_Imax_code, DataStorage.Instance.BLE.IsActiv);

                    if (data.IsValueOk)
                    {
                        DataStorage.Instance.Params.Davlenie_Imax = value;
                        Davlenie_Imax_color = "white";
                        ControlBaza();
                        OnPropertyChanged("Davlenie_Imax");

                        if (data.SendParamBle)
                        {
                            // The send is gated by BLE.IsActiv inside DataUpdateBle, not here.
                            AppShell.authPage.SendParamsBle(DataStorage.Instance.ParamsValueTitle.NameImax, "e" + DataStorage.Instance.Params.Davlenie_Imax);
                        }
                    }
                }
            }
        }

        public bool Davlenie_Imax_IsEnabled
        {
            get { return DataStorage.Instance.Params.Davlenie_Imax_IsEnabled; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_Imax_IsEnabled != value)
                {
                    DataStorage.Instance.Params.Davlenie_Imax_IsEnabled = value;
                    OnPropertyChanged("Davlenie_Imax_IsEnabled");
                }
            }
        }

        public string Davlenie_Imax_color
        {
            get { return DataStorage.Instance.Params.Davlenie_Imax_color; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_Imax_color != value)
                {
                    DataStorage.Instance.Params.Davlenie_Imax_color = value;
                    OnPropertyChanged("Davlenie_Imax_color");
                }
            }
        }

        /// <summary>
        /// This property and Davlenie_value_ON_NS below are stored as given: no parsing, no
        /// ControlBaza check, and nothing is sent to the device.
        /// </summary>
        public string Davlenie_value
        {
            get { return DataStorage.Instance.Params.Davlenie_value; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_value != value)
                {
                    DataStorage.Instance.Params.Davlenie_value = value;
                    OnPropertyChanged("Davlenie_value");
                }
            }
        }

        public bool Davlenie_value_IsEnabled
        {
            get { return DataStorage.Instance.Params.Davlenie_value_IsEnabled; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_value_IsEnabled != value)
                {
                    DataStorage.Instance.Params.Davlenie_value_IsEnabled = value;
                    OnPropertyChanged("Davlenie_value_IsEnabled");
                }
            }
        }

        public string Davlenie_value_color
        {
            get { return DataStorage.Instance.Params.Davlenie_value_color; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_value_color != value)
                {
                    DataStorage.Instance.Params.Davlenie_value_color = value;
                    OnPropertyChanged("Davlenie_value_color");
                }
            }
        }

        public string Davlenie_value_ON_NS
        {
            get { return DataStorage.Instance.Params.Davlenie_value_ON_NS; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_value_ON_NS != value)
                {
                    DataStorage.Instance.Params.Davlenie_value_ON_NS = value;
                    OnPropertyChanged("Davlenie_value_ON_NS");
                }
            }
        }

        public bool Davlenie_value_ON_NS_IsEnabled
        {
            get { return DataStorage.Instance.Params.Davlenie_value_ON_NS_IsEnabled; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_value_ON_NS_IsEnabled != value)
                {
                    DataStorage.Instance.Params.Davlenie_value_ON_NS_IsEnabled = value;
                    OnPropertyChanged("Davlenie_value_ON_NS_IsEnabled");
                }
            }
        }

        public string Davlenie_value_ON_NS_color
        {
            get { return DataStorage.Instance.Params.Davlenie_value_ON_NS_color; }
            set
            {
                if (DataStorage.Instance.Params.Davlenie_value_ON_NS_color != value)
                {
                    DataStorage.Instance.Params.Davlenie_value_ON_NS_color = value;
                    OnPropertyChanged("Davlenie_value_ON_NS_color");
                }
            }
        }


        /// <summary>
        /// Read-only and never notified, so a binding is not told when Params.Davlenie_PeremenText
        /// changes later.
        /// </summary>
        public string PeremenText
        {
            get
            {
                return DataStorage.Instance.Params.Davlenie_PeremenText;
            }
        }


        /// <summary>
        /// Static, so it reads the shared Params directly. Only EnumMode.Davlenie maps to a name
        /// (Items[0]); any other code gives an empty string.
        /// </summary>
        public static string GetModeNameFromCode(int code)
        {
            switch (code)
            {
                case (int)EnumMode.Davlenie:
                    {
                        return DataStorage.Instance.Params.Switch_Davlenie_Items[0];
                    }
               
                default:
                    {
                        return "";
                    }
            }
        }

        /// <summary>
        /// Items[0] enables the three limit fields and disables the two value fields, and Items[1]
        /// does the reverse. Any other text leaves the enabled flags as they are.
        /// </summary>
        public void ControlDadleniya()
        {
            if (Switch_davlenie == DataStorage.Instance.Params.Switch_Davlenie_Items[0])
            {

                Davlenie_P_max_IsEnabled = true;
                Davlenie_Io_IsEnabled = true;
                Davlenie_Imax_IsEnabled = true;

                Davlenie_value_IsEnabled = false;
                Davlenie_value_ON_NS_IsEnabled = false;

            }

            else if (Switch_davlenie == DataStorage.Instance.Params.Switch_Davlenie_Items[1])
            {

                Davlenie_P_max_IsEnabled = false;
                Davlenie_Io_IsEnabled = false;
                Davlenie_Imax_IsEnabled = false;

                Davlenie_value_IsEnabled = true;
                Davlenie_value_ON_NS_IsEnabled = true;
            }

            // These two calls run in every case. Each writes back through a property setter, so it
            // can change the stored text and, with BLE active and a different number, send it to
            // the device.
            AdditionAlgoritm_P(DataStorage.Instance.Params.Davlenie_P_max);
            AdditionAlgoritm_I(DataStorage.Instance.Params.Davlenie_Imax);
        }

        public void ControlBaza()
        {
            // All colors start white on every call, so red marks only the problems found in this
            // pass. Davlenie_value_color is reset here but never set red.
            Davlenie_P_max_color = "white";
            Davlenie_Io_color = "white";
            Davlenie_Imax_color = "white";
            Davlenie_value_color = "white";

            // All four range checks run before returning, so every offending field is marked, not
            // just the first: P_max below Io, P_max above P_max_Permisionble, Imax below Io, and
            // Imax above I_max_Permisionble.
            bool isValid = true;

            float P_work_Max = AkseleratorTMS320f280.Convert_double_stroke_to_float(DataStorage.Instance.Params.Davlenie_P_max);
            float Izero = AkseleratorTMS320f280.Convert_double_stroke_to_float(DataStorage.Instance.Params.Davlenie_Io);

            if (P_work_Max < Izero)
            {
                Davlenie_P_max_color = "red";
                Davlenie_Io_color = "red";

                isValid = false;
            }            
                        
            if (DataStorage.Instance.Params.P_max_Permisionble < P_work_Max)
            {
                Davlenie_P_max_color = "red";
                isValid = false;
            }

            float I_Work = AkseleratorTMS320f280.Convert_double_stroke_to_float(DataStorage.Instance.Params.Davlenie_Imax);

            if (I_Work < Izero)
            {
                Davlenie_Imax_color = "red";
                Davlenie_Io_color = "red";

                isValid = false;
            }

            if (DataStorage.Instance.Params.I_max_Permisionble < I_Work)
            {
                Davlenie_Imax_color = "red";
                isValid = false;
            }

            if (!isValid)
            {
                return;
            }

            double P_x1 = P_work_Max;
            double P_x2 = DataStorage.Instance.Params.P_max_Permisionble;

            double I_x1 = I_Work;
            double I_x2 = DataStorage.Instance.Params.I_max_Permisionble;

            double I_y1 = Izero;
            double I_y2 = DataStorage.Instance.Params.I_max_Permisionble;

            double Min_Imax;

            if ((I_y2 - I_y1) < 0.01)
            {
                Davlenie_Imax_color = "red";
                Davlenie_Io_color = "red";
                return;
            }

            // Computes Min_Imax = (Imax - Pmax) / A + Io, where A = (Pperm - Pmax) / (Iperm - Io).
            // With Pmax 10, Pperm 16, Io 4, Iperm 20 and Imax 12, A = 6 / 16 = 0.375 and Min_Imax
            // = 2 / 0.375 + 4 ≈ 9.33. That is inside 1..20, so the fields stay white.
            double A = (P_x2 - P_x1) / (I_y2 - I_y1);
            double B = P_x1;
            double C = I_y1;

            Min_Imax = ((I_x1 - B) / A) + C;

            // A result above I_max_Permisionble or below 1 only recolors Imax and Io; nothing here
            // blocks storing or sending the value.
            if ( (Min_Imax > I_x2) || (Min_Imax < 1) )
            {
                Davlenie_Imax_color = "red";
                Davlenie_Io_color = "red";
            }
        }

        /// <summary>
        /// IsValueOk means newValue parses as a double under double.TryParse's current-culture
        /// rules. SendParamBle is set only when the old text is non-empty and parses to a different
        /// number (a failed old parse counts as 0) and isActiv is true. For example, old "10.0" and
        /// new "10" parse equal, so the new text is stored but not sent.
        /// </summary>
        public ParameterData DataUpdateBle(string oldValue, string newValue, int code, bool isActiv)
        {
            ParameterData data = new ParameterData();

            if (string.IsNullOrWhiteSpace(newValue))
            {
                data.IsValueOk = false;
                return data;
            }

            double parametr;
            bool IsCorrectValue = double.TryParse(newValue, out parametr);

            if (IsCorrectValue)
            {
                data.IsValueOk = true;

                if (!string.IsNullOrWhiteSpace(oldValue))
                {
                    double OldParam;
                    double.TryParse(oldValue, out OldParam);

                    if (OldParam != parametr)
                    {
                        if (isActiv)
                        {
                            data.SendParamBle = true;
                            return data;
                        }
                    }
                }

            }
            else
            {
                data.IsValueOk = false;
            }

            return data;
        }

        /// <summary>
        /// Values shorter than four characters are left alone. Otherwise only the first three are
        /// kept, so "12.34" becomes "12.", which is formatted by ConvertPIFinale and written back
        /// through the Davlenie_P_max setter.
        /// </summary>
        public void AdditionAlgoritm_P(string value)
        {
            if (value.Length < 4)
            {
                return;
            }

            string tail = value.Remove(0, 3);

            if (tail.Length > 0)
            {
                value = value.Remove(3, tail.Length);
            }


            Davlenie_P_max = ConvertPIFinale(value);

        }

        /// <summary>
        /// Works like AdditionAlgoritm_P but needs at least three characters and keeps the first
        /// two, so "15.5" becomes "15".
        /// </summary>
        public void AdditionAlgoritm_I(string value)
        {
            if (value.Length < 3)
            {
                return;
            }

            string tail = value.Remove(0, 2);

            if (tail.Length > 0)
            {
                value = value.Remove(2, tail.Length);
            }


            Davlenie_Imax = ConvertPIFinale(value);
        }

        public string ConvertPIFinale(string text)
        {
            // Text that is blank after removing spaces gives "00.0". The parse below still uses
            // the original text, spaces included.
            string result = text.Replace(" ", "");

            if (string.IsNullOrWhiteSpace(result))
            {
                return "00.0";
            }

            int def = 0;

            // If parsing fails, the dot is swapped for a comma and the last character is dropped
            // before one retry. If the retry also fails, number stays 0.
            if (AkseleratorTMS320f280.TryParseDoubleMy(text, out double number) == false)
            {
                text = text.Replace(".", ",");
                text = text.Replace("/n", "");
                text = text.Remove(text.Length - 1);
                AkseleratorTMS320f280.TryParseDoubleMy(text, out number);
            }

            // def marks a non-zero fraction; it decides below whether text_dop is cut down to the
            // digits after the '.'.
            if ((number - (int)number) != 0)
            {
                def = 1;
            }

            string integerPart = ((int)number).ToString();

            // One-digit integers get a leading zero, so 5 becomes "05".
            if (integerPart.Length == 1)
            {
                integerPart = integerPart.Insert(0, "0");
            }


            result = integerPart + ".";


            // number.ToString() follows the current culture. When the culture's decimal separator
            // is not '.', IndexOf below finds none and the fraction is written as "0", so 12.5
            // gives "12.0".
            string text_dop = number.ToString();

            // A one-character text_dop such as "5" gets a "0" here and another at the next check,
            // giving "05.00". A whole number like 12 gives "12.0".
            if (text_dop.Length == 1)
            {
                result += "0";
            }

            int i = text_dop.IndexOf('.');

            if ((i == -1) || (i == (text_dop.Length - 1)))
            {
                result += "0";
                return result;
            }

            // For 12.5, text_dop becomes "5" and def is reset to 0.
            if (def == 1)
            {
                text_dop = text_dop.Remove(0, i + 1);
                def = 0;
            }


            // firstChar holds the character code, for example 53 for '5'. Comparing it with def
            // (0) does not match a digit, so the fraction text is appended and 12.5 gives "12.5".
            float firstChar = text_dop.ToCharArray()[0];

            if (def == firstChar)
            {
                result += "0";
            }
            else
            {
                result += text_dop;
            }

            return result;

        }


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised only from the setters, and only when the stored value really changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Создает событие PropertyChanged для указанного свойства
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }


}
