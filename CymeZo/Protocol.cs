using System;
using System.Runtime.InteropServices;

namespace CymeZo
{
    //Модуль реализует алгоритм формирования пакетов по протоколу, ввод в синтаксический разбор принимаемых данных, контроли правильности данных
    public class Protocol
    {
        #region Константно-типовая область
        /// <summary>
        /// Used to hold the fields of a frame, not its wire layout; Data is a reference, and frames
        /// are built by hand.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct DataPacketStruct
        {
            public Byte Preamble; //Преамбула
            public UInt16 DataLen; //длина данных данных
            public UInt16 Command; //запрошенная команда
            public Byte[] Data; //Указатель на преобразованные данные в массиве байт. Т.е. Тип данных Object в C# приводится к массиву байт и подставляется сюда
            public UInt16 CRC; //Контрольная сумма
            public Byte Option1; //Опциональный набор header1
            public Byte Option2; //Опциональный набор header2
            public Byte Option3; //Опциональный набор header3
            public Byte Option4; //Опциональный набор header4
            public Byte End; //Конец команды
        }

        /*=======Набор флагов состояния обработки поступившего пакета*/
        public const int State_NotReady = 0; //Подготвка(ничего не произошло)
        public const int State_OK = 1; //Результат получен У
        public const int State_ERROR = 2; //Ошибка обработки данных(прерывание, повтор повтор)
        /*==========================================================*/


        CRCclass CRC = new CRCclass(CRCclass.InitialCrcValue.Zeros); //Класс для расчёта контрольной суммы всего пакета


        #endregion Константно-типовая область

        #region Переменные класса
        /// <summary>
        /// Holds the last sent command, options and data; a null Data stays null here even though
        /// two zero bytes are sent.
        /// </summary>
        public DataPacketStruct SaveDataPacket;//Последний выбранный DataPacketStruct. Сохраняется для возможности повтора отправки пакета при ошибках связи
        #endregion Переменные класса

        #region Процедуры и функции
        //Загрузка данных для отправки(процедура сборки пакета и формирования контрольной суммы)
        // В качестве параметров передаются данные Data и Header пакеты
        public unsafe Byte[] PripareDataForSend(Byte[] Data, UInt16 Command, Byte Option1, Byte Option2, Byte Option3, Byte Option4)
        {
            SaveDataPacket.Command = Command;
            SaveDataPacket.Option1 = Option1;
            SaveDataPacket.Option2 = Option2;
            SaveDataPacket.Option3 = Option3;
            SaveDataPacket.Option4 = Option4;
            SaveDataPacket.Data = Data;

            // A null payload goes out as two zero bytes, so an empty request always has DataLen 2.
            if (Data == null)
                Data = new Byte[2];

            //сформировать размер пакета по умолчанию + его данные 
            Byte[] data = new Byte[12 + Data.Length];
            int i = 0;

            //вычисление контрольной суммы для пакета
            UInt16 CRC_Send = this.CRC.ComputeChecksum(Data, Data.Length);

            //начинаем упаковывать данные в пакет
            data[i++] = 0xEF;

            UInt16 dd = (UInt16)Data.Length;
            // Byte order on the wire is low then high; reading through a pointer follows the
            // platform's order, little-endian on phones.
            data[i++] = ((byte*)&dd)[0]; //размер данных младшая часть
            data[i++] = ((byte*)&dd)[1]; //размер данных старшая часть

            data[i++] = ((byte*)&Command)[0]; //комнада младшая часть
            data[i++] = ((byte*)&Command)[1]; //комнада старшая часть

            data[i++] = Option1; //опциональный header1
            data[i++] = Option2; //опциональный header2
            data[i++] = Option3; //опциональный header3
            data[i++] = Option4; //опциональный header4

            for (int j = 0; j < Data.Length; j++) //запись данных
            {
                data[i++] = Data[j];
            }

            data[i++] = ((byte*)&CRC_Send)[0]; //контрольная сумма пакета младшая часть
            data[i++] = ((byte*)&CRC_Send)[1]; //контрольная сумма пакета стартшая часть

            data[i++] = 0xEE; //заканчивается на 0xEE

            return data;
        }

        //Загрузка данных для разбора. Процедура длолжна вызываться после считывания следующего байта через BLE интерфейс
        private int DataMemoryCount; //счетчик обработанных значений
        private int DataInPacketCount; //счетчик ячеек памяти массива данных
        /// <summary>
        /// Static, so every Protocol instance shares one partial frame; field values stay from the
        /// last frame until replaced.
        /// </summary>
        private static DataPacketStruct DataMemory; //заранее созданная структура для дальнейшего наполнения

