namespace telneno.HWMonitor
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Globalization;

    /// <summary>
    /// Represents a device driver and all its information.
    /// </summary>
    public class CommunicationUnit : Composite
    {
        private readonly string m_sId;
        private readonly string m_sName;
        private string m_sAddress;
        private bool m_bPlatFormDiscoverable;
        private CommunicationUnitType m_typeId = CommunicationUnitType.Unknown;
        private string m_sVersion = "N/A";
        /// <summary>
        /// Types in this list are shown by name only, without the "TypeName: " prefix.
        /// </summary>
        private readonly CommunicationUnitType[] NO_TYPE_IN_DISPLAY_NAME = { CommunicationUnitType.GenericAudio };

        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationUnit"/> class.
        /// </summary>
        /// <param name="parent">The parent of the <see cref="CommunicationUnit"/>.</param>
        /// <param name="message">The XML representation of the <see cref="CommunicationUnit"/>.</param>
        public CommunicationUnit(Composite parent, XmlNode message) : base(parent)
        {
            m_sId = XmlValidationHelper.GetXmlAttribut(message, "Id", "");
            m_sName = XmlValidationHelper.GetXmlAttribut(message, "Name", "");
            // PlatformDiscoverable defaults to "1", so a missing attribute means discoverable. Any
            // other value means not discoverable.
            string sValue = XmlValidationHelper.GetXmlAttribut(message, "PlatformDiscoverable", "1");
            m_bPlatFormDiscoverable = sValue == "1";

            string sTypeId = XmlValidationHelper.GetXmlAttribut(message, "TypeId", "");
            // TypeId is compared as invariant text: "1" to "4" map to the known types, and
            // anything else, including a blank value, maps to Unknown.
            if (sTypeId == 1.ToString(CultureInfo.InvariantCulture))
            {
                m_typeId = CommunicationUnitType.KAI;
            }
            else if (sTypeId == 2.ToString(CultureInfo.InvariantCulture))
            {
                m_typeId = CommunicationUnitType.KCU;
            }
            else if (sTypeId == 3.ToString(CultureInfo.InvariantCulture))
            {
                m_typeId = CommunicationUnitType.Scorpion;
            }
            else if (sTypeId == 4.ToString(CultureInfo.InvariantCulture))
            {
                m_typeId = CommunicationUnitType.GenericAudio;
            }
            else
            {
                m_typeId = CommunicationUnitType.Unknown;
            }
            TypeName = XmlValidationHelper.GetXmlAttribut(message, "TypeName", "");
            m_sVersion = XmlValidationHelper.GetXmlAttribut(message, "Version", "");
            m_sAddress = XmlValidationHelper.GetXmlAttribut(message, "AddressDescription", "");

            // Every child XML node is turned into a Platform.
            foreach (XmlNode oChildNode in message.ChildNodes)
            {
                Children.Add(new Platform(this, oChildNode));
            }
        }

        /// <summary>
        /// Gets the components unique id.
        /// </summary>
        public string Id
        {
            get { return m_sId; }
        }

        /// <summary>
        /// Gets the components unique name.
        /// </summary>
        public string Name
        {
            get { return m_sName; }
        }

        /// <summary>
        /// Gets a value indicating the Device type.
        /// </summary>
        /// <value>The type.</value>
        public CommunicationUnitType TypeId
        {
            get { return m_typeId; }
        }

        /// <summary>
        /// Gets a value indicating the Device type.
        /// </summary>
        /// <value>The type.</value>
        public string TypeName { get; private set; }

        /// <summary>
        /// Gets a value indicating the Device version.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            get { return m_sVersion; }
        }

        /// <summary>
        /// Gets a value indicating if the device driver is discoverable by the platform.
        /// </summary>
        /// <value><c>true</c> if device driver is discoverable by platform; otherwise, <c>false</c>.</value>
        public bool PlatformDiscoverable
        {
            get { return m_bPlatFormDiscoverable; }
        }

        /// <summary>
        /// Updates the component.
        /// </summary>
        /// <param name="oNewComponent">The new component.</param>
        public override void UpdateComponent(Component oNewComponent)
        {
            // Only the type, type name, version and address are merged, each only when set. Id,
            // name and discoverability keep the values from the first message.
            CommunicationUnit oDevice = (CommunicationUnit) oNewComponent;
            if (oDevice.m_typeId != CommunicationUnitType.Unknown)
            {
                m_typeId = oDevice.m_typeId;
            }
            if (!string.IsNullOrWhiteSpace(oDevice.TypeName))
            {
                TypeName = oDevice.TypeName;
            }
            if (!string.IsNullOrWhiteSpace(oDevice.m_sVersion))
            {
                m_sVersion = oDevice.m_sVersion;
            }
            if (!string.IsNullOrWhiteSpace(oDevice.m_sAddress))
            {
                m_sAddress = oDevice.m_sAddress;
            }
        }

        /// <summary>
        /// Removes the component.
        /// </summary>
        /// <param name="component">The component.</param>
        public override void RemoveComponent(Component component)
        {
            // The removal is recorded under the child's key, but, unlike in ActuatorControlModule,
            // no change event is raised.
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
        }

        public override string ToString()
        {
            if ( NO_TYPE_IN_DISPLAY_NAME.Contains( m_typeId ) )
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}", Name);
            }
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1}", TypeName, Name);
        }

        public override string GetKey()
        {
            // The key is the Id alone, so units with the same Id share one removed-list entry.
            return string.Format(CultureInfo.InvariantCulture, "{0}", Id);
        }

        protected override void FillLayout()
        {
            lock (m_layout)
            {
                int i = -1;
                foreach(string[] values in m_sVersion.Split(';').Select( sVersion => sVersion.Split(':') ).Where( sValue => sValue.Length == 2 ))
                {
                    FillLayout(i--, string.Format(CultureInfo.InvariantCulture, "Version {0}", values[0].Trim()), -1, values[1].Trim(), "");
                }
                FillLayout(i--, "Address", -1, m_sAddress, "");
                // Formatted as "True" or "False". It is never empty, so this row is always shown.
                FillLayout(i--, "Platform Discoverable", -1, m_bPlatFormDiscoverable.ToString(), "");
            }
        }

        private void FillLayout(int nID, string m_sName, int nValue, string m_sDescription, string m_unit)
        {
            if (string.IsNullOrEmpty(m_sDescription))
            {
                return;
            }
			
            State oState = new State(nID, m_sName, nValue, m_sDescription, m_unit);
            m_layout.Add(oState.Id, oState);
        }
    }
}
