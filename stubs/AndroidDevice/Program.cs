// Stand-in for the Android device, run from a terminal: it opens the app and prints its screen, then reads one
// command a line from standard input and prints the screen after each. Options: --data DIR (the device's storage; else DEVICE_DATA_DIR or a folder in the temp dir).
using System;
using System.IO;
using DeviceHub;

namespace AndroidDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int intData = Array.IndexOf(args, "--data");
            Device.UseStorage(intData >= 0 && intData + 1 < args.Length ? Path.GetFullPath(args[intData + 1]) : StandInDevice.DataDirectory);

            var dev = new Device();
            if (!dev.Start(out string strMessage))
            {
                Console.Error.WriteLine(strMessage);
                return 2;
            }
            Console.Write(dev.ShowScreen());

            string strLine;
            while ((strLine = Console.ReadLine()) != null)
            {
                if (strLine.Trim().Length == 0 || strLine.TrimStart().StartsWith("#")) continue;
                Console.WriteLine("> " + strLine.Trim());
                Console.Write(dev.Execute(strLine));
            }
            return 0;
        }
    }
}
