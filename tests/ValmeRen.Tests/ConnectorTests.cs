/*
 * Covers the connector-level behaviour of DeviceServiceConnector: which plugged-in headsets it
 * reports and as which model class, attach and detach as headsets come and go, the shutdown
 * handler, the service and API versions, softphone presence, and how SoftphoneCapabilities reaches
 * devices. Each test plugs headsets into JabraDeviceService, connects through HeadsetTest, and
 * drives or reads both sides. One test runs in a separate AppDomain so that it sees a connector
 * that has never connected.
 */
using System;
using System.Linq;
using JabraDeviceAPI;
using Xunit;
using static GNDeviceParameters;

namespace ValmeRen.Tests
{
    public class ConnectorTests : HeadsetTest
    {
        [Fact]
        public void ConnectFindsEachSupportedHeadsetAsItsModel()
        {
            // GN9330 and GN9350 are expected to share the GN93X0 class, and PRO930 to become a
            // GenericDevice. The GN models are plugged in with no parameters at all, while PRO930
            // has TEL_HOOK_SWITCH and SPEAK410 has only LED_RING.
            Device[] supported = { PlugIn("GN2100"), PlugIn("GN8120"), PlugIn("GN9330"), PlugIn("GN9350"), PlugIn("PRO930", TEL_HOOK_SWITCH) };
            PlugIn("SPEAK410", LED_RING);
            // Connect comes after every PlugIn, so the attached handler can only hear of these
            // headsets through Connect itself.
            Connect();

            IDevice[] found = supported.Select(Find).ToArray();
            Assert.Equal(new[] { "GN2100", "GN8120", "GN93X0", "GN93X0", "GenericDevice" }, found.Select(device => device.GetType().Name));
            // The count must equal the five found devices, so SPEAK410 is expected not to be
            // listed.
            Assert.Equal(found.Length, DeviceServiceConnector.GetAvailableDevices().Length);
            // Take is called once for each found device, so the attached queue must hold exactly
            // one entry per found headset. Sorting both sides by DeviceHandle makes the comparison
            // independent of the order in which the handler ran.
            Assert.Equal(found.OrderBy(device => device.DeviceHandle), found.Select(device => Take(attached)).OrderBy(device => device.DeviceHandle));
        }

        [Fact]
        public void HeadsetPluggedInLaterIsAddedAndUnpluggedIsRemoved()
        {
            Connect();
            Device headset = PlugIn("GN8120");
            IDevice device = Take(attached);
            Assert.Equal(new[] { device }, DeviceServiceConnector.GetAvailableDevices());

            JabraDeviceService.Unplug(headset.DeviceHandle);
            // The detached handler must get the same IDevice instance that the attached handler
            // got, not a new object for that handle.
            Assert.Same(device, Take(detached));
            Assert.Empty(DeviceServiceConnector.GetAvailableDevices());
        }

        [Fact]
        public void ServiceShuttingDownCallsTheShutdownHandler()
        {
            Connect();
            JabraDeviceService.ShutDown();
            // JabraDeviceService.ShutDown passes true, and the handler from HeadsetTest.Connect
            // stores it.
            Assert.True(shutdown);
        }

        [Fact]
        public void ServiceInfoPresenceAndLeaving()
        {
            PlugIn("GN8120");
            Connect();
            Assert.Equal(typeof(JabraDeviceService).Assembly.GetName().Version, DeviceServiceConnector.GetDeviceServiceVersion());
            Assert.Equal(typeof(IDevice).Assembly.GetName().Version, DeviceServiceConnector.GetApiVersion());
            DeviceServiceConnector.SetSoftphoneAvailable(true);
            Assert.True(JabraDeviceService.SoftphoneAvailable);
            DeviceServiceConnector.SetSoftphoneAvailable(false);
            Assert.False(JabraDeviceService.SoftphoneAvailable);

            DeviceServiceConnector.Disconnect();
            // After Disconnect the device list is empty. Because shutdown stays null on the next
            // ShutDown, the handler is no longer called.
            Assert.Empty(DeviceServiceConnector.GetAvailableDevices());
            JabraDeviceService.ShutDown();
            Assert.Null(shutdown);
        }

        [Fact]
        public void SoftphoneCapabilitiesReachEveryDeviceAndOnesFoundLater()
        {
            Connect();
            Device first = PlugIn("GN8120", TEL_PHONE_MUTE);
            IDevice device = Record(Take(attached));
            device.SetRinger(true);
            // With capabilities None, a mute press on the ringing headset comes through as
            // MicMute=True, the first recorded event.
            DeviceServiceConnector.SoftphoneCapabilities = SoftphoneCapabilityFlags.None;
            first.ChangeParameter(TEL_PHONE_MUTE, true, false);

            // Once RejectIncomingCalls is set, a mute press while ringing is expected as
            // RejectCall. That holds for the later headset, for the first one that was already
            // found, and it stops once the first one stops ringing: MicMute, RejectCall,
            // RejectCall, MicMute.
            DeviceServiceConnector.SoftphoneCapabilities = SoftphoneCapabilityFlags.RejectIncomingCalls;
            Device later = PlugIn("GN8120", TEL_PHONE_MUTE);
            Record(Take(attached)).SetRinger(true);
            later.ChangeParameter(TEL_PHONE_MUTE, true, false);
            first.ChangeParameter(TEL_PHONE_MUTE, true, false);
            device.SetRinger(false);
            first.ChangeParameter(TEL_PHONE_MUTE, true, false);
            Assert.Equal(new[] { "MicMute=True", "RejectCall=True", "RejectCall=True", "MicMute=True" }, events);
        }

        [Fact]
        public void SoftphoneCapabilitiesSetBeforeTheFirstConnectReachTheDevicesItFinds()
        {
            // A fresh domain holds a connector that has never connected.
            AppDomain domain = AppDomain.CreateDomain("Before Connect", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack runs a static method with no captured state, so everything in
                // SetCapabilitiesThenConnect uses the connector and JabraDeviceService statics of
                // the new domain.
                domain.DoCallBack(SetCapabilitiesThenConnect);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void SetCapabilitiesThenConnect()
        {
            // An empty list shows that this domain's connector starts with no devices before
            // capabilities are set.
            Assert.Empty(DeviceServiceConnector.GetAvailableDevices());
            DeviceServiceConnector.SoftphoneCapabilities = SoftphoneCapabilityFlags.RejectIncomingCalls;
            // Disposing the test inside the domain resets capabilities to All, disconnects and
            // unplugs before the domain is unloaded.
            using (ConnectorTests test = new ConnectorTests())
            {
                Device headset = test.PlugIn("GN8120", TEL_PHONE_MUTE);
                test.Connected(headset).SetRinger(true);
                headset.ChangeParameter(TEL_PHONE_MUTE, true, false);
                Assert.Equal(new[] { "RejectCall=True" }, test.events);
            }
        }
    }
}
