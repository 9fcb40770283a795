/*
 * One platform under a communication unit in the component tree, holding one ActuatorControlModule
 * per child node of its XML. A platform built without XML is virtual and has index 0. From the
 * locations of its type-1 actuators it works out a layout configuration and caches it, and that
 * cached value decides whether the platform is in alarm. Removing a child removes its subtree
 * first, records the child by key and then raises a REMOVE change event. Keys follow
 * "unit.index+1", the format DataManager.GetPlatform searches for.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace telneno.HWMonitor
{
    public class Platform : Composite
    {
        private readonly Int32 m_iIndex;
        /// <summary>
        /// Cache for GetConfiguration; it stays eUnDefined until a known layout is recognised or
        /// after the platform loses all its children, and IsInAlarmType reads it.
        /// </summary>
        private EConfiguration lastConfiguration = EConfiguration.eUnDefined;

        /// <summary>
        /// Creation default d'un objet platforme.
        /// </summary>
        public Platform(Composite parent) : base(parent)
        {
            // Placeholder platform with no XML; Index stays 0.
            bVirtual = true;
        }

        /// <summary>
        /// Set les valeurs de l'objet platforme.
        /// </summary>
        public Platform(Composite parent, XmlNode message): base(parent)
        {
            bVirtual = false;
            m_iIndex = XmlValidationHelper.GetIntXmlAttribut(message, "Index", 0).Value;
            
            // Every child node becomes an ACM, whatever its name.
            foreach (XmlNode subMessage in message.ChildNodes)
            {
                Children.Add(new ActuatorControlModule(this, subMessage));
            }
        }
        
        public Int32 Index
        {
            get { return m_iIndex; }
        }

        #region Enum
        public enum EConfiguration
        {
            eUnDefined = 0,
            e1 = 1,
            e2Front = 2,
            e2Front1Back = 3,
            e2Back = 4,
            e1Front2Back = 5,
            e2Front2Back = 6,
        }

        #endregion

        /// <summary>
        /// Retourne la configuration de la platforme.
        /// </summary>
        public EConfiguration GetConfiguration
        {
            get
            {
                // With no children, the else path resets the cache to eUnDefined.
                if (this.Children.Count > 0)
                {
                    bVirtual = false;
                    // A recognised configuration is returned from the cache without recomputing.
                    // An unrecognised one stays eUnDefined, so the actuators are examined again on
                    // the next read.
                    if (lastConfiguration == EConfiguration.eUnDefined)
                    {
                        // Collects the locations of actuators whose TypeId is 1, across every ACM,
                        // while holding each children collection's lock.
                        List<Location> locations = new List<Location>();
                        lock (this.Children)
                        {
                            foreach (ActuatorControlModule oActuatorControlModule in this.Children)
                            {
                                lock (oActuatorControlModule.Children)
                                    locations.AddRange(
                                        oActuatorControlModule.Children.Cast<Actuator>().Where(
                                            actuator => actuator.TypeId == 1)
                                                      .Select(actuator => actuator.Location));
                            }
                        }

                        // The classification depends on how many locations were found: 1 gives e1
                        // and 4 gives e2Front2Back whatever their positions; 2 or 3 need specific
                        // positions; any other count stays eUnDefined.
                        switch (locations.Count)
                        {
                            case 1:
                                lastConfiguration = EConfiguration.e1;
                                return lastConfiguration;
                            case 2:
                                // Two locations are classified only as a left and right pair that
                                // are both back or both front; for example, front left with back
                                // right stays eUnDefined.
                                if (locations.Exists(oLocation => oLocation.HorizontalPosition == EHorizontalPosition.eLeft &&
                                                  oLocation.VerticalPosition == EVerticalPosition.eBack) &&
                                    locations.Exists(oLocation => oLocation.HorizontalPosition == EHorizontalPosition.eRight &&
                                                  oLocation.VerticalPosition == EVerticalPosition.eBack))
                                {
                                    lastConfiguration = EConfiguration.e2Back;
                                    return lastConfiguration;
                                }
                                if (locations.Exists(oLocation => oLocation.HorizontalPosition == EHorizontalPosition.eLeft &&
                                                  oLocation.VerticalPosition == EVerticalPosition.eFront) &&
                                    locations.Exists(oLocation => oLocation.HorizontalPosition == EHorizontalPosition.eRight &&
                                                  oLocation.VerticalPosition == EVerticalPosition.eFront))
                                {
                                    lastConfiguration = EConfiguration.e2Front;
                                    return lastConfiguration;
                                }
                                break;
                            // With three locations, a front center gives e1Front2Back and
                            // otherwise a back center gives e2Front1Back; the other two positions
                            // are not checked.
                            case 3:
                                if (locations.Exists(oLocation => oLocation.HorizontalPosition == EHorizontalPosition.eCenter &&
                                                  oLocation.VerticalPosition == EVerticalPosition.eFront))
                                {
                                    lastConfiguration = EConfiguration.e1Front2Back;
                                    return lastConfiguration;
                                }
                                if (locations.Exists(oLocation => oLocation.HorizontalPosition == EHorizontalPosition.eCenter &&
                                                  oLocation.VerticalPosition == EVerticalPosition.eBack))
                                {
                                    lastConfiguration = EConfiguration.e2Front1Back;
                                    return lastConfiguration;
                                }
                                break;
                            case 4:
                                lastConfiguration = EConfiguration.e2Front2Back;
                                return lastConfiguration;
                        }
                    }

                    return lastConfiguration;
                }

                lastConfiguration = EConfiguration.eUnDefined;
                return lastConfiguration;
            }
        }

        /// <summary>
        /// Retourne le nombre d'actuateur monté en vertical.
        /// </summary>
        public int GetVerticalActuatorCount
        {
            // Counts the same TypeId 1 actuators that GetConfiguration uses.
            get
            {
                // Works on a snapshot of the ACMs and of each ACM's own children.
                return this.ChildrenClone.Cast<ActuatorControlModule>().Sum(
                    acm =>
                        acm.ChildrenClone.Where(actuator => ((Actuator) actuator).TypeId == 1)
                           .ToArray()
                           .Length);
            }
        }

        /// <summary>
        /// Update la platforme.
        /// Non implementee.
        /// </summary>
        public override void UpdateComponent(Component oNewComponent)
        {
        }

        /// <summary>
        /// Retirer un composant de l'arbre.
        /// </summary>
        public override void RemoveComponent(Component component)
        {
            lock (m_children)
            {
                // Once we remove it, we need to firedelete the whole sub structure
                foreach (Component oChild in component.ChildrenClone)
                {
                    // Each child of the removed component is removed through that component's own
                    // RemoveComponent, so the whole subtree goes before the component itself.
                    component.RemoveComponent(oChild);
                }

                // The first component recorded under a key is kept; a later removal with the same
                // key does not replace it.
                string sKey = component.GetKey();
                // Add the removed node to track it
                if (!oListRemoved.ContainsKey(sKey))
                {
                    oListRemoved.Add(sKey, component);
                }
                m_children.Remove(component);
            }
            // The event is raised after the lock is released, with this platform as the parent.
            OnChildModified(new ComponentChangedEventArgs(this, component, ComponentEvent.REMOVE));
        }

        /// <summary>
        /// Retourne le nom de la platform en string, sous forme "#index".
        /// </summary>
        public override string ToString()
        {
            // Shows the index counted from one: index 0 reads "#1".
            return String.Format(CultureInfo.InvariantCulture, "#{0}", (Index + 1).ToString(CultureInfo.InvariantCulture));
        }
        
        /// <summary>
        /// Retourne la cle de la platform en string.
        /// </summary>
        public override string GetKey()
        {
            // Uses the parent's ToString: a parent showing "CU1" and index 0 give "CU1.1".
            return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", Parent, (Index + 1).ToString(CultureInfo.InvariantCulture));
        }
        
        /// <summary>
        /// Retourne si le component doit etre mis en alarme.
        /// </summary>
        protected override bool IsInAlarmType()
        {
            // Reads the cached configuration without recomputing it, so a platform reports alarm
            // only when discovery is enabled on its unit and GetConfiguration has not recognised a
            // layout.
            return IsPlatformDiscoverable() && lastConfiguration == EConfiguration.eUnDefined;
        }

        /// <summary>
        /// Retourne l'ACM maitre.
        /// </summary>
        public ActuatorControlModule GetMasterACM()
        {
            // Returns the first ACM in a snapshot whose type is ACMMaster or ScorpionCentral, or
            // null when there is none.
            return
                this.ChildrenClone.Cast<ActuatorControlModule>()
                    .FirstOrDefault(
                        component =>
                            component.TypeId == ActuatorControlModule.ActuatorControlModuleType.ACMMaster ||
                            component.TypeId == ActuatorControlModule.ActuatorControlModuleType.ScorpionCentral);
        }

        /// <summary>
        /// Retourne si la plateforme est detectable ou non.
        /// </summary>
        public bool IsPlatformDiscoverable()
        {
            // A platform with no parent is never discoverable.
            CommunicationUnit comUnit = (CommunicationUnit)Parent;

            if (comUnit != null)
                return comUnit.PlatformDiscoverable;
            return false;
        }
    }
}
