// Stand-in for the Acr.UserDialogs package (not served here): UserDialogs.Instance and the toast the
// files call. A toast is shown on the device screen (DeviceHub.StandInDevice, kind "toast"), beside the
// page, without taking input.
using System;
using DeviceHub;

namespace Acr.UserDialogs
{
    public enum ToastPosition
    {
        Bottom,
        Top
    }

    public class ToastConfig
    {
        public string Message { get; set; }
        public TimeSpan Duration { get; set; }
        public System.Drawing.Color? BackgroundColor { get; set; }
        public ToastPosition Position { get; set; }

        public ToastConfig(string message)
        {
            Message = message;
        }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }

        public ToastConfig SetBackgroundColor(System.Drawing.Color color)
        {
            BackgroundColor = color;
            return this;
        }

        public ToastConfig SetPosition(ToastPosition position)
        {
            Position = position;
            return this;
        }
    }

    public interface IUserDialogs
    {
        /// <summary>Shows a transient message over the current page.</summary>
        void Toast(ToastConfig cfg);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new DeviceUserDialogs();
    }

    internal class DeviceUserDialogs : IUserDialogs
    {
        public void Toast(ToastConfig cfg)
        {
            StandInDevice.Show("toast", cfg.Message);
        }
    }
}
