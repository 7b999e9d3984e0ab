using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace CyveRel
{
    /// <summary>
    /// Writes a table as a CSV file: a header of column names, then a line per row, fields split by
    /// ';' (the archive values use ',' as the decimal separator).
    /// </summary>
    public class CSV
    {
        /// <summary>
        /// Returns false when the file cannot be written.
        /// </summary>
        public bool ExportToCSV(string path, DataTable table)
        {
            try
            {
                var text = new StringBuilder();
                text.AppendLine(string.Join(";", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                    text.AppendLine(string.Join(";", row.ItemArray.Select(v => v?.ToString())));
                File.WriteAllText(path, text.ToString(), new UTF8Encoding(true));
                return true;
            }
            catch (IOException) { return false; }
            catch (System.UnauthorizedAccessException) { return false; }
        }
    }
}
