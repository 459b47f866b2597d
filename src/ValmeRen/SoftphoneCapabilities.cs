/*
 * Bit flags for softphone features, combined with | and tested with &; All sets all eight low
 * bits.
 */
using System;

namespace ValmeRen
{
    [Flags]
    public enum SoftphoneCapabilityFlags
    {
        None = 0x0,
        MicrophoneMute = 0x01,
        RejectIncomingCalls = 0x02,
        HoldResumeCalls = 0x04,
        LastNumberRedial = 0x08,
        All = 0xFF
    }
}
