/*
 * Base class for the connector tests. It builds headsets as JabraDeviceAPI Devices, plugs them
 * into JabraDeviceService and connects DeviceServiceConnector with handlers that fill queues and
 * fields the tests inspect. Connect may be called before or after PlugIn. Dispose puts the static
 * connector and service back for the next test: it resets capabilities, closes and disconnects,
 * then unplugs every headset this test plugged in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using JabraDeviceAPI;
using Xunit;

// DeviceServiceConnector is static and the stand-in's service is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValmeRen.Tests
{
    /// <summary>
    /// Plays headsets through the stand-in service and connects to it as a softphone does.
    /// </summary>
    public abstract class HeadsetTest : IDisposable
    {
        /// <summary>
        /// The longest Take waits for a handler call before the test fails.
        /// </summary>
        protected static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        private readonly List<Device> pluggedIn = new List<Device>();

        /// <summary>
        /// Blocking queues let a test wait up to Timeout for the attached and detached handlers
        /// instead of assuming they already ran.
        /// </summary>
        protected readonly BlockingCollection<IDevice> attached = new BlockingCollection<IDevice>();
        protected readonly BlockingCollection<IDevice> detached = new BlockingCollection<IDevice>();
        protected readonly List<string> events = new List<string>();
        /// <summary>
        /// Stays null until the shutdown handler runs, so a test can tell "not called" apart from a
        /// false argument.
        /// </summary>
        protected bool? shutdown;

        protected Device PlugIn(string productId, params int[] parameterIds)
        {
            // Every headset gets firmware "2.41" and the name productId + " headset". The
            // parameter ids are the only ones the Device accepts, and any other id throws.
            Device headset = new Device(productId, productId + " headset", "2.41", "usb#vid_0b0e#" + productId, parameterIds);
            pluggedIn.Add(headset);
            JabraDeviceService.PlugIn(headset);
            return headset;
        }

        protected void Connect()
        {
            DeviceServiceConnector.Connect(Guid.NewGuid(), "Tests", new Version(1, 0), false, serverIsShuttingDown => shutdown = serverIsShuttingDown, attached.Add, detached.Add);
        }

        protected static IDevice Find(Device headset)
        {
            // Matches on DeviceHandle and gives null when the connector did not list the headset.
            return Array.Find(DeviceServiceConnector.GetAvailableDevices(), device => device.DeviceHandle == headset.DeviceHandle);
        }

        /// <summary>
        /// Connects and gives the device of a plugged-in headset, with its events recorded.
        /// </summary>
        protected IDevice Connected(Device headset)
        {
            Connect();
            return Record(Find(headset));
        }

        protected IDevice Record(IDevice device)
        {
            // Button and state events are stored in arrival order as their enum name, "=", and the
            // value, for example "MicMute=True".
            device.SetButtonEventHandler((d, button, value) => events.Add(button + "=" + value));
            device.SetStateEventHandler((d, state, value) => events.Add(state + "=" + value));
            return device;
        }

        protected static IDevice Take(BlockingCollection<IDevice> handled)
        {
            IDevice device;
            Assert.True(handled.TryTake(out device, Timeout), "handler not called");
            return device;
        }

        public void Dispose()
        {
            // SoftphoneCapabilities is static and would carry over into the next test, so it is
            // put back to All first.
            DeviceServiceConnector.SoftphoneCapabilities = SoftphoneCapabilityFlags.All;
            foreach (IDevice device in DeviceServiceConnector.GetAvailableDevices())
            {
                device.Close();
            }
            // Disconnect comes before the unplugging, so Unplug finds no detached callback and the
            // detached queue is not fed during cleanup.
            DeviceServiceConnector.Disconnect();
            foreach (Device headset in pluggedIn)
            {
                JabraDeviceService.Unplug(headset.DeviceHandle);
            }
        }
    }
}
