/*
 * Base for the app tests. Each test builds a Phone in its own temporary folder with simulated
 * calculators loaded from the sample device files. It drives the app through the Screen's text
 * commands, run on the UI thread, and polls until the shown text or the recorded dialogs reach the
 * expected state. StartPhone must run before Do, Show, Connect or Open, because phone stays null
 * until then. Tests run one at a time because the platform, UserDialogs.Shown, Screen.CurrentPage
 * and App.ModuleClass are static and shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Acr.UserDialogs;
using Calculator;
using Headless;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CymeZo.Tests
{
    /// <summary>Runs the real app on the headless phone with simulated calculators, as the start program does.</summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// Walks up from the test binaries' folder to the folder holding CymeZo.slnx; the sample
        /// device files are found relative to it.
        /// </summary>
        public static readonly string Repo = FindRepo();
        protected Phone phone;
        protected readonly Screen screen = new Screen();
        /// <summary>
        /// The "N" Guid gives every test instance its own folder, so files written by one test
        /// never reach another.
        /// </summary>
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "cymezo-test-" + Guid.NewGuid().ToString("N"));

        static string FindRepo()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "CymeZo.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        protected static HeatCalculator Device(string file) => DeviceFile.Load(Path.Combine(Repo, "stubs", "Calculator", "devices", file));

        protected void StartPhone(params HeatCalculator[] calculators)
        {
            Phone.StartPlatform();
            // Clearing the recorded dialogs here means Dialog only sees what this test's phone
            // showed.
            UserDialogs.Shown.Clear();
            phone = new Phone(folder, calculators);
            phone.Start();
        }

        /// <summary>
        /// Commands run through Phone.OnUI so they act on the UI thread, as taps on a real screen
        /// would.
        /// </summary>
        protected string Do(string command) => Phone.OnUI(() => screen.Do(command));
        protected string Show() => Do("show");
        /// <summary>The number of the k-th control shown whose line has the text, as "#N".</summary>
        protected string Num(string text, int occurrence = 1) =>
            Show().Split('\n').Where(l => l.StartsWith("#") && l.Contains(text)).ElementAt(occurrence - 1).Split(' ')[0];
        protected static bool Dialog(string text) => UserDialogs.Shown.Any(line => line.Contains(text));

        /// <summary>
        /// Checks the condition on the UI thread every 20 ms until it holds or the time is used up;
        /// the default of 15000 ms allows 750 checks. On timeout the message lists every dialog
        /// shown, which tells where the app stopped.
        /// </summary>
        protected static void WaitFor(Func<bool> condition, string what, int milliseconds = 15000)
        {
            for (int waited = 0; waited < milliseconds; waited += 20)
            {
                if (Phone.OnUI(condition)) return;
                Thread.Sleep(20);
            }
            throw new TimeoutException("waited for: " + what + "\n" + string.Join("\n", UserDialogs.Shown));
        }

        /// <summary>Connects to the only connectable calculator and waits until the module has loaded its data.</summary>
        protected void Connect(HeatCalculator calculator)
        {
            WaitFor(() => Show().Contains(calculator.Name), "the calculator listed");
            // Cleared before the tap so the progress-closed check below can match only this
            // connection's loading.
            UserDialogs.Shown.Clear();
            Do("tap Подключить");
            // The closed progress dialog, the info page and that page's last row are all required,
            // so the wait ends only once the whole start chain has finished.
            WaitFor(() => Dialog("[progress closed] Загрузка") && Screen.CurrentPage == CyveRel.AppShell.infoPage && Show().Contains("Количество суммарных записей"), "the info page");
        }

        /// <summary>Starts the phone with the v3.0 sample calculator and connects to it.</summary>
        protected HeatCalculator Connected(bool writeLocked = false)
        {
            var calculator = Device("v30.txt");
            // Writing "0" to this status field is how the writeLocked tests give the simulated
            // calculator its write protection.
            if (writeLocked) calculator.Apply("StatusTable.SwitchSaveButton", "0");
            StartPhone(calculator);
            Connect(calculator);
            return calculator;
        }

        protected HeatCalculator OpenWith(string menu, string text, bool writeLocked = false)
        {
            var calculator = Connected(writeLocked);
            Open(menu, text);
            return calculator;
        }

        /// <summary>Opens a module page from the flyout and waits until it shows the text.</summary>
        protected string Open(string menu, string text)
        {
            Do("tap " + menu);
            string shown = null;
            // shown keeps the last page read, so the caller gets the text the condition matched
            // without calling Show again.
            WaitFor(() => (shown = Show()).Contains(text), menu + " showing " + text);
            return shown;
        }

        public void Dispose()
        {
            // A test that never started the phone has nothing to tear down.
            if (phone == null) return;
            // ToList takes a copy first, so the loop doesn't run over the list that each
            // disconnect changes.
            foreach (var device in phone.Radio.Adapter.ConnectedDevices.ToList()) phone.Radio.Adapter.DisconnectDeviceAsync(device).Wait();
            phone.Radio.Adapter.StopScanningForDevicesAsync().Wait();
            // Gives a "no" answer to any question a test left open.
            UserDialogs.Answer(false);
            // Clears the static module so the next test loads one from scratch.
            CymeZo.App.ModuleClass = null;
            // The short pause gives background work time to let go of the folder. A delete that
            // still fails with IOException is ignored, so cleanup never fails a test.
            Thread.Sleep(100);
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
