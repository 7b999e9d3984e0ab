/*
 * Checks the info page that the module's start chain fills from the v3.0 sample. Every row is
 * checked, with the settings checksum recomputed from the device's load table. A second test
 * checks that an impossible change date and an empty bootloader version get their own texts.
 */
using System.Runtime.InteropServices;
using Calculator;
using Xunit;

namespace CymeZo.Tests
{
    /// <summary>The module's start chain and the Info page.</summary>
    public class InfoTests : AppTest
    {
        [Fact]
        public void StartChainShowsEveryRowFromTheDevice()
        {
            var calculator = Connected();
            string page = Show();

            // The progress dialog must have reached 90% while loading.
            Assert.True(Dialog("[progress] Загрузка: 90%"));
            // The expected checksum is the zero-start CRC over the whole load table, so edits to
            // the sample's settings keep this row correct.
            ushort crc = new CRCclass(CRCclass.InitialCrcValue.Zeros).ComputeChecksum(calculator.Load, calculator.Load.Length);
            foreach (string row in new[]
            {
                "Серийный номер:\n  10125", "Дата измен. настроек:\n  20.09.2024 14:05", "Контрольная сумма настроек:\n  0x" + crc.ToString("X4"),
                "Изменение параметров:\n  Разрешено", "Источник питания:\n  Внешний", "Уровень заряда аккумулятора:\n  87 %",
                "Температура устройства:\n  24,6 'C", "Режим работы:\n  Тепловычислитель",
                "Наименование:\n  Tordanex-03", "Версия метрологической части:\n  1.02", "Версия интерфейсной части МК:\n  2.10",
                "Версия ESP32:\n  v3.0.4", "Версия Boot загрузчика:\n  b1.1.0", "CRC метрологической части:\n  0xA232", "Версия протокола:\n  3",
                "Дата начала архива:\n  01.10.2024 00:00", "Количество часовых записей:\n  4", "Количество суточных записей:\n  2",
                "Количество месячных записей:\n  2", "Количество суммарных записей:\n  2",
            })
                Assert.Contains(row, page);
        }

        [Fact]
        public void ImpossibleDateAndMissingBootloaderAreShownSo()
        {
            var calculator = Device("v30.txt");
            // Writes 13 into the byte one past LastModDateTime's offset in the raw status table,
            // giving a value the app cannot show as a date.
            calculator.Status[(int)Marshal.OffsetOf<CyveRel.Structures.StatusTable>("LastModDateTime") + 1] = 13;
            // An empty bootloader version string must be shown as absent.
            calculator.Apply("IdentificationTable.VersionBootLoader", "");
            StartPhone(calculator);
            Connect(calculator);
            string page = Show();

            Assert.Contains("Дата измен. настроек:\n  Не определено", page);
            Assert.Contains("Версия Boot загрузчика:\n  отсутствует", page);
        }
    }
}
