/*
 * Contract a client uses for one attached device. The properties give identity and the cached call
 * state. The setters drive LEDs, ringer, caller id and busylight, and the Is...Supported and
 * AreStateEventsSupported queries tell which of them reach the device. Button and state events
 * arrive through the registered handlers.
 */
namespace ValmeRen
{
    public interface IDevice
    {
        int DeviceHandle { get; }
        string ProductId { get; }
        string Name { get; }
        string AudioDeviceName { get; }
        string FirmwareVersion { get; }
        bool MicrophoneMuted { get; }
        bool Ringing { get; }
        bool OffHook { get; }
        bool OnHold { get; }
        bool Locked { get; }
        bool BusylightOn { get; }
        string HotKeyNumber { get; }
        string UsbDevicePath { get; }

        void SetButtonEventHandler(ButtonEventHandler buttonEventHandler);
        void ClearButtonEventHandler();
        void SetStateEventHandler(StateEventHandler stateEventHandler);
        void ClearStateEventHandler();

        /// <summary>
        /// Returns whether the device was taken; model-specific flashing and ringer repeat run only
        /// while it is held.
        /// </summary>
        bool Lock();
        void Unlock();

        void SetHookState(bool offHook);
        void SetMicrophoneMute(bool muted);
        void SetRinger(bool ringing);
        void SetRinger(bool ringing, string callerId);
        void SetRinger(bool ringing, bool noRingTone);
        void SetOnHold(bool onHold);
        void SetCallerId(string callerId);
        void SetBusylight(bool on);
        void OpenAudioLink();
        void CloseAudioLink();
        void OpenCommunicationLink();
        void CloseCommunicationLink();

        bool IsSetOnHoldSupported();
        bool IsCallerIdSupported();
        bool IsSetBusylightSupported();
        bool IsOpenCloseAudioLinkSupported();
        bool IsOpenCloseCommunicationLinkSupported();
        bool AreStateEventsSupported();

        void Close();
    }
}
