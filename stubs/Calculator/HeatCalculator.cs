// Stand-in for the heat calculator (a device, not rebuilt): advertises its name, offers the serial service with
// an indicate characteristic (6e400003) and a write characteristic (6e400002), and answers every command the app
// sends from a memory of its own (loaded by DeviceFile): reads return what it holds, writes change it and reply
// with the result code, clears clear, archive reads search its records by date. Replies are framed as the app's
// Protocol reads them, one frame per indication, with the CRC over the data.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using CRCclass = CymeZo.CRCclass;
using Protocol = CymeZo.Protocol;
using CyveRel;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Cmd = CyveRel.AppShell.CommandCodes;
using Result = CyveRel.AppShell.OptionsCommand;

namespace Calculator
{
    public class HeatCalculator
    {
        public static readonly Guid SerialService = Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        const byte NoRecord = 0;

        public string Name = "Tordanex";
        public int Rssi = -60;
        public Guid Service = SerialService;
        public byte[] Identification = Image<Structures.IdentificationTable>();
        public byte[] Load = Image<Structures.LoadTable>();
        public byte[] NSOptions = Image<Structures.NotSecurityOptionsTable>();
        public byte[] Status = Image<Structures.StatusTable>();
        public byte[] Tekyshie = Image<Structures.PokazaniyaTable>();
        public byte[] Summarnue = Image<Structures.SummarnueTable>();
        public byte[] GSM = Image<Structures.GSMStatus>();
        public byte[] WIFI = Image<Structures.WIFIStatus>();
        public readonly List<byte[]> PodSystems = new List<byte[]>();
        public string Configuration = "";
        /// <summary>Hourly, daily, monthly (PokazaniyaTable images) and summary (SummarnueTable images) records, oldest first.</summary>
        public readonly List<byte[]>[] Archives = { new List<byte[]>(), new List<byte[]>(), new List<byte[]>(), new List<byte[]>() };
        public readonly LogRing GSMLog = new LogRing(128), WIFILog = new LogRing(128);
        public Peripheral Peripheral { get; private set; }
        /// <summary>Every command received, oldest first.</summary>
        public readonly ConcurrentQueue<ushort> Received = new ConcurrentQueue<ushort>();

        readonly BlockingCollection<Action> replies = new BlockingCollection<Action>();
        GattCharacteristic tx;

        static byte[] Image<T>() where T : struct => new byte[Marshal.SizeOf<T>()];
        public static T Read<T>(byte[] image) where T : struct => MemoryMarshal.Read<T>(image);
        public static byte[] Bytes<T>(T table) where T : struct { var b = Image<T>(); MemoryMarshal.Write(b, in table); return b; }

        public HeatCalculator()
        {
            var worker = new Thread(() => { foreach (var reply in replies.GetConsumingEnumerable()) reply(); }) { IsBackground = true };
            worker.Start();
        }

        /// <summary>One line of a device file.</summary>
        public void Apply(string key, string value)
        {
            switch (key)
            {
                case "Name": Name = value; return;
                case "Rssi": Rssi = int.Parse(value); return;
                case "Service": Service = Guid.Parse(value); return;
                case "Configuration": Configuration += value + "\n"; return;
                case "GSMLog": GSMLog.Write(value + "\r\n"); return;
                case "WIFILog": WIFILog.Write(value + "\r\n"); return;
                case "Chasovue": case "Sytochnue": case "Mesyachnue": case "Summarnue":
                    {
                        int kind = Array.IndexOf(new[] { "Chasovue", "Sytochnue", "Mesyachnue", "Summarnue" }, key);
                        Type type = kind == 3 ? typeof(Structures.SummarnueTable) : typeof(Structures.PokazaniyaTable);
                        string[] parts = value.Split('|');
                        byte[] record = new byte[Marshal.SizeOf(type)];
                        DeviceFile.Set(type, record, "date_time", parts[0].Trim());
                        foreach (string part in parts.Skip(1))
                            DeviceFile.Set(type, record, part.Substring(0, part.IndexOf('=')).Trim(), part.Substring(part.IndexOf('=') + 1).Trim());
                        Archives[kind].Add(record);
                        Archives[kind].Sort((a, b) => Date(a).CompareTo(Date(b)));
                        return;
                    }
            }
            string table = key.Substring(0, key.IndexOf('.')), field = key.Substring(key.IndexOf('.') + 1);
            if (table.StartsWith("PodSystemaYchetaTY["))
            {
                int k = int.Parse(table.Substring(19).TrimEnd(']'));
                while (PodSystems.Count <= k) PodSystems.Add(Image<Structures.PodSystemaYchetaTY>());
                DeviceFile.Set(typeof(Structures.PodSystemaYchetaTY), PodSystems[k], field, value);
                return;
            }
            var images = new Dictionary<string, (Type, byte[])>
            {
                ["IdentificationTable"] = (typeof(Structures.IdentificationTable), Identification),
                ["LoadTable"] = (typeof(Structures.LoadTable), Load),
                ["NotSecurityOptionsTable"] = (typeof(Structures.NotSecurityOptionsTable), NSOptions),
                ["StatusTable"] = (typeof(Structures.StatusTable), Status),
                ["PokazaniyaTable"] = (typeof(Structures.PokazaniyaTable), Tekyshie),
                ["SummarnueTable"] = (typeof(Structures.SummarnueTable), Summarnue),
                ["GSMStatus"] = (typeof(Structures.GSMStatus), GSM),
                ["WIFIStatus"] = (typeof(Structures.WIFIStatus), WIFI),
            };
            var (type2, image) = images[table];
            DeviceFile.Set(type2, image, field, value);
        }

