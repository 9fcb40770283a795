/*
 * Defines the device kinds and the operations a motion service offers: setup, listing devices by
 * name, reset and testing.
 */
using System.Collections.Generic;

namespace DevicePanelUI.External {
    public enum EMotionDeviceType { Wasapi = 1, DirectSound = 2, Alsa = 3, Kcu = 4 }
    public interface IMotionServiceWrapper {
        bool Initialize();
        IDictionary<string, EMotionDeviceType> GetAvailableDevices();
        bool DoDeviceReset(string sDeviceName);
        int TestDevice(string sDeviceName);
        void EndTestDevice();
    }
}
