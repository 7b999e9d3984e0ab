/*
 * Shows the device information page: it builds a flat list of label and value rows from three
 * tables held on AppShell, then groups them into sections for the list view. The constructor
 * registers the page in AppShell.infoPage so other code can reach it. ShowInfoData must be called
 * after those tables are filled; it rebuilds InfoData and then calls
 * ShowItemsOnInfoListFromInfoData, which regroups the rows and rebinds the list. Both methods do
 * their work inside Device.BeginInvokeOnMainThread, so InfoData and the list view are only touched
 * on the UI thread.
 */
using CyveRel.ViewModels;
using System;
using System.Collections.Generic;
using System.Timers;

using Xamarin.Forms;
using CymeZo;
using System.Windows.Input;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {
        /// <summary>
        /// Flat list of rows in display order; ShowInfoData clears and refills it, so rows never
        /// pile up across refreshes.
        /// </summary>
        public List<InfoListItemViewModel> InfoData { get; set; }
        /// <summary>
        /// Stays null until ShowItemsOnInfoListFromInfoData runs the first time; each later run
        /// replaces it with a new collection.
        /// </summary>
        public ObservableCollection<InfoListItemViewModel.Grouping<string, InfoListItemViewModel>> InfoGroups { get; set; }
        Converts CONVERTS = new Converts();
        /// <summary>
        /// Checksum engine created with a zero initial value; the settings checksum shown on the
        /// page depends on this choice.
        /// </summary>
        CRCclass CRC = new CRCclass(CRCclass.InitialCrcValue.Zeros);
        public InfoPage()
        {
            InitializeComponent();
            Title = "Информация об устройстве";
            // Stores this instance in a static field on AppShell so other code can ask the page to
            // redraw.
            AppShell.infoPage = this;

            InfoListView.BindingContext = new InfoListItemViewModel();
            InfoData = new List<InfoListItemViewModel>();
        }




        /// <summary>
        /// Marked unsafe because it reads the fixed-size buffers in IdentificationTable; all
        /// reading and list building is queued onto the main thread.
        /// </summary>
        public unsafe void ShowInfoData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Structures.LoadTable LoadTable = AppShell.LoadTable;
                Structures.IdentificationTable IdentificationTable = AppShell.IdentificationTable;
                Structures.StatusTable StatusTable = AppShell.StatusTable;

                // Clears first so that calling this method again replaces the rows instead of
                // adding to them.
                InfoData.Clear();

                #region ТАБЛИЦА СТАТУСОВ
                InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Серийный номер:", Value = LoadTable.Serial_number.ToString() ?? "" });
                try
                {
                    DateTime Date;
                    // The device stores the year as an offset from 2000: Year 24, Month 3, Day 5,
                    // 14:07:00 gives 05.03.2024 14:07. A field out of range, such as month 0 on a
                    // blank table, makes the constructor throw, and the catch shows the fallback
                    // text.
                    Date = new DateTime(2000 + StatusTable.LastModDateTime.Year, StatusTable.LastModDateTime.Month, StatusTable.LastModDateTime.Day, StatusTable.LastModDateTime.Hour, StatusTable.LastModDateTime.Minute, StatusTable.LastModDateTime.Second);
                    InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Дата измен. настроек:", Value = Date.ToString("dd.MM.yyyy HH:mm") });
                }
                catch (Exception)
                {
                    InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Дата измен. настроек:", Value = "Не определено" });
                }

                // Serialises the whole load table to bytes and computes a 16-bit checksum over
                // every byte. X4 pads it to four hex digits, so 0xA3F shows as 0x0A3F.
                byte[] temp = CONVERTS.StructuraToByte(LoadTable);
                UInt16 Crc = CRC.ComputeChecksum(temp, temp.Length);
                InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Контрольная сумма настроек:", Value = "0x" + Crc.ToString("X4") });

                // Only 0 counts as locked; every other value shows changes as allowed.
                if (StatusTable.SwitchSaveButton == 0)
                {
                    InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Изменение параметров:", Value = "Запрещено" });
                }
                else
                {
                    InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Изменение параметров:", Value = "Разрешено" });
                }
                // Only exactly 1 counts as external power; every other value is shown as battery.
                if (StatusTable.PowerSource == 1)
                {
                    InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Источник питания:", Value = "Внешний" });
                }
                else
                {
                    InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Источник питания:", Value = "От аккумулятора" });
                }
                InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Уровень заряда аккумулятора:", Value = StatusTable.PowerAccumPercent.ToString()+ " %" });

                // Rounded to one decimal place, so 23.46 shows as 23.5.
                InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Температура устройства:", Value = Math.Round(StatusTable.TemperaturaCore, 1).ToString()+ " 'C" });
                // Values 0 to 2 map to named modes, and anything else falls to the default label.
                switch (LoadTable.work_function)
                {
                    case 0:
                        InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Режим работы:", Value = "Отключен" });
                        break;
                    case 1:
                        InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Режим работы:", Value = "Тепловычислитель" });
                        break;
                    case 2:
                        InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Режим работы:", Value = "Поверка" });
                        break;
                    default:
                        InfoData.Add(new InfoListItemViewModel { GroupName = "Статус тепловычислителя", Name = "Режим работы:", Value = "Не настроен" });
                        break;
                }
                #endregion

                #region ТАБЛИЦА ID ПО
                String str;
                // The second argument is the number of bytes read from each fixed buffer (16, 6,
                // 10, 10 and 10 here).
                str = CONVERTS.GetStringFromFixedBytes(IdentificationTable.ID_name, 16);
                InfoData.Add(new InfoListItemViewModel { GroupName = "Идентификационные данные ПО", Name = "Наименование:", Value = str });

                str = CONVERTS.GetStringFromFixedBytes(IdentificationTable.ID_METRO_serial_number, 6);
                InfoData.Add(new InfoListItemViewModel { GroupName = "Идентификационные данные ПО", Name = "Версия метрологической части:", Value = str });

                str = CONVERTS.GetStringFromFixedBytes(IdentificationTable.ID_ITERF_serial_number, 10);
                InfoData.Add(new InfoListItemViewModel { GroupName = "Идентификационные данные ПО", Name = "Версия интерфейсной части МК:", Value = str });

                str = CONVERTS.GetStringFromFixedBytes(IdentificationTable.VersionESP32, 10);
                InfoData.Add(new InfoListItemViewModel { GroupName = "Идентификационные данные ПО", Name = "Версия ESP32:", Value = str });

                // A first element of 0 or -1 is taken to mean no bootloader version, and that
                // buffer is not decoded.
                if (IdentificationTable.VersionBootLoader[0] == 0 || IdentificationTable.VersionBootLoader[0] == -1)
                {
                    InfoData.Add(new InfoListItemViewModel { GroupName = "Идентификационные данные ПО", Name = "Версия Boot загрузчика:", Value = "отсутствует" });
                }
                else
                {
                    str = CONVERTS.GetStringFromFixedBytes(IdentificationTable.VersionBootLoader, 10);
                    InfoData.Add(new InfoListItemViewModel { GroupName = "Идентификационные данные ПО", Name = "Версия Boot загрузчика:", Value = str });
                }


                // Formatted with plain X and no padding, unlike the four-digit settings checksum
                // above.
                InfoData.Add(new InfoListItemViewModel { GroupName = "Идентификационные данные ПО", Name = "CRC метрологической части:", Value = "0x" + IdentificationTable.METROLOGcrc.ToString("X") });
                InfoData.Add(new InfoListItemViewModel { GroupName = "Идентификационные данные ПО", Name = "Версия протокола:", Value = IdentificationTable.VersionProtocol.ToString() ?? "" });
                #endregion

                #region ТАБЛИЦА АРХИВА
                try
                {
                    DateTime Date;
                    Date = new DateTime(2000 + StatusTable.StartMagazinZapDateTime.Year, StatusTable.StartMagazinZapDateTime.Month, StatusTable.StartMagazinZapDateTime.Day, StatusTable.StartMagazinZapDateTime.Hour, StatusTable.StartMagazinZapDateTime.Minute, StatusTable.StartMagazinZapDateTime.Second);
                    InfoData.Add(new InfoListItemViewModel { GroupName = "Архив", Name = "Дата начала архива:", Value = Date.ToString("dd.MM.yyyy HH:mm") });
                }
                catch (Exception)
                {
                    InfoData.Add(new InfoListItemViewModel { GroupName = "Архив", Name = "Дата начала архива:", Value = "Не определено" });
                }

                // The four archive counters are shown as raw numbers with no bounds check.
                InfoData.Add(new InfoListItemViewModel { GroupName = "Архив", Name = "Количество часовых записей:", Value = StatusTable.CountChasovueArxivZap.ToString() ?? "" });
                InfoData.Add(new InfoListItemViewModel { GroupName = "Архив", Name = "Количество суточных записей:", Value = StatusTable.CountSytochnueArxivZap.ToString() ?? "" });
                InfoData.Add(new InfoListItemViewModel { GroupName = "Архив", Name = "Количество месячных записей:", Value = StatusTable.CountMesyachnueArxivZap.ToString() ?? "" });
                InfoData.Add(new InfoListItemViewModel { GroupName = "Архив", Name = "Количество суммарных записей:", Value = StatusTable.CountSummarnueArxivZap.ToString() ?? "" });
                #endregion

                // Queues a second main-thread action, so the list redraws after this one finishes,
                // with all rows already added.
                ShowItemsOnInfoListFromInfoData();
            });

        }




        /// <summary>
        /// Public so it can redraw from the current InfoData without re-reading the device tables.
        /// </summary>
        public void ShowItemsOnInfoListFromInfoData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // LINQ group by keeps groups in the order their first row appears and keeps row
                // order inside each group, so the sections show as status, software ID, then
                // archive.
                var query = from p in InfoData
                            group p by p.GroupName into g
                            select new InfoListItemViewModel.Grouping<string, InfoListItemViewModel>(g.Key, g);

                // The ObservableCollection constructor runs the deferred query here, taking a
                // snapshot of InfoData as it is at this moment.
                InfoGroups = new ObservableCollection<InfoListItemViewModel.Grouping<string, InfoListItemViewModel>>(query);

                // ItemsSource is set directly because the InfoGroups property raises no change
                // notification when it is replaced.
                InfoListView.ItemsSource = InfoGroups;
            });
        }



    }
}
