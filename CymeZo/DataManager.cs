using System;
using Acr.UserDialogs;
using System.Reflection;
using System.Threading.Tasks;

namespace CymeZo
{
    //Класс, обеспечивающий сбор данных от уровня обработки протокола(формируемого Protocol.cs)
    //и передачу их в модуль работы с протоколом связи
    public class DataManager
    {
        /// <summary>
        /// Send delegate of the same shape as SendData, but returning void.
        /// </summary>
        public delegate void DataSendHandler(Byte[] Data, UInt16 Command, Byte Option1, Byte Option2, Byte Option3, Byte Option4);

        Converts CONVERTS = new Converts();

        public DataManager()
        {
            
        }

        //Процедура, обрабатывающая пакеты данных, полученных по BLE
        public async Task<bool> DataReceiveManager(App.SendDataEventHandler SendData, ushort Command, byte Option1, byte Option2,
            byte Option3, byte Option4, byte[] DataReceive)
        {
            // Once a version module is loaded, every packet goes to its ReceiveData by reflection
            // and this switch is skipped.
            if (App.ModuleClass != null)
            {
                App.ModuleClass.GetType().GetMethod("ReceiveData").Invoke(App.ModuleClass, new object[]
                {
                    Command, Option1, Option2, Option3, Option4, DataReceive
                });
                return false;
            }
            switch (Command)
            {
                // Command 2 carries the identification table; its version string decides which
                // module is loaded.
                case 2:
                    {
                        //получены данные идентификации. Можно инициализировать модуль работы с протоколом и запустить главную форму
                        App.IdentificationTable = (Structures.IdentificationTable)CONVERTS.ByteToStructura(DataReceive, App.IdentificationTable);
                        
                        //получаем версию прошивки для определения класса управления протоколом версии ПО
                        string version = GetVersionPO();
                        //подгружаем библиотеку классов обработки протокола для версии ПО
                        if (!LoadModule(version, SendData))
                        {
                            App.userDialogs.Alert($"Версия ПО тепловычислителя ({version}) не поддерживается данным конфигуратором. Обновите конфигуратор", "Ошибка", "Ок");
                            return false;
                        }

                        //выполнено успешно
                        return true;
                    }
                // Commands 0 and 1 are answered by asking for identification with command 2 and no
                // data.
                case 0:
                case 1:
                    {
                        return await App.BLEClass.SendData(null, 2, 0x00, 0x00, 0x00, 0x00);
                    }

            }
            return false;
        }
        
        /// <summary>
        /// Загружает классы обработки протокола в зависимости от версии прошивки тепловычислителя
        /// </summary>
        /// <param name="version">Версия прошивки(формат ": vX.Y")</param>
        public bool LoadModule(string version, App.SendDataEventHandler SendData)
        {
            switch (version)
            {
                default:
                    return false;
                // Firmware v3.1 is served by the same module as v3.0.
                case "v3.1":
                case "v3.0":
                    {
                        //инициализация модуля работы с протоколом
                        Structures.IdentificationTable id = App.IdentificationTable;
                        CyveRel.AppShell.DataEventHandler AppShellSendData = new CyveRel.AppShell.DataEventHandler(App.BLEClass.SendData);
                        CyveRel.AppShell.CloseConnect CloseConnect = new CyveRel.AppShell.CloseConnect(App.CloseConnect);

                        // The module's constructor gets the send and close delegates, the
                        // identification table as bytes, and the two paths in this order; it must
                        // take exactly these types.
                        App.ModuleClass = typeof(CyveRel.AppShell).Assembly.CreateInstance("CyveRel.AppShell", false, BindingFlags.ExactBinding, null, new object[] { AppShellSendData, CONVERTS.StructuraToByte(id), CloseConnect,
                        App.ApplicationPath, App.DirectoryDownloadsPath }, null, null);
                        // CreateForm is called once the instance exists so the module shows its
                        // own pages.
                        App.ModuleClass.GetType().GetMethod("CreateForm").Invoke(
                            App.ModuleClass, new object[] { });

                        return true;
                    }
            }
        }

        /// <summary>
        /// Возвращает версию ПО прошивки
        /// </summary>
        /// <returns></returns>
        public unsafe string GetVersionPO()
        {
            Structures.IdentificationTable id = App.IdentificationTable;
            string retstr = CONVERTS.GetStringFromFixedBytes(id.VersionESP32, Structures.VersionESP32_Len);
            // A version with no dot (or an empty one) is returned whole, and no module takes it.
            int dot = retstr.LastIndexOf('.');
            return dot < 0 ? retstr : retstr.Substring(0, dot);
        }
    }
}
