using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Represents an actuator control module and all its information.
    /// </summary>
    public class ActuatorControlModule : Composite
    {
        /// <summary>
        /// Values match the numeric TypeId attribute. Enum.TryParse also accepts the member names,
        /// ignoring case.
        /// </summary>
        public enum ActuatorControlModuleType
        {
            VirtualACM = 0x00,
            ACM = 0x01,
            ACMMaster = 0x02,
            ACMSlave = 0x03,
            AKD = 0x04,
            ScorpionCentral = 0x05,
            ScorpionEndDriver = 0x06,
            Undefined = 0xFF
        }

        private ActuatorControlModuleType m_typeId;
        private string m_sVersion = "N/A";
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorControlModule"/> class.
        /// </summary>
        /// <param name="parent">The parent of the <see cref="ActuatorControlModule"/>.</param>
        /// <param name="message">The XML representation of the <see cref="ActuatorControlModule"/>.</param>
        public ActuatorControlModule(Composite parent, XmlNode message) : base(parent)
        {
            Index = XmlValidationHelper.GetIntXmlAttribut(message, "Index", 0).Value;
            Id = XmlValidationHelper.GetXmlAttribut(message, "Id", "");
            TypeName = XmlValidationHelper.GetXmlAttribut(message, "TypeName", "");
            m_sVersion = XmlValidationHelper.GetXmlAttribut(message, "Version", "");
            m_typeId = ActuatorControlModuleType.Undefined;
            // TryParse sets m_typeId to default (VirtualACM) when it fails, so Undefined has to be
            // assigned again afterwards. A number that has no member, such as "9", still parses
            // and keeps the raw value.
            if (!Enum.TryParse(XmlValidationHelper.GetXmlAttribut(message, "TypeId", ""), true, out m_typeId))
            {
                m_typeId = ActuatorControlModuleType.Undefined;
            }
            Serial = XmlValidationHelper.GetXmlAttribut(message, "Serial", "");
            Model = XmlValidationHelper.GetXmlAttribut(message, "ModelName", "");
            Address = XmlValidationHelper.GetXmlAttribut(message, "AddressDescription", "");
            ConfigurationCode = XmlValidationHelper.GetIntXmlAttribut(message, "ConfigurationCode", null);

            // Every child XML node becomes an Actuator, including text or comment nodes, which
            // would give an actuator with default values.
            foreach (XmlNode oChildNode in message.ChildNodes)
            {
                Children.Add(new Actuator(this, oChildNode));
            }
        }
        
        /// <summary>
        /// Gets the components unique Index.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Gets the components unique id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets a value indicating the ACM type.
        /// </summary>
        /// <value>The type.</value>
        public ActuatorControlModuleType TypeId
        {
            get { return m_typeId; }
        }
        
        /// <summary>
        /// Gets a string representation of the ACM type.
        /// </summary>
        public string TypeName { get; private set; }

        /// <summary>
        /// Gets a value indicating the ACM serial number.
        /// </summary>
        /// <value>The serial.</value>
        public string Serial { get; private set; }
        
        /// <summary>
        /// Gets a value indicating the ACM model.
        /// </summary>
        /// <value>The model.</value>
        public string Model { get; private set; }
        
        /// <summary>
        /// Gets a value indicating the ACM address.
        /// </summary>
        /// <value>The address.</value>
        public string Address { get; private set; }
        
        public int? ConfigurationCode { get; private set; }

        /// <summary>
        /// Updates the component.
        /// </summary>
        /// <param name="oNewComponent">The new component.</param>
        public override void UpdateComponent(Component oNewComponent)
        {
            // Merge rule as for Actuator: only set values overwrite existing ones. Id, Serial and
            // Address are checked for null only, so an empty string from a missing attribute does
            // replace them. Model is never merged.
            ActuatorControlModule oActuatorControlModule = (ActuatorControlModule) oNewComponent;
            if (oActuatorControlModule.Index > 0)
            {
                Index = oActuatorControlModule.Index;
            }
            if (oActuatorControlModule.Id != null)
            {
                Id = oActuatorControlModule.Id;
            }
            // Undefined means the update carried no usable type, so the known type is kept.
            if (oActuatorControlModule.m_typeId != ActuatorControlModuleType.Undefined)
            {
                m_typeId = oActuatorControlModule.m_typeId;
            }
            if (!string.IsNullOrWhiteSpace(oActuatorControlModule.TypeName))
            {
                TypeName = oActuatorControlModule.TypeName;
            }
            if (!string.IsNullOrWhiteSpace(oActuatorControlModule.m_sVersion) && m_sVersion != oActuatorControlModule.m_sVersion)
            {
                m_sVersion = oActuatorControlModule.m_sVersion;
            }
            if (oActuatorControlModule.Serial != null)
            {
                Serial = oActuatorControlModule.Serial;
            }
            if(oActuatorControlModule.Address!=null)
            {
                Address = oActuatorControlModule.Address;
            }
            if(oActuatorControlModule.ConfigurationCode!=null)
            {
                ConfigurationCode = oActuatorControlModule.ConfigurationCode;
            }
        }

        /// <summary>
        /// Grandchildren are removed first, so the removed actuators are recorded in the child's
        /// own removed list before the child itself is recorded here.
        /// </summary>
        public override void RemoveComponent(Component component)
        {
            lock (m_children)
            {
                // At first clean up all childrens and childrens childrens
                foreach (var oSubcmponent in component.ChildrenClone)
                {
                    component.RemoveComponent(oSubcmponent);
                }

                // Index the removed component
                string sKey = component.GetKey();

                if (!oListRemoved.ContainsKey(sKey))
                {
                    oListRemoved.Add(sKey, component);
                }

                // then remove the component
                m_children.Remove(component);
            }

            // The event is raised outside the lock, so handlers run without holding m_children.
            OnChildModified(new ComponentChangedEventArgs(this, component, ComponentEvent.REMOVE));
        }
        
        /// <summary>
        /// Gets a string representation of the component.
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
            // The key uses TypeName and Index, not Id, so two modules with the same type and index
            // share a key and only the first one is recorded as removed.
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", TypeName, Index);
        }

        protected override void FillLayout()
        {
            lock (m_layout)
            {
                // Every row uses decreasing negative ids after the versions, so a missing Serial
                // or Address leaves no gap and no clash.
                int i = -1;
                // m_sVersion comes from the Version attribute with a default of "", so the "N/A"
                // initializer is always overwritten. An empty string gives no version rows.
                foreach (string[] values in m_sVersion.Split(';').Select(sVersion => sVersion.Split(':'))
                             .Where(sValue => sValue.Length == 2))
                {
                    FillLayout(i--, string.Format(CultureInfo.InvariantCulture, "Version {0}", values[0].Trim()), -1, values[1].Trim(), "");
                }

                FillLayout(i--, "Serial", -1, Serial, "");
                FillLayout(i--, "Type", -1, TypeName, "");
                FillLayout(i--, "Model", -1, Model, "");
                FillLayout(i--, "Address", -1, Address, "");
                if (ConfigurationCode != null)
                {
                    FillLayout(i--, "Configuration Code", -1, ConfigurationCode.ToString(), "");
                }
            }
        }

        private void FillLayout(int nID, string m_sName, int nValue, string m_sDescription, string m_unit)
        {
            if (string.IsNullOrEmpty(m_sDescription))
            {
                return;
            }

            State oState = new State(nID, m_sName, nValue ,m_sDescription, m_unit);
            m_layout.Add(oState.Id, oState);
        }
    }
}
