/*
 * Prepares and fills the readings lists shown for one subsystem at a time.
 * PriparePokazViewFromConfigurationString must run first: it fills the name and unit fields and
 * the subsystem picker, and until it has run ShowDateTime rejects every request, so both Show
 * methods leave the list empty. ShowPokazaniyaTable serves the current readings and the hourly,
 * daily and monthly records, taking that period's names and units as arguments. ShowSummarnueTable
 * serves the totals, using the current-readings names and the Summarnue_ed units. Both build their
 * rows through ShowDateTime and Add, and the picker's selected index is the subsystem index they
 * take.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CyveRel.ViewModels;
using Xamarin.Forms;
using CymeZo;

namespace CyveRel
{
    /// <summary>
    /// Turns the readings tables into list rows. The names of the channels and energies and the
    /// units come from the configuration string the calculator reports: UTF-8 lines "Key=a;b;...",
    /// keys Temperatura, Davlenie, Obemnui_rasxod, Massovui_rasxod (one name a channel), Energi (one
    /// a subsystem), NS (one abnormal situation a bit) and Tekyshie_ed, Chasovue_ed, Sytochnue_ed,
    /// Mesyachnue_ed, Summarnue_ed (volume, mass, energy units; Summarnue_ed adds the working-time unit).
    /// </summary>
    public class PokazaniyaFunctions
    {
        /// <summary>
        /// Group of the rows added for each set abnormal-situation bit; those rows carry no value
        /// or unit.
        /// </summary>
        public const string NSGroupName = "Нештатные ситуации";

        /// <summary>
        /// Add formats with the invariant culture, so "." leaves the point as it is and ","
        /// replaces it.
        /// </summary>
        public string RazdelitelForShowPokaz = ".";     //Десятичный разделитель на экране
        public string RazdelitelForSaveArxiv = ",";     //Десятичный разделитель в файлах архива

        /// <summary>
        /// Per-period name arrays and units; after preparation the four arrays of one kind are the
        /// same instance.
        /// </summary>
        public string[] TekyshieTemperatura, TekyshieDavlenie, TekyshieObemnui_rasxod, TekyshieMassovui_rasxod, TekyshieEnergi;
        public string TekyshieObemnui_rasxod_ed, TekyshieMassovui_rasxod_ed, TekyshieEnergi_ed;
        public string[] ChasovueTemperatura, ChasovueDavlenie, ChasovueObemnui_rasxod, ChasovueMassovui_rasxod, ChasovueEnergi;
        public string ChasovueObemnui_rasxod_ed, ChasovueMassovui_rasxod_ed, ChasovueEnergi_ed;
        public string[] SytochnueTemperatura, SytochnueDavlenie, SytochnueObemnui_rasxod, SytochnueMassovui_rasxod, SytochnueEnergi;
        public string SytochnueObemnui_rasxod_ed, SytochnueMassovui_rasxod_ed, SytochnueEnergi_ed;
        public string[] MesyachnueTemperatura, MesyachnueDavlenie, MesyachnueObemnui_rasxod, MesyachnueMassovui_rasxod, MesyachnueEnergi;
        public string MesyachnueObemnui_rasxod_ed, MesyachnueMassovui_rasxod_ed, MesyachnueEnergi_ed;

        /// <summary>
        /// Empty until the configuration is read, so the abnormal-situation loop adds no rows
        /// before that.
        /// </summary>
        string[] NSNames = new string[0];
        /// <summary>
        /// Holds four nulls until the configuration is read; ShowSummarnueTable returns before
        /// using it then.
        /// </summary>
        string[] SummarnueED = new string[4];
        /// <summary>
        /// Used only to read each subsystem's name from its fixed byte buffer.
        /// </summary>
        Converts CONVERTS = new Converts();

        /// <summary>
        /// Reads the names and units from the configuration string and lists the subsystems in the
        /// picker, the first one chosen.
        /// </summary>
        public unsafe void PriparePokazViewFromConfigurationString(Picker picker)
        {
            // A key that appears twice keeps its last line.
            var config = new Dictionary<string, string[]>();
            if (AppShell.ConfigurationVaribleString != null)
            {
                foreach (string line in Encoding.UTF8.GetString(AppShell.ConfigurationVaribleString).Split('\n'))
                {
                    // Lines with no '=' or starting with '=' are skipped.
                    int eq = line.IndexOf('=');
                    // Only the value's ends are trimmed of '\r' and '\0', so "Davlenie=P1;P2\r"
                    // gives ["P1", "P2"].
                    if (eq > 0) config[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim('\r', '\0').Split(';');
                }
            }
            // Pads with empty strings or truncates to count: with "Tekyshie_ed=m3;t",
            // Get("Tekyshie_ed", 3) gives ["m3", "t", ""]; a missing key gives all empty strings.
            string[] Get(string key, int count) { config.TryGetValue(key, out var v); v = v ?? new string[0]; return Enumerable.Range(0, count).Select(i => i < v.Length ? v[i] : "").ToArray(); }

            // One array goes to all four periods, so writing an element through one field changes
            // it for the others too.
            TekyshieTemperatura = ChasovueTemperatura = SytochnueTemperatura = MesyachnueTemperatura = Get("Temperatura", Structures.ChenalsMax);
            TekyshieDavlenie = ChasovueDavlenie = SytochnueDavlenie = MesyachnueDavlenie = Get("Davlenie", Structures.ChenalsMax);
            TekyshieObemnui_rasxod = ChasovueObemnui_rasxod = SytochnueObemnui_rasxod = MesyachnueObemnui_rasxod = Get("Obemnui_rasxod", Structures.ChenalsMax);
            TekyshieMassovui_rasxod = ChasovueMassovui_rasxod = SytochnueMassovui_rasxod = MesyachnueMassovui_rasxod = Get("Massovui_rasxod", Structures.ChenalsMax);
            TekyshieEnergi = ChasovueEnergi = SytochnueEnergi = MesyachnueEnergi = Get("Energi", Structures.PodSystemsMax);
            // Not padded: its length alone decides how many status bits the readings list checks.
            config.TryGetValue("NS", out NSNames);
            NSNames = NSNames ?? new string[0];
            string[] ed = Get("Tekyshie_ed", 3);
            TekyshieObemnui_rasxod_ed = ed[0]; TekyshieMassovui_rasxod_ed = ed[1]; TekyshieEnergi_ed = ed[2];
            ed = Get("Chasovue_ed", 3);
            ChasovueObemnui_rasxod_ed = ed[0]; ChasovueMassovui_rasxod_ed = ed[1]; ChasovueEnergi_ed = ed[2];
            ed = Get("Sytochnue_ed", 3);
            SytochnueObemnui_rasxod_ed = ed[0]; SytochnueMassovui_rasxod_ed = ed[1]; SytochnueEnergi_ed = ed[2];
            ed = Get("Mesyachnue_ed", 3);
            MesyachnueObemnui_rasxod_ed = ed[0]; MesyachnueMassovui_rasxod_ed = ed[1]; MesyachnueEnergi_ed = ed[2];
            // Four units, in the order ShowSummarnueTable reads them: volume, mass, energy,
            // working time.
            SummarnueED = Get("Summarnue_ed", 4);

            // Picker entry i is subsystem i, which is why the selected index can be passed
            // straight to the Show methods as podSystema.
            picker.Items.Clear();
            // Bounded both by the configured count and by the array size, so a count above 8 still
            // reads only 8 subsystems.
            for (int i = 0; i < AppShell.LoadTable.CountPodSystemsYchetaTY && i < Structures.PodSystemsMax; i++)
            {
                Structures.PodSystemaYchetaTY podSystema = AppShell.PodSystemaYchetaTY[i];
                // The first PodSystemTextLen bytes of Texts hold the name; trailing NUL padding is
                // trimmed from the result.
                picker.Items.Add(CONVERTS.GetUniStringFromFixedBytes(podSystema.Texts, Structures.PodSystemTextLen).TrimEnd('\0'));
            }
            // With no subsystems, nothing is selected.
            if (picker.Items.Count > 0) picker.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the list (cleared first) with the readings of one subsystem: its channels' temperatures,
        /// pressures and flows, its energy, and its abnormal situations. An index outside the subsystems
        /// leaves the list empty; a record whose month is 0 is shown as missing.
        /// </summary>
        public unsafe void ShowPokazaniyaTable(List<PokazaniyaListViewModel> list, int podSystema, Structures.PokazaniyaTable table, string razdelitel,
            string[] temperatura, string[] davlenie, string[] obemnui_rasxod, string[] massovui_rasxod, string[] energi,
            string obemnui_rasxod_ed, string massovui_rasxod_ed, string energi_ed)
        {
            // Cleared before the checks, so a rejected request leaves an empty list rather than
            // stale rows.
            list.Clear();
            // False either for a bad index or no preparation, leaving the list empty, or for a
            // missing record, leaving only the "missing" row.
            if (!ShowDateTime(list, podSystema, table.date_time)) return;
            Structures.PodSystemaYchetaTY podSystemaYchetaTY = AppShell.PodSystemaYchetaTY[podSystema];
            // Channels first to first+count-1, capped at ChenalsMax: first 2 and count 3 give
            // channels 2, 3 and 4; first 6 and count 4 give only 6 and 7.
            int first = podSystemaYchetaTY.FirstUsedNumberChenal.FixedElementField;
            for (int ch = first; ch < first + podSystemaYchetaTY.CountChenals.FixedElementField && ch < Structures.ChenalsMax; ch++)
            {
                // Four rows per channel, in this order; temperature and pressure units are fixed,
                // the flow units come from the configuration.
                Add(list, "Температуры", temperatura[ch], table.Temperatura[ch], razdelitel, "'C");
                Add(list, "Давления", davlenie[ch], table.Davlenie[ch], razdelitel, "МПа");
                Add(list, "Объемный расход", obemnui_rasxod[ch], table.Obemnui_rasxod[ch], razdelitel, obemnui_rasxod_ed);
                Add(list, "Массовый расход", massovui_rasxod[ch], table.Massovui_rasxod[ch], razdelitel, massovui_rasxod_ed);
            }
            // Energy is indexed by subsystem, not by channel.
            Add(list, "Тепловая энергия", energi[podSystema], table.Energi[podSystema], razdelitel, energi_ed);
            // Checks bits up to the shorter of the name list and 32: NS = 0x5 with names ["A",
            // "B", "C"] adds rows A and C.
            for (int bit = 0; bit < NSNames.Length && bit < 32; bit++)
            {
                // The unsigned shift keeps bit 31 a valid mask.
                if ((table.NS[podSystema] & (1u << bit)) != 0)
                    list.Add(new PokazaniyaListViewModel { GroupName = NSGroupName, Name = NSNames[bit], Value = "", ValueED = "" });
            }
        }

        /// <summary>
        /// Fills the list (cleared first) with the accumulated totals of one subsystem.
        /// </summary>
        public unsafe void ShowSummarnueTable(List<PokazaniyaListViewModel> list, int podSystema, Structures.SummarnueTable table, string razdelitel)
        {
            list.Clear();
            if (!ShowDateTime(list, podSystema, table.date_time)) return;
            Structures.PodSystemaYchetaTY podSystemaYchetaTY = AppShell.PodSystemaYchetaTY[podSystema];
            int first = podSystemaYchetaTY.FirstUsedNumberChenal.FixedElementField;
            for (int ch = first; ch < first + podSystemaYchetaTY.CountChenals.FixedElementField && ch < Structures.ChenalsMax; ch++)
            {
                // The totals reuse the current-readings channel names; only the units come from
                // Summarnue_ed.
                Add(list, "Объем", TekyshieObemnui_rasxod[ch], table.Obem[ch], razdelitel, SummarnueED[0]);
                Add(list, "Масса", TekyshieMassovui_rasxod[ch], table.Massa[ch], razdelitel, SummarnueED[1]);
            }
            Add(list, "Тепловая энергия", TekyshieEnergi[podSystema], table.Energi[podSystema], razdelitel, SummarnueED[2]);
            // The working-time row sits in the energy group under a fixed name.
            Add(list, "Тепловая энергия", "Время работы", table.VremyaRaboty[podSystema], razdelitel, SummarnueED[3]);
        }

        /// <summary>
        /// Adds the date row and reports whether the caller should go on adding rows; a null
        /// TekyshieTemperatura means the configuration has not been read yet.
        /// </summary>
        bool ShowDateTime(List<PokazaniyaListViewModel> list, int podSystema, Structures.datetime dateTime)
        {
            if (podSystema < 0 || podSystema >= AppShell.LoadTable.CountPodSystemsYchetaTY || TekyshieTemperatura == null) return false;
            if (dateTime.Month == 0)
            {
                list.Add(new PokazaniyaListViewModel { GroupName = "Запись", Name = "Запись отсутствует", Value = "", ValueED = "" });
                return false;
            }
            string value;
            // Year counts from 2000: Year 24, Month 3, Day 5, 14:07:09 gives "05.03.2024 14:07";
            // impossible fields such as Month 13 throw ArgumentOutOfRangeException, which this
            // ArgumentException catch also takes.
            try { value = new DateTime(2000 + dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second).ToString("dd.MM.yyyy HH:mm"); }
            catch (ArgumentException) { value = "Не определено"; }
            list.Add(new PokazaniyaListViewModel { GroupName = "Запись", Name = "Дата и время", Value = value, ValueED = "" });
            return true;
        }

        static void Add(List<PokazaniyaListViewModel> list, string group, string name, float value, string razdelitel, string ed)
        {
            // Round-trip format, then the point is swapped: 21.5f with "," gives "21,5"; very
            // large or small values keep exponent form such as "1E+20".
            list.Add(new PokazaniyaListViewModel { GroupName = group, Name = name, Value = value.ToString("R", CultureInfo.InvariantCulture).Replace(".", razdelitel), ValueED = ed });
        }
    }
}
