/*
 * A named generator of an Effect; its owning Effect is not serialized.
 */
using Newtonsoft.Json;

namespace telneno.InputDeviceDB
{
    public class Generator
    {
        public int Id { get; set; }
        public string Name { get; set; }

        [JsonIgnore]
        public Effect Effect { get; set; }
    }
}
