using System;
using System.Runtime.InteropServices;

namespace CymeZo
{
    /// <summary>
    /// Layouts and lengths shared with the device firmware; sizes must match it byte for byte.
    /// </summary>
    public class Structures
    {
        #region Константно-типовая область
        public const int ID_name_Len = 16;//Длина имени тепловычислителя
        public const int ID_METRO_serial_number_Len = 6;//Длина серийного номера из базы данных метрологии
        public const int ID_JALRANOR_serial_number_Len = 10;//Длина серийного номера из базы данных SOLVIVO
        public const int VersionESP32_Len = 10;//Длина версии ПО ESP32
        public const int VersionBootLoader_Len = 10;//Длина версии ПО BOOT LOADER STM32 + Версию модифицированного загрузчика ESP32
        #endregion Константно-типовая область

        #region Структуры
       
        /// <summary>
        /// Pack 2 aligns the two UInt16 fields on even offsets; the five text fields total 52
        /// bytes, so the table is 56 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack =2,CharSet = CharSet.Ansi)]
        public unsafe struct IdentificationTable
        {
            //Структура, содержащая идентификационные последовательности
            public fixed sbyte ID_name[ID_name_Len];//Имя тепловычислителя
            public fixed sbyte ID_METRO_serial_number[ID_METRO_serial_number_Len];//Серийный номер метролога(производителя)
            public fixed sbyte ID_JALRANOR_serial_number[ID_JALRANOR_serial_number_Len];//Номер в базе Solvivo
            /// <summary>
            /// Holds text like "v3.1.x" ending in zero or CR; GetVersionPO cuts it before the last
            /// dot.
            /// </summary>
            public fixed sbyte VersionESP32[VersionESP32_Len];//Версия ПО ESP 32
            public fixed sbyte VersionBootLoader[VersionBootLoader_Len];//Версия ПО ESP32 BootLoader
            public UInt16 VersionProtocol;//Верия протокола(временное решение)
            public UInt16 METROLOGcrc;//Контрольная сумма блока метрологии
        }
        #endregion Структуры
    }
}
