/*
 * Runs the main window of an input-device mapping tool: a list of stored profiles on one side and
 * an editor panel for the selected profile on the other. Profiles come from DatabaseManager and
 * can be created, renamed or imported from JSON files, whether picked in a dialog or dropped on
 * the window. The active profile and the toggle states are kept in step with the shared
 * BindingInput object in both directions. Changes made here are pushed to it, its settings event
 * is handled, and a background thread polls it once a second. The static Memory class holds view
 * state that survives rebuilding the editor panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using MahApps.Metro.Controls.Dialogs;
using telneno.InputDeviceDB;
using telneno.InputDeviceSettings;

namespace telneno.InputDeviceMapper
{
    /// <summary>
    /// Process-wide view state, kept in static members so it outlives any single editor panel. Only
    /// the scroll offset of the profile list is written in this class; switching profiles resets
    /// everything through Clear.
    /// </summary>
    public class Memory
    {
        public static double? ScrollListProfiles { get;set;}
        /// <summary>
        /// Holds one selected profile per group; it is emptied whenever another profile is picked
        /// in the list.
        /// </summary>
        public static Dictionary<ProfileGroup, Profile> ProfileEffectSelecteds { get; set; } = new Dictionary<ProfileGroup, Profile>();
        public static double? ScrollProfile { get; set; }

        public static void Clear() 
        { 
            ScrollListProfiles = null;
            ScrollProfile = null;
            ProfileEffectSelecteds.Clear();
        }
    }
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region "Native"
        public enum DWMWINDOWATTRIBUTE
        {
            DWMWA_WINDOW_CORNER_PREFERENCE = 33 // [set] WINDOW_CORNER_PREFERENCE, 
        }

        public enum DWM_WINDOW_CORNER_PREFERENCE
        {
            DWMWCP_DEFAULT = 0,
            DWMWCP_DONOTROUND = 1,
            DWMWCP_ROUND = 2,
            DWMWCP_ROUNDSMALL = 3
        }

        /// <summary>
        /// The result is not checked, so if the corner preference cannot be applied the window
        /// simply keeps its normal corners.
        /// </summary>
        [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern long DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE attribute, ref DWM_WINDOW_CORNER_PREFERENCE pvAttribute, uint cbAttribute);
        #endregion
        private Profile m_oParent;
        private ProfileWindow m_oProfileWindow;
        private bool m_bWaitRefreshMode;
        private readonly CancellationTokenSource m_oSource;
        private CustomDialog m_oPnlDialog;

        public MainWindow()
        {
            m_oSource = new CancellationTokenSource();
            // Runs before InitializeComponent so that the XAML can resolve the styles and strings
            // from these dictionaries while it loads.
            SetLanguageDictionary();
            InitializeComponent();

            #region "Native"
            // EnsureHandle creates the native window before it is shown, so the corner preference
            // can be set in the constructor. The size passed is four bytes, the size of the
            // int-based enum.
            IntPtr hWnd = new WindowInteropHelper(GetWindow(this)).EnsureHandle();
            var attribute = DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE;
            var preference = DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;
            DwmSetWindowAttribute(hWnd, attribute, ref preference, sizeof(uint));
            #endregion
        }

        #region "Event"
        /// <summary>
        /// Runs once the window content is on screen. Profiles are listed first, then the stored
        /// active profile is loaded. After that the settings event is subscribed and the polling
        /// thread is started.
        /// </summary>
        private void m_oMainWindow_ContentRendered(object sender, EventArgs e)
        {
            Refresh();
            UpdateActiveProfile();
            BindingInput.GetInstance().OnActiveProfileEvent += SettingsChanged;
            RefreshMode(m_oSource.Token);
        }

        /// <summary>
        /// Asks for a profile name, for a new profile when oProfile is null and for a rename
        /// otherwise. The dialog opens pre-filled with the current name.
        /// </summary>
        public async void ShowMsgProfile(Profile? oProfile = null)
        {
            var sResult = await DialogManager.ShowInputAsync(this, (string)Application.Current.Resources["MsgProfileTitle"], (string)Application.Current.Resources[oProfile == null ? "MsgProfileNew" : "MsgProfileEdit"],
                new MetroDialogSettings
                {
                    DefaultText = oProfile?.Name
                });

            // A null or blank answer means the dialog was cancelled, so nothing changes.
            if (string.IsNullOrWhiteSpace(sResult))
                return;
            bool bNew = false;
            if (oProfile == null)
            {
                oProfile = new Profile
                {
                    Id = DatabaseManager.GetNextProfileID(),
                };
                bNew = true;
            }
            // The name check ignores case and skips the profile being edited. Renaming "Race" to
            // "RACE" is therefore allowed, but taking another profile's name is not. A new profile
            // is only added to the list after this check passes.
            if (DatabaseManager.GetProfiles().Where(p => p != oProfile && p.Name.Equals(sResult, StringComparison.InvariantCultureIgnoreCase)).Any())
            {
                await DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], (string)Application.Current.Resources["ErrorProfileExists"]);
                return;
            }
            oProfile.Name = sResult;

            if (bNew)
                DatabaseManager.GetProfiles().Add(oProfile);
            m_oParent = oProfile;
            BindingInput.GetInstance().SetActiveProfile(m_oParent.Id);
            Refresh();
            LoadProject();
        }

        /// <summary>
        /// Restores state from the shared settings. With no settings or a blank active id, the mute
        /// switch is turned off and the current parent is left as it is.
        /// </summary>
        private void UpdateActiveProfile()
        {
            var oSettings = BindingInput.GetInstance().GetSettings();
            if (oSettings == null || string.IsNullOrWhiteSpace(oSettings.Value.m_sActiveProfileId)) 
            { 
                UpdateMute(false);
                return;
            }
            UpdateMute(oSettings.Value.m_bSetEnableExperience);
            UpdateActiveProfile(oSettings.Value.m_sActiveProfileId);
            LoadProject();
        }

        /// <summary>
        /// Stops the polling thread first, so no queued update touches the window while it closes.
        /// Then the open profile is saved.
        /// </summary>
        private void m_oMainWindow_Closing(object sender, CancelEventArgs e)
        {
            m_oSource.Cancel();
            m_oProfileWindow?.Save();
        }
        private async void Import_Click(object sender, RoutedEventArgs e)
        {
            var oDlg = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "Json files (*.json) | *.json",
                Title = (string)Application.Current.Resources["MsgGetFile"]
        };

            if (oDlg.ShowDialog() == true)
            {
                try
                {
                    // The reader opened here is disposed with the JsonTextReader inside Import.
                    // Any parse or file error lands in the catch below and is shown as a message.
                    if(await Import(File.OpenText(oDlg.FileName )))
                    {
                        Refresh();
                        LoadProject();
                    }                    
                }
                catch (Exception ex)
                {
                    await DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], ex.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the editor panel for m_oParent. The panel is cleared first so that only one
        /// ProfileWindow exists at a time. With no parent, the panel stays empty.
        /// </summary>
        public async void LoadProject()
        {
            Clear();
            if (m_oParent != null)
            {
                try
                {
                    m_oProfileWindow = new ProfileWindow(this)
                    {
                        Profile = m_oParent,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                    };
                    m_oPnlProfile.Children.Add(m_oProfileWindow);
                    m_oProfileWindow.Load();
                    Refresh();
                }
                catch (Exception ex)
                {
                    // Removes a half-built editor if loading throws, before the error is reported.
                    Clear();
                    await DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], string.Format((string)Application.Current.Resources["ErrorProfileLoading"], ex.Message));
                }
            }
        }

        /// <summary>
        /// Reads one profile from JSON. A profile whose name is blank, or that clashes with an
        /// existing name in any case, is rejected with a message. An accepted profile gets a fresh
        /// id, so the id in the file is ignored. It becomes m_oParent, so a following LoadProject
        /// shows it.
        /// </summary>
        private async Task<bool> Import(StreamReader oFile)
        {
            using (var jsonReader = new Newtonsoft.Json.JsonTextReader(oFile))
            {
                var jsonSerializer = new Newtonsoft.Json.JsonSerializer();
                var oNewProfile = jsonSerializer.Deserialize<Profile>(jsonReader);
                if (oNewProfile == null || string.IsNullOrWhiteSpace(oNewProfile.Name))
                {
                    await DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], (string)Application.Current.Resources["ErrorProfileEmpty"]);
                    return false;
                }
                if (DatabaseManager.GetProfiles().Where(p => p.Name.Equals(oNewProfile.Name, StringComparison.InvariantCultureIgnoreCase)).Any())
                {
                    await DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], (string)Application.Current.Resources["ErrorProfileExists"]);
                    return false;
                }
                oNewProfile.Id = DatabaseManager.GetNextProfileID();
                DatabaseManager.GetProfiles().Add(oNewProfile);
                m_oParent = oNewProfile;
                return true;
            }
        }

        private void UpdateMute(bool bValue)
        {
            m_oTogMute.IsOn = bValue;
            Refresh();
        }

        /// <summary>
        /// A blank id clears the parent; any other id is resolved through DatabaseManager and
        /// handled by the Profile overload.
        /// </summary>
        public void UpdateActiveProfile(string? sId)
        {
            if (!string.IsNullOrWhiteSpace(sId))
            {
                UpdateActiveProfile(DatabaseManager.GetProfile(sId));
            }
            else
                m_oParent = null;
        }

        /// <summary>
        /// Sets m_oParent before SetActiveProfile returns. If the settings event echoes the same id
        /// back, SettingsChanged then sees no change and does not reload.
        /// </summary>
        public void UpdateActiveProfile(Profile? oProfile)
        {
            if (oProfile != null)
            {
                BindingInput.GetInstance().SetActiveProfile(oProfile.Id);
                m_oParent = oProfile;
            }
            else
                m_oParent = null;
        }

        #region "Window Management"
        /// <summary>
        /// Later dictionaries override earlier ones for keys they both define. English is always
        /// loaded first, so the French file only needs to replace what it translates. Any culture
        /// starting with "fr", such as "fr-CA", gets French.
        /// </summary>
        private static void SetLanguageDictionary()
        {
            Collection<ResourceDictionary> oCollec = Application.Current.Resources.MergedDictionaries; 
            oCollec.Clear();
            oCollec.Add(new ResourceDictionary() { Source = new Uri("..\\Properties\\Config.xaml", UriKind.Relative) });
            oCollec.Add(new ResourceDictionary() { Source = new Uri("..\\App_GlobalRessource\\En.xaml", UriKind.Relative) });
            if (Thread.CurrentThread.CurrentCulture.ToString().StartsWith("fr", StringComparison.OrdinalIgnoreCase))
                oCollec.Add(new ResourceDictionary() { Source = new Uri(@"..\App_GlobalRessource\Fr.xaml", UriKind.Relative) });
            oCollec.Add(new ResourceDictionary() { Source = new Uri(@"pack://application:,,,/MahApps.Metro;component/Styles/Themes/Dark.Orange.xaml") });
            oCollec.Add(new ResourceDictionary() { Source = new Uri(@"pack://application:,,,/MahApps.Metro;component/Styles/Controls.xaml") });
            oCollec.Add(new ResourceDictionary() { Source = new Uri(@"..\Theme\SkinMetroTelvero.xaml", UriKind.Relative) });
            oCollec.Add(new ResourceDictionary() { Source = new Uri(@"..\Theme\SkinTelvero.xaml", UriKind.Relative) });
        }

        /// <summary>
        /// Dispatcher.Invoke moves the work onto the UI thread, since the event may be raised from
        /// elsewhere. Each part only acts on a real difference, which avoids a reload loop when the
        /// event reports a change made in this window.
        /// </summary>
        private void SettingsChanged(object? sender, InputDeviceSettingsManaged e)
        {
            Dispatcher.Invoke(() =>
            {
                if (m_oTogMute.IsOn != e.m_bSetEnableExperience)
                {
                    UpdateMute(e.m_bSetEnableExperience);
                }
                if (m_oParent?.Id != e.m_sActiveProfileId) 
                { 
                    UpdateActiveProfile(e.m_sActiveProfileId);
                    Refresh();
                    LoadProject();
                }
            });
        }

        private void m_oScrollProjects_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            Memory.ScrollListProfiles = e.VerticalOffset;
        }

        /// <summary>
        /// Empties the editor panel and drops the reference, so the null checks in the button
        /// handlers then skip their work.
        /// </summary>
        public void Clear()
        {
            m_oPnlProfile.Children.Clear();
            m_oProfileWindow = null;
            UpdateLayout();
        }

        #endregion
        #region "List"
        /// <summary>
        /// Rebuilds every list item from the profile store, whose Tag carries the Profile.
        /// </summary>
        public void Refresh()
        {
            m_oPnlProjects.Items.Clear();

            foreach (var oP in DatabaseManager.GetProfiles())
            {
                var oItem = new ListViewItem() { Tag = oP, Content = oP.Name, Style = FindResource("TelveroListBoxItem") as Style };
                // Selection is set before the Selected handler is attached, so marking the current
                // profile does not run the click logic and reload it.
                oItem.IsSelected = oP == m_oParent;
                oItem.Selected += m_oBtnProject_Click;
                m_oPnlProjects.Items.Add(oItem);
            }
        }
        #endregion
        public void ClearProfileParent()
        {
            m_oParent = null;
        }
        /// <summary>
        /// Saves the old profile only when another profile is picked, then loads and activates the
        /// new one.
        /// </summary>
        private void m_oBtnProject_Click(object sender, RoutedEventArgs e)
        {
            Memory.Clear();
            var oItem = (ListViewItem)sender;
            if (m_oParent != null && m_oParent != (Profile)oItem.Tag)
            {
                m_oProfileWindow?.Save();
            }

            m_oParent = (oItem).Tag as Profile;
            LoadProject();
            // Cleared again after LoadProject, so any entries added while loading are dropped.
            Memory.ProfileEffectSelecteds.Clear();
            BindingInput.GetInstance().SetActiveProfile(m_oParent.Id);
        }

        private void m_oBtnAddFx_Click(object sender, RoutedEventArgs e)
        {
            if (m_oProfileWindow != null)
            {
                m_oProfileWindow.AddFX();
            }
        }

        private void m_oBtnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            if (m_oProfileWindow != null)
            {
                m_oProfileWindow.AddGroup();
            }
        }

        private void NewProfile_Click(object sender, RoutedEventArgs e)
        {
            m_oProfileWindow?.Save();
            ShowMsgProfile();
        }

        /// <summary>
        /// m_oPnlDialog holds the single open dialog; opening a second one replaces the reference.
        /// After the input is passed to the editor, the handler is unhooked and the content
        /// detached. The dialog is then hidden without waiting, and the field is reset.
        /// </summary>
        private void PopMapping_InputAccepted(object? sender, PopMapping.EventInputArgs e)
        {
            var oPopup = (PopMapping)m_oPnlDialog.Content;
            m_oProfileWindow.Input(e, oPopup);
            oPopup.InputAccepted -= PopMapping_InputAccepted;
            m_oPnlDialog.Content = null;
            DialogManager.HideMetroDialogAsync(this, m_oPnlDialog);
            m_oPnlDialog = null;
        }

        private void PopChoosingFx_EventComplete(object? sender, Effect? oEffect)
        {
            var oPopup = (PopChoosingFx)m_oPnlDialog.Content;
            // The ?? binds looser than !=, so this reads DialogResult ?? (oEffect != null). A set
            // DialogResult decides on its own. When it is null, the effect is added only if one
            // was chosen: for example, null with an effect gives true, and false with an effect
            // gives false.
            if (oPopup.DialogResult ?? oEffect != null)
            {
                m_oProfileWindow.AddFX(oPopup.Profile, oEffect);
            }
            oPopup.EventComplete -= PopChoosingFx_EventComplete;
            m_oPnlDialog.Content = null;
            DialogManager.HideMetroDialogAsync(this, m_oPnlDialog);
            m_oPnlDialog = null;
        }

        private void m_oTogMute_Toggled(object sender, RoutedEventArgs e)
        {
            BindingInput.GetInstance().SetHapticEnabled(m_oTogMute.IsOn);
        }

        private void m_oTogActif_Toggled(object sender, RoutedEventArgs e)
        {
            // Held true around the local update and the call to BindingInput.SetAdaptiveGaming so the
            // polling thread does not overwrite the switch during the change.
            m_bWaitRefreshMode = true;
            UpdateActive(m_oTogActif.IsOn);
            BindingInput.SetAdaptiveGaming(m_oTogActif.IsOn);
            m_bWaitRefreshMode = false;
        }

        /// <summary>
        /// Every control that edits profiles or sound is enabled only while the mode is active.
        /// </summary>
        private void UpdateActive(bool bIsActive)
        {
            m_oTogActif.IsOn = bIsActive;
            m_oTogMute.IsEnabled = bIsActive;
            m_oBorProject.IsEnabled = bIsActive;
            m_oGridBtnProject.IsEnabled = bIsActive;
            m_oDockProfile.IsEnabled = bIsActive;
            // The meters follow the on/off switch, as the shared BindingInput only reports them
            // once SetVuMeter has turned them on.
            BindingInput.GetInstance().SetVuMeter(bIsActive);
        }

        /// <summary>
        /// Opens the mapping popup inside a Metro dialog. PopMapping_InputAccepted closes it when
        /// input is accepted.
        /// </summary>
        public async void ShowPopupMappingAsync(PopMapping.IntentionCall oIntentionCall)
        {
            PopMapping oView = new()
            {
                Name = "m_oPopMapping",
                Tag = oIntentionCall
            };
            oView.InputAccepted += PopMapping_InputAccepted;

            m_oPnlDialog = new CustomDialog
            {
                Content = oView
            };

            await DialogManager.ShowMetroDialogAsync(this, m_oPnlDialog);
        }

        public async void ShowPopChoosingFxAsync(Profile? oProfile)
        {
            PopChoosingFx oView = new(oProfile)
            {
                Name = "m_oPopMapping"
            };
            oView.EventComplete += PopChoosingFx_EventComplete;

            m_oPnlDialog = new CustomDialog
            {
                Content = oView
            };

            await DialogManager.ShowMetroDialogAsync(this, m_oPnlDialog);
        }

        /// <summary>
        /// Each dropped file is imported on its own, so one bad file shows its error and the rest
        /// still import. The list is refreshed once at the end, and the editor shows the last
        /// profile that imported.
        /// </summary>
        private async void m_oMainWindow_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                bool bRefresh = false;
                foreach (var file in files)
                {
                    try
                    {
                        if (await Import(File.OpenText(file)))
                        {
                            bRefresh = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        await DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], ex.Message);
                    }
                }
                if (bRefresh)
                {
                    Refresh();
                    LoadProject();
                }
            }
        }

        /// <summary>
        /// Polls the adaptive-gaming state once a second and updates the switch when it differs. A
        /// round is skipped while m_bWaitRefreshMode is set by a toggle in progress.
        /// </summary>
        private void RefreshMode(CancellationToken oToken)
        {
            Thread oThread = new(() =>
            {
                while (!oToken.IsCancellationRequested) {
                    if (!m_bWaitRefreshMode)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            // Checked again on the UI thread, because closing may have cancelled
                            // the token after this call was queued.
                            if (!oToken.IsCancellationRequested)
                            {
                                var bActif = BindingInput.IsAdaptiveGamingActive();
                                if (m_oTogActif.IsOn != bActif)
                                {
                                    UpdateActive(bActif);
                                }
                            }
                        });
                    }
                    // Waiting on the token's handle instead of sleeping ends the wait at once on
                    // cancel.
                    oToken.WaitHandle.WaitOne(1000);
                }
            })
            { IsBackground = true, Priority = ThreadPriority.Lowest };
            oThread.Start();
        }
    }
}
