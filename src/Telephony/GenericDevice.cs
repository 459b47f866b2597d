/*
 * Wraps one device-service Device as an IDevice. Calls from the softphone (hook, mute, ringer,
 * hold, caller id, links, busylight) store the requested state in private fields, which the
 * read-only properties return, and write the matching LED or ringer parameter only if the device
 * reports it as supported. Parameter changes from the device come in through OnParameterChanged,
 * registered in the constructor. It passes state parameters to the state handler and button
 * parameters to the button handler through virtual On... methods that model-specific subclasses
 * override. Lock records whether the device was taken, and the subclasses' LED flashing acts only
 * while it is set.
 */
using System;
using System.Diagnostics;
using System.Threading;
using JabraDeviceAPI;

namespace ValmeRen
{
    internal class GenericDevice : IDevice
    {
        /// <summary>
        /// Period in milliseconds of the subclass flash timers; each tick flips the LED, so one
        /// full on/off cycle takes 600 ms.
        /// </summary>
        protected const int LED_FLASH_INTERVAL = 300;

        private bool isMuted;
        private bool isRinging;
        private bool isOffHook;
        private bool isOnHold;
        /// <summary>
        /// Set only by Lock and Unlock; subclasses read it through Locked.
        /// </summary>
        private bool isLocked;
        private bool isBusylightOn;

        private string audioDeviceName;

        private ButtonEventHandler buttonEventHandler;
        private StateEventHandler stateEventHandler;

        /// <summary>
        /// Pushed in by the connector right after construction and on every change of its
        /// SoftphoneCapabilities; subclasses test single bits with &amp;.
        /// </summary>
        protected SoftphoneCapabilityFlags capabilityFlags;

        /// <summary>
        /// Shared with subclasses, which write LED parameters to it directly.
        /// </summary>
        protected Device device;

        #region Properties
        public int DeviceHandle
        {
            get { return device.DeviceHandle; }
        }

        public string ProductId
        {
            get { return device.ProductId; }
        }

        public string Name
        {
            get { return device.ProductName; }
        }

        /// <summary>
        /// A successful read is cached. An empty result, an unsupported parameter or a read
        /// exception leaves the cache empty, so the next call asks the device again.
        /// </summary>
        public string AudioDeviceName
        {
            get
            {
                if (string.IsNullOrEmpty(audioDeviceName))
                {
                    if (device.IsParameterSupported(GNDeviceParameters.AUDIO_DEVICE_NAME))
                    {
                        try
                        {
                            audioDeviceName = device.GetStringParameter(GNDeviceParameters.AUDIO_DEVICE_NAME);
                            // Whatever the device returned is handed back as is, even if it is
                            // empty.
                            return audioDeviceName;
                        }
                        catch (Exception)
                        {
                            // return empty string
                        }
                    }
                    return string.Empty;
                }
                return audioDeviceName;
            }
        }

        public string FirmwareVersion
        {
            get { return device.FirmwareVersion; }
        }

        /// <summary>
        /// Read from the device on every call and not wrapped in a try, so a failing read throws to
        /// the caller.
        /// </summary>
        public string HotKeyNumber
        {
            get
            {
                if (device.IsParameterSupported(GNDeviceParameters.FIRE_ALARM_NUMBER))
                {
                    return device.GetStringParameter(GNDeviceParameters.FIRE_ALARM_NUMBER);
                }
                return string.Empty;
            }
        }

        public string UsbDevicePath
        {
            get { return device.UsbDevicePath; }
        }

        /// <summary>
        /// These state properties return the values last set by the Set... methods or by Lock, not
        /// a fresh read from the device.
        /// </summary>
        public bool MicrophoneMuted
        {
            get
            {
                return isMuted;
            }
        }

        public bool Ringing
        {
            get
            {
                return isRinging;
            }
        }

        public bool OffHook
        {
            get
            {
                return isOffHook;
            }
        }

        public bool OnHold
        {
            get
            {
                return isOnHold;
            }
        }

        public bool Locked
        {
            get
            {
                return isLocked;
            }
        }

        public bool BusylightOn
        {
            get
            {
                return isBusylightOn;
            }
        }
        #endregion

        /// <summary>
        /// The listener is attached before any handler is set; events that arrive in that gap reach
        /// the null checks in the On... methods and are dropped.
        /// </summary>
        public GenericDevice(Device device)
        {
            this.device = device;
            device.SetParameterEventListener(OnParameterChanged);
        }

