/*
 * Tests one IDevice as the connector builds it from a JabraDeviceAPI Device. They cover the device
 * info it reads, how headset parameter changes become button and state events, locking, and how
 * call indications are written back to the headset's LEDs, ringer and caller id. Most tests use a
 * PRO930 that lists only the parameters under test plus TEL_HOOK_SWITCH. They connect through
 * HeadsetTest.Connected, which records events as "Name=value" strings, and then check those
 * strings or the parameter values held by the Device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JabraDeviceAPI;
using Xunit;
using static GNDeviceParameters;

namespace ValmeRen.Tests
{
    public class DeviceTests : HeadsetTest
    {
        #region Device info
        [Fact]
        public void DeviceInfoComesFromTheHeadset()
        {
            Device headset = PlugIn("PRO930", TEL_HOOK_SWITCH, AUDIO_DEVICE_NAME, FIRE_ALARM_NUMBER);
            headset.SetParameter(AUDIO_DEVICE_NAME, "Jabra PRO 930");
            headset.SetParameter(FIRE_ALARM_NUMBER, "112");
            // Both parameters are written before Connected, so any value the connector reads at
            // connect time is already there.
            IDevice device = Connected(headset);

            Assert.Equal(headset.DeviceHandle, device.DeviceHandle);
            Assert.Equal("PRO930", device.ProductId);
            // Name and ToString both come from the product name that HeadsetTest gives, productId
            // + " headset".
            Assert.Equal("PRO930 headset", device.Name);
            Assert.Equal("PRO930 headset", device.ToString());
            Assert.Equal("Jabra PRO 930", device.AudioDeviceName);
            headset.SetParameter(AUDIO_DEVICE_NAME, "renamed");
            // The rename must not show, so AudioDeviceName is not read again from the headset
            // after the device is found.
            Assert.Equal("Jabra PRO 930", device.AudioDeviceName);
            Assert.Equal("2.41", device.FirmwareVersion);
            // HotKeyNumber is expected to carry the FIRE_ALARM_NUMBER value.
            Assert.Equal("112", device.HotKeyNumber);
            Assert.Equal(headset.UsbDevicePath, device.UsbDevicePath);
        }

        [Fact]
        public void AudioDeviceNameAndHotKeyNumberAreEmptyWhereUnsupported()
        {
            IDevice device = Connected(PlugIn("PRO930", TEL_HOOK_SWITCH));
            // Reading a parameter the Device does not list throws NotSupportedException, so these
            // empty strings must come from the connector and not from the headset.
            Assert.Equal("", device.AudioDeviceName);
            Assert.Equal("", device.HotKeyNumber);
        }
        #endregion

        #region Button and state events
        [Fact]
        public void ButtonsReachTheButtonHandlerWhileAvailable()
        {
            // TEL_VOICE_MAIL and TEL_FLASH both map to Flash, so two Flash=True entries are
            // expected.
            Dictionary<int, ButtonEvent> buttons = new Dictionary<int, ButtonEvent>
            {
                { TEL_PSEUDO_HOOK_SWITCH, ButtonEvent.PseudoHookSwitch }, { TEL_REDIAL, ButtonEvent.Redial },
                { TEL_REJECT_CALL, ButtonEvent.RejectCall }, { TEL_FLASH, ButtonEvent.Flash }, { TEL_VOICE_MAIL, ButtonEvent.Flash },
                { TEL_FOCUS, ButtonEvent.Focus }, { FIRE_ALARM, ButtonEvent.FireAlarm }, { TEL_PHONE_KEY_STAR, ButtonEvent.PhoneKeyStar },
                { TEL_PHONE_KEY_POUND, ButtonEvent.PhoneKeyPound }, { BUT_PHONE_KEY_CLEAR, ButtonEvent.PhoneKeyClear }, { TEL_SPEED_DIAL, ButtonEvent.SpeedDial }
            };
            // This assumes the ten key parameter ids and the PhoneKey0 to PhoneKey9 values both
            // run in consecutive order.
            for (int key = 0; key < 10; key++)
            {
                buttons.Add(TEL_PHONE_KEY_0 + key, ButtonEvent.PhoneKey0 + key);
            }
            // TEL_HOOK_SWITCH is added so that the PRO930 is found at all, as ConnectorTests shows
            // for a generic headset.
            Device headset = PlugIn("PRO930", buttons.Keys.Concat(new[] { TEL_HOOK_SWITCH }).ToArray());
            IDevice device = Connected(headset);

            foreach (int parameterId in buttons.Keys)
            {
                headset.ChangeParameter(parameterId, true);
            }
            // A press with deviceAvailable false, and one after ClearButtonEventHandler, must both
            // give no event. That leaves one event per key, compared in the order of
            // buttons.Values, which matches the order of buttons.Keys.
            headset.ChangeParameter(TEL_REDIAL, true, true, false);
            device.ClearButtonEventHandler();
            headset.ChangeParameter(TEL_REDIAL, true);
            Assert.Equal(buttons.Values.Select(button => button + "=True"), events);
        }

        /// <summary>
        /// Example rows: on hook with a relative press gives true and off hook gives false, so the
        /// value toggles from the tracked hook state. While ringing, a relative press gives true
        /// even when off hook. An absolute press passes its value through, so false gives false.
        /// </summary>
        [Theory]
        [InlineData(false, false, false, true, true)]
        [InlineData(true, false, false, true, false)]
        [InlineData(true, true, false, true, true)]
        [InlineData(false, false, true, false, false)]
        public void HookSwitchTogglesFromTheStateUnlessAbsolute(bool offHook, bool ringing, bool isAbsolute, bool value, bool expected)
        {
            Device headset = PlugIn("PRO930", TEL_HOOK_SWITCH);
            IDevice device = Connected(headset);
            device.SetHookState(offHook);
            device.SetRinger(ringing);
            headset.ChangeParameter(TEL_HOOK_SWITCH, value, isAbsolute);
            Assert.Equal(new[] { "HookSwitch=" + expected }, events);
        }

        /// <summary>
        /// An absolute mute equal to the tracked state (muted and true) is dropped. An absolute
        /// change, or any relative press, arrives as MicMute=True.
        /// </summary>
        [Theory]
        [InlineData(false, true, true)]
        [InlineData(true, true, false)]
        [InlineData(true, false, true)]
        public void AbsoluteMuteEqualToTheStateGivesNothing(bool muted, bool isAbsolute, bool delivered)
        {
            Device headset = PlugIn("PRO930", TEL_HOOK_SWITCH, TEL_PHONE_MUTE);
            IDevice device = Connected(headset);
            device.SetMicrophoneMute(muted);
            headset.ChangeParameter(TEL_PHONE_MUTE, true, isAbsolute);
            Assert.Equal(delivered ? new[] { "MicMute=True" } : new string[0], events);
        }

        [Fact]
        public void StateChangesReachTheStateHandlerAlsoWhenNotAvailable()
        {
            Device headset = PlugIn("PRO930", TEL_HOOK_SWITCH, TEL_ON_LINE, TEL_LINE_BUSY, TEL_OUT_OF_RANGE, BUSY_LIGHT_STATE);
            IDevice device = Connected(headset);
            foreach (int parameterId in new[] { TEL_ON_LINE, TEL_LINE_BUSY, TEL_OUT_OF_RANGE, BUSY_LIGHT_STATE })
            {
                // Every change is sent with deviceAvailable false, yet all four state events are
                // expected. BUSY_LIGHT_STATE arrives as IdleBusy and also sets BusylightOn.
                headset.ChangeParameter(parameterId, true, true, false);
            }
            Assert.True(device.BusylightOn);
            device.ClearStateEventHandler();
            // This change comes after ClearStateEventHandler, so it must not appear in events.
            headset.ChangeParameter(TEL_ON_LINE, false);
            Assert.Equal(new[] { "OnLine=True", "LineBusy=True", "OutOfRange=True", "IdleBusy=True" }, events);
        }
        #endregion

        [Fact]
        public void LockHoldsTheHeadsetForThisSoftphone()
        {
            Device headset = PlugIn("PRO930", TEL_HOOK_SWITCH);
            IDevice device = Connected(headset);
            Assert.True(device.Lock());
            Assert.True(device.Locked);
            device.Unlock();
            Assert.False(device.Locked);
            // headset.Lock succeeding shows that device.Unlock released the Device's own lock. The
            // Device then refuses device.Lock, and Locked stays false.
            Assert.True(headset.Lock());
            Assert.False(device.Lock());
            Assert.False(device.Locked);
        }

        #region Call indications
        [Fact]
        public void CallIndicationsReachTheHeadset()
        {
            int[] leds = { LED_OFF_HOOK, LED_ON_LINE, LED_MICROPHONE_MUTE, LED_RING, TEL_RINGER, LED_HOLD, BUSY_LIGHT_STATE, LED_PSEUDO_OFF_HOOK };
            Device headset = PlugIn("PRO930", leds.Concat(new[] { TEL_HOOK_SWITCH, CALLER_ID }).ToArray());
            IDevice device = Connected(headset);
            // Gives the ids of the listed parameters that read true, joined by commas, followed by
            // the caller id. A parameter never written reads false.
            Func<string> shown = () => string.Join(",", leds.Where(headset.GetBooleanParameter)) + " " + headset.GetStringParameter(CALLER_ID);

            device.SetRinger(true, "5551234");
            // The empty caller id must not overwrite "5551234". Only TEL_RINGER is on, not
            // LED_RING.
            device.SetRinger(true, "");
            Assert.Equal(TEL_RINGER + " 5551234", shown());
            // The second argument here is the no-ring-tone flag from the next theory. Afterwards
            // LED_RING and TEL_RINGER are both expected on.
            device.SetRinger(true, true);
            Assert.True(device.Ringing);
            // With LED_OFF_HOOK supported, the hook state goes there and LED_ON_LINE stays off
            // until OpenAudioLink.
            device.SetHookState(true);
            device.SetMicrophoneMute(true);
            device.SetOnHold(true);
            device.SetBusylight(true);
            // OpenCommunicationLink is expected to light LED_PSEUDO_OFF_HOOK.
            device.OpenCommunicationLink();
            device.SetCallerId("5550000");
            Assert.Equal(string.Join(",", LED_OFF_HOOK, LED_MICROPHONE_MUTE, LED_RING, TEL_RINGER, LED_HOLD, BUSY_LIGHT_STATE, LED_PSEUDO_OFF_HOOK) + " 5550000", shown());
            Assert.True(device.OffHook && device.MicrophoneMuted && device.OnHold);

            // Ringer off clears both LED_RING and TEL_RINGER. Hold off clears LED_HOLD, and
            // closing the communication link clears LED_PSEUDO_OFF_HOOK.
            device.SetRinger(false);
            device.SetOnHold(false);
            device.CloseCommunicationLink();
            device.OpenAudioLink();
            Assert.Equal(string.Join(",", LED_OFF_HOOK, LED_ON_LINE, LED_MICROPHONE_MUTE, BUSY_LIGHT_STATE) + " 5550000", shown());
            device.CloseAudioLink();
            Assert.False(headset.GetBooleanParameter(LED_ON_LINE));
            Assert.False(device.Ringing || device.OnHold);
        }

        /// <summary>
        /// Example rows: with no ring tone, or in-band ringing with a ring LED, LED_RING is chosen.
        /// In-band without a ring LED, or neither flag, gives TEL_RINGER. Neither flag without
        /// TEL_RINGER falls back to LED_RING.
        /// </summary>
        [Theory]
        [InlineData(true, false, true, true, LED_RING)]
        [InlineData(false, true, true, true, LED_RING)]
        [InlineData(false, true, false, true, TEL_RINGER)]
        [InlineData(false, false, true, true, TEL_RINGER)]
        [InlineData(false, false, true, false, LED_RING)]
        public void RingerPrefersTheRingLedWithoutRingToneOrInBand(bool noRingTone, bool inBand, bool ringLed, bool ringer, int expected)
        {
            List<int> ringers = new List<int>();
            if (ringLed)
            {
                ringers.Add(LED_RING);
            }
            if (ringer)
            {
                ringers.Add(TEL_RINGER);
            }
            Device headset = PlugIn("PRO930", ringers.Concat(new[] { TEL_HOOK_SWITCH, USE_IN_BAND_RINGER }).ToArray());
            // USE_IN_BAND_RINGER is set before Connected so the connector can see it when the
            // device is found.
            headset.SetParameter(USE_IN_BAND_RINGER, inBand);
            IDevice device = Connected(headset);
            device.SetRinger(true, noRingTone);
            Assert.Equal(new[] { expected }, ringers.Where(headset.GetBooleanParameter));
        }

        [Fact]
        public void HookStateFallsBackToTheOnLineLedAndMuteIsWrittenOnlyOnAChange()
        {
            Device headset = PlugIn("PRO930", TEL_HOOK_SWITCH, LED_ON_LINE, LED_MICROPHONE_MUTE);
            IDevice device = Connected(headset);
            // Without LED_OFF_HOOK, going off hook is expected to light LED_ON_LINE instead.
            device.SetHookState(true);
            headset.SetParameter(LED_MICROPHONE_MUTE, true);
            // The mute LED was set straight on the Device while the connector's mute state was
            // already false. The LED staying true shows that no write happens without a change of
            // that state.
            device.SetMicrophoneMute(false);
            Assert.True(headset.GetBooleanParameter(LED_ON_LINE));
            Assert.True(headset.GetBooleanParameter(LED_MICROPHONE_MUTE));
        }
        #endregion

        [Fact]
        public void FeatureQueriesFollowTheHeadset()
        {
            Device full = PlugIn("PRO930", TEL_HOOK_SWITCH, LED_HOLD, CALLER_ID, BUSY_LIGHT_STATE, LED_ON_LINE, LED_PSEUDO_OFF_HOOK, TEL_LINE_BUSY);
            Device bare = PlugIn("PRO920", TEL_HOOK_SWITCH);
            Device gn8120 = PlugIn("GN8120");
            // Set before Connect, so BusylightOn must come from the value read when the device is
            // found.
            full.SetParameter(BUSY_LIGHT_STATE, true);
            Connect();

            Func<IDevice, bool[]> supported = device => new[] { device.IsSetOnHoldSupported(), device.IsCallerIdSupported(), device.IsSetBusylightSupported(), device.IsOpenCloseAudioLinkSupported(), device.IsOpenCloseCommunicationLinkSupported(), device.AreStateEventsSupported() };
            Assert.Equal(new[] { true, true, true, true, true, true }, supported(Find(full)));
            Assert.True(Find(full).BusylightOn);
            // A PRO920 with only TEL_HOOK_SWITCH answers false to all six queries.
            Assert.Equal(new bool[6], supported(Find(bare)));
            // GN8120 lists no parameters yet reports hold support, so for this model the answer
            // does not come from the parameter list.
            Assert.True(Find(gn8120).IsSetOnHoldSupported());
        }
    }
}
