/*
 * Wraps a native input device API in a process-wide singleton and turns its callbacks into .NET
 * events and readable input names. GetInstance builds the one instance, whose constructor
 * registers the device, event and VU meter callbacks, sets up the profile and effects lists, and
 * then starts a background task. That task starts the API and polls it every 100 ms until
 * Terminate, reached through the static Dispose, clears the running flag. Added devices are opened
 * and recorded in a static table keyed by instance id, and VU meter data is fanned out per event
 * intention.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using telneno.InputDeviceInfo;
using telneno.InputDeviceSettings;
using telneno.VuMeter;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using static telneno.InputDeviceEvent;
using static telneno.InputDeviceInfo.InputDeviceIdentificationManaged;
using static telneno.InputModeControlHelper;

namespace telneno.InputDeviceDB
{
    public partial class BindingInput
    {
        /// <summary>
        /// Pairs one event intention with the level reported for it by a VU meter callback.
        /// </summary>
        public class VuMeter
        {
            public EventIntentionMapping EventIntentions { get; set; }
            public double Value { get; set; }
        }
        
        /// <summary>
        /// Terminate sets this to null, which is why some calls reach it through ?.
        /// </summary>
        private InputDeviceApiBindings? m_oInputDeviceApi = new();

        /// <summary>
        /// OnInputDeviceEvent raises this on the UI thread through the application dispatcher, with
        /// the inputs copied into an array.
        /// </summary>
        public event EventHandler<InputMapping[]> InputEvent;
        public event EventHandler<InputDeviceSettingsManaged> OnActiveProfileEvent;
        /// <summary>
        /// Raised directly inside the VU meter callback, without going through the dispatcher.
        /// </summary>
        public event EventHandler<VuMeter[]> VuMeterEvent;

        private readonly Task m_oTask;

        /// <summary>
        /// Loop condition for PoolThread; Terminate clears it to end polling.
        /// </summary>
        private bool m_bIsRunning = true;

        private StartState m_eStartState;

        /// <summary>
        /// Guards creation of the singleton in GetInstance.
        /// </summary>
        private static readonly object m_oLock = new();

        private static BindingInput oBindingInput = null;

        /// <summary>
        /// Because this table is static, it is shared and outlives Dispose; a re-added instance id
        /// overwrites its earlier entry.
        /// </summary>
        private static readonly Dictionary<int, InputDeviceIdentificationManaged> m_cInputDeviceInfo = new();

        private enum StartState
        {
            Stop,
            Start,
            Wait
        }

        /// <summary>
        /// The API gets its callbacks before the list bindings are built, because the profiles list
        /// receives OnSettingsChanged and OnProfilesChanged, which both call into the API. The
        /// polling task starts last, after every field has been assigned.
        /// </summary>
        private BindingInput()
        {
            DelegateInputDeviceAdded oDelegateAdded = new(InputDeviceAdded);
            DelegateInputDeviceRemoved oDelegateRemoved = new(InputDeviceRemoved);
            DelegateInputDeviceEvent oDelegateEvent = new(InputDeviceEvent);
            DelegateVuMeterCallback oVuMeterEvent = new(VuMeterCallback);

            m_oInputDeviceApi.Initialize(oDelegateAdded, oDelegateRemoved, oDelegateEvent, oVuMeterEvent);

            m_oInputDeviceProfilesListBindings = new InputDeviceProfilesListBindings();
            m_oInputDeviceEffectsListBindings = new InputDeviceEffectsListBindings();
            
            m_oInputDeviceProfilesListBindings.Initialize(OnSettingsChanged, OnProfilesChanged);
            m_oInputDeviceEffectsListBindings.Initialize();
            
            m_oTask = Task.Run(PoolThread);
        }

        /// <summary>
        /// The unlocked null test skips the lock once the instance exists, and ??= inside the lock
        /// keeps two threads that both saw null from building two instances.
        /// </summary>
        public static BindingInput GetInstance()
        {
            if (oBindingInput is null)
            {
                lock (m_oLock)
                {
                    oBindingInput ??= new BindingInput();
                }
            }

            return oBindingInput;
        }

        /// <summary>
        /// Stops polling and tears down the native API, then clears the singleton so that the next
        /// GetInstance builds a new one.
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

        public void Stop()
        {
            m_eStartState = StartState.Wait;
        }

        /// <summary>
        /// Runs on the thread pool: it starts the API and the VU meter, then polls for events every
        /// 100 ms. A cleared running flag ends the loop after at most about one sleep and one poll.
        /// </summary>
        private void PoolThread()
        {
            m_oInputDeviceApi.Start();
            m_oInputDeviceApi.StartVuMeter();
            
            while (m_bIsRunning)
            {
                Thread.Sleep(100);

                m_oInputDeviceApi.PollEvents();
            }
        }

        /// <summary>
        /// Copies the native device description out of the pointer, and a device that fails to open
        /// is not recorded.
        /// </summary>
        public void InputDeviceAdded(IntPtr pDeviceInfo)
        {
            InputDeviceIdentificationManaged oInputDeviceInfo = (InputDeviceIdentificationManaged) Marshal.PtrToStructure(pDeviceInfo, typeof(InputDeviceIdentificationManaged));

            if (!m_oInputDeviceApi.OpenDevice(oInputDeviceInfo.m_nInstanceId))
            {
                return;
            }

            m_cInputDeviceInfo[oInputDeviceInfo.m_nInstanceId] = oInputDeviceInfo;
        }

        public static void InputDeviceRemoved(int nInstanceId)
        {
            m_cInputDeviceInfo.Remove(nInstanceId);
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the caller until the UI-thread handlers have run, and the outer
        /// null check skips that round trip when nobody is subscribed.
        /// </summary>
        void OnInputDeviceEvent(List<InputMapping> cInputs)
        {
            if (InputEvent != null)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    InputEvent?.Invoke(this, cInputs.ToArray());
                });
            }
        }

        /// <summary>
        /// Emits one VuMeter per event intention, all with the same value; two intentions and a
        /// value of 0.4, for example, give two entries of 0.4. No event is raised when there are no
        /// intentions.
        /// </summary>
        public void VuMeterCallback(VuMeterCallbackDataManaged oVuMeterData)
        {
            List<VuMeter> cVuMeters = new();
            
            foreach (EventIntentionMapping m_eEventIntention in oVuMeterData.m_cEventIntentionMapping)
            {
                VuMeter oVuMeter = new VuMeter
                {
                    EventIntentions = m_eEventIntention,
                    Value = oVuMeterData.m_dValue,
                };
                
                cVuMeters.Add(oVuMeter);
            }
            
            if (cVuMeters.Count > 0)
            {
                OnVuMeterEvent(cVuMeters.ToArray());
            }
        }

        void OnVuMeterEvent(VuMeter[] aStructVueMeters)
        {
            if (VuMeterEvent != null)
            {
                VuMeterEvent?.Invoke(this, aStructVueMeters);
            }
        }

        /// <summary>
        /// Controller and joystick types are named from the GameControllerButton or
        /// GameControllerAxis enums, and "Button" is removed from button names, so a member named
        /// ButtonA would read A. Every other type is named by the native API, which yields null
        /// once Terminate has cleared it. An id with no matching enum member also gives null.
        /// </summary>
        public string? GetKeyName(EventType eEventType, int nControlId)
        {
            string? sName;

            switch (eEventType)
            {
                case EventType.GameControllerButton:
                    sName = Enum.GetName((GameControllerButton) nControlId)?.Replace("Button", string.Empty);
                    break;

                case EventType.GameControllerAxis:
                    sName = Enum.GetName((GameControllerAxis) nControlId);
                    break;

                case EventType.JoystickButton:
                    sName = Enum.GetName((GameControllerButton) nControlId)?.Replace("Button", string.Empty);
                    break;

                case EventType.JoystickTrackball:
                    sName = Enum.GetName((GameControllerButton) nControlId);
                    break;

                case EventType.JoystickHat:
                    sName = Enum.GetName((GameControllerButton) nControlId);
                    break;

                case EventType.JoystickAxis:
                    sName = Enum.GetName((GameControllerAxis) nControlId);
                    break;

                default:
                    return m_oInputDeviceApi?.GetKeyName(nControlId);
            }

            return sName;
        }

        /// <summary>
        /// Waits at most five seconds for the polling task, then terminates and disposes the API
        /// while ignoring any exception from either, so teardown always reaches the final null
        /// assignment.
        /// </summary>
        private void Terminate()
        {
            m_bIsRunning = false;

            m_oTask.Wait(TimeSpan.FromSeconds(5));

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
        /// Both game controller types share the prefix GC, and all four joystick types share J;
        /// other types use their enum member name.
        /// </summary>
        public static string GetEventName(EventType eEventType)
        {
            string sName;
            
            switch (eEventType)
            {
                case EventType.GameControllerButton :
                    sName = "GC";
                    break;
                
                case EventType.GameControllerAxis :
                    sName = "GC";
                    break;

                case EventType.JoystickHat :
                case EventType.JoystickTrackball :
                case EventType.JoystickButton :
                case EventType.JoystickAxis :
                    sName = "J";
                    break;

                default :
                    sName = Enum.GetName(eEventType);
                    break;
            }

            return sName;
        }

        /// <summary>
        /// Goes through GetInstance, so calling this static method creates the singleton if it does
        /// not exist yet.
        /// </summary>
        public static string InputString(EventType eEventType, int nControlId)
        {
            return GetEventName(eEventType) + ": " + GetInstance().GetKeyName(eEventType, nControlId);
        }

        /// <summary>
        /// An empty list gives "" and a single input is formatted directly. Otherwise inputs with a
        /// negative event type are dropped and the rest are sorted by type. Names are joined with
        /// '+', and the event name is written only when the type changes, so two game controller
        /// buttons and one joystick button give "GC: x+y+J: z".
        /// </summary>
        public string InputString(List<InputMapping> cInputs)
        {
            if (cInputs.Count == 0)
            {
                return "";
            }

            if (cInputs.Count == 1)
            {
                return InputString((EventType)cInputs[0].EventType, cInputs[0].ControlId);
            }

            StringBuilder sb = new();
            EventType? eLastEventType = null;

            foreach (InputMapping cKeyTag in cInputs.Where(i => i.EventType >= 0).OrderBy(i => i.EventType))
            {
                if (sb.Length > 0)
                {
                    sb.Append('+');
                }

                if (eLastEventType != (EventType)cKeyTag.EventType)
                {
                    sb.Append(GetEventName((EventType)cKeyTag.EventType));
                    sb.Append(": ");
                    eLastEventType = (EventType)cKeyTag.EventType;
                }

                sb.Append(GetKeyName((EventType)cKeyTag.EventType, cKeyTag.ControlId));
            }

            return sb.ToString();
        }
    }
}