        /// <summary>
        /// Not part of IDevice; the connector casts to GenericDevice to call it.
        /// </summary>
        public void SetSoftphoneCapabilities(SoftphoneCapabilityFlags capFlags)
        {
            capabilityFlags = capFlags;
        }

        public void SetButtonEventHandler(ButtonEventHandler buttonEventHandler)
        {
            this.buttonEventHandler = buttonEventHandler;
        }

        public void ClearButtonEventHandler()
        {
            this.buttonEventHandler = null;
        }

        public void SetStateEventHandler(StateEventHandler stateEventHandler)
        {
            this.stateEventHandler = stateEventHandler;
        }

        public void ClearStateEventHandler()
        {
            this.stateEventHandler = null;
        }

        /// <summary>
        /// The off-hook LED is preferred, and LED_ON_LINE is written only on devices without it.
        /// The cached state is updated even when neither LED exists.
        /// </summary>
        public virtual void SetHookState(bool offHook)
        {
            isOffHook = offHook;

            if (device.IsParameterSupported(GNDeviceParameters.LED_OFF_HOOK))
            {
                Trace.WriteLine(string.Format("To {0}: LED_OFF_HOOK={1}", device.ProductId, offHook));
                device.SetParameter(GNDeviceParameters.LED_OFF_HOOK, offHook);
                return;
            }

            if (device.IsParameterSupported(GNDeviceParameters.LED_ON_LINE))
            {
                Trace.WriteLine(string.Format("To {0}: LED_ON_LINE={1}", device.ProductId, offHook));
                device.SetParameter(GNDeviceParameters.LED_ON_LINE, offHook);
            }
        }

        /// <summary>
        /// Acts only on a change, so repeated calls with the same value write nothing. The cache
        /// changes even if the device has no mute LED, and OnMicrophoneMuteEvent compares incoming
        /// events against it.
        /// </summary>
        public virtual void SetMicrophoneMute(bool muted)
        {
            if (MicrophoneMuted != muted)
            {
                isMuted = muted;

                if (device.IsParameterSupported(GNDeviceParameters.LED_MICROPHONE_MUTE))
                {
                    Trace.WriteLine(string.Format("To {0}: LED_MICROPHONE_MUTE={1}", device.ProductId, muted));
                    device.SetParameter(GNDeviceParameters.LED_MICROPHONE_MUTE, muted);
                }
            }
        }

        public void SetRinger(bool ringing)
        {
            SetRinger(ringing, false);
        }

        /// <summary>
        /// The virtual SetRinger runs first, so any subclass ringing behavior applies. The caller
        /// id is then sent only if it is non-empty and supported.
        /// </summary>
        public void SetRinger(bool ringing, string callerId)
        {
            SetRinger(ringing, false);
            SetCallerId(callerId);
        }

        /// <summary>
        /// Stopping turns off both the ring LED and the ringer. Starting writes only one of them.
        /// With noRingTone or an in-band ringer the ring LED is tried first; otherwise the ringer
        /// is tried first, and the other one is the fallback. Example: on a device supporting both,
        /// with in-band off and noRingTone false, TEL_RINGER is set true and the ring LED is left
        /// untouched.
        /// </summary>
        public virtual void SetRinger(bool ringing, bool noRingTone)
        {
            this.isRinging = ringing;

            if (!ringing)
            {
                if (device.IsParameterSupported(GNDeviceParameters.LED_RING))
                {
                    Trace.WriteLine(string.Format("To {0}: LED_RING={1}", device.ProductId, false));
                    device.SetParameter(GNDeviceParameters.LED_RING, false);
                }

                if (device.IsParameterSupported(GNDeviceParameters.TEL_RINGER))
                {
                    Trace.WriteLine(string.Format("To {0}: TEL_RINGER={1}", device.ProductId, false));
                    device.SetParameter(GNDeviceParameters.TEL_RINGER, false);
                }
                return;
            }

            // UseInBandRinger reads the device on every start, so a change in that setting takes
            // effect on the next ring.
            if (noRingTone || UseInBandRinger())
            {
                // no ringtone or in-band ringer => prefer the ring LED
                if (device.IsParameterSupported(GNDeviceParameters.LED_RING))
                {
                    Trace.WriteLine(string.Format("To {0}: LED_RING={1}", device.ProductId, true));
                    device.SetParameter(GNDeviceParameters.LED_RING, ringing);
                    return;
                }
                if (device.IsParameterSupported(GNDeviceParameters.TEL_RINGER))
                {
                    Trace.WriteLine(string.Format("To {0}: TEL_RINGER={1}", device.ProductId, true));
                    device.SetParameter(GNDeviceParameters.TEL_RINGER, ringing);
                }
                return;
            }

            // out-band-ringer with ringtone
            if (device.IsParameterSupported(GNDeviceParameters.TEL_RINGER))
            {
                Trace.WriteLine(string.Format("To {0}: TEL_RINGER={1}", device.ProductId, true));
                device.SetParameter(GNDeviceParameters.TEL_RINGER, ringing);
                return;
            }

            if (device.IsParameterSupported(GNDeviceParameters.LED_RING))
            {
                Trace.WriteLine(string.Format("To {0}: LED_RING={1}", device.ProductId, ringing));
                device.SetParameter(GNDeviceParameters.LED_RING, ringing);
            }
        }

