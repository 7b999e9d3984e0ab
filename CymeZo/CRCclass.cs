using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace CymeZo
{
    /// <summary> Класс Вычисления контрольной суммы </summary>
    public class CRCclass
    {
        #region Модуль вычисления контрольной суммы CRC
        public enum InitialCrcValue { Zeros, NonZero1 = 0xffff, NonZero2 = 0x1D0F }  //начальное значение, от которого идет расчет crc

        /// <summary>
        /// 4129 is 0x1021, the CCITT polynomial; with Zeros as start this is the XMODEM form of
        /// CRC-16.
        /// </summary>
        const UInt16 poly = 4129;   //указываем образующий полином
        UInt16 initialValue = 0x0000; //переменная для записи начального значения crc
        UInt16[] table = new UInt16[256]; //создаем таблицу рассчета crc

        public CRCclass(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            ushort temp, a;
            // Builds the MSB-first table for one byte, so each data byte then costs one lookup.
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;    //в результатах заносим расчетнное значение crc
            }
        }

        /// <summary>
        /// Reads len raw bytes of the pinned boxed struct; len must not exceed its size in memory,
        /// which may include padding.
        /// </summary>
        public unsafe UInt16 ComputeChecksum_structures(object structura, int len) //вычисление контрольной суммы для структуры
        {
            // получение фиксированной позиции данных в куче объектов  (pineed mode)
            GCHandle pinnedPacket = GCHandle.Alloc(structura, GCHandleType.Pinned); 
            // получение указателя на ячейку памяти с данными
            IntPtr pointer = pinnedPacket.AddrOfPinnedObject();

            UInt16 crc = initialValue;  //значение crc в первой таблице проставляем из initialValue
            for (int i = 0; i < len; ++i)//перебор от 0 до (Размер структуры без значения crc или размер данных)
            {
                byte index = ((byte*)pointer)[i]; //получение байта за раз(как элемент массива)
                // The top byte of crc XOR the data byte picks the table row; the cast back to
                // ushort drops bits shifted past 16.
                crc = (UInt16)((crc << 8) ^ table[(((crc >> 8) ^ (0xff & index)))]);  //внесение байта данных в crc(само вычисление crc)
            }
            pinnedPacket.Free();//освобождение памяти
            return crc;//возвращение CRC
        }

        public UInt16 ComputeChecksum(Byte[] bytes, int len) //метод вычисления контрольной суммы из байтового массива
        {
            UInt16 crc = initialValue;//значение crc в первой таблице проставляем из initialValue
            for (int i = 0; i < len; ++i)//перебор от 0 до (Размер структуры без значения crc или размер данных)
            {
                crc = (UInt16)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);  //внесение байта данных в crc(само вычисление crc)
            }
            return crc;//возвращение CRC
        }

        /// <summary>
        /// Covers bytes offset to offset+len-1, so the array must hold offset+len bytes.
        /// </summary>
        public UInt16 ComputeChecksum(Byte[] bytes,int len,int offset) //метод вычисления контрольной суммы из байтового массива
        {
            UInt16 crc = initialValue;//значение crc в первой таблице проставляем из initialValue
            for (int i = offset; i < (offset + len); ++i)//перебор от 0 до (Размер структуры без значения crc или размер данных)
            {
                crc = (UInt16)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);  //внесение байта данных в crc(само вычисление crc)
            }
            return crc;//возвращение CRC
        }

        public Byte[] ComputeChecksumBytes(Byte[] bytes)//функция возвращает CRC b Byte[]
        {
            // BitConverter uses the platform byte order, little-endian on phones, which matches
            // the low-first CRC bytes in frames.
            return BitConverter.GetBytes(ComputeChecksum(bytes,bytes.Length));//возвращение CRC в Byte[]
        }
        #endregion Модуль вычисления контрольной суммы CRC

        #region Функция вычисления контрольной суммы MD5

        // Процедура вычисления контрольной суммы файла по алгоритму MD5
        public Byte[] ComputeMD5Checksum(String FilePath)
        {
            using (FileStream fs = File.OpenRead(FilePath))
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] fileData = new byte[fs.Length];
                // Reads in one call and ignores the count returned; the whole file is held in
                // memory.
                fs.Read(fileData, 0, (int)fs.Length); 
                return md5.ComputeHash(fileData);
            }
        }

        #endregion Функция вычисления контрольной суммы MD5
    }
}
