/*
 * Lets the user browse archived readings by hourly, daily or monthly slice (the RazrezPicker
 * index), step through them by month, day or hour, and show each loaded record as grouped list
 * rows. Changing the slice sets the allowed range from the start and end record times in
 * AppShell.StatusTable, moves to the newest record and requests it through
 * AppShell.dataManager.ReadArxivData. SetArxivDateTime is the shared cursor that every picker and
 * button handler updates before a read. ShowArxivPokazaniyaData, public and static-registered via
 * AppShell.arxivPageShow, builds the rows from AppShell.ReadArxivPokazaniyaTable and re-enables
 * the step buttons that each step disabled.
 */
using Acr.UserDialogs;
using CyveRel.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArxivPageShow : ContentPage
    {
        /// <summary>
        /// Rows passed to ShowPokazaniyaTable for the current slice, then grouped by GroupName into
        /// ArxivPokazaniyaGroups.
        /// </summary>
        public List<PokazaniyaListViewModel> ArxivPokazaniyaData { get; set; }
        public ObservableCollection<PokazaniyaListViewModel.Grouping<string, PokazaniyaListViewModel>> ArxivPokazaniyaGroups { get; set; }

        /// <summary>
        /// Makes PodSystemPicker_SelectedIndexChanged skip its first event after construction;
        /// later changes redraw the table.
        /// </summary>
        private bool IsFirstLoadArxiv = true;
        /// <summary>
        /// True between the time picker gaining focus and a change being acted on, so
        /// OnTimePicker_Unfocused reads only once per picker session.
        /// </summary>
        private bool IsTimePickerInAction = false;
        private bool IsDatePickerInAction = false;

        /// <summary>
        /// Time shown when the time picker last gained focus or was last applied; a different
        /// current value means the user chose a new hour.
        /// </summary>
        private TimeSpan TimePicker_StartValue;
        private DateTime DatePicker_StartValue;

        /// <summary>
        /// Requested record time, always on a whole hour. While its year is 2100 (set while the
        /// slice is reconfigured), OnDatePicker_DateSelected ignores date events.
        /// </summary>
        private DateTime SetArxivDateTime;
        /// <summary>
        /// Earliest and latest record times for the current slice; every step button checks against
        /// these before moving SetArxivDateTime.
        /// </summary>
        private DateTime MinimumArxivDateTime;
        private DateTime MaximumArxivDateTime;

        public ArxivPageShow()
        {
            InitializeComponent();
            Title = "Архив";
            // Registers this page on AppShell so shared code can call its public methods, such as
            // ShowArxivPokazaniyaData.
            AppShell.arxivPageShow = this;
            ArxivListView.BindingContext = new PokazaniyaListViewModel();
            ArxivPokazaniyaData = new List<PokazaniyaListViewModel>();
            ShowPodSystemSonPicker();
            RazrezPicker.Items.Add("Часовые");
            RazrezPicker.Items.Add("Суточные");
            RazrezPicker.Items.Add("Месячные");
            if (RazrezPicker.Items.Count != 0)
            {
                // Setting the index raises RazrezPicker_SelectedIndexChanged, which sets the date
                // range for the first slice and requests its newest record.
                RazrezPicker.SelectedIndex = 0;
            }           
        }

        public void ShowPodSystemSonPicker()
        {
            AppShell.pokazaniyaFunctions.PriparePokazViewFromConfigurationString(PodSystemPicker);
        }

        private void PodSystemPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The first subsystem change only clears the flag; later ones redraw from the data
            // already read, without a new device read.
            if (IsFirstLoadArxiv)
            {
                IsFirstLoadArxiv = false;
            }
            else
            {
                ShowArxivPokazaniyaData();
            }
        }

        private void RazrezPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Widening the range first lets the new minimum and maximum be set in any order
            // without clashing with a previous slice's range. The 2100 year put into
            // SetArxivDateTime marks the reconfiguration so date events raised by these
            // assignments are not turned into reads.
            OnDatePicker.MaximumDate = new DateTime(2100, 12, 31);
            OnDatePicker.MinimumDate = new DateTime(1900, 1, 1);
            SetArxivDateTime = OnDatePicker.MaximumDate;
            OnDatePicker.Date = OnDatePicker.MaximumDate;
            switch (RazrezPicker.SelectedIndex)
            {
                case AppShell.ChasovueRow:     //Часовые
                    DayPlusButton.IsVisible = true;
                    HourPlusButton.IsVisible = true;
                    DayMinusButton.IsVisible = true;
                    HourMinusButton.IsVisible = true;
                    OnTimePicker.IsVisible = true;
                    try
                    {
                        // StatusTable years are offsets from 2000 and minutes are dropped, e.g.
                        // Year 23, Month 5, Day 14, Hour 7 gives 14.05.2023 07:00.
                        MaximumArxivDateTime = new DateTime(2000 + AppShell.StatusTable.EndChasovueMagazinZapDateTime.Year,
                                                            AppShell.StatusTable.EndChasovueMagazinZapDateTime.Month,
                                                            AppShell.StatusTable.EndChasovueMagazinZapDateTime.Day,
                                                            AppShell.StatusTable.EndChasovueMagazinZapDateTime.Hour, 0, 0);
                        OnDatePicker.MaximumDate = MaximumArxivDateTime;
                        MinimumArxivDateTime = new DateTime(2000 + AppShell.StatusTable.StartChasovueMagazinZapDateTime.Year,
                                                            AppShell.StatusTable.StartChasovueMagazinZapDateTime.Month,
                                                            AppShell.StatusTable.StartChasovueMagazinZapDateTime.Day,
                                                            AppShell.StatusTable.StartChasovueMagazinZapDateTime.Hour, 0, 0);
                        OnDatePicker.MinimumDate = MinimumArxivDateTime;
                    }
                    catch
                    {
                        // If the stored end or start time cannot form a valid DateTime, both
                        // bounds fall back to the current hour, e.g. 14:37 gives 14:00 for both,
                        // so the range is empty and the label below reports no records.
                        MaximumArxivDateTime = new DateTime(DateTime.Now.Year,
                                                            DateTime.Now.Month,
                                                            DateTime.Now.Day,
                                                            DateTime.Now.Hour, 0, 0);
                        OnDatePicker.MaximumDate = MaximumArxivDateTime;
                        MinimumArxivDateTime = new DateTime(DateTime.Now.Year,
                                                            DateTime.Now.Month,
                                                            DateTime.Now.Day,
                                                            DateTime.Now.Hour, 0, 0);
                        OnDatePicker.MinimumDate = MinimumArxivDateTime;
                    }
                    // The cursor starts at the newest hourly record, with the time picker showing
                    // its hour.
                    OnTimePicker.Time = new TimeSpan(MaximumArxivDateTime.Hour, 0, 0);
                    SetArxivDateTime = MaximumArxivDateTime;
                    OnDatePicker.Date = SetArxivDateTime;
                    break;
                case AppShell.SytochnueRow:     //Суточные
                    DayPlusButton.IsVisible = true;
                    HourPlusButton.IsVisible = false;
                    DayMinusButton.IsVisible = true;
                    HourMinusButton.IsVisible = false;
                    OnTimePicker.IsVisible = true;
                    try
                    {
                        // Daily bounds keep only the date, at midnight.
                        MaximumArxivDateTime = new DateTime(2000 + AppShell.StatusTable.EndSytochnueMagazinZapDateTime.Year,
                                                            AppShell.StatusTable.EndSytochnueMagazinZapDateTime.Month,
                                                            AppShell.StatusTable.EndSytochnueMagazinZapDateTime.Day,
                                                            0, 0, 0);
                        OnDatePicker.MaximumDate = MaximumArxivDateTime;
                        MinimumArxivDateTime = new DateTime(2000 + AppShell.StatusTable.StartSytochnueMagazinZapDateTime.Year,
                                                            AppShell.StatusTable.StartSytochnueMagazinZapDateTime.Month,
                                                            AppShell.StatusTable.StartSytochnueMagazinZapDateTime.Day,
                                                            0, 0, 0);
                        OnDatePicker.MinimumDate = MinimumArxivDateTime;
                    }
                    catch
                    {
                        // Fallback as in the hourly case: equal bounds at today's midnight mark
                        // the slice as having no records.
                        MaximumArxivDateTime = new DateTime(DateTime.Now.Year,
                                                            DateTime.Now.Month,
                                                            DateTime.Now.Day,
                                                            0, 0, 0);
                        OnDatePicker.MaximumDate = MaximumArxivDateTime;
                        MinimumArxivDateTime = new DateTime(DateTime.Now.Year,
                                                            DateTime.Now.Month,
                                                            DateTime.Now.Day,
                                                            0, 0, 0);
                        OnDatePicker.MinimumDate = MinimumArxivDateTime;
                    }
                    OnTimePicker.Time = new TimeSpan(0, 0, 0);
                    SetArxivDateTime = MaximumArxivDateTime;
                    OnDatePicker.Date = SetArxivDateTime;
                    break;
                case AppShell.MesyachnueRow:     //Месячные
                    DayPlusButton.IsVisible = false;
                    HourPlusButton.IsVisible = false;
                    DayMinusButton.IsVisible = false;
                    HourMinusButton.IsVisible = false;
                    OnTimePicker.IsVisible = true;
                    try
                    {
                        // Both monthly bounds are pinned to the first of their month, so month
                        // steps from the maximum reach the earliest month.
                        MaximumArxivDateTime = new DateTime(2000 + AppShell.StatusTable.EndMesyachnueMagazinZapDateTime.Year,
                                                            AppShell.StatusTable.EndMesyachnueMagazinZapDateTime.Month,
                                                            1, 0, 0, 0);
                        OnDatePicker.MaximumDate = MaximumArxivDateTime;
                        MinimumArxivDateTime = new DateTime(2000 + AppShell.StatusTable.StartMesyachnueMagazinZapDateTime.Year,
                                                            AppShell.StatusTable.StartMesyachnueMagazinZapDateTime.Month,
                                                            1, 0, 0, 0);
                        OnDatePicker.MinimumDate = MinimumArxivDateTime;
                    }
                    catch
                    {
                        // Fallback to the first of the current month for both bounds, again
                        // leaving an empty range.
                        MaximumArxivDateTime = new DateTime(DateTime.Now.Year,
                                                            DateTime.Now.Month,
                                                            1, 0, 0, 0);
                        OnDatePicker.MaximumDate = MaximumArxivDateTime;
                        MinimumArxivDateTime = new DateTime(DateTime.Now.Year,
                                                            DateTime.Now.Month,
                                                            1, 0, 0, 0);
                        OnDatePicker.MinimumDate = MinimumArxivDateTime;
                    }
                    OnTimePicker.Time = new TimeSpan(0, 0, 0);
                    SetArxivDateTime = MaximumArxivDateTime;
                    OnDatePicker.Date = SetArxivDateTime;
                    break;
            }
            // Equal bounds mean either a single record or the fallback above; both show the
            // no-records message.
            if (MinimumArxivDateTime == MaximumArxivDateTime)
            {
                PeriodLabel.Text = "Нет архивных записей по выбранному разрезу";
            }
            else
            {
                // Example: bounds 07:00 14.05.2023 and 10:00 20.05.2023 give "Период с 07ч
                // 14.05.2023 по 10ч 20.05.2023".
                PeriodLabel.Text = "Период с " + MinimumArxivDateTime.ToString("HHч dd.MM.yyyy") + " по " + MaximumArxivDateTime.ToString("HHч dd.MM.yyyy");
            }
            // Requests the newest record of the slice just set up.
            ReadArxivPokazaniyaData();
        }

        /// <summary>
        /// Converts SetArxivDateTime into the device date layout: year as an offset from 2000 in a
        /// byte (2023 becomes 23), hour kept, minute and second zero. The byte casts give correct
        /// values only for years 2000 to 2255. The request carries the slice index, so it must
        /// match the RazrezPicker entries.
        /// </summary>
        public void ReadArxivPokazaniyaData()
        {
            Structures.datetime wishDate = new Structures.datetime();
            wishDate.Year = (byte)(SetArxivDateTime.Year - 2000);
            wishDate.Month = (byte)(SetArxivDateTime.Month);
            wishDate.Day = (byte)(SetArxivDateTime.Day);
            wishDate.Hour = (byte)(SetArxivDateTime.Hour);
            wishDate.Minute = 0;
            wishDate.Second = 0;
            AppShell.dataManager.ReadArxivData(RazrezPicker.SelectedIndex, wishDate);
        }

        private void MounthPlusButton_Clicked(object sender, EventArgs e)
        {
            // Steps only when the new month is within range. AddMonths clamps the day, e.g. 31.01
            // plus one month gives 28.02 in a non-leap year.
            if (MaximumArxivDateTime >= SetArxivDateTime.AddMonths(1))
            {
                // The button stays disabled until ShowArxivPokazaniyaData re-enables all step
                // buttons, so repeated clicks cannot stack requests before the result is shown.
                MounthPlusButton.IsEnabled = false;
                SetArxivDateTime = SetArxivDateTime.AddMonths(1);
                IsDatePickerInAction = true;
                // The date always changes here, so DateSelected fires and
                // OnDatePicker_DateSelected performs the read, keeping the hour of
                // SetArxivDateTime.
                OnDatePicker.Date = SetArxivDateTime;
            }
        }

        private void MounthMinusButton_Clicked(object sender, EventArgs e)
        {
            // Same as the forward month step, bounded by MinimumArxivDateTime.
            if (MinimumArxivDateTime <= SetArxivDateTime.AddMonths(-1))
            {
                MounthMinusButton.IsEnabled = false;
                SetArxivDateTime = SetArxivDateTime.AddMonths(-1);
                IsDatePickerInAction = true;
                OnDatePicker.Date = SetArxivDateTime;
            }
        }

        private void DayPlusButton_Clicked(object sender, EventArgs e)
        {
            // Day steps keep the hour, e.g. 14.05 07:00 plus one day gives 15.05 07:00; the read
            // happens through OnDatePicker_DateSelected.
            if (MaximumArxivDateTime >= SetArxivDateTime.AddDays(1))
            {
                DayPlusButton.IsEnabled = false;
                SetArxivDateTime = SetArxivDateTime.AddDays(1);
                IsDatePickerInAction = true;
                OnDatePicker.Date = SetArxivDateTime;
            }
        }

        private void DayMinusButton_Clicked(object sender, EventArgs e)
        {
            // Mirror of the forward day step against the minimum bound.
            if (MinimumArxivDateTime <= SetArxivDateTime.AddDays(-1))
            {
                DayMinusButton.IsEnabled = false;
                SetArxivDateTime = SetArxivDateTime.AddDays(-1);
                IsDatePickerInAction = true;
                OnDatePicker.Date = SetArxivDateTime;
            }
        }

        private void HourPlusButton_Clicked(object sender, EventArgs e)
        {
            // Hour steps can cross midnight, e.g. 23:00 on 14.05 plus one hour gives 00:00 on
            // 15.05, and the time picker then shows 00:00.
            if (MaximumArxivDateTime >= SetArxivDateTime.AddHours(1))
            {
                HourPlusButton.IsEnabled = false;
                SetArxivDateTime = SetArxivDateTime.AddHours(1);
                IsDatePickerInAction = true;
                OnTimePicker.Time = new TimeSpan(SetArxivDateTime.Hour, 0, 0);
                // With the date unchanged, setting the picker date raises no DateSelected event,
                // so the read is requested here; otherwise the date change triggers the read.
                if (OnDatePicker.Date == SetArxivDateTime.Date)
                {
                    ReadArxivPokazaniyaData();
                }
                else
                {
                    OnDatePicker.Date = SetArxivDateTime;
                }
            }
        }

        private void HourMinusButton_Clicked(object sender, EventArgs e)
        {
            // Mirror of the forward hour step: going back from 00:00 moves to 23:00 of the
            // previous day and reads through the date picker.
            if (MinimumArxivDateTime <= SetArxivDateTime.AddHours(-1))
            {
                HourMinusButton.IsEnabled = false;
                SetArxivDateTime = SetArxivDateTime.AddHours(-1);
                IsDatePickerInAction = true;
                OnTimePicker.Time = new TimeSpan(SetArxivDateTime.Hour, 0, 0);
                if (OnDatePicker.Date == SetArxivDateTime.Date)
                {
                    ReadArxivPokazaniyaData();
                }
                else
                {
                    OnDatePicker.Date = SetArxivDateTime;
                }
            }
        }

        public void ShowArxivPokazaniyaData()
        {
            // Each slice passes its own column and unit sets to the same table builder; the
            // subsystem index picks which subsystem's values are shown.
            switch (RazrezPicker.SelectedIndex)
            {
                case AppShell.ChasovueRow:
                    AppShell.pokazaniyaFunctions.ShowPokazaniyaTable(ArxivPokazaniyaData, PodSystemPicker.SelectedIndex, AppShell.ReadArxivPokazaniyaTable,
                                                   AppShell.pokazaniyaFunctions.RazdelitelForShowPokaz,
                                                   AppShell.pokazaniyaFunctions.ChasovueTemperatura, AppShell.pokazaniyaFunctions.ChasovueDavlenie,
                                                   AppShell.pokazaniyaFunctions.ChasovueObemnui_rasxod,
                                                   AppShell.pokazaniyaFunctions.ChasovueMassovui_rasxod, AppShell.pokazaniyaFunctions.ChasovueEnergi,
                                                     AppShell.pokazaniyaFunctions.ChasovueObemnui_rasxod_ed,
                                                     AppShell.pokazaniyaFunctions.ChasovueMassovui_rasxod_ed, AppShell.pokazaniyaFunctions.ChasovueEnergi_ed);
                    break;
                case AppShell.SytochnueRow:
                    AppShell.pokazaniyaFunctions.ShowPokazaniyaTable(ArxivPokazaniyaData, PodSystemPicker.SelectedIndex, AppShell.ReadArxivPokazaniyaTable,
                                                   AppShell.pokazaniyaFunctions.RazdelitelForShowPokaz,
                                                   AppShell.pokazaniyaFunctions.SytochnueTemperatura, AppShell.pokazaniyaFunctions.SytochnueDavlenie,
                                                   AppShell.pokazaniyaFunctions.SytochnueObemnui_rasxod,
                                                   AppShell.pokazaniyaFunctions.SytochnueMassovui_rasxod, AppShell.pokazaniyaFunctions.SytochnueEnergi,
                                                     AppShell.pokazaniyaFunctions.SytochnueObemnui_rasxod_ed, AppShell.pokazaniyaFunctions.SytochnueMassovui_rasxod_ed,
                                                     AppShell.pokazaniyaFunctions.SytochnueEnergi_ed);
                    break;
                case AppShell.MesyachnueRow:
                    AppShell.pokazaniyaFunctions.ShowPokazaniyaTable(ArxivPokazaniyaData, PodSystemPicker.SelectedIndex, AppShell.ReadArxivPokazaniyaTable,
                                                   AppShell.pokazaniyaFunctions.RazdelitelForShowPokaz,
                                                   AppShell.pokazaniyaFunctions.MesyachnueTemperatura, AppShell.pokazaniyaFunctions.MesyachnueDavlenie,
                                                   AppShell.pokazaniyaFunctions.MesyachnueObemnui_rasxod,
                                                   AppShell.pokazaniyaFunctions.MesyachnueMassovui_rasxod, AppShell.pokazaniyaFunctions.MesyachnueEnergi,
                                                     AppShell.pokazaniyaFunctions.MesyachnueObemnui_rasxod_ed, AppShell.pokazaniyaFunctions.MesyachnueMassovui_rasxod_ed,
                                                     AppShell.pokazaniyaFunctions.MesyachnueEnergi_ed);
                    break;
            }
            // Grouping and list updates touch the UI, so they run on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Groups keep the order in which their first row appears in ArxivPokazaniyaData.
                var sorted = from p in ArxivPokazaniyaData
                             group p by p.GroupName into g
                             select new PokazaniyaListViewModel.Grouping<string, PokazaniyaListViewModel>(g.Key, g);
                ArxivPokazaniyaGroups = new ObservableCollection<PokazaniyaListViewModel.Grouping<string, PokazaniyaListViewModel>>(sorted);
                for (int i = 0; i < ArxivPokazaniyaGroups.Count; i++)
                {
                    // The group with this name is moved to the end by appending it and then
                    // removing its earlier position; as group names are unique after grouping,
                    // only that group moves.
                    if (ArxivPokazaniyaGroups[i].GroupName == "Нештатные ситуации")
                    {
                        ArxivPokazaniyaGroups.Insert(ArxivPokazaniyaGroups.Count, ArxivPokazaniyaGroups[i]);
                        ArxivPokazaniyaGroups.RemoveAt(i);
                    }
                }
                // A new collection is assigned each time instead of editing the bound one.
                ArxivListView.ItemsSource = ArxivPokazaniyaGroups;
                // Re-enables every step button disabled by a step handler, whichever of them was
                // pressed.
                MounthPlusButton.IsEnabled = true;
                MounthMinusButton.IsEnabled = true;
                DayPlusButton.IsEnabled = true;
                DayMinusButton.IsEnabled = true;
                HourPlusButton.IsEnabled = true;
                HourMinusButton.IsEnabled = true;
            });
        }

        private void OnDatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private void OnDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Ignores date events raised while the slice is reconfigured. Otherwise takes the
            // chosen date and keeps the current hour, e.g. picking 20.05 with the cursor at 14.05
            // 07:00 requests 20.05 07:00.
            if (SetArxivDateTime.Year!=2100)
            {
                SetArxivDateTime = new DateTime(OnDatePicker.Date.Year, OnDatePicker.Date.Month, OnDatePicker.Date.Day, SetArxivDateTime.Hour, 0, 0);
                ReadArxivPokazaniyaData();
            }
        }

        private void OnDatePicker_Focused(object sender, FocusEventArgs e)
        {
        }

        private void OnDatePicker_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private void OnTimePicker_Focused(object sender, FocusEventArgs e)
        {
            // A time changed since the last focus sets the hour of SetArxivDateTime and requests
            // that record.
            if (TimePicker_StartValue!=OnTimePicker.Time)
            {
                // Clearing the flag before the read keeps OnTimePicker_Unfocused from reading the
                // same change again.
                IsTimePickerInAction = false;
                // Only the hour of the picked time is used; 09:30 becomes 09:00.
                SetArxivDateTime = new DateTime(SetArxivDateTime.Year, SetArxivDateTime.Month, SetArxivDateTime.Day, OnTimePicker.Time.Hours, 0, 0);
                ReadArxivPokazaniyaData();
            }
            // Remembers the value shown now; the hour chosen in the open picker is acted on when
            // it closes.
            TimePicker_StartValue = OnTimePicker.Time;
            IsTimePickerInAction = true;
        }

        private void OnTimePicker_Unfocused(object sender, FocusEventArgs e)
        {
            // Acts only on a session begun by OnTimePicker_Focused and only when the hour differs
            // from the value remembered there.
            if ((IsTimePickerInAction) && (TimePicker_StartValue != OnTimePicker.Time))
            {
                IsTimePickerInAction = false;
                // Storing the applied value stops the next focus event from treating this change
                // as new and reading again.
                TimePicker_StartValue = OnTimePicker.Time;
                SetArxivDateTime = new DateTime(SetArxivDateTime.Year, SetArxivDateTime.Month, SetArxivDateTime.Day, OnTimePicker.Time.Hours, 0, 0);
                ReadArxivPokazaniyaData();
            }
        }
    }
}
