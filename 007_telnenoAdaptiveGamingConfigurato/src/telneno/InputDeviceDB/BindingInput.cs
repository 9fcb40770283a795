/*
 * Connects a native input-device API to a WPF UI through one shared instance. The constructor
 * registers four callbacks with the API, initializes the profile and effects bindings, and then
 * starts a background task. That task starts the API and calls PollEvents every 100 ms until the
 * static running flag is cleared. The callbacks keep a static device dictionary up to date under a
 * lock, turn native event arrays into InputMapping pairs, and raise events: device and input
 * events go through the UI dispatcher, and VU meter events go to a pool thread. The class also
 * builds display strings for mappings and forwards profile, template and effect calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;
using System.Text;
using System.Linq;

namespace telneno.InputDeviceDB
{
    public partial class BindingInput
    {
        /// <summary>
        /// Raised on the UI thread with (instance id, mapping) pairs, only for events with a
        /// nonzero value, and only while the state is Start.
        /// </summary>
        public event EventHandler<KeyValuePair<int, InputMapping>[]> InputEvent;
        /// <summary>
        /// Handlers receive the shared static dictionary itself, whereas GetDevices returns a copy.
        /// </summary>
        public event EventHandler<Dictionary<int, InputDeviceInfo.InputDeviceIdentificationManaged>> DevicesUpdatedEvent;
        /// <summary>
        /// Raised by OnSettingsChanged on the calling thread, without the dispatcher.
        /// </summary>
        public event EventHandler<InputDeviceSettings.InputDeviceSettingsManaged> OnActiveProfileEvent;
        /// <summary>
        /// Raised on a pool thread, and only while m_bVuMeterActive is true.
        /// </summary>
        public event EventHandler<VuMeter[]> VuMeterEvent;

        /// <summary>
        /// Not readonly because Terminate sets it to null after tearing the API down.
        /// </summary>
        private InputDeviceApiBindings m_oInputDeviceApi = new InputDeviceApiBindings();

        /// <summary>
        /// The polling loop; Terminate waits up to 5 seconds for it to finish.
        /// </summary>
        readonly Task m_oTask;

        /// <summary>
        /// Only Start lets InputDeviceEvent forward input; both the initial Stop and the Wait set
        /// by Stop() suppress it.
        /// </summary>
        private StartState m_eStartState = StartState.Stop;

        /// <summary>
        /// Created eagerly, so the native API is initialized and polling begins as soon as the
        /// class is first used. After Dispose, GetInstance returns null.
        /// </summary>
        private static BindingInput oBindingInput = new BindingInput();

        /// <summary>
        /// Keyed by native instance id and written from the API callbacks, so every access is made
        /// under a lock on this object.
        /// </summary>
        private static readonly Dictionary<int, InputDeviceInfo.InputDeviceIdentificationManaged> m_cInputDeviceInfo = new Dictionary<int, InputDeviceInfo.InputDeviceIdentificationManaged>();
        /// <summary>
        /// Once Terminate clears it, the poll loop exits and input events are dropped; nothing in
        /// the class sets it back to true.
        /// </summary>
        private static bool m_bIsRunning = true;

        /// <summary>
        /// Written by both SetVuMeter and IsAdaptiveGamingActive.
        /// </summary>
        private static bool m_bVuMeterActive = false;

        private readonly InputDeviceProfilesListBindings m_oInputDeviceProfilesListBindings;
        private readonly InputDeviceEffectsListBindings m_oInputDeviceEffectsListBindings;

        private BindingInput()
        {
            var eInputDeviceAdded = new DelegateInputDeviceAdded(InputDeviceAdded);
            var eInputDeviceRemoved = new DelegateInputDeviceRemoved(InputDeviceRemoved);
            var eInputDeviceEvent = new DelegateInputDeviceEvent(InputDeviceEvent);
            var eVuMeterEvent = new DelegateVuMeterCallback(VuMeterCallback);

            // Callbacks are registered here, before PoolThread calls Start on the API.
            m_oInputDeviceApi.Initialize(eInputDeviceAdded, eInputDeviceRemoved, eInputDeviceEvent, eVuMeterEvent);
            m_oInputDeviceProfilesListBindings = new InputDeviceProfilesListBindings();
            m_oInputDeviceEffectsListBindings = new InputDeviceEffectsListBindings();
            // The profile bindings call back into OnSettingsChanged and OnProfilesChanged.
            m_oInputDeviceProfilesListBindings.Initialize(OnSettingsChanged, OnProfilesChanged);
            m_oInputDeviceEffectsListBindings.Initialize();

            // Started last, so the API and both bindings are initialized before
            // m_oInputDeviceApi.Start runs on the task.
            m_oTask = Task.Run(() =>
            {
                PoolThread();
            });

        }

        public static BindingInput GetInstance()
        {
            return oBindingInput;
        }

        /// <summary>
        /// Checks for null again inside the lock, so concurrent calls terminate the API only once.
        /// GetDeviceLabel and InputString call GetInstance, so they rely on Dispose not having run
        /// yet.
        /// </summary>
        public static void Dispose()
        {
            if (oBindingInput != null)
            {
                lock (oBindingInput)
                {
                    if (oBindingInput != null)
                    {
                        oBindingInput.Terminate();
                        oBindingInput = null;
                    }
                }
            }
        }

        public void Start()
        {
            m_eStartState = StartState.Start;
        }

        /// <summary>
        /// Sets Wait rather than Stop; both block input forwarding, while device add/remove and VU
        /// meter events keep flowing.
        /// </summary>
        public void Stop()
        {
            m_eStartState = StartState.Wait;
        }

        /// <summary>
        /// Start, PollEvents and Stop all run on this one task, and input can be up to about 100 ms
        /// late. An exception is logged and ends the loop for good; in that case Stop is not
        /// called.
        /// </summary>
        private void PoolThread()
        {
            try
            {
                m_oInputDeviceApi.Start();
                while (m_bIsRunning)
                {
                    Thread.Sleep(100);
                    m_oInputDeviceApi.PollEvents();
                }

                m_oInputDeviceApi.Stop();
            }
            catch (Exception oException)
            {
                AsyncLogging.LogErrorAsync(oException, $"Critical Exeption on PoolThread {oException.Message} + {oException.InnerException?.Message}");
            }
        }

        /// <summary>
        /// The identification is read before OpenDevice. If opening fails, the device is not
        /// recorded and no update event is raised.
        /// </summary>
        public void InputDeviceAdded(int nInstanceId)
        {
            var oInputDeviceIdentificationManaged = GetDeviceIdentification(nInstanceId);
            if (!m_oInputDeviceApi.OpenDevice(nInstanceId))
            {
                return;
            };

            // The indexer overwrites any entry already held under this instance id. The lock keeps
            // the UI's reads (GetDevices, IsDeviceMissing) off a dictionary being written here.
            lock (m_cInputDeviceInfo) { m_cInputDeviceInfo[nInstanceId] = oInputDeviceIdentificationManaged; }
            OnInputDevicesUpdated();
        }
        public void InputDeviceRemoved(int nInstanceId)
        {
            // Remove does nothing for an unknown id, but the update event is still raised.
            lock (m_cInputDeviceInfo) { m_cInputDeviceInfo.Remove(nInstanceId); }
            OnInputDevicesUpdated();
        }

        /// <summary>
        /// pEventArray points at nSize consecutive native structs; nothing is read when nSize is 0
        /// or the state is not Start.
        /// </summary>
        public void InputDeviceEvent(nint pEventArray, int nSize)
        {
            if (m_bIsRunning && m_eStartState == StartState.Start && nSize > 0)
            {
                List<KeyValuePair<int, InputMapping>> cInputs = new List<KeyValuePair<int, InputMapping>>();
                for (int i = 0; i < nSize; i++)
                {
                    // The stride is the marshalled struct size; for example, with a size of 16
                    // bytes, element 2 is read at pEventArray + 32.
                    var pEventAddr = pEventArray + i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(InputDeviceEvent.InputDeviceEventManaged));
                    InputDeviceEvent.InputDeviceEventManaged oEventStruct = (InputDeviceEvent.InputDeviceEventManaged)Marshal.PtrToStructure(pEventAddr, typeof(InputDeviceEvent.InputDeviceEventManaged))!;
                    // If Terminate runs partway through, the method returns and events already
                    // collected are not raised.
                    if (!m_bIsRunning)
                    {
                        return;
                    }
                    // Events with value 0 are skipped. Key names are resolved natively only for
                    // keyboard and mouse events.
                    if (oEventStruct.m_nValue != 0)
                    {
                        cInputs.Add(new KeyValuePair<int, InputMapping>(oEventStruct.m_nInstanceId, new InputMapping
                        {
                            EventType = (int)oEventStruct.m_eType,
                            ControlId = oEventStruct.m_nControlId,
                            Value = oEventStruct.m_nValue.ToString(),
                            KeyName = oEventStruct.m_eType == telneno.InputDeviceEvent.EventType.eKeyboard || oEventStruct.m_eType == telneno.InputDeviceEvent.EventType.eMouse ? m_oInputDeviceApi.GetKeyName(oEventStruct.m_nControlId) : null,
                        }));
                    }
                }

                // If every event had value 0, no InputEvent is raised.
                if (cInputs.Count > 0)
                {
                    OnInputDeviceEvent(cInputs);
                }
            }
        }
        /// <summary>
        /// Dispatcher.Invoke blocks the polling thread until the UI thread has run the handlers.
        /// The list is copied into an array inside the lambda.
        /// </summary>
        private void OnInputDeviceEvent(List<KeyValuePair<int, InputMapping>> cInputs)
        {
            if (InputEvent != null)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    InputEvent?.Invoke(this, [.. cInputs]);
                }
                ));
            }
        }

        /// <summary>
        /// Also blocks the calling callback until the UI thread has handled the update.
        /// </summary>
        private void OnInputDevicesUpdated()
        {
            if (DevicesUpdatedEvent != null)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    DevicesUpdatedEvent?.Invoke(this, m_cInputDeviceInfo);
                }
                ));
            }
        }

        /// <summary>
        /// Builds one VuMeter per intention mapping, all sharing the same level value; an empty
        /// mapping collection raises nothing.
        /// </summary>
        public void VuMeterCallback(telneno.VuMeter.VuMeterCallbackDataManaged oVuMeterData)
        {
            List<VuMeter> cStructVuMeter = new List<VuMeter>();
            foreach (var oEventIntentionMapping in oVuMeterData.m_cEventIntentionMapping)
            {

                cStructVuMeter.Add(new VuMeter()
                {
                    EventIntentions = oEventIntentionMapping,
                    Value = oVuMeterData.m_dValue,
                });
            }

            if (cStructVuMeter.Count > 0)
            {
                OnVuMeterEvent([.. cStructVuMeter]);
            }
        }

        /// <summary>
        /// The call returns without waiting. Handlers run on a pool thread, not the UI thread, and
        /// successive calls may run in any order.
        /// </summary>
        private void OnVuMeterEvent(VuMeter[] aStructVueMeters)
        {
            if (VuMeterEvent != null && m_bVuMeterActive)
            {
                Task.Run(() =>
                {
                    VuMeterEvent?.Invoke(this, aStructVueMeters);
                }
                );
            }
        }

        public static bool IsVuMeterActive()
        {
            return m_bVuMeterActive;
        }

        public InputDeviceInfo.InputDeviceIdentificationManaged GetDeviceIdentification(int nInstanceId)
        {
            return (InputDeviceInfo.InputDeviceIdentificationManaged)m_oInputDeviceApi?.GetDeviceIdentification(nInstanceId);
        }

        /// <summary>
        /// Keyboard and mouse names come from the native API. Controller buttons use the enum name
        /// with every "Button" removed. Hats number by GetHatControlId, other joystick types by the
        /// raw ControlId, and any other type falls back to the native lookup.
        /// </summary>
        public string GetKeyName(InputMapping oInputMapping)
        {
            if ( oInputMapping.EventType == (int)telneno.InputDeviceEvent.EventType.eKeyboard || oInputMapping.EventType == (int)telneno.InputDeviceEvent.EventType.eMouse)
            {
                return m_oInputDeviceApi?.GetKeyName(oInputMapping.ControlId);
            }

            return oInputMapping.EventType switch
            {
                (int)telneno.InputDeviceEvent.EventType.eGameControllerButton => Enum.GetName((InputDeviceEvent.GameControllerButton)oInputMapping.ControlId).Replace("Button", string.Empty),
                (int)telneno.InputDeviceEvent.EventType.eGameControllerAxis => Enum.GetName((InputDeviceEvent.GameControllerAxis)oInputMapping.ControlId),
                (int)telneno.InputDeviceEvent.EventType.eButton => $"Button {oInputMapping.ControlId}",
                (int)telneno.InputDeviceEvent.EventType.eBall => $"Ball {oInputMapping.ControlId}",
                (int)telneno.InputDeviceEvent.EventType.eHat => $"Hat {oInputMapping.GetHatControlId()}",
                (int)telneno.InputDeviceEvent.EventType.eAxis => $"Axis {oInputMapping.ControlId}",
                _ => m_oInputDeviceApi?.GetKeyName(oInputMapping.ControlId),
            };
        }

        /// <summary>
        /// Clears the flag first and waits for the loop, which calls the API's Stop, so teardown
        /// does not overlap PollEvents. If the 5-second wait runs out, teardown goes ahead anyway.
        /// Exceptions from Terminate and Dispose are ignored.
        /// </summary>
        private void Terminate()
        {
            m_bIsRunning = false;
            _ = m_oTask.Wait(TimeSpan.FromSeconds(5));
            try
            {
                m_oInputDeviceApi?.Terminate();
            }
            catch (Exception)
            {
            }

            try
            {
                m_oInputDeviceApi?.Dispose();
            }
            catch (Exception)
            {
            }
            m_oInputDeviceApi = null;
        }

        /// <summary>
        /// Reads WPF application resources, so Application.Current must exist. Controller axis and
        /// button share one tag; joystick axis, ball, button and hat share another. Unlisted types
        /// return the enum name.
        /// </summary>
        public static string GetEventName(InputDeviceEvent.EventType eEventType)
        {
            switch (eEventType)
            {
                case telneno.InputDeviceEvent.EventType.eGameControllerAxis:
                    return (string)Application.Current.Resources["TagGameController"];
                case telneno.InputDeviceEvent.EventType.eGameControllerButton:
                    return (string)Application.Current.Resources["TagGameController"];
                case telneno.InputDeviceEvent.EventType.eAxis:
                    return (string)Application.Current.Resources["TagJoystick"];
                case telneno.InputDeviceEvent.EventType.eBall:
                    return (string)Application.Current.Resources["TagJoystick"];
                case telneno.InputDeviceEvent.EventType.eButton:
                    return (string)Application.Current.Resources["TagJoystick"];
                case telneno.InputDeviceEvent.EventType.eHat:
                    return (string)Application.Current.Resources["TagJoystick"];
                case telneno.InputDeviceEvent.EventType.eMouse:
                    return (string)Application.Current.Resources["TagMouse"];
                case telneno.InputDeviceEvent.EventType.eKeyboard:
                    return (string)Application.Current.Resources["TagKeyboard"];
                default: return Enum.GetName(eEventType);
            }
        }

        /// <summary>
        /// A suffix appended after the key name; eNormal adds nothing.
        /// </summary>
        public static string GetAxisTypeName(InputDeviceEvent.AxisUsageType eAxisUsage)
        {

            return eAxisUsage switch
            {
                telneno.InputDeviceEvent.AxisUsageType.eNormal => "",
                telneno.InputDeviceEvent.AxisUsageType.eAll => " [0+]",
                telneno.InputDeviceEvent.AxisUsageType.ePositiveOnly => " [+]",
                telneno.InputDeviceEvent.AxisUsageType.eNegativeOnly => " [-]",
                _ => Enum.GetName(eAxisUsage),
            };
        }
        /// <summary>
        /// A suffix with a leading space, appended only for hat mappings.
        /// </summary>
        public static string GetJoystickHatName(InputDeviceEvent.JoystickHat eJoystickHat)
        {
            return eJoystickHat switch
            {
                telneno.InputDeviceEvent.JoystickHat.eHatUp => " (Up)",
                telneno.InputDeviceEvent.JoystickHat.eHatRightUp => " (Up/Right)",
                telneno.InputDeviceEvent.JoystickHat.eHatRight => " (Right)",
                telneno.InputDeviceEvent.JoystickHat.eHatRightDown => " (Down/Right)",
                telneno.InputDeviceEvent.JoystickHat.eHatDown => " (Down)",
                telneno.InputDeviceEvent.JoystickHat.eHatLeftDown => " (Down/Left)",
                telneno.InputDeviceEvent.JoystickHat.eHatLeft => " (Left)",
                telneno.InputDeviceEvent.JoystickHat.eHatLeftUp => " (Up/Left)",
                _ => Enum.GetName(eJoystickHat),
            };
        }

        /// <summary>
        /// Puts the event name directly in front of the device Id. Adds a warning prefix when no
        /// connected device has the same vendor and product id. A null device gives the event name
        /// alone.
        /// </summary>
        public static string GetDeviceLabel(InputDeviceEvent.EventType eEventType, Device oDevice)
        {
            if (oDevice is not null)
            {
                return GetInstance().IsDeviceMissing(oDevice.VendorId,oDevice.ProductId) ? $"⚠ {GetEventName(eEventType)}{oDevice.Id}" : $"{GetEventName(eEventType)}{oDevice.Id}";
            }
            else
            {
                return GetEventName(eEventType);
            }
        }

        /// <summary>
        /// Shape is "&lt;label&gt;: &lt;key name&gt;&lt;axis suffix&gt;&lt;hat suffix&gt;". For
        /// example, a hat mapping with hat id 0 and sub id eHatUp on device Id 2 gives the
        /// TagJoystick text, then "2: Hat 0", the axis suffix, then " (Up)".
        /// </summary>
        public static string InputString(InputMapping oInputMapping, Device oDevice)
        {
            return $"{GetDeviceLabel((InputDeviceEvent.EventType)oInputMapping.EventType, oDevice)}" +
                $": {GetInstance().GetKeyName(oInputMapping)}" +
                $"{GetAxisTypeName((InputDeviceEvent.AxisUsageType)oInputMapping.AxisUsageType)}" +
                $"{(oInputMapping.EventType == (int)telneno.InputDeviceEvent.EventType.eHat ? GetJoystickHatName((InputDeviceEvent.JoystickHat)oInputMapping.GetHatSubControlId()) : "")}";
        }


        /// <summary>
        /// With two or more inputs, the result has no device label and no axis or hat suffixes,
        /// unlike the single-input case.
        /// </summary>
        public string InputString(List<InputMapping> cInputs, Device oDevice)
        {
            if (cInputs.Count == 0)
            {
                return "";
            }
            else if (cInputs.Count == 1)
            {
                return InputString(cInputs[0], oDevice);
            }
            else
            {
                var oBuilder = new StringBuilder();

                // Negative event types are dropped, so a list of only negative entries returns "".
                // OrderBy is stable, so inputs of the same type keep their list order.
                var aOrderedInputs = cInputs
                    .Where(i => i.EventType >= 0)
                    .OrderBy(i => i.EventType)
                    .ToList();

                InputDeviceEvent.EventType? lastOutputEvent = null;
                foreach (var oCurInput in aOrderedInputs)
                {
                    // For example, inputs k1 and k2 of type T1 and k3 of type T2, where T1 < T2,
                    // give "N1: k1+k2+N2: k3", with N1 and N2 from GetEventName.
                    if (oBuilder.Length > 0)
                    {
                        oBuilder.Append('+');
                    }

                    // Changement de groupe : afficher le nom de l'événement
                    if (!lastOutputEvent.HasValue || oCurInput.EventType != (int)lastOutputEvent.Value)
                    {
                        oBuilder.Append(GetEventName((InputDeviceEvent.EventType)oCurInput.EventType));
                        oBuilder.Append(": ");
                        lastOutputEvent = (InputDeviceEvent.EventType)oCurInput.EventType;
                    }

                    oBuilder.Append(GetKeyName(oCurInput));
                }

                return oBuilder.ToString();
            }
        }

        #region Profil

        public string GetProfiles() { return m_oInputDeviceProfilesListBindings.GetProfiles(); }

        public string GetProfile(string sProfileId) { return m_oInputDeviceProfilesListBindings.GetProfile(sProfileId); }
        public bool AddProfile(string sProfile) { return m_oInputDeviceProfilesListBindings.Add(sProfile); }
        public bool UpdateProfile(string sProfile) { return m_oInputDeviceProfilesListBindings.Update(sProfile); }
        public bool DeleteProfile(string sProfileId) { return m_oInputDeviceProfilesListBindings.Delete(sProfileId); }
        public void SetActiveProfile(string sProfileId) { m_oInputDeviceProfilesListBindings.SetActive(sProfileId); }

        public string GetTemplates() { return m_oInputDeviceProfilesListBindings.GetTemplates(); }
        public string GetTemplate(string sTemplateId) { return m_oInputDeviceProfilesListBindings.GetTemplate(sTemplateId); }

        /// <summary>
        /// Besides reporting whether the mode is Idhc, it overwrites m_bVuMeterActive with that
        /// result. This changes VU meter forwarding without starting or stopping the native VU
        /// meter.
        /// </summary>
        public static bool IsAdaptiveGamingActive() { m_bVuMeterActive = (int)InputModeControlHelper.GetMode() == (int)InputMode.Idhc; return m_bVuMeterActive; }
        /// <summary>
        /// SetMode is called only when the requested mode differs from the current one; otherwise
        /// the method returns Success.
        /// </summary>
        public static ExitCode SetAdaptiveGaming(bool bEnable) { var eMode = bEnable ? InputMode.Idhc : InputMode.Game; var eCurrentMode = InputModeControlHelper.GetMode(); return (int)eMode != (int)eCurrentMode ? InputModeControlHelper.SetMode(eMode) : ExitCode.Success; }

        public void SetHapticEnabled(bool bMuteExperience) { m_oInputDeviceProfilesListBindings.SetEnableExperience(bMuteExperience); }

        public string GetEffects(string sLocation) { return m_oInputDeviceEffectsListBindings.GetEffectsListAsJson(sLocation); }

        /// <summary>
        /// The native meter is started or stopped before the flag that OnVuMeterEvent checks is
        /// updated.
        /// </summary>
        public void SetVuMeter(bool bActif)
        {
            if (!bActif)
            {
                m_oInputDeviceApi.StopVuMeter();
            }
            else
            {
                m_oInputDeviceApi.StartVuMeter();
            }

            m_bVuMeterActive = bActif;
        }

        /// <summary>
        /// The out call fills the struct, so the nullable wrapper returned here always has a value.
        /// </summary>
        public InputDeviceSettings.InputDeviceSettingsManaged? GetSettings()
        {
            InputDeviceSettings.InputDeviceSettingsManaged settings = new InputDeviceSettings.InputDeviceSettingsManaged();
            m_oInputDeviceProfilesListBindings.GetSettings(out settings);
            return settings;
        }

        /// <summary>
        /// The new settings go to the native API, then to OnActiveProfileEvent.
        /// </summary>
        public void OnSettingsChanged()
        {
            // Runs on whatever thread the profile bindings call it from; OnActiveProfileEvent
            // handlers are not dispatched to the UI.
            InputDeviceSettings.InputDeviceSettingsManaged? oSettings = GetSettings();
            m_oInputDeviceApi.SetProfile(oSettings);
            OnActiveProfileEvent?.Invoke(this, oSettings.Value);
        }

        /// <summary>
        /// Profiles are refreshed before the settings are read and pushed to the API. Unlike
        /// OnSettingsChanged, no OnActiveProfileEvent is raised.
        /// </summary>
        public void OnProfilesChanged()
        {
            m_oInputDeviceProfilesListBindings.RefreshProfiles();
            m_oInputDeviceApi.SetProfile(GetSettings());
        }

        #endregion

        #region Input Mapping
        public Dictionary<int, InputDeviceInfo.InputDeviceIdentificationManaged> GetDevices()
        {
            // Returns a snapshot copy; later device changes are not reflected in it.
            lock (m_cInputDeviceInfo) { return new Dictionary<int, InputDeviceInfo.InputDeviceIdentificationManaged>(m_cInputDeviceInfo); }
        }
        /// <summary>
        /// Matches on vendor and product, not on instance id, so any connected device with the same
        /// pair counts. An empty dictionary makes every device missing.
        /// </summary>
        public bool IsDeviceMissing(int nVendorId, int nProductId)
        {
            lock (m_cInputDeviceInfo)
            {
                return !m_cInputDeviceInfo.Any(
                    oDevice => oDevice.Value.m_nVendor == nVendorId
                        && oDevice.Value.m_nProduct == nProductId);
            }
        }
        #endregion
        /// <summary>
        /// One intention mapping paired with the level value from a VU meter callback.
        /// </summary>
        public class VuMeter
        {
            public telneno.VuMeter.EventIntentionMapping EventIntentions { get; set; }
            public double Value { get; set; }
        }

        enum StartState
        {
            Stop,
            Start,
            Wait
        }
    }
}
