/*
 * Drives the phone app through a headless harness against a simulated calculator, checking that
 * the metering-subsystem, cold-water and sensor pages show, check and store values. Each test
 * opens a page, acts through Do with "set" and "tap" commands, reads the rendered page text from
 * Show and waits on page or device state with WaitFor. Stored values are read back from the
 * calculator's load table through Load. The commands the device got are read from Received. Num
 * yields the token that Show prints before a control, and "set" and "tap" use that token to target
 * the control.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using Calculator;
using Headless;
using Xamarin.Forms;
using Xunit;
using Cmd = CyveRel.AppShell.CommandCodes;
using static Calculator.HeatCalculator;

namespace CymeZo.Tests
{
    /// <summary>Metering subsystems (algorithms), cold-water parameters and sensor settings.</summary>
    public class SubsystemsAndSensorsTests : AppTest
    {
        /// <summary>
        /// Reads the calculator's Load memory as a LoadTable, so tests compare the fields the
        /// device actually stored rather than page text.
        /// </summary>
        CyveRel.Structures.LoadTable Load(HeatCalculator calculator) => Read<CyveRel.Structures.LoadTable>(calculator.Load);
        /// <summary>
        /// Takes the first Davlenie_P_max element, which the pressure-card test compares with the
        /// value it typed.
        /// </summary>
        unsafe float PMax(HeatCalculator calculator) { var load = Load(calculator); return load.Davlenie_P_max[0]; }

        /// <summary>
        /// Tests count this toast in UserDialogs.Shown to know that a reload of the subsystem list
        /// has finished.
        /// </summary>
        const string Reloaded = "[toast] Алгоритмы подсистем учета ТЭ загружены";

        /// <summary>
        /// Taps the same label twice: first on the list page to open the add page, then on the add
        /// page to confirm. Waiting for the add page first makes Num find its entry and picker, not
        /// the list page's controls.
        /// </summary>
        void AddSubsystem(string name, string channels = "1")   // "1": two channels
        {
            Do("tap Добавить подсистему");
            WaitFor(() => Show().Contains("Новая подсистема учета ТЭ"), "the add page");
            Do("set " + Num("[entry]") + " " + name);
            Do("set " + Num("[picker]") + " " + channels);
            Do("tap Добавить подсистему");
        }

        [Fact]
        public void SubsystemIsAddedWithItsFormulasAndTheLastIsDeleted()
        {
            var calculator = OpenWith("Алгоритмы учета ТЭ", "2. ГВС");
            Assert.Contains("-- 1. Отопление\n  Каналы:\n  [t1, P1, V1] [t2, P2, V2]", Show());

            AddSubsystem("Вентиляция");
            WaitFor(() => Show().Contains("-- 3. Вентиляция"), "the new subsystem listed");
            string page = Show();
            Assert.Contains("[t4, P4, V4] [t5, P5, V5]", page);
            Assert.Contains("dGm2 = M4 - M5", page);
            Assert.Contains("Суммарная ТЭ:\n  Qa", page);
            var load = Load(calculator);
            // Adding a two-channel subsystem moves the counts from 2, 3, 0, 1 to 3, 5, 1, 2: one
            // more subsystem, channels 3 + 2 = 5, one Q variable and one more mass-difference
            // variable (dGm2).
            Assert.Equal(new[] { 3, 5, 1, 2 }, new int[] { load.CountPodSystemsYchetaTY, load.CountUsedNumberChenal, load.CountUsedQperemen, load.CountUsedDeltaMassaPeremen });

            Do("tap Удалить последнюю подсистему");
            WaitFor(() => !Show().Contains("Вентиляция"), "the subsystem gone");
            load = Load(calculator);
            // Deleting the last subsystem restores every count, so it also frees its channels and
            // formula variables.
            Assert.Equal(new[] { 2, 3, 0, 1 }, new int[] { load.CountPodSystemsYchetaTY, load.CountUsedNumberChenal, load.CountUsedQperemen, load.CountUsedDeltaMassaPeremen });

            // A name longer than its 32 bytes is cut there and does not spill into the formulas.
            WaitFor(() => UserDialogs.Shown.Count(l => l == Reloaded) == 2, "the subsystems reloaded");
            // Picker entry "0" gives one channel, so only [t4, P4, V4] and M4 appear. Waiting for
            // the second reload toast first makes this add start from the list reloaded after the
            // delete.
            AddSubsystem(new string('Ж', 40), "0");
            WaitFor(() => Show().Contains("-- 3. "), "the subsystem with the long name");
            // Each 'Ж' takes two bytes, so the 32-byte limit keeps 16 of the 40 characters.
            Assert.Contains("-- 3. " + new string('Ж', 16) + "\n  Каналы:\n  [t4, P4, V4]\n  Датчик окр. среды:\n  Нет\n  Учет массы:\n  M4 = p4V4\n  Формула ТЭ:", Show());
        }

        [Fact]
        public void WriteLockRejectsANewSubsystem()
        {
            // With writeLocked the device refuses the write, so the count stays at 2 and the app
            // shows the write protection alert.
            var calculator = OpenWith("Алгоритмы учета ТЭ", "2. ГВС", writeLocked: true);
            AddSubsystem("Вентиляция");
            WaitFor(() => Dialog("[alert] Подсистемы учета: Установлена защита от записи!"), "the write protection alert");
            Assert.DoesNotContain("3. Вентиляция", Show());
            Assert.Equal(2, Load(calculator).CountPodSystemsYchetaTY);
        }

        [Fact]
        public void ColdWaterValuesAreCheckedSavedAndShownAsTheDeviceStoredThem()
        {
            var calculator = OpenWith("Параметры хол. воды/подпитки", "Значение летом");
            Assert.Contains("[entry] 15", Show());

            Do("set " + Num("[entry]") + " 250");
            Do("tap " + Num("Сохранить изм."));
            // 250 is outside 0–180, so the page rejects it before sending anything: no
            // LoadSetupConfigString reaches the device.
            Assert.True(Dialog("Введите значение от 0 до 180 град."));
            Assert.DoesNotContain((ushort)Cmd.LoadSetupConfigString, calculator.Received);

            // The comma is the decimal separator of the ru-RU culture the tests use, which the
            // finally block below restores.
            Do("set " + Num("[entry]") + " 16,5");
            // Laying out the mode picker again keeps what was typed.
            Phone.OnUI(() => { CyveRel.AppShell.paramColdWaterPage.FindByName<Picker>("switch_TemperaturaColdWater_Picker").Layout(new Rectangle(0, 0, 200, 40)); return 0; });
            Assert.Contains("[entry] 16,5", Show());
            Do("tap " + Num("Сохранить изм."));
            // Waits for the stored value and also for a ReadNacoplen command, which shows that the
            // app read the table back after writing it.
            WaitFor(() => Load(calculator).tx_summer == 16.5f && calculator.Received.Contains((ushort)Cmd.ReadNacoplen), "the value stored and read back");
            WaitFor(() => Show().Contains("[entry] 16,5"), "the stored value shown");
        }

        [Fact]
        public void ColdWaterFlowVariableFollowsTheChannelsInUse()
        {
            var calculator = Device("v30.txt");
            // Turns the cold-water flow on and ties it to a channel before the phone starts, so
            // the page opens showing that variable.
            calculator.Apply("LoadTable.switch_RasxodColdWater", "1");
            calculator.Apply("LoadTable.NumChenal_RasxodColdWater", "3");
            StartPhone(calculator);
            Connect(calculator);
            Assert.Contains("[picker] = V4  (= V4)", Open("Параметры хол. воды/подпитки", "Значение летом"));

            Open("Алгоритмы учета ТЭ", "2. ГВС");
            AddSubsystem("Вентиляция");
            // The reload that follows redraws the cold-water page: the free channel is now the sixth.
            WaitFor(() => Dialog(Reloaded), "the subsystems reloaded");
            Open("Параметры хол. воды/подпитки", "[picker]   (= V6)");
        }

        [Fact]
        public void RejectedColdWaterValuesAreReplacedByTheDeviceValues()
        {
            var calculator = OpenWith("Параметры хол. воды/подпитки", "Значение летом", writeLocked: true);
            Do("set " + Num("[entry]") + " 20");
            Do("tap " + Num("Сохранить изм."));
            WaitFor(() => Dialog("[alert] Настройка датчиков: Установлена защита от записи!"), "the write protection alert");
            // The trailing "\n" requires the entry to read exactly 15, the device's value, not the
            // rejected 20.
            WaitFor(() => Show().Contains("[entry] 15\n"), "the device's value shown again");
            Assert.Equal(15f, Load(calculator).tx_summer);
        }

        [Fact]
        public void SensorCardsShowEachChannelMarkEditsAndSaveToTheDevice()
        {
            var calculator = OpenWith("Датчики", "t3");
            // Matches whole lines only, so exactly three temperature card titles appear, t1 to t3.
            Assert.Equal(3, Regex.Matches(Show(), @"^t\d$", RegexOptions.Multiline).Count);

            Do("tap Давления");
            WaitFor(() => Show().Contains("P3"), "the pressure cards");
            string pmax = Num("[entry]");
            Do("set " + pmax + " 1,2");
            Assert.Contains(pmax + " [entry] 1,2 (changed)", Show());
            Do("set " + pmax + " 2");
            // The card rejects 2 and marks it invalid instead of changed. The test types 1,2 again
            // before saving.
            Assert.Contains(pmax + " [entry] 2 (invalid)", Show());
            Do("set " + pmax + " 1,2");
            Do("tap " + Num("Сохранить изм."));
            WaitFor(() => PMax(calculator) == 1.2f && calculator.Received.Contains((ushort)Cmd.ReadNacoplen), "the card stored");
            WaitFor(() => Show().Contains(pmax + " [entry] 1,2\n"), "the card showing the stored value");
            // A single "P1" line after saving shows that the cards were redrawn, not added a
            // second time.
            Assert.Single(Regex.Matches(Show(), "^P1$", RegexOptions.Multiline));

            // A phone set to a culture with a decimal point reads a fraction the same way.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
            // The finally block puts ru-RU back even if the wait fails, so later steps and tests
            // keep comma input.
            try
            {
                Do("set " + pmax + " 0.5");
                Do("tap " + Num("Сохранить изм."));
                WaitFor(() => PMax(calculator) == 0.5f, "the fraction stored");
            }
            finally { CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU"); }

            Do("tap Расхода");
            WaitFor(() => Regex.Matches(Show(), @"^V\d$", RegexOptions.Multiline).Count == 3, "one flow card per channel");
        }
    }
}
