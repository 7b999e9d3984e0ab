using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Essentials;
using CyveRel.Views;
using Acr.UserDialogs;

namespace CyveRel
{
    public partial class AppShell : Shell
    {
        //Команды протокола вычислителя
        public enum CommandCodes : UInt16
        {
            NewConnection = 1,                      //Первое подключение
            ReadID = 2,                             //Идентификация
            ReadID2,                                //Таблица идентификации
            ReadDateTime,                           //Дата-время
            ReadSetup,                              //Таблица настроек
            ReadNSOptions,                          //Настройки без пароля
            ReadPostNum,                            //Подсистема учета (Option1 - номер)
            ReadConfigurationVirtualVariable,       //Конфигурационная строка
            ReadTekyshie,                           //Текущие показания
            ReadNacoplen,                           //Накопленные показания
            ReadTrevogi,                            //Таблица состояния (при подключении)
            ReadStat,                               //Таблица состояния
            DevArxClear,                            //Очистка журнала
            DevNakopClear,                          //Сброс накопленных
            ReadArxivChasov,                        //Часовой архив (Option1 - условие поиска)
            ReadArxivSytoch,                        //Суточный архив
            ReadArxivMesych,                        //Месячный архив
            ReadArxivSummar,                        //Суммарный архив
            ReadGSMStatus,
            ReadGSMLog,                             //Журнал GSM (Option2 - позиция записи)
            GSMConnectionToServerStart,
            GSMConnectionToServerStop,
            GSMSendSMSText,
            ReadWIFIStatus,
            ReadWIFILog,                            //Журнал WIFI (Option2 - позиция записи)
            WIFIConnectionToServerStart,
            WIFIConnectionToServerStop,
            LoadSetupConfigString,                  //Запись настроек датчиков и хол. воды
            InstallLoadTable,                       //Запись настроек вычислителя
            InstallNSOptions,                       //Запись настроек без пароля
            InstalAlgorithms,                       //Добавление подсистемы учета
            IndividualAlgorithms,                   //Удаление последней подсистемы учета
        }

        //Результат выполнения команды (Option1 ответа)
        public enum OptionsCommand : byte
        {
            OK = 1,                                 //Выполнено (для архива: запись есть)
            CantWrite,                              //Защита от записи
            NoCommand,                              //Команда не выполнена
            ErrorValue,                             //Ошибка значения
        }

        public const int ChasovueRow = DataManager.ChasovueRow;
        public const int SytochnueRow = DataManager.SytochnueRow;
        public const int MesyachnueRow = DataManager.MesyachnueRow;
        public const int SummarnueRow = DataManager.SummarnueRow;

        public static DataManager dataManager;                                  //Объект менеджера данных, он обрабатывает полученные команды и данные из вычислителя
        /// <summary>
        /// The starting value of 1 means one percent per increment until a divisor is set.
        /// </summary>
        private static double ProgressBarDivide = 1;                            //Делитель для инкрементации прогресс бара, остаток добавляется в конце
        private static double ProgressBarCountDouble = 0;                       //Переменная для точной инкрементации прогресс бара

        public delegate System.Threading.Tasks.Task<bool> DataEventHandler(byte[] Data, UInt16 Command, byte Option1, byte Option2, byte Option3, byte Option4);//Шаблон события для отправки данных на сервер
        public static AppShell.DataEventHandler SendData;                       //Событие для отправки данных на сервер
        public delegate void CloseConnect();                                    //Шаблон события для закрытия соединения
        public static AppShell.CloseConnect closeConnect; 
        public static InfoPage infoPage;                                        //Информация о приборе
        public static TekyshiePage tekyshiePage;                                //Отображение текущих данных
        public static NacoplenPage nacoplenPage;                                //Отображение накопленных за неделю и месяц значений
        public static ArxivPageShow arxivPageShow;                              //Отображение данных из прочитанного архива
        public static ArxivPageLoad arxivPageLoad;                              //Отрисовка прогресса загрузки архива
        public static AlgoritmsPage algoritmsPage;                              //Отрисовка затраченных потоком данных для каждого алгоритма теплоучета
        public static ParamColdWaterPage paramColdWaterPage;                    //Параметры ХВС для каждой СУ
        public static AddNewPodsystemPage addNewPodsystemPage;                  //Добавление новой СУ
        public static GSMPage gsmPage;                                          //Сведения о GSM-терминале и чтение буфера сообщений SMS
        public static WIFIPage wifiPage;                                        //Сведения о WIFI-терминале
        public static ServicePage servicePage;                                  //Сервисные функции
        public static OptionsPage optionsPage;                                  //Настройки вычислителя
        public static DatchikiPage datchikiPage;                                //Датчики
        public static DatchikiTemperaturePage datchikiTemperaturePage;          //Настройки датчика температуры
        public static DatchikiDavleniyaPage datchikiDavleniyaPage;              //Настройки датчика давления
        public static DatchikiRasxodaPage datchikiRasxodaPage;                  //Настройки датчика расхода
        public static ViewModels.DatchikiRasxodaModel datchikiRasxodaModel;     //Карточка датчика расхода

        public static PokazaniyaFunctions pokazaniyaFunctions;                  //Функции для работы с показаниями

        public static IUserDialogs userDialogs;                                 //Отображение диалоговых окон на мобильном устройстве

