using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CymeZo
{
    /// <summary>
    /// Helpers that copy between structs, byte arrays and fixed character buffers used by the
    /// protocol.
    /// </summary>
    public class Converts//Класс, содержащий процедуры преобразования типов данных
    {
        // Процедура преобразования данных структуры в последовательность байт
        public Byte[] StructuraToByte(Object structura)
        {
            // Marshal.SizeOf gives the unmanaged size, which follows the struct's Pack setting and
            // is the size the device expects.
            int count = Marshal.SizeOf(structura);//Определение размера структуры
            Byte[] byteArray = new Byte[count];//Выделяем память под массив байт размером со структуру 
            IntPtr pete = Marshal.AllocHGlobal(count); //Выделяем неуправляемую память размером со структуру
            Marshal.StructureToPtr(structura, pete, true); //Копируем данные струтуры из управляемой памяти в неуправляемую
            Marshal.Copy(pete, byteArray, 0, count); // Копируем данные из неуправляемой памяти в управляемую
            Marshal.FreeHGlobal(pete);//Освобождаем неуправляемую память
            return byteArray;//Возвращаем поток данных
        }

        //Процедура  преобразования потока байтов в структуру
        public unsafe object ByteToStructura(Byte[] data, Object structura)
        {
            // получение фиксированной позиции данных в куче объектов  (pineed mode)              
            GCHandle pinnedPacket = GCHandle.Alloc(structura, GCHandleType.Pinned);
            // получение указателя на ячейку памяти с данными
            IntPtr structPacket = pinnedPacket.AddrOfPinnedObject();

            // конвертирование из массива байт в структуру (не более размера структуры)
            int count = Math.Min(data.Length, Marshal.SizeOf(structura));
            // Copies at most the struct's size; a shorter array leaves the remaining bytes of the
            // struct as they were.
            for (int i = 0; i < count; i++)
            {
                ((byte*)structPacket)[i] = data[i];
            }
            // The struct argument is boxed, so the bytes land in the boxed copy returned here, not
            // in the caller's variable; callers must use the result.
            pinnedPacket.Free();//освобождение памяти
            return structura;//возвращение указателя на структуру
        }

        // Процедура преобразования строки в массив байт
        public Byte[] GetBytesFromASCIIString(String Str)
        {
            // One extra byte for a terminating zero: "v3.1" becomes 5 bytes. Characters above 0xFF
            // lose their high byte in the cast.
            Byte[] dataTMP = new Byte[Str.Length + 1];

            for (int i = 0; i < Str.Length; i++)
            {
                dataTMP[i] = (byte)Str[i];
            }
            dataTMP[Str.Length] = 0x00;
            return dataTMP;
        }

        // Процедура получения строки из массива байт(в указанном диапазоне)
        public String GetStringFromBytes(byte[] buffer, int Start, int Len)
        {
            String Str = "";
            // Len is the end index, not a count: Start 2, Len 5 reads bytes 2 to 4.
            for (int i = Start; i < Len; i++)
            {
                Str = Str + (char)(buffer[i]);
            }
            return Str;
        }

        // Процедура получения строки из массива байт(Count байт, начиная с Start)
        public String GetStringFromBytes(byte[] buffer, UInt32 Start, Int64 Count)
        {
            return GetStringFromBytes(buffer, (int)Start, (int)(Start + Count));
        }

        // Процедура преобразования символьной строки в фиксированный массив байт ANSI (со знаком)
        public unsafe void GetFixedBytesFromAnsiString(String str, sbyte* data, int MaxLenData)
        {
            // A string longer than MaxLenData is cut at the end of the buffer.
            int i = 0;
            for (; i < str.Length && i < MaxLenData; i++)
            {
                data[i] = (sbyte)(str[i]);
            }
            //дополняем массив нулями
            for (; i < MaxLenData; i++)
            {
                data[i] = 0x00;
            }
        }

        // Процедура получения строки из фиксированного массива байт ANSI(со знаком). Выходная строка(string) всегда типа NET
        public unsafe String GetStringFromFixedBytes(sbyte* buffer, int bufferMAXLen)
        {
            String Str = "";
            Boolean EndStrFlag = false;
            for (int i = 0; i < bufferMAXLen; i++)
            {
                // Stops at CR or zero. With no terminator within bufferMAXLen the result is an
                // empty string, not the text read so far.
                if ((buffer[i] == '\x0D') || (buffer[i] == (sbyte)'\x00') || (buffer[i] == '\x00'))
                {
                    EndStrFlag = true;
                    break;
                }
                Str = Str + (char)buffer[i];
            }
            if (EndStrFlag)
            {
                return Str;
            }
            return "";//false
        }

        // Процедура преобразования данных структуры(массива байт) в строку символов кодировки UTF-8, без управляемого указателя
        public unsafe string GetUniStringFromFixedBytes(Byte* buffer, int bufferMAXLen)
        {
            // Decodes all bufferMAXLen bytes, so padding zeros remain in the string as '\0'
            // characters.
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] newStr = new Byte[bufferMAXLen];
            for (int i = 0; i < bufferMAXLen; i++)
            {
                newStr[i] = buffer[i];
            }
            return encoding.GetString(newStr);
        }

        // Процедура преобразования символоной строки в фиксированный массив байт UTF8
        public unsafe void GetUniFixedBytesFromString(String str, Byte* data, int StartDataIndex, int MaxLenData)
        {

            UTF8Encoding encoding = new UTF8Encoding();

            // Written from StartDataIndex; a UTF-8 form longer than MaxLenData is cut at the end of
            // the region.
            Byte[] newStr = encoding.GetBytes(str);
            int i = 0;
            for (; i < newStr.Length && i < MaxLenData; i++)
            {
                data[i + StartDataIndex] = newStr[i];
            }
            //дополняем массив нулями
            for (; i < MaxLenData; i++)
            {
                data[i + StartDataIndex] = 0x00;
            }
        }
    }
}
