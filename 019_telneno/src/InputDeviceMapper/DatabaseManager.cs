/*
 * Keeps lazily loaded, process-wide lists of profiles and effects read from JSON strings that
 * BindingInput supplies, and answers lookups and new-ID requests against them. GetProfiles and
 * GetEffects load their list on first use, so the lookups never need an explicit load call first.
 * Callers get the cached lists themselves, so edits such as RevertProfiles change what every later
 * lookup sees. Each loaded item gets AfterJsonLoad called once its list has been deserialized.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using telneno.InputDeviceDB;

namespace telneno.InputDeviceMapper
{
    public static class DatabaseManager
    {
        /// <summary>
        /// Stays null until the first load; the lazy getters treat null as "not yet loaded".
        /// </summary>
        private static List<Profile> m_cProfiles;
        private static List<Effect> m_cEffects;

        public static void LoadProfiles()
        {
            // Replaces the whole cached list, so a second call drops any in-memory edits made to
            // the previous list.
            using (JsonTextReader reader = new JsonTextReader(new StringReader(BindingInput.GetInstance().GetProfiles())))
            {
                m_cProfiles = new JsonSerializer().Deserialize<Profiles>(reader).profiles;
            }

            foreach (Profile profileItem in m_cProfiles)
            {
                profileItem.AfterJsonLoad();
            }
        }

        public static void LoadEffects()
        {
            // Decimal float handling makes Json.NET read fractional numbers as decimal instead of
            // double, so values keep their exact written digits.
            using (JsonTextReader reader = new JsonTextReader(new StringReader(BindingInput.GetInstance().GetEffects("en"))) { FloatParseHandling = FloatParseHandling.Decimal })
            {
                m_cEffects = new JsonSerializer().Deserialize<Effects>(reader).effects;
                foreach (Effect effectItem in m_cEffects)
                {
                    effectItem.AfterJsonLoad();
                }
            }
        }

        public static List<Profile> GetProfiles()
        {
            if (m_cProfiles == null)
            {
                LoadProfiles();
            }

            return m_cProfiles;
        }

        public static List<Effect> GetEffects()
        {
            if (m_cEffects == null)
            {
                LoadEffects();
            }

            return m_cEffects;
        }

        public static Profile GetProfile(string sId)
        {
            // Returns null when no top-level profile has the ID; profiles nested inside groups are
            // not searched here.
            return GetProfiles().Where(p => p.Id == sId).FirstOrDefault();
        }

        public static Effect GetEffect(int nId)
        {
            return GetEffects().Where(g => g.Id == nId).FirstOrDefault();
        }

        public static Parameter GetParameter(int nEffect, int nId)
        {
            Effect oEffect = GetEffect(nEffect);
            if (oEffect != null)
            {
                return GetParameter(oEffect, nId);
            }
            return null;
        }

        public static Parameter GetParameter(Effect oEffect, int nId)
        {
            // Searches the effect's own parameters first, then one level down into each
            // parameter's Group, and returns the first match found.
            Parameter oParameter = oEffect.Parameters.Where(p => p.Id == nId).FirstOrDefault();
            if (oParameter != null) return oParameter;

            // Null parameters and parameters without a Group are skipped by the null-conditional
            // chain.
            foreach (Parameter item in oEffect.Parameters) if ((oParameter = item?.Group?.Parameters.Where(p => p.Id == nId).FirstOrDefault()) != null) return oParameter;

            return null;
        }

        public static string GetNextProfileID()
        {
            return GetNextProfileID(GetProfiles());
        }

        /// <summary>
        /// Draws a random GUID and retries recursively on any collision.
        /// </summary>
        public static string GetNextProfileID(List<Profile> cProfiles)
        {
            string sId = System.Guid.NewGuid().ToString();
            // This top-level check always uses the cached list through GetProfile, whatever list
            // was passed in.
            if (GetProfile(sId) != null)
            {
                return GetNextProfileID(cProfiles);
            }

            // Only profiles nested one level inside the groups of the given profiles are checked.
            foreach (Profile oProfile in cProfiles)
            {
                List<ProfileGroup> cGroups = oProfile?.Groups;
                if (cGroups != null)
                {
                    foreach (ProfileGroup oGroup in cGroups)
                    {
                        List<Profile> cInnerProfiles = oGroup?.Profiles;
                        if (cInnerProfiles != null)
                        {
                            if (cInnerProfiles.Where(p => p.Id == sId).Any())
                            {
                                return GetNextProfileID(cProfiles);
                            }
                        }
                    }
                }
            }

            return sId;
        }

        public static void RevertProfiles(Profile oNewProfile, Profile oOldProfile)
        {
            List<Profile> cProfiles = GetProfiles();
            // IndexOf gives -1 when the new profile is not in the list, and RemoveAt(-1) then
            // throws ArgumentOutOfRangeException.
            int nIndex = cProfiles.IndexOf(oNewProfile);
            cProfiles.RemoveAt(nIndex);

            // With no old profile the new one is simply removed; otherwise the old one takes its
            // original position.
            if (oOldProfile != null)
            {
                cProfiles.Insert(nIndex, oOldProfile);
            }
        }

        public static int GetNextProfileEffectID(Profile oProfile)
        {
            List<ProfileEffect> cEffects = oProfile.Effects;
            if (cEffects.Count > 0)
            {
                // Uses max plus one, so IDs 1 and 4 give 5; IDs freed below the maximum are not
                // reused.
                return cEffects.Max(p => p.Id) + 1;
            }

            return 1;
        }

        public static string GetNextProfileGroupID(Profile oProfile)
        {
            List<ProfileGroup> cGroups = oProfile.Groups;
            string sId = System.Guid.NewGuid().ToString();
            // Only the given profile's own groups are checked for a clash before the GUID is
            // accepted.
            if (cGroups.Where(g => g.Id == sId).Any())
            {
                return GetNextProfileGroupID(oProfile);
            }

            return sId;
        }
    }
}
