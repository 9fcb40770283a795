/*
 * Keeps the program's picture of the monitored hardware: a tree of components rooted at a Root
 * built from layout replies, plus flat lists of every communication unit, platform, ACM and
 * actuator in that tree. Init must run first; it creates the lists, registers this single instance
 * with the CommunicationController dispatcher and subscribes to Composite.ChildModifiedEvent.
 * After that, HandleMessage sends each layout reply into the tree and each status reply into field
 * updates on components found in the flat lists. Tree additions and removals reach updateLists
 * through the change event, which keeps the lists in step. Results go out through static events,
 * and the last status event can be replayed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Globalization;
using telneno.HWMonitor.Network;

namespace telneno.HWMonitor
{
    public class DataManager : IDispatchable
    {
        /// <summary>
        /// Created once when the type loads; the private constructor prevents any other instance,
        /// so every caller of Instance shares the same tree and lists.
        /// </summary>
        private static readonly DataManager m_instance = new DataManager();
        /// <summary>
        /// Holds the arguments of the last GlobalStatusChangedEvent raised after a status reply, so
        /// ResendStatusChanged can send them again; stays null until the first non-empty status.
        /// </summary>
        private static GlobalStatusChangedEventArgs oLastStatusChanged;
        /// <summary>
        /// Set only in Init; until then the static UpdateLayout, UpdateEnumerate and UpdateStatus
        /// do nothing, and Dispose skips unregistering.
        /// </summary>
        private static CommunicationController m_oCommunicationController;
        /// <summary>
        /// This list and the actuator, communication unit and platform lists mirror the tree by
        /// type; only updateLists adds and removes entries, in response to component change events.
        /// </summary>
        private ObservableCollection<ActuatorControlModule> m_actuatorControlModules;
        private ObservableCollection<Actuator> m_actuators;
        private ObservableCollection<CommunicationUnit> m_communicationUnits;
        /// <summary>
        /// CommUnit nodes from the latest accepted layout reply, replaced as a whole on each one
        /// and read by the XmlDocument property.
        /// </summary>
        private IList<XmlNode> m_oGetLayoutXmlNodeList;
        /// <summary>
        /// CommUnit nodes from the latest status reply handled while at least one communication
        /// unit was known.
        /// </summary>
        private IList<XmlNode> m_oGetStatusXmlNodeList;
        private ObservableCollection<Platform> m_platforms;
        /// <summary>
        /// Root of the component tree; null until the first accepted layout reply and again after
        /// ClearRoot, which is what makes the next reply build a fresh tree.
        /// </summary>
        private Composite m_rootNode;

        private DataManager()
        {
        }

        /// <summary>
        /// Singleton
        /// </summary>
        public static DataManager Instance
        {
            get
            {
                return m_instance;
            }
        }
        /// <summary>
        /// Renvoit le root.
        /// </summary>
        public Root GetRoot
        {
            get
            {

                // Null before the first accepted layout reply.
                return (Root)m_rootNode;
            }
        }
        /// <summary>
        /// Renvoit le document XML du layout et du status.
        /// </summary>
        public XmlDocument XmlDocument
        {
            get
            {
                // Builds a new document on every read, with a root holding a Layout element and a
                // Status element, so changes made to the result never reach the stored nodes.
                XmlDocument doc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
                doc.AppendChild(xmldecl);
                XmlNode TelneNoNode = doc.AppendChild(doc.CreateElement("TelneNo.HWMonitor"));
                XmlNode LayoutNode = TelneNoNode.AppendChild(doc.CreateElement("Layout"));
                XmlNode StatusNode = TelneNoNode.AppendChild(doc.CreateElement("Status"));

                // The stored nodes belong to the message documents, so each is deep-copied into
                // this document with ImportNode; AppendChild rejects a node owned by another
                // document.
                foreach (XmlNode node in m_oGetLayoutXmlNodeList.ToList().Select((XmlNode oXmlNode) =>
                {
                    return LayoutNode.OwnerDocument.ImportNode(oXmlNode, true);
                }))
                {
                    LayoutNode.AppendChild(node);
                }

                foreach (XmlNode node in m_oGetStatusXmlNodeList.Select((XmlNode oXmlNode) =>
                {
                    return StatusNode.OwnerDocument.ImportNode(oXmlNode, true);
                }))
                {
                    StatusNode.AppendChild(node);
                }
                return doc;
            }
        }

        /// <summary>
        /// Réagit quand on lui passe un message.
        /// </summary>
        public void HandleMessage(IMessage message)
        {
            // Only these three message types are acted on; any other message is ignored.
            if (message is NotificationLayoutUpdateMessage)
            {
                processNotificationLayoutUpdateMessage((NotificationLayoutUpdateMessage)message);
            }
            else if (message is GetLayoutReplyMessage)
            {
                processGetLayoutReplyMessage((GetLayoutReplyMessage)message);
            }
            else if (message is GetStatusReplyMessage)
            {
                processGetStatusReplyMessage((GetStatusReplyMessage)message);
            }
        }

        /// <summary>
        /// Clear.
        /// </summary>
        public void ClearRoot()
        {
            // Needs Init to have run, because the lists are created there.
            m_actuatorControlModules.Clear();
            m_actuators.Clear();
            m_communicationUnits.Clear();
            m_oGetLayoutXmlNodeList.Clear();
            m_oGetStatusXmlNodeList.Clear();
            m_platforms.Clear();
            // Clearing the root and setting it to null means the next layout reply takes the
            // new-tree path in processGetLayoutReplyMessage.
            if (m_rootNode != null)
            {
                m_rootNode.Clear();
                m_rootNode = null;
            }
        }

        /// <summary>
        /// The events are static, so subscribers attach to the type and not to Instance; each is
        /// raised through an On helper that does nothing when it has no subscriber.
        /// </summary>
        public static event EventHandler StatusEmpty;
        public static event EventHandler NodeRemovedEvent;
        public delegate void PlatformRemovedHandler(object sender, Platform oPlatform);
        public static event PlatformRemovedHandler PlatformRemovedEvent;
        public static event EventHandler<GlobalStatusChangedEventArgs> GlobalStatusChangedEvent;

        /// <summary>
        /// Initialisation de data manager.
        /// </summary>
        public void Init()
        {
            // Creates the collections that every other member uses.
            m_communicationUnits = new ObservableCollection<CommunicationUnit>();
            m_platforms = new ObservableCollection<Platform>();
            m_actuatorControlModules = new ObservableCollection<ActuatorControlModule>();
            m_actuators = new ObservableCollection<Actuator>();
            m_oGetLayoutXmlNodeList = new List<XmlNode>();
            m_oGetStatusXmlNodeList = new List<XmlNode>();

            m_oCommunicationController = CommunicationController.Instance;
            // After this the dispatcher delivers replies to HandleMessage.
            m_oCommunicationController.GetDispatcher.RegisterHandler(this);
            // Composite.ChildModifiedEvent is static, so changes to any composite reach
            // updateLists.
            Composite.ChildModifiedEvent += Composite_ChildModifiedEvent;
        }

        /// <summary>
        /// Clear les listeners.
        /// </summary>
        public static void Dispose()
        {
            if (Instance == null)
                return;

            // Undoes the two registrations made in Init; the lists and the tree stay as they are.
            if (m_oCommunicationController != null)
                m_oCommunicationController.GetDispatcher.UnregisterHandler(Instance);

            Composite.ChildModifiedEvent -= Instance.Composite_ChildModifiedEvent;
        }

        private void Composite_ChildModifiedEvent(object sender, ComponentChangedEventArgs e)
        {
            updateLists(e);
        }

        /// <summary>
        /// Demande au CommunicationController de demander l'initialisation du monitor.
        /// </summary>
        public static void UpdateLayout()
        {
            // Only asks for a layout; the reply comes back later through HandleMessage into
            // processGetLayoutReplyMessage.
            if (m_oCommunicationController != null)
                m_oCommunicationController.UpdateLayout("");
        }

        /// <summary>
        /// Demande au CommunicationController de demander l'initialisation du monitor.
        /// </summary>
        public static void UpdateEnumerate(string sCommunicationUnitId = "")
        {
            // sCommunicationUnitId is passed unchanged to the controller.
            if (m_oCommunicationController != null)
                m_oCommunicationController.UpdateEnumerate(sCommunicationUnitId);
        }

        /// <summary>
        /// Demande au CommunicationController de demander l'initialisation du monitor.
        /// </summary>
        public static void UpdateStatus()
        {
            // The reply comes back through HandleMessage into processGetStatusReplyMessage.
            if (m_oCommunicationController != null)
                m_oCommunicationController.UpdateStatus("");
        }

        /// <summary>
        /// Met a jour les listes en fonction de l'evenement sur les components.
        /// </summary>
        private void updateLists(ComponentChangedEventArgs componentEvent)
        {
            // Events about the Root itself are not mirrored. For each of the four component types
            // an ADD appends to that type's list and a REMOVE takes it out;
            // ObservableCollection.Remove does nothing when the item is missing, and a second ADD
            // of the same component leaves it in the list twice. Other actions and other component
            // types change nothing.
            if (componentEvent is null || componentEvent.Component is Root)
                return;

            if (componentEvent.Component is CommunicationUnit)
            {
                if (componentEvent.Action == ComponentEvent.ADD)
                {
                    m_communicationUnits.Add((CommunicationUnit)componentEvent.Component);
                    return;
                }
                if (componentEvent.Action == ComponentEvent.REMOVE)
                    m_communicationUnits.Remove((CommunicationUnit)componentEvent.Component);

                return;
            }
            else if (componentEvent.Component is Platform)
            {
                if (componentEvent.Action == ComponentEvent.ADD)
                {
                    m_platforms.Add((Platform)componentEvent.Component);
                    return;
                }
                if (componentEvent.Action == ComponentEvent.REMOVE)
                {
                    m_platforms.Remove((Platform)componentEvent.Component);
                    // The removal from m_platforms happens before subscribers to
                    // PlatformRemovedEvent are told.
                    OnPlatformRemoved((Platform)componentEvent.Component);
                }

                return;
            }
            else if (componentEvent.Component is ActuatorControlModule)
            {
                if (componentEvent.Action == ComponentEvent.ADD)
                {
                    m_actuatorControlModules.Add((ActuatorControlModule)componentEvent.Component);
                    return;
                }
                if (componentEvent.Action == ComponentEvent.REMOVE)
                    m_actuatorControlModules.Remove((ActuatorControlModule)componentEvent.Component);

                return;
            }
            else if (componentEvent.Component is Actuator)
            {
                if (componentEvent.Action == ComponentEvent.ADD)
                {
                    m_actuators.Add((Actuator)componentEvent.Component);
                    return;
                }
                if (componentEvent.Action == ComponentEvent.REMOVE)
                    m_actuators.Remove((Actuator)componentEvent.Component);

                return;
            }
        }

        /// <summary>
        /// Process sur la notification de changement de layout
        /// </summary>
        /// <param name="message"> Le message </param>
        private void processNotificationLayoutUpdateMessage(NotificationLayoutUpdateMessage message)
        {
            XmlElement message_root = message.Command.DocumentElement;
            // The command is acted on only when its document element has a Type attribute equal to
            // "2" and a CommUnitId; a missing Type reads as "" and does not match.
            if(XmlValidationHelper.GetXmlAttribut(message_root, "Type", "") == "2")
            {
                String sId = XmlValidationHelper.GetXmlAttribut(message_root, "CommUnitId", null);

                if(sId != null)
                {
                    // Copied to a separate list first, so the loop does not depend on
                    // m_communicationUnits while components are being removed.
                    IList<CommunicationUnit> commUnitList = m_communicationUnits.Where(comUnit => comUnit.Id == sId).ToList();

                    foreach(var commUnit in commUnitList) {
                        m_rootNode.RemoveComponent(commUnit);
                    }
                    // Raises the event when the root is left with no communication units. With no
                    // tree yet (or after ClearRoot) there is nothing to remove.
                    if(m_rootNode?.Children.Count == 0) {
                        // We just removed the last child, the root, so we send an event.
                        OnNodeRemoved(new EventArgs());
                    }
                }
            }
            // A new layout is requested after every layout notification, whatever its Type.
            UpdateLayout();
        }

        /// <summary>
        /// Process sur la reponse du layout
        /// </summary>
        /// <param name="message"> Le message </param>
        private void processGetLayoutReplyMessage(GetLayoutReplyMessage message)
        {
            // A reply whose document element has no CommUnitId attribute is dropped, and the
            // stored layout nodes and the tree stay as they were.
            if (message.Command.DocumentElement.Attributes != null && message.Command.DocumentElement.Attributes["CommUnitId"] == null)
                return;

            // The stored nodes are replaced, not added to; a reply with no CommUnit elements
            // leaves the list empty.
            m_oGetLayoutXmlNodeList.Clear();
            foreach (XmlNode comUnitNode in message.Command.GetElementsByTagName("CommUnit"))
            {
                m_oGetLayoutXmlNodeList.Add(comUnitNode);
            }

            // The first reply builds the tree and calls FireAddAll on it. Later replies build a
            // temporary Root from the message and pass it to Update on the existing root.
            if (m_rootNode == null)
            {
                m_rootNode = new Root(message.Command);
                m_rootNode.FireAddAll();
            }
            else
            {
                m_rootNode.Update(new Root(message.Command));
            }
        }

        /// <summary>
        /// Retourne le communication unit correspondant a l'id de la recherche.
        /// </summary>
        private CommunicationUnit GetCommunicationUnit(String id)
        {
            // Looks among live components by partial key first, then among removed ones, so status
            // can still reach a unit that has left the tree. Uses m_rootNode without a null check;
            // status processing calls it only while communication units are known.
            CommunicationUnit oComUnit = (CommunicationUnit)m_rootNode.FindComponentPartialKey(id);
            if (oComUnit is null)
            {
                oComUnit = (CommunicationUnit)m_rootNode.FindComponentRemovedPartialKey(id);
            }

            return oComUnit;
        }

        /// <summary>
        /// Retourne la platform correspondant a l'id de la recherche.
        /// </summary>
        public Platform GetPlatform(CommunicationUnit comUnitObject, Int32 iPlatformIndex)
        {
            String sKey;
            Platform oPlatform;

            // Builds the same key that Platform.GetKey produces: a unit whose ToString is "CU1"
            // and platform index 0 give "CU1.1".
            sKey = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", comUnitObject, (iPlatformIndex + 1).ToString(CultureInfo.InvariantCulture));
            oPlatform = (Platform)comUnitObject.FindComponent(sKey);

            if (oPlatform == null)
            {
                // When neither a live nor a removed platform matches, a new virtual platform is
                // returned with Index 0, and the caller deserializes status into it.
                oPlatform = (Platform)comUnitObject.FindComponentRemoved(sKey);
                if (oPlatform == null)
                {
                    //Aucune platform portant cet index n'a ete trouver.
                    oPlatform = new Platform(comUnitObject);
                }
            }
            return oPlatform;
        }

        /// <summary>
        /// Retourne l'ACM correspondant a l'id de la recherche.
        /// </summary>
        private ActuatorControlModule GetActuatorControlModule(string ComUnitId, Int32 iPlatformIndex, Int32 AcmIndex)
        {
            // A linear scan of every known ACM; a match needs the ACM index, the parent platform
            // index and the grandparent unit Id to agree.
            foreach (ActuatorControlModule acm in m_actuatorControlModules)
            {
                if (acm.Index == AcmIndex)
                {
                    Platform platform = (Platform)acm.Parent;

                    if (platform.Index == iPlatformIndex && ((CommunicationUnit)platform.Parent).Id == ComUnitId)
                        return acm;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Retourne l'actuateur correspondant a l'id de la recherche.
        /// </summary>
        private Actuator GetActuator(string ComUnitId, Int32 iPlatformIndex, Int32 AcmIndex, Int32 iIndex)
        {
            // Scans a copy of the list and matches on all four levels: actuator index, ACM index,
            // platform index and unit Id.
            foreach (Actuator actuator in m_actuators.ToList())
            {
                if (actuator.Index == iIndex && ((ActuatorControlModule)actuator.Parent).Index == AcmIndex && ((Platform)actuator.Parent.Parent).Index == iPlatformIndex && ((CommunicationUnit)actuator.Parent.Parent.Parent).Id == ComUnitId)
                    return actuator;
            }

            return null;
        }

        private void processGetStatusReplyMessage(GetStatusReplyMessage message)
        {
            // Status is applied only once at least one communication unit is known; otherwise
            // StatusEmpty is raised and the reply is neither stored nor walked.
            if (m_communicationUnits.Count > 0)
            {
                m_oGetStatusXmlNodeList.Clear();
                // The walk follows CommUnit, then Platform, then Acm, then Actuator child
                // elements, skipping child nodes with other names. Each level is looked up only
                // when its parent was found, so an unknown unit still has its subtree walked but
                // nothing beneath it gets updated.
                foreach (XmlNode comUnitNode in message.Command.GetElementsByTagName("CommUnit"))
                {
                    m_oGetStatusXmlNodeList.Add(comUnitNode);

                    CommunicationUnit comUnit = null;
                    XmlAttribute oXmlAttribute = comUnitNode.Attributes["Id"];
                    if (oXmlAttribute != null)
                    {
                        comUnit = GetCommunicationUnit(oXmlAttribute.Value);
                    }
                    if (comUnit != null)
                        comUnit.DeserializeFields(comUnitNode);

                    foreach (XmlNode platformNode in comUnitNode.ChildNodes)
                    {
                        if (platformNode.Name == "Platform")
                        {
                            Platform platform = null;
                            oXmlAttribute = platformNode.Attributes["Index"];
                            if (comUnit != null && oXmlAttribute != null)
                            {
                                // Index attributes must be integers in invariant format;
                                // Int32.Parse throws otherwise, and the exception leaves
                                // HandleMessage.
                                platform = GetPlatform(comUnit, Int32.Parse(oXmlAttribute.Value, CultureInfo.InvariantCulture));
                            }
                            if (platform != null)
                                platform.DeserializeFields(platformNode);

                            foreach (XmlNode acmNode in platformNode.ChildNodes)
                            {
                                if (acmNode.Name == "Acm")
                                {
                                    ActuatorControlModule actuatorControlModule = null;
                                    oXmlAttribute = acmNode.Attributes["Index"];
                                    if (comUnit != null && platform != null && oXmlAttribute != null)
                                    {
                                        // Uses the Index of the platform object, not the XML
                                        // value; for a virtual platform returned by GetPlatform
                                        // this is 0.
                                        actuatorControlModule = GetActuatorControlModule(comUnit.Id, platform.Index, Int32.Parse(oXmlAttribute.Value, CultureInfo.InvariantCulture));
                                    }
                                    if (actuatorControlModule != null)
                                        actuatorControlModule.DeserializeFields(acmNode);

                                    foreach (XmlNode actuatorNode in acmNode.ChildNodes)
                                    {
                                        if (actuatorNode.Name == "Actuator")
                                        {
                                            Actuator actuator = null;
                                            oXmlAttribute = actuatorNode.Attributes["Index"];
                                            if (comUnit != null && platform != null && actuatorControlModule != null && oXmlAttribute != null)
                                            {
                                                actuator = GetActuator(comUnit.Id, platform.Index, actuatorControlModule.Index, Int32.Parse(oXmlAttribute.Value, CultureInfo.InvariantCulture));
                                            }
                                            if (actuator != null)
                                                actuator.DeserializeFields(actuatorNode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The arguments are built after every reachable component has been updated, and
                // are kept for ResendStatusChanged.
                oLastStatusChanged = new GlobalStatusChangedEventArgs(m_rootNode);
                OnGlobalStatusChanged(oLastStatusChanged);
            }
            else
            {
                OnStatusEmpty();
            }
        }
        /// <summary>
        /// Raises the last status event again for current subscribers; does nothing before the
        /// first non-empty status reply.
        /// </summary>
        public void ResendStatusChanged()
        {
            if (oLastStatusChanged != null)
            {
                OnGlobalStatusChanged(oLastStatusChanged);
            }
        }
        /// <summary>
        /// Lorsque on enleve une plateform.
        /// </summary>
        private void OnPlatformRemoved(Platform oPlatform)
        {
            // Handlers run synchronously on the calling thread, with this instance as sender.
            if (PlatformRemovedEvent != null)
            {
                PlatformRemovedEvent(this, oPlatform);
            }
        }

        /// <summary>
        /// Lorsque on enleve un CommunicationUnit.
        /// </summary>
        private void OnNodeRemoved(EventArgs e)
        {
            if (NodeRemovedEvent != null)
            {
                NodeRemovedEvent(this, e);
            }
        }

        private void OnGlobalStatusChanged(GlobalStatusChangedEventArgs e)
        {
            if (GlobalStatusChangedEvent != null)
            {
                GlobalStatusChangedEvent(this, e);
            }
        }

        private void OnStatusEmpty()
        {
            if (StatusEmpty != null)
            {
                // Subscribers receive null rather than EventArgs.Empty.
                StatusEmpty(this, null);
            }
        }
    }
}
