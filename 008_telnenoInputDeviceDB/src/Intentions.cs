/*
 * Describes an Intention of an Effect, with the input it requires and the trigger actions it can
 * use; the owning Effect link is set by Effect and left out of JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace telneno.InputDeviceDB
{
    public class Intention
    {
        public Intention()
        {
        }

        public int Id { get; set; }

        public int Type { get; set; }

        public string Name { get; set; }

        public int DefaultTriggerAction { get; set; }

        public InputRequirement InputRequirement { get; set; }

        public List<TriggerAction> TriggerActions { get; set; } = new List<TriggerAction>();

        // Record the Effect that owns this Intention
        [JsonIgnore]
        public Effect Effect { get; set; }
    }

    public class TriggerAction
    {
        public TriggerAction()
        {
        }

        public int Id { get; set; }

        public int Type { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Levels default to 0 and 100 when the JSON leaves them out.
        /// </summary>
        public int LowLevel { get; set; } = 0;

        public int HighLevel { get; set; } = 100;
    }
}
