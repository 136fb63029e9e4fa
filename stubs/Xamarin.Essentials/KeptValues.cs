// Stand-in for Xamarin.Essentials (device side): values the device keeps for the app across runs (secure storage,
// permission grants), in memory and in a plain file of the device's data folder, one escaped key=value a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceHub;

namespace Xamarin.Essentials
{
    internal class KeptValues
    {
        readonly object mobjLock = new object();
        readonly string mstrFilePath;
        Dictionary<string, string> mdicValues;

        public KeptValues(string pstrFileName)
        {
            mstrFilePath = Path.Combine(StandInDevice.DataDirectory, "shared_prefs", pstrFileName);
        }

        /// <summary>The kept value of a key; null when none is kept.</summary>
        public string Get(string pstrKey)
        {
            lock (mobjLock)
                return Values.TryGetValue(pstrKey, out string lstrValue) ? lstrValue : null;
        }

        public void Set(string pstrKey, string pstrValue)
        {
            lock (mobjLock)
            {
                Values[pstrKey] = pstrValue;
                Directory.CreateDirectory(Path.GetDirectoryName(mstrFilePath));
                File.WriteAllLines(mstrFilePath, mdicValues.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? string.Empty)));
            }
        }

        Dictionary<string, string> Values
        {
            get
            {
                if (mdicValues == null)
                {
                    mdicValues = new Dictionary<string, string>();
                    if (File.Exists(mstrFilePath))
                        foreach (string lstrLine in File.ReadAllLines(mstrFilePath))
                        {
                            int lintSplit = lstrLine.IndexOf('=');
                            if (lintSplit > 0)
                                mdicValues[Uri.UnescapeDataString(lstrLine.Substring(0, lintSplit))] = Uri.UnescapeDataString(lstrLine.Substring(lintSplit + 1));
                        }
                }
                return mdicValues;
            }
        }
    }
}