        /// <summary>Starts advertising on the given radio.</summary>
        public Peripheral PutOnAir(Adapter adapter)
        {
            tx = new GattCharacteristic(Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e"), CharacteristicPropertyType.Indicate);
            var rx = new GattCharacteristic(Guid.Parse("6e400002-b5a3-f393-e0a9-e50e24dcca9e"), CharacteristicPropertyType.Write);
            rx.Written = OnWrite;
            Peripheral = new Peripheral(Name, Rssi, new GattService(Service, tx, rx));
            adapter.PutOnAir(Peripheral);
            return Peripheral;
        }

        /// <summary>The link drops (the device goes out of range).</summary>
        public void LoseLink() => Peripheral.Adapter.LoseLink(Peripheral);

        void OnWrite(byte[] frame)
        {
            // EF | len | cmd | opt1..4 | data | crc | EE; frames with a bad CRC or end byte are ignored.
            if (frame.Length < 12 || frame[0] != 0xEF) return;
            int len = frame[1] | frame[2] << 8;
            if (frame.Length != len + 12 || frame[len + 11] != 0xEE) return;
            byte[] data = frame.Skip(9).Take(len).ToArray();
            if (new CRCclass(CRCclass.InitialCrcValue.Zeros).ComputeChecksum(data, len) != (frame[len + 9] | frame[len + 10] << 8)) return;
            ushort command = (ushort)(frame[3] | frame[4] << 8);
            Received.Enqueue(command);
            replies.Add(() =>
            {
                Thread.Sleep(20);
                byte[] payload;
                byte option1, option2;
                lock (this) payload = Answer(command, frame[5], data, out option1, out option2);
                if (payload != null)
                    tx.Indicate(new Protocol().PripareDataForSend(payload, command, option1, option2, 0, 0));
            });
        }

        bool WriteLocked => Read<Structures.StatusTable>(Status).SwitchSaveButton == 0;

        /// <summary>The reply to one command (null: no reply), with its Option1 and Option2.</summary>
        public byte[] Answer(ushort command, byte option1, byte[] data, out byte result, out byte option2)
        {
            result = option1;
            option2 = 0;
            switch ((Cmd)command)
            {
                case Cmd.NewConnection: return new byte[0];
                case Cmd.ReadID: case Cmd.ReadID2: return Identification;
                case Cmd.ReadDateTime: return DeviceFile.ToBytes(DateTime.Now);
                case Cmd.ReadSetup: return Load;
                case Cmd.ReadNSOptions: return NSOptions;
                case Cmd.ReadPostNum: return option1 < PodSystems.Count ? PodSystems[option1] : Image<Structures.PodSystemaYchetaTY>();
                case Cmd.ReadConfigurationVirtualVariable: return Encoding.UTF8.GetBytes(Configuration);
                case Cmd.ReadTekyshie:
                    DeviceFile.ToBytes(DateTime.Now).CopyTo(Tekyshie, 0);
                    return Tekyshie;
                case Cmd.ReadNacoplen:
                    DeviceFile.ToBytes(DateTime.Now).CopyTo(Summarnue, 0);
                    return Summarnue;
                case Cmd.ReadTrevogi: case Cmd.ReadStat: return StatusWithArchives();
                case Cmd.DevArxClear:
                    result = (byte)(WriteLocked ? Result.CantWrite : Result.OK);
                    if (!WriteLocked) for (int k = 0; k < 3; k++) Archives[k].Clear();
                    return new byte[0];
                case Cmd.DevNakopClear:
                    result = (byte)(WriteLocked ? Result.CantWrite : Result.OK);
                    if (!WriteLocked) { Summarnue = Image<Structures.SummarnueTable>(); Archives[3].Clear(); }
                    return new byte[0];
                case Cmd.ReadArxivChasov: case Cmd.ReadArxivSytoch: case Cmd.ReadArxivMesych: case Cmd.ReadArxivSummar:
                    {
                        byte[] record = FindRecord(Archives[command - (ushort)Cmd.ReadArxivChasov], option1, Read<Structures.datetime>(data));
                        result = record != null ? (byte)Result.OK : NoRecord;
                        return record ?? new byte[0];
                    }
                case Cmd.ReadGSMStatus: return GSM;
                case Cmd.ReadGSMLog: return GSMLog.Read(out option2);
                case Cmd.GSMConnectionToServerStart:
                    SetGSM(3, 1);               // TCP/IP, connected to the server
                    GSMLog.Write("AT+CIPSTART=\"TCP\",\"" + Text(NSOptions, 0, 28) + "\"," + Text(NSOptions, 28, 6) + "\r\nCONNECT OK\r\n");
                    return new byte[0];
                case Cmd.GSMConnectionToServerStop:
                    SetGSM(4, 0);               // waiting
                    GSMLog.Write("AT+CIPCLOSE\r\nCLOSE OK\r\n");
                    return new byte[0];
                case Cmd.GSMSendSMSText:
                    GSMLog.Write("AT+CMGS=\"" + Encoding.ASCII.GetString(data).TrimEnd('\0') + "\"\r\nOK\r\n");
                    return new byte[0];
                case Cmd.ReadWIFIStatus: return WIFI;
                case Cmd.ReadWIFILog: return WIFILog.Read(out option2);
                case Cmd.WIFIConnectionToServerStart:
                    SetWIFI(1, 4);              // module on, connected to the network
                    WIFILog.Write("TCP connect " + Text(NSOptions, 0, 28) + ":" + Text(NSOptions, 28, 6) + " OK\r\n");
                    return new byte[0];
                case Cmd.WIFIConnectionToServerStop:
                    SetWIFI(0, 3);              // module off, disconnected
                    WIFILog.Write("TCP closed\r\n");
                    return new byte[0];
                case Cmd.LoadSetupConfigString:
                    result = (byte)(WriteLocked ? Result.CantWrite : Result.OK);
                    if (!WriteLocked) Store(data, Load);
                    return new byte[0];
                case Cmd.InstallLoadTable:
                    result = (byte)(WriteLocked ? Result.CantWrite : Result.OK);
                    if (!WriteLocked) Store(data, Load);
                    return Load;
                case Cmd.InstallNSOptions:
                    result = (byte)Result.OK;
                    Store(data, NSOptions);
                    return NSOptions;
                case Cmd.InstalAlgorithms: return AddPodSystem(data, out result);
                case Cmd.IndividualAlgorithms: return DeleteLastPodSystem(out result);
            }
            return null;
        }

        void SetGSM(byte mode, byte connected)
        {
            var gsm = Read<Structures.GSMStatus>(GSM);
            unsafe { gsm.GSM_NowMode[0] = mode; gsm.IsConnectedToServer[0] = connected; }
            GSM = Bytes(gsm);
        }

        void SetWIFI(byte on, byte status)
        {
            var wifi = Read<Structures.WIFIStatus>(WIFI);
            unsafe { wifi.SwitchModule[0] = on; wifi.IsConnectedToServer[0] = on; wifi.Status[0] = status; }
            WIFI = Bytes(wifi);
        }

        void Store(byte[] data, byte[] table)
        {
            Array.Copy(data, table, Math.Min(data.Length, table.Length));
            DeviceFile.ToBytes(DateTime.Now).CopyTo(Status, (int)Marshal.OffsetOf<Structures.StatusTable>(nameof(Structures.StatusTable.LastModDateTime)));
        }

        byte[] AddPodSystem(byte[] data, out byte result)
        {
            var load = Read<Structures.LoadTable>(Load);
            var podSystema = Read<Structures.PodSystemaYchetaTY>(data.Concat(new byte[Load.Length]).ToArray());
            int chenals = podSystema.CountChenals.FixedElementField;
            if (WriteLocked) { result = (byte)Result.NoCommand; return new byte[0]; }
            if (load.CountPodSystemsYchetaTY >= Structures.PodSystemsMax || chenals == 0 || load.CountUsedNumberChenal + chenals > Structures.ChenalsMax)
            { result = (byte)Result.CantWrite; return new byte[0]; }
            while (PodSystems.Count > load.CountPodSystemsYchetaTY) PodSystems.RemoveAt(PodSystems.Count - 1);
            PodSystems.Add(Bytes(podSystema));
            load.CountPodSystemsYchetaTY++;
            load.CountUsedNumberChenal += (byte)chenals;
            if (podSystema.QcharIndex != 0xFF) load.CountUsedQperemen++;
            if (podSystema.dGmNumber != 0) load.CountUsedDeltaMassaPeremen++;
            Store(Bytes(load), Load);
            result = (byte)Result.OK;
            return new byte[0];
        }

        byte[] DeleteLastPodSystem(out byte result)
        {
            var load = Read<Structures.LoadTable>(Load);
            if (WriteLocked) { result = (byte)Result.NoCommand; return new byte[0]; }
            if (load.CountPodSystemsYchetaTY == 0) { result = (byte)Result.CantWrite; return new byte[0]; }
            var last = Read<Structures.PodSystemaYchetaTY>(PodSystems[load.CountPodSystemsYchetaTY - 1]);
            PodSystems.RemoveAt(load.CountPodSystemsYchetaTY - 1);
            load.CountPodSystemsYchetaTY--;
            load.CountUsedNumberChenal -= last.CountChenals.FixedElementField;
            if (last.QcharIndex != 0xFF) load.CountUsedQperemen--;
            if (last.dGmNumber != 0) load.CountUsedDeltaMassaPeremen--;
            Store(Bytes(load), Load);
            result = (byte)Result.OK;
            return new byte[0];
        }

        /// <summary>Option1 1: the first record at or after the date; 2: the first after it; 3: the record at it.</summary>
        static byte[] FindRecord(List<byte[]> archive, byte condition, Structures.datetime date)
        {
            DateTime? at = DeviceFile.ToDate(date);
            if (at == null) return null;
            return archive.FirstOrDefault(r => condition == 1 ? Date(r) >= at : condition == 2 ? Date(r) > at : Date(r) == at);
        }

        static DateTime Date(byte[] record) => DeviceFile.ToDate(Read<Structures.datetime>(record)) ?? DateTime.MinValue;

        byte[] StatusWithArchives()
        {
            var status = Read<Structures.StatusTable>(Status);
            Structures.datetime First(int k) => Archives[k].Count > 0 ? Read<Structures.datetime>(Archives[k][0]) : default;
            Structures.datetime Last(int k) => Archives[k].Count > 0 ? Read<Structures.datetime>(Archives[k][Archives[k].Count - 1]) : default;
            status.StartChasovueMagazinZapDateTime = First(0); status.EndChasovueMagazinZapDateTime = Last(0);
            status.StartSytochnueMagazinZapDateTime = First(1); status.EndSytochnueMagazinZapDateTime = Last(1);
            status.StartMesyachnueMagazinZapDateTime = First(2); status.EndMesyachnueMagazinZapDateTime = Last(2);
            status.StartSummarnueMagazinZapDateTime = First(3);
            status.StartMagazinZapDateTime = Enumerable.Range(0, 4).Where(k => Archives[k].Count > 0)
                .Select(k => Archives[k][0]).OrderBy(Date).Select(Read<Structures.datetime>).FirstOrDefault();
            status.CountChasovueArxivZap = (uint)Archives[0].Count;
            status.CountSytochnueArxivZap = (uint)Archives[1].Count;
            status.CountMesyachnueArxivZap = (uint)Archives[2].Count;
            status.CountSummarnueArxivZap = (uint)Archives[3].Count;
            Status = Bytes(status);
            return Status;
        }

        static string Text(byte[] image, int offset, int length) => Encoding.ASCII.GetString(image, offset, length).Split('\0')[0];
    }

    /// <summary>A terminal's log: a ring buffer of text not yet read by the app.</summary>
    public class LogRing
    {
        readonly byte[] ring;
        int write, unread;
        public LogRing(int capacity) { ring = new byte[capacity]; }

        public void Write(string text)
        {
            foreach (byte b in Encoding.ASCII.GetBytes(text))
            {
                ring[write] = b;
                write = (write + 1) % ring.Length;
                unread = Math.Min(unread + 1, ring.Length);
            }
        }

        /// <summary>
        /// The unread text as it lies in the ring: when it wraps past the end, the newer part (from the ring's
        /// start) comes first and Option2 is where the older part begins.
        /// </summary>
        public byte[] Read(out byte split)
        {
            int start = (write - unread + ring.Length) % ring.Length;
            byte[] text;
            if (unread == 0) { split = 0; text = new byte[0]; }
            else if (start < write) { split = 0; text = ring.Skip(start).Take(unread).ToArray(); }
            else { split = (byte)write; text = ring.Take(write).Concat(ring.Skip(start)).ToArray(); }
            unread = 0;
            return text;
        }
    }
}
