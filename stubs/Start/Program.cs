// The start program: plays the phone for the app. It does the Android host's part (as MainActivity does) with the
// headless platform, puts the calculators described by the device files named on its command line on the air, and
// runs the app with a console for its screen (see Screen.cs for the commands; "lose" takes the connected calculators
// out of range).
using System;
using System.IO;
using System.Linq;
using Calculator;
using Headless;

if (args.Length == 0)
{
    Console.WriteLine("usage: Start DEVICE-FILE [DEVICE-FILE ...]   (sample files: stubs/Calculator/devices)");
    return 2;
}
Phone.StartPlatform();
HeatCalculator[] calculators = args.Select(DeviceFile.Load).ToArray();
var phone = new Phone(Path.Combine(Path.GetTempPath(), "cymezo-phone"), calculators);
phone.Start();
Console.WriteLine("Folders: " + phone.AppFolder + ", " + phone.DownloadsFolder);
var screen = new Screen();
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim() == "lose")
    {
        foreach (var calculator in calculators.Where(c => phone.Radio.Adapter.ConnectedDevices.Contains(c.Peripheral))) calculator.LoseLink();
        continue;
    }
    string reply = Phone.OnUI(() => screen.Do(line));
    if (reply != "") Console.WriteLine(reply.TrimEnd());
}
return 0;
