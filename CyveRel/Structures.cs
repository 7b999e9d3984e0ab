using System;
using System.Runtime.InteropServices;

namespace CyveRel
{
    /// <summary>
    /// Tables exchanged with the calculator (firmware v3.0): each is sent and received as its byte
    /// image, so the layouts below are the wire layouts. Channels (t, P, V) and subsystems number up
    /// to eight each.
    /// </summary>
    public class Structures
    {
        /// <summary>
        /// Every per-channel fixed array is sized by this constant, so changing it shifts every
        /// later offset in LoadTable, PokazaniyaTable and SummarnueTable. The calculator must use
        /// the same count.
        /// </summary>
        public const int ChenalsMax = 8;            //Количество измерительных каналов
        public const int PodSystemsMax = 8;         //Количество подсистем учета
        /// <summary>
        /// PodSystemaYchetaTY.Texts holds nine slots of this width, 9 × 32 = 288 bytes, so a UTF-8
        /// text longer than 32 bytes does not fit its slot.
        /// </summary>
        public const int PodSystemTextLen = 32;     //Длина имени подсистемы и каждой формулы (UTF-8)

        // Single text or byte fields that the pages address by their first element.
        [StructLayout(LayoutKind.Sequential, Size = 28)] public struct SBuf28 { public sbyte FixedElementField; }
        /// <summary>
        /// As with SBuf28, only the first element is declared and Size pads the struct to its full
        /// width. Marshal.SizeOf and any enclosing layout therefore count 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 12)] public struct SBuf12 { public sbyte FixedElementField; }
        [StructLayout(LayoutKind.Sequential, Size = 6)] public struct SBuf6 { public sbyte FixedElementField; }
        [StructLayout(LayoutKind.Sequential, Size = 1)] public struct BBuf1 { public byte FixedElementField; }

        /// <summary>
        /// With no padding, datetime is exactly six bytes wherever it is embedded.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct datetime
        {
            public byte Year;   //Год от 2000
            public byte Month;
            public byte Day;
            public byte Hour;
            public byte Minute;
            public byte Second;
        }

        /// <summary>
        /// This table uses Pack = 2 rather than 1. The text arrays total 16 + 6 + 10 + 10 + 10 = 52
        /// bytes, an even offset, so the two UInt16 fields land at 52 and 54 without padding and
        /// the table is 56 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2, CharSet = CharSet.Ansi)]
        public unsafe struct IdentificationTable
        {
            public fixed sbyte ID_name[16];                 //Имя тепловычислителя
            public fixed sbyte ID_METRO_serial_number[6];   //Версия метрологической части
            public fixed sbyte ID_ITERF_serial_number[10];  //Версия интерфейсной части МК
            public fixed sbyte VersionESP32[10];            //Версия ПО ESP32 ("v3.0.x")
            public fixed sbyte VersionBootLoader[10];       //Версия загрузчика (0 или -1: отсутствует)
            public UInt16 VersionProtocol;
            public UInt16 METROLOGcrc;
        }

        //Таблица настроек
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct LoadTable
        {
            /// <summary>
            /// Pack = 1 leaves no gaps: the table is 470 bytes, and multi-byte fields sit at odd
            /// offsets, e.g. time_integrirov at 5 and tx_summer at 26.
            /// </summary>
            public UInt32 Serial_number;
            public byte work_function;                      //0 отключен, 1 тепловычислитель, 2 поверка
            public UInt16 time_integrirov;                  //Период измерений, с
            public byte ActionsOnSwitchOffPitanie;
            public datetime StartHeatdate;                  //Начало отопительного сезона
            public datetime EndHeatdate;                    //Конец отопительного сезона
            public byte CountPodSystemsYchetaTY;            //Подсистем учета
            public byte CountUsedNumberChenal;              //Занятых каналов
            public byte CountUsedQperemen;                  //Занятых суммарных энергий (Qa, Qb...)
            public byte CountUsedDeltaMassaPeremen;         //Занятых разностей масс (dGm)
            public byte switch_TemperaturaColdWater;        //0 не используется, 1 канал, 2 лето/зима
            public byte NumChenal_TemperaturaColdWater;
            public float tx_summer;
            public float tx_winter;
            public byte switch_DavlenieColdWater;
            public byte NumChenal_DavlenieColdWater;
            public float Px_summer;
            public float Px_winter;
            public byte switch_RasxodColdWater;             //0 не используется, 1 канал
            public byte NumChenal_RasxodColdWater;
            //Датчики температуры по каналам
            public fixed byte Switch_temperatura[ChenalsMax];
            /// <summary>
            /// Each fixed byte array in these blocks is 8 bytes and each float array 32 bytes (8 ×
            /// 4), one element per channel.
            /// </summary>
            public fixed byte Type_datchikov_temperatur[ChenalsMax];
            public fixed byte Ro_datchikov_temperatur[ChenalsMax];
            public fixed float Temperatura_value[ChenalsMax];
            public fixed float Temperatura_MinValue[ChenalsMax];
            public fixed float Temperatura_MaxValue[ChenalsMax];
            //Датчики давления по каналам
            public fixed byte Switch_davlenie[ChenalsMax];
            public fixed float Davlenie_P_max[ChenalsMax];
            public fixed float Davlenie_Io[ChenalsMax];
            public fixed float Davlenie_Imax[ChenalsMax];
            public fixed float Davlenie_value[ChenalsMax];
            public fixed float Davlenie_value_ON_NS[ChenalsMax];
            //Датчики расхода по каналам
            public fixed byte Switch_volume[ChenalsMax];
            public fixed float Rasxod_Bimpulsa[ChenalsMax];
            public fixed float Rasxod_MinValue[ChenalsMax];
            public fixed float Rasxod_PerValue[ChenalsMax];
            public fixed float Rasxod_MaxValue[ChenalsMax];
        }

