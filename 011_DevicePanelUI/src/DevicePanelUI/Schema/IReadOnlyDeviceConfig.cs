/*
 * Exposes a device's settings with getters only: name, latency, levels, axes, type, modes,
 * availability, and Default flags for nine of them.
 */
using DevicePanelUI.External;
using System;

namespace DevicePanelUI.Schema {
    public interface IReadOnlyDeviceConfig {
        String Name { get; }
        Int32 BufferLatencyMs { get; }
        Single MainLevel { get; }
        Single Spectrum { get; }
        Single RollLevel { get; }
        Single PitchLevel { get; }
        Single HeaveLevel { get; }
        Single TorsionLevel { get; }
        String PlatformOptimization { get; }
        /// <summary>
        /// Nullable, so a config may carry no device type at all.
        /// </summary>
        Nullable<EMotionDeviceType> DeviceType { get; }
        Int32 ActuatorStroke { get; }
        Int32 DefaultMode { get; }
        Int32 AxisRotation { get; }
        bool Available { get; }
        /// <summary>
        /// Each Default flag pairs with the like-named setting; DeviceType, DefaultMode and
        /// AxisRotation have none.
        /// </summary>
        bool DefaultBufferLatencyMs { get; }
        bool DefaultMainLevel { get; }
        bool DefaultSpectrum { get; }
        bool DefaultRollLevel { get; }
        bool DefaultPitchLevel { get; }
        bool DefaultHeaveLevel { get; }
        bool DefaultTorsionLevel { get; }
        bool DefaultPlatformOptimization { get; }
        bool DefaultActuatorStroke { get; }
    }
}
