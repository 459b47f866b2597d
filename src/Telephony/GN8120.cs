/*
 * Drives three flashing LEDs on this model from one shared timer and phase bit: the off-hook LED
 * while ringing, the mute LED while ringing if the softphone can reject calls, and the white LED
 * while on hold. The flags change only while the device is locked. While ringing with reject
 * capability, the mute button raises a reject-call event instead of a mute toggle. Close clears
 * the flags first, so a tick that fires before the timer is disposed writes nothing.
 */
using System.Threading;
using JabraDeviceAPI;

namespace ValmeRen
{
    internal class GN8120 : GenericDevice
    {
        private bool ledOn;
        private bool flashGreenLed;
        private bool flashWhiteLed;
        private bool flashRedLed;

        private Timer ledFlashTimer;

        public GN8120(Device device) : base(device)
        {
            ledFlashTimer = new Timer(TimerProc, null, LED_FLASH_INTERVAL, LED_FLASH_INTERVAL);
        }

        public override void SetHookState(bool offHook)
        {
            if (Locked)
            {
                flashGreenLed = false;
            }
            base.SetHookState(offHook);
        }

        public override void SetRinger(bool ringing, bool noRingTone)
        {
            if (Locked)
            {
                flashGreenLed = ringing;
                // The red flash runs under the same capability bit that OnMicrophoneMuteEvent
                // tests, together with Ringing, to turn a mute press into a reject.
                if ((capabilityFlags & SoftphoneCapabilityFlags.RejectIncomingCalls) != 0)
                {
                    flashRedLed = ringing;
                }
                // When ringing stops, both LEDs are set back to the cached hook and mute state,
                // since flashing may have left either in the wrong phase.
                if (ringing == false)
                {
                    device.SetParameter(GNDeviceParameters.LED_OFF_HOOK, OffHook);
                    device.SetParameter(GNDeviceParameters.LED_MICROPHONE_MUTE, MicrophoneMuted);
                }
            }
            base.SetRinger(ringing, noRingTone);
        }

        public override void SetOnHold(bool onHold)
        {
            if (Locked)
            {
                flashWhiteLed = onHold;
                // The same reset for the white LED when hold ends.
                if (onHold == false)
                {
                    device.SetParameter(GNDeviceParameters.MULTICOLOR_LED_WHITE, false);
                }
            }
            base.SetOnHold(onHold);
        }

        /// <summary>
        /// Reported true whether or not LED_HOLD exists, because hold is shown by flashing the
        /// white LED.
        /// </summary>
        public override bool IsSetOnHoldSupported()
        {
            return true;
        }

        internal override void OnMicrophoneMuteEvent(bool muted, bool isAbsolute)
        {
            // Ringing is the cached state from SetRinger; when it is false or the bit is missing,
            // the normal mute handling runs.
            if (Ringing && ((capabilityFlags & SoftphoneCapabilityFlags.RejectIncomingCalls) != 0))
            {
                base.OnRejectCallEvent();
            }
            else
            {
                base.OnMicrophoneMuteEvent(muted, isAbsolute);
            }
        }

        public override void Close()
        {
            flashGreenLed = flashWhiteLed = flashRedLed = false;
            ledFlashTimer.Dispose();
            base.Close();
        }

        private void TimerProc(object state)
        {
            ledOn = !ledOn;

            try
            {
                if (flashGreenLed)
                {
                    device.SetParameter(GNDeviceParameters.LED_OFF_HOOK, ledOn);
                }
                if (flashWhiteLed)
                {
                    device.SetParameter(GNDeviceParameters.MULTICOLOR_LED_WHITE, ledOn);
                }
                if (flashRedLed)
                {
                    device.SetParameter(GNDeviceParameters.LED_MICROPHONE_MUTE, ledOn);
                }
            }
            catch
            {
                // ignore update exception
                flashGreenLed = flashWhiteLed = flashRedLed = false;
            }
        }
    }
}
