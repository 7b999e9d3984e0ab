/*
 * Keeps the app's shared state in static fields: the outgoing send delegate, the disconnect
 * callback, page references, the device tables and the load progress dialog. The constructor
 * stores the host's callbacks and paths, builds the shell UI, allocates the eight-entry subsystem
 * array and creates the DataManager. CreateForm then makes the shell the main page, opens a
 * progress dialog and sends command 1. Incoming frames arrive through ReceiveData and are handed
 * to the DataManager. Progress is driven by calling ProgressBarClearAndSetDivides and then
 * ProgressBarIncrement once per step until the dialog hides at 100%.
 */
using BelmeZa.Models;
using BelmeZa.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using Acr.UserDialogs;
using System.Diagnostics;
using BelmeZa.Structures;

namespace BelmeZa
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        /// <summary>
        /// Outgoing frame: an optional payload, a 16-bit command and four option bytes. The awaited
        /// bool is returned by whatever the constructor was given.
        /// </summary>
        public delegate Task<bool> DataEventHandler(byte[] Data, UInt16 Command, byte Option1, byte Option2, byte Option3, byte Option4);
        /// <summary>
        /// Created in the constructor, so ReceiveData can only be called after an AppShell exists.
        /// </summary>
        public static DataManager dataManager;
        public static DataEventHandler SendData;

        public delegate void CloseConnect();
        public static CloseConnect closeConnect;

        /// <summary>
        /// Percent added per ProgressBarIncrement call. For example, Divides 25 gives 25, 50, 75,
        /// 100 over four calls.
        /// </summary>
        static private double ProgressBarDivide = 1;
        static private double ProgressBarCountDouble = 0;

        //Страницы
        public static InfoPage infoPage;
        public static TekyshiePage tekyshiePage;
        public static NacoplenPage nacoplenPage;
        public static ArxivPageShow arxivPageShow;
        public static ArxivPageLoad arxivPageLoad;
        public static AlgoritmsPage algoritmsPage;
        public static ParamColdWaterPage paramColdWaterPage;
        public static AddNewPodsystemPage addNewPodsystemPage;
        public static GSMPage gsmPage;
        public static WIFIPage wifiPage;
        public static ServicePage servicePage;
        public static OptionsPage optionsPage;
        public static DatchikiPage datchikiPage;
        public static DatchikiTemperaturePage datchikiTemperaturePage;
        public static DatchikiDavleniyaPage datchikiDavleniyaPage;
        public static DatchikiRasxodaPage datchikiRasxodaPage;

        public static PokazaniyaFunctions pokazaniyaFunctions;

        public static IUserDialogs userDialogs;
        public static Byte AlgoritmsCountLoadedSystemTY;
        public static byte[] ConfigurationVaribleString;
        public static IdentificationTable IdentificationTable; //Структура для описания Идентификационной таблицы;
        public static LoadTable LoadTable; //Структура для описания таблицы Нагрузки (пределы измерений);
        public static NotSecurityOptionsTable NotSecurityOptionsTable; //Структура для описания таблицы параметров ШТАТНО-ЗАЛОЖИМЫХ, которые можно менять без ввода пароля;
        /// <summary>
        /// The constructor allocates this array with 8 default entries.
        /// </summary>
        public static PodSystemaYchetaTY[] PodSystemaYchetaTY; //Массив из 8 подсистем учета ТЭ
        public static StatusTable StatusTable; //Структура для описания статуса ШТАТНО-ЗАЛОЖИМЫХ дискретных настроек;
        public static PokazaniyaTable TekyshieTable; //Содержит в себе Текущие значения накопленных объемов и тепла и всех активных температур, давлений и расходов
        public static SummarnueTable SummarnueTable;
        public static PokazaniyaTable ReadArxivPokazaniyaTable;
        public static SummarnueTable ReadArxivSummarnueTable;
        public static Structures.GSMStatus GSMStatus; //Структура для описания статуса GSM модема;
        public static Structures.WIFIStatus WIFIStatus; //Структура для описания статуса Wi-Fi модема;

        /// <summary>
        /// Created by CreateForm, and ProgressBarShowPercent uses it without a check, so progress
        /// calls must come after CreateForm.
        /// </summary>
        public static IProgressDialog ProgressBarForLoadData;
        public static string ApplicationPath;
        public static string DirectoryDownloadsPath;


        public AppShell(DataEventHandler SendData_in, byte[] IdentificationTable_bytes, CloseConnect closeConnect_in, string ApplicationPath_in, string DirectoryDownloadsPath_in)
        {
            ApplicationPath = ApplicationPath_in;
            DirectoryDownloadsPath = DirectoryDownloadsPath_in;

            SendData = SendData_in;
            closeConnect = closeConnect_in;

            InitializeComponent();
            Routing.RegisterRoute(nameof(InfoPage), typeof(InfoPage));
            VersionTracking.Track();
            // If the assembly has no version, the ?. operator leaves only the prefix text.
            VersionModuleLabel.Text = "Версия модуля v" + Assembly.GetAssembly(typeof(AppShell)).GetName().Version?.ToString();
            userDialogs = UserDialogs.Instance;
            PodSystemaYchetaTY = new PodSystemaYchetaTY[8];
            pokazaniyaFunctions = new PokazaniyaFunctions();
            dataManager = new DataManager();
        }

        public static void ProgressBarClearAndSetDivides(double Divides)
        {
            // Resets the count so a new load starts again from 0%.
            ProgressBarDivide = Divides;
            ProgressBarCountDouble = 0;
        }

        public static void ProgressBarIncrement()
        {
            // Once the count passes 99 the dialog has already been hidden, so further increments
            // do nothing.
            if (ProgressBarCountDouble > 99)
                return;
            ProgressBarCountDouble += ProgressBarDivide;
            // The cast truncates. With Divides 33.4 the steps show 33, then 66 (from 66.8), then
            // 100.2, which is clamped to 100.
            ProgressBarShowPercent((int)ProgressBarCountDouble);
        }
        public static void ProgressBarShowPercent(int Percent)
        {
            if (Percent > 100)
                Percent = 100;
            // The dialog is UI, so the update is queued on the main thread. Percent is captured
            // after clamping.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Exactly 100 closes the dialog instead of showing a full bar. Any lower value
                // only updates the displayed percent.
                if (Percent != 100)
                {
                    ProgressBarForLoadData.PercentComplete = Percent;
                }
                else
                    ProgressBarForLoadData.Hide();
            });
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it or catch errors from SendData.
        /// The MainPage switch is only queued, so it may run after the dialog is shown. Command 1
        /// is sent with a null payload and all option bytes set to zero.
        /// </summary>
        public async void CreateForm()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = this;
            });
            ProgressBarForLoadData = userDialogs.Progress("Загрузка");
            await SendData(null, 1, 0, 0, 0, 0);
        }


        private void CloseConnect_OnMenuItemClicked(object sender, EventArgs e)
        {
            // Disconnecting is left to the callback the host passed to the constructor.
            closeConnect();
        }

        private void AppClose_OnMenuItemClicked(object sender, EventArgs e)
        {
            // Ends the process at once, with no further cleanup code in this class.
            Process.GetCurrentProcess().Kill();
        }

        public async void ReceiveData(UInt16 Command, byte Option1, byte Option2, byte Option3, byte Option4, byte[] DataReceive)
        {
            // Because this is async void, exceptions from DataReceiveManager are not returned to
            // the caller.
            await dataManager.DataReceiveManager(Command, Option1, Option2, Option3, Option4, DataReceive);
        }
    }
}