        //Настройки, не требующие пароля
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct NotSecurityOptionsTable
        {
            /// <summary>
            /// Field widths come from the SBuf sizes; with the eight single bytes the table is 106
            /// bytes.
            /// </summary>
            public SBuf28 INF_IP;
            public SBuf6 INF_port;
            public SBuf12 INF_Login;
            public SBuf12 INF_Password;
            public byte switch_GSM_modul;
            public byte GSM_wait;
            public byte GSM_timeconnect;
            public byte switch_WiFi_modul;
            public byte WiFi_powermode;
            public byte WiFi_timeconnect;
            public SBuf28 WiFi_ssid;
            public SBuf12 WiFi_Password;
            public byte switch_Bluetooth_modul;
            public byte switch_LoRa_modul;
        }

        //Подсистема учета тепловой энергии
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct PodSystemaYchetaTY
        {
            /// <summary>
            /// BBuf1 is one byte, so this field takes the same space as a plain byte. With the
            /// three bytes that follow and Texts, the table is 293 bytes.
            /// </summary>
            public BBuf1 CountChenals;                      //Каналов в подсистеме
            public BBuf1 FirstUsedNumberChenal;             //Первый канал (с 0)
            public byte UseTemperatOkrSredu;                //Температура окружающей среды: индекс выбора
            public byte QcharIndex;                         //Суммарная энергия Q(a..f): индекс буквы, 0xFF нет
            public byte dGmNumber;                          //Номер разности масс dGm, 0 нет
            //Имя подсистемы, затем 4 формулы масс и 4 формулы энергий, по PodSystemTextLen байт UTF-8
            public fixed byte Texts[PodSystemTextLen * 9];
        }

        //Таблица состояния вычислителя
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StatusTable
        {
            /// <summary>
            /// Nine six-byte stamps, four four-byte counters, three bytes and a float give 77
            /// bytes.
            /// </summary>
            public datetime LastModDateTime;
            public datetime StartMagazinZapDateTime;
            public datetime StartChasovueMagazinZapDateTime;
            public datetime EndChasovueMagazinZapDateTime;
            public datetime StartSytochnueMagazinZapDateTime;
            public datetime EndSytochnueMagazinZapDateTime;
            public datetime StartMesyachnueMagazinZapDateTime;
            public datetime EndMesyachnueMagazinZapDateTime;
            public datetime StartSummarnueMagazinZapDateTime;
            public UInt32 CountChasovueArxivZap;
            public UInt32 CountSytochnueArxivZap;
            public UInt32 CountMesyachnueArxivZap;
            public UInt32 CountSummarnueArxivZap;
            public byte SwitchSaveButton;                   //0: изменение параметров запрещено
            public byte PowerSource;                        //1: внешний
            public byte PowerAccumPercent;
            public float TemperaturaCore;
        }

        //Показания: текущие, или одна запись часового, суточного, месячного архива
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct PokazaniyaTable
        {
            /// <summary>
            /// Each record is 6 + 4 × 32 + 32 + 32 = 198 bytes.
            /// </summary>
            public datetime date_time;                      //Month = 0: записи нет
            public fixed float Temperatura[ChenalsMax];
            public fixed float Davlenie[ChenalsMax];
            public fixed float Obemnui_rasxod[ChenalsMax];
            public fixed float Massovui_rasxod[ChenalsMax];
            public fixed float Energi[PodSystemsMax];
            public fixed UInt32 NS[PodSystemsMax];          //Нештатные ситуации подсистемы, по биту на ситуацию
        }

        //Накопленные показания, или одна запись суммарного архива
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct SummarnueTable
        {
            /// <summary>
            /// Each record is 6 + 4 × 32 = 134 bytes.
            /// </summary>
            public datetime date_time;
            public fixed float Obem[ChenalsMax];
            public fixed float Massa[ChenalsMax];
            public fixed float Energi[PodSystemsMax];
            public fixed float VremyaRaboty[PodSystemsMax];
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct GSMStatus
        {
            /// <summary>
            /// A fixed array of length 1 lays out like a single field: seven bytes and then the
            /// float, 11 bytes in all.
            /// </summary>
            public fixed byte GSM_NowMode[1];
            public fixed byte GSM_ATOK[1];
            public fixed byte AT_CSMINS[1];
            public fixed byte AT_CREG[1];
            public fixed byte IsConnectedToServer[1];
            public fixed byte AT_CBC[1];
            public fixed byte AT_CSQ[1];
            public fixed float AT_BALANCE[1];
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct WIFIStatus
        {
            /// <summary>
            /// The table is 21 bytes: four single bytes, the 16-byte IP text and Status.
            /// </summary>
            public fixed byte SwitchModule[1];
            public fixed byte IsConnectedToSSID[1];
            public fixed byte IsConnectedToServer[1];
            public sbyte RSSI;
            public fixed sbyte IP[16];
            public fixed byte Status[1];
        }
    }
}
