/*
 * Repeats the TEL_RINGER command every RINGER_INTERVAL (3000 ms) while a call rings on a locked
 * device. The timer is created stopped. SetRinger starts it with a due time of 0, so the first
 * write is immediate, or stops it again. A failed write also stops it.
 */
using System.Threading;
using JabraDeviceAPI;

namespace ValmeRen
{
    internal class GN93X0 : GenericDevice
    {
        private Timer ringerTimer;

        private const int RINGER_INTERVAL = 3000;

        public GN93X0(Device device) : base(device)
        {
            ringerTimer = new Timer(TimerProc, null, Timeout.Infinite, RINGER_INTERVAL);
        }

        public override void SetRinger(bool ringing, bool noRingTone)
        {
            if (Locked)
            {
                ringerTimer.Change(ringing ? 0 : Timeout.Infinite, RINGER_INTERVAL);
            }
            base.SetRinger(ringing, noRingTone);
        }

        public override void Close()
        {
            ringerTimer.Dispose();
            base.Close();
        }

        private void TimerProc(object state)
        {
            try
            {
                device.SetParameter(GNDeviceParameters.TEL_RINGER, true);
            }
            catch
            {
                ringerTimer.Change(Timeout.Infinite, RINGER_INTERVAL);
            }
        }
    }
}
