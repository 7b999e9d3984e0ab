/*
 * Routes each reply from the device to the page currently on screen, and drives multi-step loads
 * by sending the next request from inside each reply handler. DataReceiveManager receives a
 * reply's command code, four option bytes and payload. It picks a branch by comparing
 * Shell.Current.CurrentPage with the page instances held on AppShell, parses the payload into
 * AppShell's shared tables through Converts, refreshes the UI and often calls AppShell.SendData
 * for the next item. The other public methods each start one exchange: they serialize a table or
 * text where needed and send a single command, and the reply arrives later through
 * DataReceiveManager. A reply that no branch returns from yields false.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using CymeZo;

namespace CyveRel
{
    /// <summary>
    /// Besides the constants, the only instance state is the converter and the device clock; every
    /// table this class fills lives on AppShell, so other pages read what it writes there.
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// Device clock from the ReadDateTime reply in the info-page chain. The current value is
        /// also passed to ByteToStructura as its second argument, and the cast result replaces it.
        /// </summary>
        Structures.datetime NowDateTime;

        /// <summary>
        /// Byte values that ReadArxivData forwards as Option1 of an archive request; the
        /// two-argument overload always passes MoreOrEqual (1).
        /// </summary>
        public const byte MoreOrEqual = 1;
        public const byte MoreNotEqual = 2;
        public const byte OnlyEqual = 3;

        /// <summary>
        /// Row indices 0 to 3 for the hourly, daily, monthly and summary archive kinds, in the same
        /// order as the four cases in ReadArxivData.
        /// </summary>
        public const Int32 ChasovueRow = 0;
        public const Int32 SytochnueRow = 1;
        public const Int32 MesyachnueRow = 2;
        public const Int32 SummarnueRow = 3;

        /// <summary>
        /// One converter shared by every parse and serialize call in this class.
        /// </summary>
        private Converts CONVERTS = new Converts();

        /// <summary>
        /// Returns true when a branch consumed the reply, otherwise false. Most handlers return the
        /// awaited result of the next SendData, so a chained load reports the success of its latest
        /// send, not of the whole chain.
        /// </summary>
        public async Task<bool> DataReceiveManager(UInt16 Command, byte Option1, byte Option2, byte Option3, byte Option4, byte[] DataReceive)
        {
            // The page is read once, at the moment the reply arrives. Chains therefore depend on
            // the user staying on the same page: after navigation, the next reply is matched
            // against the new page and may end the chain there.
            Page CurrentPage = Shell.Current.CurrentPage;

            //Получение информации с устройства
            if (CurrentPage == AppShell.infoPage)
            {
                // Info-page chain: ID, service ID, date-time, setup, NS options, one ReadPostNum
                // per subsystem, configuration string, current readings, accumulated readings,
                // alarms. The progress bar goes from 10 to 100 along the way.
                switch (Command)
                {
                    //Загрузка identification 
                    case (byte)AppShell.CommandCodes.ReadID:
                    // Both codes only trigger the service-ID request; their payload is not parsed
                    // here.
                    case (byte)AppShell.CommandCodes.NewConnection:
                        {
                            AppShell.ProgressBarShowPercent(10);
                            return await AppShell.SendData(null, (byte)AppShell.CommandCodes.ReadID2, 0, 0, 0, 0);//Загрузка сервисного ID
                        }
                    case (UInt16)AppShell.CommandCodes.ReadID2:
                        {
                            // The parsed result replaces the shared identification table.
                            AppShell.IdentificationTable = (Structures.IdentificationTable)CONVERTS.ByteToStructura(DataReceive, AppShell.IdentificationTable);
                            AppShell.ProgressBarShowPercent(20);
                            return await AppShell.SendData(null, (byte)AppShell.CommandCodes.ReadDateTime, 0, 0, 0, 0);//Загрузка дата-время
                        }
                    case (UInt16)AppShell.CommandCodes.ReadDateTime:
                        {
                            // Stored only in this instance; no other step of the chain reads it.
                            NowDateTime = (Structures.datetime)CONVERTS.ByteToStructura(DataReceive, NowDateTime);
                            AppShell.ProgressBarShowPercent(30);
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadSetup, 0, 0, 0, 0);//Загрузка настроек
                        }
                    case (UInt16)AppShell.CommandCodes.ReadSetup:
                        {
                            // This table supplies CountPodSystemsYchetaTY, which sets how many
                            // ReadPostNum requests follow.
                            AppShell.LoadTable = (Structures.LoadTable)CONVERTS.ByteToStructura(DataReceive, AppShell.LoadTable);
                            AppShell.ProgressBarShowPercent(40);
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadNSOptions, 0, 0, 0, 0);//Загрузка настроек
                        }
                    case (UInt16)AppShell.CommandCodes.ReadNSOptions:
                        {
                            AppShell.NotSecurityOptionsTable = (Structures.NotSecurityOptionsTable)CONVERTS.ByteToStructura(DataReceive, AppShell.NotSecurityOptionsTable);
                            AppShell.ProgressBarShowPercent(50);
                            // The counter is reset before the loop so that a reconnect starts
                            // again at index 0. It is sent as Option1 of each request, and the
                            // device echoes it back.
                            AppShell.AlgoritmsCountLoadedSystemTY = 0;
                            // With zero subsystems the loop is skipped entirely and the chain goes
                            // straight to the configuration string.
                            if (AppShell.LoadTable.CountPodSystemsYchetaTY != AppShell.AlgoritmsCountLoadedSystemTY)
                            {
                                return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadPostNum, AppShell.AlgoritmsCountLoadedSystemTY, 0, 0, 0);//Загрузка алгоритмов
                            }
                            else
                            {
                                return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadConfigurationVirtualVariable, 0, 0, 0, 0);//Загрузка конфигурационной строки
                            }
                        }
                    case (UInt16)AppShell.CommandCodes.ReadPostNum:
                        {
                            AppShell.ProgressBarShowPercent(60);
                            try
                            {
                                // Option1 echoes the subsystem index that was requested, so the
                                // reply lands in the slot it belongs to. An index outside the
                                // array throws, and the catch stops the chain without asking for
                                // further subsystems, closes the progress and tells the user.
                                AppShell.PodSystemaYchetaTY[Option1] = (Structures.PodSystemaYchetaTY)CONVERTS.ByteToStructura(DataReceive, AppShell.PodSystemaYchetaTY[Option1]);
                                // Example with three subsystems: replies for indexes 0, 1 and 2
                                // raise the counter to 1, 2 and 3. After the third reply it equals
                                // the count, and the configuration string is requested.
                                AppShell.AlgoritmsCountLoadedSystemTY++;
                                if (AppShell.LoadTable.CountPodSystemsYchetaTY != AppShell.AlgoritmsCountLoadedSystemTY)
                                {
                                    return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadPostNum, AppShell.AlgoritmsCountLoadedSystemTY, 0, 0, 0);//Загрузка алгоритмов
                                }
                                else
                                {
                                    return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadConfigurationVirtualVariable, 0, 0, 0, 0);//Загрузка конфигурационной строки
                                }
                            }
                            catch
                            {
                                // The progress bar is closed at 100 so the load does not look
                                // stuck.
                                AppShell.ProgressBarShowPercent(100);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.userDialogs.Alert("Ошибка загрузки алгоритмов учета", "Ошибка", "Ок");
                                });
                                // Leaving the switch sends nothing further. Execution then passes
                                // through the other page checks and, unless one of them matches,
                                // returns false.
                                break;
                            }
                        }

                    case (UInt16)AppShell.CommandCodes.ReadConfigurationVirtualVariable:
                        {
                            // A fresh array is allocated and filled, so the stored string does not
                            // share storage with the receive buffer.
                            AppShell.ConfigurationVaribleString = new byte[DataReceive.Length];
                            DataReceive.CopyTo(AppShell.ConfigurationVaribleString, 0);
                            AppShell.ProgressBarShowPercent(70);
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadTekyshie, 0, 0, 0, 0);//Загрузка текущих показаний
                        }
                    case (UInt16)AppShell.CommandCodes.ReadTekyshie:
                        {
                            // Parsed into the same shared table that the current-readings page
                            // uses.
                            AppShell.TekyshieTable = (Structures.PokazaniyaTable)CONVERTS.ByteToStructura(DataReceive, AppShell.TekyshieTable);
                            AppShell.ProgressBarShowPercent(80);
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadNacoplen, 0, 0, 0, 0);//Загрузка накопленных показаний
                        }
                    case (UInt16)AppShell.CommandCodes.ReadNacoplen:
                        {
                            // Parsed into the same shared table that the accumulated-readings page
                            // uses.
                            AppShell.SummarnueTable = (Structures.SummarnueTable)CONVERTS.ByteToStructura(DataReceive, AppShell.SummarnueTable);
                            AppShell.ProgressBarShowPercent(90);
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadTrevogi, 0, 0, 0, 0);//Загрузка тревог
                        }
                    case (UInt16)AppShell.CommandCodes.ReadTrevogi:
                        {
                            // Last step of the chain; the info page is refreshed only after every
                            // table above has been filled.
                            AppShell.StatusTable = (Structures.StatusTable)CONVERTS.ByteToStructura(DataReceive, AppShell.StatusTable);
                            AppShell.ProgressBarShowPercent(100);
                            AppShell.infoPage.ShowInfoData();
                            return true;
                        }
                }

            }

            //Сервисная страница. 
            if (CurrentPage == AppShell.servicePage)
            {
                //Очистка архива
                if (Command == (byte)AppShell.CommandCodes.DevArxClear)
                {
                    // The whole reaction is queued to the main thread. This branch has no return,
                    // so the method continues and ends with false unless a later check matches.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Cancels the service page's token source before any message is shown.
                        AppShell.servicePage.tokenSource.Cancel();
                        // Only OK, CantWrite and NoCommand produce a message; any other Option1
                        // value shows nothing.
                        if (Option1 == (byte)AppShell.OptionsCommand.OK)
                        {
                            AppShell.userDialogs.Alert("Журнал с МК успешно очищен", "Очистка журнала", "Ок");
                        }
                        if (Option1 == (byte)AppShell.OptionsCommand.CantWrite)
                        {
                            AppShell.userDialogs.Alert("Установлена защита от записи!", "Очистка журнала", "Ок");
                        }
                        if (Option1 == (byte)AppShell.OptionsCommand.NoCommand)
                        {
                            AppShell.userDialogs.Alert("Внутренняя ошибка устройства - нет связи с МК!", "Очистка журнала", "Ок");
                        }
                    });
                    
                }
                // Same handling as the archive clear above, for the accumulated-values reset
                // command; it also falls through to the end without returning.
                if (Command == (byte)AppShell.CommandCodes.DevNakopClear)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AppShell.servicePage.tokenSource.Cancel();
                        if (Option1 == (byte)AppShell.OptionsCommand.OK)
                        {
                            AppShell.userDialogs.Alert("Накопленные показания успешно очищены", "Сброс накопленных значений", "Ок");
                        }
                        if (Option1 == (byte)AppShell.OptionsCommand.CantWrite)
                        {
                            AppShell.userDialogs.Alert("Установлена защита от записи!", "Сброс накопленных значений", "Ок");
                        }
                        if (Option1 == (byte)AppShell.OptionsCommand.NoCommand)
                        {
                            AppShell.userDialogs.Alert("Внутренняя ошибка устройства - нет связи с МК!", "Сброс накопленных значений", "Ок");
                        }
                    });
                }
            }
            //Страница с информацией о текущих показаниях. 
            if (CurrentPage == AppShell.tekyshiePage)
            {
                // Replies triggered by UpdateTekyshiePokazaniya land here when this page is
                // showing.
                if (Command == (byte)AppShell.CommandCodes.ReadTekyshie)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AppShell.userDialogs.Toast("Данные обновлены");
                    });
                    // Parsing runs on the calling thread, while the toast is only queued, so the
                    // table may be replaced before the toast appears.
                    AppShell.TekyshieTable = (Structures.PokazaniyaTable)CONVERTS.ByteToStructura(DataReceive, AppShell.TekyshieTable);
                    AppShell.tekyshiePage.GetedNewTekyshieData();
                    return true;
                }
            }
            //Страница с информацией о накопленных показаниях. 
            if (CurrentPage == AppShell.nacoplenPage)
            {
                // Replies triggered by UpdateNacoplenPokazaniya land here; this mirrors the
                // current-readings branch.
                if (Command == (byte)AppShell.CommandCodes.ReadNacoplen)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AppShell.userDialogs.Toast("Данные обновлены");
                    });
                    AppShell.SummarnueTable = (Structures.SummarnueTable)CONVERTS.ByteToStructura(DataReceive, AppShell.SummarnueTable);
                    AppShell.nacoplenPage.GetedNewNacoplenData();
                    return true;
                }
            }
            //Результат запроса архивных показаний
            if (CurrentPage == AppShell.arxivPageLoad)
            {
                // All four archive kinds, including the summary, go to the loading page. Option1
                // is passed through unchanged for that page to interpret.
                if (Command == (UInt16)AppShell.CommandCodes.ReadArxivChasov || Command == (UInt16)AppShell.CommandCodes.ReadArxivSytoch || Command == (UInt16)AppShell.CommandCodes.ReadArxivMesych || Command == (UInt16)AppShell.CommandCodes.ReadArxivSummar)
                {
                    AppShell.arxivPageLoad.LoadArxivData(Command, DataReceive, Option1);
                    return true;
                }
            }
            //Результат загрузки показаний из архива
            if (CurrentPage == AppShell.arxivPageShow)
            {
                // Only hourly, daily and monthly replies are handled on this page. A summary reply
                // matches nothing here and ends in false.
                if (Command == (UInt16)AppShell.CommandCodes.ReadArxivChasov || Command == (UInt16)AppShell.CommandCodes.ReadArxivSytoch || Command == (UInt16)AppShell.CommandCodes.ReadArxivMesych)
                {
                    if (Option1 == (byte)AppShell.OptionsCommand.OK)
                    {
                        // Only an OK reply replaces the stored archive table with new data.
                        AppShell.ReadArxivPokazaniyaTable = (Structures.PokazaniyaTable)CONVERTS.ByteToStructura(DataReceive, AppShell.ReadArxivPokazaniyaTable);
                        AppShell.arxivPageShow.ShowArxivPokazaniyaData();
                    }
                    else
                    {
                        // On any non-OK result the previous table is kept, its month is set to 0,
                        // and it is written back before the page is refreshed. The page is
                        // therefore shown the old readings with month 0.
                        Structures.PokazaniyaTable ResultReadArchive = AppShell.ReadArxivPokazaniyaTable;
                        ResultReadArchive.date_time.Month = 0;
                        AppShell.ReadArxivPokazaniyaTable = ResultReadArchive;

                        AppShell.arxivPageShow.ShowArxivPokazaniyaData();
                    }
                    return true;
                }
            }

            // Информация о GSM соединении с сервером
            if (CurrentPage == AppShell.gsmPage)
            {
                // GSM page sequence: a status reply triggers a log request, and a log reply or any
                // command acknowledgement restarts the page timer.
                switch (Command)
                {
                    case (UInt16)AppShell.CommandCodes.ReadGSMStatus:
                        {
                            AppShell.GSMStatus = (Structures.GSMStatus)CONVERTS.ByteToStructura(DataReceive, AppShell.GSMStatus);
                            AppShell.gsmPage.ShowGSMStatus();
                            // The status is shown first, then the log is requested as the second
                            // step of ReadLogGSM.
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadGSMLog, 0, 0, 0, 0);
                        }
                    case (UInt16)AppShell.CommandCodes.ReadGSMLog:
                        {
                            // With an empty log no text is shown, but the timer is still
                            // restarted.
                            if (DataReceive.Length > 0)
                            {
                                // Option2 splits the buffer: the bytes from Option2 to the end
                                // come first, then the bytes before it. For example, with 10 bytes
                                // and Option2 = 4, bytes 4..9 are followed by bytes 0..3. Option2
                                // is a byte, so the split point is at most 255.
                                string TerminalLog1 = CONVERTS.GetStringFromBytes(DataReceive, (UInt32)Option2, DataReceive.Length - Option2);
                                string TerminalLog2 = CONVERTS.GetStringFromBytes(DataReceive, 0, (UInt32)Option2);
                                string TerminalLog = TerminalLog1 + TerminalLog2;
                                AppShell.gsmPage.ShowTerminalLog(TerminalLog);
                            }
                            // Restarting the timer after each reply is the only follow-up on this
                            // page; no further request is sent from here.
                            AppShell.gsmPage.StartTimer();
                            break;
                        }
                    // Start, stop and SMS acknowledgements carry nothing that is parsed; they only
                    // restart the timer.
                    case (UInt16)AppShell.CommandCodes.GSMConnectionToServerStart:
                        {
                            AppShell.gsmPage.StartTimer();
                            break;
                        }
                    case (UInt16)AppShell.CommandCodes.GSMConnectionToServerStop:
                        {
                            AppShell.gsmPage.StartTimer();
                            break;
                        }
                    case (UInt16)AppShell.CommandCodes.GSMSendSMSText:
                        {
                            AppShell.gsmPage.StartTimer();
                            break;
                        }
                }
            }
            // Информация о WIFI соединении с сервером
            if (CurrentPage == AppShell.wifiPage)
            {
                // Same sequence as the GSM page, using the WIFI status and log commands. There is
                // no SMS case here.
                switch (Command)
                {
                    case (UInt16)AppShell.CommandCodes.ReadWIFIStatus:
                        {
                            AppShell.WIFIStatus = (Structures.WIFIStatus)CONVERTS.ByteToStructura(DataReceive, AppShell.WIFIStatus);
                            AppShell.wifiPage.ShowWIFIStatus();
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadWIFILog, 0, 0, 0, 0);
                        }
                    case (UInt16)AppShell.CommandCodes.ReadWIFILog:
                        {
                            if (DataReceive.Length > 0)
                            {
                                // Same split at Option2 as the GSM log, e.g. 10 bytes with Option2
                                // = 4 gives bytes 4..9 followed by bytes 0..3.
                                string TerminalLog1 = CONVERTS.GetStringFromBytes(DataReceive, (UInt32)Option2, DataReceive.Length - Option2);
                                string TerminalLog2 = CONVERTS.GetStringFromBytes(DataReceive, 0, (UInt32)Option2);
                                string TerminalLog = TerminalLog1 + TerminalLog2;
                                AppShell.wifiPage.ShowTerminalLog(TerminalLog);
                            }
                            AppShell.wifiPage.StartTimer();
                            break;
                        }
                    case (UInt16)AppShell.CommandCodes.WIFIConnectionToServerStart:
                        {
                            AppShell.wifiPage.StartTimer();
                            break;
                        }
                    case (UInt16)AppShell.CommandCodes.WIFIConnectionToServerStop:
                        {                           
                            AppShell.wifiPage.StartTimer();
                            break;
                        }
                }
            }

            //Страница настройки датчиков. 
            if (CurrentPage == AppShell.datchikiPage || CurrentPage == AppShell.paramColdWaterPage)
            {
                // Both sensor pages share one reload chain: setup, status, configuration string,
                // current readings, accumulated readings, then the page refresh.
                switch (Command)
                {
                    // Reply to SaveLoadTableWithConfigString.
                    case (UInt16)AppShell.CommandCodes.LoadSetupConfigString:
                        {
                            // On OK the whole reload chain starts, so every page shows what the
                            // device actually holds.
                            if (Option1 == (byte)AppShell.OptionsCommand.OK)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.userDialogs.Toast("Настройки установлены. Идет загрузка...");
                                });
                                return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadSetup, 0, 0, 0, 0);//Загрузка настроек
                            }
                            // This case also reloads, so the pages drop any edits the device did
                            // not accept.
                            if (Option1 == (byte)AppShell.OptionsCommand.CantWrite || Option1 == (byte)AppShell.OptionsCommand.NoCommand)//OCR не отрабатывает на разрыве
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.userDialogs.Alert("Установлена защита от записи!", "Настройка датчиков", "Ок");
                                });
                                return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadSetup, 0, 0, 0, 0);//Загрузка настроек
                            }
                            // ErrorValue shows a message and stops without reloading. Any other
                            // Option1 value leaves the switch and ends in false.
                            if (Option1 == (byte)AppShell.OptionsCommand.ErrorValue)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.userDialogs.Alert("Внутренняя ошибка устройства - нет связи с МК", "Настройка датчиков", "Ок");
                                });
                                return true;
                            }
                            break;
                        }
                    // Reached only when the page is still a sensor page; the reply replaces the
                    // shared setup table before the status is requested.
                    case (UInt16)AppShell.CommandCodes.ReadSetup:
                        {
                            AppShell.LoadTable = (Structures.LoadTable)CONVERTS.ByteToStructura(DataReceive, AppShell.LoadTable);
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadStat, 0, 0, 0, 0);
                        }
                    case (UInt16)AppShell.CommandCodes.ReadStat:
                        {
                            AppShell.StatusTable = (Structures.StatusTable)CONVERTS.ByteToStructura(DataReceive, AppShell.StatusTable);
                            // The info page is refreshed only if it has been created, since pages
                            // on AppShell can be null.
                            if (AppShell.infoPage != null) { AppShell.infoPage.ShowInfoData(); }
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadConfigurationVirtualVariable, 0, 0, 0, 0);
                        }
                    case (UInt16)AppShell.CommandCodes.ReadConfigurationVirtualVariable:
                        {
                            AppShell.ConfigurationVaribleString = new byte[DataReceive.Length];
                            DataReceive.CopyTo(AppShell.ConfigurationVaribleString, 0);
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadTekyshie, 0, 0, 0, 0);
                        }
                    case (UInt16)AppShell.CommandCodes.ReadTekyshie:
                        {
                            AppShell.TekyshieTable = (Structures.PokazaniyaTable)CONVERTS.ByteToStructura(DataReceive, AppShell.TekyshieTable);
                            // The picker refresh is queued to the main thread, and only if the
                            // current-readings page exists.
                            if (AppShell.tekyshiePage != null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.tekyshiePage.ShowPodSystemsInPicker();
                                });
                            }
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadNacoplen, 0, 0, 0, 0);
                        }
                    case (UInt16)AppShell.CommandCodes.ReadNacoplen:
                        {
                            AppShell.SummarnueTable = (Structures.SummarnueTable)CONVERTS.ByteToStructura(DataReceive, AppShell.SummarnueTable);
                            if (AppShell.nacoplenPage != null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.nacoplenPage.ShowPodSystemsInPicker();
                                });
                            }
                            // These pages are refreshed only at the end of the chain, once every
                            // table they read is loaded.
                            if (AppShell.paramColdWaterPage != null)
                            {
                                // These refresh calls are made directly on the calling thread,
                                // unlike the picker refreshes above, which are queued.
                                AppShell.paramColdWaterPage.ShowColdWaterOptions();
                            }
                            if (AppShell.datchikiTemperaturePage != null)
                            {
                                AppShell.datchikiTemperaturePage.ShowPeremens();
                            }
                            if (AppShell.datchikiDavleniyaPage != null)
                            {
                                AppShell.datchikiDavleniyaPage.ShowPeremens();
                            }
                            if (AppShell.datchikiRasxodaPage != null)
                            {
                                AppShell.datchikiRasxodaPage.ShowPeremens();
                            }
                            return true;
                        }
                }
            }
            //Страница настроек. 
            if (CurrentPage == AppShell.optionsPage)
            {
                // Options page: each save reply carries the table as the device now holds it, and
                // that table is parsed whatever the result code was.
                switch (Command)
                {
                    // Reply to SaveLoadTable. The message depends on Option1, but the LoadTable is
                    // replaced and the page redrawn in every case.
                    case (UInt16)AppShell.CommandCodes.InstallLoadTable:
                        {
                            if (Option1 == (byte)AppShell.OptionsCommand.OK)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.userDialogs.Toast("Настройки успешно установлены");
                                });
                            }
                            if (Option1 == (byte)AppShell.OptionsCommand.CantWrite)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.userDialogs.Alert("Установлена защита от записи!", "Настройки тепловычислителя", "Ок");
                                });
                            }
                            if (Option1 == (byte)AppShell.OptionsCommand.ErrorValue)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.userDialogs.Alert("Внутренняя ошибка устройства - нет связи с МК", "Настройки тепловычислителя", "Ок");
                                });
                            }
                            // Because the reply table is parsed even after CantWrite, the page
                            // shows the device's values rather than the rejected edits.
                            AppShell.LoadTable = (Structures.LoadTable)CONVERTS.ByteToStructura(DataReceive, AppShell.LoadTable);
                            if (AppShell.optionsPage != null) { AppShell.optionsPage.ShowOptions(); }
                            // The status is read after a setup change; its reply below ends the
                            // exchange.
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadStat, 0, 0, 0, 0);
                        }
                    case (UInt16)AppShell.CommandCodes.ReadStat:
                        {
                            AppShell.StatusTable = (Structures.StatusTable)CONVERTS.ByteToStructura(DataReceive, AppShell.StatusTable);
                            if (AppShell.infoPage != null) { AppShell.infoPage.ShowInfoData(); }
                            return true;
                        }
                    // Reply to SaveNotSecurityOptionsTable. Any Option1 other than OK shows the
                    // same error message.
                    case (UInt16)AppShell.CommandCodes.InstallNSOptions:
                        {
                            if (Option1 == (byte)AppShell.OptionsCommand.OK)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.userDialogs.Toast("Настройки успешно установлены");
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.userDialogs.Alert("Внутренняя ошибка устройства - нет связи с МК", "Настройки", "Ок");
                                });
                            }
                            // As with the setup table, the device's copy is parsed and shown
                            // regardless of the result code.
                            AppShell.NotSecurityOptionsTable = (Structures.NotSecurityOptionsTable)CONVERTS.ByteToStructura(DataReceive, AppShell.NotSecurityOptionsTable);
                            if (AppShell.optionsPage != null) { AppShell.optionsPage.ShowNotSecurityOptions(); }
                            return true;
                        }
                }
            }

            //Страница алгоритмов подсистем учета. 
            if (CurrentPage == AppShell.algoritmsPage)
            {
                // Algorithms page: add and delete replies share one handler, and only success
                // starts the reload chain.
                switch (Command)
                {
                    case (UInt16)AppShell.CommandCodes.InstalAlgorithms:
                    case (UInt16)AppShell.CommandCodes.IndividualAlgorithms:
                        {
                            // The Option1 values map to these messages: CantWrite gives the
                            // subsystem-error text, NoCommand gives the write-protection text, and
                            // any value other than OK gives the internal-error text.
                            switch (Option1)
                            {
                                case (byte)AppShell.OptionsCommand.CantWrite:
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            AppShell.userDialogs.Alert("Ошибка в подсистемах учета ТЭ", "Подсистемы учета", "Ок");
                                        });
                                        break;
                                    }
                                case (byte)AppShell.OptionsCommand.OK:
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            AppShell.userDialogs.Toast("Подсистема учета ТЭ успешно изменена...");
                                        });
                                        // Success reloads setup and everything after it, so the
                                        // subsystem list and the other pages match the device.
                                        return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadSetup, 0, 0, 0, 0);
                                    }
                                case (byte)AppShell.OptionsCommand.NoCommand:
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            AppShell.userDialogs.Alert("Установлена защита от записи!", "Подсистемы учета", "Ок");
                                        });
                                        break;
                                    }

                                default:
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            AppShell.userDialogs.Alert("Внутренняя ошибка устройства - нет связи с МК", "Подсистемы учета", "Ок");
                                        });
                                        break;
                                    }
                            }
                            // Every non-OK result ends here with true, and no reload follows.
                            return true;
                        }
                    // Same setup, status, configuration and readings chain as on the sensor pages,
                    // with extra refreshes at the end.
                    case (UInt16)AppShell.CommandCodes.ReadSetup:
                        {
                            AppShell.LoadTable = (Structures.LoadTable)CONVERTS.ByteToStructura(DataReceive, AppShell.LoadTable);
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadStat, 0, 0, 0, 0);
                        }
                    case (UInt16)AppShell.CommandCodes.ReadStat:
                        {
                            AppShell.StatusTable = (Structures.StatusTable)CONVERTS.ByteToStructura(DataReceive, AppShell.StatusTable);
                            if (AppShell.infoPage != null) { AppShell.infoPage.ShowInfoData(); }
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadConfigurationVirtualVariable, 0, 0, 0, 0);
                        }
                    case (UInt16)AppShell.CommandCodes.ReadConfigurationVirtualVariable:
                        {
                            AppShell.ConfigurationVaribleString = new byte[DataReceive.Length];
                            DataReceive.CopyTo(AppShell.ConfigurationVaribleString, 0);
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadTekyshie, 0, 0, 0, 0);
                        }
                    case (UInt16)AppShell.CommandCodes.ReadTekyshie:
                        {
                            AppShell.TekyshieTable = (Structures.PokazaniyaTable)CONVERTS.ByteToStructura(DataReceive, AppShell.TekyshieTable);                            
                            if (AppShell.tekyshiePage != null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.tekyshiePage.ShowPodSystemsInPicker();
                                });
                            }
                            return await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadNacoplen, 0, 0, 0, 0);
                        }
                    case (UInt16)AppShell.CommandCodes.ReadNacoplen:
                        {
                            AppShell.SummarnueTable = (Structures.SummarnueTable)CONVERTS.ByteToStructura(DataReceive, AppShell.SummarnueTable);
                            if (AppShell.nacoplenPage != null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.nacoplenPage.ShowPodSystemsInPicker();
                                });
                            }
                            if (AppShell.paramColdWaterPage != null)
                            {
                                AppShell.paramColdWaterPage.ShowColdWaterOptions();
                            }
                            if (AppShell.datchikiTemperaturePage != null)
                            {
                                AppShell.datchikiTemperaturePage.ShowPeremens();
                            }
                            if (AppShell.datchikiDavleniyaPage != null)
                            {
                                AppShell.datchikiDavleniyaPage.ShowPeremens();
                            }
                            if (AppShell.datchikiRasxodaPage != null)
                            {
                                AppShell.datchikiRasxodaPage.ShowPeremens();
                            }
                            // Called directly on the calling thread, after all the tables above
                            // have been filled.
                            AppShell.algoritmsPage.AlgoritmsLoadAllPodsystemsTY();
                            if (AppShell.addNewPodsystemPage != null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.addNewPodsystemPage.AlgoritmsLoadCountNotUsedChenals();
                                });
                            }                            
                            // The toast is queued after the page refreshes, so it is shown last.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                AppShell.userDialogs.Toast("Алгоритмы подсистем учета ТЭ загружены");
                            });
                            if (AppShell.arxivPageShow != null)
                            {
                                //Обновим пикер подсистем в расчетах
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    AppShell.arxivPageShow.ShowPodSystemSonPicker();
                                });
                            }                                                        
                            return true;
                        }
                }
            }
            // Reached when the page matched no branch, the command matched no case on that page,
            // or a branch left its switch through break.
            return false;
        }
              
        /// <summary>
        /// async void: the caller cannot await this or see SendData's result. The reply is handled
        /// later by the branch for whichever page is then showing.
        /// </summary>
        public async void UpdateTekyshiePokazaniya()
        {
            await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadTekyshie, 0, 0, 0, 0);
        }

        /// <summary>
        /// Fire-and-forget request for accumulated readings; the reply is handled like the one
        /// above.
        /// </summary>
        public async void UpdateNacoplenPokazaniya()
        {
            await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadNacoplen, 0, 0, 0, 0);
        }

        /// <summary>
        /// Maps typeData to one of four archive commands, using AppShell's row constants rather
        /// than the ones declared in this class. A typeData that matches none of them sends
        /// nothing.
        /// </summary>
        public async void ReadArxivData(int typeData, byte ParamReadArxiv, Structures.datetime ArxivDateTime )
        {
            // The requested date-time is serialized and sent as the payload, and ParamReadArxiv
            // travels as Option1.
            byte[] BuferTime = CONVERTS.StructuraToByte(ArxivDateTime);
            switch (typeData)
            {
                case AppShell.ChasovueRow: { await AppShell.SendData(BuferTime, (UInt16)AppShell.CommandCodes.ReadArxivChasov, ParamReadArxiv, 0, 0, 0); break; }
                case AppShell.SytochnueRow: { await AppShell.SendData(BuferTime, (UInt16)AppShell.CommandCodes.ReadArxivSytoch, ParamReadArxiv, 0, 0, 0); break; }
                case AppShell.MesyachnueRow: { await AppShell.SendData(BuferTime, (UInt16)AppShell.CommandCodes.ReadArxivMesych, ParamReadArxiv, 0, 0, 0); break; }
                case AppShell.SummarnueRow: { await AppShell.SendData(BuferTime, (UInt16)AppShell.CommandCodes.ReadArxivSummar, ParamReadArxiv, 0, 0, 0); break; }
            }
        }
        /// <summary>
        /// Overload that reads with MoreOrEqual.
        /// </summary>
        public void ReadArxivData(int typeData, Structures.datetime ArxivDateTime)
        {
            ReadArxivData(typeData, MoreOrEqual, ArxivDateTime);
        }

        /// <summary>
        /// Starts a GSM connection to the server; the acknowledgement only restarts the GSM page
        /// timer.
        /// </summary>
        public async void GSMStartConnectToServer()
        {
            await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.GSMConnectionToServerStart, 0, 0, 0, 0);
        }
        /// <summary>
        /// Stops the GSM connection; the acknowledgement only restarts the GSM page timer.
        /// </summary>
        public async void GSMStopConnectToServer()
        {
            await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.GSMConnectionToServerStop, 0, 0, 0, 0);
        }
        /// <summary>
        /// The text is converted to bytes by GetBytesFromASCIIString and sent as the payload. The
        /// reply restarts the GSM page timer.
        /// </summary>
        public async void SendSMS(string SendSMStext)
        {
            Byte[] ASCIIbytes = CONVERTS.GetBytesFromASCIIString(SendSMStext);
            await AppShell.SendData(ASCIIbytes, (UInt16)AppShell.CommandCodes.GSMSendSMSText, 0, 0, 0, 0);
        }
        /// <summary>
        /// Sends the status request; its reply triggers the log request, which is why no log
        /// command is sent here.
        /// </summary>
        public async void ReadLogGSM()
        {
            await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadGSMStatus, 0, 0, 0, 0);
        }

        /// <summary>
        /// Starts a WIFI connection to the server; the acknowledgement only restarts the WIFI page
        /// timer.
        /// </summary>
        public async void WIFIStartConnectToServer()
        {
            await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.WIFIConnectionToServerStart, 0, 0, 0, 0);
        }
        /// <summary>
        /// Stops the WIFI connection; the acknowledgement only restarts the WIFI page timer.
        /// </summary>
        public async void WIFIStopConnectToServer()
        {
            await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.WIFIConnectionToServerStop, 0, 0, 0, 0);
        }       
        /// <summary>
        /// Sends the WIFI status request; its reply triggers the log request.
        /// </summary>
        public async void ReadLogWIFI()
        {
            await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.ReadWIFIStatus, 0, 0, 0, 0);
        }
        /// <summary>
        /// The result is reported only while the service page is showing, through the DevArxClear
        /// branch.
        /// </summary>
        public async void ClearArxivDevice()
        {
            await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.DevArxClear, 0, 0, 0, 0);
        }
        /// <summary>
        /// The result is reported only while the service page is showing, through the DevNakopClear
        /// branch.
        /// </summary>
        public async void ClearNacoplenPokaz()
        {
            await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.DevNakopClear, 0, 0, 0, 0);
        }
        /// <summary>
        /// Serializes whatever AppShell.LoadTable holds at this moment, so edits must be written
        /// there first. The reply is handled by the sensor-page branch.
        /// </summary>
        public async void SaveLoadTableWithConfigString()
        {
            byte[] BufferLoadTable = CONVERTS.StructuraToByte(AppShell.LoadTable);
            await AppShell.SendData(BufferLoadTable, (UInt16)AppShell.CommandCodes.LoadSetupConfigString, 0, 0, 0, 0);
        }
        /// <summary>
        /// Sends the same table under InstallLoadTable; the reply is handled by the options-page
        /// branch.
        /// </summary>
        public async void SaveLoadTable()
        {
            byte[] BufferLoadTable = CONVERTS.StructuraToByte(AppShell.LoadTable);
            await AppShell.SendData(BufferLoadTable, (UInt16)AppShell.CommandCodes.InstallLoadTable, 0, 0, 0, 0);
        }
        /// <summary>
        /// Serializes the current NotSecurityOptionsTable; the reply is parsed back into it on the
        /// options page.
        /// </summary>
        public async void SaveNotSecurityOptionsTable()
        {
            byte[] BufferLoadTable = CONVERTS.StructuraToByte(AppShell.NotSecurityOptionsTable);
            await AppShell.SendData(BufferLoadTable, (UInt16)AppShell.CommandCodes.InstallNSOptions, 0, 0, 0, 0);
        }
        /// <summary>
        /// Sends IndividualAlgorithms with no payload and all options zero. The reply goes through
        /// the same handler as an add.
        /// </summary>
        public async void AlgoritmsDelete()
        {
            await AppShell.SendData(null, (UInt16)AppShell.CommandCodes.IndividualAlgorithms, 0, 0, 0, 0);
        }
        /// <summary>
        /// Serializes one subsystem and sends it. On OK, the algorithms page reloads the whole
        /// setup chain.
        /// </summary>
        public async void AlgoritmsAddPodSystemaYchetaTY(Structures.PodSystemaYchetaTY podSystemaYchetaTY)
        {
            byte[] BufferAlgoritms = CONVERTS.StructuraToByte(podSystemaYchetaTY);
            await AppShell.SendData(BufferAlgoritms, (UInt16)AppShell.CommandCodes.InstalAlgorithms, 0, 0, 0, 0);
        }


    }
}
