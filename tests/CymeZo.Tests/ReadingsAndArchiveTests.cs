/*
 * Tests of the pages that show measured data: current readings per subsystem, accumulated totals,
 * the archive viewer and the archive download. The download writes CSV files into a zip and shares
 * it. Values are changed on the simulated calculator with Apply, or by editing its archives. Then
 * a refresh or step is tapped, and the test waits until the page shows the new value.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Headless;
using Plugin.BLE.Abstractions;
using Xunit;

namespace CymeZo.Tests
{
    /// <summary>Current and accumulated readings, the archive viewer and the archive download.</summary>
    public class ReadingsAndArchiveTests : AppTest
    {
        [Fact]
        public void CurrentReadingsShowTheChosenSubsystemAndRefresh()
        {
            var calculator = Connected();
            string page = Open("Текущие показания", "t1");
            // The picker line shows the selected subsystem, then its options in parentheses.
            Assert.Contains("[picker] Отопление  (Отопление | ГВС)", page);
            Assert.Contains("t1\n  71.4\n  'C", page);
            Assert.Contains("P2\n  0.41\n  МПа", page);
            Assert.Contains("V1\n  1.25\n  м3/ч", page);
            // t3 belongs to the other subsystem and is absent until that one is picked.
            Assert.DoesNotContain("t3", page);

            // Num finds the picker's "#N" so the set command reaches it.
            Do("set " + Num("[picker]") + " ГВС");
            page = Show();
            Assert.Contains("t3\n  55.2", page);
            Assert.Contains("Q2\n  0.0154\n  Гкал/ч", page);
            // Abnormal situations come last.
            Assert.EndsWith("-- Нештатные ситуации\n  Расход ниже минимума\n", page);

            // Element 2 of the temperature array is the value the page shows as t3.
            calculator.Apply("PokazaniyaTable.Temperatura[2]", "57.5");
            Do("tap Обновить");
            WaitFor(() => Show().Contains("t3\n  57.5"), "the new value");
            // A refresh must also confirm the update with a toast.
            Assert.True(Dialog("[toast] Данные обновлены"));
        }

        [Fact]
        public void AccumulatedReadingsShowTheTotalsAndRefresh()
        {
            var calculator = Connected();
            string page = Open("Накопленные показания", "V1");
            Assert.Contains("V1\n  10234.5\n  м3", page);
            Assert.Contains("Время работы\n  8650\n  ч", page);

            calculator.Apply("SummarnueTable.Obem", "10240");
            Do("tap Обновить");
            WaitFor(() => Show().Contains("V1\n  10240\n  м3"), "the new total");
        }

        [Fact]
        public void ArchiveViewerStepsThroughRecordsWithinTheArchive()
        {
            var calculator = Device("v30.txt");
            // Adds a monthly record dated mid-September, before the sample's other records, so
            // stepping back must reach a first month not dated the first.
            calculator.Apply("Mesyachnue", "2024-09-15 10:00:00 | Obemnui_rasxod=55");
            StartPhone(calculator);
            Connect(calculator);
            string page = Open("Архив / Просмотр", "Дата и время");
            // The viewer opens on the hourly archive, showing the 04:00 record of 01.11.2024.
            Assert.Contains("[time] 04:00", page);
            Assert.Contains("01.11.2024 04:00", page);

            Do("tap Час -");   // 03:00 has no record: the next one at or after it is shown
            WaitFor(() => Show().Contains("[time] 03:00"), "the hour stepped back");
            Assert.Contains("Дата и время\n  01.11.2024 04:00", Show());

            // Setting the time field to 01:00 finds the record at exactly that hour.
            Do("set " + Num("[time]") + " 01:00");
            WaitFor(() => Show().Contains("Дата и время\n  01.11.2024 01:00"), "the record at 01:00");
            Do("tap Час -");
            WaitFor(() => Show().Contains("Дата и время\n  01.11.2024 00:00"), "the first record");
            // The first record is the archive's start: there is no stepping before it.
            Do("tap Час -");
            // Stepping back from the first record leaves the time at 00:00.
            Assert.Contains("[time] 00:00", Show());

            // The archive picker is found by its current text and switched to the monthly archive,
            // whose record at 01.11.2024 shows V1 of 60.
            Do("set " + Num("Часовые") + " Месячные");
            WaitFor(() => Show().Contains("Дата и время\n  01.11.2024 00:00") && Show().Contains("V1\n  60\n  м3"), "the monthly record");
            // Month steps reach the first month, whose record is not dated the first.
            Do("tap Месяц -");
            WaitFor(() => Show().Contains("Дата и время\n  01.10.2024 00:00"), "the month before");
            Do("tap Месяц -");
            WaitFor(() => Show().Contains("Дата и время\n  15.09.2024 10:00"), "the first monthly record");
        }

        [Fact]
        public void ArchiveViewerShowsThatATimeHasNoRecord()
        {
            var calculator = Connected();
            Open("Архив / Просмотр", "Дата и время");
            // Emptying the hourly archive after the page has opened makes the next step find no
            // record.
            calculator.Archives[0].Clear();
            Do("tap Час -");
            WaitFor(() => Show().Contains("Запись отсутствует"), "no record");
        }

        [Fact]
        public void ArchiveDownloadWritesACsvPerSubsystemAndArchiveZipsAndSharesThem()
        {
            var calculator = Connected();
            Open("Архив / Загрузка", "Загрузить и сохранить в файл");
            Do("tap " + Num("[ ]"));   // hourly
            Do("tap " + Num("[ ]", 3));   // summary
            // The second time field is the end of the range; 02:00 ends it at 01.11.2024 2h, as
            // the entry name checked below shows.
            Do("set " + Num("[time]", 2) + " 02:00");
            Do("tap Загрузить и сохранить в файл");
            WaitFor(() => Dialog("[share]"), "the archive shared");

            string zip = Phone.Shared;
            // Phone.Shared holds the path handed to sharing, which must lie in the downloads
            // folder.
            Assert.StartsWith(phone.DownloadsFolder, zip);
            using var archive = ZipFile.OpenRead(zip);
            // Two archives chosen for two subsystems give four CSV files.
            Assert.Equal(4, archive.Entries.Count);
            var entry = archive.Entries.Single(e => e.Name.StartsWith("Отопление. Часовой архив с 01.10.2024 0ч по 01.11.2024 2ч"));
            // Lines are split on CR and LF with empty parts dropped. Fields are separated by
            // semicolons, numbers use a decimal comma, and the abnormal-situations column stays
            // empty.
            string[] lines = new StreamReader(entry.Open()).ReadToEnd().Split("\r\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[]
            {
                "Номер;Дата и время;t1'C;P1МПа;V1м3;G1т;t2'C;P2МПа;V2м3;G2т;Q1Гкал;Нештатные ситуации",
                "1;01.11.2024 00:00;70,2;0,61;1,24;1,218;49,5;0,42;1,2;1,19;0,0271;",
                "2;01.11.2024 01:00;70,8;0,61;1,25;1,227;49,1;0,42;1,2;1,19;0,0277;",
                "3;01.11.2024 02:00;71;0,62;1,26;1,237;48,7;0,41;1,21;1,2;0,0283;",
            }, lines);
            Assert.Contains(archive.Entries, e => e.Name.StartsWith("ГВС. Суммарный (интегральный) архив"));

            // A calculator that stops answering ends the download with an error.
            calculator.Peripheral.Services[0].Characteristics.First(c => c.Properties == CharacteristicPropertyType.Indicate).StopUpdatesAsync();
            // Indications from the calculator were stopped just before, so the download gets no
            // answer and must end with the hourly-data error.
            Do("tap Загрузить и сохранить в файл");
            WaitFor(() => Dialog("[alert] Ошибка: Ошибка в базе данных. Часовые данные не корректны"), "the error");
        }
    }
}
