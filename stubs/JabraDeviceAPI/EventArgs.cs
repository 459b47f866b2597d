// Stand-in for the event data of the Jabra device service (JabraDeviceAPI).
using System;

namespace JabraDeviceAPI
{
    public class ParameterEventArgs : EventArgs
    {
        public int parameterId;
        public string parameterName;
        public object newValue;
        public bool isAbsolute;
        public bool deviceAvailable;
    }

    public class DeviceAttachedEventArgs : EventArgs
    {
        public int deviceHandle;
    }
}
