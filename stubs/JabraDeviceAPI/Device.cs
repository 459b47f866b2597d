// Stand-in for a headset behind the Jabra device service (JabraDeviceAPI): it holds the values of
// the parameters it supports (what its LEDs, ringer and display show) and hands the presses and
// state changes that the host plays on it (ChangeParameter) to the client's listener.
using System;
using System.Collections.Generic;

namespace JabraDeviceAPI
{
    public class Device
    {
        private readonly HashSet<int> supportedParameters;
        private readonly Dictionary<int, object> parameterValues = new Dictionary<int, object>();
        private Action<ParameterEventArgs> parameterEventListener;
        private bool locked;

        public Device(string productId, string productName, string firmwareVersion, string usbDevicePath, params int[] supportedParameters)
        {
            ProductId = productId;
            ProductName = productName;
            FirmwareVersion = firmwareVersion;
            UsbDevicePath = usbDevicePath;
            this.supportedParameters = new HashSet<int>(supportedParameters);
        }

        public int DeviceHandle { get; internal set; }
        public string ProductId { get; private set; }
        public string ProductName { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string UsbDevicePath { get; private set; }

        public bool IsParameterSupported(int parameterId)
        {
            return supportedParameters.Contains(parameterId);
        }

        public string GetStringParameter(int parameterId)
        {
            return Convert.ToString(GetParameter(parameterId));
        }

        public bool GetBooleanParameter(int parameterId)
        {
            return Convert.ToBoolean(GetParameter(parameterId));
        }

        public void SetParameter(int parameterId, bool value)
        {
            StoreParameter(parameterId, value);
        }

        public void SetParameter(int parameterId, string value)
        {
            StoreParameter(parameterId, value);
        }

        public void SetParameterEventListener(Action<ParameterEventArgs> listener)
        {
            parameterEventListener = listener;
        }

        public bool Lock()
        {
            lock (parameterValues)
            {
                if (locked)
                {
                    return false;
                }
                locked = true;
                return true;
            }
        }

        public void Unlock()
        {
            locked = false;
        }

        public void Close()
        {
            parameterEventListener = null;
            locked = false;
        }

        /// <summary>
        /// Host side: a button press or state change on the headset. The stand-in knows no
        /// parameter names, so the id stands for the name.
        /// </summary>
        public void ChangeParameter(int parameterId, object newValue, bool isAbsolute = true, bool deviceAvailable = true)
        {
            StoreParameter(parameterId, newValue);
            Action<ParameterEventArgs> listener = parameterEventListener;
            if (listener != null)
            {
                listener(new ParameterEventArgs { parameterId = parameterId, parameterName = parameterId.ToString(), newValue = newValue, isAbsolute = isAbsolute, deviceAvailable = deviceAvailable });
            }
        }

        private object GetParameter(int parameterId)
        {
            lock (parameterValues)
            {
                CheckSupported(parameterId);
                object value;
                parameterValues.TryGetValue(parameterId, out value);
                return value;
            }
        }

        private void StoreParameter(int parameterId, object value)
        {
            lock (parameterValues)
            {
                CheckSupported(parameterId);
                parameterValues[parameterId] = value;
            }
        }

        private void CheckSupported(int parameterId)
        {
            if (!IsParameterSupported(parameterId))
            {
                throw new NotSupportedException(string.Format("{0} does not support parameter {1}", ProductId, parameterId));
            }
        }
    }
}
