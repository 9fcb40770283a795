using System;

namespace telneno.InputDeviceDB
{
    // -------------------------------------------------------------------------------------
    // A mapping between an Input and a Parameter of an Effect
    // -------------------------------------------------------------------------------------
    public class InputMapping : IEquatable<InputMapping>
    {
        /** <summary>Bit position used in ControlId for Hat switch to store the SubControlId (Hat direction)</summary> */
        private const int HAT_SUB_CONTROL_ID_POSITION = 16;

        /** <summary>A mask used in ControlId for Hat switch to get the ControlId (Hat ID without the Direction)</summary> */
        private const int HAT_CONTROL_ID_MASK = 0xFFFF;

        // -------------------------------------------------------------------------------------
        public InputMapping()
        {
        }

        /// <summary>
        /// -1 means no event type is set yet. The counters in Profile treat 6 as keyboard, 7 as
        /// mouse, and 0 or 1 as game controller.
        /// </summary>
        public int EventType { get; set; } = -1;

        // -------------------------------------------------------------------------------------
        public int DeviceId { get; set; }

        /** <summary>Id of the Button/Axis/Hat</summary> */
        public int ControlId { get; set; }

        /** <summary>Predefined type if axis is standard</summary> */
        public int AxisUsageType { get; set; }

        /** <summary>Parameter value (can be negatif)</summary> */
        public string Value { get; set; }

        /** <summary>Name of the key (if input is keyboard)</summary> */
        public string KeyName { get; set; }


        // -------------------------------------------------------------------------------------
        public bool Equals(InputMapping oInput)
        {
            // Throws on a null argument. Every stored field takes part, so two mappings differing
            // only in KeyName are not equal.
            return (DeviceId == oInput.DeviceId 
                    && EventType == oInput.EventType 
                    && ControlId == oInput.ControlId 
                    && AxisUsageType == oInput.AxisUsageType 
                    && Value == oInput.Value 
                    && KeyName == oInput.KeyName);
        }

        /** <summary>Copy properties from another object</summary> */
        public void Merge(InputMapping oNewValue)
        {
            // Copies the stored fields only; this object itself is kept, so anything holding a
            // reference to it sees the new values.
            DeviceId = oNewValue.DeviceId;
            EventType = oNewValue.EventType;
            ControlId = oNewValue.ControlId;
            AxisUsageType = oNewValue.AxisUsageType;
            Value = oNewValue.Value;
            KeyName = oNewValue.KeyName;
        }


        // -------------------------------------------------------------------------------------
        // Set the HAT control ID (the hat ID) 
        // The hat ID is kept in the lower 16 bits, the hat direction in the upper bits
        // -------------------------------------------------------------------------------------
        public void SetHatControlId(int nControlId)
        {
            // Clears any earlier direction bits, so SetHatSubControlId must be called after this,
            // never before.
            ControlId = 0;
            ControlId |= (nControlId & HAT_CONTROL_ID_MASK);
        }

        /** <summary>Set the HAT sub control ID (the Hat Direction)</summary> */
        public void SetHatSubControlId(int nSubControlId)
        {
            // ORs the direction into bits 16 and up without clearing old bits, so calling it twice
            // mixes two directions; e.g. hat 2, direction 3 gives 0x30002.
            ControlId |= (nSubControlId << HAT_SUB_CONTROL_ID_POSITION);
        }

        /** <summary>Get the Hat ID</summary> */
        public int GetHatControlId()
        {
            return (ControlId & HAT_CONTROL_ID_MASK);
        }

        /** <summary>Get the Hat Direction (sub control id)</summary> */
        public int GetHatSubControlId()
        {
            // Arithmetic shift: a direction that sets bit 31 makes the stored value negative and
            // comes back negative.
            return (ControlId >> HAT_SUB_CONTROL_ID_POSITION);
        }
    }


    // -------------------------------------------------------------------------------------
    // The list of the inputs required by an Intention
    // -------------------------------------------------------------------------------------
    public class InputRequirement
    {
        public InputRequirement()
        {
        }

        /// <summary>
        /// The kind of input the intention needs, as a plain int.
        /// </summary>
        public int Type { get; set; }

        public string Name { get; set; }
    }
}
