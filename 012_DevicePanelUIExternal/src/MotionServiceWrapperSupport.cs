/*
 * Defines the device-type and test-result enums and the wrapper interface that
 * MotionServiceWrapper64 implements. The integer codes from the native library are cast onto these
 * enums by their numeric values.
 */
using System.Collections.Generic;

namespace DevicePanelUI.External
{
    public enum EMotionDeviceType
    {
        None = 0,
        /// <summary>
        /// Members after None take the values 1 to 4 in order, and the integer type codes are cast
        /// onto them.
        /// </summary>
        Wasapi,
        DirectSound,
        Alsa,
        Kc
    }

    public enum EMotionServiceTestErrorType
    {
        SUCCESS = 0,
        MOTION_SESSION_CAN_NOT_BE_CREATED = 1,
        DEVICE_CAN_NOT_BE_SELECTED = 2,
        STREAM_CAN_NOT_START = 3,
        SESSION_ALREADY_IN_USE = 4,
        DEVICE_NOT_FOUND = 5,
        NO_TEST_REQUIRED = 6,

        /// <summary>
        /// The wrapper returns this when the library is not loaded, a call throws, or the result
        /// code cannot be parsed.
        /// </summary>
        UNKNOWN_ERROR = -1
    };

    public interface IMotionServiceWrapper
    {
        bool Initialize();
        IDictionary<string, EMotionDeviceType> GetAvailableDevices();
        bool DoDeviceReset(string sDeviceName);
        EMotionServiceTestErrorType TestDevice(string sDeviceName);
        bool EndTestDevice();
        EMotionServiceTestErrorType TestLocationDevice(string sDeviceName, int nActuatorTotalCount, int nActuatorLocation, bool bVibrate);
        void StopLocationDevice();
    }
}
