/*
 * A user control shows one profile's name and runs edit, duplicate, delete, export and save
 * actions on it from a popup. A profile lives in two places: the in-memory list from
 * DatabaseManager, and a JSON string held by the BindingInput singleton under the profile's Id.
 * Save serializes with camel-case property names and pushes the string only when no stored copy
 * exists or the text differs. Duplicate builds a deep copy by hand, level by level, then registers
 * it, makes it active and saves it. Revert reads the stored JSON back and hands both versions to
 * DatabaseManager.
 */
using telneno.InputDeviceDB;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace telneno.InputDeviceMapper
{
    /// <summary>
    /// Logique d'interaction pour InputMapperHeader.xaml
    /// </summary>
    public partial class InputMapperHeader : UserControl
    {
        /// <summary>
        /// Parent window, used as the owner of the MahApps dialogs and for refresh and profile
        /// calls; it is cleared when the control unloads.
        /// </summary>
        private MainWindow m_oFormParent;
        /// <summary>
        /// Set by the caller after construction; UserControl_Loaded and LoadProfile read it to show
        /// the name, and a null value leaves the label unchanged.
        /// </summary>
        public Profile Profile { get; set; }

        public InputMapperHeader(MainWindow oFormParent)
        {
            InitializeComponent();

            m_oFormParent = oFormParent;
        }

        public void SetName(string sName)
        {
            m_oLblName.Content = sName;
        }

        /// <summary>
        /// The name is shown only once the control is loaded, so a Profile assigned before loading
        /// still appears.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadProfile();
        }

        private void LoadProfile()
        {
            if (Profile != null)
            {
                SetName(Profile.Name);
            }
        }

        /// <summary>
        /// Closes the popup, lets the parent show its profile dialog, then re-reads the name so the
        /// label follows any change made there before the parent refreshes.
        /// </summary>
        private void m_oBtnEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_oBtnEdit_Popup.IsOpen = false;
            m_oFormParent.ShowMsgProfile(Profile);
            LoadProfile();
            m_oFormParent.Refresh();
        }

        /// <summary>
        /// Saves the current profile first so the stored copy matches what is cloned. Empty or
        /// whitespace input does nothing. Names are compared ignoring case with the invariant
        /// culture, so "Drive" is rejected when "drive" exists.
        /// </summary>
        private async void m_oBtnDuplicate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_oBtnEdit_Popup.IsOpen = false;

            // Save first.
            QuestionSave(Profile);

            var oSource = Profile;

            var sResult = await DialogManager.ShowInputAsync(m_oFormParent, (string)System.Windows.Application.Current.Resources["MsgProfileTitle"], (string)System.Windows.Application.Current.Resources["MsgProfileDuplicate"], new MetroDialogSettings
            {
                DefaultText = oSource?.Name,
            });

            if (!string.IsNullOrWhiteSpace(sResult))
            {
                if (DatabaseManager.GetProfiles().Where(p => p.Name.Equals(sResult, StringComparison.InvariantCultureIgnoreCase)).Any())
                {
                    await DialogManager.ShowMessageAsync(m_oFormParent, (string)System.Windows.Application.Current.Resources["Error"], (string)System.Windows.Application.Current.Resources["ErrorProfileExists"]);
                    return;
                }

                // Create the new profile
                var oClone = new Profile
                {
                    Id = DatabaseManager.GetNextProfileID(),
                    Name = sResult,
                };

                // The clone gets a fresh Id, and each nested profile also gets one from
                // GetNextProfileID, while groups, effects, intentions and parameters keep their
                // source Ids. Every list is rebuilt with new objects, so editing the copy leaves
                // the source untouched.
                foreach (var Group in oSource.Groups)
                {
                    var oProfileGroup = new ProfileGroup 
                    {
                        Id = Group.Id,
                        Name = Group.Name,                         
                    };

                    oClone.AddGroup(oProfileGroup);

                    foreach (var oProfile in Group.Profiles)
                    {
                        var oProfileClone = new Profile
                        {
                            Id = DatabaseManager.GetNextProfileID(),
                            Name = oProfile.Name,
                            Note = oProfile.Note,
                        };

                        oProfileGroup.AddProfile(oProfileClone);

                        foreach (var Effect in oProfile.Effects)
                        {
                            var EffectClone = new ProfileEffect
                            {
                                Id = Effect.Id,
                                EffectType = Effect.EffectType,
                                Enabled = Effect.Enabled,
                                SelectedGenerator = Effect.SelectedGenerator,
                            };

                            foreach (var Intention in Effect.Intentions)
                            {
                                var IntentionClone = new ProfileIntention
                                {
                                    Id = Intention.Id,
                                    SelectedTriggerAction = Intention.SelectedTriggerAction,
                                };

                                foreach (var InputMapping in Intention.InputMappings)
                                {
                                    IntentionClone.InputMappings.Add(new InputMapping
                                    {
                                        ControlId = InputMapping.ControlId,
                                        EventType = InputMapping.EventType,
                                        KeyName = InputMapping.KeyName,
                                        Value = InputMapping.Value,
                                    });
                                }

                                EffectClone.Intentions.Add(IntentionClone);
                            }

                            foreach (var Parameter in Effect.Parameters)
                            {
                                EffectClone.Parameters.Add(new ProfileParameter
                                {
                                    Id = Parameter.Id,
                                    Value = Parameter.Value
                                });
                            }

                            // Called only after intentions and parameters are filled in, so the
                            // hook sees the complete effect.
                            EffectClone.AfterJsonLoad();

                            oProfileClone.Effects.Add(EffectClone);
                        }
                    }

                    // Runs after every nested profile has been added to the group.
                    oProfileGroup.AfterJsonLoad();
                }

                // Top-level effects are copied the same way as nested ones, with Note included;
                // here AfterJsonLoad runs after the effect is added to the clone.
                foreach (var Effect in oSource.Effects)
                {
                    var EffectClone = new ProfileEffect
                    {
                        Id = Effect.Id,
                        EffectType = Effect.EffectType,
                        Enabled = Effect.Enabled,
                        Note = Effect.Note,
                        SelectedGenerator = Effect.SelectedGenerator,
                    };

                    foreach (var Intention in Effect.Intentions)
                    {
                        var IntentionClone = new ProfileIntention
                        {
                            Id = Intention.Id,
                            SelectedTriggerAction = Intention.SelectedTriggerAction,
                        };

                        foreach (var InputMapping in Intention.InputMappings)
                        {
                            IntentionClone.InputMappings.Add(new InputMapping
                            {
                                ControlId = InputMapping.ControlId,
                                EventType = InputMapping.EventType,
                                KeyName = InputMapping.KeyName,
                                Value = InputMapping.Value,
                            });
                        }

                        EffectClone.Intentions.Add(IntentionClone);
                    }

                    foreach (var Parameter in Effect.Parameters)
                    {
                        EffectClone.Parameters.Add(new ProfileParameter
                        {
                            Id = Parameter.Id,
                            Value = Parameter.Value
                        });
                    }

                    oClone.Effects.Add(EffectClone);

                    EffectClone.AfterJsonLoad();
                }

                // From here the control works on the copy, so later saves, exports and deletes
                // target it rather than the source.
                Profile = oClone;

                DatabaseManager.GetProfiles().Add(oClone);

                m_oFormParent.UpdateActiveProfile(oClone);
                // The clone's new Id has no stored copy yet, so Save takes the AddProfile branch
                // and then makes it active.
                Save(oClone);
                LoadProfile();
                m_oFormParent.Refresh();
            }
        }

        /// <summary>
        /// The confirmation text inserts the profile name into the resource format string. On
        /// consent, the stored copy is deleted before the parent is cleared and the in-memory entry
        /// is removed.
        /// </summary>
        private async void m_oBtnDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_oBtnEdit_Popup.IsOpen = false;

            var result = await DialogManager.ShowMessageAsync(m_oFormParent, m_oFormParent.Title, string.Format((string)System.Windows.Application.Current.Resources["MsgDeleteQuestion"], Profile.Name), MessageDialogStyle.AffirmativeAndNegative);
            if (result == MessageDialogResult.Affirmative)
            {
                Delete(Profile);
                m_oFormParent.ClearProfileParent();
                m_oFormParent.Clear();
                DatabaseManager.GetProfiles().Remove(Profile);
                m_oFormParent.Refresh();
            }
        }

        /// <summary>
        /// Opens the action popup; each action handler closes it again before doing its work.
        /// </summary>
        private void m_oBtnDrop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_oBtnEdit_Popup.IsOpen = true;
        }

        /// <summary>
        /// Saves first, then writes the profile as indented camel-case JSON, the same property
        /// naming Save uses but with line breaks. Nothing is written when the dialog is cancelled
        /// or returns an empty file name.
        /// </summary>
        private async void m_oBtnExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_oBtnEdit_Popup.IsOpen = false;
            QuestionSave(Profile);

            var oFileDialog = new SaveFileDialog
            {
                Filter = "Json|*.json",
                Title = (string)System.Windows.Application.Current.Resources["MsgExport"],
            };

            var ResultBox = oFileDialog.ShowDialog();

            if (ResultBox.Value)
            {
                if (oFileDialog.FileName != "")
                {
                    File.WriteAllText(oFileDialog.FileName, JsonConvert.SerializeObject(Profile, new JsonSerializerSettings { Formatting = Formatting.Indented, ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() } }));
                    await DialogManager.ShowMessageAsync(m_oFormParent, (string)System.Windows.Application.Current.Resources["Export"], (string)System.Windows.Application.Current.Resources["MsgExportComplete"]);
                }
            }
        }

        /// <summary>
        /// Saves the profile; the result of RefreshUpdate is not used here.
        /// </summary>
        private void m_oBtnUpdate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Save(Profile);
            RefreshUpdate();
        }

        /// <summary>
        /// Returns true when the stored copy is missing or differs from the compact serialization,
        /// and false for a null Profile. Right after Save the two strings match, so it returns
        /// false.
        /// </summary>
        private bool RefreshUpdate()
        {
            if (Profile != null)
            {
                var Version = JsonConvert.SerializeObject(Profile, new JsonSerializerSettings { Formatting = Formatting.None, ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() } });
                var CurrentVersion = BindingInput.GetInstance().GetProfile(Profile.Id);

                return (string.IsNullOrWhiteSpace(CurrentVersion) || Version != CurrentVersion);
            }

            return false;
        }

        /// <summary>
        /// Saves without any prompt; a null Profile is ignored.
        /// </summary>
        public void QuestionSave()
        {
            if (Profile != null)
            {
                Save(Profile);
            }
        }

        /// <summary>
        /// Static form for any profile, called before duplicate and export; it does nothing on
        /// null.
        /// </summary>
        public static void QuestionSave(Profile oProfile)
        {
            if (oProfile != null)
            {
                Save(oProfile);
            }
        }

        /// <summary>
        /// Compares the compact camel-case JSON with the stored string as exact text. Example: a
        /// new profile with Id 7 finds nothing under 7, so it is added and set active; an unchanged
        /// profile matches its stored string, so no call is made and the active profile is not
        /// changed.
        /// </summary>
        public static void Save(Profile oProfile)
        {
            var Version = JsonConvert.SerializeObject(oProfile, new JsonSerializerSettings { Formatting = Formatting.None, ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() } });

            var oInput = BindingInput.GetInstance();
            var CurrentVersion = oInput.GetProfile(oProfile.Id);

            if (string.IsNullOrWhiteSpace(CurrentVersion))
            {                
                oInput.AddProfile(Version);
                oInput.SetActiveProfile(oProfile.Id);
            }
            else
            {
                if (Version != CurrentVersion)
                {
                    oInput.UpdateProfile(Version);
                    oInput.SetActiveProfile(oProfile.Id);
                }
            }
        }

        /// <summary>
        /// Removes only the stored JSON for the Id; callers remove the profile from the
        /// DatabaseManager list themselves.
        /// </summary>
        public static void Delete(Profile oProfile)
        {
            var oInput = BindingInput.GetInstance();

            oInput.DeleteProfile(oProfile.Id);
        }

        /// <summary>
        /// Rebuilds the last saved version from the JSON held under the profile's Id. Json.NET
        /// matches property names without regard to case by default, so the camel-case text maps
        /// back onto the model. DatabaseManager then applies the old version to the live one before
        /// the parent refreshes.
        /// </summary>
        public void Revert(Profile oProfile)
        {
            var JSONSerializer = new JsonSerializer();

            Profile oOldVersion;

            using (JsonReader jReader = new JsonTextReader(new StringReader(BindingInput.GetInstance().GetProfile(oProfile.Id))))
            {
                oOldVersion = JSONSerializer.Deserialize<Profile>(jReader);
            }

            DatabaseManager.RevertProfiles(oProfile, oOldVersion);

            m_oFormParent.Refresh();
        }

        /// <summary>
        /// Drops the references to the profile, the parent and the content when the control leaves
        /// the visual tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Profile = null;
            m_oFormParent = null;
            Content = null;
        }
    }
}
