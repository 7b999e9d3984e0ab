// Part of the heat calculator stand-in: loads its memory from a plain text file.
// Lines are "Table.Field = value" with the field names of the module's Structures (CyveRel.Structures):
//   numbers; lists "a;b;c" for fixed buffers (Field[k] starts at element k); text for character buffers and
//   for byte buffers given text (Field[k] writes it at byte k); dates "yyyy-MM-dd HH:mm:ss" for datetime fields.
// Tables: IdentificationTable, LoadTable, NotSecurityOptionsTable, StatusTable, PokazaniyaTable (current readings),
// SummarnueTable (totals), GSMStatus, WIFIStatus, PodSystemaYchetaTY[k]. Other keys: Name, Rssi, Service (the
// service uuid it offers), Configuration (one line of the configuration string), GSMLog, WIFILog (one log line),
// Chasovue, Sytochnue, Mesyachnue, Summarnue (one archive record: "date | Field=value | ...").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using CyveRel;

namespace Calculator
{
    public static class DeviceFile
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static HeatCalculator Load(string path)
        {
            var device = new HeatCalculator();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 0) continue;
                string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                device.Apply(key, value);
            }
            return device;
        }

        /// <summary>Sets one field of a table's byte image, by its name in the structure.</summary>
        public static void Set(Type table, byte[] image, string field, string value)
        {
            int index = 0;
            int bracket = field.IndexOf('[');
            if (bracket > 0) { index = int.Parse(field.Substring(bracket + 1).TrimEnd(']')); field = field.Substring(0, bracket); }
            FieldInfo info = table.GetField(field) ?? throw new ArgumentException($"{table.Name} has no field {field}");
            int offset = (int)Marshal.OffsetOf(table, field);
            var fixedBuffer = info.GetCustomAttribute<System.Runtime.CompilerServices.FixedBufferAttribute>();
            Type type = fixedBuffer?.ElementType ?? info.FieldType;
            int size = fixedBuffer != null ? Marshal.SizeOf(type) * fixedBuffer.Length : Marshal.SizeOf(info.FieldType);
            if (type == typeof(Structures.datetime))
            {
                DateTime d = DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", Inv);
                ToBytes(d).CopyTo(image, offset);
            }
            else if (type == typeof(sbyte) && fixedBuffer != null || info.FieldType.GetField("FixedElementField")?.FieldType == typeof(sbyte)
                     || type == typeof(byte) && fixedBuffer != null && !IsNumberList(value))
            {
                byte[] text = new byte[size - index];
                Encoding.UTF8.GetBytes(value).Take(text.Length).ToArray().CopyTo(text, 0);
                text.CopyTo(image, offset + index);
            }
            else
            {
                if (info.FieldType.GetField("FixedElementField") != null) type = info.FieldType.GetField("FixedElementField").FieldType;
                int element = Marshal.SizeOf(type);
                string[] items = value.Split(';');
                for (int i = 0; i < items.Length; i++)
                    NumberBytes(type, items[i].Trim()).CopyTo(image, offset + (index + i) * element);
            }
        }

        static bool IsNumberList(string value) =>
            value.Length > 0 && value.Split(';').All(v => double.TryParse(v.Trim(), NumberStyles.Float, Inv, out _));

        static byte[] NumberBytes(Type type, string v)
        {
            if (type == typeof(float)) return BitConverter.GetBytes(float.Parse(v, Inv));
            if (type == typeof(UInt32)) return BitConverter.GetBytes(UInt32.Parse(v, Inv));
            if (type == typeof(UInt16)) return BitConverter.GetBytes(UInt16.Parse(v, Inv));
            if (type == typeof(sbyte)) return new[] { (byte)sbyte.Parse(v, Inv) };
            return new[] { byte.Parse(v, Inv) };
        }

        public static byte[] ToBytes(DateTime d) =>
            new[] { (byte)(d.Year - 2000), (byte)d.Month, (byte)d.Day, (byte)d.Hour, (byte)d.Minute, (byte)d.Second };

        public static DateTime? ToDate(Structures.datetime d)
        {
            try { return new DateTime(2000 + d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second); }
            catch (ArgumentException) { return null; }
        }
    }
}
