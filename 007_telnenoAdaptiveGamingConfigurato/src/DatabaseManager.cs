/*
 * Loads user profiles, template profiles and effects as JSON from the BindingInput singleton and
 * keeps each list cached in a static field until it is cleared. The Get methods load a list the
 * first time it is asked for, and lookups by ID, name or parameter search those cached lists.
 * Loading user profiles always reloads the templates first, so both lists are refreshed together.
 * The rest of the class builds unique profile names and IDs against the cached data, and puts back
 * an edited profile in its old position.
 */
using telneno.InputDeviceDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace telneno.AdaptiveGamingConfigurator
{
    public static class DatabaseManager
    {
        #region Fields

        /// <summary>
        /// User profiles; null means they are not loaded yet, or a load failed before the list was
        /// assigned, so the next GetProfiles call tries again.
        /// </summary>
        private static List<Profile> m_cProfiles;
        private static List<Profile> m_cTemplateProfiles;
        /// <summary>
        /// Effects cache; Clear does not reset it, so effects stay loaded until LoadEffects runs
        /// again.
        /// </summary>
        private static List<Effect> m_cEffects;

        #endregion

        #region Methods : Profile

        /// <summary>
        /// Reloads templates before the user profiles, so GetTemplateProfiles can use this method
        /// to fill its own field.
        /// </summary>
        private static void LoadProfiles()
        {
            ReloadTemplate();
            try
            {
                String json = BindingInput.GetInstance().GetProfiles();
                AsyncLogging.LogDebugAsync("Get profiles\n" + json);
                using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(json)))
                {
                    m_cProfiles = new JsonSerializer().Deserialize<Profiles>(reader).profiles;
                }
                foreach (Profile oProfile in m_cProfiles)
                {
                    // Sets Type to 0 on every user profile, which separates them from templates;
                    // templates keep whatever Type their JSON holds.
                    oProfile.Type = 0;
                    oProfile.AfterJsonLoad();
                }

                return;
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so callers get whatever the field holds,
                // possibly null.
                AsyncLogging.LogErrorAsync(e, "Error while loading Profiles");
                return;
            }
        }

        #endregion

        #region Methods : Effect

        public static void LoadEffects()
        {
            try
            {
                String json = BindingInput.GetInstance().GetEffects("en");
                AsyncLogging.LogDebugAsync("Get effects\n" + json);
                // Reads JSON floats as decimal instead of double, so effect numbers keep their
                // exact decimal digits.
                using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(json)) { FloatParseHandling = FloatParseHandling.Decimal })
                {
                    m_cEffects = new JsonSerializer().Deserialize<Effects>(reader).effects;
                    foreach (Effect oEffect in m_cEffects)
                    {
                        oEffect.AfterJsonLoad();
                    }
                }

                return;
            }
            catch (Exception e)
            {
                AsyncLogging.LogErrorAsync(e, "Error while loading Effects");
                return;
            }
        }

        #endregion

        #region Methods : Get / Clear

        public static List<Profile> GetProfiles()
        {
            if (m_cProfiles == null)
                LoadProfiles();
            return m_cProfiles;
        }

        public static void Clear()
        {
            m_cProfiles = null;
            m_cTemplateProfiles = null;
        }

        /// <summary>
        /// Replaces the template cache on every call, whether or not it is already filled.
        /// </summary>
        public static void ReloadTemplate()
        {
            try
            {
                String json = BindingInput.GetInstance().GetTemplates();
                AsyncLogging.LogDebugAsync("Get templates\n" + json);
                using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(json)))
                {
                    m_cTemplateProfiles = new JsonSerializer().Deserialize<Profiles>(reader).profiles;
                }
                foreach (Profile oProfile in m_cTemplateProfiles)
                {
                    oProfile.AfterJsonLoad();
                }

                return;
            }
            catch (Exception e)
            {
                AsyncLogging.LogErrorAsync(e, "Error while loading Templates");
                return;
            }
        }

        public static List<Profile> GetTemplateProfiles()
        {
            // Goes through LoadProfiles, which also reloads the user profiles, not only the
            // templates.
            if (m_cTemplateProfiles == null)
                LoadProfiles();
            return m_cTemplateProfiles;
        }

        public static List<Effect> GetEffects()
        {
            if (m_cEffects == null)
                LoadEffects();
            return m_cEffects;
        }

        public static Profile GetProfile(String sId)
        {
            // User profiles are searched first, so a user profile with the same ID hides a
            // template.
            return GetProfiles().Where(p => p.Id == sId).FirstOrDefault() ?? GetTemplateProfiles().Where(p => p.Id == sId).FirstOrDefault();
        }

        public static Profile GetProfileByName(String sName)
        {
            // Searches user profiles only and ignores case, so "Race (1)" matches "race (1)".
            return GetProfiles().Where(p => p.Name.Equals(sName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        public static Effect GetEffect(int nId)
        {
            return GetEffects().Where(g => g.Id == nId).FirstOrDefault();
        }

        /// <summary>
        /// Returns a parameter
        /// </summary>
        public static Parameter GetParameter(int nEffect, int nId)
        {
            Effect oEffect = GetEffect(nEffect);
            if (oEffect != null)
                return GetParameter(oEffect, nId);

            return null;
        }

        /// <summary>
        /// Returns a parameter
        /// </summary>
        public static Parameter GetParameter(Effect oEffect, int nId)
        {
            Parameter param = oEffect.Parameters.Where(p => p.Id == nId).FirstOrDefault();
            if (param != null)
                return param;

            foreach (var g in oEffect.Parameters)
            {
                param = g?.Group?.Parameters.Where(p => p.Id == nId).FirstOrDefault();
                if (param != null)
                    return param;
            }

            return null;
        }

        #endregion

        #region Methods : Unique Name / ID

        /// <summary>
        /// Counts up from 1 until a name is not in use: with "Race (1)" taken, "Race" gives "Race
        /// (2)". The base name alone is never returned.
        /// </summary>
        public static String GetNextProfileName(String sName)
        {
            Int32 nInd = 0;
            String sResult;
            do
            {
                nInd++;
                sResult = $"{sName} ({nInd})";
            }
            while (GetProfileByName(sResult) != null);

            return sResult;
        }

        public static String GetNextProfileID()
        {
            return GetNextProfileID(GetProfiles());
        }

        /// <summary>
        /// Draws a new GUID and calls itself again if the GUID matches a user or template profile,
        /// or a subprofile in any group of cProfiles.
        /// </summary>
        public static String GetNextProfileID(List<Profile> cProfiles)
        {
            String sId = Guid.NewGuid().ToString();

            if (GetProfile(sId) != null)
                return GetNextProfileID(cProfiles);

            foreach (var oProfile in cProfiles)
            {
                List<ProfileGroup> cGroups = oProfile?.Groups;
                if (cGroups != null)
                {
                    foreach (var oGroup in cGroups)
                    {
                        List<Profile> cSubprofiles = oGroup?.Profiles;
                        if (cSubprofiles != null)
                        {
                            if (cSubprofiles.Where(p => p.Id == sId).Any())
                                return GetNextProfileID(cProfiles);
                        }
                    }
                }
            }

            return sId;
        }

        /// <summary>
        /// Revert new Profile to old one
        /// </summary>
        /// <param name="oNewProfile">Current profile</param>
        /// <param name="oOldProfile">Profile to be reverted to (null to just remove new profile)</param>
        public static void RevertProfiles(Profile oNewProfile, Profile oOldProfile)
        {
            List<Profile> cProfiles = GetProfiles();
            Int32 nIndOld = cProfiles.IndexOf(oNewProfile);
            cProfiles.RemoveAt(nIndOld);
            if (oOldProfile != null)
                cProfiles.Insert(nIndOld, oOldProfile);
        }

        /// <summary>
        /// Returns a new Profile Effect ID
        /// </summary>
        public static Int32 GetNextProfileEffectID(Profile oProfile)
        {
            List<ProfileEffect> cEffects = oProfile.Effects;
            if (cEffects.Count > 0)
                return cEffects.Max(p => p.Id) + 1;
            return 1;
        }

        /// <summary>
        /// Returns a new Group ID
        /// </summary>
        public static String GetNextProfileGroupID(Profile oProfile)
        {
            List<ProfileGroup> cGroups = oProfile.Groups;
            String sId = Guid.NewGuid().ToString();

            if (cGroups.Where(g => g.Id == sId).Any())
                return GetNextProfileGroupID(oProfile);

            return sId;
        }

        #endregion
    }
}
