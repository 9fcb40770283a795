using System;
using System.Globalization;
using System.Xml;


namespace telneno.HWMonitor
{
    /// <summary>
    /// Class that represents the status of a component or a leaf in the complete configuration.
    /// The state shows the operational status of the component or leaf.
    /// </summary>
    public class State : Field
    {
        #region Valid State Values
        /// <summary>
        /// Enum with all possible values for the OverallState.
        /// </summary>
        public enum eOverallState
        {
            /// <summary>
            /// If the OverallState is not defined (not for a Channel/Port Status).
            /// </summary>
            NO_DEFINE = -1,

            /// <summary>
            /// If the OverallState indicates its Status/port is OK.
            /// </summary>
            OK = 0,

            /// <summary>
            /// If the OverallState indicates there is no communication possible.
            /// </summary>
            NO_COMM = 40,

            /// <summary>
            /// If the OverallState indicates there is no activity.
            /// </summary>
            NO_ACT = 30,

            /// <summary>
            /// If the RemoteUnit is sending a transitional state
            /// </summary>
            TRANSITION = 20,

            /// <summary>
            /// If the OverallState indicates there is a fault.
            /// </summary>
            FAULT = 10
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// The state Id of the overall state.
        /// </summary>
        public const int OVERALL_STATE = 1;

        /// <summary>
        /// The description of the state.
        /// </summary>
        private readonly string m_sDescription;

        /// <summary>
        /// The value of the state.
        /// </summary>
        private readonly int m_value;
        #endregion


        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The message containing all the data in XML format.</param>
        /// <param name="oParent">The parent component of the state</param>
        public State(XmlNode message, Component oParent)
            : base(message, oParent)
        {
            // get the value of the state
            m_value = XmlValidationHelper.GetIntXmlAttribut(message, "Value", 0).Value;

            // get the description of the state
            m_sDescription = XmlValidationHelper.GetXmlAttribut(message, "Description", "");
        }


        /// <summary>
        /// Constructor
        /// Initialize state by specifying all member variables.
        /// </summary>
        public State(int nID, string m_sName, int nValue, string m_sDescription, string m_unit)
        {
            // This constructor skips the XML parsing done by the other constructor and sets the
            // Field members directly.
            m_id = nID;
            m_value = nValue;
            m_name = m_sName;
            this.m_sDescription = m_sDescription;
            m_sUnit = m_unit;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public State()
        {
            // A default State holds -1, which matches NO_DEFINE rather than OK.
            m_value = -1;
        }
        #endregion


        #region Properties
        /// <summary>
        /// Gets the value of the state.
        /// </summary>
        public int Value
        {
            // Value holds the raw integer from the XML; the XML constructor falls back to 0 when
            // the attribute is absent, which reads as OK.
            get
            {
                return m_value;
            }
        }


        /// <summary>
        /// Gets the description of the state.
        /// </summary>
        public string Description
        {
            // Description is an empty string when the XML attribute is absent.
            get
            {
                return m_sDescription;
            }
        }

        #endregion


        #region Methods
        /// <summary>
        /// Gets the display friendly string representation of the Field.
        /// </summary>
        /// <returns>A display friendly string representation of the Field.</returns>
        public override string ValueToString()
        {
            // The description and the unit are joined with no separator, for example "Fault" and
            // "%" give "Fault%".
            return m_sDescription + Unit;
        }
        #endregion

        #region Debug
        /// <summary>
        /// Get a string representation of the state.
        /// </summary>
        /// <returns>A string representation.</returns>
        public override string ToString()
        {
            // Invariant culture keeps the debug text identical on every locale, for example
            // "base:40".
            return String.Format(CultureInfo.InvariantCulture, "{0}:{1}", base.ToString(), Value.ToString(CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
