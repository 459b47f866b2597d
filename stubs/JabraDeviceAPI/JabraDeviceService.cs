// Stand-in for the Jabra device service (JabraDeviceAPI): in place of the service and the USB
// headsets plugged into it, it keeps the plugged-in headsets and one connected client in this
// process. The host's side (PlugIn, Unplug, ShutDown, SoftphoneAvailable) plays the service.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JabraDeviceAPI
{
    public static class JabraDeviceService
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();
        private static int lastDeviceHandle;

        private static Action<bool> shutdownCallback;
        private static Action<DeviceAttachedEventArgs> deviceAttachedCallback;
        private static Action<int> deviceDetachedCallback;

        /// <summary>
        /// The value last given to SetSoftphoneAvailable.
        /// </summary>
        public static bool SoftphoneAvailable { get; private set; }

        /// <param name="option">Taken; the stand-in gives it no meaning.</param>
        /// <param name="clientCallback">Taken; the stand-in never calls it.</param>
        public static void Connect(Guid clientId, string softphoneName, Version clientVersion, bool option, bool startServer, Func<bool> clientCallback, Action<bool> shutdownCallback, Action<DeviceAttachedEventArgs> deviceAttachedCallback, Action<int> deviceDetachedCallback)
        {
            Device[] pluggedIn;
            lock (sync)
            {
                JabraDeviceService.shutdownCallback = shutdownCallback;
                JabraDeviceService.deviceAttachedCallback = deviceAttachedCallback;
                JabraDeviceService.deviceDetachedCallback = deviceDetachedCallback;
                pluggedIn = devices.Values.ToArray();
            }
            foreach (Device device in pluggedIn)
            {
                deviceAttachedCallback(new DeviceAttachedEventArgs { deviceHandle = device.DeviceHandle });
            }
        }

        public static void Disconnect()
        {
            lock (sync)
            {
                shutdownCallback = null;
                deviceAttachedCallback = null;
                deviceDetachedCallback = null;
            }
        }

        public static Version GetVersion()
        {
            return typeof(JabraDeviceService).Assembly.GetName().Version;
        }

        public static void SetSoftphoneAvailable(bool available)
        {
            SoftphoneAvailable = available;
        }

        public static Device OpenDevice(int deviceHandle)
        {
            lock (sync)
            {
                return devices[deviceHandle];
            }
        }

        #region Host side
        public static void PlugIn(Device device)
        {
            Action<DeviceAttachedEventArgs> attached;
            lock (sync)
            {
                device.DeviceHandle = ++lastDeviceHandle;
                devices.Add(device.DeviceHandle, device);
                attached = deviceAttachedCallback;
            }
            if (attached != null)
            {
                attached(new DeviceAttachedEventArgs { deviceHandle = device.DeviceHandle });
            }
        }

        public static void Unplug(int deviceHandle)
        {
            Action<int> detached;
            lock (sync)
            {
                devices.Remove(deviceHandle);
                detached = deviceDetachedCallback;
            }
            if (detached != null)
            {
                detached(deviceHandle);
            }
        }

        public static void ShutDown()
        {
            Action<bool> shutdown = shutdownCallback;
            if (shutdown != null)
            {
                shutdown(true);
            }
        }
        #endregion
    }
}
