using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CymeZo.Views;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace CymeZo
{
    /// <summary>
    /// The application: holds the link, the frame parser and the data manager that every page reaches
    /// through these statics, and shows the login page first.
    /// </summary>
    public class App : Application
    {
        public delegate Task<bool> SendDataEventHandler(byte[] Data, UInt16 Command, byte Option1, byte Option2, byte Option3, byte Option4);

        public static IUserDialogs userDialogs;
        public static LoginPage loginPage;
        public static BluetoothClass BLEClass;
        public static Protocol protocolData;
        public static DataManager dataManager;
        public static object ModuleClass;                                      //Загруженный модуль версии ПО (его AppShell)
        public static Structures.IdentificationTable IdentificationTable;
        public static string ApplicationPath;                                   //Папка приложения
        public static string DirectoryDownloadsPath;                            //Папка загрузок
        public static string PrivacyPolicyContent;                              //Политика конфиденциальности (HTML)

        public App(IBluetoothLE ble, string applicationPath, string downloadsPath, string privacyPolicyText)
        {
            // The module shells take their colours from here.
            Resources = new ResourceDictionary { { "Primary", Color.FromHex("#2196F3") } };
            ApplicationPath = applicationPath;
            DirectoryDownloadsPath = downloadsPath;
            PrivacyPolicyContent = privacyPolicyText;
            userDialogs = UserDialogs.Instance;

            // The login page scans as soon as it is created, so the link must exist first.
            protocolData = new Protocol();
            dataManager = new DataManager();
            BLEClass = new BluetoothClass(ble);
            loginPage = new LoginPage();
            MainPage = new NavigationPage(loginPage);
        }

        //Отключение от устройства (пункт меню модуля)
        public static void CloseConnect()
        {
            ModuleClass = null;
            if (BLEClass.IsConnected())
                BLEClass.DisconnectDevice();
        }
    }
}
