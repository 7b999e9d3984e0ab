// Part of the stand-in for the Android host: does what MainActivity does on a phone, and no more. It starts the
// headless platform, reads the privacy policy asset, gives the app a folder and a downloads folder, puts the
// simulated calculators on the air and creates the real CymeZo.App.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Calculator;
using Plugin.BLE;
using Xamarin.Forms;

namespace Headless
{
    public class Phone
    {
        public static MainThreadDispatcher Dispatcher { get; private set; }
        public readonly BluetoothLE Radio = new BluetoothLE();
        public readonly string AppFolder, DownloadsFolder;
        /// <summary>What the share sheet was asked to share (the last file's path).</summary>
        public static string Shared;

        /// <summary>Starts the headless platform once: its UI thread runs on a thread of its own.</summary>
        public static void StartPlatform()
        {
            if (Dispatcher != null) return;
            // A phone set to Russian, as the app's number fields expect.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("ru-RU");
            Dispatcher = new MainThreadDispatcher();
            HeadlessForms.Init(Dispatcher, Device.Android);
            HeadlessEssentials.Install();
            HeadlessForms.OpenUriHandler = uri => Acr.UserDialogs.UserDialogs.Show("[open] " + uri);
            var ready = new ManualResetEventSlim();
            new Thread(() => Dispatcher.Run(() => { ready.Set(); return new TaskCompletionSource<bool>().Task; })) { IsBackground = true, Name = "UI" }.Start();
            ready.Wait();
        }

        public Phone(string folder, params HeatCalculator[] calculators)
        {
            AppFolder = Path.Combine(folder, "files");
            DownloadsFolder = Path.Combine(folder, "Download");
            Directory.CreateDirectory(AppFolder);
            Directory.CreateDirectory(DownloadsFolder);
            foreach (var calculator in calculators) calculator.PutOnAir((Adapter)Radio.Adapter);
        }

        /// <summary>MainActivity's OnCreate: creates the app on the UI thread.</summary>
        public void Start()
        {
            string privacyPolicyText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "PrivacyPolicy.txt"));
            Dispatcher.Send(_ =>
            {
                var app = new CymeZo.App(Radio, AppFolder, DownloadsFolder, privacyPolicyText);
                Application.Current = app;
                HeadlessForms.AttachApp(app);
            }, null);
        }

        /// <summary>Runs an action on the UI thread and waits for it.</summary>
        public static T OnUI<T>(Func<T> f) { T result = default; Dispatcher.Send(_ => result = f(), null); return result; }
    }
}
