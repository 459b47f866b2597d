/*
 * Flashes the off-hook LED of this model while a call rings and the device is locked. A timer
 * started in the constructor ticks every LED_FLASH_INTERVAL milliseconds and flips a phase bit. It
 * writes that phase to the LED only when flashHookLed is set. SetRinger sets or clears the flag,
 * SetHookState clears it, and Close disposes the timer before closing the device.
 */
using System.Threading;
using JabraDeviceAPI;

namespace ValmeRen
{
    internal class GN2100 : GenericDevice
    {
        private bool ledOn;
        private bool flashHookLed;

        private Timer ledFlashTimer;

        public GN2100(Device device) : base(device)
        {
            ledFlashTimer = new Timer(TimerProc, null, LED_FLASH_INTERVAL, LED_FLASH_INTERVAL);
        }

        public override void SetHookState(bool offHook)
        {
            if (Locked)
            {
                flashHookLed = false;
            }
            base.SetHookState(offHook);
        }

        public override void SetRinger(bool ringing, bool noRingTone)
        {
            if (Locked)
            {
                flashHookLed = ringing;
                // Without this write the LED could stay lit in whatever phase the last tick left
                // it.
                if (!ringing)
                {
                    device.SetParameter(GNDeviceParameters.LED_OFF_HOOK, false);
                }
            }
            base.SetRinger(ringing, noRingTone);
        }

        public override void Close()
        {
            ledFlashTimer.Dispose();
            base.Close();
        }

        private void TimerProc(object state)
        {
            // The phase flips on every tick, even while nothing flashes.
            ledOn = !ledOn;

            if (flashHookLed)
            {
                try
                {
                    device.SetParameter(GNDeviceParameters.LED_OFF_HOOK, ledOn);
                }
                catch
                {
                    // ignore update exception
                }
            }
        }
    }
}
