/*
 * Tests the timed behaviour the connector gives some models: GN2100 and GN8120 flash LEDs while
 * ringing or on hold, and GN93X0 repeats its ringer. The tests poll the Device's stored values
 * over time through Shows. They expect a change within a limit where a timer should run, and no
 * change for NoChange milliseconds where none should.
 */
using System.Threading;
using JabraDeviceAPI;
using Xunit;
using static GNDeviceParameters;

namespace ValmeRen.Tests
{
    public class ModelTests : HeadsetTest
    {
        /// <summary>
        /// How many milliseconds a test watches for a change that must not happen.
        /// </summary>
        private const int NoChange = 700;

        private static bool Shows(Device headset, int parameterId, bool value, int milliseconds)
        {
            // Polls until the parameter reads the given value or the time runs out. It returns
            // true only if the value was reached.
            return SpinWait.SpinUntil(() => headset.GetBooleanParameter(parameterId) == value, milliseconds);
        }

        [Fact]
        public void CloseStopsTheTimerAndClosesTheDevice()
        {
            Device headset = PlugIn("GN2100", TEL_HOOK_SWITCH, LED_OFF_HOOK);
            IDevice device = Connected(headset);
            device.Lock();
            device.SetRinger(true);
            device.Close();
            // No flip of LED_OFF_HOOK from its current value within NoChange shows that no timer
            // is still writing after Close. The later hook press must give no event.
            Assert.False(Shows(headset, LED_OFF_HOOK, !headset.GetBooleanParameter(LED_OFF_HOOK), NoChange));
            headset.ChangeParameter(TEL_HOOK_SWITCH, true);
            Assert.Empty(events);
        }

        [Theory]
        [InlineData("GN2100")]
        [InlineData("GN8120")]
        public void HookLedFlashesWhileRingingOnlyWhenLocked(string productId)
        {
            Device headset = PlugIn(productId, LED_OFF_HOOK, LED_MICROPHONE_MUTE);
            IDevice device = Connected(headset);
            device.SetRinger(true);
            // Unlocked, ringing must not light the off hook LED at all.
            Assert.False(Shows(headset, LED_OFF_HOOK, true, NoChange));
            device.SetRinger(false);

            device.Lock();
            device.SetRinger(true);
            // Once locked, the LED must go off and then back on, each within one second, which is
            // taken as flashing.
            Assert.True(Shows(headset, LED_OFF_HOOK, false, 1000));
            Assert.True(Shows(headset, LED_OFF_HOOK, true, 1000));
            device.SetRinger(false);
            Assert.False(Shows(headset, LED_OFF_HOOK, true, NoChange));
        }

        [Fact]
        public void LockedGN8120FlashesRedWhileRingingAndWhiteOnHoldThenPutsThemBack()
        {
            Device headset = PlugIn("GN8120", LED_OFF_HOOK, LED_MICROPHONE_MUTE, MULTICOLOR_LED_WHITE, LED_HOLD);
            IDevice device = Connected(headset);
            device.Lock();
            device.SetMicrophoneMute(true);
            device.SetRinger(true);
            Assert.True(Shows(headset, LED_MICROPHONE_MUTE, false, 1000));
            device.SetRinger(false);
            // The mute LED is checked with no wait, so stopping the ringer restores the muted
            // state at once.
            Assert.True(headset.GetBooleanParameter(LED_MICROPHONE_MUTE));

            device.SetOnHold(true);
            Assert.True(Shows(headset, MULTICOLOR_LED_WHITE, false, 1000));
            Assert.True(Shows(headset, MULTICOLOR_LED_WHITE, true, 1000));
            device.SetOnHold(false);
            // After hold ends, MULTICOLOR_LED_WHITE must not come back on.
            Assert.False(Shows(headset, MULTICOLOR_LED_WHITE, true, NoChange));
        }

        [Fact]
        public void LockedGN93X0RepeatsTheRingerWhileRinging()
        {
            Device headset = PlugIn("GN9330", TEL_RINGER);
            IDevice device = Connected(headset);
            device.Lock();
            device.SetRinger(true);
            // The ringer must stay on for 500 ms while ringing.
            Assert.False(Shows(headset, TEL_RINGER, false, 500));
            headset.SetParameter(TEL_RINGER, false);
            // After the ringer is cleared straight on the Device, the connector must write it back
            // on within 3.5 seconds.
            Assert.True(Shows(headset, TEL_RINGER, true, 3500));
            device.SetRinger(false);
            // Once ringing stops, nothing may turn it back on.
            Assert.False(Shows(headset, TEL_RINGER, true, 3500));
        }
    }
}