        public virtual void SetOnHold(bool onHold)
        {
            this.isOnHold = onHold;

            if (device.IsParameterSupported(GNDeviceParameters.LED_HOLD))
            {
                Trace.WriteLine(string.Format("To {0}: LED_HOLD={1}", device.ProductId, onHold));
                device.SetParameter(GNDeviceParameters.LED_HOLD, onHold);
            }
        }

        /// <summary>
        /// Null or empty caller ids are ignored without any device call.
        /// </summary>
        public virtual void SetCallerId(string callerId)
        {
            if (!string.IsNullOrEmpty(callerId) && device.IsParameterSupported(GNDeviceParameters.CALLER_ID))
            {
                device.SetParameter(GNDeviceParameters.CALLER_ID, callerId);
            }
        }

        public virtual void OpenAudioLink()
        {
            if (device.IsParameterSupported(GNDeviceParameters.LED_ON_LINE))
            {
                Trace.WriteLine(string.Format("To {0}: LED_ON_LINE=true", device.ProductId));
                device.SetParameter(GNDeviceParameters.LED_ON_LINE, true);
            }
        }

        public virtual void CloseAudioLink()
        {
            if (device.IsParameterSupported(GNDeviceParameters.LED_ON_LINE))
            {
                Trace.WriteLine(string.Format("To {0}: LED_ON_LINE=false", device.ProductId));
                device.SetParameter(GNDeviceParameters.LED_ON_LINE, false);
            }
        }

        public virtual void OpenCommunicationLink()
        {
            if (device.IsParameterSupported(GNDeviceParameters.LED_PSEUDO_OFF_HOOK))
            {
                Trace.WriteLine(string.Format("To {0}: LED_PSEUDO_OFF_HOOK=true", device.ProductId));
                device.SetParameter(GNDeviceParameters.LED_PSEUDO_OFF_HOOK, true);
            }
        }

        public virtual void CloseCommunicationLink()
        {
            if (device.IsParameterSupported(GNDeviceParameters.LED_PSEUDO_OFF_HOOK))
            {
                Trace.WriteLine(string.Format("To {0}: LED_PSEUDO_OFF_HOOK=false", device.ProductId));
                device.SetParameter(GNDeviceParameters.LED_PSEUDO_OFF_HOOK, false);
            }
        }

        /// <summary>
        /// The cached flag takes whatever device.Lock returns, so a failed lock leaves Locked false
        /// and subclass flashing stays off.
        /// </summary>
        public bool Lock()
        {
            isLocked = device.Lock();
            return isLocked;
        }

        public void Unlock()
        {
            // The flag is cleared after the device call, whatever that call did.
            device.Unlock();
            isLocked = false;
        }

        /// <summary>
        /// Only closes the device; the handlers stay set and the lock flag is not cleared.
        /// </summary>
        public virtual void Close()
        {
            device.Close();
        }

        public virtual bool IsSetOnHoldSupported()
        {
            return device.IsParameterSupported(GNDeviceParameters.LED_HOLD);
        }

        public virtual bool IsCallerIdSupported()
        {
            return device.IsParameterSupported(GNDeviceParameters.CALLER_ID);
        }

        public virtual bool IsOpenCloseAudioLinkSupported()
        {
            return device.IsParameterSupported(GNDeviceParameters.LED_ON_LINE);
        }

        public virtual bool IsOpenCloseCommunicationLinkSupported()
        {
            return device.IsParameterSupported(GNDeviceParameters.LED_PSEUDO_OFF_HOOK);
        }