        //Глобальные переменные
        public static byte AlgoritmsCountLoadedSystemTY = 0;                    //Количество загруженных алгоритмов учета в текущей СУ
        public static byte[] ConfigurationVaribleString;                        //Конфигурационные переменные из прочитанного архива
        public static Structures.IdentificationTable IdentificationTable;       //Таблица идентификации вычислителя
        public static Structures.LoadTable LoadTable;                           //Показания нагрузок
        public static Structures.NotSecurityOptionsTable NotSecurityOptionsTable;//Настройки вычислителя
        public static Structures.PodSystemaYchetaTY[] PodSystemaYchetaTY;       //Подсистемы учета тепловой энергии
        public static Structures.StatusTable StatusTable;                       //Таблица состояния вычислителя
        public static Structures.PokazaniyaTable TekyshieTable;                 //Показания текущие
        public static Structures.SummarnueTable SummarnueTable;                 //Показания накопленные
        public static Structures.PokazaniyaTable ReadArxivPokazaniyaTable;      //Показания текущие из прочитанного архива
        public static Structures.SummarnueTable ReadArxivSummarnueTable;        //Показания накопленные из прочитанного архива
        public static Structures.GSMStatus GSMStatus;                           //Статус GSM-терминала
        public static Structures.WIFIStatus WIFIStatus;                         //Статус WIFI-терминала

        public static IProgressDialog ProgressBarForLoadData;                   //Сообщение о процессе выполнения действия с возможностью прерывания

        public static string ApplicationPath;                                   //Временная папка, отведенная для приложения
        public static string DirectoryDownloadsPath;                            //Корневая папка для записи файлов

        public AppShell(DataEventHandler SendData_in, Byte[] IdentificationTable_bytes, CloseConnect closeConnect_in, string ApplicationPath_in, string DirectoryDownloadsPath_in)
        {
            ApplicationPath = ApplicationPath_in;
            DirectoryDownloadsPath = DirectoryDownloadsPath_in;

            // The send and disconnect handlers are stored before the UI is built, since pages and
            // the data manager call them through these static fields.
            SendData = SendData_in;
            closeConnect = closeConnect_in;

            InitializeComponent();
            // The first replies are taken for the info page while no page of this shell is shown
            // yet (the current page and infoPage are then both null), so the page of an earlier
            // connection must not stay registered.
            infoPage = null;

            Routing.RegisterRoute(nameof(InfoPage), typeof(InfoPage));

            VersionTracking.Track();
            var version = Assembly.GetAssembly(typeof(AppShell)).GetName().Version;
            VersionModuleLabel.Text = "Версия модуля v" + version;


            userDialogs = UserDialogs.Instance;

            // Room is made for eight heat-metering subsystems. The elements stay unset until data
            // for them arrives.
            PodSystemaYchetaTY = new Structures.PodSystemaYchetaTY[8];
            pokazaniyaFunctions = new PokazaniyaFunctions();
            // The data manager is created last, after the dialogs and the readings helper it may
            // rely on.
            dataManager = new DataManager();

        }


        //Очищаем делитель, и прогресс бар
        public static void ProgressBarClearAndSetDivides(double Divides)
        {
            // The step is the percent added per increment. For example, 20 gives five increments
            // to 100, which hides the dialog.
            ProgressBarDivide = Divides;
            ProgressBarCountDouble = 0;
        }

        //Увеличиваем прогресс бар на малую ступень
        public static void ProgressBarIncrement()
        {
            // The counter stops growing once it passes 99. With a step of 33.3, three increments
            // reach 99.9, which truncates to 99, so the dialog stays open. The closing
            // ShowPercent(100) then adds the remainder and hides the dialog.
            if (ProgressBarCountDouble > 99) return;
            ProgressBarCountDouble += ProgressBarDivide;
            ProgressBarShowPercent((int)ProgressBarCountDouble);
        }

        //Увеличиваем прогресс бар сразу на нужный процент
        public static void ProgressBarShowPercent(int Percent)
        {
            // Any value above 100 is clamped to 100, so an overshoot still closes the dialog
            // rather than setting an out-of-range percent.
            if (Percent > 100) Percent = 100;
            // Progress changes are triggered from incoming meter data, so they are posted to the
            // main thread, where UI objects may be touched.
            Device.BeginInvokeOnMainThread(() => {

                // Reaching exactly 100 hides the dialog instead of updating it. The dialog must
                // have been created by CreateForm before any percent is shown, or this
                // dereferences null.
                if (Percent == 100)
                {
                    ProgressBarForLoadData.Hide();
                }
                else
                {
                    ProgressBarForLoadData.PercentComplete = Percent;
                }

            });
        }

        public async void CreateForm()
        {
            // Switching MainPage is only queued to the main thread, so it may complete after the
            // dialog below is shown.
            Device.BeginInvokeOnMainThread(() => {
                Application.Current.MainPage = this;
            });

            // The dialog is created before the first request is sent, because the responses drive
            // ProgressBarIncrement and ProgressBarShowPercent.
            ProgressBarForLoadData = userDialogs.Progress("Загрузка");

            // NewConnection with all options zero starts the first-connection polling.
            await SendData(null, (UInt16)CommandCodes.NewConnection, 0, 0, 0, 0);//Запускаем опрашивалку первого подключения
        }

        //Эта процедура вызывается при получении новых данных и отправляет их на обработку
        public async void ReceiveData(UInt16 Command, byte Option1, byte Option2, byte Option3, byte Option4, byte[] DataReceive)
        {  
            // Being async void, any exception from processing is not returned to the caller that
            // delivered the data.
            await AppShell.dataManager.DataReceiveManager(Command, Option1, Option2, Option3, Option4, DataReceive);//отправляем данные на обработку
        }
        

        private void CloseConnect_OnMenuItemClicked(object sender, EventArgs e)
        {
            // Disconnecting is left to the handler passed in by the host.
            closeConnect();    
        }

        private void AppClose_OnMenuItemClicked(object sender, EventArgs e)
        {
            // Killing the process ends the app at once, without the normal lifecycle shutdown.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }
}
