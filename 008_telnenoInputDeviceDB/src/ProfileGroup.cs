/*
 * A named, ordered group holding sub-profiles that sits under a root Profile. The Profiles setter
 * and AfterJsonLoad point each sub-profile's RootGroup back to this group. AfterJsonLoad also runs
 * each sub-profile's own AfterJsonLoad, so a whole tree is relinked from one call. RootProfil is
 * set by the parent Profile and is not serialized, while Profiles is, so ToString, Clone and
 * Equals cover every sub-profile.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace telneno.InputDeviceDB
{
    public class ProfileGroup : ICloneable, IEquatable<ProfileGroup>, IComparable 
    {

        private List<Profile> m_cProfiles = new List<Profile>();
        public string Id { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public bool IsExpanded { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public int Order { get; set; }


        // Record the list of all the profile associated to this group (and that inherate its pool of device)
        public List<Profile> Profiles
        {
            get { return m_cProfiles; }
            set
            {
                foreach (Profile oSubProfile in value)
                {
                    oSubProfile.RootGroup = this;
                }

                m_cProfiles = value;
            }
        }

        // Keep a reference to the parent profile
        [JsonIgnore]
        public Profile RootProfil { get; set; }


        public void AddProfile(Profile oProfile)
        {
            Profiles.Add(oProfile);
            // Relinks every sub-profile, not just the new one, so each call walks the whole group.
            AfterJsonLoad();
        }


        public ProfileGroup AfterJsonLoad()
        {
            foreach (Profile oSubProfile in this.Profiles)
            {
                oSubProfile.RootGroup = this;
                oSubProfile.AfterJsonLoad();
            }

            return this;
        }


        // -------------------------------------------------------------------------------------
        // Serialize to JSON
        // -------------------------------------------------------------------------------------
        public override string ToString()
        {
            return Tools.ObjectToJson(this, Formatting.None);
        }


        // -------------------------------------------------------------------------------------
        // Clone ProfileGroup
        // -------------------------------------------------------------------------------------
        public object Clone()
        {
            // The clone's RootProfil stays null; only the links below the group are rebuilt.
            return Tools.JsonToObject<ProfileGroup>(ToString()).AfterJsonLoad();
        }


        // -------------------------------------------------------------------------------------
        /** <summary>Is Equals to other</summary> */
        // -------------------------------------------------------------------------------------
        public bool Equals(ProfileGroup oCompare)
        {
            // Because Profiles is serialized, equality compares every sub-profile too, ignoring
            // case.
            return ToString().Equals(oCompare.ToString(), StringComparison.OrdinalIgnoreCase);
        }


        public int CompareTo(object oObj)
        {
            ProfileEffect oProfileEffect = oObj as ProfileEffect;
            if (oProfileEffect != null)
            {
                // On equal Order a group sorts after an effect, the mirror of
                // ProfileEffect.CompareTo returning -1.
                if (Order == oProfileEffect.Order)
                    return 1;
                return Order.CompareTo(oProfileEffect.Order);
            }

            ProfileGroup oProfileGroup = oObj as ProfileGroup;
            if (oProfileGroup != null)
            {
                // Two groups with equal Order fall back to Name order, e.g. "Alpha" before "Beta".
                if (Order == oProfileGroup.Order)
                    return Name.CompareTo(oProfileGroup.Name);
                return Order.CompareTo(oProfileGroup.Order);
            }

            // Any other type compares as equal.
            return 0;
        }
    }
}
