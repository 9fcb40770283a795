/*
 * Builds one actuator leaf of the hardware tree from the attributes of a single XML node. Optional
 * numbers that are absent are kept as null. The parent must be an ActuatorControlModule, whose
 * Index names the actuator's interface. UpdateComponent merges a newer Actuator, parsed from a
 * later message, into this instance. FillLayout then turns the current values into keyed State
 * rows and skips any value that is empty. The key used to track removals is the same string as
 * ToString, and a zero stroke forces a red alarm colour.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Represents an actuator and all its information.
    /// </summary>
    public class Actuator : Leaf
    {
        /// <summary>
        /// Fixed once at construction from the parent's index (parent Index 3 gives "Interface 3");
        /// UpdateComponent never refreshes it.
        /// </summary>
        private readonly string m_sAcm;
        /// <summary>
        /// Nullable so that a missing Stroke attribute stays distinct from a reported zero: the
        /// Stroke property reads null as 0, while the layout omits the row entirely.
        /// </summary>
        private double? m_dStroke;
        /// <summary>
        /// Set only in the constructor; the matching layout row appears only when the original
        /// message carried the attribute.
        /// </summary>
        private readonly int? m_nMaxSpeed;
        private readonly int? m_nMaxAcceleration;
        private string m_model;
        private int? m_nAcmMotorSlot;
        private readonly string m_sEncoderType;
        private string m_sAxisName;
        private string m_sVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="Actuator"/> class.
        /// </summary>
        /// <param name="parent">The parent of the <see cref="Actuator"/>.</param>
        /// <param name="message">The XML representation of the <see cref="Actuator"/>.</param>
        public Actuator(Composite parent, XmlNode message) : base(parent)
        {
            // Index and RawStroke default to 0 when absent, so the default keeps the nullable
            // result non-null and .Value is read without a check.
            Id = XmlValidationHelper.GetIntXmlAttribut(message, "Index", 0).Value;
            RawStroke = XmlValidationHelper.GetDoubleXmlAttribut(message, "RawStroke", 0).Value;
            // A null default leaves the field null when the message has no Stroke attribute,
            // unlike RawStroke, which falls back to 0.
            m_dStroke = XmlValidationHelper.GetDoubleXmlAttribut(message, "Stroke", null);
            m_nMaxSpeed = XmlValidationHelper.GetIntXmlAttribut(message, "MaxSpeed", null);
            m_nMaxAcceleration = XmlValidationHelper.GetIntXmlAttribut(message, "MaxAcceleration", null);
            TypeName = XmlValidationHelper.GetXmlAttribut(message, "TypeName", "");
            TypeId = XmlValidationHelper.GetIntXmlAttribut(message, "TypeId", 0);
            m_model = XmlValidationHelper.GetXmlAttribut(message, "ModelName", "");
            // ModelName wins; the Model attribute is read only as a fallback when ModelName is
            // missing or blank.
            if (string.IsNullOrWhiteSpace(m_model))
            {
                m_model = XmlValidationHelper.GetXmlAttribut(message, "Model", "");
            }

            m_nAcmMotorSlot = XmlValidationHelper.GetIntXmlAttribut(message, "AcmMotorSlot", null);
            m_sEncoderType = XmlValidationHelper.GetXmlAttribut(message, "EncoderTypeName", null);
            Location = new Location(XmlValidationHelper.GetXmlAttribut(message, "Location", ""));
            // The cast throws InvalidCastException for any other kind of parent, so only an
            // ActuatorControlModule can host an Actuator.
            m_sAcm = string.Format(CultureInfo.InvariantCulture, "Interface {0}",
                ((ActuatorControlModule)parent).Index.ToString(CultureInfo.InvariantCulture));
            m_sAxisName = XmlValidationHelper.GetXmlAttribut(message, "AxisName", "");
            m_sVersion = XmlValidationHelper.GetXmlAttribut(message, "Version", "");
            Serial = XmlValidationHelper.GetXmlAttribut(message, "Serial", "");
            ConfiguredModel = XmlValidationHelper.GetXmlAttribut(message, "ConfiguredModel", "");
            ConfiguredModelName = XmlValidationHelper.GetXmlAttribut(message, "ConfiguredModelName", "");
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            // Index and Id return the same value, so ToString repeats it, for example
            // "Linear.2.2".
            get { return Id; }
        }
    
        /// <summary>
        /// Gets the raw stroke.
        /// </summary>
        /// <value>The raw stroke.</value>
        public double RawStroke
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the stroke.
        /// </summary>
        /// <value>The stroke.</value>
        public double Stroke
        {
            // A missing stroke reads as 0 here, which GetAlarmColor turns into red.
            get { return m_dStroke ?? 0; }
        }
        
        public Location Location { get; private set; }
    
        /// <summary>
        /// Gets the type name.
        /// </summary>
        /// <value>The type name.</value>
        public string TypeName { get; private set; }
        
        /// <summary>
        /// Gets the type id.
        /// </summary>
        /// <value>The type id.</value>
        public int? TypeId { get; private set; }
    
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the serial.
        /// </summary>
        /// <value>The serial.</value>
        public string Serial { get; private set; }
        
        /// <summary>
        /// Gets the configured model.
        /// </summary>
        /// <value>The configured model.</value>
        public string ConfiguredModel { get; private set; }
        
        /// <summary>
        /// Gets the configured model name.
        /// </summary>
        /// <value>The configured model name.</value>
        public string ConfiguredModelName { get; private set; }
        
        /// <summary>
        /// Updates the component.
        /// </summary>
        /// <param name="oNewComponent">The o new component.</param>
        public override void UpdateComponent(Component oNewComponent)
        {
            // The cast throws if the caller passes a different component type; the argument must
            // be a freshly parsed Actuator.
            Actuator oActuator = (Actuator) oNewComponent;
            // Each field is overwritten only when the newer snapshot carries a meaningful value
            // (positive, non-null or non-blank), so a partial message cannot erase data already
            // known. Encoder type, speed, acceleration, serial and configured model keep their
            // first parsed values.
            if (oActuator.Id > 0)
            {
                Id = oActuator.Id;
            }
            if (oActuator.RawStroke > 0)
            {
                RawStroke = oActuator.RawStroke;
            }
            if (oActuator.m_dStroke != null)
            {
                m_dStroke = oActuator.m_dStroke;
            }
            if (!string.IsNullOrWhiteSpace(oActuator.TypeName))
            {
                TypeName = oActuator.TypeName;
            }
            if (!string.IsNullOrWhiteSpace(oActuator.m_model))
            {
                m_model = oActuator.m_model;
            }
            if (oActuator.m_nAcmMotorSlot!=null)
            {
                m_nAcmMotorSlot = oActuator.m_nAcmMotorSlot;
            }
            if (!string.IsNullOrWhiteSpace(oActuator.m_sAxisName))
            {
                m_sAxisName = oActuator.m_sAxisName;
            }
            if (!string.IsNullOrWhiteSpace(oActuator.m_sVersion) && m_sVersion != oActuator.m_sVersion)
            {
                m_sVersion = oActuator.m_sVersion;
            }

            // A location is adopted only while the current one sits at the origin (0,0) and the
            // new one does not; once a non-origin location is known, later ones are ignored.
            if (Location.X == 0 && Location.Y == 0)
            {
                if (oActuator.Location.X != 0 || oActuator.Location.Y != 0)
                {
                    Location = oActuator.Location;
                }
            }
            
        }

        protected override void FillLayout()
        {
            // Holding the layout lock keeps all rows of one fill together for other code that
            // locks the same object.
            lock (m_layout)
            {
                if (!string.IsNullOrWhiteSpace(m_sVersion))
                {
                    // A version string such as "FW:1.2;HW:3" yields row -1 "Version FW" = "1.2"
                    // and row -2 "Version HW" = "3". Parts without exactly one colon are skipped.
                    // Negative ids keep these rows apart from the fixed rows 0 to 12.
                    int i = -1;
                    foreach (string[] values in m_sVersion.Split(';').Select(sVersion => sVersion.Split(':'))
                                 .Where(sValue => sValue.Length == 2))
                    {
                        FillLayout(i--, string.Format(CultureInfo.InvariantCulture, "Version {0}", values[0].Trim()), -1, values[1].Trim(), "");
                    }
                }

                FillLayout(0, "Model", -1, m_model, "");
                FillLayout(1, "Interface Index", -1, m_sAcm, "");
                FillLayout(2, "Stroke", -1, m_dStroke, "mm");
                FillLayout(3, "Type", -1, TypeName, "");
                FillLayout(4, "Location", -1, Location.ToString(), "");
                FillLayout(5, "ACM Motor Slot", -1, m_nAcmMotorSlot, "");
                FillLayout(6, "Encoder Type", -1, m_sEncoderType, "");
                // Puts each supporting axis on its own line: "X, Y" becomes "X\nY".
                FillLayout(7, "Supporting Axis", -1, m_sAxisName.Replace(", ", "\n"), "");
                FillLayout(8, "Serial", -1, Serial.ToString(), "");
                FillLayout(9, "Configured Model", -1, ConfiguredModel.ToString(), "");
                FillLayout(10, "Configured Model Name", -1, ConfiguredModelName.ToString(), "");
                // Speed and acceleration rows exist only when the constructing message carried the
                // attribute.
                if (m_nMaxSpeed != null)
                {
                    FillLayout(11, "Maximum Speed", -1, m_nMaxSpeed.Value, "mm/s");
                }
                if (m_nMaxAcceleration != null)
                {
                    FillLayout(12, "Maximum Acceleration", -1, m_nMaxAcceleration.Value, "mm/s²");
                }
            }
        }

        /// <summary>
        /// Drops null or empty text, so an absent attribute yields no row. Every caller in this
        /// class passes -1 as nValue.
        /// </summary>
        private void FillLayout(int nID, string m_sName, int nValue, string m_sDescription, string m_unit)
        {
            if (string.IsNullOrEmpty(m_sDescription))
            {
                return;
            }

            State oState = new State(nID, m_sName, nValue ,m_sDescription, m_unit);
            m_layout.Add(oState.Id, oState);
        }

        /// <summary>
        /// The nullable overloads likewise skip null and convert the value with ToString.
        /// </summary>
        private void FillLayout(int nID, string m_sName, int nValue, int? m_sDescription, string m_unit)
        {
            if (m_sDescription == null)
            {
                return;
            }

            State oState = new State(nID, m_sName, nValue, m_sDescription.ToString(), m_unit);
            m_layout.Add(oState.Id, oState);
        }

        /// <summary>
        /// Because the conversion uses ToString, a double stroke is formatted with the current
        /// culture's decimal separator, unlike the invariant formatting used elsewhere in this
        /// class.
        /// </summary>
        private void FillLayout(int nID, string m_sName, int nValue, double? m_sDescription, string m_unit)
        {
            if (m_sDescription == null)
            {
                return;
            }

            State oState = new State(nID, m_sName, nValue, m_sDescription.ToString(), m_unit);
            m_layout.Add(oState.Id, oState);
        }

        /// <summary>
        /// Records the removed component under its key and detaches it from m_children, all under
        /// the children lock; this override raises no change event.
        /// </summary>
        public override void RemoveComponent(Component component)
        {
            lock (m_children)
            {
                // Index the removed component
                string sKey = component.GetKey();

                // If the key is already recorded, the first removed instance stays in oListRemoved
                // and the later one is not stored.
                if (!oListRemoved.ContainsKey(sKey))
                {
                    oListRemoved.Add(sKey, component);
                }

                // then remove the component
                m_children.Remove(component);
            }
        }

        /// <summary>
        /// To the string.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", TypeName, Id, Index);
        }

        /// <summary>
        /// Gets the component key.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string GetKey()
        {
            // The key equals the display string, so a TypeName change through UpdateComponent also
            // changes the key under which this actuator is tracked.
            return ToString();
        }

        /// <summary>
        /// Gets the alarm color.
        /// </summary>
        /// <returns>eAlarmColor.</returns>
        public override eAlarmColor GetAlarmColor()
        {
            // Stroke is 0 both when no stroke was reported and when zero was reported; any other
            // value defers to the base colour logic.
            if (Stroke == 0)
            {
                return eAlarmColor.Red;
            }
            return base.GetAlarmColor();
        }
    }
}
