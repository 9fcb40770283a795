/*
 * Runs the settings window for motion playback devices. On load it starts the motion service
 * wrapper, reads the saved configuration through MotionConfig, lists the available devices in a
 * priority tree under a fixed "Defaults" entry, and then starts an update check. Selecting a node
 * copies that entry's stored settings into the sliders and combo boxes. Edits made in those
 * controls are written back to the shared MotionConfig, and OK or Apply then persist it. Tree
 * positions match the MotionConfig.PriorityDeviceConfigs indices one for one, so reset, test,
 * priority moves and edits all look up a config by the selected node's Index.
 */
using Dev.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using DevicePanelUI.Controls;
using DevicePanelUI.Updater;
using DevicePanelUI.Schema;

using DevicePanelUI.External;

namespace DevicePanelUI
{
    /// <summary>
    /// Main window; its controls are built in InitializeComponent, and the shared state lives in
    /// the config manager, the service wrapper, and the help and monitor paths.
    /// </summary>
    public class MainForm : Form
    {
        private const string     ERROR_MESSAGE_TITLE       = "Error";
        private const string     INFO_MESSAGE_TITLE        = "Information";

        /// <summary>
        /// Shown if the motion service fails to initialize; Refresh, Test and Reset are then
        /// disabled but the window still opens.
        /// </summary>
        private const string    ERROR_LOADING_SERVICE      = "Error loading device panel.\r\nSome options will not be available. Please reinstall application.";
        private const string    ERROR_LOADING_CONFIG       = "Error loading or parsing configuration.\r\nDefault motion configuration loaded.";
        private const string    ERROR_SAVING_CONFIG        = "Error saving configuration: {0}";
        private const string    ERROR_DISPLAYING_CONFIG    = "Error displaying configuration.";
        private const string    INFO_NO_CONFIG             = "No existing configuration found.\r\nDefault motion configuration loaded.";
        private const string    ERROR_RESET                = "Failed to reset motion device. Ensure you have selected TELNENO Coded Gaming Mode in Game Center before using this feature.";
        private const string    ERROR_TEST                 = "Unable to launch test sequence. Ensure you have selected TELNENO Coded Gaming Mode in Game Center before using this feature.";
        private const string    ERROR_CONNECT_TO_DEVICE    = "Failed to connect to device.";
        private const string    ERROR_DEVICE_IN_USE        = "Device is already in use. Ensure you have selected TELNENO Coded Gaming Mode in Game Center before using this feature.";
        private const string    ERROR_DEVICE_CAN_NOT_START = "Device can not start.";
        private const string    ERROR_DEVICE_NOT_FOUND     = "Device is not found."; 
        private const string    ERROR_HELP                 = "Cannot find help file, check installation.";
        private const string    ERROR_DIAG_NOTFOUND        = "Diagnostic tools not found. \r\nCheck your installation and re-install if needed.";

        /// <summary>
        /// Names of embedded manifest resources, loaded with GetManifestResourceStream in
        /// UpdateTestButtonPicture.
        /// </summary>
        private const string    PLAY_RESOURCE               = "DevicePanelUI.Pictures.play.png";
        private const string    PLAY_DISABLED_RESOURCE      = "DevicePanelUI.Pictures.play disabled.png";
        private const string    STOP_RESOURCE               = "DevicePanelUI.Pictures.stop.png";

        /// <summary>
        /// Resolved relative to the entry assembly's folder in MainForm_Load; the Help button is
        /// shown only if this file exists there.
        /// </summary>
        private const string    HELP_FILE                   = "Help\\TelroLor\\help.hta";

        /// <summary>
        /// Local-machine registry key holding the diagnostic monitor executable path; an empty
        /// result disables the Monitor button.
        /// </summary>
        private const string    MONITOR_REGPATH             = "SOFTWARE\\TELNENO\\System Monitor";
        private const string    MONITOR_REGVALUE            = "InstallPath";

        // APPCAST REG KEY
        private const string MOTIONCORE_APPCAST_REGPATH  = @"SOFTWARE\TELNENO\Motion Core";
        /// <summary>
        /// Value under the key above; the constructor passes it to OnLoadUpdater, or passes null
        /// when the read throws.
        /// </summary>
        private const string MOTIONCORE_APPCAST_REGVALUE = "AppCast";

        /// <summary>
        /// Positions in m_oImageList24, whose designer key order is Defaults24, Player24,
        /// Player24default; the tree's default image index 1 gives plain device nodes the Device
        /// image.
        /// </summary>
        enum EImageIndex
        {
            Defaults,
            Device,
            DeviceDefault,
        }

        /// <summary>
        /// Integer results of IMotionServiceWrapper.TestDevice, cast directly to this enum in
        /// StartTestDevice, so the numeric values must match what the wrapper returns.
        /// </summary>
        enum EMotionServiceTestErrorType
        {
            SUCCESS = 0,
            MOTION_SESSION_CAN_NOT_BE_CREATED = 1,
            DEVICE_CAN_NOT_BE_SELECTED = 2,
            STREAM_CAN_NOT_START = 3,
            SESSION_ALREADY_IN_USE = 4,
            DEVICE_NOT_FOUND = 5,
            NO_TEST_REQUIRED = 6,
            UNKNOWN_ERROR = -1
        }

        /// <summary>
        /// Single configuration model shared by every handler; its FileChanged event drives the
        /// Apply button's enabled state.
        /// </summary>
        private readonly    MotionConfig            m_oConfigManager;
        private readonly    IMotionServiceWrapper   m_oMotionServiceWrapper;
        private readonly    IOnDemandUpdater        m_oOnLoadUpdater;
        private             string                  m_sHelpFile;
        private             string                  m_sMonitorPath;

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        /// <summary>
        /// Win32 button message that shows (lParam 1) or hides (lParam 0) the elevation shield
        /// icon.
        /// </summary>
        private const uint BCM_SETSHIELD = 0x0000160C;

