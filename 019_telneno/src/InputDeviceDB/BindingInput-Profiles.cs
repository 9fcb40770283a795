/*
 * Forwards profile and settings requests from BindingInput to its profiles list bindings and sends
 * the resulting settings to the native device API. Profile reads return strings that may be null,
 * while add, update and delete report success as a bool. The two change handlers are registered
 * with the profiles list in the constructor, so each settings or profile change rebuilds the
 * settings and passes them to SetProfile.
 */
#nullable enable

using telneno.InputDeviceSettings;

using static telneno.InputModeControlHelper;

namespace telneno.InputDeviceDB
{
    public partial class BindingInput
    {
        private readonly InputDeviceProfilesListBindings m_oInputDeviceProfilesListBindings;

        public string? GetProfiles()
        {
            return m_oInputDeviceProfilesListBindings.GetProfiles();
        }

        public string? GetProfile(string sProfileId)
        {
            return m_oInputDeviceProfilesListBindings.GetProfile(sProfileId);
        }

        public bool AddProfile(string sProfile)
        {
            return m_oInputDeviceProfilesListBindings.Add(sProfile);
        }

        public bool UpdateProfile(string sProfile)
        {
            return m_oInputDeviceProfilesListBindings.Update(sProfile);
        }

        public bool DeleteProfile(string sProfileId)
        {
            return m_oInputDeviceProfilesListBindings.Delete(sProfileId);
        }

        public void SetActiveProfile(string sProfileId)
        {
            m_oInputDeviceProfilesListBindings.SetActive(sProfileId);
        }

        /// <summary>
        /// The current mode and Active are compared as ints, and any mode other than Active counts
        /// as not active.
        /// </summary>
        public static bool IsActive() { return (int)GetMode() == (int)InputMode.Active; }

        /// <summary>
        /// True selects Active and false selects Discover, and SetMode is called only when this
        /// differs from the current mode.
        /// </summary>
        public static void SetActive(bool bActif)
        {
            InputMode eMode = bActif ? InputMode.Active : InputMode.Discover;
            
            if ((int)eMode != (int)GetMode())
            {
                SetMode(eMode);
            }
        }

        /// <summary>
        /// Mutes the experience when the flag is true, so SetEnableExperience gets its inverse.
        /// </summary>
        public void SetMuteExperience(bool bMuteExperience)
        {
            m_oInputDeviceProfilesListBindings.SetEnableExperience(!bMuteExperience);
        }

        /// <summary>
        /// Passes the location to the effects list and returns its JSON text; a null location is
        /// allowed.
        /// </summary>
        public string? GetEffects(string? sLocation)
        {
            return m_oInputDeviceEffectsListBindings.GetEffectsListAsJson(sLocation);
        }
        
        /// <summary>
        /// Starts from a new default settings object that the profiles list fills in through the
        /// ref parameter, so this code never returns null.
        /// </summary>
        public InputDeviceSettingsManaged? GetSettings()
        {
            InputDeviceSettingsManaged oInputDeviceSettings = new();
            
            m_oInputDeviceProfilesListBindings.GetSettings(ref oInputDeviceSettings);

            return oInputDeviceSettings;
        }
        
        /// <summary>
        /// Both handlers push the whole current settings to the API rather than only the changed
        /// part.
        /// </summary>
        public void OnSettingsChanged()
        {
            m_oInputDeviceApi.SetProfile(GetSettings());
        }

        public void OnProfilesChanged()
        {
            m_oInputDeviceApi.SetProfile(GetSettings());
        }
    }
}
