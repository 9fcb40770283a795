/*
 * Captures one physical input for a mapping popup and raises InputAccepted with the resulting
 * InputMapping. While the control is visible it listens to the BindingInput instance. A button or
 * key press is reported at once. Axis and hat readings are instead gathered for a short delay
 * window, and the strongest one is reported with an axis usage type chosen from the profile's
 * effect type. Tag must hold an IntentionCall, because device lookup and usage classification read
 * its Profile and ProfileIntention.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;


using MahApps.Metro.Controls.Dialogs;

using telneno.InputDeviceDB;
using telneno.InputDeviceInfo;
using static telneno.InputDeviceEvent;

namespace telneno.AdaptiveGamingConfigurator
{
    public partial class PopMapping : UserControl
    {
        /// <summary>
        /// Carries the accepted mappings to InputAccepted listeners; both raise sites send a
        /// single-element array.
        /// </summary>
        public class EventInputArgs : EventArgs
        {
            public InputMapping[] Value
            { get; set; }
        }

        public class IntentionCall
        {
            /// <summary> Button of Effect Button List </summary>
            public Button BtnFx { get; set; }
            /// <summary> Intention about what configure </summary>
            public Intention Intention { get; set; }
            /// <summary> Intention loaded from database </summary>
            public ProfileIntention ProfileIntention { get; set; }
            /// <summary> Profile info </summary>
            public Profile Profile { get; set; }
        }


        /// <summary>
        /// Length of the window, started by the first batch of analog readings, during which axis
        /// and hat movement keeps being sampled.
        /// </summary>
        private const int MAPPING_DELAY_MILLISECONDS = 100;
        /// <summary>
        /// Threshold on the first reading of an axis: one starting strictly inside ±16383 counts as
        /// centred, one at or beyond it as resting at an end.
        /// </summary>
        private const int MAPPING_AXIS_SENSITIVITY = 16383;


        /// <summary>
        /// Strongest reading per ControlId seen in the current window, keyed by ControlId alone, so
        /// the same control number on two devices shares one entry.
        /// </summary>
        private Dictionary<int, KeyValuePair<int, InputMapping>> m_cInputMappings = new Dictionary<int, KeyValuePair<int, InputMapping>>();
        /// <summary>
        /// First reading per ControlId in the window, kept to judge where the axis started before
        /// it moved.
        /// </summary>
        private Dictionary<int, KeyValuePair<int, InputMapping>> m_cFirstInputMappings = new Dictionary<int, KeyValuePair<int, InputMapping>>();
        private BindingInput m_oBind;
        /// <summary>
        /// True once the delay window has been started, so later batches only update readings
        /// instead of restarting the timer.
        /// </summary>
        private Boolean m_bFirstReceived;

        public event EventHandler<EventInputArgs> InputAccepted;

        public PopMapping()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles each batch from BindingInput. Analog events are accumulated, while the first
        /// non-analog event in the batch ends capture immediately.
        /// </summary>
        private void InputDeviceEvent(Object sender, KeyValuePair<int, InputMapping>[] cInputs)
        {
            foreach (KeyValuePair<int, InputMapping> pair in cInputs)
            { 
                if (pair.Value.EventType == (int)EventType.eAxis ||
                    pair.Value.EventType == (int)EventType.eGameControllerAxis ||
                    pair.Value.EventType == (int)EventType.eHat)
                {
                    if (!m_cFirstInputMappings.ContainsKey(pair.Value.ControlId)) 
                        m_cFirstInputMappings.Add(pair.Value.ControlId, pair);

                    if (m_cInputMappings.ContainsKey(pair.Value.ControlId))
                    {
                        // Values are numeric strings. A reading replaces the stored one only if
                        // its magnitude is strictly larger, e.g. stored -12000 and new 9000 keeps
                        // -12000.
                        if(Math.Abs(int.Parse(m_cInputMappings[pair.Value.ControlId].Value.Value)) < Math.Abs(int.Parse(pair.Value.Value)))
                            m_cInputMappings[pair.Value.ControlId] = pair;
                    }
                    else
                    {
                        m_cInputMappings.Add(pair.Value.ControlId, pair);
                    }
                }
                else
                {
                    // Detaching the timer handler stops a window already running from reporting a
                    // second mapping after this direct one.
                    Tools.TimerDoneEvent -= OnInputTimerDone;

                    pair.Value.DeviceId = CheckDevice(m_oBind.GetDeviceIdentification(pair.Key), (EventType)pair.Value.EventType);
                    
                    InputAccepted?.Invoke(this, new EventInputArgs { Value = new InputMapping[] { pair.Value } });
                    return;
                }
            }

            // Only the first batch of a session starts the timer; Stop clears the flag for the
            // next session.
            if (!m_bFirstReceived)
            {
                Tools.TimerDoneEvent += OnInputTimerDone;
                Tools.StartTimer(MAPPING_DELAY_MILLISECONDS);
                m_bFirstReceived = true;
            }
        }

        public void Cancel()
        {
            Stop();
        }

        public void Stop()
        {
            // A pending delay window is dropped with its readings, so it cannot report after the
            // stop and a popup shown again starts a new one.
            Tools.TimerDoneEvent -= OnInputTimerDone;
            m_bFirstReceived = false;
            m_cInputMappings.Clear();
            m_cFirstInputMappings.Clear();

            if (m_oBind != null)
            {
                m_oBind.InputEvent -= InputDeviceEvent;
                m_oBind.Stop();
                m_oBind = null;
            }
        }

        /// <summary>
        /// Ends the delay window and reports the strongest reading collected.
        /// </summary>
        private void OnInputTimerDone(object sender, EventInputArgs e)
        {
            Tools.TimerDoneEvent -= OnInputTimerDone;

            OnInputAccepted(m_cInputMappings.Values.ToArray()); 
        }

        private void OnInputAccepted(KeyValuePair<int, InputMapping>[] cInputs)
        {
            // Picks the reading with the largest absolute value across all controls, e.g. readings
            // 5000 and -30000 select -30000.
            KeyValuePair<int, InputMapping> pair = cInputs.ToArray().OrderByDescending(x => Math.Abs(int.Parse(x.Value.Value))).ToArray().First();

            // The device id is resolved from the device that produced the chosen reading, via its
            // key in BindingInput.
            pair.Value.DeviceId = CheckDevice(m_oBind.GetDeviceIdentification(pair.Key), (EventType)pair.Value.EventType);
            
            // Without a ProfileIntention the mapping is raised with its device id set but no hat
            // or axis usage assigned.
            if(((IntentionCall)Tag).ProfileIntention != null)
            { 
                if (pair.Value != null)
                { 
                    // Both dictionaries receive the same ControlIds in InputDeviceEvent, so this
                    // lookup finds the reading that started the movement.
                    InputMapping pairFirst = m_cFirstInputMappings[pair.Value.ControlId].Value;
                
                    if(pair.Value.EventType == (int)EventType.eHat)
                    {
                        // For a hat the control id and the reported value are stored as hat
                        // control and sub-control ids.
                        pair.Value.SetHatControlId(pair.Value.ControlId);
                        pair.Value.SetHatSubControlId(int.Parse(pair.Value.Value));
                    }
                    else if (pair.Value.EventType == (int)EventType.eAxis ||
                        pair.Value.EventType == (int)EventType.eGameControllerAxis)
                    {
                        switch (((IntentionCall)Tag).ProfileIntention.ProfileEffect.EffectType)
                        {
                            // For effect types 6 and 8: a game controller axis or a centred start
                            // gives usage 0, and an axis starting at an end gives 1, e.g. first
                            // reading 20000 gives 1.
                            case 6:
                            case 8:
                                if (pair.Value.EventType == (int)EventType.eGameControllerAxis ||
                                    ((int.Parse(pairFirst.Value) < MAPPING_AXIS_SENSITIVITY) &&
                                     (int.Parse(pairFirst.Value) > -MAPPING_AXIS_SENSITIVITY )))
                                {
                                    pair.Value.AxisUsageType = 0;
                                }
                                else
                                {
                                    pair.Value.AxisUsageType = 1;
                                }
                                break;

                            // For effect types 1, 2, 4 and 7, a centred axis is classified by the
                            // sign of its peak, so 0 to -30000 gives 3 and 0 to 25000 gives 2. An
                            // axis starting at an end gives 0.
                            case 1:
                            case 2:
                            case 4:
                            case 7:
                                if(pair.Value.EventType == (int)EventType.eGameControllerAxis)
                                {
                                    // Game controller axes with ControlId 4 or 5 take usage 0, and
                                    // the break leaves the switch without the sign test.
                                    if (pair.Value.ControlId == 4 ||
                                        pair.Value.ControlId == 5)
                                    {
                                        pair.Value.AxisUsageType = 0;
                                        break;
                                    }
                                }
                                if (pair.Value.EventType == (int)EventType.eGameControllerAxis ||
                                    ((int.Parse(pairFirst.Value) < MAPPING_AXIS_SENSITIVITY) &&
                                     (int.Parse(pairFirst.Value) > -MAPPING_AXIS_SENSITIVITY)))
                                {
                                    if (int.Parse(pair.Value.Value) >= 0)
                                    {
                                        pair.Value.AxisUsageType = 2;
                                    }
                                    else
                                    {
                                        pair.Value.AxisUsageType = 3;
                                    }
                                }
                                else
                                {
                                    pair.Value.AxisUsageType = 0;
                                }
                                break;

                            default:
                                pair.Value.AxisUsageType = 0;
                                break;
                        }
                    }
                    else
                    {
                        pair.Value.AxisUsageType = 0;
                    }
                }
            }

            InputAccepted?.Invoke(this, new EventInputArgs { Value = new InputMapping[] { pair.Value } });
        }

        /// <summary>
        /// Returns the profile device id matching the vendor and product ids. If none matches, it
        /// adds a new device to the profile and returns the id AddDevice gives it. Game controller
        /// axes and other event types get 0 without lookup.
        /// </summary>
        private int CheckDevice(InputDeviceIdentificationManaged oInputDeviceIdentification, EventType eEventType)
        {
            int nId = 0;
            if (eEventType == EventType.eAxis || eEventType == EventType.eButton ||
                eEventType == EventType.eKeyboard || eEventType == EventType.eHat)
            {
                List<Device> devices = ((IntentionCall)Tag).Profile.Devices.FindAll(Device => Device.VendorId == oInputDeviceIdentification.m_nVendor && Device.ProductId == oInputDeviceIdentification.m_nProduct);
                if (devices.Count >= 1)
                {
                    nId = devices.First().Id;
                }
                else if (devices.Count == 0)
                {
                    nId = ((IntentionCall)Tag).Profile.AddDevice(new Device(oInputDeviceIdentification.m_sName, oInputDeviceIdentification.m_nVendor, oInputDeviceIdentification.m_nProduct));
                }
            }
            return nId;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Subscribing only when no binding is held keeps repeated visibility changes from
            // attaching the handler twice.
            if ((Boolean)e.NewValue)
            {
                if (m_oBind == null)
                {
                    m_oBind = BindingInput.GetInstance();
                    m_oBind.InputEvent += InputDeviceEvent;
                    m_oBind.Start();
                }
            }
            else
            {
                // Stop when user control becomes invisible
                Stop();
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Stop();
            // Clearing Content drops the popup's visual tree once it has been unloaded.
            Content = null;
        }
    }
}
