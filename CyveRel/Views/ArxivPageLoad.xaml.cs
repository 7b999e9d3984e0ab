/*
 * Lets the user pick a period and any of four archive kinds (hourly, daily, monthly, summary),
 * reads the matching records from the device one at a time, writes them as CSV files per subsystem
 * and zips them into Downloads. The constructor publishes the page on AppShell and fills the
 * period pickers and the info list from AppShell.StatusTable through ShowInfoArxivData. On the
 * load button, LoadArxivButton_Clicked calls AsyncReadArxiv for each checked kind. Each request
 * goes out through AppShell.dataManager, and its reply comes back through LoadArxivData, which
 * hands the data over in shared fields and raises IsReceiveArxivAnswer. The collected lists are
 * turned into DataTables by the two save methods and exported, then the folder is zipped and
 * offered to the share sheet. PeriodDate_PropertyChanged enables the load button only for a usable
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using CyveRel.ViewModels;
using Acr.UserDialogs;
using Xamarin.Forms;
using CymeZo;
using Xamarin.Essentials;


namespace CyveRel.Views
{
    public partial class ArxivPageLoad : ContentPage
    {
        /// <summary>
        /// Converter whose ByteToStructura is called with the raw answer bytes and the current
        /// AppShell record; its result is cast to the record type being read.
        /// </summary>
        private Converts CONVERTS = new Converts();
        /// <summary>
        /// Rows of the info list; ShowInfoArxivData clears and refills it, and
        /// ShowItemsOnInfoListFromInfoData groups it for display.
        /// </summary>
        public List<InfoListItemViewModel> InfoData { get; set; }
        /// <summary>
        /// Grouped view of InfoData, replaced by a new collection on each
        /// ShowItemsOnInfoListFromInfoData call and set as the list view's ItemsSource.
        /// </summary>
        public ObservableCollection<InfoListItemViewModel.Grouping<string, InfoListItemViewModel>> InfoGroups { get; set; }

        /// <summary>
        /// Set by LoadArxivData on an answer and cleared by AsyncReadArxiv after waiting. Together
        /// they pair one request with one answer. Volatile: it is set on the receive thread and
        /// read in the wait loop.
        /// </summary>
        volatile bool IsReceiveArxivAnswer = false;
        /// <summary>How long a read waits for the device's answer, in milliseconds.</summary>
        const int ArxivAnswerTimeout = 5000;
        /// <summary>
        /// Last answer handed over by LoadArxivData; the fields are meaningful only after
        /// IsReceiveArxivAnswer was seen true, and the next answer overwrites them.
        /// </summary>
        ushort ReceiveArxiv_Command;
        /// <summary>
        /// Raw record bytes that AsyncReadArxiv converts into the table type it was asked for.
        /// </summary>
        byte[] ReceiveArxiv_Data;
        /// <summary>
        /// Answer status that AsyncReadArxiv compares with AppShell.OptionsCommand.OK to tell a
        /// record from the end of the archive.
        /// </summary>
        byte ReceiveArxiv_Option1;

        /// <summary>
        /// Records collected per archive kind. LoadArxivButton_Clicked clears them at the start of
        /// each load and AsyncReadArxiv appends in the order the device sends them; a record's
        /// index plus one becomes its Номер in the CSV.
        /// </summary>
        public List<Structures.PokazaniyaTable> ChasovueArxiv = new List<Structures.PokazaniyaTable>();
        public List<Structures.PokazaniyaTable> SytochnueArxiv = new List<Structures.PokazaniyaTable>();
        public List<Structures.PokazaniyaTable> MesyachnueArxiv = new List<Structures.PokazaniyaTable>();
        public List<Structures.SummarnueTable> SummarnueArxiv = new List<Structures.SummarnueTable>();

        /// <summary>
        /// Created in code, not taken from the layout. Its Items are the subsystem names: each save
        /// method writes one CSV per item, using the item text as the file name prefix and the item
        /// index as the subsystem number.
        /// </summary>
        Picker PodSystemPicker = new Picker();

        public ArxivPageLoad()
        {
            InitializeComponent();
            Title = "Архив";
            // Publishes this instance through AppShell before the next call, which already reaches
            // the page through that reference.
            AppShell.arxivPageLoad = this;
            
            InfoArxivListView.BindingContext = new InfoListItemViewModel();
            InfoData = new List<InfoListItemViewModel>();
            // Fills the info list and sets the ranges and defaults of the period pickers from
            // AppShell.StatusTable, on the main thread.
            AppShell.arxivPageLoad.ShowInfoArxivData();

            // Fills PodSystemPicker; the save methods loop over its Items, so with no items no CSV
            // file is written.
            AppShell.pokazaniyaFunctions.PriparePokazViewFromConfigurationString(PodSystemPicker);
        }

        /// <summary>
        /// Асинхронное чтение запроса архива
        /// </summary>
        /// <param name="ArxivNum">номер архива</param>
        /// <param name="ParamReadArxiv">параметр запроса архива</param>
        private async Task<bool> AsyncReadArxiv(int ArxivNum, byte ParamReadArxiv, Structures.datetime ArxivDateTime, object ListArxiv, Type StructuresTypeOfObject)
        {
            // Sends the request only; the answer does not come back from this call but arrives
            // later through LoadArxivData.
            AppShell.dataManager.ReadArxivData(ArxivNum, ParamReadArxiv, ArxivDateTime);

            // Wait here until LoadArxivData raises IsReceiveArxivAnswer from the receive path. The
            // request has already gone out on the line above, so an answer can only come after
            // this point. No answer within ArxivAnswerTimeout fails the read.
            if (!await Task.Run(() => SpinWait.SpinUntil(() => IsReceiveArxivAnswer, ArxivAnswerTimeout)))
            {
                // Timeout with no answer: the caller treats false as a database error and stops
                // the whole load.
                return false;
            }
            IsReceiveArxivAnswer = false;
            // Option1 OK means the device returned a record. Any other value is taken as the end
            // of the archive, which still counts as success.
            if (ReceiveArxiv_Option1 == (byte)AppShell.OptionsCommand.OK)//то данные есть
            {
                // One step per record received, which matches the per-record estimate made in
                // LoadArxivButton_Clicked.
                AppShell.ProgressBarIncrement();
                // Upper bound of the period, rebuilt from the pickers on every call and cut to the
                // whole hour, so the minutes of the end time play no part.
                DateTime EndDateTime = new System.DateTime(EndPeriodDate_Picker.Date.Year,
                EndPeriodDate_Picker.Date.Month,
                EndPeriodDate_Picker.Date.Day,
                EndPeriodTime_Picker.Time.Hours, 0, 0);
                // Any type other than PokazaniyaTable takes the summary branch, and ListArxiv must
                // be a List of the matching record type, since the as-cast yields null for
                // anything else.
                if (StructuresTypeOfObject == typeof(Structures.PokazaniyaTable))
                {
                    // The converted record is stored back into the shared AppShell field and then
                    // read into a local, which is what gets added to the list.
                    AppShell.ReadArxivPokazaniyaTable = (Structures.PokazaniyaTable)CONVERTS.ByteToStructura(ReceiveArxiv_Data, AppShell.ReadArxivPokazaniyaTable);

                    Structures.PokazaniyaTable PokazaniyaTable = AppShell.ReadArxivPokazaniyaTable;

                    DateTime ArxivTime;
                    // The device keeps the year as an offset from 2000, so 24 becomes 2024;
                    // minutes and seconds are dropped, so records compare with the end by hour
                    // only.
                    try
                    {
                        ArxivTime = new System.DateTime(PokazaniyaTable.date_time.Year + 2000,
                        PokazaniyaTable.date_time.Month,
                        PokazaniyaTable.date_time.Day,
                        PokazaniyaTable.date_time.Hour, 0, 0);
                    }
                    catch
                    {
                        // A month, day or hour out of range makes the DateTime constructor throw;
                        // the read then fails as a whole, while the records already added stay in
                        // the list.
                        return false;//ошибка в формировании даты архива, дата не корректна
                    }


                    // Example: with the end at 12 h, a record at 12 h is added and the read goes
                    // on, and the first record at 13 h is discarded and ends the read with
                    // success.
                    if (ArxivTime <= EndDateTime)//добавляем временную строку в общий список, если интервал актуален
                    {
                        (ListArxiv as List<Structures.PokazaniyaTable>).Add(PokazaniyaTable);
                        // MoreNotEqual asks for the record after the given date, so each record's own
                        // time drives the next request. The method calls itself once per record
                        // and awaits each call.
                        return await AsyncReadArxiv(ArxivNum, DataManager.MoreNotEqual, PokazaniyaTable.date_time, ListArxiv, StructuresTypeOfObject);//следующий запрос архива с указанием даты
                    }
                    else
                    {
                        return true;//это последняя строка с архивом, удовлетворяющим интервалу
                    }
                }
                else
                {
                    // Summary records go through the same conversion, date check and chaining,
                    // using SummarnueTable and its AppShell field.
                    AppShell.ReadArxivSummarnueTable = (Structures.SummarnueTable)CONVERTS.ByteToStructura(ReceiveArxiv_Data, AppShell.ReadArxivSummarnueTable);

                    Structures.SummarnueTable SummarnueTable = AppShell.ReadArxivSummarnueTable;

                    DateTime ArxivTime;
                    // Same year offset and hour truncation as for the readings tables; an invalid
                    // date fails the read.
                    try
                    {
                        ArxivTime = new System.DateTime(SummarnueTable.date_time.Year + 2000,
                        SummarnueTable.date_time.Month,
                        SummarnueTable.date_time.Day,
                        SummarnueTable.date_time.Hour, 0, 0);
                    }
                    catch
                    {
                        return false;//ошибка в формировании даты архива, дата не корректна
                    }


                    if (ArxivTime <= EndDateTime)//добавляем временную строку в общий список, если интервал актуален
                    {
                        (ListArxiv as List<Structures.SummarnueTable>).Add(SummarnueTable);
                        // Same chaining as for the readings tables: MoreNotEqual with this record's
                        // date fetches the next summary record.
                        return await AsyncReadArxiv(ArxivNum, DataManager.MoreNotEqual, SummarnueTable.date_time, ListArxiv, StructuresTypeOfObject);//следующий запрос архива с указанием даты
                    }
                    else
                    {
                        return true;//это последняя строка с архивом, удовлетворяющим интервалу
                    }
                }
            }
            else return true;//нет данных - конец запрошенного архива
        }



        /// <summary>
        /// Runs the whole export: clear the lists, create a timestamped folder, read and save each
        /// checked kind in the fixed order hourly, daily, monthly, summary, zip the folder into
        /// Downloads and open the share sheet. A failed step shows an alert, closes the progress
        /// bar and returns, leaving the CSV files written so far in the folder without a zip.
        /// </summary>
        private async void LoadArxivButton_Clicked(object sender, EventArgs e)
        {
            // Cleared so that a second load does not append to the records of the previous one.
            ChasovueArxiv.Clear();
            SytochnueArxiv.Clear();
            MesyachnueArxiv.Clear();
            SummarnueArxiv.Clear();

            // Folder name from the serial number plus the current time in the order seconds,
            // minutes, hours, day, month, year, so loads started in different seconds get
            // different folders.
            string ArxivFolderName = "ArxivFolder_#" + AppShell.LoadTable.Serial_number.ToString() + "_" + DateTime.Now.ToString("ssmmHHddMMyyyy");
            // A failure to create the folder is swallowed here; it then shows up only if a later
            // write of a CSV file fails.
            try { Directory.CreateDirectory(AppShell.ApplicationPath + "//" + ArxivFolderName); } catch { }

            //Расчет количества операций для прогресс-бара
            int Operations = 0;
            DateTime StartDateTime = new System.DateTime(StartPeriodDate_Picker.Date.Year,
            StartPeriodDate_Picker.Date.Month,
            StartPeriodDate_Picker.Date.Day,
            StartPeriodTime_Picker.Time.Hours, 0, 0);
            DateTime EndDateTime = new System.DateTime(EndPeriodDate_Picker.Date.Year,
            EndPeriodDate_Picker.Date.Month,
            EndPeriodDate_Picker.Date.Day,
            EndPeriodTime_Picker.Time.Hours, 0, 0);
            // Estimated record count for the progress bar from the period length per checked kind.
            // Example: a 60-hour span with hourly and daily checked gives 60 + 2 = 62, as 2.5 days
            // truncate to 2; the monthly term is TotalDays / 30, so it adds 0 for any span under
            // 30 days.
            if (Chasovue_CheckBox.IsChecked) Operations += (int)(EndDateTime - StartDateTime).TotalHours;
            if (Sytochnue_CheckBox.IsChecked) Operations += (int)(EndDateTime - StartDateTime).TotalDays;
            if (Mesyachnue_CheckBox.IsChecked) Operations += (int)((EndDateTime - StartDateTime).TotalDays / 30);
            if (Summarnue_CheckBox.IsChecked) Operations += (int)(EndDateTime - StartDateTime).TotalDays;

            // Opens the progress dialog that the AppShell progress helpers update; each early
            // return below first calls ProgressBarShowPercent(100) to close it out.
            AppShell.ProgressBarForLoadData = AppShell.userDialogs.Progress("Загрузка архива", null, null, true, null);
            // Passes the share of 100 percent for one record; AsyncReadArxiv advances the bar by
            // that share once per record read.
            AppShell.ProgressBarClearAndSetDivides(100d / Operations);

            // Start point for the first request of each kind. The year is stored as an offset from
            // 2000, matching the +2000 applied when records are read back, and minutes and seconds
            // are zeroed.
            Structures.datetime arxivDateTime = new Structures.datetime();
            arxivDateTime.Year = (byte)(StartPeriodDate_Picker.Date.Year - 2000);
            arxivDateTime.Month = (byte)(StartPeriodDate_Picker.Date.Month);
            arxivDateTime.Day = (byte)(StartPeriodDate_Picker.Date.Day);
            arxivDateTime.Minute = 0;
            arxivDateTime.Second = 0;
            if (Chasovue_CheckBox.IsChecked)
            {
                // Hour is set only in this branch, so the daily, monthly and summary requests use
                // whatever Hour arxivDateTime holds when the hourly archive is not checked.
                arxivDateTime.Hour = (byte)StartPeriodTime_Picker.Time.Hours; //устанавливает дату запрашиваемого архива

                // MoreOrEqual is the first request, made by the start date.
                if (!await AsyncReadArxiv(AppShell.ChasovueRow, DataManager.MoreOrEqual, arxivDateTime, ChasovueArxiv, typeof(Structures.PokazaniyaTable)))
                {
                    AppShell.userDialogs.Alert("Ошибка в базе данных. Часовые данные не корректны", "Ошибка", "Ок");
                    AppShell.ProgressBarShowPercent(100); //завершение
                    return;
                }

                // The third argument is appended to each file name after the subsystem prefix and
                // states kind and period; the arrays and unit strings select the hourly field
                // names and units passed on to ShowPokazaniyaTable.
                if (!SavePokazaniyaTableOnFile(ChasovueArxiv, AppShell.ApplicationPath + "//" + ArxivFolderName, ". Часовой архив с " +
                    StartPeriodDate_Picker.Date.ToString("dd.MM.yyyy") + " " + StartPeriodTime_Picker.Time.Hours.ToString() + "ч" + " по " +
                    EndPeriodDate_Picker.Date.ToString("dd.MM.yyyy") + " " + EndPeriodTime_Picker.Time.Hours.ToString() + "ч",
                    AppShell.pokazaniyaFunctions.ChasovueTemperatura, AppShell.pokazaniyaFunctions.ChasovueDavlenie, AppShell.pokazaniyaFunctions.ChasovueObemnui_rasxod,
                    AppShell.pokazaniyaFunctions.ChasovueMassovui_rasxod, AppShell.pokazaniyaFunctions.ChasovueEnergi, AppShell.pokazaniyaFunctions.ChasovueObemnui_rasxod_ed,
                    AppShell.pokazaniyaFunctions.ChasovueMassovui_rasxod_ed, AppShell.pokazaniyaFunctions.ChasovueEnergi_ed))
                {
                    AppShell.userDialogs.Alert("Ошибка сохранения файла. Нет доступа.", "Ошибка", "Ок");
                    AppShell.ProgressBarShowPercent(100); //завершение
                    return;
                }
            }

            if (Sytochnue_CheckBox.IsChecked)
            {
                // Daily archive: the same read-then-save pattern, with the daily field names and
                // units.
                if (!await AsyncReadArxiv(AppShell.SytochnueRow, DataManager.MoreOrEqual, arxivDateTime, SytochnueArxiv, typeof(Structures.PokazaniyaTable)))
                {
                    AppShell.userDialogs.Alert("Ошибка в базе данных. Суточные данные не корректны", "Ошибка", "Ок");
                    AppShell.ProgressBarShowPercent(100); //завершение
                    return;
                }

                if (!SavePokazaniyaTableOnFile(SytochnueArxiv, AppShell.ApplicationPath + "//" + ArxivFolderName, ". Суточный архив с " +
                    StartPeriodDate_Picker.Date.ToString("dd.MM.yyyy") + " " + StartPeriodTime_Picker.Time.Hours.ToString() + "ч" + " по " +
                    EndPeriodDate_Picker.Date.ToString("dd.MM.yyyy") + " " + EndPeriodTime_Picker.Time.Hours.ToString() + "ч",
                    AppShell.pokazaniyaFunctions.SytochnueTemperatura, AppShell.pokazaniyaFunctions.SytochnueDavlenie, AppShell.pokazaniyaFunctions.SytochnueObemnui_rasxod,
                    AppShell.pokazaniyaFunctions.SytochnueMassovui_rasxod, AppShell.pokazaniyaFunctions.SytochnueEnergi, AppShell.pokazaniyaFunctions.SytochnueObemnui_rasxod_ed,
                    AppShell.pokazaniyaFunctions.SytochnueMassovui_rasxod_ed, AppShell.pokazaniyaFunctions.SytochnueEnergi_ed))
                {
                    AppShell.userDialogs.Alert("Ошибка сохранения файла. Нет доступа.", "Ошибка", "Ок");
                    AppShell.ProgressBarShowPercent(100); //завершение
                    return;
                }
            }

            if (Mesyachnue_CheckBox.IsChecked)
            {
                // Monthly archive: the same pattern, with the monthly field names and units.
                if (!await AsyncReadArxiv(AppShell.MesyachnueRow, DataManager.MoreOrEqual, arxivDateTime, MesyachnueArxiv, typeof(Structures.PokazaniyaTable)))
                {
                    AppShell.userDialogs.Alert("Ошибка в базе данных. Месячные данные не корректны", "Ошибка", "Ок");
                    AppShell.ProgressBarShowPercent(100); //завершение
                    return;
                }

                if (!SavePokazaniyaTableOnFile(MesyachnueArxiv, AppShell.ApplicationPath + "//" + ArxivFolderName, ". Месячный архив с " +
                    StartPeriodDate_Picker.Date.ToString("dd.MM.yyyy") + " " + StartPeriodTime_Picker.Time.Hours.ToString() + "ч" + " по " +
                    EndPeriodDate_Picker.Date.ToString("dd.MM.yyyy") + " " + EndPeriodTime_Picker.Time.Hours.ToString() + "ч",
                    AppShell.pokazaniyaFunctions.MesyachnueTemperatura, AppShell.pokazaniyaFunctions.MesyachnueDavlenie, AppShell.pokazaniyaFunctions.MesyachnueObemnui_rasxod,
                    AppShell.pokazaniyaFunctions.MesyachnueMassovui_rasxod, AppShell.pokazaniyaFunctions.MesyachnueEnergi, AppShell.pokazaniyaFunctions.MesyachnueObemnui_rasxod_ed,
                    AppShell.pokazaniyaFunctions.MesyachnueMassovui_rasxod_ed, AppShell.pokazaniyaFunctions.MesyachnueEnergi_ed))
                {
                    AppShell.userDialogs.Alert("Ошибка сохранения файла. Нет доступа.", "Ошибка", "Ок");
                    AppShell.ProgressBarShowPercent(100); //завершение
                    return;
                }
            }

            if (Summarnue_CheckBox.IsChecked)
            {
                // Summary records use their own table type and are saved by
                // SaveSummarnueTableOnFile, which takes no field name arrays.
                if (!await AsyncReadArxiv(AppShell.SummarnueRow, DataManager.MoreOrEqual, arxivDateTime, SummarnueArxiv, typeof(Structures.SummarnueTable)))
                {
                    AppShell.userDialogs.Alert("Ошибка в базе данных. Суммарные (интегральные) данные не корректны", "Ошибка", "Ок");
                    AppShell.ProgressBarShowPercent(100); //завершение
                    return;
                }

                if (!SaveSummarnueTableOnFile(SummarnueArxiv, AppShell.ApplicationPath + "//" + ArxivFolderName, ". Суммарный (интегральный) архив с " +
                    StartPeriodDate_Picker.Date.ToString("dd.MM.yyyy") + " " + StartPeriodTime_Picker.Time.Hours.ToString() + "ч" + " по " +
                    EndPeriodDate_Picker.Date.ToString("dd.MM.yyyy") + " " + EndPeriodTime_Picker.Time.Hours.ToString() + "ч"))
                {
                    AppShell.userDialogs.Alert("Ошибка сохранения файла. Нет доступа.", "Ошибка", "Ок");
                    AppShell.ProgressBarShowPercent(100); //завершение
                    return;
                }
            }

            //создание архива в папке Downloads
            try
            {
                // Packs every file in the folder into one zip named like the folder; the folder
                // itself stays in the application path.
                ZipFile.CreateFromDirectory(AppShell.ApplicationPath + "//" + ArxivFolderName,
                    AppShell.DirectoryDownloadsPath + "//" + ArxivFolderName + ".zip");
            }
            catch (Exception ex)
            {
                AppShell.userDialogs.Alert("Ошибка архивирования файлов. " + ex.ToString(), "Ошибка", "Ок");
                AppShell.ProgressBarShowPercent(100); //завершение
                return;
            }

            AppShell.ProgressBarShowPercent(100); //завершение
            AppShell.userDialogs.Alert("Файл с архивом '" + ArxivFolderName + ".zip" + "' сохранен в папку 'Загрузки'", "Загрузка архива успешно завершена", "Ок");


            // After the success alert, offers the zip through the system share sheet; this is the
            // last step and its outcome is not checked.
            ShareFileRequest request = new ShareFileRequest();
            request.Title = ArxivFolderName + ".zip";
            request.File = new ShareFile(AppShell.DirectoryDownloadsPath + "//" + ArxivFolderName + ".zip");
            await Share.RequestAsync(request);

        }


        /// <summary>
        /// Метод сохранения файла
        /// </summary>
        private bool SavePokazaniyaTableOnFile(List<Structures.PokazaniyaTable> pokazaniyaTables, string path, string filename, string[] Temperatura, string[] Davlenie, string[] Obemnui_rasxod, string[] Massovui_rasxod, string[] Energi,
            string Obemnui_rasxod_ed, string Massovui_rasxod_ed, string Energi_ed)
        {
            // Builds one DataTable per subsystem and writes it to path, subsystem name, filename
            // and .csv. Columns come from the first record's view model: Номер, one string column
            // per value with name plus unit, then one column collecting all abnormal situations.
            // Returns false at the first failed export, so later subsystems are not written; with
            // no records the table has no columns and is still exported.
            for (int PodSysNum = 0; PodSysNum < PodSystemPicker.Items.Count; PodSysNum++)
            {
                CSV csv = new CSV();
                DataTable dataTable = new DataTable();
                string PodSysName = PodSystemPicker.Items[PodSysNum].ToString();
                // Columns are created once, from the first record, so every later record is
                // expected to yield the same value names.
                bool FirstData = false;

                for (int ChasovoiZapisNum = 0; ChasovoiZapisNum < pokazaniyaTables.Count; ChasovoiZapisNum++)
                {
                    List<PokazaniyaListViewModel> pokazViewModel = new List<PokazaniyaListViewModel>();
                    // Fills pokazViewModel with the values of subsystem PodSysNum for this record,
                    // formatted with the separator chosen for saved archives.
                    AppShell.pokazaniyaFunctions.ShowPokazaniyaTable(pokazViewModel, PodSysNum, pokazaniyaTables[ChasovoiZapisNum], AppShell.pokazaniyaFunctions.RazdelitelForSaveArxiv,
                        Temperatura, Davlenie, Obemnui_rasxod, Massovui_rasxod, Energi, Obemnui_rasxod_ed, Massovui_rasxod_ed, Energi_ed);

                    if (!FirstData)
                    {
                        FirstData = true;
                        //создание колонок
                        DataColumn column = new DataColumn();
                        column.DataType = System.Type.GetType("System.Int32");
                        column.ColumnName = "Номер";
                        column.ReadOnly = true;
                        // Unique and primary key on Номер; each row gets its index plus one, so
                        // numbers run 1, 2, 3 without repeats.
                        column.Unique = true;
                        // добавляем столбец
                        dataTable.Columns.Add(column);
                        for (int i = 0; i < pokazViewModel.Count; i++)
                        {
                            // Items of the abnormal situations group get no column of their own;
                            // they are merged into the last column below.
                            if (pokazViewModel[i].GroupName != "Нештатные ситуации")
                            {
                                DataColumn column1 = new DataColumn();
                                column1.DataType = System.Type.GetType("System.String");
                                // The header joins value name and unit, so rows find their column
                                // by name through FindColumFromName rather than by the exact
                                // header.
                                column1.ColumnName = pokazViewModel[i].Name + pokazViewModel[i].ValueED;
                                column1.AutoIncrement = false;
                                column1.ReadOnly = false;
                                column1.Unique = false;
                                // добавляем столбец
                                dataTable.Columns.Add(column1);
                            }

                        }
                        DataColumn column2 = new DataColumn();
                        column2.DataType = System.Type.GetType("System.String");
                        column2.ColumnName = "Нештатные ситуации";
                        column2.ReadOnly = false;
                        column2.Unique = false;
                        // добавляем столбец
                        dataTable.Columns.Add(column2);
                        // устанавливаем первичный ключ
                        DataColumn[] columns = new DataColumn[1];
                        columns[0] = dataTable.Columns["Номер"];
                        dataTable.PrimaryKey = columns;
                    }

                    DataRow row = dataTable.NewRow();
                    row["Номер"] = ChasovoiZapisNum + 1;
                    for (int i = 0; i < pokazViewModel.Count; i++)
                    {
                        if (pokazViewModel[i].GroupName != "Нештатные ситуации")
                        {
                            // Looks up the header that contains this item's name, since the header
                            // also carries the unit.
                            row[FindColumFromName(dataTable, pokazViewModel[i].Name)] = pokazViewModel[i].Value;
                        }
                        else
                        {
                            // Appends each abnormal situation name followed by '; '. The cell
                            // starts as DBNull, whose ToString is empty, so two situations A and B
                            // give 'A; B; '.
                            row["Нештатные ситуации"] = row["Нештатные ситуации"]?.ToString() + pokazViewModel[i].Name + "; ";
                        }

                    }
                    dataTable.Rows.Add(row);
                }
                // сохраняем в файл
                if (!csv.ExportToCSV(path + "//" + PodSysName + filename + ".csv", dataTable))
                {
                    return false; //нет доступа к записи
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first column, in table order, whose header contains FindColumName, or an
        /// empty string when none does. Because it matches on containment, a name that is part of
        /// an earlier header resolves to that earlier column; Номер comes first and is checked as
        /// well.
        /// </summary>
        private string FindColumFromName(DataTable table, string FindColumName)
        {
            foreach (DataColumn column in table.Columns)
            {
                if (column.ColumnName.Contains(FindColumName))
                {
                    return column.ColumnName;
                }
            }
            return "";
        }


        /// <summary>
        /// Same per-subsystem CSV export as SavePokazaniyaTableOnFile, for summary records. Every
        /// item gets its own column with no separate abnormal situations column, and rows address
        /// columns by the exact header of name plus unit; the first failed export returns false.
        /// </summary>
        private bool SaveSummarnueTableOnFile(List<Structures.SummarnueTable> SummarnueTables, string path, string filename)
        {
            for (int PodSysNum = 0; PodSysNum < PodSystemPicker.Items.Count; PodSysNum++)
            {
                CSV csv = new CSV();
                DataTable dataTable = new DataTable();
                string PodSysName = PodSystemPicker.Items[PodSysNum].ToString();
                bool FirstData = false;

                for (int SummarnoiZapisNum = 0; SummarnoiZapisNum < SummarnueTables.Count; SummarnoiZapisNum++)
                {
                    List<PokazaniyaListViewModel> pokazViewModel = new List<PokazaniyaListViewModel>();
                    // Fills the view model with the summary values of subsystem PodSysNum for this
                    // record.
                    AppShell.pokazaniyaFunctions.ShowSummarnueTable(pokazViewModel, PodSysNum, SummarnueTables[SummarnoiZapisNum], AppShell.pokazaniyaFunctions.RazdelitelForSaveArxiv);

                    if (!FirstData)
                    {
                        FirstData = true;
                        //создание колонок
                        DataColumn column = new DataColumn();
                        column.DataType = System.Type.GetType("System.Int32");
                        column.ColumnName = "Номер";
                        column.ReadOnly = true;
                        column.Unique = true;
                        // добавляем столбец
                        dataTable.Columns.Add(column);
                        for (int i = 0; i < pokazViewModel.Count; i++)
                        {
                            DataColumn column1 = new DataColumn();
                            column1.DataType = System.Type.GetType("System.String");
                            column1.ColumnName = pokazViewModel[i].Name + pokazViewModel[i].ValueED;
                            column1.AutoIncrement = false;
                            column1.ReadOnly = false;
                            column1.Unique = false;
                            // добавляем столбец
                            dataTable.Columns.Add(column1);
                        }
                        // устанавливаем первичный ключ
                        DataColumn[] columns = new DataColumn[1];
                        columns[0] = dataTable.Columns["Номер"];
                        dataTable.PrimaryKey = columns;
                    }

                    DataRow row = dataTable.NewRow();
                    row["Номер"] = SummarnoiZapisNum + 1;
                    for (int i = 0; i < pokazViewModel.Count; i++)
                    {
                        // Exact header lookup, which finds the column because the header was built
                        // from the same Name and ValueED of the first record.
                        row[pokazViewModel[i].Name + pokazViewModel[i].ValueED] = pokazViewModel[i].Value;
                    }
                    dataTable.Rows.Add(row);
                }
                // сохраняем в файл
                if (!csv.ExportToCSV(path + "//" + PodSysName + filename + ".csv", dataTable))
                {
                    return false; //нет доступа к записи
                }
            }
            return true;
        }


        /// <summary>
        /// Entry point for one device answer. The flag is written last: as a volatile write it
        /// makes the three fields visible before the wait loop in AsyncReadArxiv can see it as
        /// true.
        /// </summary>
        public void LoadArxivData(ushort Command, byte[] DataReceive, byte Option1)
        {
            ReceiveArxiv_Command = Command;
            ReceiveArxiv_Data = DataReceive;
            ReceiveArxiv_Option1 = Option1;
            IsReceiveArxivAnswer = true;
        }


        /// <summary>
        /// Refills InfoData from AppShell.StatusTable and limits the period pickers to the range
        /// the device holds, on the main thread because it touches controls. Each stored date is
        /// built with year + 2000; an invalid one throws, and the catch shows 'Не определено' or
        /// falls back to the current hour.
        /// </summary>
        public void ShowInfoArxivData()//строит окно данных, полученных от устройства
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Structures.StatusTable statusTable = AppShell.StatusTable;

                InfoData.Clear();

                DateTime InfoDateTime;
                try
                {
                    // Start of the whole store becomes both the minimum and the default of the
                    // start; if invalid, the current hour is used instead, so the start picker
                    // cannot go earlier than now.
                    InfoDateTime = new System.DateTime(2000 + statusTable.StartMagazinZapDateTime.Year,
                    statusTable.StartMagazinZapDateTime.Month,
                    statusTable.StartMagazinZapDateTime.Day,
                    statusTable.StartMagazinZapDateTime.Hour,
                    statusTable.StartMagazinZapDateTime.Minute,
                    statusTable.StartMagazinZapDateTime.Second);
                    InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Дата начала архива:",
                        Value = InfoDateTime.ToString("dd.MM.yyyy HH:mm") });        //дата начала архива
                }
                catch
                {
                    InfoDateTime = new System.DateTime(
                    DateTime.Now.Year,
                    DateTime.Now.Month,
                    DateTime.Now.Day,
                    DateTime.Now.Hour, 0 ,0);

                    InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Дата начала архива:", Value = "Не определено" });        //дата начала архива

                }
                StartPeriodDate_Picker.Date = InfoDateTime;
                StartPeriodDate_Picker.MinimumDate = InfoDateTime;
                StartPeriodTime_Picker.Time = InfoDateTime.TimeOfDay;
                EndPeriodDate_Picker.MinimumDate = InfoDateTime;
                DateTime EndChasovueMagazinZapDateTime;
                try
                {
                    // End of the hourly store gives the maximum of both date pickers and the
                    // default end; the current hour replaces an invalid date.
                    EndChasovueMagazinZapDateTime = new System.DateTime(2000 + AppShell.StatusTable.EndChasovueMagazinZapDateTime.Year,
                    AppShell.StatusTable.EndChasovueMagazinZapDateTime.Month,
                    AppShell.StatusTable.EndChasovueMagazinZapDateTime.Day,
                    AppShell.StatusTable.EndChasovueMagazinZapDateTime.Hour, 0, 0);
                }
                catch
                {
                    EndChasovueMagazinZapDateTime = new System.DateTime(
                    DateTime.Now.Year,
                    DateTime.Now.Month,
                    DateTime.Now.Day,
                    DateTime.Now.Hour, 0, 0);
                }

                EndPeriodDate_Picker.Date = EndChasovueMagazinZapDateTime;
                EndPeriodDate_Picker.MaximumDate = EndChasovueMagazinZapDateTime;
                EndPeriodTime_Picker.Time = EndChasovueMagazinZapDateTime.TimeOfDay;
                StartPeriodDate_Picker.MaximumDate = EndChasovueMagazinZapDateTime;

                // Record counts per archive kind, shown as they come in the status table.
                InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Количество часовых записей:", Value = statusTable.CountChasovueArxivZap.ToString() ?? "" });        //кол. записей в часовом архиве
                InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Количество суточных записей:", Value = statusTable.CountSytochnueArxivZap.ToString() ?? "" });        //кол. записей в суточном архиве
                InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Количество месячных записей:", Value = statusTable.CountMesyachnueArxivZap.ToString() ?? "" });        //кол. записей в месячном архиве
                InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Количество суммарных записей:", Value = statusTable.CountSummarnueArxivZap.ToString() ?? "" });        //кол. записей в суммарном архиве

                DateTime InfoDateTime1;
                try
                {
                    // The start dates of each archive kind are only displayed; unlike the store
                    // start, they do not limit the pickers.
                    InfoDateTime1 = new System.DateTime(2000 + statusTable.StartChasovueMagazinZapDateTime.Year,
                    statusTable.StartChasovueMagazinZapDateTime.Month,
                    statusTable.StartChasovueMagazinZapDateTime.Day,
                    statusTable.StartChasovueMagazinZapDateTime.Hour,
                    statusTable.StartChasovueMagazinZapDateTime.Minute,
                    statusTable.StartChasovueMagazinZapDateTime.Second);
                    InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Дата начала часового архива:",
                        Value = InfoDateTime1.ToString("dd.MM.yyyy HH:mm") });        //дата часового архива
                }
                catch
                {
                    InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Дата начала часового архива:", Value = "Не определено" });        //дата часового архива
                }

                try
                {
                    DateTime InfoDateTime2 = new System.DateTime(2000 + statusTable.StartSytochnueMagazinZapDateTime.Year,
                    statusTable.StartSytochnueMagazinZapDateTime.Month,
                    statusTable.StartSytochnueMagazinZapDateTime.Day,
                    statusTable.StartSytochnueMagazinZapDateTime.Hour,
                    statusTable.StartSytochnueMagazinZapDateTime.Minute,
                    statusTable.StartSytochnueMagazinZapDateTime.Second);
                    InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Дата начала суточного архива:",
                        Value = InfoDateTime2.ToString("dd.MM.yyyy HH:mm") });        //дата суточного архива
                }
                catch
                {
                    InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Дата начала суточного архива:", Value = "Не определено" });        //дата суточного архива
                }

                try
                {
                    DateTime InfoDateTime3 = new System.DateTime(2000 + statusTable.StartMesyachnueMagazinZapDateTime.Year,
                    statusTable.StartMesyachnueMagazinZapDateTime.Month,
                    statusTable.StartMesyachnueMagazinZapDateTime.Day,
                    statusTable.StartMesyachnueMagazinZapDateTime.Hour,
                    statusTable.StartMesyachnueMagazinZapDateTime.Minute,
                    statusTable.StartMesyachnueMagazinZapDateTime.Second);
                    InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Дата начала месячного архива:",
                        Value = InfoDateTime3.ToString("dd.MM.yyyy HH:mm") });        //дата месячного архива
                }
                catch
                {
                    InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Дата начала месячного архива:", Value = "Не определено" });        //дата месячного архива
                }

                try
                {
                    DateTime InfoDateTime4 = new System.DateTime(2000 + statusTable.StartSummarnueMagazinZapDateTime.Year,
                    statusTable.StartSummarnueMagazinZapDateTime.Month,
                    statusTable.StartSummarnueMagazinZapDateTime.Day,
                    statusTable.StartSummarnueMagazinZapDateTime.Hour,
                    statusTable.StartSummarnueMagazinZapDateTime.Minute,
                    statusTable.StartSummarnueMagazinZapDateTime.Second);
                    InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Дата начала суммарного архива:",
                        Value = InfoDateTime4.ToString("dd.MM.yyyy HH:mm") });        //дата суммарного (интегрального) архива
                }
                catch
                {
                    InfoData.Add(new InfoListItemViewModel { GroupName = "О архиве", Name = "Дата начала суммарного архива:", Value = "Не определено" });        //дата суммарного (интегрального) архива
                }

                // Every item added here belongs to the single group 'О архиве', so the list shows
                // one group.
                ShowItemsOnInfoListFromInfoData();
            });
        }


        /// <summary>
        /// Формирует выводимую информацию на странице, используя данные, которые уже есть в InfoData
        /// </summary>
        public void ShowItemsOnInfoListFromInfoData()//показывается список
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Groups InfoData by GroupName into a fresh collection and replaces ItemsSource,
                // so the view shows InfoData as it is now and does not follow later changes to it.
                var ListOfInfoData = InfoData.GroupBy(p => p.GroupName)
                        .Select(g => new InfoListItemViewModel.Grouping<string, InfoListItemViewModel>(g.Key, g));

                InfoGroups = new ObservableCollection<InfoListItemViewModel.Grouping<string, InfoListItemViewModel>>(ListOfInfoData);

                InfoArxivListView.ItemsSource = InfoGroups;
            });
        }


        /// <summary>
        /// Keeps the load button enabled only when at least one archive kind is checked and the
        /// start is strictly before the end, both cut to the hour. Example: start and end on the
        /// same day at 10 h are equal and disable the button, while an end at 11 h enables it.
        /// </summary>
        void PeriodDate_PropertyChanged(Object sender, PropertyChangedEventArgs e)//установка дат
        {
            if (!Chasovue_CheckBox.IsChecked && !Sytochnue_CheckBox.IsChecked && !Mesyachnue_CheckBox.IsChecked && !Summarnue_CheckBox.IsChecked)
            {
                LoadArxivButton.IsEnabled = false;
                return;
            }
            DateTime StartDateTime = new System.DateTime(StartPeriodDate_Picker.Date.Year,
                StartPeriodDate_Picker.Date.Month,
                StartPeriodDate_Picker.Date.Day,
                StartPeriodTime_Picker.Time.Hours, 0, 0);
            DateTime EndDateTime = new System.DateTime(EndPeriodDate_Picker.Date.Year,
                EndPeriodDate_Picker.Date.Month,
                EndPeriodDate_Picker.Date.Day,
                EndPeriodTime_Picker.Time.Hours, 0, 0);
            if (StartDateTime >= EndDateTime)
            {
                LoadArxivButton.IsEnabled = false;
                return;
            }
            else
            {
                LoadArxivButton.IsEnabled = true;
                return;
            }
        }

    }
}
