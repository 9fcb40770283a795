// STAND-IN for the managed types of the input-device engine's bindings (the native layer is not in
// this repository): devices, settings, input events and VU-meter readings, as BindingInput and the
// configurators read them.
using System.Runtime.InteropServices;

namespace telneno.InputDeviceInfo
{
    public enum InputDeviceType
    {
        INPUT_DEVICE_UNKNOWN = 0,
        INPUT_DEVICE_KEYBOARD = 1,
        INPUT_DEVICE_MOUSE = 2,
        INPUT_DEVICE_GAME_CONTROLLER = 3,
        INPUT_DEVICE_JOYSTICK = 4,
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct InputDeviceIdentificationManaged
    {
        public int m_nInstanceId;
        public string m_sName;
        public int m_nVendor;
        public int m_nProduct;
        public InputDeviceType m_eInputDeviceType;
    }
}

namespace telneno.InputDeviceSettings
{
    public struct InputDeviceSettingsManaged
    {
        public string m_sActiveProfileId;
        public bool m_bSetEnableExperience;
    }
}

namespace telneno.VuMeter
{
    /// <summary>The effect (of a profile or of a group) whose signal a reading measures.</summary>
    public struct EventIntentionMapping
    {
        public int m_nEffectId;
        public string m_sProfileId;
        public string m_sGroupId;
    }

    public struct VuMeterCallbackDataManaged
    {
        public List<EventIntentionMapping> m_cEventIntentionMapping;
        public double m_dValue;
    }
}

namespace telneno
{
    public static class InputDeviceEvent
    {
        /// <summary>Profile counts keyboard as 6, mouse as 7 and game controllers as 0 and 1.</summary>
        public enum EventType
        {
            eGameControllerAxis = 0,
            eGameControllerButton = 1,
            eAxis = 2,
            eBall = 3,
            eButton = 4,
            eHat = 5,
            eKeyboard = 6,
            eMouse = 7,
        }

        public enum GameControllerButton
        {
            ButtonA, ButtonB, ButtonX, ButtonY, ButtonBack, ButtonGuide, ButtonStart, ButtonLeftStick, ButtonRightStick,
            ButtonLeftShoulder, ButtonRightShoulder, ButtonDPadUp, ButtonDPadDown, ButtonDPadLeft, ButtonDPadRight,
        }

        public enum GameControllerAxis
        {
            LeftX, LeftY, RightX, RightY, TriggerLeft, TriggerRight,
        }

        public enum AxisUsageType
        {
            eNormal = 0,
            eAll = 1,
            ePositiveOnly = 2,
            eNegativeOnly = 3,
        }

        /// <summary>Hat directions are bits: up 1, right 2, down 4, left 8.</summary>
        public enum JoystickHat
        {
            eHatCentered = 0,
            eHatUp = 1,
            eHatRight = 2,
            eHatRightUp = 3,
            eHatDown = 4,
            eHatRightDown = 6,
            eHatLeft = 8,
            eHatLeftUp = 9,
            eHatLeftDown = 12,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct InputDeviceEventManaged
        {
            public int m_nInstanceId;
            public EventType m_eType;
            public int m_nControlId;
            public int m_nValue;
        }
    }

    public delegate void DelegateInputDeviceAdded(int nInstanceId);
    public delegate void DelegateInputDeviceRemoved(int nInstanceId);
    public delegate void DelegateInputDeviceEvent(nint pEventArray, int nSize);
    public delegate void DelegateVuMeterCallback(VuMeter.VuMeterCallbackDataManaged oVuMeterData);
}
