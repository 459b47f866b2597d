/*
 * Values handed to the button and state handlers: ButtonEvent names which device control fired,
 * State names which line condition changed, each paired with a bool.
 */
namespace ValmeRen
{
    public enum ButtonEvent
    {
        HookSwitch,
        MicMute,
        Redial,
        RejectCall,
        Flash,
        FireAlarm,
        Focus,
        PhoneKey0,
        PhoneKey1,
        PhoneKey2,
        PhoneKey3,
        PhoneKey4,
        PhoneKey5,
        PhoneKey6,
        PhoneKey7,
        PhoneKey8,
        PhoneKey9,
        PhoneKeyStar,
        PhoneKeyPound,
        PhoneKeyClear,
        SpeedDial,
        PseudoHookSwitch,
    }

    public enum State
    {
        OnLine,
        OutOfRange,
        LineBusy,
        IdleBusy
    }
}