        /// <summary>
        /// True if either of these two parameters exists; TEL_ON_LINE and BUSY_LIGHT_STATE, which
        /// also raise state events, are not part of this test.
        /// </summary>
        public virtual bool AreStateEventsSupported()
        {
            return device.IsParameterSupported(GNDeviceParameters.TEL_OUT_OF_RANGE) || device.IsParameterSupported(GNDeviceParameters.TEL_LINE_BUSY);
        }

        /// <summary>
        /// Besides answering, this refreshes the cached busylight state from the device. A read
        /// that throws is logged and reported as unsupported.
        /// </summary>
        public virtual bool IsSetBusylightSupported()
        {
            try
            {
                if (device.IsParameterSupported(GNDeviceParameters.BUSY_LIGHT_STATE))
                {
                    isBusylightOn = device.GetBooleanParameter(GNDeviceParameters.BUSY_LIGHT_STATE);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Exception in IsSetBusylightSupported: {0}", ex.Message));
                return false;
            }
            return false;
        }

        public void SetBusylight(bool state)
        {
            if (device.IsParameterSupported(GNDeviceParameters.BUSY_LIGHT_STATE))
            {
                Trace.WriteLine(string.Format("To {0}: SetBusylight={1}", device.ProductId, state));
                device.SetParameter(GNDeviceParameters.BUSY_LIGHT_STATE, state);
            }
        }

        #region Button event handling
        /// <summary>
        /// Runs in two locked passes. The first converts state parameters with Convert.ToBoolean
        /// for the state handler and logs any exception, so a bad value or a throwing handler is
        /// contained. The second casts button parameters directly to bool and has no try, so a
        /// non-bool value or a handler exception leaves this method. Parameter ids matched by
        /// neither switch are ignored.
        /// </summary>
        private void OnParameterChanged(ParameterEventArgs e)
        {
            Trace.WriteLine(string.Format("OnParameterChanged: {0} = {1} ({2}) ({3})", e.parameterName, e.newValue, e.isAbsolute ? "abs" : "rel", e.deviceAvailable ? "available" : "not available"));

            // Both passes lock this instance, so change events for the same device arriving on
            // different threads are handled one at a time.
            lock (this)
            {
                try
                {
                    switch (e.parameterId)
                    {
                        case GNDeviceParameters.TEL_ON_LINE:
                            OnOnLine(Convert.ToBoolean(e.newValue));
                            break;

                        case GNDeviceParameters.TEL_LINE_BUSY:
                            OnLineBusy(Convert.ToBoolean(e.newValue));
                            break;

                        case GNDeviceParameters.TEL_OUT_OF_RANGE:
                            OnOutOfRange(Convert.ToBoolean(e.newValue));
                            break;

                        case GNDeviceParameters.BUSY_LIGHT_STATE:
                            OnIdleBusy(Convert.ToBoolean(e.newValue));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Exception in OnParameterChanged: {0}", ex.Message));
                }
            }
            // State events are delivered even for an unavailable device, but button events are
            // not.
            if (!e.deviceAvailable)
            {
                return;
            }
            lock (this)
            {
                switch (e.parameterId)
                {
                    case GNDeviceParameters.TEL_HOOK_SWITCH:
                        OnHookSwitchEvent((bool)e.newValue, e.isAbsolute);
                        break;

                    case GNDeviceParameters.TEL_PSEUDO_HOOK_SWITCH:
                        OnPseudoHookSwitchEvent((bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_MUTE:
                        OnMicrophoneMuteEvent((bool)e.newValue, e.isAbsolute);
                        break;

                    case GNDeviceParameters.TEL_REDIAL:
                        OnRedialEvent();
                        break;

                    case GNDeviceParameters.TEL_REJECT_CALL:
                        OnRejectCallEvent();
                        break;

                    case GNDeviceParameters.TEL_FLASH:
                        OnFlashEvent();
                        break;

                    case GNDeviceParameters.TEL_VOICE_MAIL:
                        OnFlashEvent();
                        break;

                    case GNDeviceParameters.TEL_FOCUS:
                        OnFocus();
                        break;

                    case GNDeviceParameters.FIRE_ALARM:
                        OnFireAlarmEvent();
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_0:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKey0, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_1:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKey1, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_2:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKey2, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_3:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKey3, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_4:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKey4, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_5:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKey5, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_6:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKey6, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_7:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKey7, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_8:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKey8, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_9:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKey9, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_STAR:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKeyStar, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_PHONE_KEY_POUND:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKeyPound, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.TEL_SPEED_DIAL:
                        OnPhoneKeyEvent(ButtonEvent.SpeedDial, (bool)e.newValue);
                        break;

                    case GNDeviceParameters.BUT_PHONE_KEY_CLEAR:
                        OnPhoneKeyEvent(ButtonEvent.PhoneKeyClear, (bool)e.newValue);
                        break;
                }
            }
        }

        internal virtual void OnOnLine(bool value)
        {
            if (stateEventHandler != null)
            {
                stateEventHandler(this, State.OnLine, value);
            }
        }

        internal virtual void OnLineBusy(bool value)
        {
            if (stateEventHandler != null)
            {
                stateEventHandler(this, State.LineBusy, value);
            }
        }

        internal virtual void OnOutOfRange(bool value)
        {
            if (stateEventHandler != null)
            {
                stateEventHandler(this, State.OutOfRange, value);
            }
        }

        /// <summary>
        /// The cache is updated before the handler runs, so BusylightOn already reads the new value
        /// inside it.
        /// </summary>
        internal virtual void OnIdleBusy(bool value)
        {
            isBusylightOn = value;
            if (stateEventHandler != null)
            {
                stateEventHandler(this, State.IdleBusy, value);
            }
        }

        /// <summary>
        /// For a relative (toggle) event the new state is taken from the cache: true while ringing,
        /// otherwise the opposite of OffHook. Examples: on hook and idle gives true, off hook and
        /// idle gives false, and ringing gives true whether off hook or not.
        /// </summary>
        internal virtual void OnHookSwitchEvent(bool offHook, bool isAbsolute)
        {
            if (!isAbsolute)
            {
                offHook = !OffHook || Ringing;
            }
            if (buttonEventHandler != null)
            {
                buttonEventHandler(this, ButtonEvent.HookSwitch, offHook);
            }
        }

        internal virtual void OnPseudoHookSwitchEvent(bool offHook)
        {
            if (buttonEventHandler != null)
            {
                buttonEventHandler(this, ButtonEvent.PseudoHookSwitch, offHook);
            }
        }

        /// <summary>
        /// Always reports true, meaning a press of the mute button, rather than the new mute state.
        /// An absolute event is forwarded only when it differs from the cached MicrophoneMuted:
        /// cached false with event true raises MicMute, while event false raises nothing. Relative
        /// events are always forwarded. The cache changes only when the handler calls
        /// SetMicrophoneMute.
        /// </summary>
        internal virtual void OnMicrophoneMuteEvent(bool muted, bool isAbsolute)
        {
            if (buttonEventHandler != null)
            {
                if (isAbsolute)
                {
                    if (this.MicrophoneMuted != muted)
                    {
                        buttonEventHandler(this, ButtonEvent.MicMute, true);
                    }
                }
                else
                {
                    buttonEventHandler(this, ButtonEvent.MicMute, true);
                }
            }
        }


        internal virtual void OnRedialEvent()
        {
            if (buttonEventHandler != null)
            {
                buttonEventHandler(this, ButtonEvent.Redial, true);
            }
        }

        internal virtual void OnFlashEvent()
        {
            if (buttonEventHandler != null)
            {
                buttonEventHandler(this, ButtonEvent.Flash, true);
            }
        }

        internal virtual void OnFocus()
        {
            if (buttonEventHandler != null)
            {
                buttonEventHandler(this, ButtonEvent.Focus, true);
            }
        }

        internal virtual void OnRejectCallEvent()
        {
            if (buttonEventHandler != null)
            {
                buttonEventHandler(this, ButtonEvent.RejectCall, true);
            }
        }

        internal virtual void OnFireAlarmEvent()
        {
            if (buttonEventHandler != null)
            {
                buttonEventHandler(this, ButtonEvent.FireAlarm, true);
            }
        }

        /// <summary>
        /// Key events pass the press value through, unlike Redial, Flash, Focus, RejectCall and
        /// FireAlarm, which always report true.
        /// </summary>
        internal virtual void OnPhoneKeyEvent(ButtonEvent buttonEvent, bool value)
        {
            if (buttonEventHandler != null)
            {
                buttonEventHandler(this, buttonEvent, value);
            }
        }
        #endregion

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The device handle serves as the hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return DeviceHandle;
        }

        /// <summary>
        /// The value is read only where the parameter exists; a read failure here throws out of
        /// SetRinger.
        /// </summary>
        private bool UseInBandRinger()
        {
            return device.IsParameterSupported(GNDeviceParameters.USE_IN_BAND_RINGER) && device.GetBooleanParameter(GNDeviceParameters.USE_IN_BAND_RINGER);
        }
    }
}
