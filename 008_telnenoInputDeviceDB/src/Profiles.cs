/*
 * Holds a profile: its device pool, its effects with their intentions and input mappings, and
 * child groups of sub-profiles. The Groups setter, AddGroup and AfterJsonLoad set the parent links
 * downward. AfterJsonLoad recurses through groups, sub-profiles and effects, so it should run
 * after loading or cloning. Device ids are assigned by AddDevice and compacted by UpdateDevices,
 * which rewrites the DeviceId of every mapping it finds. The counting methods look at mappings in
 * this profile's effects and in the effects of its groups' sub-profiles, one level down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace telneno.InputDeviceDB
{
    /// <summary>
    /// Root wrapper whose list holds every loaded profile.
    /// </summary>
    public class Profiles
    {
        public List<Profile> profiles { get; set; } = new List<Profile>();
    }


    public class Profile : ICloneable, IEquatable<Profile>
    {
        /// <summary>
        /// Static, so one lock is shared by every Profile instance; only AddDevice takes it.
        /// </summary>
        static readonly object m_oLockObj = new object();

        /// <summary>
        /// New profiles default to the Template type.
        /// </summary>
        public eProfileType Type { get; set; } = eProfileType.Template;
        public string Id { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Ids here are what InputMapping.DeviceId refers to across this profile and its groups'
        /// sub-profiles.
        /// </summary>
        public List<Device> Devices { get; set; } = new List<Device>();
        public int Version { get; set; }

        /// <summary>
        /// The methods below do not read this list; they look only at mappings under Effects and
        /// group sub-profiles.
        /// </summary>
        public List<InputMapping> InputMappings { get; set; } = new List<InputMapping>();
        public List<ProfileEffect> Effects { get; set; } = new List<ProfileEffect>();

        // Child groups, each keeps a reference to this profile
        private List<ProfileGroup> m_cGroups = new List<ProfileGroup>();
        public List<ProfileGroup> Groups
        {
            get { return m_cGroups; }
            set
            {
                foreach (ProfileGroup oGroup in value)
                {
                    oGroup.RootProfil = this;
                }

                m_cGroups = value;
            }
        }

        // Keep a reference to the parent group
        [JsonIgnore]
        public ProfileGroup RootGroup { get; set; }

        /// <summary>
        /// Sets the link before adding; AfterJsonLoad is not run on the group, so its sub-profiles
        /// are not relinked here.
        /// </summary>
        public void AddGroup(ProfileGroup oGroup)
        {
            oGroup.RootProfil = this;
            Groups.Add(oGroup);
        }

        /// <summary>
        /// Groups are handled before effects; each child's AfterJsonLoad continues the walk below
        /// it.
        /// </summary>
        public Profile AfterJsonLoad()
        {
            foreach (var oGroup in Groups)
            {
                oGroup.RootProfil = this;
                oGroup.AfterJsonLoad();
            }

            foreach (ProfileEffect oSubProfile in Effects)
            {
                oSubProfile.Profile = this;
                oSubProfile.AfterJsonLoad();
            }

            return this;
        }


        // -------------------------------------------------------------------------------------
        // Add a device to this profile with a new ID
        // -------------------------------------------------------------------------------------
        public int AddDevice(Device oDevice)
        {
            lock(m_oLockObj)
            {
                // The new id is one past the highest current id, or 1 for an empty pool: ids 1, 2
                // and 5 give 6.
                int nNewDeviceId = 1;

                // Get the ID for this new device
                if (Devices.Count != 0)
                {
                    nNewDeviceId = Devices.Max(d => d.Id) + 1;
                }

                // Any Id the caller set is overwritten.
                oDevice.Id = nNewDeviceId;

                Devices.Add(oDevice);

                return nNewDeviceId;
            }
        }


        // -------------------------------------------------------------------------------------
        // Get the device with the given ID
        // -------------------------------------------------------------------------------------
        public Device GetDevice(int nDeviceId)
        {
            // Returns null when no device has that id.
            return Devices.Find(oDevice => oDevice.Id == nDeviceId);
        }


        // -------------------------------------------------------------------------------------
        // Remove unused devices and renumber the remaining ones
        // -------------------------------------------------------------------------------------
        public void UpdateDevices()
        {
            // A device is removed when no mapping under this profile's effects or under the
            // effects of its groups' sub-profiles uses its Id; this profile's own InputMappings
            // list is not consulted.
            if (Devices.RemoveAll(oDevice => (Effects.SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Any(oInputMapping => oInputMapping.DeviceId == oDevice.Id) == false
                                                   && Groups.SelectMany(oGroup => oGroup.Profiles).SelectMany(oSubProfile => oSubProfile.Effects).SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Any(oInputMapping => oInputMapping.DeviceId == oDevice.Id) == false)) != 0)
            {
                // Renumbering runs only if something was removed; otherwise gaps in the ids stay.
                // Example: ids 1, 3 and 4 with 3 unused leave 1 and 4, then 4 becomes 2 along with
                // every mapping that held 4.
                int nNewId = 1;
                foreach (Device oDevice in Devices)
                {
                    if (oDevice.Id != nNewId)
                    {
                        // Update mappings in this profile
                        IEnumerable<InputMapping> oFilterMappings = Effects.SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Where(oInputMapping => oInputMapping.DeviceId == oDevice.Id);
                        // Mappings in group sub-profiles are renumbered against this profile's
                        // Devices, since the removal step also counts them against this pool.
                        oFilterMappings = oFilterMappings.Concat(Groups.SelectMany(oGroup => oGroup.Profiles).SelectMany(oSubProfile => oSubProfile.Effects).SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Where(oInputMapping => oInputMapping.DeviceId == oDevice.Id));

                        foreach (InputMapping oInputMapping in oFilterMappings)
                        {
                            // The Where filters are lazy and check each mapping's DeviceId just
                            // before it is changed.
                            oInputMapping.DeviceId = nNewId;
                        }

                        // Update assignation in this profile
                        oDevice.Id = nNewId;
                    }

                    // Ids follow list order, not the old id order.
                    nNewId++;
                }
            }
        }


        // -------------------------------------------------------------------------------------
        // Return the number of Effects that are using a joystick
        // -------------------------------------------------------------------------------------
        public int GetNbEffectsForJoystick(int nVendorId, int nProductId)
        {
            // Several devices may share one vendor and product pair; their counts add up, e.g. two
            // such devices used by 3 and 1 mappings give 4.
            List<Device> cDevices = Devices.FindAll(oDevice => oDevice.VendorId == nVendorId && oDevice.ProductId == nProductId);
            int nNb = 0;
            foreach (Device oDevice in cDevices)
            {
                nNb += GetNbEffectsForJoystick(oDevice);
            }
            return nNb;
        }

        // -------------------------------------------------------------------------------------
        // Return the number of Effects that are using a joystick
        // -------------------------------------------------------------------------------------
        public int GetNbEffectsForJoystick(Device oDevice)
        {
            int nNb = 0;
            if (oDevice != null)
            {
                // Counts input mappings, not distinct effects: an effect whose intentions hold two
                // mappings for the device adds 2. A null device gives 0.
                nNb = Effects.SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Count(oInputMapping => oInputMapping.DeviceId == oDevice.Id)
                           + Groups.SelectMany(oGroup => oGroup.Profiles).SelectMany(oSubProfile => oSubProfile.Effects).SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Count(oInputMapping => oInputMapping.DeviceId == oDevice.Id);
            }

            return nNb;
        }


        // -------------------------------------------------------------------------------------
        // Return the number of Effects that are using the keyboard
        // -------------------------------------------------------------------------------------
        public int GetNbEffectsForKeyboard()
        {
            // Counts mappings whose EventType is 6, in this profile's effects plus those of its
            // groups' sub-profiles.
            int nNb = Effects.SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Count(oInputMapping => oInputMapping.EventType == 6)
                       + Groups.SelectMany(oGroup => oGroup.Profiles).SelectMany(oSubProfile => oSubProfile.Effects).SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Count(oInputMapping => oInputMapping.EventType == 6);   

            return nNb;
        }

        // -------------------------------------------------------------------------------------
        // Return the number of Effects that are using the mouse
        // -------------------------------------------------------------------------------------
        public int GetNbEffectsForMouse()
        {
            // Same walk as the keyboard count, matching EventType 7.
            int nNb = Effects.SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Count(oInputMapping => oInputMapping.EventType == 7)
                       + Groups.SelectMany(oGroup => oGroup.Profiles).SelectMany(oSubProfile => oSubProfile.Effects).SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Count(oInputMapping => oInputMapping.EventType == 7);

            return nNb;
        }


        // -------------------------------------------------------------------------------------
        // Return the number of Effects that are using a game controller (axis or hat)
        // -------------------------------------------------------------------------------------
        public int GetNbEffectsForGameController()
        {
            // A mapping with EventType 0 or 1 counts once.
            int nNb = Effects.SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Count(oInputMapping => (oInputMapping.EventType == 0 || oInputMapping.EventType == 1))
                       + Groups.SelectMany(oGroup => oGroup.Profiles).SelectMany(oSubProfile => oSubProfile.Effects).SelectMany(oEffect => oEffect.Intentions).SelectMany(oIntention => oIntention.InputMappings).Count(oInputMapping => (oInputMapping.EventType == 0 || oInputMapping.EventType == 1));

            return nNb;
        }


        // -------------------------------------------------------------------------------------
        // Serialize to JSON
        // -------------------------------------------------------------------------------------
        public override string ToString()
        {
            // Formatting.None gives single-line JSON; Clone and Equals both depend on it.
            return Tools.ObjectToJson(this, Formatting.None);
        }


        // -------------------------------------------------------------------------------------
        // Clone Profile
        // -------------------------------------------------------------------------------------
        public object Clone()
        {
            // The JSON round trip copies the whole tree, groups and sub-profiles included, and
            // AfterJsonLoad rebuilds the links; the clone's RootGroup stays null.
            return Tools.JsonToObject<Profile>(ToString()).AfterJsonLoad();
        }


        // -------------------------------------------------------------------------------------
        // Is Equals to other
        // -------------------------------------------------------------------------------------
        public bool Equals(Profile oCompare)
        {
            // Compares the full serialized tree ignoring case; back-links such as RootGroup are
            // not part of it.
            return ToString().Equals(oCompare.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