        public DataPacketStruct PripareDataForRead(Byte[] DataReadArray, out int State)
        {
            //бежим в цикле по пришедшим данным
            // The loop stops at a frame's end byte; bytes after it in the same chunk are dropped.
            for (int i = 0; i < DataReadArray.Length && DataMemory.End != 0xEE; i++)
            {
                // DataMemoryCount is the byte's place in the frame: 0 preamble, 1–2 length, 3–4
                // command, 5–8 options, then data, CRC and end.
                switch(DataMemoryCount)
                {
                    case 0:
                        {
                            // Bytes before 0xEF are skipped, so noise before a frame is dropped.
                            if (DataReadArray[i] == 0xEF)
                            {
                                DataMemory.Preamble = 0xEF;
                                DataMemoryCount++;
                            }
                            break;
                        }
                    case 1:
                        {
                            DataMemory.DataLen = DataReadArray[i];
                            DataMemoryCount++;
                            break;
                        }
                    case 2:
                        {
                            DataMemory.DataLen += (ushort)(DataReadArray[i] << 8);
                            // Buffer sized to the declared length; DataLen 0 gives an empty
                            // payload whose CRC is 0 with the zero start value.
                            DataMemory.Data = new Byte[DataMemory.DataLen];
                            DataMemoryCount++;
                            break;
                        }
                    case 3:
                        {
                            DataMemory.Command = DataReadArray[i];
                            DataMemoryCount++;
                            break;
                        }
                    case 4:
                        {
                            DataMemory.Command += (ushort)(DataReadArray[i] << 8);
                            DataMemoryCount++;
                            break;
                        }
                    case 5:
                        {
                            DataMemory.Option1 = DataReadArray[i];
                            DataMemoryCount++;
                            break;
                        }
                    case 6:
                        {
                            DataMemory.Option2 = DataReadArray[i];
                            DataMemoryCount++;
                            break;
                        }
                    case 7:
                        {
                            DataMemory.Option3 = DataReadArray[i];
                            DataMemoryCount++;
                            break;
                        }
                    case 8:
                        {
                            DataMemory.Option4 = DataReadArray[i];
                            DataMemoryCount++;
                            break;
                        }
                    default:
                        {
                            // With DataLen 3, data fills places 9–11, CRC low is 12, CRC high 13,
                            // end byte 14.
                            if (DataMemoryCount == (DataMemory.DataLen + 9))
                            {
                                DataMemory.CRC = DataReadArray[i];
                                DataMemoryCount++;
                            } else
                            if (DataMemoryCount == (DataMemory.DataLen + 10))
                            {
                                DataMemory.CRC += (ushort)(DataReadArray[i] << 8);
                                DataMemoryCount++;
                            } else
                            if (DataMemoryCount == (DataMemory.DataLen + 11))
                            {
                                if (DataReadArray[i] == 0xEE)
                                {
                                    DataMemory.End = 0xEE;
                                    DataMemoryCount++;
                                }
                                else
                                {
                                    // A wrong end byte drops the frame and starts looking for a
                                    // preamble again with the next byte.
                                    DataMemoryCount = 0;
                                    DataInPacketCount = 0;
                                }
                            } else
                            {
                                DataMemory.Data[DataInPacketCount++] = DataReadArray[i];
                                DataMemoryCount++;
                            }

                            break;
                        }
                }
                
                // Limits a long or garbled frame; the parse restarts from the preamble with an
                // empty data index.
                if (DataMemoryCount > 1000)
                {
                    DataMemoryCount = 0;
                    DataInPacketCount = 0;
                    continue;
                }
            }

            // End is cleared right after, so a finished frame is reported once.
            if (DataMemory.End == 0xEE)
            {
                
                DataMemoryCount = 0;
                DataInPacketCount = 0;
                DataMemory.Preamble = 0;
                DataMemory.DataLen = 0;
                DataMemory.End = 0;
                if (CRC.ComputeChecksum(DataMemory.Data, DataMemory.Data.Length) == DataMemory.CRC)
                {
                    State = State_OK;
                    return DataMemory;
                }
                else
                {
                    State = State_ERROR;
                    return DataMemory;
                }
            }

            State = State_NotReady;
            return DataMemory;
        }
        #endregion Процедуры обработки данных
    }
}
