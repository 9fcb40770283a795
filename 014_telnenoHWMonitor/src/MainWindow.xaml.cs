/*
 * Shows one platform in a WPF window with four tab views (overview, calibration, connection tree
 * and details) and a status control, and lets the user reset or test the motion device through a
 * motion service wrapper. The constructor builds the views and subscribes to the network
 * dispatcher and DataManager events, and OnClosing undoes each of those registrations, so the two
 * must stay paired. Tests start and stop on background threads that post their UI updates back to
 * the dispatcher. A static field records which window's test is active, so that starting or
 * stopping a test in one window ends the test another window started. Status changes and network
 * error messages come from outside and are marshalled to the UI thread before they touch controls.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using System.Net;
using System.Configuration;
using DevicePanelUI.External;
using HWMonitor.Network;
using HWMonitor.Network.Message;
using Dev.Base;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
	public partial class MainWindow : Window, IDispatchable
    {
        /// <summary>
        /// Texts shown in this window's message boxes and written to the error log; several
        /// handlers log the same text they display.
        /// </summary>
        private const string ERROR_RESET = "Failed to reset motion device. Ensure you have selected TELNENO Coded Gaming Mode in Game Center before using this feature.";
        private const string ERROR_CANNOT_RESET = "Platform is not locally connected";
        private const string ERROR_MESSAGE_TITLE = "Error";
        private const string ERROR_LOADING_SERVICE = "Error loading device panel.\r\nSome options will not be available. Please reinstall the application.";
        private const string ERROR_TEST = "Failed to test motion device. Ensure you have selected TELNENO Coded Gaming Mode in Game Center before using this feature.";
        private const string ERROR_CONNECT_TO_DEVICE = "Failed to connect to device.";
        private const string ERROR_DEVICE_IN_USE = "Device already in use. Ensure you have selected TELNENO Coded Gaming Mode in Game Center before using this feature.";
        private const string ERROR_DEVICE_CAN_NOT_START = "Device can not start.";
        private const string ERROR_DEVICE_NOT_FOUND = "Device not found.";
        private const string ERROR_TEST_STOP = "Failed to stop test motion device.";

        /// <summary>
        /// Shared by every MainWindow instance. StartTestDeviceTh sets it to this in its finally
        /// block, so it is set even after a failed test or a missing communication unit. The UI
        /// callback in StopTestDeviceTh clears it only if it still points at this window.
        /// btnTest_Unchecked uses it to send the stop to whichever window owns the test.
        /// </summary>
        static MainWindow oFrmTestActif = null;

        /// <summary>
        /// Assigned once in Init. Its Guid filters removal events, and its Parent supplies the
        /// communication unit id for reset, test and enumeration.
        /// </summary>
        public Platform GetPlatform
        {
            get;
            private set;
        }

        private GlobalControlDetailTitle m_oGlobalControl = null;
        /// <summary>
        /// Starts false and is flipped by each accepted click on the switch image. Only the
        /// overview and calibration views receive it.
        /// </summary>
        private bool isSwitch;
        private ConnecticView m_oConnecticView = null;
        private DetailsView m_oDetailsView = null;
        /// <summary>
        /// Created in Init and handed to the calibration view, so both use the same wrapper
        /// instance. Initialize is called on it later in the constructor.
        /// </summary>
        private DevicePanelUI.External.IMotionServiceWrapper m_oMotionServiceWrapper = null;
        private Overview m_oOverview = null;
        private CalibrationView m_oOverviewCalibration = null;
		/// <summary>
		/// True while a test start or stop is in flight. It is set by the button handlers and
		/// cleared in the worker threads' finally blocks, so a status change cannot re-enable
		/// btnTest while an operation is pending.
		/// </summary>
		private bool bTestDisable = false;

		public MainWindow(Platform oSelectedPlatform)
        {
            InitializeComponent();
			// Init creates the motion service wrapper, so it must run before the Initialize call
			// below.
			Init(oSelectedPlatform);
            // These are events on the DataManager type, so OnClosing must remove both handlers or
            // the closed window would keep receiving them.
            DataManager.PlatformRemovedEvent += new DataManager.PlatformRemovedHandler(DataManager_PlatformRemovedEvent);
            DataManager.GlobalStatusChangedEvent += DataManager_GlobalStatusChangedEvent;

            // With a non-local server, reset and test start disabled. The status handler
            // re-enables btnTest only when IsLocalAddress returns true.
            if (IsLocalAddress() == false)
            {
                btnResetMotion.IsEnabled = false;
                btnTest.IsEnabled = false;
            }
            if (Record.IsInRecord)
            {
                btnResetMotion.Visibility = Visibility.Hidden;
                btnTest.Visibility = Visibility.Hidden;
                m_oBtnLocationTest.Visibility = Visibility.Hidden;
            }

            // A false return and an exception both show the same message. Construction continues
            // either way, so the window still opens with some features unavailable.
            try
            {
                if (m_oMotionServiceWrapper.Initialize() == false)
                {
                    MessageBox.Show(ERROR_LOADING_SERVICE, ERROR_MESSAGE_TITLE, MessageBoxImage.Error);
                    ErrorClass.GetInstance.Write(ERROR_LOADING_SERVICE);
                }
            }
            catch (Exception oException)
            {
                ErrorClass.GetInstance.Write(oException);
                MError.Process(oException, ERROR_LOADING_SERVICE, MessageBoxImage.Error);
            }

            // Runs after the GlobalStatusChangedEvent subscription. Status events that arrive
            // before this point find m_oGlobalControl null and are skipped.
            LoadTypePlateform();
		}

        /// <summary>
        /// Handle dispatched messages
        /// </summary>
        /// <param name="message">Receive message</param>
        public void HandleMessage(IMessage message)
        {
            // Messages of any other type are ignored. ProcessNetworkError posts its control
            // updates to the dispatcher rather than touching controls here.
            if (message is GetErrorMessage)
            {
                ProcessNetworkError((GetErrorMessage)message);
            }
        }

        private void Init(Platform oSelectedPlatform)
        {
            GetPlatform = oSelectedPlatform;

            btnTest.Focusable = false;
            m_oBtnLocationTest.Focusable = false;
            m_oMotionServiceWrapper = new MotionServiceWrapper64();
            // Init tabs
            m_oOverview = new Overview(oSelectedPlatform, m_Overview, viewport, true);
            m_oOverviewCalibration = new CalibrationView(oSelectedPlatform, m_Calibration, mViewCalibration, false, m_LblMessage, m_BtnNext, m_BtnPrevious, m_BtnCancel, m_oMotionServiceWrapper);
            m_oConnecticView = new ConnecticView(oSelectedPlatform, treeView1);
            m_oDetailsView = new DetailsView(oSelectedPlatform, oComUnitGrid, oAcmGrid, oPlatformGrid, oActuatorGrid, oComUnitLabel, oAcmLabel, oPlatformLabel, oActuatorsLabel);
            // After this call HandleMessage receives dispatched messages until OnClosing calls
            // UnregisterHandler.
            CommunicationController.Instance.GetDispatcher.RegisterHandler(this);
        }

        private void LoadTypePlateform()
        {
			// Builds the status control for this platform and sizes it to the host panel. It is
			// disabled for input, and UpdateStatus runs before it is added to the panel.
			m_oGlobalControl = new GlobalControlDetailTitle(GetPlatform);
			m_oGlobalControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			m_oGlobalControl.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			m_oGlobalControl.UpdateStatus();
			m_oGlobalControl.Height = m_pnlPlaform.Height;
			m_oGlobalControl.Width =  m_pnlPlaform.Width;
			m_oGlobalControl.Enable = false;
			m_pnlPlaform.Children.Add(m_oGlobalControl);
		}

        /// <summary>
        /// Platform remove discover event
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="oPlatform">Platform</param>
        private void DataManager_PlatformRemovedEvent(object sender, Platform oPlatform)
        {
            // Reacts only to removal of this window's platform, and only when that platform still
            // has a configuration other than eUnDefined.
            if (oPlatform.Guid.Equals(GetPlatform.Guid) && (oPlatform.GetConfiguration != Platform.EConfiguration.eUnDefined))
            {
                // Close is posted to the application dispatcher, so it runs on the UI thread.
                // Setting IsChecked to null raises Indeterminate rather than Unchecked, so
                // btnTest_Unchecked does not run, and OnClosing then sees null and skips its own
                // uncheck.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        btnTest.IsChecked = null;
						Close();
                    }
                    catch(Exception oException)
                    {
                        ErrorClass.GetInstance.Write(oException);
                    }
                }));
            }
        }        

        /// <summary>
        /// On Closing event
        /// </summary>
        /// <param name="e">Cancel event</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Only a checked button is unchecked. That raises btnTest_Unchecked, which posts a
            // stop for the active test before the handlers below are removed.
            if(btnTest.IsChecked != null)
            {
                if (((bool)btnTest.IsChecked) == true)
                {
                    btnTest.IsChecked = false;
                }
            }

            // These calls mirror the registrations made in the constructor and in Init.
            CommunicationController.Instance.GetDispatcher.UnregisterHandler(this);
            DataManager.PlatformRemovedEvent -= new DataManager.PlatformRemovedHandler(DataManager_PlatformRemovedEvent);
            DataManager.GlobalStatusChangedEvent -= DataManager_GlobalStatusChangedEvent;

            // Each of the four views is deactivated before any of them is disposed.
            m_oGlobalControl.Dispose();
            m_oOverview.Deactivate();
            m_oOverviewCalibration.Deactivate();
            m_oConnecticView.Deactivate();
            m_oDetailsView.Deactivate();
            m_oOverview.Dispose();
            m_oOverviewCalibration.Dispose();
            m_oConnecticView.Dispose();
            m_oDetailsView.Dispose();
        }

        /// <summary>
        /// Control if the reset button is pressed even if the device is not connected
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Event Argument</param>
        private void btnResetMotion_Click(object sender, RoutedEventArgs e)
        {
            // Locality is checked again at click time, because the button state alone is not
            // relied on.
            if (IsLocalAddress() == false)
            {
                MessageBox.Show(ERROR_CANNOT_RESET, ERROR_MESSAGE_TITLE, MessageBoxImage.Warning);
                ErrorClass.GetInstance.Write(ERROR_CANNOT_RESET);
                return;
            }

            ResetMotion();
        }
        
        /// <summary>
        /// Reset Motion
        /// </summary>
        private void ResetMotion()
        {
            // Periodic status is turned off and the test button is unchecked before the reset. The
            // uncheck raises btnTest_Unchecked when a test was checked. This method does not turn
            // periodic status back on.
            CommunicationController.RealTimePeriodicStatusEnabled = false;
            btnTest.IsChecked = false;

            // A direct cast: a Parent of another type throws, and a null Parent returns early
            // after the two steps above have already run.
            CommunicationUnit oCommunicationUnit = (CommunicationUnit)GetPlatform.Parent;

            if (oCommunicationUnit == null)
            {
                return;
            }

            // A failed reset shows a warning. UpdateEnumerate below runs whether the reset
            // succeeded or not.
            if (!m_oMotionServiceWrapper.DoDeviceReset(oCommunicationUnit.Id))
            {
                MessageBox.Show(ERROR_RESET, ERROR_MESSAGE_TITLE, MessageBoxImage.Warning);
                ErrorClass.GetInstance.Write(ERROR_RESET);
            }

            DataManager.UpdateEnumerate(oCommunicationUnit.Id);
        }

        /// <summary>
        /// Control if the tab is pressed to show or hide the expander
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Event Argument</param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Added tabs are activated first, then removed tabs are deactivated. Overview resends
            // the status before it activates so it starts from current data. Selecting Calibration
            // unchecks the test and subscribes StateChange, and the matching unsubscribe happens
            // when that tab is removed. Items that are not one of the four tabs are ignored.
            foreach (object oItem in e.AddedItems)
            {
                if (oItem == m_Overview)
                {
                    DataManager.Instance.ResendStatusChanged();
                    m_oOverview.Activate();
                }
                else if (oItem == m_Connection)
                {
                    m_oConnecticView.IsFullConnecticEnabled = false;
                    m_oConnecticView.Activate();
                }
                else if (oItem == m_Details)
                {
                    m_oDetailsView.Activate();
                }
                else if (oItem == m_Calibration)
                {
                    btnTest.IsChecked = false;
                    m_oOverviewCalibration.Activate();
                    m_oOverviewCalibration.StateChange += OverviewCalibration_StateChange;
                }
            }
            foreach (object oItem in e.RemovedItems)
            {
                if (oItem == m_Overview)
                {
                    m_oOverview.Deactivate();
                }
                else if (oItem == m_Connection)
                {
                    m_oConnecticView.Deactivate();
                }
                else if (oItem == m_Details)
                {
                    m_oDetailsView.Deactivate();
                }
                else if (oItem == m_Calibration)
                {
                    m_oOverviewCalibration.Deactivate();
                    m_oOverviewCalibration.StateChange -= OverviewCalibration_StateChange;
                }
            }
        }

        /// <summary>
        /// Start the test of the device Testing
        /// </summary>
        private void StartTestDevice()
        {
            // TestDevice runs off the UI thread. IsBackground keeps the thread from holding the
            // process open.
            Thread oThread = new Thread(StartTestDeviceTh);
            oThread.IsBackground = true;
            oThread.Start();
        }
        
        /// <summary>
        /// Starts the test of the device Testing
        /// </summary>
        private void StartTestDeviceTh()
        {
            try
            {
                // A null communication unit returns early, but the finally block still marks this
                // window as the active tester and labels the button "Stop Test".
                CommunicationUnit oCommunicationUnit = (CommunicationUnit)GetPlatform.Parent;

                if (oCommunicationUnit == null)
                {
                    return;
                }

                // StopTestDevice only starts its own thread and returns, so the previous owner's
                // stop runs alongside the test start below.
                if (oFrmTestActif != null)
                {
                    oFrmTestActif.StopTestDevice();
                }

                // Any failure is retried once after 100 ms, and only the retry's result picks the
                // message. For example, DEVICE_NOT_FOUND then SUCCESS shows nothing.
                // DEVICE_NOT_FOUND then SESSION_ALREADY_IN_USE shows ERROR_DEVICE_IN_USE.
                EMotionServiceTestErrorType eTestResult = m_oMotionServiceWrapper.TestDevice(oCommunicationUnit.Id);
                if (eTestResult != EMotionServiceTestErrorType.SUCCESS)
                {
                    Thread.Sleep(100);
                    eTestResult = m_oMotionServiceWrapper.TestDevice(oCommunicationUnit.Id);

                    string ErrorMessageToShow = null;
                    // The session-creation and device-selection errors share the connect message.
                    // Any unlisted value falls back to the generic test message.
                    switch (eTestResult)
                    {
                        case EMotionServiceTestErrorType.MOTION_SESSION_CAN_NOT_BE_CREATED:
                        case EMotionServiceTestErrorType.DEVICE_CAN_NOT_BE_SELECTED:
                            ErrorMessageToShow = ERROR_CONNECT_TO_DEVICE;
                            break;
                        case EMotionServiceTestErrorType.STREAM_CAN_NOT_START:
                            ErrorMessageToShow = ERROR_DEVICE_CAN_NOT_START;
                            break;
                        case EMotionServiceTestErrorType.SESSION_ALREADY_IN_USE:
                            ErrorMessageToShow = ERROR_DEVICE_IN_USE;
                            break;
                        case EMotionServiceTestErrorType.DEVICE_NOT_FOUND:
                            ErrorMessageToShow = ERROR_DEVICE_NOT_FOUND;
                            break;
                        case EMotionServiceTestErrorType.SUCCESS:
                            //Do not show any message box. Continue executation.
                            break;
                        default:
                            ErrorMessageToShow = ERROR_TEST;
                            break;
                    }

                    if (!string.IsNullOrEmpty(ErrorMessageToShow))
                    {
                        // The dialog is shown on the UI thread. Unchecking after it closes raises
                        // btnTest_Unchecked, which stops the recorded active test.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                MessageBox.Show(ErrorMessageToShow, ERROR_MESSAGE_TITLE, MessageBoxImage.Warning);
                                btnTest.IsChecked = false;
                            }
                            catch (Exception oException)
                            {
                                ErrorClass.GetInstance.Write(oException);
                            }
                        }));
                        // The log always gets the generic test text, whatever specific message was
                        // shown.
                        ErrorClass.GetInstance.Write(ERROR_TEST);
                    }
                }
            }
            finally
            {
                // Runs on every path, including the early return and a failed test. It records
                // this window as the active tester, clears bTestDisable and posts the button
                // re-enable. The catch covers a window that has already closed.
                oFrmTestActif = this;
                bTestDisable = false;

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        btnTest.IsEnabled = true;
                        btnTest.Content = "Stop Test";
                    }
                    catch (Exception)
                    {
                        // Do nothing because form has already been closed
                    }
                }));
            }
        }

        /// <summary>
        /// Stop the test of the device
        /// </summary>
        private void StopTestDevice()
        {
            // Same pattern as StartTestDevice: the blocking service calls run on a background
            // thread.
            Thread oThread = new Thread(StopTestDeviceTh);
            oThread.IsBackground = true;
            oThread.Start();
        }

        /// <summary>
        /// Stop the test of the device
        /// </summary>
        private void StopTestDeviceTh()
        {
            try
            {
                // Reset stays disabled until the UI callback after the stop attempts. On the early
                // return below, that callback is not posted.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        btnResetMotion.IsEnabled = false;
                    }
                    catch (Exception oException)
                    {
                        ErrorClass.GetInstance.Write(oException);
                    }
                }));

                // When the unit is null, oFrmTestActif is not cleared and the button label is not
                // restored. The finally block still re-enables the test button.
                CommunicationUnit oCommunicationUnit = (CommunicationUnit)GetPlatform.Parent;

                if (oCommunicationUnit == null)
                {
                    return;
                }

                // EndTestDevice is tried twice with no delay, and the error appears only when both
                // tries fail. Dispatcher.Invoke blocks this thread until the dialog is dismissed,
                // so the log write and later steps wait for the user.
                if (m_oMotionServiceWrapper.EndTestDevice() == false)
                {
                    if (m_oMotionServiceWrapper.EndTestDevice() == false)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageBox.Show(ERROR_TEST_STOP, ERROR_MESSAGE_TITLE, MessageBoxImage.Error);
                        }));
                        ErrorClass.GetInstance.Write(ERROR_TEST_STOP);
                    }
                }

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Cleared on the UI thread, after the stop attempts, unless another
                        // window's test has started meanwhile and become the active tester.
                        if (oFrmTestActif == this)
                            oFrmTestActif = null;
                        btnTest.IsChecked = false;
                        btnTest.Content = "Test Platform";
                        btnResetMotion.IsEnabled = true;
                    }
                    catch (Exception oException)
                    {
                        ErrorClass.GetInstance.Write(oException);
                    }
                }));
            }
            finally
            {
                // Runs on every path. It clears bTestDisable and re-enables the test button even
                // when the stop failed.
                bTestDisable = false;

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        btnTest.IsEnabled = true;
                    }
                    catch(Exception)
                    {
                    }
                }));
            }
        }

        /// <summary>
        /// Control if the button test is checked of not
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Event Argument</param>
        private void btnTest_Checked(object sender, RoutedEventArgs e)
        {
            // The button is disabled at once so a second click cannot queue another start.
            // StartTestDeviceTh re-enables it in its finally block.
            bTestDisable = true;
            btnTest.IsEnabled = false;
            this.Dispatcher.BeginInvoke(new Action(StartTestDevice));
        }

        /// <summary>
        /// Control if the button test is unchecked of not
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Event Argument</param>
        private void btnTest_Unchecked(object sender, RoutedEventArgs e)
        {
            // The stop goes to the window recorded in oFrmTestActif, which may be a different
            // window. When no test is recorded, nothing happens and the button stays enabled.
            if (oFrmTestActif != null)
            {
                bTestDisable = true;
                btnTest.IsEnabled = false;
                this.Dispatcher.BeginInvoke(new Action(oFrmTestActif.StopTestDevice));
            }
        }

        /// <summary>
        /// Control if the item is selected in the treeView
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Event Argument</param>
        private void treeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Clears the selection at once so tree items never stay selected. Clearing it raises
            // this event again with a null selection, which the check ends.
            if (treeView1.SelectedItem != null)
            {
                ((TreeViewItem)treeView1.SelectedItem).IsSelected = false; ;
            }
        }

        /// <summary>
        /// ApplyChanges runs on the thread that raised the event, and only the control updates are
        /// posted. For example, an eUnDefined configuration disables the switch, which disables
        /// location test, which disables test, even on a local server.
        /// </summary>
        private void DataManager_GlobalStatusChangedEvent(object sender, GlobalStatusChangedEventArgs e)
        {
            Platform.EConfiguration oValueConfig;

            if (m_oGlobalControl != null)
            {
                oValueConfig = m_oGlobalControl.ApplyChanges();

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // An eUnDefined configuration disables the switch. Any other configuration
                        // enables it.
                        if (m_oBtnSwitch.Enable != (oValueConfig == Platform.EConfiguration.eUnDefined ? false : true))
                        {
                            m_oBtnSwitch.Enable = (oValueConfig == Platform.EConfiguration.eUnDefined ? false : true);
                        }
                        // Location test needs an enabled switch and no propagated alarm. Test
                        // additionally needs no operation in flight and a local server.
                        m_oBtnLocationTest.IsEnabled = m_oBtnSwitch.Enable && !GetPlatform.PropagatedAlarmPresent(true);
                        btnTest.IsEnabled = !bTestDisable && m_oBtnLocationTest.IsEnabled && IsLocalAddress();
                    }
                    catch (Exception oException)
                    {
                        ErrorClass.GetInstance.Write(oException);
                    }
                }));
            }
        }

        /// <summary>
        /// Control if the switch img.
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Event Argument</param>
        private void m_oBtnSwitch_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on a disabled switch are ignored, so isSwitch keeps its value.
            if (m_oBtnSwitch.Enable)
            {
                Switch(!this.isSwitch);
            }
        }

        /// <summary>
        /// Control if the switch img.
        /// </summary>
        /// <param name="bValue">Switch state</param>
        private void Switch(bool bValue)
        {
            // The connection and details views do not receive the switch state.
            this.isSwitch = bValue;
            m_oOverview.Switch(isSwitch);
            m_oOverviewCalibration.Switch(isSwitch);
        }

        /// <summary>
        /// Control if the Help button img.
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Event Argument</param>
        private void m_oBtnHelp_Click(object sender, RoutedEventArgs e)
        {
            Help.Instance().Start();
        }

        /// <summary>
        /// Process network errors
        /// </summary>
        /// <param name="oMessage">Receive message</param>
        private void ProcessNetworkError(GetErrorMessage oMessage)
        {
            // Only LOST_CONNECTION marks the window disconnected. Any other status clears the
            // flag, and the calibration view is not updated.
            bool bDisconnect = (oMessage.Status == GetErrorMessage.StatusType.LOST_CONNECTION);

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    m_oGlobalControl.Disconnect = bDisconnect;
                    m_oOverview.Disconnect = bDisconnect;
                    m_oConnecticView.Disconnect = bDisconnect;
                    m_oDetailsView.Disconnect = bDisconnect;
                }
                catch (Exception oException)
                {
                    ErrorClass.GetInstance.Write(oException);
                }
            }));
        }

        private void m_oBtnLocationTest_Click(object sender, RoutedEventArgs e)
        {
            // Selecting the tab raises TabControl_SelectionChanged, which activates calibration
            // and unchecks the test button.
            m_oTabControl.SelectedItem = m_Calibration;
        }

        private void OverviewCalibration_StateChange(object sender, CalibrationView.State e)
        {
            // Returning to the overview removes the calibration tab from the selection, which
            // deactivates it and unsubscribes this handler.
            if (e == CalibrationView.State.End)
            {
                m_oTabControl.SelectedItem = m_Overview;
            }
        }

        private bool IsLocalAddress()
        {
            // The setting is read and parsed on every call. IPAddress.Parse throws when the
            // setting is missing or malformed, and this runs in the constructor, in the reset
            // click and inside the status callback's try block.
            return IpAddressHelper.IsLocalAddress(IPAddress.Parse(ConfigurationManager.AppSettings["ServerIpAddress"]));
        }
    }
}