        /// <summary>
        /// Adds WS_EX_COMPOSITED, so Windows paints the form and all child controls
        /// double-buffered, bottom to top, which reduces flicker when many controls repaint
        /// together.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;  // WS_EX_COMPOSITED 
                return cp;
            }
        }

        /// <summary>
        /// Shows the shield on a button; FlatStyle.System is set first because the shield is drawn
        /// only by the system-rendered button, and reading Handle creates the window handle if it
        /// doesn't exist yet.
        /// </summary>
        public static void AddShieldToButton(Button oButton)
        {
            oButton.FlatStyle = FlatStyle.System;
            SendMessage(oButton.Handle, BCM_SETSHIELD, 0, 1);
        }

        /// <summary>
        /// Hides the shield by sending BCM_SETSHIELD with lParam 0.
        /// </summary>
        public static void RemoveShieldToButton(Button oButton)
        {
            oButton.FlatStyle = FlatStyle.System;
            SendMessage(oButton.Handle, BCM_SETSHIELD, 0, 0x0);
        }

        #region Form Initialization

        /// <summary>
        /// InitializeComponent must run before OnLoadUpdater is built, because it reads the form
        /// Icon that the designer code assigns.
        /// </summary>
        public MainForm()
        {
            this.DoubleBuffered = true;  // Avoid screen from flickering

            InitializeComponent();

            m_oConfigManager = new MotionConfig();
            // Subscribed before any load or save so every later change to the file state updates
            // the Apply button through OnFileChanged.
            m_oConfigManager.FileChanged += new MotionConfig.FileChangedEvent(OnFileChanged);

            m_sHelpFile = string.Empty;
            m_sMonitorPath = string.Empty;

            m_oMotionServiceWrapper = new MotionServiceWrapper64();
            string sAppCastPath = null;
            // A failed registry read is only logged; the updater is still created with a null
            // appcast path.
            try
            {
                sAppCastPath = MRegistry.GetLocalMachineRegistryValue(MOTIONCORE_APPCAST_REGPATH, MOTIONCORE_APPCAST_REGVALUE) as string;
            }
            catch (Exception ex)
            {
                MError.Process($"Can't read registry key {MOTIONCORE_APPCAST_REGPATH}\\{MOTIONCORE_APPCAST_REGVALUE}. {ex.Message}");
            }

            m_oOnLoadUpdater = new OnLoadUpdater(Icon, sAppCastPath);
        }

        /// <summary>
        /// Runs once at window load: version label, service start, help and monitor lookup, config
        /// load, device list, then the update check, in that order.
        /// </summary>
        private void MainForm_Load( object sender, EventArgs e )
        {
            // Get version number
            Version oVersion = Assembly.GetExecutingAssembly().GetName().Version;
            String sBuild    = "";
            if (oVersion.Build != 0)
            {
                sBuild = String.Format(".{0}", oVersion.Build);
            }
            m_oVersionLabel.Text = String.Format("Version: {0}.{1}{2} ({3})", oVersion.Major, oVersion.Minor, sBuild, oVersion.Revision);

            m_oRichLabelTitle.AppendText("CONTROL", System.Drawing.FontStyle.Bold);
            m_oRichLabelTitle.AppendText(" PANEL", System.Drawing.FontStyle.Regular);

            // Try to connect to motion service and detect availables devices
            try
            {
                // A false return and a thrown exception are handled the same way; the window keeps
                // loading with the service-dependent buttons disabled.
                if (!m_oMotionServiceWrapper.Initialize())
                {
                    MessageBox.Show(ERROR_LOADING_SERVICE, ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    m_oRefreshButton.Enabled = false;
                    m_oTestButton.Enabled = false;
                    m_oResetButton.Enabled = false;
                }
            }
            catch (Exception oException)
            {
                MError.Process(oException, ERROR_LOADING_SERVICE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_oRefreshButton.Enabled = false;
                m_oTestButton.Enabled = false;
                m_oResetButton.Enabled = false;
            }

            // Compute help file path base on executing assembly location
            string sFileLocation = Assembly.GetEntryAssembly().Location;
            if (sFileLocation != null)
            {
                m_sHelpFile = Path.GetDirectoryName(sFileLocation) + "\\" + HELP_FILE;
                if (File.Exists(m_sHelpFile))
                {
                    m_oHelpButton.Visible = true;
                }
            }

            // Retrieve monitor path
            object oConfigPath = MRegistry.GetLocalMachineRegistryValue(MONITOR_REGPATH, MONITOR_REGVALUE);
            // A non-string registry value becomes null through the "as" cast, which IsNullOrEmpty
            // treats like a missing one.
            m_sMonitorPath = (oConfigPath != null ? oConfigPath as string : string.Empty);
            m_oDiagButton.Enabled = !string.IsNullOrEmpty(m_sMonitorPath);
            
            // Update test button as default pictures is triangle
            UpdateTestButtonPicture();

            // Load configuration
            try
            {
                // A false result means either the file exists but could not be parsed (warning,
                // defaults kept in memory only) or there is no file yet (info message, defaults
                // written at once to XML and settings).
                if (!m_oConfigManager.LoadFromXml())
                {
                    if (m_oConfigManager.IsFileCreated())
                    {
                        MessageBox.Show(ERROR_LOADING_CONFIG, ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    // No config file
                    else
                    {
                        MessageBox.Show(INFO_NO_CONFIG, INFO_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);

                        // Save default configuration
                        try
                        {
                            m_oConfigManager.SaveToXml();
                            m_oConfigManager.SaveToSettings();
                        }
                        catch (Exception ex)
                        {
                            MError.Process(ex, String.Format(ERROR_SAVING_CONFIG, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (Exception oException)
            {
                MError.Process(oException, ERROR_LOADING_CONFIG, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Fill devices list : Default select first entry
            try
            {
                // Merges the devices the service reports now into the config list before the tree
                // is built, so FillDeviceList can rely on each entry's Available flag.
                m_oConfigManager.UpdateAvailableDevices(m_oMotionServiceWrapper.GetAvailableDevices());
                // A null selection makes FillDeviceList select the Defaults node, which fires
                // AfterSelect and loads the controls.
                FillDeviceList(null);
                // Disables Apply unless loading already changed the file, for example by saving
                // defaults.
                m_oApplyButton.Enabled = m_oConfigManager.FileChangedSinceLoad;
            }
            catch (Exception oException)
            {
                MError.Process(oException, ERROR_DISPLAYING_CONFIG, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Check For Update
            m_oOnLoadUpdater.CheckForUpdate();
        }

        #endregion

        #region Peripheral Handling

        /// <summary>
        /// Also the first place the BoundValueChanged handlers are attached, so the controls write
        /// to the config only after a node has been selected.
        /// </summary>
        private void m_oPriorityDeviceTree_AfterSelect( object sender, TreeViewEventArgs e )
        {
            // Change selected tree node color to make it visible when panel loses focus
            DeviceTreeAfterSelect(sender, e);

            // Setting SelectedNode to null (as ChangePriority does) still reaches here, so the
            // refill runs only when a node is actually selected.
            if (m_oPriorityDeviceTree.SelectedNode != null)
            {
                // Scope for try catch to display configuration parameters of selected device
                try
                {
                    // Stop testing anything
                    m_oTestButton.Checked = false;

                    // Also avoid firing events caused by changes
                    m_oDeviceVolumeSlider.BoundValueChanged -= OnValueChange;
                    // Without detaching, every value that FillSelectionSettings assigns would
                    // raise OnValueChange and write the control's values back into the config,
                    // marking the file as changed.
                    m_oDeviceBalanceSlider.BoundValueChanged -= OnValueChange;
                    m_oDeviceLatencySlider.BoundValueChanged -= OnValueChange;
                    m_oPlatformOptimizationCombo.BoundValueChanged -= OnValueChange;
                    m_oActuatorStrokeCombo.BoundValueChanged -= OnValueChange;
                    m_oDefaultModeCombo.BoundValueChanged -= OnModeValueChange;
                    m_oAxisRotationCombo.BoundValueChanged -= OnAxisRotationChange;

                    FillSelectionSettings();
                    UpdateListButtonStates();

                    // Reconnect
                    m_oDeviceVolumeSlider.BoundValueChanged += OnValueChange;
                    m_oDeviceBalanceSlider.BoundValueChanged += OnValueChange;
                    m_oDeviceLatencySlider.BoundValueChanged += OnValueChange;
                    m_oPlatformOptimizationCombo.BoundValueChanged += OnValueChange;
                    m_oActuatorStrokeCombo.BoundValueChanged += OnValueChange;
                    m_oDefaultModeCombo.BoundValueChanged += OnModeValueChange;
                    m_oAxisRotationCombo.BoundValueChanged += OnAxisRotationChange;
                }
                catch (Exception oException)
                {
                    MError.Process(oException, ERROR_DISPLAYING_CONFIG, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Writes the whole panel into the config entry of the selected node; any single control
        /// change rewrites all of that entry's fields.
        /// </summary>
        public void OnValueChange(Object sender, EventArgs e)
        {
            try
            {
                // Current Selection must be known
                if (m_oPriorityDeviceTree.SelectedNode != null)
                {
                    int nCurrentSelection = m_oPriorityDeviceTree.SelectedNode.Index;

                    // Update configuration from Panel, bound to sliders do not allow values that exceed min and max
                    if (nCurrentSelection == 0)
                    {
                        // Index 0 is the Defaults entry; it alone takes Default Mode and Axis
                        // Rotation and has no override flags.
                        m_oConfigManager.UpdateDefault((float)m_oDeviceVolumeSlider.Value, (float)m_oDeviceBalanceSlider.Value,
                                                       (int)m_oDeviceLatencySlider.Value, ConvertToPlatformOptimization((PlatformOptimizationComboIndex)m_oPlatformOptimizationCombo.Value), 
                                                       ConvertActuatorStoke(m_oActuatorStrokeCombo.Value), m_oDefaultModeCombo.Value, ConvertAxisRotation(m_oAxisRotationCombo.Value));
                    }
                    else
                    {
                        // The flag passed with each value is the inverse of the override checkbox,
                        // the reverse of FillSelectionSettings, which sets CheckBoxValue to the
                        // negated Default* flag; an unchecked box therefore stores "use default"
                        // as true.
                        m_oConfigManager.UpdateConfiguredDevice(nCurrentSelection,
                            new DeviceSetting<float>((float)m_oDeviceVolumeSlider.Value, !m_oDeviceVolumeSlider.CheckBoxValue),
                            new DeviceSetting<float>((float)m_oDeviceBalanceSlider.Value, !m_oDeviceBalanceSlider.CheckBoxValue),
                            new DeviceSetting<int>((int)m_oDeviceLatencySlider.Value, !m_oDeviceLatencySlider.CheckBoxValue),
                            new DeviceSetting<string>(ConvertToPlatformOptimization((PlatformOptimizationComboIndex)m_oPlatformOptimizationCombo.Value), !m_oPlatformOptimizationCombo.CheckBoxValue),
                            new DeviceSetting<int>(ConvertActuatorStoke(m_oActuatorStrokeCombo.Value), !m_oActuatorStrokeCombo.CheckBoxValue));
                    }
                }
            }
            catch(Exception oException)
            {
                MError.Process(oException, ERROR_DISPLAYING_CONFIG, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Mode changes need no extra step beyond the common write-back.
        /// </summary>
        public void OnModeValueChange(Object sender, EventArgs e)
        {
            OnValueChange(sender, e);
        }

        /// <summary>
        /// After the write-back, puts the shield icon on Apply and OK; it stays until OK, Cancel or
        /// Apply clears it.
        /// </summary>
        public void OnAxisRotationChange(Object sender, EventArgs e)
        {
            OnValueChange(sender, e);
            AddShieldToButton(this.m_oApplyButton);
            AddShieldToButton(this.m_oOkButton);
        }

        /// <summary>
        /// Saves and then closes even when saving throws; the error is reported first.
        /// </summary>
        private void m_oOkButton_Click( object sender, EventArgs e )
        {
            try
            {
                m_oConfigManager.SaveToXml();
                m_oConfigManager.SaveToSettings();
            }
            catch (Exception exp)
            {
                MError.Process(exp, String.Format(ERROR_SAVING_CONFIG, exp.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            RemoveShieldToButton(this.m_oApplyButton);
            RemoveShieldToButton(this.m_oOkButton);
            Close();
        }

        /// <summary>
        /// Closes without saving; in-memory edits are discarded with the form.
        /// </summary>
        private void m_oCancelButton_Click( object sender, EventArgs e )
        {
            RemoveShieldToButton(this.m_oApplyButton);
            RemoveShieldToButton(this.m_oOkButton);
            Close();
        }

        /// <summary>
        /// Same save as OK but keeps the window open; the Apply button itself is re-enabled or
        /// disabled through the FileChanged event.
        /// </summary>
        private void m_oApplyButton_Click( object sender, EventArgs e )
        {
            try
            {
                m_oConfigManager.SaveToXml();
                m_oConfigManager.SaveToSettings();
            }
            catch (Exception exp)
            {
                MError.Process(exp, String.Format(ERROR_SAVING_CONFIG, exp.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            RemoveShieldToButton(this.m_oApplyButton);
            RemoveShieldToButton(this.m_oOkButton);
        }

        /// <summary>
        /// Moves the selected device one place up; UpdateListButtonStates disables this for
        /// Defaults and the first device.
        /// </summary>
        private void m_oIncreasePriorityButton_Click( object sender, EventArgs e )
        {
            try
            {
                ChangePriority(true);
            }
            catch (Exception oException)
            {
                MError.Process(oException, ERROR_DISPLAYING_CONFIG, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void m_oDecreasePriorityButton_Click( object sender, EventArgs e )
        {
            try
            {
                ChangePriority(false);
            }
            catch (Exception oException)
            {
                MError.Process(oException, ERROR_DISPLAYING_CONFIG, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// BeginInvoke posts the start or stop to the message queue, so this handler returns first
        /// and the picture updates right away.
        /// </summary>
        private void m_oTestButton_CheckedChanged( object sender, EventArgs e )
        {
            if (m_oTestButton.Checked)
            {
                BeginInvoke(new Action(StartTestDevice)); // Async
            }
            else
            {
                BeginInvoke(new Action(StopTestDevice)); // Async
            }
            UpdateTestButtonPicture();
        }

        /// <summary>
        /// Index 0 passes a null name to reset every device; any other index resets the device
        /// whose config sits at that index.
        /// </summary>
        private void m_oResetButton_Click( object sender, EventArgs e )
        {
            // Attempt to start playing
            try
            {
                // Cancel any ongoing tests
                m_oTestButton.Checked = false;

                if (m_oPriorityDeviceTree.SelectedNode != null)
                {
                    // If a reset is needed for _all_ devices, pass a null string
                    string sDeviceName = null;
                    if (m_oPriorityDeviceTree.SelectedNode.Index > 0)
                    {
                        sDeviceName = m_oConfigManager.PriorityDeviceConfigs[m_oPriorityDeviceTree.SelectedNode.Index].Name;
                    }
                    if (!m_oMotionServiceWrapper.DoDeviceReset(sDeviceName))
                    {
                        MessageBox.Show(ERROR_RESET, ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception oException)
            {
                MError.Process(oException, ERROR_RESET, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs from the message queue after the button was checked; on any failure it unchecks the
        /// button, which queues StopTestDevice.
        /// </summary>
        private void StartTestDevice()
        {
            // Attempt to start playing
            try
            {
                if (m_oPriorityDeviceTree.SelectedNode != null)
                {
                    string sDeviceName = null;
                    // Index 0 (Defaults) tests with a null device name.
                    if (m_oPriorityDeviceTree.SelectedNode.Index != 0)
                    {
                        sDeviceName = m_oConfigManager.PriorityDeviceConfigs[m_oPriorityDeviceTree.SelectedNode.Index].Name;
                    }

                    EMotionServiceTestErrorType eError = (EMotionServiceTestErrorType)m_oMotionServiceWrapper.TestDevice(sDeviceName);

                    string sErrorMessage = null;
                    // Session-creation and device-selection failures share one message. Codes with
                    // no case of their own, including NO_TEST_REQUIRED, UNKNOWN_ERROR and any
                    // unlisted number, get ERROR_TEST.
                    switch (eError)
                    {
                        case EMotionServiceTestErrorType.MOTION_SESSION_CAN_NOT_BE_CREATED:
                        case EMotionServiceTestErrorType.DEVICE_CAN_NOT_BE_SELECTED:
                            sErrorMessage = ERROR_CONNECT_TO_DEVICE;
                            break;
                        case EMotionServiceTestErrorType.STREAM_CAN_NOT_START:
                            sErrorMessage = ERROR_DEVICE_CAN_NOT_START;
                            break;
                        case EMotionServiceTestErrorType.SESSION_ALREADY_IN_USE:
                            sErrorMessage = ERROR_DEVICE_IN_USE;
                            break;
                        case EMotionServiceTestErrorType.DEVICE_NOT_FOUND:
                            sErrorMessage = ERROR_DEVICE_NOT_FOUND;
                            break;
                        case EMotionServiceTestErrorType.SUCCESS:
                            break;
                        default:
                            sErrorMessage = ERROR_TEST;
                            break;
                    }
                    if (!String.IsNullOrEmpty(sErrorMessage))
                    {
                        MessageBox.Show(sErrorMessage, ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        m_oTestButton.Checked = false;
                    }
                }
            }
            catch (Exception oException)
            {
                MError.Process(oException, ERROR_TEST, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_oTestButton.Checked = false;
            }
        }

        /// <summary>
        /// Always re-enables the Test button in finally, even if EndTestDevice throws.
        /// </summary>
        private void StopTestDevice()
        {
            try
            {
                // Disable test button to avoid spam clicks while waiting end test
                m_oTestButton.Enabled = false;

                m_oMotionServiceWrapper.EndTestDevice();
            }
            catch (Exception oException)
            {
                MError.Process(oException, ERROR_TEST, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                m_oTestButton.Enabled = true;
            }
        }

        #endregion

        #region IO Handling

        /// <summary>
        /// Raised by MotionConfig whenever its file state changes.
        /// </summary>
        private void OnFileChanged()
        {
            // Configuration file changed, change state of Apply button
            m_oApplyButton.Enabled = m_oConfigManager.FileChangedSinceLoad;
        }

        /// <summary>
        /// Rebuilds the tree from the reloaded file plus a fresh device scan while trying to keep
        /// the same node selected.
        /// </summary>
        private void m_oRefreshButton_Click( object sender, EventArgs e )
        {
            try
            {
                // Cancel any ongoing tests
                m_oTestButton.Checked = false;

                // Load file again and refreh combo boxes
                m_oConfigManager.LoadFromXml();
                // The LoadFromXml result is ignored here, so a failed reload keeps whatever the
                // config holds in memory.
                m_oConfigManager.UpdateAvailableDevices(m_oMotionServiceWrapper.GetAvailableDevices());

                // Get previous selection
                string sSelection = null;
                if (m_oPriorityDeviceTree.SelectedNode != null)
                {
                    // Selection is remembered by node text, not index, because the rebuilt list
                    // may order or filter devices differently.
                    sSelection = m_oPriorityDeviceTree.SelectedNode.Text;
                }

                // Make sure to select previous selection after refresh 
                FillDeviceList(sSelection);
            }
            catch (Exception oException)
            {
                MError.Process(oException, ERROR_DISPLAYING_CONFIG, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// UseShellExecute lets the help file open through the program associated with its
        /// extension.
        /// </summary>
        private void m_oHelpButton_Click( object sender, EventArgs e )
        {
            try
            {
                // Start help process
                Process oProcess = new Process();
                oProcess.StartInfo.FileName = m_sHelpFile;
                oProcess.StartInfo.UseShellExecute = true;
                if (File.Exists(m_sHelpFile))
                {
                    oProcess.Start();
                }
                else
                {
                    MessageBox.Show(ERROR_HELP, ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception oException)
            {
                MError.Process(oException);
            }
        }

        /// <summary>
        /// Does nothing unless a tree node is selected; the path is checked for existence on every
        /// click, since the file may have been removed after load.
        /// </summary>
        private void m_oDiagButton_Click( object sender, EventArgs e )
        {
            try
            {
                if (m_oPriorityDeviceTree.SelectedNode != null)
                {
                    // Start diagnostic process
                    Process oProcess = new Process();
                    oProcess.StartInfo.FileName = m_sMonitorPath;
                    if (File.Exists(m_sMonitorPath))
                    {
                        oProcess.Start();
                    }
                    else
                    {
                        MessageBox.Show(ERROR_DIAG_NOTFOUND, ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception oException)
            {
                MError.Process(oException);
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Rebuilds the tree: Defaults at index 0, then config entries 1..n in order, so each
        /// node's Index stays equal to its config index.
        /// </summary>
        private void FillDeviceList(string sSelection)
        {
            // Clear the tree
            m_oPriorityDeviceTree.Nodes.Clear();

            // Defaults must exist and objects need to be added after the defaults have been set
            TreeNode oDefaultNode = m_oPriorityDeviceTree.Nodes.Add("Defaults");
            oDefaultNode.ImageIndex = Convert.ToInt32(EImageIndex.Defaults);
            oDefaultNode.SelectedImageIndex = Convert.ToInt32(EImageIndex.Defaults);
            // The loop stops at the first unavailable entry. With configs [Defaults, A available,
            // B available, C unavailable, D available], the tree shows Defaults, A, B and never D,
            // which assumes available devices come first.
            for (int i = 1; i < m_oConfigManager.PriorityDeviceConfigs.Count; i++)
            {
                if (!m_oConfigManager.PriorityDeviceConfigs[i].Available)
                {
                    break;
                }
                else
                {
                    m_oPriorityDeviceTree.Nodes.Add(m_oConfigManager.PriorityDeviceConfigs[i].Name);
                }
            }

            // Update devices images
            if (m_oPriorityDeviceTree.Nodes.Count > 1)
            {
                m_oPriorityDeviceTree.Nodes[1].ImageIndex = Convert.ToInt32(EImageIndex.DeviceDefault);
                m_oPriorityDeviceTree.Nodes[1].SelectedImageIndex = Convert.ToInt32(EImageIndex.DeviceDefault);
            }

            // Select Default if there is no selection for the moment
            if (sSelection == null)
            {
                m_oPriorityDeviceTree.SelectedNode = m_oPriorityDeviceTree.Nodes[0];
            }
            else
            {
                // Re-Select...
                foreach (TreeNode oNode in m_oPriorityDeviceTree.Nodes)
                {
                    if (oNode.Text.CompareTo(sSelection) == 0)
                    {
                        m_oPriorityDeviceTree.SelectedNode = oNode;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Up is enabled for index above 1 and Down for 1 ≤ index &lt; last. With Defaults plus
        /// three devices, index 1 allows Down only, index 3 allows Up only, and index 0 allows
        /// neither, so Defaults always stays first.
        /// </summary>
        private void UpdateListButtonStates()
        {
            if (m_oPriorityDeviceTree.SelectedNode != null)
            {
                int nSelection = m_oPriorityDeviceTree.SelectedNode.Index;
                m_oIncreasePriorityButton.Enabled = (nSelection > 1);
                m_oDecreasePriorityButton.Enabled = (nSelection >= 1) && (nSelection < m_oPriorityDeviceTree.Nodes.Count - 1);

                EMotionDeviceType? eType = m_oConfigManager.PriorityDeviceConfigs[m_oPriorityDeviceTree.SelectedNode.Index].DeviceType;
                m_oDiagButton.Enabled = !string.IsNullOrEmpty(m_sMonitorPath);
            }
            else
            {
                m_oIncreasePriorityButton.Enabled = false;
                m_oDecreasePriorityButton.Enabled = false;
                m_oTestButton.Enabled = false;
            }
        }

        /// <summary>
        /// Called after a reorder so whichever device now sits at index 1 shows the DeviceDefault
        /// image and every later device shows Device.
        /// </summary>
        private void UpdateDeviceIcons()
        {
            // Update devices images
            if (m_oPriorityDeviceTree.Nodes.Count > 1)
            {
                m_oPriorityDeviceTree.Nodes[1].ImageIndex = Convert.ToInt32(EImageIndex.DeviceDefault);
                m_oPriorityDeviceTree.Nodes[1].SelectedImageIndex = Convert.ToInt32(EImageIndex.DeviceDefault);
            }
            for (int i = 2; i < m_oPriorityDeviceTree.Nodes.Count; i++)
            {
                m_oPriorityDeviceTree.Nodes[i].ImageIndex = Convert.ToInt32(EImageIndex.Device);
                m_oPriorityDeviceTree.Nodes[i].SelectedImageIndex = Convert.ToInt32(EImageIndex.Device);
            }
        }

        /// <summary>
        /// The override checkboxes and the "Override Default Settings" label apply only to
        /// individual devices, so they are hidden while Defaults is being edited.
        /// </summary>
        private void SetSettingsFormatDisplay(bool bDefaultsSelected)
        {
            // Hide overwritten default message and arrow if we are editing defaults
            m_oDefaultLabel.Visible = !bDefaultsSelected;
            m_oArrowPictureBox.Visible = !bDefaultsSelected;

            // Make sure all checkbox that do not apply to default settings are hidden
            m_oDeviceVolumeSlider.CheckBoxVisibility = !bDefaultsSelected;
            m_oDeviceBalanceSlider.CheckBoxVisibility = !bDefaultsSelected;
            m_oDeviceLatencySlider.CheckBoxVisibility = !bDefaultsSelected;
            m_oPlatformOptimizationCombo.CheckBoxVisibility = !bDefaultsSelected;
            m_oActuatorStrokeCombo.CheckBoxVisibility = !bDefaultsSelected;
        }

        /// <summary>
        /// Assumes SelectedNode is non-null; the AfterSelect caller checks this first.
        /// </summary>
        private void FillSelectionSettings()
        {
            // We need to know which one is selected
            int nSelection = m_oPriorityDeviceTree.SelectedNode.Index;
            SetSettingsFormatDisplay(nSelection == 0);

            // Hide actuator stroke combo box for WASAPI devices
            m_oActuatorStrokeCombo.Visible = m_oConfigManager.PriorityDeviceConfigs[m_oPriorityDeviceTree.SelectedNode.Index].DeviceType != External.EMotionDeviceType.Wasapi;

            // Hide Default Mode combobox unless it is the default node
            m_oDefaultModeCombo.Visible = m_oPriorityDeviceTree.SelectedNode.Index == 0;
            m_oAxisRotationCombo.Visible = m_oPriorityDeviceTree.SelectedNode.Index == 0;

            IReadOnlyDeviceConfig oDevice = m_oConfigManager.PriorityDeviceConfigs[nSelection];

            // Update values, volume is up to 100 but stored between 0-1 in config
            m_oDeviceVolumeSlider.Value = Convert.ToDecimal(oDevice.MainLevel);
            m_oDeviceBalanceSlider.Value = Convert.ToDecimal(oDevice.Spectrum);
            m_oDeviceLatencySlider.Value = oDevice.BufferLatencyMs;
            m_oPlatformOptimizationCombo.Value = (int)ConvertToPlatformOptimizationCombo(oDevice.PlatformOptimization);
            m_oActuatorStrokeCombo.Value = ConvertActuatorStokeCombo(oDevice.ActuatorStroke);
            m_oDefaultModeCombo.Value = (int)oDevice.DefaultMode;
            m_oAxisRotationCombo.Value = ConvertAxisRotationCombo(oDevice.AxisRotation);

            // Set up reset button according to use defaults
            if (nSelection == 0)
            {
                // Default settings do not have individual check boxes, simply select sliders
                m_oDeviceVolumeSlider.ValueDefault = Convert.ToDecimal(1f);
                m_oDeviceBalanceSlider.ValueDefault = Convert.ToDecimal(0f);
                m_oDeviceLatencySlider.ValueDefault = 0;
                m_oPlatformOptimizationCombo.ValueDefault = (int)ConvertToPlatformOptimizationCombo("");
                m_oActuatorStrokeCombo.ValueDefault = ConvertActuatorStokeCombo(0);
                m_oDefaultModeCombo.ValueDefault = 0;
                m_oAxisRotationCombo.ValueDefault = ConvertAxisRotationCombo(0);
            }
            else
            {
                // Non default settings have checkboxes and a default value to fallback on
                m_oDeviceVolumeSlider.CheckBoxValue = !oDevice.DefaultMainLevel;
                m_oDeviceBalanceSlider.CheckBoxValue = !oDevice.DefaultSpectrum;
                m_oDeviceLatencySlider.CheckBoxValue = !oDevice.DefaultBufferLatencyMs;
                m_oPlatformOptimizationCombo.CheckBoxValue = !oDevice.DefaultPlatformOptimization;
                m_oActuatorStrokeCombo.CheckBoxValue = !oDevice.DefaultActuatorStroke;

                // For a device, each control's fallback value comes from the Defaults entry, so
                // un-overriding a setting shows what the device will inherit.
                IReadOnlyDeviceConfig oDefaultDevice = m_oConfigManager.PriorityDeviceConfigs[0];
                m_oDeviceVolumeSlider.ValueDefault = Convert.ToDecimal(oDefaultDevice.MainLevel);
                m_oDeviceBalanceSlider.ValueDefault = Convert.ToDecimal(oDefaultDevice.Spectrum);
                m_oDeviceLatencySlider.ValueDefault = oDefaultDevice.BufferLatencyMs;
                m_oPlatformOptimizationCombo.ValueDefault = (int)ConvertToPlatformOptimizationCombo(oDefaultDevice.PlatformOptimization);
                m_oActuatorStrokeCombo.ValueDefault = ConvertActuatorStokeCombo(oDefaultDevice.ActuatorStroke);
            }
        }

        /// <summary>
        /// The config reorders first, and the tree follows only if that succeeds, which keeps tree
        /// indices aligned with config indices.
        /// </summary>
        private void ChangePriority( bool bIncrease )
        {
            // Try to change device priority
            if (m_oPriorityDeviceTree.SelectedNode != null && m_oConfigManager.ChangePriority(m_oPriorityDeviceTree.SelectedNode.Index, bIncrease))
            {
                // We need the reference with the proper index : moved up
                TreeNode oSelectedNode = m_oPriorityDeviceTree.SelectedNode;
                // Computed before removal, because a removed node's Index no longer refers to its
                // old place. For example, increasing node 2 gives position 1.
                int nNewPosition = (bIncrease ? oSelectedNode.Index - 1 : oSelectedNode.Index + 1);

                // Changing index is not possible with this control (as documented in MSDN) - So We remove and insert again to mimick
                m_oPriorityDeviceTree.SelectedNode = null;
                m_oPriorityDeviceTree.Nodes.Remove(oSelectedNode);
                m_oPriorityDeviceTree.Nodes.Insert(nNewPosition, oSelectedNode);
                m_oPriorityDeviceTree.SelectedNode = oSelectedNode;

                // Update icons
                UpdateDeviceIcons();
            }
        }

        /// <summary>
        /// Checked shows the stop image; otherwise an enabled button shows play and a disabled one
        /// shows the disabled play image.
        /// </summary>
        private void UpdateTestButtonPicture()
        {
            // Assume if defaults is selected, then no devices is selected and we cannot test anything
            Stream oImageStream = (m_oTestButton.Checked ? Assembly.GetExecutingAssembly().GetManifestResourceStream(STOP_RESOURCE) : 
                                     (m_oTestButton.Enabled ? Assembly.GetExecutingAssembly().GetManifestResourceStream(PLAY_RESOURCE) : 
                                                              Assembly.GetExecutingAssembly().GetManifestResourceStream(PLAY_DISABLED_RESOURCE)));
            // A missing resource yields a null stream, and the current image is kept.
            if (oImageStream != null)
            {
                m_oTestButton.BackgroundImage = Image.FromStream(oImageStream);
            }
        }

        /// <summary>
        /// Values are also combo item positions; the order must match the six Items added to
        /// m_oPlatformOptimizationCombo in InitializeComponent.
        /// </summary>
        enum PlatformOptimizationComboIndex
        {
            AutomaticDetection = 0,
            Standard,
            Front2Actuators,
            Front2ActuatorsDirect,
            Rear2Actuators,
            Front1Actuator,
        }

        /// <summary>
        /// Maps each combo index to the exact string stored in the configuration;
        /// AutomaticDetection is stored as an empty string.
        /// </summary>
        private static readonly Dictionary<PlatformOptimizationComboIndex, string> PLATFORM_OPTIMIZATION_COMBO_VALUES = new Dictionary<PlatformOptimizationComboIndex, string>()
        {
            { PlatformOptimizationComboIndex.AutomaticDetection,      "" },
            { PlatformOptimizationComboIndex.Standard,                "{\"version\":1,\"platforms\":[{\"id\":0,\"actuators\":[{\"number\":0,\"assignation\":7,\"position\":0},{\"number\":1,\"assignation\":7,\"position\":2},{\"number\":2,\"assignation\":7,\"position\":3},{\"number\":3,\"assignation\":7,\"position\":5}]}]}" },
            { PlatformOptimizationComboIndex.Front2Actuators,         "{\"version\":1,\"platforms\":[{\"id\":0,\"actuators\":[{\"number\":0,\"assignation\":3,\"position\":10},{\"number\":1,\"assignation\":3,\"position\":12}]}]}" },
            { PlatformOptimizationComboIndex.Front2ActuatorsDirect,   "{\"version\":1,\"platforms\":[{\"id\":0,\"actuators\":[{\"number\":0,\"assignation\":3,\"position\":0},{\"number\":1,\"assignation\":3,\"position\":2}]}]}" },
            { PlatformOptimizationComboIndex.Rear2Actuators,          "{\"version\":1,\"platforms\":[{\"id\":0,\"actuators\":[{\"number\":0,\"assignation\":3,\"position\":3},{\"number\":1,\"assignation\":3,\"position\":5}]}]}" },
            { PlatformOptimizationComboIndex.Front1Actuator,          "{\"version\":1,\"platforms\":[{\"id\":0,\"actuators\":[{\"number\":0,\"assignation\":2,\"position\":11}]}]}" },
        };

        /// <summary>
        /// Reverse lookup by exact string equality. A string matching no entry falls through
        /// FirstOrDefault to the enum default, AutomaticDetection, so "" and any unknown text both
        /// show "Automatic detection".
        /// </summary>
        private static PlatformOptimizationComboIndex ConvertToPlatformOptimizationCombo( string sPlatformOptimization )
        {
            return PLATFORM_OPTIMIZATION_COMBO_VALUES.Where(oOptimization => oOptimization.Value == sPlatformOptimization).Select(oOptimization => oOptimization.Key).FirstOrDefault();
        }

        /// <summary>
        /// Forward lookup used when writing the panel back into the config.
        /// </summary>
        private static string ConvertToPlatformOptimization( PlatformOptimizationComboIndex nIndex )
        {
            string sOptimization = "";
            PLATFORM_OPTIMIZATION_COMBO_VALUES.TryGetValue(nIndex, out sOptimization);
            return sOptimization;
        }

        // Actuator Stroke conversion
        private static int ConvertActuatorStokeCombo(int nActuatorStroke)
        {
            // Stored stroke value to combo position: the three known values map to items 1–3, and
            // anything else, including 0, maps to item 0, "Automatic detection".
            switch (nActuatorStroke)
            {
                case 94076:
                    return 1;
                case 208076:
                    return 2;
                case 416153:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Inverse of ConvertActuatorStokeCombo: combo 2 gives 208076, which converts back to 2;
        /// position 0 or an out-of-range one stores 0.
        /// </summary>
        private static int ConvertActuatorStoke(int nActuatorStrokeCombo)
        {
            switch (nActuatorStrokeCombo)
            {
                case 1:
                    return 94076;
                case 2:
                    return 208076;
                case 3:
                    return 416153;
                default:
                    return 0;
            }
        }

        // Axis Rotation conversion
        private static int ConvertAxisRotationCombo(int nAxisRotation)
        {
            // Stored rotation to combo position. The orders differ: stored 2 shows "90 Degrees
            // Left" (1), stored 3 shows "90 Degrees Right" (2), stored 1 shows "180 Degrees" (3);
            // unknown values show None.
            switch (nAxisRotation)
            {
                case 0:
                    return 0;
                case 2:
                    return 1;
                case 3:
                    return 2;
                case 1:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Exact inverse of ConvertAxisRotationCombo (combo 1→2, 2→3, 3→1); both switches must
        /// change together or a value will not round-trip.
        /// </summary>
        private static int ConvertAxisRotation(int nAxisRotation)
        {
            switch (nAxisRotation)
            {
                case 0:
                    return 0;
                case 1:
                    return 2;
                case 2:
                    return 3;
                case 3:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Restores normal colors on the node losing selection before the tree moves it, so only
        /// one node looks highlighted.
        /// </summary>
        private void DeviceTreeBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            TreeView oTreeView = sender as TreeView;
            if (oTreeView.SelectedNode != null)
            {
                oTreeView.SelectedNode.BackColor = SystemColors.ControlLightLight;
                oTreeView.SelectedNode.ForeColor = SystemColors.ControlText;
            }
        }

        /// <summary>
        /// Colors are set by hand so the highlight stays visible when the tree loses focus.
        /// </summary>
        private static void DeviceTreeAfterSelect( object sender, TreeViewEventArgs e )
        {
            // Change background color to indicate selection
            e.Node.BackColor = SystemColors.Highlight;
            e.Node.ForeColor = SystemColors.HighlightText;
        }
        
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Owns the image list and tooltip, which are constructed with it, and disposes them in
        /// Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button m_oOkButton;
        private System.Windows.Forms.Button m_oCancelButton;
        private System.Windows.Forms.Button m_oApplyButton;
        private DevicePanelUI.Controls.ToolTipWrapper m_oToolTip;
        private System.Windows.Forms.Label m_oVersionLabel;
        private System.Windows.Forms.Label m_oCopyrightLabel;
        private System.Windows.Forms.Panel m_oMainPanel;
        private System.Windows.Forms.ImageList m_oImageList24;
        private System.Windows.Forms.TabControl m_oControllerTab;
        private System.Windows.Forms.TabPage m_oPlaybackTab;
        private System.Windows.Forms.TreeView m_oPriorityDeviceTree;
        private System.Windows.Forms.Label m_oConfigurationSettingsLabel;
        private System.Windows.Forms.Panel m_oSettingsPanel;
        /// <summary>
        /// Volume, balance and latency sliders; their BoundValueChanged events are connected in the
        /// tree's AfterSelect handler, not in InitializeComponent.
        /// </summary>
        private DevicePanelUI.Controls.SliderArea m_oDeviceVolumeSlider;
        private DevicePanelUI.Controls.SliderArea m_oDeviceBalanceSlider;
        private DevicePanelUI.Controls.SliderArea m_oDeviceLatencySlider;
        private System.Windows.Forms.PictureBox m_oArrowPictureBox;
        private DevicePanelUI.Controls.ComboArea m_oPlatformOptimizationCombo;
        private System.Windows.Forms.Label m_oDefaultLabel;
        private System.Windows.Forms.Button m_oResetButton;
        /// <summary>
        /// A CheckBox drawn as a button; its Checked state is the running/stopped state of a device
        /// test.
        /// </summary>
        private System.Windows.Forms.CheckBox m_oTestButton;
        private System.Windows.Forms.Button m_oRefreshButton;
        private System.Windows.Forms.Button m_oIncreasePriorityButton;
        private System.Windows.Forms.Button m_oDecreasePriorityButton;
        private System.Windows.Forms.Label m_oDevicePriorityListLabel;
        private System.Windows.Forms.Button m_oDiagButton;
        private DevicePanelUI.Controls.ComboArea m_oActuatorStrokeCombo;
        private DevicePanelUI.Controls.ComboArea m_oDefaultModeCombo;
        private System.Windows.Forms.Button m_oHelpButton;
        private System.Windows.Forms.PictureBox pictureBox1;
        private telneno.RichTextLabel m_oRichLabelTitle;
        private DevicePanelUI.Controls.ComboArea m_oAxisRotationCombo;

        /// <summary>
        /// Disposes the designer component container before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout code: builds every control, fills the combo item lists whose positions
        /// the conversion helpers rely on, and wires the click, tree selection, test toggle and
        /// Load handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.m_oOkButton = new System.Windows.Forms.Button();
            this.m_oCancelButton = new System.Windows.Forms.Button();
            this.m_oApplyButton = new System.Windows.Forms.Button();
            this.m_oVersionLabel = new System.Windows.Forms.Label();
            this.m_oCopyrightLabel = new System.Windows.Forms.Label();
            this.m_oImageList24 = new System.Windows.Forms.ImageList(this.components);
            this.m_oMainPanel = new System.Windows.Forms.Panel();
            this.m_oRichLabelTitle = new telneno.RichTextLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.m_oHelpButton = new System.Windows.Forms.Button();
            this.m_oControllerTab = new System.Windows.Forms.TabControl();
            this.m_oPlaybackTab = new System.Windows.Forms.TabPage();
            this.m_oDiagButton = new System.Windows.Forms.Button();
            this.m_oPriorityDeviceTree = new System.Windows.Forms.TreeView();
            this.m_oConfigurationSettingsLabel = new System.Windows.Forms.Label();
            this.m_oSettingsPanel = new System.Windows.Forms.Panel();
            this.m_oAxisRotationCombo = new DevicePanelUI.Controls.ComboArea();
            this.m_oDefaultModeCombo = new DevicePanelUI.Controls.ComboArea();
            this.m_oActuatorStrokeCombo = new DevicePanelUI.Controls.ComboArea();
            this.m_oDeviceVolumeSlider = new DevicePanelUI.Controls.SliderArea();
            this.m_oDeviceBalanceSlider = new DevicePanelUI.Controls.SliderArea();
            this.m_oDeviceLatencySlider = new DevicePanelUI.Controls.SliderArea();
            this.m_oArrowPictureBox = new System.Windows.Forms.PictureBox();
            this.m_oPlatformOptimizationCombo = new DevicePanelUI.Controls.ComboArea();
            this.m_oDefaultLabel = new System.Windows.Forms.Label();
            this.m_oResetButton = new System.Windows.Forms.Button();
            this.m_oTestButton = new System.Windows.Forms.CheckBox();
            this.m_oRefreshButton = new System.Windows.Forms.Button();
            this.m_oIncreasePriorityButton = new System.Windows.Forms.Button();
            this.m_oDecreasePriorityButton = new System.Windows.Forms.Button();
            this.m_oDevicePriorityListLabel = new System.Windows.Forms.Label();
            this.m_oToolTip = new DevicePanelUI.Controls.ToolTipWrapper(this.components);
            this.m_oMainPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.m_oControllerTab.SuspendLayout();
            this.m_oPlaybackTab.SuspendLayout();
            this.m_oSettingsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_oArrowPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_oOkButton
            // 
            this.m_oOkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_oOkButton.Location = new System.Drawing.Point(545, 408);
            this.m_oOkButton.Margin = new System.Windows.Forms.Padding(0);
            this.m_oOkButton.Name = "m_oOkButton";
            this.m_oOkButton.Size = new System.Drawing.Size(75, 23);
            this.m_oOkButton.TabIndex = 17;
            this.m_oOkButton.Text = "OK";
            this.m_oOkButton.UseVisualStyleBackColor = true;
            this.m_oOkButton.Click += new System.EventHandler(this.m_oOkButton_Click);
            // 
            // m_oCancelButton
            // 
            this.m_oCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_oCancelButton.Location = new System.Drawing.Point(626, 408);
            this.m_oCancelButton.Margin = new System.Windows.Forms.Padding(0);
            this.m_oCancelButton.Name = "m_oCancelButton";
            this.m_oCancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_oCancelButton.TabIndex = 18;
            this.m_oCancelButton.Text = "Cancel";
            this.m_oCancelButton.UseVisualStyleBackColor = true;
            this.m_oCancelButton.Click += new System.EventHandler(this.m_oCancelButton_Click);
            // 
            // m_oApplyButton
            // 
            this.m_oApplyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_oApplyButton.Location = new System.Drawing.Point(707, 408);
            this.m_oApplyButton.Margin = new System.Windows.Forms.Padding(0);
            this.m_oApplyButton.Name = "m_oApplyButton";
            this.m_oApplyButton.Size = new System.Drawing.Size(75, 23);
            this.m_oApplyButton.TabIndex = 19;
            this.m_oApplyButton.Text = "Apply";
            this.m_oApplyButton.UseVisualStyleBackColor = true;
            this.m_oApplyButton.Click += new System.EventHandler(this.m_oApplyButton_Click);
            // 
            // m_oVersionLabel
            // 
            this.m_oVersionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_oVersionLabel.AutoSize = true;
            this.m_oVersionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.m_oVersionLabel.ForeColor = System.Drawing.Color.White;
            this.m_oVersionLabel.Location = new System.Drawing.Point(9, 400);
            this.m_oVersionLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_oVersionLabel.Name = "m_oVersionLabel";
            this.m_oVersionLabel.Size = new System.Drawing.Size(60, 17);
            this.m_oVersionLabel.TabIndex = 15;
            this.m_oVersionLabel.Text = "Version:";
            // 
            // m_oCopyrightLabel
            // 
            this.m_oCopyrightLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_oCopyrightLabel.AutoSize = true;
            this.m_oCopyrightLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.m_oCopyrightLabel.ForeColor = System.Drawing.Color.White;
            this.m_oCopyrightLabel.Location = new System.Drawing.Point(9, 418);
            this.m_oCopyrightLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_oCopyrightLabel.Name = "m_oCopyrightLabel";
            this.m_oCopyrightLabel.Size = new System.Drawing.Size(281, 17);
            this.m_oCopyrightLabel.TabIndex = 16;
            this.m_oCopyrightLabel.Text = "Copyright © 2009 TELNENO Technologies Inc.";
            // 
            // m_oImageList24
            // 
            this.m_oImageList24.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.m_oImageList24.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_oImageList24.ImageStream")));
            this.m_oImageList24.TransparentColor = System.Drawing.Color.Transparent;
            this.m_oImageList24.Images.SetKeyName(0, "Defaults24.png");
            this.m_oImageList24.Images.SetKeyName(1, "Player24.png");
            this.m_oImageList24.Images.SetKeyName(2, "Player24default.png");
            // 
            // m_oMainPanel
            // 
            this.m_oMainPanel.BackColor = System.Drawing.Color.Transparent;
            this.m_oMainPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_oMainPanel.BackgroundImage")));
            this.m_oMainPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_oMainPanel.Controls.Add(this.m_oRichLabelTitle);
            this.m_oMainPanel.Controls.Add(this.pictureBox1);
            this.m_oMainPanel.Controls.Add(this.m_oHelpButton);
            this.m_oMainPanel.Controls.Add(this.m_oControllerTab);
            this.m_oMainPanel.Controls.Add(this.m_oCopyrightLabel);
            this.m_oMainPanel.Controls.Add(this.m_oVersionLabel);
            this.m_oMainPanel.Controls.Add(this.m_oOkButton);
            this.m_oMainPanel.Controls.Add(this.m_oApplyButton);
            this.m_oMainPanel.Controls.Add(this.m_oCancelButton);
            this.m_oMainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_oMainPanel.Location = new System.Drawing.Point(0, 0);
            this.m_oMainPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_oMainPanel.Name = "m_oMainPanel";
            this.m_oMainPanel.Size = new System.Drawing.Size(794, 444);
            this.m_oMainPanel.TabIndex = 31;
            // 
            // m_oRichLabelTitle
            // 
            this.m_oRichLabelTitle.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_oRichLabelTitle.Cursor = System.Windows.Forms.Cursors.Default;
            this.m_oRichLabelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 21F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.m_oRichLabelTitle.ForeColor = System.Drawing.Color.White;
            this.m_oRichLabelTitle.Location = new System.Drawing.Point(13, 8);
            this.m_oRichLabelTitle.Margin = new System.Windows.Forms.Padding(0);
            this.m_oRichLabelTitle.Name = "m_oRichLabelTitle";
            this.m_oRichLabelTitle.ReadOnly = true;
            this.m_oRichLabelTitle.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.m_oRichLabelTitle.Size = new System.Drawing.Size(300, 30);
            this.m_oRichLabelTitle.TabIndex = 10005;
            this.m_oRichLabelTitle.TabStop = false;
            this.m_oRichLabelTitle.Text = "";
            this.m_oRichLabelTitle.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new System.Drawing.Point(619, 15);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(163, 30);
            this.pictureBox1.TabIndex = 10002;
            this.pictureBox1.TabStop = false;
            // 
            // m_oHelpButton
            // 
            this.m_oHelpButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_oHelpButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_oHelpButton.Location = new System.Drawing.Point(696, 55);
            this.m_oHelpButton.Margin = new System.Windows.Forms.Padding(0);
            this.m_oHelpButton.Name = "m_oHelpButton";
            this.m_oHelpButton.Size = new System.Drawing.Size(75, 23);
            this.m_oHelpButton.TabIndex = 32;
            this.m_oHelpButton.Text = "Help";
            this.m_oHelpButton.UseVisualStyleBackColor = true;
            this.m_oHelpButton.Visible = false;
            this.m_oHelpButton.Click += new System.EventHandler(this.m_oHelpButton_Click);
            // 
            // m_oControllerTab
            // 
            this.m_oControllerTab.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.m_oControllerTab.Controls.Add(this.m_oPlaybackTab);
            this.m_oControllerTab.ImageList = this.m_oImageList24;
            this.m_oControllerTab.Location = new System.Drawing.Point(12, 56);
            this.m_oControllerTab.Margin = new System.Windows.Forms.Padding(1);
            this.m_oControllerTab.Name = "m_oControllerTab";
            this.m_oControllerTab.Padding = new System.Drawing.Point(10, 3);
            this.m_oControllerTab.SelectedIndex = 0;
            this.m_oControllerTab.Size = new System.Drawing.Size(770, 338);
            this.m_oControllerTab.TabIndex = 30;
            // 
            // m_oPlaybackTab
            // 
            this.m_oPlaybackTab.Controls.Add(this.m_oDiagButton);
            this.m_oPlaybackTab.Controls.Add(this.m_oPriorityDeviceTree);
            this.m_oPlaybackTab.Controls.Add(this.m_oConfigurationSettingsLabel);
            this.m_oPlaybackTab.Controls.Add(this.m_oSettingsPanel);
            this.m_oPlaybackTab.Controls.Add(this.m_oResetButton);
            this.m_oPlaybackTab.Controls.Add(this.m_oTestButton);
            this.m_oPlaybackTab.Controls.Add(this.m_oRefreshButton);
            this.m_oPlaybackTab.Controls.Add(this.m_oIncreasePriorityButton);
            this.m_oPlaybackTab.Controls.Add(this.m_oDecreasePriorityButton);
            this.m_oPlaybackTab.Controls.Add(this.m_oDevicePriorityListLabel);
            this.m_oPlaybackTab.ImageIndex = 1;
            this.m_oPlaybackTab.Location = new System.Drawing.Point(4, 31);
            this.m_oPlaybackTab.Name = "m_oPlaybackTab";
            this.m_oPlaybackTab.Padding = new System.Windows.Forms.Padding(3);
            this.m_oPlaybackTab.Size = new System.Drawing.Size(762, 303);
            this.m_oPlaybackTab.TabIndex = 0;
            this.m_oPlaybackTab.Text = "Motion Players";
            this.m_oPlaybackTab.UseVisualStyleBackColor = true;
            // 
            // m_oDiagButton
            // 
            this.m_oDiagButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_oDiagButton.Location = new System.Drawing.Point(700, 275);
            this.m_oDiagButton.Name = "m_oDiagButton";
            this.m_oDiagButton.Size = new System.Drawing.Size(56, 23);
            this.m_oDiagButton.TabIndex = 16;
            this.m_oDiagButton.Text = "Monitor";
            this.m_oDiagButton.UseVisualStyleBackColor = true;
            this.m_oDiagButton.Click += new System.EventHandler(this.m_oDiagButton_Click);
            // 
            // m_oPriorityDeviceTree
            // 
            this.m_oPriorityDeviceTree.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.m_oPriorityDeviceTree.FullRowSelect = true;
            this.m_oPriorityDeviceTree.ImageIndex = 1;
            this.m_oPriorityDeviceTree.ImageList = this.m_oImageList24;
            this.m_oPriorityDeviceTree.Location = new System.Drawing.Point(6, 22);
            this.m_oPriorityDeviceTree.Name = "m_oPriorityDeviceTree";
            this.m_oPriorityDeviceTree.SelectedImageIndex = 1;
            this.m_oPriorityDeviceTree.ShowLines = false;
            this.m_oPriorityDeviceTree.ShowPlusMinus = false;
            this.m_oPriorityDeviceTree.ShowRootLines = false;
            this.m_oPriorityDeviceTree.Size = new System.Drawing.Size(301, 246);
            this.m_oPriorityDeviceTree.TabIndex = 1;
            this.m_oPriorityDeviceTree.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.DeviceTreeBeforeSelect);
            this.m_oPriorityDeviceTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.m_oPriorityDeviceTree_AfterSelect);
            // 
            // m_oConfigurationSettingsLabel
            // 
            this.m_oConfigurationSettingsLabel.AutoSize = true;
            this.m_oConfigurationSettingsLabel.Location = new System.Drawing.Point(310, 6);
            this.m_oConfigurationSettingsLabel.Name = "m_oConfigurationSettingsLabel";
            this.m_oConfigurationSettingsLabel.Size = new System.Drawing.Size(110, 13);
            this.m_oConfigurationSettingsLabel.TabIndex = 15;
            this.m_oConfigurationSettingsLabel.Text = "Configuration Settings";
            // 
            // m_oSettingsPanel
            // 
            this.m_oSettingsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.m_oSettingsPanel.BackColor = System.Drawing.SystemColors.Control;
            this.m_oSettingsPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_oSettingsPanel.Controls.Add(this.m_oAxisRotationCombo);
            this.m_oSettingsPanel.Controls.Add(this.m_oDefaultModeCombo);
            this.m_oSettingsPanel.Controls.Add(this.m_oActuatorStrokeCombo);
            this.m_oSettingsPanel.Controls.Add(this.m_oDeviceVolumeSlider);
            this.m_oSettingsPanel.Controls.Add(this.m_oDeviceBalanceSlider);
            this.m_oSettingsPanel.Controls.Add(this.m_oDeviceLatencySlider);
            this.m_oSettingsPanel.Controls.Add(this.m_oArrowPictureBox);
            this.m_oSettingsPanel.Controls.Add(this.m_oPlatformOptimizationCombo);
            this.m_oSettingsPanel.Controls.Add(this.m_oDefaultLabel);
            this.m_oSettingsPanel.Location = new System.Drawing.Point(313, 22);
            this.m_oSettingsPanel.Name = "m_oSettingsPanel";
            this.m_oSettingsPanel.Size = new System.Drawing.Size(443, 246);
            this.m_oSettingsPanel.TabIndex = 9;
            // 
            // m_oAxisRotationCombo
            // 
            this.m_oAxisRotationCombo.AutoSize = true;
            this.m_oAxisRotationCombo.CheckBoxValue = false;
            this.m_oAxisRotationCombo.CheckBoxVisibility = false;
            this.m_oAxisRotationCombo.Items.AddRange(new object[] {
            "None",
            "90 Degrees Left",
            "90 Degrees Right",
            "180 Degrees"});
            this.m_oAxisRotationCombo.Location = new System.Drawing.Point(3, 213);
            this.m_oAxisRotationCombo.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.m_oAxisRotationCombo.MaximumSize = new System.Drawing.Size(2000, 24);
            this.m_oAxisRotationCombo.MinimumSize = new System.Drawing.Size(300, 24);
            this.m_oAxisRotationCombo.Name = "m_oAxisRotationCombo";
            this.m_oAxisRotationCombo.Size = new System.Drawing.Size(500, 24);
            this.m_oAxisRotationCombo.TabIndex = 36;
            this.m_oAxisRotationCombo.Text = "Actuator Layout Rotation:";
            this.m_oToolTip.SetToolTip(this.m_oAxisRotationCombo, resources.GetString("m_oAxisRotationCombo.ToolTip"));
            this.m_oAxisRotationCombo.ValueDefault = 0;
            // 
            // m_oDefaultModeCombo
            // 
            this.m_oDefaultModeCombo.AutoSize = true;
            this.m_oDefaultModeCombo.CheckBoxValue = false;
            this.m_oDefaultModeCombo.CheckBoxVisibility = false;
            this.m_oDefaultModeCombo.Items.AddRange(new object[] {
            "Park",
            "Hold Center",
            "Hold Low"});
            this.m_oDefaultModeCombo.Location = new System.Drawing.Point(3, 178);
            this.m_oDefaultModeCombo.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_oDefaultModeCombo.MaximumSize = new System.Drawing.Size(2000, 30);
            this.m_oDefaultModeCombo.MinimumSize = new System.Drawing.Size(300, 30);
            this.m_oDefaultModeCombo.Name = "m_oDefaultModeCombo";
            this.m_oDefaultModeCombo.Size = new System.Drawing.Size(500, 30);
            this.m_oDefaultModeCombo.TabIndex = 35;
            this.m_oDefaultModeCombo.Text = "Default Mode:";
            this.m_oToolTip.SetToolTip(this.m_oDefaultModeCombo, "Set the platform Default Mode");
            this.m_oDefaultModeCombo.ValueDefault = 0;
            // 
            // m_oActuatorStrokeCombo
            // 
            this.m_oActuatorStrokeCombo.AutoSize = true;
            this.m_oActuatorStrokeCombo.CheckBoxValue = false;
            this.m_oActuatorStrokeCombo.CheckBoxVisibility = false;
            this.m_oActuatorStrokeCombo.Items.AddRange(new object[] {
            "Automatic detection",
            "34.5mm (1.5\")",
            "76.2mm (3\")",
            "152.4mm (6\")"});
            this.m_oActuatorStrokeCombo.Location = new System.Drawing.Point(3, 143);
            this.m_oActuatorStrokeCombo.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_oActuatorStrokeCombo.MaximumSize = new System.Drawing.Size(2000, 30);
            this.m_oActuatorStrokeCombo.MinimumSize = new System.Drawing.Size(300, 30);
            this.m_oActuatorStrokeCombo.Name = "m_oActuatorStrokeCombo";
            this.m_oActuatorStrokeCombo.Size = new System.Drawing.Size(500, 30);
            this.m_oActuatorStrokeCombo.TabIndex = 34;
            this.m_oActuatorStrokeCombo.Text = "Actuator Stroke:";
            this.m_oToolTip.SetToolTip(this.m_oActuatorStrokeCombo, "Force the actuator stroke you want to use regardless of the default system stroke.\r\nUse Automatic for default behaviour or if you are not sure which system you have.");
            this.m_oActuatorStrokeCombo.ValueDefault = 0;
            // 
            // m_oDeviceVolumeSlider
            // 
            this.m_oDeviceVolumeSlider.AutoSize = true;
            this.m_oDeviceVolumeSlider.CheckBoxValue = false;
            this.m_oDeviceVolumeSlider.CheckBoxVisibility = false;
            this.m_oDeviceVolumeSlider.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_oDeviceVolumeSlider.Location = new System.Drawing.Point(3, 3);
            this.m_oDeviceVolumeSlider.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_oDeviceVolumeSlider.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_oDeviceVolumeSlider.MaximumSize = new System.Drawing.Size(2000, 30);
            this.m_oDeviceVolumeSlider.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.m_oDeviceVolumeSlider.MinimumSize = new System.Drawing.Size(300, 30);
            this.m_oDeviceVolumeSlider.Name = "m_oDeviceVolumeSlider";
            this.m_oDeviceVolumeSlider.Offset = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.m_oDeviceVolumeSlider.ScaleFactor = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.m_oDeviceVolumeSlider.Size = new System.Drawing.Size(500, 30);
            this.m_oDeviceVolumeSlider.TabIndex = 8;
            this.m_oDeviceVolumeSlider.Text = "Global Level (%):";
            this.m_oDeviceVolumeSlider.TickFrequency = 10;
            this.m_oToolTip.SetToolTip(this.m_oDeviceVolumeSlider, "This is the global motion \"Volume\" level.\r\nThe optimal value is 100%.");
            this.m_oDeviceVolumeSlider.ValueDefault = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // m_oDeviceBalanceSlider
            // 
            this.m_oDeviceBalanceSlider.AutoSize = true;
            this.m_oDeviceBalanceSlider.CheckBoxValue = false;
            this.m_oDeviceBalanceSlider.CheckBoxVisibility = false;
            this.m_oDeviceBalanceSlider.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_oDeviceBalanceSlider.Location = new System.Drawing.Point(3, 38);
            this.m_oDeviceBalanceSlider.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_oDeviceBalanceSlider.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_oDeviceBalanceSlider.MaximumSize = new System.Drawing.Size(2000, 30);
            this.m_oDeviceBalanceSlider.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.m_oDeviceBalanceSlider.MinimumSize = new System.Drawing.Size(300, 30);
            this.m_oDeviceBalanceSlider.Name = "m_oDeviceBalanceSlider";
            this.m_oDeviceBalanceSlider.Offset = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.m_oDeviceBalanceSlider.ScaleFactor = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.m_oDeviceBalanceSlider.Size = new System.Drawing.Size(500, 30);
            this.m_oDeviceBalanceSlider.TabIndex = 9;
            this.m_oDeviceBalanceSlider.Text = "Motion / Vibration Balance (%):";
            this.m_oDeviceBalanceSlider.TickFrequency = 25;
            this.m_oToolTip.SetToolTip(this.m_oDeviceBalanceSlider, "Negative values emphasize Motion (low frequencies) over Vibrations (high frequencies).\r\nPositive values emphasize Vibrations over Motion.  The optimal value is 0%.");
            this.m_oDeviceBalanceSlider.ValueDefault = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // m_oDeviceLatencySlider
            // 
            this.m_oDeviceLatencySlider.AutoSize = true;
            this.m_oDeviceLatencySlider.CheckBoxValue = false;
            this.m_oDeviceLatencySlider.CheckBoxVisibility = false;
            this.m_oDeviceLatencySlider.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.m_oDeviceLatencySlider.Location = new System.Drawing.Point(3, 73);
            this.m_oDeviceLatencySlider.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_oDeviceLatencySlider.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_oDeviceLatencySlider.MaximumSize = new System.Drawing.Size(2000, 30);
            this.m_oDeviceLatencySlider.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.m_oDeviceLatencySlider.MinimumSize = new System.Drawing.Size(300, 30);
            this.m_oDeviceLatencySlider.Name = "m_oDeviceLatencySlider";
            this.m_oDeviceLatencySlider.Offset = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.m_oDeviceLatencySlider.ScaleFactor = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_oDeviceLatencySlider.Size = new System.Drawing.Size(500, 30);
            this.m_oDeviceLatencySlider.TabIndex = 10;
            this.m_oDeviceLatencySlider.Text = "Output Buffer Latency (ms):";
            this.m_oDeviceLatencySlider.TickFrequency = 1;
            this.m_oToolTip.SetToolTip(this.m_oDeviceLatencySlider, resources.GetString("m_oDeviceLatencySlider.ToolTip"));
            this.m_oDeviceLatencySlider.ValueDefault = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // m_oArrowPictureBox
            // 
            this.m_oArrowPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("m_oArrowPictureBox.Image")));
            this.m_oArrowPictureBox.Location = new System.Drawing.Point(415, 219);
            this.m_oArrowPictureBox.Name = "m_oArrowPictureBox";
            this.m_oArrowPictureBox.Size = new System.Drawing.Size(16, 16);
            this.m_oArrowPictureBox.TabIndex = 33;
            this.m_oArrowPictureBox.TabStop = false;
            // 
            // m_oPlatformOptimizationCombo
            // 
            this.m_oPlatformOptimizationCombo.AutoSize = true;
            this.m_oPlatformOptimizationCombo.CheckBoxValue = false;
            this.m_oPlatformOptimizationCombo.CheckBoxVisibility = false;
            this.m_oPlatformOptimizationCombo.Items.AddRange(new object[] {
            "Automatic detection",
            "Standard for 3+ actuators",
            "Optimize for 2 front actuators",
            "Optimize for 2 front actuators (direct)",
            "Optimize for 2 rear actuators",
            "Optimize for 1 front actuator"});
            this.m_oPlatformOptimizationCombo.Location = new System.Drawing.Point(3, 108);
            this.m_oPlatformOptimizationCombo.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_oPlatformOptimizationCombo.MaximumSize = new System.Drawing.Size(2000, 30);
            this.m_oPlatformOptimizationCombo.MinimumSize = new System.Drawing.Size(300, 30);
            this.m_oPlatformOptimizationCombo.Name = "m_oPlatformOptimizationCombo";
            this.m_oPlatformOptimizationCombo.Size = new System.Drawing.Size(500, 30);
            this.m_oPlatformOptimizationCombo.TabIndex = 11;
            this.m_oPlatformOptimizationCombo.Text = "Platform Optimization:";
            this.m_oToolTip.SetToolTip(this.m_oPlatformOptimizationCombo, "Set the platform type to be used for optimization when optimization is supported.\r\nNo optimization is needed for 3 or 4 actuators.");
            this.m_oPlatformOptimizationCombo.ValueDefault = 0;
            // 
            // m_oDefaultLabel
            // 
            this.m_oDefaultLabel.AutoSize = true;
            this.m_oDefaultLabel.Location = new System.Drawing.Point(291, 222);
            this.m_oDefaultLabel.Name = "m_oDefaultLabel";
            this.m_oDefaultLabel.Size = new System.Drawing.Size(125, 13);
            this.m_oDefaultLabel.TabIndex = 32;
            this.m_oDefaultLabel.Text = "Override Default Settings";
            // 
            // m_oResetButton
            // 
            this.m_oResetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_oResetButton.Location = new System.Drawing.Point(576, 275);
            this.m_oResetButton.Name = "m_oResetButton";
            this.m_oResetButton.Size = new System.Drawing.Size(56, 23);
            this.m_oResetButton.TabIndex = 13;
            this.m_oResetButton.Text = "Reset";
            this.m_oResetButton.UseVisualStyleBackColor = true;
            this.m_oResetButton.Click += new System.EventHandler(this.m_oResetButton_Click);
            // 
            // m_oTestButton
            // 
            this.m_oTestButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_oTestButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_oTestButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_oTestButton.Location = new System.Drawing.Point(638, 275);
            this.m_oTestButton.Name = "m_oTestButton";
            this.m_oTestButton.Size = new System.Drawing.Size(56, 23);
            this.m_oTestButton.TabIndex = 14;
            this.m_oTestButton.Text = "Test";
            this.m_oTestButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.m_oTestButton.UseVisualStyleBackColor = true;
            this.m_oTestButton.CheckedChanged += new System.EventHandler(this.m_oTestButton_CheckedChanged);
            // 
            // m_oRefreshButton
            // 
            this.m_oRefreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_oRefreshButton.Location = new System.Drawing.Point(125, 275);
            this.m_oRefreshButton.Name = "m_oRefreshButton";
            this.m_oRefreshButton.Size = new System.Drawing.Size(56, 23);
            this.m_oRefreshButton.TabIndex = 2;
            this.m_oRefreshButton.Text = "Refresh";
            this.m_oRefreshButton.UseVisualStyleBackColor = true;
            this.m_oRefreshButton.Click += new System.EventHandler(this.m_oRefreshButton_Click);
            // 
            // m_oIncreasePriorityButton
            // 
            this.m_oIncreasePriorityButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_oIncreasePriorityButton.Location = new System.Drawing.Point(187, 275);
            this.m_oIncreasePriorityButton.Name = "m_oIncreasePriorityButton";
            this.m_oIncreasePriorityButton.Size = new System.Drawing.Size(56, 23);
            this.m_oIncreasePriorityButton.TabIndex = 5;
            this.m_oIncreasePriorityButton.Text = "Up";
            this.m_oIncreasePriorityButton.UseVisualStyleBackColor = true;
            this.m_oIncreasePriorityButton.Click += new System.EventHandler(this.m_oIncreasePriorityButton_Click);
            // 
            // m_oDecreasePriorityButton
            // 
            this.m_oDecreasePriorityButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_oDecreasePriorityButton.Location = new System.Drawing.Point(249, 275);
            this.m_oDecreasePriorityButton.Name = "m_oDecreasePriorityButton";
            this.m_oDecreasePriorityButton.Size = new System.Drawing.Size(56, 23);
            this.m_oDecreasePriorityButton.TabIndex = 6;
            this.m_oDecreasePriorityButton.Text = "Down";
            this.m_oDecreasePriorityButton.UseVisualStyleBackColor = true;
            this.m_oDecreasePriorityButton.Click += new System.EventHandler(this.m_oDecreasePriorityButton_Click);
            // 
            // m_oDevicePriorityListLabel
            // 
            this.m_oDevicePriorityListLabel.AutoSize = true;
            this.m_oDevicePriorityListLabel.Location = new System.Drawing.Point(3, 6);
            this.m_oDevicePriorityListLabel.Name = "m_oDevicePriorityListLabel";
            this.m_oDevicePriorityListLabel.Size = new System.Drawing.Size(94, 13);
            this.m_oDevicePriorityListLabel.TabIndex = 0;
            this.m_oDevicePriorityListLabel.Text = "Device Priority List";
            // 
            // m_oToolTip
            // 
            this.m_oToolTip.AutoPopDelay = 15000;
            this.m_oToolTip.InitialDelay = 1000;
            this.m_oToolTip.ReshowDelay = 500;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(794, 444);
            this.Controls.Add(this.m_oMainPanel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "TELNENO Motion Players";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.m_oMainPanel.ResumeLayout(false);
            this.m_oMainPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.m_oControllerTab.ResumeLayout(false);
            this.m_oPlaybackTab.ResumeLayout(false);
            this.m_oPlaybackTab.PerformLayout();
            this.m_oSettingsPanel.ResumeLayout(false);
            this.m_oSettingsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_oArrowPictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
