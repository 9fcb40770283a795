/*
 * An intention set up inside a profile effect: the chosen trigger action, an axis inversion flag
 * and the input mappings bound to it. Its owning ProfileEffect is set by
 * ProfileEffect.AfterJsonLoad and is not serialized.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace telneno.InputDeviceDB
{
    public class ProfileIntention : ICloneable, IEquatable<ProfileIntention>
    {
        public int Id { get; set; }
        public int SelectedTriggerAction { get; set; }
        public bool InvertAxis { get; set; }

        // Record the ProfileEffect that owns this Intention
        [JsonIgnore]
        public ProfileEffect ProfileEffect { get; set; }

        /// <summary>
        /// Starts empty, so an intention without mappings in JSON still yields an empty list for
        /// Profile's counting queries.
        /// </summary>
        public List<InputMapping> InputMappings { get; set; } = new List<InputMapping>();

        // -------------------------------------------------------------------------------------
        // Serialize to JSON
        // -------------------------------------------------------------------------------------
        public override string ToString()
        {
            return Tools.ObjectToJson(this, Formatting.None);
        }


        // -------------------------------------------------------------------------------------
        // Clone Intention
        // -------------------------------------------------------------------------------------
        public object Clone()
        {
            // The clone carries copies of all InputMappings but no ProfileEffect link, since no
            // relinking step runs here.
            return Tools.JsonToObject<ProfileIntention>(ToString());
        }


        // -------------------------------------------------------------------------------------
        /** <summary>Is Equals to other</summary> */
        // -------------------------------------------------------------------------------------
        public bool Equals(ProfileIntention oCompare)
        {
            // Compares the full JSON, mappings included, ignoring letter case.
            return ToString().Equals(oCompare.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
