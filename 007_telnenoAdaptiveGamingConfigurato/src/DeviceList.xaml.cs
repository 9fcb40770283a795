/*
 * A WPF user control that shows a profile's input devices in two lists. The first list holds fixed
 * rows for mouse, keyboard and game controller, each with its mapping count. The second list holds
 * joystick rows: first the profile's configured devices, marked Ok or missing, then connected
 * joysticks that have no mappings yet, numbered after them. The constructor fills both lists from
 * BindingInput's current devices and subscribes to its update event, so DisplayDevices reruns on
 * each change. Unloading clears the profile and unsubscribes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using telneno.InputDeviceDB;
using telneno.InputDeviceInfo;

namespace telneno.AdaptiveGamingConfigurator
{
    /// <summary>
    /// Interaction logic for DeviceList.xaml
    /// </summary>
    public partial class DeviceList : UserControl
    {
        #region Device structure

        /// <summary>
        /// DisplayDevices does nothing while this is null, so an update that arrives after unload
        /// leaves the lists as they are.
        /// </summary>
        public Profile m_oProfile { get; set; }

        /// <summary>
        /// Row data for the generic list. The mapping count is stored as text with the localized
        /// mapping label appended.
        /// </summary>
        public struct GenericDevice
        {
            public string m_sIcon { get; set; }
            public string m_sLabel { get; set; }
            public string m_sDescription { get; set; }
            public string m_sNbMappings { get; set; }
        }

        /// <summary>
        /// Row data for a joystick row. State holds the Ok or Missing resource text, or is empty
        /// for a connected device that is not configured.
        /// </summary>
        public struct JoystickDevice
        {
            public string m_sIcon { get; set; }
            public string m_sLabel { get; set; }
            public string m_sDescription { get; set; }
            public string m_sNbMappings { get; set; }
            public string m_sState { get; set; }
        }
        #endregion

        public DeviceList(Profile oProfile)
        {
            InitializeComponent();

            // Init 
            m_oProfile = oProfile;

            // The first fill uses the devices known at construction. Later fills come only through
            // the event subscribed on the next line.
            DisplayDevices(BindingInput.GetInstance().GetDevices());

            BindingInput.GetInstance().DevicesUpdatedEvent += OnDeviceUpdated;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            m_oProfile = null;
            // Removing the handler drops the singleton's reference to this control, so a later
            // device change no longer calls it.
            BindingInput.GetInstance().DevicesUpdatedEvent -= OnDeviceUpdated;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The description column (the third) takes the width that the other columns leave.
            foreach (ListView oList in new[] { m_oListGenericDevices, m_oListJoystickDevices })
            {
                GridView oView = (GridView)oList.View;
                // The code expects at least three columns per view. Example: a new width of 800
                // with the other columns summing to 500 gives 800 - 500 - 30 = 270. Max keeps the
                // result at 0 when the control is narrower than the other columns.
                oView.Columns[2].Width = System.Math.Max(0, e.NewSize.Width - oView.Columns.Where(c => c != oView.Columns[2]).Sum(c => c.Width) - 30);
            }
        }

        #region Update devices

        private void OnDeviceUpdated(object sender, Dictionary<int, InputDeviceIdentificationManaged> cDevices)
        {
            // Rebuilds both lists from the dictionary that BindingInput sends with the event.
            DisplayDevices(cDevices);
        }

        private void DisplayDevices(Dictionary<int, InputDeviceIdentificationManaged> cDevices)
        {
            if (m_oProfile != null)
            {
                // Each call rebuilds both lists from scratch, so repeated updates never leave
                // stale or duplicated rows.
                m_oListGenericDevices.Items.Clear();
                m_oListJoystickDevices.Items.Clear();

                // 1st MKG devices
                GenericDevice oGenericDevice = new GenericDevice();
                // Labels and descriptions are looked up in application resources by key and cast
                // to string.
                oGenericDevice.m_sLabel = (string)Application.Current.Resources["TagMouse"];
                oGenericDevice.m_sDescription = (string)Application.Current.Resources["LblMouse"];
                oGenericDevice.m_sNbMappings = m_oProfile.GetNbEffectsForMouse() + " " + (string)Application.Current.Resources["LblMapping"];
                m_oListGenericDevices.Items.Add(oGenericDevice);

                oGenericDevice = new GenericDevice();
                oGenericDevice.m_sLabel = (string)Application.Current.Resources["TagKeyboard"];
                oGenericDevice.m_sDescription = (string)Application.Current.Resources["LblKeyboard"];
                oGenericDevice.m_sNbMappings = m_oProfile.GetNbEffectsForKeyboard() + " " + (string)Application.Current.Resources["LblMapping"];
                m_oListGenericDevices.Items.Add(oGenericDevice);

                oGenericDevice = new GenericDevice();
                oGenericDevice.m_sLabel = (string)Application.Current.Resources["TagGameController"];
                oGenericDevice.m_sDescription = (string)Application.Current.Resources["LblGameController"];
                oGenericDevice.m_sNbMappings = m_oProfile.GetNbEffectsForGameController() + " " + (string)Application.Current.Resources["LblMapping"];
                m_oListGenericDevices.Items.Add(oGenericDevice);

                // 2nd Joysticks devices
                foreach (Device oExistingDevice in m_oProfile.Devices)
                {
                    JoystickDevice oConfigDevice = new JoystickDevice();
                    ListViewItem oItem = new ListViewItem();
                    // A configured device counts as present when BindingInput reports its vendor
                    // and product id pair as not missing.
                    if (!BindingInput.GetInstance().IsDeviceMissing(oExistingDevice.VendorId, oExistingDevice.ProductId))
                    {
                        oConfigDevice.m_sIcon = "";
                        oConfigDevice.m_sLabel = (string)Application.Current.Resources["TagJoystick"] + oExistingDevice.Id.ToString();
                        oConfigDevice.m_sDescription = oExistingDevice.Name;
                        oConfigDevice.m_sNbMappings = m_oProfile.GetNbEffectsForJoystick(oExistingDevice) + " " + (string)Application.Current.Resources["LblMapping"];
                        oConfigDevice.m_sState = (string)Application.Current.Resources["Ok"];
                        oItem.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        oConfigDevice.m_sIcon = (string)Application.Current.Resources["IconDeviceMissing"];
                        oConfigDevice.m_sLabel = (string)Application.Current.Resources["TagJoystick"] + oExistingDevice.Id.ToString();
                        oConfigDevice.m_sDescription = oExistingDevice.Name;
                        oConfigDevice.m_sNbMappings = m_oProfile.GetNbEffectsForJoystick(oExistingDevice) + " " + (string)Application.Current.Resources["LblMapping"];
                        oConfigDevice.m_sState = (string)Application.Current.Resources["Missing"];
                        // Missing devices get a dedicated item style and a missing icon, but keep
                        // the same label, description and count layout.
                        oItem.Style = FindResource("DbxListBoxItemMissingDev") as Style;
                        oItem.FontWeight = FontWeights.Bold;
                    }
                    oItem.Content = oConfigDevice;
                    m_oListJoystickDevices.Items.Add(oItem);
                }

                // Sorting by instance id keeps the numbering of new joystick rows in the same
                // order from one update to the next.
                List<InputDeviceIdentificationManaged> cConnectedDevices = (from oDevice in cDevices.Values
                                                                            orderby oDevice.m_nInstanceId ascending
                                                                            select oDevice).ToList();

                List<InputDeviceIdentificationManaged> cAddedDevices = new List<InputDeviceIdentificationManaged>();
                // Captured after the configured rows are added, so new labels continue after them.
                // Example: with two configured rows, the first new joystick is labelled with the
                // joystick tag followed by 3.
                int nNbExistingDevices = m_oListJoystickDevices.Items.Count;
                int nConnectedDevices = 1;
                foreach (InputDeviceIdentificationManaged oDevice in cConnectedDevices)
                {
                    JoystickDevice oConfigDevice = new JoystickDevice();
                    ListViewItem oItem = new ListViewItem();
                    // Only joysticks are considered. Duplicates are detected by the vendor and
                    // product pair, so two identical controllers produce a single row.
                    if (oDevice.m_eInputDeviceType == InputDeviceType.INPUT_DEVICE_JOYSTICK && !cAddedDevices.Any(d => d.m_nVendor == oDevice.m_nVendor && d.m_nProduct == oDevice.m_nProduct))
                    {
                        int nNbConfiguredDevices = m_oProfile.GetNbEffectsForJoystick(oDevice.m_nVendor, oDevice.m_nProduct);
                        // A connected joystick whose vendor and product already have effects in
                        // the profile is skipped here.
                        if (nNbConfiguredDevices == 0)
                        {
                            //If device can possibly be added in list (it's not a duplicate or an already existing config device)
                            oConfigDevice.m_sIcon = "";
                            oConfigDevice.m_sLabel = (string)Application.Current.Resources["TagJoystick"] + (nNbExistingDevices + nConnectedDevices).ToString();
                            oConfigDevice.m_sDescription = oDevice.m_sName;
                            oConfigDevice.m_sNbMappings = nNbConfiguredDevices + " " + (string)Application.Current.Resources["LblMapping"];
                            oConfigDevice.m_sState = "";
                            oItem.FontWeight = FontWeights.Bold;
                            oItem.Content = oConfigDevice;
                            m_oListJoystickDevices.Items.Add(oItem);
                            cAddedDevices.Add(oDevice);
                            // The counter advances only when a row is added, so skipped devices
                            // leave no gaps in the numbering.
                            nConnectedDevices++;
                        }
                    }
                }

                // 3rd no Joysticks message
                if (m_oListJoystickDevices.Items.Count == 0)
                    m_oLblNoJoystickControllers.Visibility = Visibility.Visible;
                else
                    m_oLblNoJoystickControllers.Visibility = Visibility.Hidden;

                // The list is hidden exactly when the no-joystick label above is shown, so only
                // one of the two is visible.
                if (m_oListJoystickDevices.Items.Count != 0)
                    m_oListJoystickDevices.Visibility = Visibility.Visible;
                else
                    m_oListJoystickDevices.Visibility = Visibility.Hidden;

            }
        }
        #endregion
    }
}
