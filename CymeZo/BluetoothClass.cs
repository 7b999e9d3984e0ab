/*
 * Connects to one BLE device that exposes a fixed service with a read characteristic and a write
 * characteristic, then carries protocol frames both ways. ConnectToDevice must succeed before
 * SendData or DisconnectDevice, because both use the characteristics it stores; those two
 * characteristic fields are static, so every instance shares them. Each incoming value goes to
 * App.protocolData, which assembles it into a frame. A complete frame with a matching CRC goes to
 * App.dataManager together with SendData, so replies can be written back. A lost or dropped link
 * clears App.ModuleClass, returns the UI to the login page and restarts scanning.
 */
using System;
using Acr.UserDialogs;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using static CymeZo.Protocol;
using Xamarin.Forms;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace CymeZo
{
    public class BluetoothClass
    {
        readonly IBluetoothLE ble;
        App.SendDataEventHandler SendDataEventHandler;

        IService OurBLEservice;
        static ICharacteristic CharacteristicsForRead;
        static ICharacteristic CharacteristicsForWrite;
        IDevice ConnectOndevice;

        /// <summary>
        /// Services and characteristics are found by comparing the start of their Guid text with
        /// these strings; TX is the side the app reads from and RX the side it writes to.
        /// </summary>
        readonly string SERVICE_UUID = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        readonly string CHARACTERISTIC_UUID_RX = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
        readonly string CHARACTERISTIC_UUID_TX = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";

        public BluetoothClass(IBluetoothLE ble_in)
        {
            ble = ble_in;
            // Kept as a delegate so that each received frame can hand DataReceiveManager a way to
            // answer over the same link.
            SendDataEventHandler = SendData;
            ble.Adapter.DeviceAdvertised += Adapter_DeviceAdvertised; ;
            ble.Adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
            ble.Adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
            ble.Adapter.ScanTimeoutElapsed += Adapter_ScanTimeoutElapsed;
        }
        
        //вызывается, если устройство найдено
        void Adapter_DeviceAdvertised(object sender, DeviceEventArgs e)
        {
        }

        //вызывается по истечении таймаута сканирования
        void Adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            
        }

        //вызывается если устройство перестало транслировать
        void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            // The module of the device no longer takes the frames: the next connection identifies
            // its device anew.
            App.ModuleClass = null;
            // The alert, the page swap and the new scan are queued onto the UI thread as one step.
            Device.BeginInvokeOnMainThread(() =>
            {
                App.userDialogs.Alert("Соединение прервано!", "Ошибка связи", "Ок");
                Application.Current.MainPage = new NavigationPage(App.loginPage);
                App.loginPage.StartScanDevice();
            });
        }

        //отключение устройствами
        void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            // Same reset as a lost connection, but with no alert.
            App.ModuleClass = null;
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = new NavigationPage(App.loginPage);
                App.loginPage.StartScanDevice();
            });
        }

        /// <summary>
        /// Must follow a successful ConnectToDevice, since every field used here is set there.
        /// Updates are stopped and the handler removed before the services are disposed, and only
        /// then is the adapter told to disconnect. Being async void, callers cannot await it.
        /// </summary>
        public async void DisconnectDevice() //посылка отключения устройства
        {
            await CharacteristicsForRead.StopUpdatesAsync();
            CharacteristicsForRead.ValueUpdated -= CharacteristicsForRead_ValueUpdated;
            CharacteristicsForRead.Service.Dispose();
            CharacteristicsForRead = null;
            CharacteristicsForWrite.Service.Dispose();
            CharacteristicsForWrite = null;
            OurBLEservice.Dispose();
            OurBLEservice = null;

            await ble.Adapter.DisconnectDeviceAsync(ConnectOndevice);
            ConnectOndevice.Dispose();
            ConnectOndevice = null;
        }

        public bool IsConnected()
        {
            // Counts any device the adapter holds as connected, not only ConnectOndevice.
            if (ble.Adapter.ConnectedDevices.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Returns an empty string on success, otherwise a message for the user. Failures in
        /// connecting or in service discovery are caught and returned as text, not thrown.
        /// ConnectOndevice is set first so that DisconnectDevice can reach the device.
        /// </summary>
        public async Task<string> ConnectToDevice(IDevice device, IUserDialogs userDialogs, CancellationToken cancelToken)
        {
            try
            {
                ConnectOndevice = device;
                userDialogs.Toast("Установка соединения с " + device.Name);

                //подсключение устройству 

                await ble.Adapter.ConnectToDeviceAsync(device, new ConnectParameters(), cancelToken);
                userDialogs.Toast("Соединение установлено");
                
                //подлкючение к сервису BLE
                try
                {
                    IReadOnlyList<IService> services = await device.GetServicesAsync(cancelToken);
                    userDialogs.Toast("Сервисы извлечены");

                    //мы нашли к какой сколотке подключаться?
                    bool IsHaveNeedServices = false;
                    foreach (IService service in services)
                    {
                        if (service.Id.ToString().StartsWith(SERVICE_UUID))
                        {
                            IsHaveNeedServices = true;
                            OurBLEservice = service;
                            bool IsHaveCharacteristicForRead = false;
                            bool IsHaveCharacteristicForWrite = false;
                            IReadOnlyList<ICharacteristic> characteristic = await service.GetCharacteristicsAsync();

                            //мы нашли характристики
                            foreach (ICharacteristic characteristics in characteristic)
                            {
                                // Properties must equal Indicate exactly. A characteristic flagged
                                // Indicate and Read together is a different value, so it is not
                                // taken. The same holds for Write below.
                                if (characteristics.Uuid.ToString().StartsWith(CHARACTERISTIC_UUID_TX) && (characteristics.Properties == CharacteristicPropertyType.Indicate))
                                {
                                    IsHaveCharacteristicForRead = true;
                                    CharacteristicsForRead = characteristics;
                                    // Removing before adding leaves exactly one subscription if
                                    // the same characteristic object is met again on a later
                                    // connect.
                                    CharacteristicsForRead.ValueUpdated -= CharacteristicsForRead_ValueUpdated;
                                    CharacteristicsForRead.ValueUpdated += CharacteristicsForRead_ValueUpdated;
                                    //начиаем принимать данные
                                    await characteristics.StartUpdatesAsync();
                                }
                                if (characteristics.Uuid.ToString().StartsWith(CHARACTERISTIC_UUID_RX) && (characteristics.Properties == CharacteristicPropertyType.Write))
                                {
                                    IsHaveCharacteristicForWrite = true;
                                    CharacteristicsForWrite = characteristics;
                                }
                            }
                            // Checked for each matching service, right after its characteristics
                            // are scanned.
                            if ((IsHaveCharacteristicForRead == false)||(IsHaveCharacteristicForWrite == false))
                                return "Устройство НЕ передает характристики на чтение и запись";

                        }
                    }
                    if (IsHaveNeedServices == false)
                        return "Нет нужного сервиса. Устройство НЕ Аксиома-03";
                    // Empty string tells the caller that both characteristics were found.
                    return "";
                }
                catch (Exception ex)
                {
                    return "Не удается получить сервисы " + ex.Message;
                }
            }
            catch (Exception ex)
            {
                return "Не удается подключиться к устройству " + ex.Message;
            }
        }

        /// <summary>
        /// Runs for each chunk the device indicates. The parser keeps its position between calls,
        /// so one frame may arrive over several chunks. NotReady waits for more bytes, and ERROR (a
        /// CRC mismatch) drops the frame without an answer.
        /// </summary>
        async void CharacteristicsForRead_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            var bytes = e.Characteristic.Value;

            DataPacketStruct DataPacket = App.protocolData.PripareDataForRead(bytes, out int State);
            switch (State) 
            {
                case Protocol.State_OK:
                    {
                        await App.dataManager.DataReceiveManager(SendDataEventHandler, DataPacket.Command, DataPacket.Option1, DataPacket.Option2,
                            DataPacket.Option3, DataPacket.Option4, DataPacket.Data);
                        break;
                    }
                case Protocol.State_NotReady:
                    break;
                case Protocol.State_ERROR:
                    break;
            }
        }

        public async Task StopScan()
        {
            if (ble.Adapter.IsScanning)
                await ble.Adapter.StopScanningForDevicesAsync();
        }

        /// <summary>
        /// The scan stops after 30 000 ms. The constructor's own DeviceAdvertised handler stays
        /// subscribed alongside the caller's.
        /// </summary>
        public async Task StartScan(EventHandler<DeviceEventArgs>  Adapter_DeviceAdvertised)
        {
            // Each call adds another empty handler here and on DeviceDiscovered.
            ble.StateChanged += (s, e) => {  };
            ble.Adapter.ScanTimeout = 30 * 1000;
            // The caller's handler is taken off before it is added, so a repeated StartScan runs it
            // once for each advertisement.
            ble.Adapter.DeviceAdvertised -= Adapter_DeviceAdvertised;
            ble.Adapter.DeviceAdvertised += Adapter_DeviceAdvertised;
            ble.Adapter.DeviceDiscovered += (s, a) => { };
            ble.Adapter.ScanMode = ScanMode.LowPower;
            await ble.Adapter.StartScanningForDevicesAsync();
        }

        /// <summary>
        /// Needs CharacteristicsForWrite from ConnectToDevice. Null Data becomes two zero bytes
        /// inside PripareDataForSend. For example, Command 2 with null data gives a 14-byte frame:
        /// 0xEF, length 2, the command, four options, two zero bytes, the CRC and 0xEE. The result
        /// is whatever WriteAsync reports.
        /// </summary>
        public async Task<bool> SendData(byte[] Data, UInt16 Command, byte Option1, byte Option2, byte Option3, byte Option4)
        {
            bool res = false;
 
            // The frame is built and written inside one UI-thread call, and res is read only after
            // that call completes.
            await Device.InvokeOnMainThreadAsync(async () =>
             {
                 byte[] bytes = App.protocolData.PripareDataForSend(Data, Command, Option1, Option2, Option3, Option4);

                 res = await CharacteristicsForWrite.WriteAsync(bytes);
             });

            return res;
        }

    }
}
