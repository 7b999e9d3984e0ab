/*
 * Tests the core flow on the headless phone. It covers the login list and its rescans, connecting
 * and loading the module for two firmware versions, and rejecting an unsupported version or a
 * device without the needed service. It also covers the About page, returning to login after a
 * disconnect or a lost link, and closing the app from the start program run as a child process.
 * Each test waits on shown text or dialogs, except the last, which polls the child process's
 * console output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Headless;
using Xunit;

namespace CymeZo.Tests
{
    /// <summary>The core's jobs: scan, connect and load the module, about, disconnect, lost link, close.</summary>
    public class CoreJobTests : AppTest
    {
        [Fact]
        public void LoginPageListsDevicesAndOnlyCalculatorsCanBeConnected()
        {
            StartPhone(Device("v30.txt"), Device("other.txt"));
            WaitFor(() => Show().Contains("Fitness band"), "both devices listed");
            string page = Show();
            // Only the calculator gets a numbered, enabled connect button; the other device's
            // button is disabled, as is the search button while a scan runs.
            Assert.Contains("Tordanex-03 #10125\nRssi: -58 dB\n#1 [button] Подключить", page);
            Assert.Contains("Fitness band\nRssi: -80 dB\n[button] Подключить (disabled)", page);
            Assert.Contains("[button] Идет поиск... (disabled)", page);

            // When the scan ends, "Поиск устройств" scans again and finds a calculator switched on since.
            phone.Radio.Adapter.StopScanningForDevicesAsync().Wait();
            // The scan must be over before the new calculator goes on the air, so only the rescan
            // started by the tap can find it.
            WaitFor(() => Show().Contains("[button] Поиск устройств"), "the scan to end");
            Device("v31.txt").PutOnAir((Plugin.BLE.Adapter)phone.Radio.Adapter);
            Do("tap Поиск устройств");
            WaitFor(() => Show().Contains("Tordanex-03 #20311"), "the new calculator listed");
        }

        [Fact]
        public void ConnectLoadsTheModuleAndDisconnectAllowsConnectingAnotherVersion()
        {
            var v30 = Device("v30.txt");
            StartPhone(v30);
            Connect(v30);
            // MainPage becoming the AppShell shows that the module itself loaded, not only that
            // the info text appeared.
            Assert.IsType<CyveRel.AppShell>(Xamarin.Forms.Application.Current.MainPage);
            Assert.True(Dialog("[alert] Tordanex-03 #10125: Идет подключение..."));
            Assert.Contains("v3.0.4", Show());

            Do("tap Отключиться от устройства");
            WaitFor(() => Screen.CurrentPage == App.loginPage && Show().Contains("Идет поиск..."), "the login page scanning again");
            // A disconnect must leave no device connected.
            Assert.Empty(phone.Radio.Adapter.ConnectedDevices);
            AboutOpensAndCloses("after the disconnect");

            var v31 = Device("v31.txt");
            v31.PutOnAir((Plugin.BLE.Adapter)phone.Radio.Adapter);
            // Ending the scan brings the search button back, so a tap can start a scan that hears
            // both calculators.
            phone.Radio.Adapter.StopScanningForDevicesAsync().Wait();
            WaitFor(() => Show().Contains("Поиск устройств"), "the scan to end");
            Do("tap Поиск устройств");
            WaitFor(() => Show().Contains("#20311"), "both calculators listed");
            UserDialogs.Shown.Clear();
            Do("tap #2");   // the second "Подключить": calculators are listed as they are heard
            // The version shown must be v3.1.2, so the second connection loaded the newer
            // calculator's data after the first module was released.
            WaitFor(() => Dialog("[progress closed] Загрузка") && Show().Contains("v3.1.2"), "the v3.1 calculator's info page");
            Assert.IsType<CyveRel.AppShell>(Xamarin.Forms.Application.Current.MainPage);
        }

        [Fact]
        public void UnsupportedVersionIsReported()
        {
            var old = Device("unsupported.txt");
            StartPhone(old);
            WaitFor(() => Show().Contains(old.Name), "the calculator listed");
            Do("tap Подключить");
            WaitFor(() => Dialog("[alert] Ошибка: Версия ПО тепловычислителя (v2.9) не поддерживается данным конфигуратором"), "the unsupported version alert");
            // After the version alert the app stays on the login page.
            Assert.Same(App.loginPage, Screen.CurrentPage);
        }

        [Fact]
        public void DeviceWithoutTheServiceIsReportedAndTheListScannedAgain()
        {
            var bridge = Device("no-service.txt");
            StartPhone(bridge);
            WaitFor(() => Show().Contains(bridge.Name), "the device listed");
            Do("tap Подключить");
            WaitFor(() => Dialog("[alert] Ошибка подключения: Нет нужного сервиса."), "the missing service alert");
            // After the missing-service alert the app starts scanning again without a tap.
            WaitFor(() => Show().Contains("Идет поиск..."), "a new scan");
        }

        [Fact]
        public void AboutShowsThePrivacyPolicyAndOpensLinks()
        {
            // No calculators are needed to reach the About page.
            StartPhone();
            Do("tap О программе");
            WaitFor(() => Screen.CurrentPage is Views.AboutPage, "the about page");
            Assert.Contains("Приложение не собирает и не передает персональные данные", Show());

            Do("tap info@company.example");
            // Tapping the contact line is recorded as an [open] of a mailto link instead of
            // launching anything.
            Assert.True(Dialog("[open] mailto:info@company.example"));
        }

        [Fact]
        public void LostLinkReturnsToLoginAndConnectingAgainLoadsTheModule()
        {
            var v30 = Device("v30.txt");
            StartPhone(v30);
            Connect(v30);

            // LoseLink breaks the link from the calculator's side, as the start program's "lose"
            // command does.
            v30.LoseLink();
            WaitFor(() => Dialog("[alert] Ошибка связи: Соединение прервано!") && Screen.CurrentPage == App.loginPage, "the lost link alert");
            AboutOpensAndCloses("after the lost link");

            phone.Radio.Adapter.StopScanningForDevicesAsync().Wait();
            WaitFor(() => Show().Contains("Поиск устройств"), "the scan to end");
            Do("tap Поиск устройств");
            // Connecting again after the lost link must reach the full info page again.
            Connect(v30);
        }

        /// <summary>The login page shown again when the link ends pushes the About page as at start; back returns to it.</summary>
        void AboutOpensAndCloses(string when)
        {
            Do("tap О программе");
            WaitFor(() => Screen.CurrentPage is Views.AboutPage, "the about page " + when);
            // Back is done by popping the login page's navigation stack directly on the UI thread.
            Phone.OnUI(() => App.loginPage.Navigation.PopAsync());
            WaitFor(() => Screen.CurrentPage == App.loginPage, "the login page again");
        }

        [Fact]
        public void CloseAppEndsTheStartProgram()
        {
            // Runs the built Start.dll through dotnet with the v3.0 device file, redirecting input
            // and output so the test can type commands and read the console.
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Start.dll")}\" \"{Path.Combine(Repo, "stubs", "Calculator", "devices", "v30.txt")}\"")
            { RedirectStandardInput = true, RedirectStandardOutput = true };
            using var process = Process.Start(start);
            string output = "";
            // Output arrives on another thread, and the lock on start serializes the appends.
            process.OutputDataReceived += (s, e) => { lock (start) output += e.Data + "\n"; };
            process.BeginOutputReadLine();
            // Polls up to 300 times at 100 ms, about 30 s, until loading closes. The connect tap
            // is sent at i = 5, 25, 45 and so on, every 2 s, because the calculator may not be
            // listed when a tap arrives.
            for (int i = 0; i < 300 && !output.Contains("[progress closed] Загрузка"); i++)
            {
                if (i % 20 == 5) process.StandardInput.WriteLine("tap Подключить");
                System.Threading.Thread.Sleep(100);
            }
            process.StandardInput.WriteLine("tap Закрыть приложение");
            // Closing the app must end the process within 20 s; the gathered output becomes the
            // failure message.
            Assert.True(process.WaitForExit(20000), output);
        }
    }
}
