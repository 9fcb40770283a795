/*
 * Listens for device input while the control is visible and re-raises each batch of input mappings
 * through InputAccepted. Becoming visible takes the BindingInput instance from GetInstance,
 * subscribes to it and starts it. Hiding, unloading, Cancel or Stop unsubscribes, stops it and
 * drops the reference, so the next show starts it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using telneno.InputDeviceDB;

namespace telneno.InputDeviceMapper
{
    /// <summary>
    /// Interaction logic for PopMapping.xaml
    /// </summary>
    public partial class PopMapping : UserControl
    {
        public event EventHandler<EventInputArgs> InputAccepted;

        // Bindings
        private BindingInput m_oBind;

        public class IntentionCall
        {
            public Button BtnFx { get; set; }
            public Intention Intention { get; set; }
            public ProfileIntention ProfileIntention { get; set; }
            public Profile Profile { get; set; }
        }

        public class EventInputArgs : EventArgs
        {
            public InputMapping[] Value { get; set; }
        }

        public PopMapping()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Drops the int keys and forwards only the mapping values, in the array's order.
        /// </summary>
        private void InputDeviceEvent(object sender, KeyValuePair<int, InputMapping>[] cInputs)
        {
            OnInputAccepted(cInputs.Select(o => o.Value).ToArray());
        }

        public void Cancel()
        {
            Stop();
        }

        public void Stop()
        {
            // The null check makes repeated Stop calls harmless, for example a hide followed by an
            // unload.
            if (m_oBind != null)
            {
                m_oBind.InputEvent -= InputDeviceEvent;
                m_oBind.Stop();
                m_oBind = null;
            }
        }

        private void OnInputAccepted(InputMapping[] cInputs)
        {
            // With no subscribers the batch is discarded.
            InputAccepted?.Invoke(this, new EventInputArgs { Value = cInputs });
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // This guard keeps a second visible change from subscribing twice, which would
                // raise InputAccepted twice per batch.
                if (m_oBind == null)
                {
                    m_oBind = BindingInput.GetInstance();
                    m_oBind.InputEvent += InputDeviceEvent;
                    m_oBind.Start();
                }
            }
            else
            {
                Stop();
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Stop();
            // Clearing Content detaches the child visuals once the control leaves the tree.
            this.Content = null;
        }
    }
}
