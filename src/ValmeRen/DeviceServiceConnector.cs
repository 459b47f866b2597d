/*
 * Static entry point that connects to the device service and keeps the list of usable devices.
 * Connect stores the client's callbacks, resets the lists and connects. Attach notifications
 * raised during that call are buffered and opened after it returns, and later ones are opened on a
 * thread-pool thread. AddDeviceIfSupported wraps each device in a model-specific or generic class,
 * pushes the current capability flags, adds it to availableDevices under a lock on that list and
 * notifies the client asynchronously. Detach removes the matching wrapper and notifies the client
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JabraDeviceAPI;
using System.Reflection;

namespace ValmeRen
{
    #region Event delegates
    /// <summary>
    /// Note: This is a synchronous delegate; if long processing is needed, BeginInvoke(...) should be used.
    /// </summary>
    public delegate void ButtonEventHandler(IDevice device, ButtonEvent button, bool value);

    public delegate void StateEventHandler(IDevice device, State state, bool value);

    public delegate void DeviceAttachedDelegate(IDevice device);

    public delegate void DeviceDetachedDelegate(IDevice device);

    public delegate void ShutdownNotificationDelegate(bool serverIsShuttingDown);
    #endregion

    public static class DeviceServiceConnector
    {
        #region Privates

        /// <summary>
        /// True if we are in the initial connect method asking for devices.
        /// </summary>
        private static bool connecting;
        /// <summary>
        /// Buffer for handles reported while connecting is true; it stays null until the first
        /// Connect.
        /// </summary>
        private static List<int> attachedDeviceHandles;

        /// <summary>
        /// The list is also the lock object for changes to itself.
        /// </summary>
        private static List<IDevice> availableDevices = new List<IDevice>();

        /// <summary>
        /// Starts as All, so devices added before the setter is used get every bit.
        /// </summary>
        private static SoftphoneCapabilityFlags softphoneCapabilityFlags = SoftphoneCapabilityFlags.All;

        private static ShutdownNotificationDelegate m_shutdownHandler;

        private static DeviceAttachedDelegate m_deviceAttachedHandler;

        private static DeviceDetachedDelegate m_deviceDetachedHandler;

        #endregion

        /// <summary>
        /// Each call replaces the three handlers and empties both lists before connecting again.
        /// </summary>
        public static void Connect(Guid clientId, string softphoneName, Version clientVersion, bool startServer, ShutdownNotificationDelegate shutdownHandler, DeviceAttachedDelegate deviceAttachedHandler, DeviceDetachedDelegate deviceDetachedHandler)
        {
            m_shutdownHandler = shutdownHandler;
            m_deviceAttachedHandler = deviceAttachedHandler;
            m_deviceDetachedHandler = deviceDetachedHandler;

            if (addDeviceIfSupportedDelegate == null)
            {
                // Create once to avoid unnecessary GC
                addDeviceIfSupportedDelegate = new AddDeviceIfSupportedDelegate(AddDeviceIfSupported);
            }

            #region collections initialization

            if (attachedDeviceHandles == null)
            {
                attachedDeviceHandles = new List<int>();
            }
            else
            {
                attachedDeviceHandles.Clear();
            }

            if (availableDevices == null)
            {
                availableDevices = new List<IDevice>();
            }
            else
            {
                availableDevices.Clear();
            }

            #endregion

            // The flag brackets the service call, so OnDeviceAttached buffers handles instead of
            // opening devices while the connect is still in progress.
            connecting = true;
            JabraDeviceService.Connect(clientId, softphoneName, clientVersion, true, startServer, delegate { return true; }, OnShutdown, OnDeviceAttached, OnDeviceDetached);
            connecting = false;
            // Do this after connect to avoid intense locking of resources
            foreach (int deviceHandle in attachedDeviceHandles)
            {
                AddDeviceIfSupported(deviceHandle);
            }
            attachedDeviceHandles.Clear();
        }

        public static void Disconnect()
        {
            JabraDeviceService.Disconnect();
            availableDevices.Clear();
        }

        /// <summary>
        /// The setter pushes the new flags to each listed device under the list lock; devices added
        /// later pick them up in AddDeviceIfSupported.
        /// </summary>
        public static SoftphoneCapabilityFlags SoftphoneCapabilities
        {
            get { return softphoneCapabilityFlags; }
            set
            {
                softphoneCapabilityFlags = value;
                lock (availableDevices)
                {
                    foreach (IDevice device in availableDevices)
                    {
                        (device as GenericDevice).SetSoftphoneCapabilities(softphoneCapabilityFlags);
                    }
                }
            }
        }

        public static Version GetDeviceServiceVersion()
        {
            return JabraDeviceService.GetVersion();
        }

        public static Version GetApiVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
        public static IDevice[] GetAvailableDevices()
        {
            // Returns a copy, so later attaches and detaches do not change an array already handed
            // out.
            return availableDevices.ToArray();
        }

        public static void SetSoftphoneAvailable(bool available)
        {
            JabraDeviceService.SetSoftphoneAvailable(available);
        }

        #region Device connection events

        private delegate void AddDeviceIfSupportedDelegate(int deviceHandle);
        private static AddDeviceIfSupportedDelegate addDeviceIfSupportedDelegate;

        /// <summary>
        /// The product id chooses the wrapper, with two ids sharing GN93X0. Any other device is
        /// used only if it reports a hook switch; otherwise it is closed and dropped. Any
        /// exception, including one from opening, is logged and swallowed, so a failed device
        /// simply never appears in the list.
        /// </summary>
        private static void AddDeviceIfSupported(int deviceHandle)
        {
            IDevice device = null;
            try
            {
                Device d = JabraDeviceService.OpenDevice(deviceHandle);
                switch (d.ProductId)
                {
                    #region Popular device GN2100
                    case "GN2100":
                    {
                        device = new GN2100(d);
                        break;
                    }
                    #endregion
                    #region Popular device GN8120
                    case "GN8120":
                    {
                        device = new GN8120(d);
                        break;
                    }
                    #endregion
                    #region Popular device GN9330
                    case "GN9330":
                    case "GN9350":
                    {
                        device = new GN93X0(d);
                        break;
                    }
                    #endregion
                    #region Generic media device
                    default:
                    {
                        if (d.IsParameterSupported(GNDeviceParameters.TEL_HOOK_SWITCH))
                        {
                            device = new GenericDevice(d);
                        }
                        break;
                    }
                    #endregion
                }

                if (device != null)
                {
                    // Set capabilities
                    (device as GenericDevice).SetSoftphoneCapabilities(softphoneCapabilityFlags);

                    lock (availableDevices)
                    {
                        availableDevices.Add(device);
                    }
                }
                else
                {
                    d.Close();
                    return;
                }

                if (device != null && m_deviceAttachedHandler != null)
                {
                    // BeginInvoke runs the client's handler on a thread-pool thread, so this
                    // method does not wait for it.
                    m_deviceAttachedHandler.BeginInvoke(device, null, null);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("DeviceServiceConnector exception: " + e.Message);
            }
        }

        private static void OnDeviceAttached(DeviceAttachedEventArgs e)
        {
            if (connecting)
            {
                attachedDeviceHandles.Add(e.deviceHandle);
            }
            else
            {
                // Opening runs through the cached delegate on a thread-pool thread, not on the
                // thread that reported the attach.
                addDeviceIfSupportedDelegate.BeginInvoke(e.deviceHandle, null, null);
            }
        }

        /// <summary>
        /// Removes the first wrapper with a matching handle. The break is needed because removing
        /// from the list during foreach would make the next iteration throw. The wrapper is not
        /// closed here but handed to the client's detach handler.
        /// </summary>
        private static void OnDeviceDetached(int deviceHandle)
        {
            IDevice device = null;
            lock (availableDevices)
            {
                foreach (IDevice d in availableDevices)
                {
                    if (d.DeviceHandle == deviceHandle)
                    {
                        device = d;
                        availableDevices.Remove(d);
                        break;
                    }
                }
            }
            if (device != null && m_deviceDetachedHandler != null)
            {
                m_deviceDetachedHandler.BeginInvoke(device, null, null);
            }
        }

        /// <summary>
        /// Forwarded synchronously, unlike the attach and detach notifications.
        /// </summary>
        private static void OnShutdown(bool serverIsShuttingDown)
        {
            m_shutdownHandler.Invoke(serverIsShuttingDown);
        }

        #endregion
    }
}
