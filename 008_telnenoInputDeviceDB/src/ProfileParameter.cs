/*
 * Stores one parameter value chosen in a profile effect, keyed by Id, with an optional data type;
 * the owning ProfileEffect link is left out of JSON.
 */
using System;
using Newtonsoft.Json;



namespace telneno.InputDeviceDB
{
    public class ProfileParameter : ICloneable, IEquatable<ProfileParameter>
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, like Parameter.DataType, which gives null for Checkbox, Group and Other
        /// parameters.
        /// </summary>
        public int? DataType { get; set; }
        public string Value { get; set; }

        // Record the ProfileEffect that owns this Parameter
        [JsonIgnore]
        public ProfileEffect ProfileEffect { get; set; }


        // -------------------------------------------------------------------------------------
        // Serialize to JSON
        // -------------------------------------------------------------------------------------
        public override string ToString()
        {
            return Tools.ObjectToJson(this, Formatting.None);
        }


        // -------------------------------------------------------------------------------------
        // Clone Parameter
        // -------------------------------------------------------------------------------------
        public object Clone()
        {
            // The clone's ProfileEffect is null until ProfileEffect.AfterJsonLoad runs on its
            // owner.
            return Tools.JsonToObject<ProfileParameter>(ToString());
        }


        public bool Equals(ProfileParameter oCompare)
        {
            return ToString().Equals(oCompare.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
