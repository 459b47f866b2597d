// A short softphone that drives its headsets through ValmeRen. The headsets and the device service
// are played by the stand-in in stubs/JabraDeviceAPI.
using System;
using System.Threading;
using JabraDeviceAPI;
using ValmeRen;

namespace Softphone
{
    internal static class Program
    {
        private static void Main()
        {
            // The Device throws NotSupportedException for any parameter missing from this list, so
            // every parameter the softphone writes and that ShowLeds reads, including CALLER_ID,
            // has to be here. Both headsets share the list.
            int[] parameters = { GNDeviceParameters.TEL_HOOK_SWITCH, GNDeviceParameters.TEL_PHONE_MUTE, GNDeviceParameters.LED_OFF_HOOK, GNDeviceParameters.LED_ON_LINE, GNDeviceParameters.LED_MICROPHONE_MUTE, GNDeviceParameters.LED_RING, GNDeviceParameters.TEL_RINGER, GNDeviceParameters.LED_HOLD, GNDeviceParameters.MULTICOLOR_LED_WHITE, GNDeviceParameters.CALLER_ID };
            // Keeping the Device lets the program play presses on it with ChangeParameter and read
            // back what the softphone wrote, while the IDevice found later refers to the same
            // DeviceHandle.
            Device gn8120 = new Device("GN8120", "GN 8120 USB", "1.14", @"\\?\hid#vid_0b0e&pid_0f04", parameters);
            // Both headsets are plugged in before Connect, so they reach the attached handler only
            // when Connect reports the headsets already plugged in.
            JabraDeviceService.PlugIn(gn8120);
            JabraDeviceService.PlugIn(new Device("PRO9470", "Jabra PRO 9470", "3.2", @"\\?\hid#vid_0b0e&pid_1041", parameters));
            Console.WriteLine("Headsets plugged in: GN8120, PRO9470");

            // Two signals are expected, one per headset. Wait gives up after 5 seconds, and its
            // result is not checked.
            CountdownEvent attached = new CountdownEvent(2);
            ManualResetEvent detached = new ManualResetEvent(false);
            DeviceServiceConnector.Connect(Guid.NewGuid(), "Softphone", new Version(1, 0), false,
                serverIsShuttingDown => Console.WriteLine("Device service shutting down"),
                device => { Console.WriteLine("Attached: " + device); attached.Signal(); },
                device => { Console.WriteLine("Detached: " + device); detached.Set(); });
            attached.Wait(5000);
            Console.WriteLine("Connected to the device service " + DeviceServiceConnector.GetDeviceServiceVersion());

            IDevice headset = null;
            foreach (IDevice device in DeviceServiceConnector.GetAvailableDevices())
            {
                Console.WriteLine("Found {0} ({1}), firmware {2}", device.Name, device.ProductId, device.FirmwareVersion);
                // The choice is by ProductId, so the PRO9470 is listed but never used.
                if (device.ProductId == "GN8120")
                {
                    headset = device;
                }
            }

            Console.WriteLine("Locked {0}: {1}", headset, headset.Lock());
            headset.SetButtonEventHandler(OnButton);

            headset.SetRinger(true, "+4512345678");
            ShowLeds("Ringing with caller id", gn8120);
            // This is a relative hook press (isAbsolute false). The connector works out the
            // HookSwitch value from its tracked state, and OnButton answers only when that value
            // is true.
            gn8120.ChangeParameter(GNDeviceParameters.TEL_HOOK_SWITCH, true, false);
            ShowLeds("Answered", gn8120);
            // This is a relative mute press. OnButton flips the mute state from MicrophoneMuted,
            // whatever value arrives.
            gn8120.ChangeParameter(GNDeviceParameters.TEL_PHONE_MUTE, true, false);
            ShowLeds("Muted", gn8120);
            // Hanging up is done from the softphone side, with no press played on the headset.
            headset.SetMicrophoneMute(false);
            headset.SetHookState(false);
            ShowLeds("Hung up", gn8120);

            JabraDeviceService.Unplug(gn8120.DeviceHandle);
            // Waits up to 5 seconds for the detached handler, so that Disconnect does not come
            // before the unplug has been reported.
            detached.WaitOne(5000);
            DeviceServiceConnector.Disconnect();
            Console.WriteLine("Disconnected");
        }

        /// <summary>
        /// Runs for each button event on the GN8120 IDevice. A true hook value stops the ringer and
        /// goes off hook, and each MicMute event toggles mute.
        /// </summary>
        private static void OnButton(IDevice device, ButtonEvent button, bool value)
        {
            Console.WriteLine("Button on {0}: {1}={2}", device, button, value);
            if (button == ButtonEvent.HookSwitch && value)
            {
                device.SetRinger(false);
                device.SetHookState(true);
            }
            if (button == ButtonEvent.MicMute)
            {
                device.SetMicrophoneMute(!device.MicrophoneMuted);
            }
        }

        /// <summary>
        /// Reads the values the softphone stored on the Device. A parameter never written reads
        /// false as a bool and as an empty string through Convert.ToString.
        /// </summary>
        private static void ShowLeds(string step, Device headset)
        {
            Console.WriteLine("{0}: off hook LED {1}, mute LED {2}, ringer {3}, caller id {4}", step,
                headset.GetBooleanParameter(GNDeviceParameters.LED_OFF_HOOK),
                headset.GetBooleanParameter(GNDeviceParameters.LED_MICROPHONE_MUTE),
                headset.GetBooleanParameter(GNDeviceParameters.TEL_RINGER),
                headset.GetStringParameter(GNDeviceParameters.CALLER_ID));
        }
    }
}
