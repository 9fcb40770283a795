/*
 * Describes a configurable effect parameter and its kind-specific settings. Parameter.Type holds
 * an eParameterType number that decides which one of the Slider, Checkbox, DropDown, NumericUpDown
 * or Group objects is meaningful. DefaultValue and DataType read only that object. A Group
 * parameter carries its own list of child Parameters, which Effect links to itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace telneno.InputDeviceDB
{
    // -------------------------------------------------------------------------------------
    // An Effect-specific parameter
    // -------------------------------------------------------------------------------------
    public class Parameter
    {
        /** <summary>Type of a parameter</summary> */
        [DefaultValue(eParameterType.Other)]
        public enum eParameterType
        {
            /// <summary>
            /// Parameter.Type stores these numbers as int, so the numbers, not the names, are what
            /// JSON data must match.
            /// </summary>
            Other = 0,
            Checkbox = 1,
            Slider = 2,
            NumericDropDown = 4,
            DropDown = 3,
            Group = 6
        }

        public int Id { get; set; }

        /// <summary>
        /// Cast to eParameterType by DefaultValue and DataType; a number outside the enum falls to
        /// their default branch and yields null.
        /// </summary>
        public int Type { get; set; }

        public string Name { get; set; }

        public string Hint { get; set; }

        /// <summary>
        /// Only the object matching Type is read; if Type says Slider while Slider is null, reading
        /// DefaultValue or DataType throws.
        /// </summary>
        public ParameterSlider Slider { get; set; }

        public ParameterCheckbox Checkbox { get; set; }

        public ParameterDropDown DropDown { get; set; }

        /// <summary>
        /// Holds the settings for the NumericDropDown type.
        /// </summary>
        public ParameterNumericDropDown NumericUpDown { get; set; }

        /// <summary>
        /// Children of a Group parameter; Effect sets their Effect link too.
        /// </summary>
        public ParameterGroup Group { get; set; }

        // Record the Effect that owns this Parameter
        [JsonIgnore]
        public Effect Effect { get; set; }


        // -------------------------------------------------------------------------------------
        // Get the default value of any parameter type
        // -------------------------------------------------------------------------------------
        [JsonIgnore]
        public string DefaultValue
        {
            get
            {
                // Each branch formats the selected default as a string: a Slider with DefaultValue
                // 50 gives "50", a Checkbox with DefaultValue 1 gives "1".
                switch ((eParameterType)Type)
                {
                    case eParameterType.Slider: return Slider.DefaultValue.ToString();
                    case eParameterType.Checkbox: return Checkbox.DefaultValue.ToString();
                    case eParameterType.DropDown: return DropDown.DefaultValue.ToString();
                    case eParameterType.NumericDropDown: return NumericUpDown.DefaultValue.ToString();
                    // Other and Group have no single default, so they return null.
                    default: return null;
                }
            }   
        }


        // -------------------------------------------------------------------------------------
        // Get the data type of any parameter type
        // -------------------------------------------------------------------------------------
        [JsonIgnore]
        public int? DataType
        {
            get
            {
                // Checkbox has no DataType field, so it shares the null result with Other and
                // Group.
                switch ((eParameterType)Type)
                {
                    case eParameterType.Slider: return Slider.DataType;
                    case eParameterType.DropDown: return DropDown.DataType;
                    case eParameterType.NumericDropDown: return NumericUpDown.DataType;
                    default: return null;
                }
            }
        }
    }


    // -------------------------------------------------------------------------------------
    // CHECKBOX
    // -------------------------------------------------------------------------------------
    public class ParameterCheckbox
    {
        public int DefaultValue { get; set; }
    }


    // -------------------------------------------------------------------------------------
    // DROPDOWNLIST
    // -------------------------------------------------------------------------------------
    public class ParameterDropDown
    {
        public int DataType { get; set; }
        public int DefaultValue { get; set; }
        /// <summary>
        /// Each Item pairs an int Value with a Name.
        /// </summary>
        public List<Item> Items { get; set; }



        public class Item
        {
            public int Value { get; set; }
            public string Name { get; set; }
        }
    }


    // -------------------------------------------------------------------------------------
    // GROUP BOX
    // -------------------------------------------------------------------------------------
    public class ParameterGroup
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// Starts as an empty list, so Effect can walk a group with no listed children without a
        /// null check.
        /// </summary>
        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }


    // -------------------------------------------------------------------------------------
    // NUMERICUPDOWN
    // -------------------------------------------------------------------------------------
    public class ParameterNumericDropDown
    {
        public int DataType { get; set; }
        /// <summary>
        /// MinValue, MaxValue and StepValue are not checked here against DefaultValue.
        /// </summary>
        public double DefaultValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double StepValue { get; set; }
    }


    // -------------------------------------------------------------------------------------
    // SLIDER
    // -------------------------------------------------------------------------------------
    public class ParameterSlider
    {
        public int DataType { get; set; }
        public double DefaultValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double StepValue { get; set; }

        public string Format { get; set; }
    }
}
