// Stand-in for the phone's Bluetooth LE radio: an adapter that scans for and connects to the simulated
// peripherals put on the air (the heat calculator stand-in in stubs/Calculator puts its devices here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public class BluetoothLE : IBluetoothLE
    {
        public IAdapter Adapter { get; } = new Adapter();
        /// <summary>
        /// Never raised in this stub, and the radio has no on/off state.
        /// </summary>
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public class Adapter : IAdapter
    {
        /// <summary>The peripherals within reach: each advertises while it is not connected.</summary>
        public readonly List<Peripheral> OnAir = new List<Peripheral>();
        readonly List<IDevice> connected = new List<IDevice>();
        CancellationTokenSource scan;

        public event EventHandler<DeviceEventArgs> DeviceAdvertised;
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning => scan != null;
        public int ScanTimeout { get; set; } = 10000;
        public ScanMode ScanMode { get; set; }
        public IReadOnlyList<IDevice> ConnectedDevices { get { lock (connected) return connected.ToList(); } }

        public void PutOnAir(Peripheral peripheral) { peripheral.Adapter = this; lock (OnAir) OnAir.Add(peripheral); }

        public async Task StartScanningForDevicesAsync()
        {
            var cts = scan = new CancellationTokenSource();
            List<Peripheral> heard;
            lock (OnAir) heard = OnAir.Where(p => !connected.Contains(p)).ToList();
            // Every peripheral that is not connected is reported at once when the scan starts, and
            // the rest of the scan only waits for ScanTimeout or a stop; a real scan reports
            // devices as their advertisements arrive.
            foreach (var p in heard)
            {
                DeviceAdvertised?.Invoke(this, new DeviceEventArgs { Device = p });
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = p });
            }
            try
            {
                await Task.Delay(ScanTimeout, cts.Token);
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
            catch (TaskCanceledException) { }
            if (scan == cts) scan = null;
        }

        public Task StopScanningForDevicesAsync()
        {
            var cts = scan;
            scan = null;
            cts?.Cancel();
            return Task.CompletedTask;
        }

        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            // Connecting takes a fixed 100 ms and then succeeds for any device; connectParameters
            // are ignored.
            try { await Task.Delay(100, cancellationToken); }
            catch (TaskCanceledException) { throw new DeviceConnectionException("Connection canceled"); }
            lock (connected) connected.Add(device);
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            bool was;
            lock (connected) was = connected.Remove(device);
            if (was)
            {
                ((Peripheral)device).OnDisconnected();
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            }
            return Task.CompletedTask;
        }

        /// <summary>The link to a peripheral drops (out of range, powered off).</summary>
        public void LoseLink(Peripheral device)
        {
            bool was;
            lock (connected) was = connected.Remove(device);
            if (!was) return;
            device.OnDisconnected();
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device });
        }
    }

    public class Peripheral : IDevice
    {
        public Peripheral(string name, int rssi, params GattService[] services)
        {
            Name = name; Rssi = rssi; Services = services;
            foreach (var s in services) s.Device = this;
        }
        public Adapter Adapter { get; internal set; }
        public string Name { get; }
        public int Rssi { get; }
        public IReadOnlyList<GattService> Services { get; }

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IReadOnlyList<IService>>(Services.ToList<IService>());
        /// <summary>
        /// Grants whatever MTU is asked for, whereas Plugin.BLE returns the MTU the peripheral
        /// agreed, which may be smaller.
        /// </summary>
        public Task<int> RequestMtuAsync(int requestValue) => Task.FromResult(requestValue);
        internal void OnDisconnected()
        {
            foreach (var c in Services.SelectMany(s => s.Characteristics)) c.Subscribed = false;
        }
        public void Dispose() { }
    }

    public class GattService : IService
    {
        public GattService(Guid id, params GattCharacteristic[] characteristics)
        {
            Id = id; Characteristics = characteristics;
            foreach (var c in characteristics) c.Service = this;
        }
        public Peripheral Device { get; internal set; }
        public Guid Id { get; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync() =>
            Task.FromResult<IReadOnlyList<ICharacteristic>>(Characteristics.ToList<ICharacteristic>());
        public void Dispose() { }
    }

    public class GattCharacteristic : ICharacteristic
    {
        public GattCharacteristic(Guid uuid, CharacteristicPropertyType properties) { Uuid = uuid; Properties = properties; }
        public Guid Uuid { get; }
        public CharacteristicPropertyType Properties { get; }
        public byte[] Value { get; private set; }
        public IService Service { get; internal set; }
        public bool Subscribed { get; internal set; }
        /// <summary>The peripheral's side of a write from the phone.</summary>
        public Action<byte[]> Written;
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        /// <summary>
        /// Only sets a flag; Plugin.BLE also writes the characteristic's configuration descriptor
        /// on the peripheral.
        /// </summary>
        public Task StartUpdatesAsync() { Subscribed = true; return Task.CompletedTask; }
        public Task StopUpdatesAsync() { Subscribed = false; return Task.CompletedTask; }
        public Task<bool> WriteAsync(byte[] data)
        {
            if (!((GattService)Service).Device.Adapter.ConnectedDevices.Contains(((GattService)Service).Device)) return Task.FromResult(false);
            Written?.Invoke(data);
            return Task.FromResult(true);
        }

        /// <summary>The peripheral's side of an indication to the phone.</summary>
        public void Indicate(byte[] value)
        {
            if (!Subscribed) return;
            Value = value;
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }
    }
}
