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

            // The app's own console output is the device's log (Android's logcat): it goes to standard error, the screen to standard output.
            TextWriter sysScreen = Console.Out;
            Console.SetOut(Console.Error);

            var dev = new Device();
            if (!dev.Start(out string strMessage))
            {
                sysScreen.WriteLine(strMessage);
                return 2;
            }
            sysScreen.Write(dev.ShowScreen());

            string strLine;
            while ((strLine = Console.ReadLine()) != null)
            {
                if (strLine.Trim().Length == 0 || strLine.TrimStart().StartsWith("#")) continue;
                sysScreen.WriteLine("> " + strLine.Trim());
                sysScreen.Write(dev.Execute(strLine));
                sysScreen.Flush();
            }
            return 0;
        }
    }
}
