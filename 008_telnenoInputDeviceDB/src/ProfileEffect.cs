/*
 * A profile's configured instance of an effect: which generator is selected, its parameter values,
 * its intention mappings and its place in the Order sequence. AfterJsonLoad links each
 * ProfileParameter and ProfileIntention back to this object and returns it, so it can be chained
 * after deserializing. Cloning and equality both go through the compact JSON from ToString, which
 * leaves out the JsonIgnore back-links.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace telneno.InputDeviceDB
{
    public class ProfileEffect : ICloneable, IEquatable<ProfileEffect>, IComparable
    {
        public int Id { get; set; }
        public int EffectType { get; set; }
        public bool IsExpanded { get; set; } = true;
        public bool Enabled { get; set; }
        public int SelectedGenerator { get; set; }
        public List<ProfileParameter> Parameters { get; set; } = new List<ProfileParameter>();
        public string Note { get; set; }

        public List<ProfileIntention> Intentions { get; set; } = new List<ProfileIntention>();

        public int Order { get; set; }

        // Keep a reference to the parent profile
        [JsonIgnore]
        public Profile Profile { get; set; }

        /// <summary>
        /// Profile is not set here; the owning Profile's AfterJsonLoad sets it.
        /// </summary>
        public ProfileEffect AfterJsonLoad()
        {
            foreach (ProfileParameter oParam in this.Parameters)
            {
                oParam.ProfileEffect = this;
            }

            foreach (var oIntention in Intentions)
            {
                oIntention.ProfileEffect = this;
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
        // Clone ProfileEffect
        // -------------------------------------------------------------------------------------
        public object Clone()
        {
            // A JSON round trip gives a deep copy of the serialized data; the copy's Profile stays
            // null until a Profile links it.
            return Tools.JsonToObject<ProfileEffect>(ToString()).AfterJsonLoad();
        }


        // -------------------------------------------------------------------------------------
        /** <summary>Is Equals to other</summary> */
        // -------------------------------------------------------------------------------------
        public bool Equals(ProfileEffect oCompare)
        {
            // Comparison ignores case, so two effects whose Note differs only in letter case count
            // as equal.
            return ToString().Equals(oCompare.ToString(), StringComparison.OrdinalIgnoreCase);
        }


        public int CompareTo(object oObj)
        {
            ProfileEffect oProfileEffect = oObj as ProfileEffect;
            if(oProfileEffect != null)
            {
                if(Order == oProfileEffect.Order)
                    return 0;
                return Order.CompareTo(oProfileEffect.Order);
            }

            ProfileGroup oProfileGroup = oObj as ProfileGroup;
            if (oProfileGroup != null)
            {
                // On equal Order an effect sorts before a group; ProfileGroup.CompareTo returns 1
                // for the same pair, keeping the two consistent.
                if (Order == oProfileGroup.Order)
                    return -1;
                return Order.CompareTo(oProfileGroup.Order);
            }

            // Any other type compares as equal.
            return 0;
        }
    }
}
