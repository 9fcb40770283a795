/*
 * Drives a header control for one input-mapping profile: it shows the profile's name and a popup
 * menu whose buttons edit, duplicate, delete, export or save it, working through the parent
 * MainWindow for dialogs and redraws. The Profile property must be set before the control loads,
 * because the Loaded handler is what fills in the name and adjusts the menu. Persistence goes
 * through BindingInput, where a profile is stored as its ToString text under its Id. The list from
 * DatabaseManager.GetProfiles is kept in step with that store by the save, duplicate and delete
 * paths. Saving a template never overwrites it; a changed template is stored as a new user profile
 * instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using telneno.InputDeviceDB;
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;

namespace telneno.AdaptiveGamingConfigurator
{
    /// <summary>
    /// Interaction logic for InputMapperHeader.xaml
    /// </summary>
    public partial class InputMapperHeader
    {
        #region Attributes

        #region vars

        /// <summary>
        /// Main window used for dialogs, refreshes and profile switching; set by the constructor
        /// and cleared on unload.
        /// </summary>
        private MainWindow m_oFormParent;

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Profile this header shows; Type 0 marks a user profile and any other value a template.
        /// Duplicate replaces it with the copy, while Delete and unload set it to null.
        /// </summary>
        public Profile Profile { get; set; }

        #endregion

        #region CTOR

        public InputMapperHeader(MainWindow oFormParent)
        {
            InitializeComponent();
            m_oFormParent = oFormParent;
        }

        public void SetName(string sName)
        {
            m_oLblName.Text = sName;
        }

        #endregion

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadProfile();
        }

        /// <summary>
        /// Does nothing while Profile is null; otherwise shows the name and removes or restores the
        /// Edit and Delete buttons.
        /// </summary>
        private void LoadProfile()
        {
            if (Profile != null)
            {
                SetName(Profile.Name);
                // Templates cannot be edited in place or deleted, so those menu entries are taken
                // out of the popup. Removing an absent child does nothing, so repeated calls are
                // harmless, and the buttons are put back once the header shows a user profile.
                if (Profile.Type != 0)
                {
                    m_oPnlPopup.Children.Remove(m_oBtnEdit);
                    m_oPnlPopup.Children.Remove(m_oBtnDelete);
                }
                else if (!m_oPnlPopup.Children.Contains(m_oBtnEdit))
                {
                    m_oPnlPopup.Children.Insert(0, m_oBtnEdit);
                    m_oPnlPopup.Children.Add(m_oBtnDelete);
                }
            }
        }

        private void m_oBtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Pending changes are saved first, so the stored text matches the in-memory profile
            // before ShowMsgProfile gets it. LoadProfile afterwards re-reads the name and menu
            // buttons in case they changed.
            m_oBtnEdit_Popup.IsOpen = false;
            QuestionSave(Profile, m_oFormParent);
            m_oFormParent.ShowMsgProfile(Profile);
            LoadProfile();
            m_oFormParent.Refresh();
        }

        private async void m_oBtnDuplicate_Click(object sender, RoutedEventArgs e)
        {
            m_oBtnEdit_Popup.IsOpen = false;

            QuestionSave(Profile, m_oFormParent);

            // Keeps the source profile, because Profile is replaced by the copy below and the
            // clone must come from this reference.
            Profile oProfile = Profile;

            // Load Changed title
            string sResult = await m_oFormParent.ShowInputAsync(string.Format(Application.Current.Resources["MsgDuplicateProfileTitle"] as string, oProfile?.Name), Application.Current.Resources["MsgDuplicateProfileQuestion"] as string, new MetroDialogSettings() { DefaultText = oProfile?.Name });

            // Save Title
            if (!string.IsNullOrWhiteSpace(sResult))
            {
                // The answer is cut to the length limit held in resources, then checked again in
                // case the trimmed result is blank, in which case nothing happens.
                sResult = Tools.TrimProfileName(sResult, (int)(Application.Current.Resources["MaxProfileLength"]));

                if (!string.IsNullOrWhiteSpace(sResult))
                {
                    // Names are compared ignoring case, so if "Racing" exists, an answer of
                    // "racing" shows the error and creates nothing.
                    if (DatabaseManager.GetProfiles().Where(p => p.Name.Equals(sResult, StringComparison.InvariantCultureIgnoreCase)).Any())
                    {
                        await m_oFormParent.ShowMessageAsync(Application.Current.Resources["Error"] as string, Application.Current.Resources["ErrorProfileExists"] as string);
                    }
                    else
                    {
                        // The copy gets a fresh id, the chosen name and Type 0, which makes it an
                        // editable user profile even when the source was a template, so
                        // LoadProfile below restores the Edit and Delete buttons.
                        Profile = (Profile)(oProfile.Clone());
                        Profile.Id = DatabaseManager.GetNextProfileID();
                        Profile.Name = sResult;
                        Profile.Type = 0;
                        Profile.AfterJsonLoad();

                        // SaveNormal finds no stored text for the new id, so it adds the copy to
                        // the store and to the GetProfiles list; only then is the parent switched
                        // to it.
                        Save(Profile, m_oFormParent);
                        m_oFormParent.UpdateActiveProfile(Profile);
                        m_oFormParent.ChangeProfile(Profile);
                        m_oFormParent.Refresh();
                        LoadProfile();
                    }
                }
            }
        }

        private async void m_oBtnDelete_Click(object sender, RoutedEventArgs e)
        {
            m_oBtnEdit_Popup.IsOpen = false;
            // Nothing is removed unless the user confirms with the affirmative button.
            if (await m_oFormParent.ShowMessageAsync(Application.Current.Resources["MsgDeleteProfileTitle"] as string, string.Format(Application.Current.Resources["MsgDeleteProfileQuestion"] as string, this.Profile.Name), MessageDialogStyle.AffirmativeAndNegative) == MessageDialogResult.Affirmative)
            {
                // Delete Profile bindings
                Delete(Profile);

                // Delete profile
                DatabaseManager.GetProfiles().RemoveAll(p => p.Id == Profile.Id);
                // Profile is cleared only after RemoveAll, whose predicate reads Profile.Id while
                // it runs; clearing it earlier would make that predicate fail.
                Profile = null;
                m_oFormParent.ClearProfileParent();
                m_oFormParent.Clear();
                m_oFormParent.Refresh();
            }
        }

        /// <summary>
        /// Opens popup and sets position 
        /// </summary>
        private void m_oBtnDrop_Click(object sender, RoutedEventArgs e)
        {
            OpenPopup((UIElement)sender);
        }

        public void OpenPopup(UIElement sender)
        {
            // A null element opens the popup at the mouse pointer; otherwise the popup drops below
            // that element, as the drop button does.
            if (sender == null)
            {
                m_oBtnEdit_Popup.Placement =  System.Windows.Controls.Primitives.PlacementMode.Mouse;
                m_oBtnEdit_Popup.PlacementTarget = null;
            }
            else
            {
                m_oBtnEdit_Popup.Placement =  System.Windows.Controls.Primitives.PlacementMode.Bottom;
                m_oBtnEdit_Popup.PlacementTarget = sender;
            }
            m_oBtnEdit_Popup.IsOpen = true;
        }

        private async void m_oBtnExport_Click(object sender, RoutedEventArgs e)
        {
            m_oBtnEdit_Popup.IsOpen = false;

            // Pending changes are saved before the file dialog opens.
            QuestionSave(Profile, m_oFormParent);

            // Export profiles submenu
            SaveFileDialog sfd = new SaveFileDialog()
            {
                Filter = Application.Current.Resources["ExtensionDesc"] as string,
                Title = Application.Current.Resources["MsgExport"] as string,
                AddExtension = true,
                FileName = string.Concat(Profile.Name.Split(Path.GetInvalidFileNameChars())) + "." + (string)(Application.Current.Resources["Extension"]),
                DefaultExt = "." + (string)(Application.Current.Resources["Extension"])
            };

            // The suggested file name removes invalid file-name characters by splitting on them
            // and joining the pieces, so "A/B:C" becomes "ABC" plus a dot and the configured
            // extension. The profile is written as indented JSON only when the dialog is confirmed
            // with a non-empty path.
            if (sfd.ShowDialog() == true && sfd.FileName != "")
            {
                File.WriteAllText(sfd.FileName, Profile.ObjectToJson(Formatting.Indented));
                await m_oFormParent.ShowMessageAsync(Application.Current.Resources["Export"] as string, Application.Current.Resources["MsgExportComplete"] as string); ;
            }
        }

        private void m_oBtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Saves through the same path as the menu actions, then compares the profile with the
            // stored text again.
            Save(Profile, m_oFormParent);
            RefreshUpdate();
        }

        #endregion

        /// <summary>
        /// Check for changes in profile
        /// </summary>
        private bool RefreshUpdate()
        {
            if (Profile != null)
            {
                string sDBProfile = BindingInput.GetInstance().GetProfile(Profile.Id);
                // True means there are unsaved changes: either nothing is stored for this id or
                // the serialized profile differs from the stored text. This check is
                // case-sensitive, as in SaveNormal.
                return string.IsNullOrWhiteSpace(sDBProfile) || Profile.ToString() != sDBProfile;
            }
            return false;
        }

        /// <summary>
        /// Compare changes using profile parent
        /// </summary>
        public void QuestionSave()
        {
            // Check changes in Profile
            if (Profile != null)
            {
                // No question is asked here: a non-null Profile is saved straight away.
                Save(Profile, m_oFormParent);
            }
        }

        /// <summary>
        /// Compare changes using profile parameter
        /// </summary>
        public void QuestionSave(Profile oProfile, MainWindow oFormParent)
        {
            // Check changes in Profile
            if (oProfile != null)
            {
                // Same as the parameterless overload, but for whatever profile and parent the
                // click handlers pass in.
                Save(oProfile, oFormParent);
            }
        }

        public void Save(Profile oProfile, MainWindow oFormParent)
        {
            BindingInput oBindingInput = BindingInput.GetInstance();
            // Templates (Type not 0) are compared against the stored template text, and user
            // profiles against their stored profile text.
            if (oProfile.Type != 0)
            {
                SaveTemplate(oProfile, oBindingInput.GetTemplate(oProfile.Id), oFormParent, oBindingInput);
            }
            else
            {
                SaveNormal(oProfile, oProfile.ToString(), oBindingInput);
            }
        }

        private static void SaveNormal(Profile oProfile, string sProfile, BindingInput oBindingInput)
        {
            // The stored text for this id decides the action. If none is stored, the profile is
            // added and put in the GetProfiles list. If the stored text differs case-sensitively,
            // the profile is updated. If it is identical, nothing is written. Either write also
            // makes this id the active profile.
            string sOriginalProfile = oBindingInput.GetProfile(oProfile.Id);
            if (string.IsNullOrWhiteSpace(sOriginalProfile))
            {
                // No existe el perfil, se debe guardar
                oBindingInput.AddProfile(sProfile);
                DatabaseManager.GetProfiles().Add(oProfile);
                oBindingInput.SetActiveProfile(oProfile.Id);
            }
            else if (!sProfile.Equals(sOriginalProfile, StringComparison.Ordinal))
            {
                // El perfil es diferente, se actualiza
                oBindingInput.UpdateProfile(sProfile);
                oBindingInput.SetActiveProfile(oProfile.Id);
            }
        }

        private void SaveTemplate(Profile oProfile, string sOriginalTemplate, MainWindow oFormParent, BindingInput oBindingInput)
        {
            // The stored template text is reformatted with JsonFormating and compared with the
            // profile's text ignoring case; if they match, nothing is saved.
            if (!oProfile.ToString().Equals(sOriginalTemplate.JsonFormating<Profile>(), StringComparison.OrdinalIgnoreCase))
            {
                // The changes go to a clone with a new id, a name from GetNextProfileName and Type
                // 0. The stored template stays unchanged and the copy is added as a user profile.
                // The header's own Profile still refers to the template.
                oProfile = (Profile)(oProfile.Clone());
                // Set new name and id
                oProfile.Id = DatabaseManager.GetNextProfileID();
                oProfile.Name = DatabaseManager.GetNextProfileName(oProfile.Name);
                oProfile.Type = 0;
                string sProfile = oProfile.ToString();

                DatabaseManager.ReloadTemplate();
                // Guardar perfil plantilla
                oBindingInput.AddProfile(sProfile);
                DatabaseManager.GetProfiles().Add(oProfile);
                // Mostrar cambios
                oFormParent.ChangeProfile(oProfile);
                oFormParent.Refresh();
                LoadProfile();
            }
        }

        public static void Delete(Profile oProfile)
        {
            BindingInput oBindingInput = BindingInput.GetInstance();
            // Only the stored text is removed here; the delete handler removes the entry from the
            // GetProfiles list itself.
            oBindingInput.DeleteProfile(oProfile.Id);
            oBindingInput.SetActiveProfile("");
        }

        /// <summary>
        /// Reloads original profile from DB
        /// </summary>
        /// <param name="oProfile"></param>
        public void Revert(Profile oProfile)
        {
            Profile oProfileDB;
            // Rebuilds the profile from the text stored under its id with a plain JsonSerializer.
            // RevertProfiles then works with both the in-memory and the stored instance before the
            // parent redraws.
            using (var jsonReader = new JsonTextReader(new StringReader(BindingInput.GetInstance().GetProfile(oProfile.Id))))
            {
                JsonSerializer serializer = new JsonSerializer();
                oProfileDB = serializer.Deserialize<Profile>(jsonReader);
            }
            DatabaseManager.RevertProfiles(oProfile, oProfileDB);
            m_oFormParent.Refresh();
        }

        #region Delete

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Drops the profile, parent and content references on unload; if the control were
            // loaded again, LoadProfile would find no profile and do nothing.
            Profile = null;
            m_oFormParent = null;
            Content = null;
        }

        #endregion
    }
}
