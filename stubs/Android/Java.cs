// Stand-in for the Java types of Mono.Android that 003 calls: Java.Lang.Object, ICharSequence, Java.Util.TimeZone.
using System;

namespace Java.Lang
{
    /// <summary>Base of every Java-side object.</summary>
    public class Object : IDisposable
    {
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool pblnDisposing) { }
    }

    /// <summary>java.lang.Runtime: the app's heap as the device allows it.</summary>
    public class Runtime : Object
    {
        /// <summary>The heap a phone app may grow to (the device's dalvik.vm.heapsize).</summary>
        const long clngDeviceHeapSize = 512L * 1024 * 1024;
        static readonly Runtime mjavRuntime = new Runtime();

        public static Runtime GetRuntime() => mjavRuntime;
        public long MaxMemory() => clngDeviceHeapSize;
        public long TotalMemory() => System.GC.GetTotalMemory(false);
    }

    /// <summary>Java's CharSequence: text that a view or dialog shows.</summary>
    public interface ICharSequence
    {
        int Length();
    }
}

namespace Java.Util
{
    /// <summary>java.util.TimeZone: the device's time zone.</summary>
    public class TimeZone : Java.Lang.Object
    {
        readonly TimeZoneInfo msysTimeZone;
        TimeZone(TimeZoneInfo psysTimeZone) { msysTimeZone = psysTimeZone; }

        public static TimeZone Default => new TimeZone(TimeZoneInfo.Local);
        public string ID => msysTimeZone.Id;
    }
}
