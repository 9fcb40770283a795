/*
 * Builds the main window of an adaptive gaming configurator: a searchable, categorised list of
 * profiles on the left and a ProfileWindow editor for the selected profile on the right.
 * Selecting, creating, renaming or importing a profile goes through DatabaseManager for storage
 * and BindingInput for the active profile, haptics and VU meter. SelectedProfile and
 * m_oProfileWindow are the shared state; most paths save the old editor, set SelectedProfile, then
 * call Refresh, LoadProject and SetActiveProfile in that order. A background thread polls the
 * adaptive gaming mode once a second. A window message hook lets a second instance hand over file
 * paths to import.
 */
using telneno.InputDeviceDB;
using telneno.InputDeviceSettings;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using static telneno.InputDeviceDB.BindingInput;

namespace telneno.AdaptiveGamingConfigurator
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// The single editor hosted in m_oPnlProfile; Clear disposes it and sets it to null before
        /// LoadProject creates the next one.
        /// </summary>
        ProfileWindow m_oProfileWindow;
        /// <summary>
        /// Shared by the UI thread and the polling thread: while true, the poll skips its update,
        /// so a mode switch in progress is not overwritten.
        /// </summary>
        bool m_bWaitRefreshMode = false;
        public Profile SelectedProfile { get; set; }
        public static nint WindowHandle { get; private set; }
        /// <summary>
        /// Mirrors the state last sent to SetVuMeter; VuMeterEvent drops readings while false.
        /// </summary>
        bool m_bVuMeterRunning = false;
        /// <summary>
        /// Cancelled in m_oMainWindow_Closing to end the polling loop started by RefreshMode.
        /// </summary>
        private readonly CancellationTokenSource m_oSource;
        BitmapImage m_oBmpCustom;
        BitmapImage m_oBmpTemplate;
        /// <summary>
        /// The dialog currently shown by one of the popup methods; the completion handlers hide it
        /// and reset it to null.
        /// </summary>
        CustomDialog m_oPnlDialog;
        /// <summary>
        /// Guard so only one mapping or effect popup can be opened at a time.
        /// </summary>
        bool m_bDialodIsOpen = false;

        public MainWindow()
        {
            m_oSource = new CancellationTokenSource();
            // Pack URIs are built from the entry assembly name so the list icons resolve from that
            // assembly's embedded Img resources.
            m_oBmpCustom = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetEntryAssembly().GetName().Name};component/Img/Icon24-user.png", UriKind.Absolute));
            m_oBmpTemplate = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetEntryAssembly().GetName().Name};component/Img/Icon24-builtin.png", UriKind.Absolute));

            try
            {
                Cursor = Cursors.Wait;
                // Resources must be merged before InitializeComponent, because the XAML and
                // FindResource calls look up styles and strings from them.
                SetLanguageDictionary();
                InitializeComponent();

                Loaded += (s, e) =>
                {
                    // The handle is taken once the window is loaded; HandleMessages compares
                    // incoming messages against this static value.
                    WindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                    var source = HwndSource.FromHwnd(WindowHandle);
                    source?.AddHook(new HwndSourceHook(HandleMessages));
                };

                DWM_WINDOW_CORNER_PREFERENCE preference = DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;
                // EnsureHandle creates the native window before it is shown, so the rounded corner
                // preference applies from the first frame; the size passed is the 4 bytes of the
                // enum value.
                DwmSetWindowAttribute(new WindowInteropHelper(System.Windows.Window.GetWindow(this)).EnsureHandle(), DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE, ref preference, sizeof(uint));

                ShowVersion();
                // One fast storyboard (SpeedRatio 10) is used for both overlay fade in and fade
                // out.
                this.OverlayFadeIn = new Storyboard { SpeedRatio = 10 };
                this.OverlayFadeOut = this.OverlayFadeIn;
                InputModeControlHelper.StartHaptiSyncBgApp();
                // VU meter data arrives through this event for the whole window lifetime and is
                // gated by m_bVuMeterRunning.
                BindingInput.GetInstance().VuMeterEvent += VuMeterEvent;
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern long DwmSetWindowAttribute(nint hwnd, DWMWINDOWATTRIBUTE attribute, ref DWM_WINDOW_CORNER_PREFERENCE pvAttribute, uint cbAttribute);

        /// <summary>
        /// Runs once the window has rendered: loads the stored active profile first, then listens
        /// for active profile changes, starts the mode polling thread and fills the list.
        /// </summary>
        private void m_oMainWindow_ContentRendered(object sender, EventArgs e)
        {
            UpdateActiveProfile();
            BindingInput.GetInstance().OnActiveProfileEvent += SettingsChanged;

            RefreshMode(m_oSource.Token);
            Refresh();
        }

        /// <summary>
        /// Raised by BindingInput, possibly off the UI thread, so all work is marshalled with
        /// Dispatcher.Invoke. The haptic toggle is always synced, but the editor is only reloaded
        /// when the active id differs from the current selection, which avoids reloading after this
        /// window set the profile itself.
        /// </summary>
        private void SettingsChanged(object sender, InputDeviceSettings.InputDeviceSettingsManaged e)
        {
            Dispatcher.Invoke(() =>
            {
                UpdateMute(e.m_bSetEnableExperience);
                
                if (SelectedProfile?.Id != e.m_sActiveProfileId)
                {
                    UpdateActiveProfile(e.m_sActiveProfileId);
                    LoadProject();
                }
            });
        }

        /// <summary>
        /// Replaces the editor with a new ProfileWindow for SelectedProfile; with no selection the
        /// panel is just left empty. On a load failure the partly built editor is removed again and
        /// the exception message is shown in the ErrorProfileLoading dialog.
        /// </summary>
        public async void LoadProject()
        {
            Clear();

            if (SelectedProfile is not null)
            {
                try
                {
                    m_oProfileWindow = new ProfileWindow(this)
                    {
                        Profile = SelectedProfile,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        Margin = new Thickness(0)
                    };
                    m_oPnlProfile.Children.Add(m_oProfileWindow);
                    m_oProfileWindow.Load();
                }
                catch (Exception ex)
                {
                    Clear();
                    await DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], string.Format((string)Application.Current.Resources["ErrorProfileLoading"], ex.Message));
                }
            }
        }

        /// <summary>
        /// Startup path: with no settings or a blank active id the haptic toggle is turned off and
        /// no profile is loaded; otherwise the toggle, the selection and the editor follow the
        /// stored settings.
        /// </summary>
        private void UpdateActiveProfile()
        {
            InputDeviceSettingsManaged? oSettings = BindingInput.GetInstance().GetSettings();
            if (oSettings is null || string.IsNullOrWhiteSpace(oSettings.Value.m_sActiveProfileId))
            {
                UpdateMute(false);
                return;
            }

            UpdateMute(oSettings.Value.m_bSetEnableExperience);
            UpdateActiveProfile(oSettings.Value.m_sActiveProfileId);
            this.LoadProject();
        }

        /// <summary>
        /// Only forgets the selection; the editor panel is left as is.
        /// </summary>
        public void ClearProfileParent()
        {
            SelectedProfile = null;
        }

        /// <summary>
        /// Rebuilds the whole list. SelectionChanged is detached during the rebuild so clearing
        /// items and adding a pre-selected item do not trigger a profile change and save.
        /// </summary>
        public void Refresh()
        {
            // us lock to ensure refresh process can't be called twice in same time
            lock (m_oPnlProjects)
            {
                m_oPnlProjects.SelectionChanged -= m_oPnlProjects_SelectionChanged;
                m_oPnlProjects.Items.Clear();

                // Custom profiles come from one list; templates, tests and tutorials are split out
                // of the template list by their Type.
                List<Profile> aCustomProfiles = DatabaseManager.GetProfiles();
                List<Profile> aTemplates = DatabaseManager.GetTemplateProfiles();

                RefreshProfiles(aCustomProfiles, (string)Application.Current.Resources["ProfileCustom"], m_oBmpCustom, true, eProfileType.Custom, Properties.Settings.Default.CollapseCustom);
                RefreshProfiles(aTemplates.Where(t => t.Type == eProfileType.Template).ToList(), (string)Application.Current.Resources["ProfileIntegrated"], m_oBmpTemplate, false, eProfileType.Template, Properties.Settings.Default.CollapseTemplate);
                RefreshProfiles(aTemplates.Where(t => t.Type == eProfileType.Test).ToList(), (string)Application.Current.Resources["ProfileTest"], m_oBmpTemplate, false, eProfileType.Test, Properties.Settings.Default.CollapseTest);
                RefreshProfiles(aTemplates.Where(t => t.Type == eProfileType.Tutorial).ToList(), (string)Application.Current.Resources["ProfileTutorial"], m_oBmpTemplate, false, eProfileType.Tutorial, Properties.Settings.Default.CollapseTutorial);
                
                // SelectedIndex is -1 when the selected profile was not added, for example because
                // it is filtered out by the search or its category is collapsed; the first profile
                // is then picked instead.
                if (m_oPnlProjects.SelectedIndex is -1)
                    SelectFirstItem(aCustomProfiles.Count() > 0);
                else if (Memory.ScrollListProfiles is not null)
                    m_oPnlProjects.PointFromScreen(new Point(0, Memory.ScrollListProfiles.Value));
                else if (m_oPnlProjects.SelectedItem is not null)
                    m_oPnlProjects.ScrollIntoView(m_oPnlProjects.SelectedItem);

                m_oPnlProjects.SelectionChanged += m_oPnlProjects_SelectionChanged;
            }
        }

        /// <summary>
        /// Picks and loads the first profile shown in the list, saving the current one first
        /// through ChangeProfileWithSave.
        /// </summary>
        private void SelectFirstItem(bool bHasCustomProfiles = true)
        {
            if (m_oPnlProjects.Items.Count >= 2)
            {
                // Index 0 is always the custom header, because that category is forced visible.
                // With custom profiles, index 1 is the first one. Without them, index 1 is the
                // next header and index 2, if any, its first profile. The Tag check below skips
                // the pick when that item is a header.
                ListViewItem oFirstItem = !bHasCustomProfiles && m_oPnlProjects.Items.Count > 2
                    ? (ListViewItem)m_oPnlProjects.Items[2]
                    : (ListViewItem)m_oPnlProjects.Items[1];

                if (oFirstItem.Tag is Profile oProfile)
                {
                    oFirstItem.IsSelected = true;
                    ChangeProfileWithSave(oProfile);
                }
            }
        }

        /// <summary>
        /// Adds one category header and, unless collapsed, its profiles sorted by name. nTotalCount
        /// is taken before the search filter, so the header shows filtered over total, for example
        /// (2/5) when the search matches two of five profiles. A forced category shows its header
        /// even with no profiles; the others appear only when they have at least one profile, even
        /// if the search hides all of them.
        /// </summary>
        public void RefreshProfiles(List<Profile> cProjects, string sCat, BitmapImage oBmp, bool bForceShowCat, eProfileType eType, bool bCollapse)
        {
            int nTotalCount = cProjects!.Count();
            if (!string.IsNullOrWhiteSpace(m_oTxtSearch.Text))
                cProjects = cProjects.Where(p => p.Name.Contains(m_oTxtSearch.Text, StringComparison.OrdinalIgnoreCase)).ToList();

            if (bForceShowCat)
                m_oPnlProjects.Items.Add(GetCategorie(sCat, nTotalCount, cProjects.Count(), eType, bCollapse));

            // aucun projet on ignore la suite
            if (nTotalCount > 0)
            {
                cProjects = cProjects.OrderBy(p => p.Name).ToList();
                if (!bForceShowCat)
                    m_oPnlProjects.Items.Add(GetCategorie(sCat, nTotalCount, cProjects.Count(), eType, bCollapse));
                
                if (!bCollapse)
                {
                    foreach (Profile oProject in cProjects)
                        m_oPnlProjects.Items.Add(GetProfile(oProject, oBmp, this.SelectedProfile is not null && oProject.Id.Equals(this.SelectedProfile.Id, StringComparison.OrdinalIgnoreCase)));
                }
            }
        }

        /// <summary>
        /// Builds a profile row with icon and name; the Tag holds the Profile, which is how
        /// selection handling tells rows from headers.
        /// </summary>
        private ListViewItem GetProfile(Profile oProject, BitmapImage oImg, bool bSelected)
        {
            var oInfo = new StackPanel { Orientation = Orientation.Horizontal };

            // A tooltip is set only when the name is longer than the MinProfileLengthToolTip
            // resource; null means no tooltip.
            string sTooltip = oProject.Name.Length > (int)Application.Current.Resources["MinProfileLengthToolTip"] ? oProject.Name : null;

            oInfo.Children.Add(new System.Windows.Controls.Image {
                Source = oImg, Width = 20, Height = 20, VerticalAlignment = System.Windows.VerticalAlignment.Center
            });
            oInfo.Children.Add(new TextBlock { Text = oProject.Name, VerticalAlignment = System.Windows.VerticalAlignment.Center, ToolTip = sTooltip });

            return new ListViewItem
            {
                Tag = oProject,
                Content = oInfo,
                ToolTip = sTooltip,
                IsSelected = bSelected,
                Style = FindResource("TelveroListBoxItem") as Style
            };
        }

        /// <summary>
        /// Builds a header row; the Tag holds the eProfileType, and the arrow points right when
        /// collapsed and down when expanded.
        /// </summary>
        private ListViewItem GetCategorie(string sName, int nTotal, int nCount, eProfileType eType, bool bCollapse)
        {
            var oInfo = new StackPanel { Orientation = Orientation.Horizontal };
            if (bCollapse)
                oInfo.Children.Add(new TextBlock { Style = FindResource("TelveroTextArrowRight") as Style });
            else
                oInfo.Children.Add(new TextBlock { Style = FindResource("TelveroTextArrowDown") as Style });

            oInfo.Children.Add(new TextBlock { Text = sName ?? "", Style = FindResource("TelveroTextCat") as Style });
            oInfo.Children.Add(new TextBlock { Text = $" ({nCount}/{nTotal})", Style = FindResource("TelveroTextCount") as Style });
            
            return new ListViewItem { Content = oInfo, Tag = eType, Style = FindResource("TelveroListBoxCat") as Style };
        }

        /// <summary>
        /// Selecting a profile row switches profile; selecting a header toggles that category's
        /// collapse setting and rebuilds the list. Monitor locks are reentrant on the same thread,
        /// so the Refresh call inside this lock does not block.
        /// </summary>
        private void m_oPnlProjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // us lock to ensure refresh process can't be called twice in same time
            lock (m_oPnlProjects)
            {
                // ignore deselect item
                if (e.AddedItems.Count > 0)
                {
                    try
                    {
                        var oListBoxItem = (ListBoxItem)e.AddedItems[0];
                        if (oListBoxItem.Tag is Profile oProfile)
                        {
                            ChangeProfileWithSave(oProfile);
                        }
                        else if (oListBoxItem.Tag is eProfileType eType)
                        {
                            // The setting name is built from the enum name, for example Custom
                            // gives CollapseCustom, matching the settings read in Refresh.
                            string sProp = "Collapse" + Enum.GetName(eType);
                            object oResult = Properties.Settings.Default[sProp];
                            // A missing or false value becomes true and true becomes false.
                            Properties.Settings.Default[sProp] = oResult is true ? false : true;
                            Properties.Settings.Default.Save();
                            Refresh();
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure in switching or toggling is swallowed and the selection
                        // event simply ends.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the current editor before switching, but only when a different Profile instance is
        /// chosen, so reselecting the same object does not save. Nothing happens while the editor
        /// is still loading.
        /// </summary>
        public void ChangeProfileWithSave(Profile oProfile, bool bDoSave = true)
        {
            if (m_oProfileWindow?.IsInLoad is true)
                return;

            if (bDoSave && SelectedProfile is not null && !object.ReferenceEquals(SelectedProfile, oProfile))
            {
                m_oProfileWindow?.Save();
            }

            ChangeProfile(oProfile);
        }

        /// <summary>
        /// Sets the selection, clears Memory, rebuilds the editor, then tells BindingInput the new
        /// active id; the wait cursor is reset even if loading throws.
        /// </summary>
        public void ChangeProfile(Profile oProfile)
        {
            try
            {
                Cursor = Cursors.Wait;
                SelectedProfile = oProfile;
                Memory.Clear();
                LoadProject();
                BindingInput.GetInstance().SetActiveProfile(SelectedProfile.Id);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// The editor is removed from the panel before it is disposed, and UpdateLayout applies the
        /// empty panel at once.
        /// </summary>
        public void Clear()
        {
            m_oPnlProfile.Children.Clear();
            if (m_oProfileWindow is not null)
            {
                m_oProfileWindow.Dispose();
                m_oProfileWindow = null;
            }
            this.UpdateLayout();
        }

        /// <summary>
        /// Saves the open profile before asking for a new profile name.
        /// </summary>
        private void NewProfile_Click(object sender, RoutedEventArgs e)
        {
            m_oProfileWindow?.Save();
            ShowMsgProfile(null);
        }

        /// <summary>
        /// With null it creates a new custom profile; otherwise it renames the given one, with its
        /// current name as the default text.
        /// </summary>
        public async void ShowMsgProfile(Profile oProfile = null)
        {
            string sResult;
            var oSettings = new MetroDialogSettings { CustomResourceDictionary = new ResourceDictionary() { Source = new Uri("..\\Theme\\SkinInputTelvero.xaml", UriKind.Relative) } };

            if (oProfile is null)
            {
                sResult = await this.ShowInputAsync((string)Application.Current.Resources["MsgAddProfileTitle"], (string)Application.Current.Resources["MsgAddProfileQuestion"], oSettings);
            }
            else
            {
                oSettings.DefaultText = oProfile.Name;
                sResult = await this.ShowInputAsync((string)Application.Current.Resources["MsgUpdateProfileTitle"], string.Format((string)Application.Current.Resources["MsgUpdateProfileQuestion"], oProfile.Name), oSettings);
            }

            // The answer is trimmed to MaxProfileLength; a blank result leaves everything
            // unchanged.
            sResult = Tools.TrimProfileName(sResult, (int)Application.Current.Resources["MaxProfileLength"]);
            if (!string.IsNullOrWhiteSpace(sResult))
            {
                bool bIsNewProfile = false;
                if (oProfile is null)
                {
                    // The new profile gets its id before the duplicate check; if that check fails
                    // the object is dropped without being stored.
                    oProfile = new Profile { Id = DatabaseManager.GetNextProfileID(), Type = eProfileType.Custom };
                    bIsNewProfile = true;
                }

                // Names are compared ignoring case, and the profile itself is excluded by
                // reference, so a rename that changes only letter case is accepted.
                if (DatabaseManager.GetProfiles()
                        .Where(p => !object.ReferenceEquals(p, oProfile) && p.Name.Equals(sResult, StringComparison.InvariantCultureIgnoreCase))
                        .Any())
                    {
                        await DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], (string)Application.Current.Resources["ErrorProfileExists"]);
                        return;
                    }

                oProfile.Name = sResult;
                if (bIsNewProfile)
                {
                    // Only a new profile is added to the stored list and announced to
                    // BindingInput; a rename just changes the Name of the existing object.
                    DatabaseManager.GetProfiles().Add(oProfile);
                    BindingInput.GetInstance().AddProfile(oProfile.ToString());
                }
                Memory.ClearProfilesList();
                SelectedProfile = oProfile;
                Refresh();
                LoadProject();
                BindingInput.GetInstance().SetActiveProfile(SelectedProfile.Id);
            }
        }

        /// <summary>
        /// Stops the polling thread and saves the open profile before the window closes.
        /// </summary>
        private void m_oMainWindow_Closing(object sender, CancelEventArgs e)
        {
            m_oSource.Cancel();
            m_oProfileWindow?.Save();
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // Several files can be chosen; each is imported in turn by Import.
            OpenFileDialog oFileDialog = new OpenFileDialog
            {
                Filter = (string)Application.Current.Resources["ExtensionDesc"],
                Title = (string)Application.Current.Resources["MsgGetFile"],
                Multiselect = true
            };

            if (oFileDialog.ShowDialog() == true)
            {
                Import(oFileDialog.FileNames);
            }
        }

        private void m_oMainWindow_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Import((string[])e.Data.GetData(DataFormats.FileDrop));
            }
        }

        /// <summary>
        /// Each file is imported on its own: an error on one file is shown in a dialog and the loop
        /// moves on to the next. The list and editor are rebuilt only when at least one import
        /// succeeded, and SelectedProfile is then the last profile imported.
        /// </summary>
        private async void Import(string[] aFiles)
        {
            bool bRefresh = false;

            foreach (string sFile in aFiles)
            {
                try
                {
                    // The JsonTextReader built in Import takes over this stream; disposing it also
                    // closes the file, since Json.NET readers close their input by default.
                    if (await Import(File.OpenText(sFile)))
                        bRefresh = true;
                }
                catch (Exception ex)
                {
                    await DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], ex.Message);
                }
            }

            if (bRefresh)
            {
                this.Refresh();
                this.LoadProject();
                BindingInput.GetInstance().SetActiveProfile(SelectedProfile.Id);
            }
        }

        /// <summary>
        /// Reads one profile from JSON, asks for its name with the trimmed imported name as
        /// default, and adds it as a new profile. Returns false after showing an error when the
        /// name is blank or already used, ignoring case.
        /// </summary>
        private async Task<bool> Import(StreamReader oFile)
        {
            using (JsonTextReader oReader = new JsonTextReader(oFile))
            {
                //load json content to json object
                JsonSerializer oSerializer = new JsonSerializer();
                Profile oNewProfile = oSerializer.Deserialize<Profile>(oReader);

                oNewProfile.Name = await this.ShowInputAsync((string)Application.Current.Resources["MsgImportProfileTitle"], (string)Application.Current.Resources["MsgImportProfileQuestion"], 
                    new MetroDialogSettings { DefaultText = Tools.TrimProfileName(oNewProfile.Name, (int)Application.Current.Resources["MaxProfileLength"]) });

                oNewProfile.Name = Tools.TrimProfileName(oNewProfile.Name, (int)Application.Current.Resources["MaxProfileLength"]);
                if (string.IsNullOrWhiteSpace(oNewProfile.Name))
                {
                    await DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], (string)Application.Current.Resources["ErrorProfileEmpty"]);
                    return false;
                }

                if (DatabaseManager.GetProfiles()
                        .Where(p => p.Name.Equals(oNewProfile.Name, StringComparison.InvariantCultureIgnoreCase))
                        .Any())
                {
                    await DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], (string)Application.Current.Resources["ErrorProfileExists"]);
                    return false;
                }

                // A fresh id is always assigned, so an id stored in the file is not used.
                oNewProfile.Id = DatabaseManager.GetNextProfileID();
                oNewProfile.AfterJsonLoad();

                DatabaseManager.GetProfiles().Add(oNewProfile);
                BindingInput.GetInstance().AddProfile(oNewProfile.ToString());
                SelectedProfile = oNewProfile;
                return true;
            }
        }

        /// <summary>
        /// Sets the haptic switch, which also raises its Toggled handler and sends the value to
        /// BindingInput.
        /// </summary>
        private void UpdateMute(bool bValue)
        {
            m_oTogHapticEnabled.IsOn = bValue;
        }

        /// <summary>
        /// Resolves an id to a stored profile and makes it active. A lookup failure is logged, the
        /// editor cleared, an error shown without waiting for it, and the selection reset; a blank
        /// id just clears the selection.
        /// </summary>
        public void UpdateActiveProfile(string sId)
        {
            if (!string.IsNullOrWhiteSpace(sId))
            {
                try
                {
                    UpdateActiveProfile(DatabaseManager.GetProfile(sId));
                }
                catch (Exception ex)
                {
                    ex.LogErrorAsync($"Error loading profile with ID: {sId}");
                    Clear();
                    _ = DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], String.Format((string)Application.Current.Resources["ErrorProfileLoading"], ex.Message));
                    SelectedProfile = null;
                }
            }
            else
            {
                SelectedProfile = null;
            }
        }

        /// <summary>
        /// A non-null profile is sent to BindingInput as active and selected; null only clears the
        /// selection.
        /// </summary>
        public void UpdateActiveProfile(Profile oProfile)
        {
            if (oProfile is not null)
            {
                BindingInput.GetInstance().SetActiveProfile(oProfile.Id);
                SelectedProfile = oProfile;
            }
            else
            {
                SelectedProfile = null;
            }
        }

        /// <summary>
        /// Replaces all merged dictionaries. Later dictionaries win for the same key, so French
        /// strings, when the culture starts with fr, override English while English still supplies
        /// any missing key, and the app skins override the MahApps theme.
        /// </summary>
        static void SetLanguageDictionary()
        {
            Collection<ResourceDictionary> aRessources = Application.Current.Resources.MergedDictionaries;
            aRessources.Clear();
            aRessources.Add(new ResourceDictionary() { Source = new Uri("..\\Properties\\Config.xaml", UriKind.Relative) });

            aRessources.Add(new ResourceDictionary() { Source = new Uri("..\\App_GlobalRessource\\En.xaml", UriKind.Relative) });
            if (Thread.CurrentThread.CurrentCulture.ToString().StartsWith("fr", StringComparison.OrdinalIgnoreCase))
            {
                aRessources.Add(new ResourceDictionary() { Source = new Uri("..\\App_GlobalRessource\\Fr.xaml", UriKind.Relative) });
            }
            // Get default theme
            aRessources.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Themes/Dark.Orange.xaml") });
            aRessources.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Controls.xaml") });
            aRessources.Add(new ResourceDictionary() { Source = new Uri("..\\Theme\\SkinMetroTelvero.xaml", UriKind.Relative) });
            aRessources.Add(new ResourceDictionary() { Source = new Uri("..\\Theme\\SkinTelvero.xaml", UriKind.Relative) });
        }

        /// <summary>
        /// Keeps the list scroll offset in Memory; Refresh reads it to decide how to restore the
        /// list position.
        /// </summary>
        private void m_oScrollProjects_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            Memory.ScrollListProfiles = e.VerticalOffset;
        }

        private void m_oBtnAddFx_Click(object sender, RoutedEventArgs e)
        {
            m_oProfileWindow?.AddFX();
        }

        private void m_oBtnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            m_oProfileWindow?.AddGroup();
        }

        /// <summary>
        /// Closes the mapping popup: the handler is detached, the content released and the dialog
        /// hidden, then the accepted input is passed to the editor together with the IntentionCall
        /// stored in the popup Tag.
        /// </summary>
        private void PopMapping_InputAccepted(object sender, PopMapping.EventInputArgs e)
        {
            PopMapping oPopMapping = (PopMapping)m_oPnlDialog.Content;
            oPopMapping.InputAccepted -= PopMapping_InputAccepted;
            m_oPnlDialog.Content = null;
            this.HideMetroDialogAsync(m_oPnlDialog);
            m_oPnlDialog = null;

            PopMapping.IntentionCall oCall = oPopMapping.Tag as PopMapping.IntentionCall;
            if (oCall is not null)
            {
                m_oProfileWindow.Input(e, oCall);
            }
        }

        /// <summary>
        /// Closes the effect chooser and adds the effect when the popup's DialogResult is true;
        /// when DialogResult is null, the test falls back to whether an effect was passed.
        /// </summary>
        private void PopChoosingFx_EventComplete(object sender, Effect oEffect)
        {
            PopChoosingFx oPopChoosingFx = (PopChoosingFx)m_oPnlDialog?.Content;

            if (oPopChoosingFx?.DialogResult ?? oEffect is not null)
            {
                m_oProfileWindow.AddFX(oPopChoosingFx.Profile, oEffect);
            }

            oPopChoosingFx.EventComplete -= PopChoosingFx_EventComplete;
            m_oPnlDialog.Content = null;
            this.HideMetroDialogAsync(m_oPnlDialog);
            m_oPnlDialog = null;
        }

        /// <summary>
        /// Sends the haptic switch state to BindingInput, both on user clicks and on UpdateMute.
        /// </summary>
        private void m_oTogMute_Toggled(object sender, RoutedEventArgs e)
        {
            BindingInput.GetInstance().SetHapticEnabled(m_oTogHapticEnabled.IsOn);
        }

        /// <summary>
        /// Turns adaptive gaming on. m_bWaitRefreshMode blocks a second click and pauses the
        /// polling update until the switch is done. A generic error is shown only when no specific
        /// message was shown for the exit code and the mode is still off.
        /// </summary>
        private void m_oBtnEnableAdaptiveGaming_Clicked(object sender, RoutedEventArgs e)
        {
            if (m_bWaitRefreshMode)
                return;

            try
            {
                m_bWaitRefreshMode = true;
                Cursor = Cursors.Wait;
                ExitCode eResult = BindingInput.SetAdaptiveGaming(true);
                bool bIsActive = BindingInput.IsAdaptiveGamingActive();
                if (!InputModeControlErrorMsg(eResult) && !bIsActive)
                {
                    Cursor = Cursors.Arrow;
                    _ = DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], (string)Application.Current.Resources["ErrorSwitchAdaptiveGaming"]);
                }

                UpdateActive(bIsActive);
            }
            finally
            {
                m_bWaitRefreshMode = false;
                Cursor = Cursors.Arrow;
                // After the switch, the current haptic switch value is applied again if the mode
                // is active.
                if (BindingInput.IsAdaptiveGamingActive())
                {
                    BindingInput.GetInstance().SetHapticEnabled(m_oTogHapticEnabled.IsOn);
                }
            }
        }

        /// <summary>
        /// Maps a failing exit code to a localized message with the numeric code, shows it and
        /// returns true; any other code shows nothing and returns false. The first group of codes
        /// uses ErrorChangeInputMode, the second ErrorChangeHelper.
        /// </summary>
        private bool InputModeControlErrorMsg(ExitCode eValue)
        {
            string sMsg = null;
            switch (eValue)
            {
                case ExitCode.Cancel: sMsg = (string)Application.Current.Resources["CancelChangeInputMode"]; break;
                case ExitCode.ErrorParsingFailed:
                case ExitCode.ErrorInvalidArgument:
                case ExitCode.ErrorCommandFailed:
                case ExitCode.ErrorUnknownInputMode:
                    sMsg = string.Format((string)Application.Current.Resources["ErrorChangeInputMode"], (int)eValue); break;

                case ExitCode.ErrorException:
                case ExitCode.ErrorProcessNotFound:
                case ExitCode.ErrorFailedToStartProcess:
                case ExitCode.ErrorInvalidExitCode:
                case ExitCode.ErrorWaitingForProcess:
                    sMsg = string.Format((string)Application.Current.Resources["ErrorChangeHelper"], (int)eValue); break;
            }

            if (!string.IsNullOrWhiteSpace(sMsg))
            {
                Cursor = Cursors.Arrow;
                _ = DialogManager.ShowMessageAsync(this, (string)Application.Current.Resources["Error"], sMsg);
                return true;
            }
            return false;
        }

        /// <summary>
        /// When the mode is active the banner row collapses to 0 and the haptic switch is enabled;
        /// otherwise the banner gets the BannerHeight resource, or 45 when it is missing, and the
        /// switch is disabled. The VU meter follows the same state.
        /// </summary>
        private void UpdateActive(bool bIsActive)
        {
            RowDefinition row = m_oGridWindow.RowDefinitions[0];
            row.Height = new GridLength(bIsActive ? 0 : (base.FindResource("BannerHeight") as double?) ?? 45);
            m_oDockBanner.IsEnabled = !bIsActive;
            m_oTogHapticEnabled.IsEnabled = bIsActive;
            //Enable VuMeter
            BindingInput.GetInstance().SetVuMeter(bIsActive);
            m_bVuMeterRunning = bIsActive;
        }

        /// <summary>
        /// Haptics are switched off while the popup is open. WaitUntilUnloadedAsync keeps the
        /// method waiting until the dialog is gone, so the finally block only runs after the popup
        /// has closed.
        /// </summary>
        public async void ShowPopupMappingAsync(PopMapping.IntentionCall oIntentionCall)
        {
            if (m_bDialodIsOpen)
                return;

            m_bDialodIsOpen = true;
            bool bIsHapticEnabled = m_oTogHapticEnabled.IsOn;
            try
            {
                // Haptics are muted for the mapping popup and turned back on in finally, once the
                // popup has closed, only if they were on before.
                if (bIsHapticEnabled)
                    BindingInput.GetInstance().SetHapticEnabled(false);

                PopMapping oPopMapping = new PopMapping() { Name = "m_oPopMapping", Tag = oIntentionCall };
                oPopMapping.InputAccepted += PopMapping_InputAccepted;

                m_oPnlDialog = new CustomDialog() { Content = oPopMapping };
                await this.ShowMetroDialogAsync(m_oPnlDialog);
                await m_oPnlDialog.WaitUntilUnloadedAsync();
            }
            finally
            {
                if (bIsHapticEnabled)
                    BindingInput.GetInstance().SetHapticEnabled(true);
                m_bDialodIsOpen = false;
            }
        }

        /// <summary>
        /// Titles come from the selector texts when no profile is given and from the add effect
        /// texts otherwise. This awaits only the showing, so the open flag is cleared once the
        /// dialog is on screen; PopChoosingFx_EventComplete closes it.
        /// </summary>
        public async void ShowPopChoosingFxAsync(Profile oProfile)
        {
            if (m_bDialodIsOpen)
                return;

            m_bDialodIsOpen = true;
            try
            {
                PopChoosingFx oPopChoosingFx = new PopChoosingFx(oProfile) { Name = "m_oPopMapping" };
                oPopChoosingFx.m_oLblTitle.Content = (string)Application.Current.Resources[oProfile is null ? "MsgAddEffectSelectorTitle" : "MsgAddEffectTitle"];
                oPopChoosingFx.m_oLblQuestion.Content = string.Format((string)Application.Current.Resources[oProfile is null ? "MsgAddEffectSelectorQuestion" : "MsgAddEffectQuestion"], oProfile?.Name);

                oPopChoosingFx.EventComplete += PopChoosingFx_EventComplete;

                m_oPnlDialog = new CustomDialog() { Content = oPopChoosingFx };
                await this.ShowMetroDialogAsync(m_oPnlDialog);
            }
            finally
            {
                m_bDialodIsOpen = false;
            }
        }

        /// <summary>
        /// Starts a low priority background thread that checks the adaptive gaming state about once
        /// a second and updates the banner on the UI thread. Being a background thread, it does not
        /// keep the process alive.
        /// </summary>
        void RefreshMode(CancellationToken oToken)
        {
            var oThread = new Thread(() =>
            {
                try
                {
                    while (!oToken.IsCancellationRequested)
                    {
                        if (!m_bWaitRefreshMode)
                            Dispatcher.Invoke(() =>
                            {
                                // The token is checked again on the UI thread, because closing may
                                // have begun while the call was waiting on the dispatcher.
                                if (oToken.IsCancellationRequested)
                                    return;

                                bool bIsActive = BindingInput.IsAdaptiveGamingActive();
                                try
                                {
                                    m_bWaitRefreshMode = true;
                                    UpdateActive(bIsActive);
                                }
                                finally { m_bWaitRefreshMode = false; }
                            });
                        // Waiting on the token handle instead of sleeping lets cancellation end
                        // the wait at once.
                        oToken.WaitHandle.WaitOne(1000);
                    }
                }
                catch (Exception ex)
                {
                    ex.LogErrorAsync($"Critical Exeption on RefreshMode {ex.Message} + {ex.InnerException?.Message}");
                }
            });
            oThread.IsBackground = true;
            oThread.Priority = ThreadPriority.Lowest;
            oThread.Start();
        }

        /// <summary>
        /// Readings are dropped unless the VU meter is running; the editor receives a copy of the
        /// array.
        /// </summary>
        public void VuMeterEvent(object sender, BindingInput.VuMeter[] aVuMeters)
        {
            if (!m_bVuMeterRunning)
                return;

            m_oProfileWindow?.VuMeterEvent(aVuMeters.ToArray());
        }

        /// <summary>
        /// Each keystroke rebuilds the list with the new search filter.
        /// </summary>
        private void m_oTxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.Refresh();
        }

        private void ShowVersion()
        {
            Version oCurrentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            m_oTxtVersion.Content = $"v{oCurrentVersion.Major}.{oCurrentVersion.Minor}.{oCurrentVersion.MajorRevision}.{oCurrentVersion.MinorRevision}";
        }

        /// <summary>
        /// Does nothing while no editor exists or it is loading; otherwise the header popup of the
        /// editor is opened.
        /// </summary>
        private void m_oPnlProjects_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (m_oProfileWindow?.IsInLoad ?? true)
                return;

            m_oProfileWindow.m_oHeader.OpenPopup(null);
        }

        /// <summary>
        /// Imports file paths passed to the app, but only when the running main window is this
        /// MainWindow.
        /// </summary>
        public static void HandleParameter(string[] aArgs)
        {
            if (Application.Current?.MainWindow is MainWindow oMainWindow)
            {
                oMainWindow.Import(aArgs);
            }
        }

        /// <summary>
        /// Window hook that receives file paths from another instance: it restores and focuses the
        /// window, then imports the files.
        /// </summary>
        static IntPtr HandleMessages(IntPtr handle, int nMessage, IntPtr wParameter, IntPtr lParameter, ref bool bHandled)
        {
            // Messages for any other window are ignored.
            if (handle != WindowHandle)
                return IntPtr.Zero;

            // handle open .agp file asa another application instance is running
            string sParam = UnsafeNative.GetMessage(nMessage, lParameter);
            if (sParam is not null)
            {
                if (Application.Current.MainWindow is null)
                    return IntPtr.Zero;

                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                {
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                }

                UnsafeNative.SetForegroundWindow(new WindowInteropHelper(Application.Current.MainWindow).Handle);

                string sExt = (string)Application.Current.Resources["Extension"];
                // Paths arrive joined by spaces, so the text is split on the extension followed by
                // a space and the extension is added back to every piece except the last. For
                // "a.ext b.ext" the split gives "a" and "b.ext", and the loop turns the first into
                // "a.ext ".
                string[] aFiles = sParam.Split("." + sExt + " ");
                for (int i = aFiles.Length - 1, n = 0; n < i; ++n)
                    aFiles[n] += "." + sExt + " ";

                HandleParameter(aFiles);

                bHandled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Attribute ids passed to DwmSetWindowAttribute; 33 selects the window corner preference.
        /// </summary>
        public enum DWMWINDOWATTRIBUTE
        {
            DWMWA_WINDOW_CORNER_PREFERENCE = 33,
        }

        /// <summary>
        /// Corner styles accepted for DWMWA_WINDOW_CORNER_PREFERENCE; the constructor asks for
        /// DWMWCP_ROUND.
        /// </summary>
        public enum DWM_WINDOW_CORNER_PREFERENCE
        {
            DWMWCP_DEFAULT = 0,
            DWMWCP_DONOTROUND = 1,
            DWMWCP_ROUND = 2,
            DWMWCP_ROUNDSMALL = 3,
        }
    }
}
