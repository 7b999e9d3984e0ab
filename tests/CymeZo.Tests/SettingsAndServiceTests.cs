/*
 * Tests of the settings and service pages. They cover storing the calculator table and the server
 * options, refusing writes on a write-locked calculator, and the confirm-then-act flows for
 * clearing the journal and resetting the totals. Results are checked on the simulated calculator's
 * own tables and received commands, read with Read and Text, and not only on the page.
 */
using System.Linq;
using System.Text;
using Calculator;
using Acr.UserDialogs;
using Xunit;
using Cmd = CyveRel.AppShell.CommandCodes;
using static Calculator.HeatCalculator;

namespace CymeZo.Tests
{
    /// <summary>The Settings page (calculator table and the options that need no password) and the Service page.</summary>
    public class SettingsAndServiceTests : AppTest
    {
        /// <summary>
        /// Reads an ASCII field from the raw options image at the struct field's marshalled offset
        /// and cuts it at the first zero byte. A 12-byte login holding "meter10125-n" with no zero
        /// returns all 12 characters.
        /// </summary>
        static string Text(byte[] image, string field, int length) =>
            Encoding.ASCII.GetString(image, (int)System.Runtime.InteropServices.Marshal.OffsetOf<CyveRel.Structures.NotSecurityOptionsTable>(field), length).Split('\0')[0];

        [Fact]
        public void SavingTheCalculatorTableAndTheServerOptionsStoresThemOnTheDevice()
        {
            var calculator = OpenWith("Настройки вычислителя", "boiler-room");
            Assert.Contains("[picker] 10 мин", Show());
            Assert.Contains("[entry] 127.0.0.1", Show());

            Do("set " + Num("10 мин") + " 5 мин");
            Do("tap " + Num("Сохранить изм."));
            // 5 min is stored as time_integrirov 300, against 600 for 10 min. The wait also needs
            // a status read among the commands received.
            WaitFor(() => Read<CyveRel.Structures.LoadTable>(calculator.Load).time_integrirov == 300 && calculator.Received.Contains((ushort)Cmd.ReadStat), "the table stored and the status read");
            WaitFor(() => Dialog("[toast] Настройки успешно установлены") && Show().Contains("[picker] 5 мин"), "the stored table shown");

            Do("set " + Num("127.0.0.1") + " 10.1.2.3");
            // A login longer than its 12 bytes is cut there and leaves the password as it was.
            Do("set " + Num("meter10125") + " meter10125-north");
            // The second save button belongs to the server options.
            Do("tap " + Num("Сохранить изм.", 2));
            WaitFor(() => Text(calculator.NSOptions, "INF_IP", 28) == "10.1.2.3", "the server address stored");
            // The 16-character login is cut to its first 12 bytes.
            Assert.Equal("meter10125-n", Text(calculator.NSOptions, "INF_Login", 12));
            Assert.Equal("secret", Text(calculator.NSOptions, "INF_Password", 12));
        }

        [Fact]
        public void WriteLockRejectsTheCalculatorTableAndTheDeviceValuesStay()
        {
            var calculator = OpenWith("Настройки вычислителя", "boiler-room", writeLocked: true);
            Do("set " + Num("10 мин") + " 5 мин");
            // The picker changes on the page before anything is saved.
            Assert.Contains("[picker] 5 мин", Show());
            Do("tap " + Num("Сохранить изм."));
            WaitFor(() => Dialog("[alert] Настройки тепловычислителя: Установлена защита от записи!"), "the write protection alert");
            // After the refusal the page shows the device's 10 minutes again, and the device still
            // holds 600.
            WaitFor(() => Show().Contains("[picker] 10 мин"), "the device's value shown again");
            Assert.Equal(600, Read<CyveRel.Structures.LoadTable>(calculator.Load).time_integrirov);
        }

        [Fact]
        public void ClearingTheJournalAsksFirstAndClearsTheArchives()
        {
            var calculator = OpenWith("Сервисные функции", "Очистить журнал");
            Do("tap Очистить журнал");
            WaitFor(() => Dialog("[confirm] Очистка журнала: Вы действительно хотите очистить журнал?"), "the question");
            // Answering no must send no journal-clear command; the 300 ms pause gives any command
            // that was sent time to arrive before the check.
            Do("no");
            System.Threading.Thread.Sleep(300);
            Assert.DoesNotContain((ushort)Cmd.DevArxClear, calculator.Received);

            Do("tap Очистить журнал");
            // Shown isn't cleared between the two taps, so the second question is the second
            // [confirm] entry.
            WaitFor(() => UserDialogs.Shown.Count(l => l.StartsWith("[confirm]")) == 2, "the question again");
            Do("yes");
            WaitFor(() => Dialog("[alert] Очистка журнала: Журнал с МК успешно очищен"), "the journal cleared");
            Assert.True(Dialog("[alert] Очистка журнала: Идет очистка журнала..."));
            // The first three archives must be empty after clearing.
            Assert.All(calculator.Archives.Take(3), archive => Assert.Empty(archive));
        }

        [Fact]
        public void ResettingTheTotalsZeroesThemOnTheDevice()
        {
            var calculator = OpenWith("Сервисные функции", "Сбросить накопленные показания");
            Do("tap Сбросить накопленные показания");
            WaitFor(() => Dialog("[confirm] Сброс накопленных значений"), "the question");
            Do("yes");
            WaitFor(() => Dialog("[alert] Сброс накопленных значений: Накопленные показания успешно очищены"), "the totals reset");
            // Every byte of the totals table after the first six must be zero.
            Assert.All(calculator.Summarnue.Skip(6), b => Assert.Equal(0, b));
        }

        [Fact]
        public void WriteLockKeepsTheJournal()
        {
            var calculator = OpenWith("Сервисные функции", "Очистить журнал", writeLocked: true);
            Do("tap Очистить журнал");
            WaitFor(() => Dialog("[confirm]"), "the question");
            Do("yes");
            WaitFor(() => Dialog("[alert] Очистка журнала: Установлена защита от записи!"), "the write protection alert");
            // The hourly archive keeps its four records.
            Assert.Equal(4, calculator.Archives[0].Count);
        }
    }
}
