// Stand-in for the Plugin.BLE package (not served here): only the members the app calls.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceAdvertised;
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        event EventHandler ScanTimeoutElapsed;
        bool IsScanning { get; }
        int ScanTimeout { get; set; }
        ScanMode ScanMode { get; set; }
        IReadOnlyList<IDevice> ConnectedDevices { get; }
        Task StartScanningForDevicesAsync();
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice : IDisposable
    {
        string Name { get; }
        int Rssi { get; }
        Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);
        Task<int> RequestMtuAsync(int requestValue);
    }

    public interface IService : IDisposable
    {
        Guid Id { get; }
        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
    }

    public interface ICharacteristic
    {
        Guid Uuid { get; }
        CharacteristicPropertyType Properties { get; }
        byte[] Value { get; }
        IService Service { get; }
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Task StartUpdatesAsync();
        Task StopUpdatesAsync();
        Task<bool> WriteAsync(byte[] data);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic) { Characteristic = characteristic; }
        public ICharacteristic Characteristic { get; }
    }

    /// <summary>
    /// Carries no state, unlike Plugin.BLE's, which has OldState and NewState.
    /// </summary>
    public class BluetoothStateChangedArgs : System.EventArgs
    {
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        /// <summary>
        /// Takes only a message; Plugin.BLE's DeviceConnectionException also takes the device's id
        /// and name.
        /// </summary>
        public DeviceConnectionException(string message) : base(message) { }
    }
}

namespace Plugin.BLE.Abstractions
{
    [Flags]
    public enum CharacteristicPropertyType { Write = 8, Indicate = 32 }
    public enum ScanMode { LowPower = 1 }
    /// <summary>
    /// Empty here, so connect options such as Plugin.BLE's AutoConnect cannot be passed.
    /// </summary>
    public struct ConnectParameters { }
}
