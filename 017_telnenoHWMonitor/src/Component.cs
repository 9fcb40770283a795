/*
 * Models one node of a monitored hardware tree. Each node holds alarms, states, layout states and
 * measures keyed by id, plus child components and a dictionary of removed children keyed by
 * GetKey. DeserializeFields rebuilds the field lists from an XML container of Field elements.
 * Update merges a freshly built component into this one: it replaces changed alarm, state and
 * layout lists, merges measures and matches children by key. Structural and status changes go out
 * through one static ChildModifiedEvent shared by all instances, and the alarm colour is derived
 * by walking the tree through PropagatedAlarmPresent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;

namespace telneno.HWMonitor
{
    public abstract class Component
    {
        #region Enum

        /// <summary>
        /// Colour shown for a node. GetAlarmColor only ever returns Green, Yellow or Red; the windows
        /// show Black while the connection with the service is lost.
        /// </summary>
        public enum eAlarmColor
        {
            Default = 0,
            Green = 1,
            Yellow = 2,
            Red = 3,
            UnDefined = 4,
            Black = 5
        }

        #endregion // Enum

        #region Attribute

        /// <summary>
        /// Alarms keyed by their Id. DeserializeFields clears and refills this list; Update swaps
        /// in the other component's entries when the key sets differ.
        /// </summary>
        private readonly SortedList<int, Alarm> m_alarms;
        private readonly SortedList<int, Mesure> m_oMesures;
        private readonly SortedList<int, State> m_states;
        /// <summary>
        /// Children taken out of m_children by FireRemoveAll or UpdateChild, keyed by GetKey.
        /// UpdateChild can then reattach the same object through FindComponentRemoved instead of
        /// adopting a new one.
        /// </summary>
        protected readonly Dictionary<string, Component> oListRemoved;
        /// <summary>
        /// Generated once per instance. Children are matched by GetKey, not by this value.
        /// </summary>
        private readonly string sGuid;
        /// <summary>
        /// Only subclasses set this. When true, PropagatedAlarmPresent does not descend into this
        /// node's children, and a parent's scan skips this node.
        /// </summary>
        protected bool bVirtual;
        /// <summary>
        /// Becomes true when DeserializeFields reads an alarm whose Value is true. It is reset at
        /// the start of each DeserializeFields and copied from the other component by Update.
        /// </summary>
        private bool m_alarmStatus;
        protected IList<Component> m_children;
        /// <summary>
        /// Filled only by the FillLayout override during DeserializeFields, never from the XML
        /// fields.
        /// </summary>
        protected SortedList<int, State> m_layout;
        /// <summary>
        /// UpdateChild reassigns this when it adopts a child object that came from another tree.
        /// </summary>
        protected Composite m_parent;

        #endregion // Attribute

        #region Constructor

        protected Component(Composite parent)
        {
            m_parent = parent;
            m_alarmStatus = false;
            m_states = new SortedList<int, State>();
            m_layout = new SortedList<int, State>();
            m_oMesures = new SortedList<int, Mesure>();
            m_alarms = new SortedList<int, Alarm>();
            m_children = new List<Component>();
            oListRemoved = new Dictionary<string, Component>();
            // A new Guid per instance, so two components built from the same data still differ
            // here.
            sGuid = System.Guid.NewGuid().ToString();
        }

        #endregion // Constructor

        #region Property

        public bool IsVirtual => bVirtual;

        public string Guid => sGuid;

        public IList<Component> Children => m_children;

        /// <summary>
        /// Copied under the lock so callers such as FireAddAll can iterate while other threads
        /// change the live list.
        /// </summary>
        public IList<Component> ChildrenClone
        {
            get
            {
                List<Component> list = new List<Component>();
                lock (m_children)
                {
                    list.AddRange(m_children);
                    return list;
                }
            }
        }

        public Composite Parent => m_parent;

        public IList<Alarm> Alarms
        {
            get
            {
                List<Alarm> list = new List<Alarm>();
                lock (m_alarms)
                {
                    list.AddRange(m_alarms.Select(alarm => alarm.Value));
                }

                return list;
            }
        }

        /// <summary>
        /// Re-keyed by Name. SortedList.Add throws ArgumentException if two alarms share a name;
        /// the other *Sort properties follow the same rule.
        /// </summary>
        public SortedList<string, Alarm> AlarmsSort
        {
            get
            {
                SortedList<string, Alarm> list = new SortedList<string, Alarm>();
                lock (m_alarms)
                    foreach (var alarm in m_alarms.Values)
                    {
                        list.Add(alarm.Name, alarm);
                    }

                return list;
            }
        }

        public IList<State> States
        {
            get
            {
                List<State> list = new List<State>();
                lock (m_states)
                {
                    list.AddRange(m_states.Select(state => state.Value));
                }

                return list;
            }
        }

        public SortedList<string, State> StatesSort
        {
            get
            {
                SortedList<string, State> list = new SortedList<string, State>();
                lock (m_states)
                    foreach (var state in m_states.Values)
                    {
                        list.Add(state.Name, state);
                    }

                return list;
            }
        }

        public IList<State> Layouts
        {
            get
            {
                List<State> list = new List<State>();
                lock (m_layout)
                {
                    list.AddRange(m_layout.Select(state => state.Value));
                }

                return list;
            }
        }

        public SortedList<string, State> LayoutsSort
        {
            get
            {
                SortedList<string, State> list = new SortedList<string, State>();
                lock (m_layout)
                    foreach (var state in m_layout.Values)
                    {
                        list.Add(state.Name, state);
                    }

                return list;
            }
        }

        /// <summary>
        /// Rebuilt keyed by Id, which matches the keys that DeserializeFields and UpdateMesure put
        /// into m_oMesures.
        /// </summary>
        public Dictionary<int, Mesure> MesuresClone
        {
            get
            {
                Dictionary<int, Mesure> m_mesureDictionarty = new Dictionary<int, Mesure>();
                lock (m_oMesures)
                    foreach (var mesure in m_oMesures.Values)
                    {
                        m_mesureDictionarty.Add(mesure.Id, mesure);
                    }

                return m_mesureDictionarty;
            }
        }

        public SortedList<string, Mesure> MesuresSort
        {
            get
            {
                SortedList<string, Mesure> list = new SortedList<string, Mesure>();
                lock (m_oMesures)
                    foreach (var mesure in m_oMesures.Values)
                    {
                        list.Add(mesure.Name, mesure);
                    }

                return list;
            }
        }

        /// <summary>
        /// Overall-state values that still count as an alarm when IsInAlarm is called with
        /// bCheckOverwall false.
        /// </summary>
        private readonly List<State.eOverallState> oListErrorState = new List<State.eOverallState>
        {
            State.eOverallState.FAULT, State.eOverallState.NO_ACT, State.eOverallState.NO_COMM, State.eOverallState.NO_DEFINE
        };

        /// <summary>
        /// The state field with Id 1 is kept here and not in m_states. Each DeserializeFields call
        /// starts it again as a new empty State.
        /// </summary>
        private State oOverallState = new State();

        public State OverallState => oOverallState;

        #endregion // Property

        #region Public Method

        /// <summary>
        /// Clears depth first: each child empties its own subtree before this list is cleared, then
        /// the removed list is dropped too. No events are raised.
        /// </summary>
        public void Clear()
        {
            lock (m_children)
            {
                foreach (var component in m_children)
                {
                    component.Clear();
                }

                m_children.Clear();
            }

            oListRemoved.Clear();
        }

        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, there are four alternatives: the alarm flag; any
        /// overall value above 0 when bCheckOverwall is true; only the values in oListErrorState
        /// when it is false; or the subclass hook. For example, an overall value above 0 that is
        /// not in the list gives true for true and false for false.
        /// </summary>
        public bool IsInAlarm(bool bCheckOverwall)
        {
            return m_alarmStatus || bCheckOverwall && OverallState.Value > 0 || !bCheckOverwall && oListErrorState.Contains((State.eOverallState)OverallState.Value)
                   || IsInAlarmType();
        }

        /// <summary>
        /// True if this node or any non-virtual descendant reached through non-virtual nodes is in
        /// alarm, checked recursively with the same flag.
        /// </summary>
        public bool PropagatedAlarmPresent(bool bCheckOverwall)
        {
            if (IsInAlarm(bCheckOverwall))
                return true;

            // A virtual node reports only its own alarms and never looks at its children.
            if (!IsVirtual)
                lock (m_children)
                {
                    if (m_children.Any(child => !child.IsVirtual && child.PropagatedAlarmPresent(bCheckOverwall)))
                        return true;
                }

            return false;
        }

        #endregion

        #region Method EventHandler

        /// <summary>
        /// Static, so one subscriber receives the events of every component in every tree. The
        /// sender passed is e.Component.
        /// </summary>
        public static event EventHandler<ComponentChangedEventArgs> ChildModifiedEvent;

        #endregion // Method EventHandler

        #region Method Manip List

        /// <summary>
        /// The ADD event is raised after the lock is released, with this node passed as the first
        /// argument.
        /// </summary>
        public void AddComponent(Component component)
        {
            lock (m_children)
            {
                m_children.Add(component);
            }

            OnChildModified(new ComponentChangedEventArgs(this, component, ComponentEvent.ADD));
        }

        public abstract void RemoveComponent(Component component);

        /// <summary>
        /// Replays ADD events depth first over snapshots, raising each child before its own
        /// descendants, so listeners learn of a whole subtree that was attached at once.
        /// </summary>
        public void FireAddAll()
        {
            foreach (var child in ChildrenClone)
            {
                OnChildModified(new ComponentChangedEventArgs(this, child, ComponentEvent.ADD));
                child.FireAddAll();
            }
        }

        /// <summary>
        /// Works in the opposite order to FireAddAll: each child's descendants are removed first,
        /// then the child is parked in oListRemoved (an existing key is kept, not overwritten) and
        /// its REMOVE event is raised. The live list is emptied last.
        /// </summary>
        public void FireRemoveAll()
        {
            foreach (var child in ChildrenClone)
            {
                child.FireRemoveAll();
                var sKey = child.GetKey();
                if (!oListRemoved.ContainsKey(sKey))
                {
                    oListRemoved.Add(sKey, child);
                }

                OnChildModified(new ComponentChangedEventArgs(this, child, ComponentEvent.REMOVE));
            }

            lock (m_children)
            {
                m_children.Clear();
            }
        }

        #endregion // Method Manip List

        #region Method

        /// <summary>
        /// Hook for subclasses to add their own alarm condition to IsInAlarm; the base never
        /// reports one.
        /// </summary>
        protected virtual bool IsInAlarmType()
        {
            return false;
        }

        /// <summary>
        /// Takes the four field locks in the order alarms, states, measures, layout while it
        /// rebuilds everything. It then parses each Field child by its Category: "2" is an alarm,
        /// "1" a measure whose Type picks the subclass, and "0" a state. Nodes that are not Field
        /// and unknown categories are skipped. A single STATUS_UPDATED event is raised after the
        /// locks are released, only if something changed.
        /// </summary>
        public virtual void DeserializeFields(XmlNode fieldXmlContainer)
        {
            bool bChange = false;
            lock (m_alarms)
                lock (m_states)
                    lock (m_oMesures)
                        lock (m_layout)
                        {
                            oOverallState = new State();
                            if (m_alarmStatus)
                                m_alarmStatus = false;
                            if (m_alarms.Count > 0)
                            {
                                m_alarms.Clear();
                                bChange = true;
                            }

                            if (m_states.Count > 0)
                            {
                                m_states.Clear();
                                bChange = true;
                            }

                            if (m_layout.Count > 0)
                            {
                                m_layout.Clear();
                                bChange = true;
                            }

                            // Clearing measures does not set bChange by itself; any measure read
                            // back below sets it.
                            m_oMesures.Clear();
                            // Runs after the layout list is cleared and before the fields are
                            // parsed, so layouts come only from the subclass.
                            FillLayout();

                            lock (fieldXmlContainer)
                            {
                                foreach (XmlNode node in fieldXmlContainer.ChildNodes)
                                {
                                    if (node.Name != "Field")
                                        continue;

                                    var sCategory = node.Attributes["Category"].Value;
                                    try
                                    {
                                        switch (sCategory)
                                        {
                                            case "2": // Alarm
                                                var oAlarm = new Alarm(node, this);
                                                lock (m_alarms)
                                                {
                                                    // A duplicate alarm Id makes Add throw. The catch
                                                    // below logs it and that alarm is skipped, so it
                                                    // never sets m_alarmStatus.
                                                    m_alarms.Add(oAlarm.Id, oAlarm);
                                                }

                                                if (oAlarm.Value)
                                                {
                                                    bChange = true;
                                                    m_alarmStatus = true;
                                                }

                                                break;

                                            case "1": // Mesures

                                                Mesure oMesure;
                                                switch (node.Attributes["Type"].Value)
                                                {
                                                    case "string":
                                                        oMesure = new MesureString(node, this);
                                                        break;
                                                    case "float":
                                                        oMesure = new MesureFloat(node, this);
                                                        break;
                                                    case "int":
                                                        oMesure = new MesureInt(node, this);
                                                        break;
                                                    default:
                                                        oMesure = new Mesure(node, this);
                                                        break;
                                                }

                                                lock (m_oMesures)
                                                {
                                                    // For duplicate measure Ids the first one read is
                                                    // kept, and later ones are dropped without an error.
                                                    if (!m_oMesures.ContainsKey(oMesure.Id))
                                                    {
                                                        bChange = true;
                                                        m_oMesures.Add(oMesure.Id, oMesure);
                                                    }
                                                }

                                                break;
                                            case "0": // States

                                                bChange = true;
                                                var oState = new State(node, this);
                                                // Id 1 marks the overall state; every other state
                                                // goes to m_states, where a duplicate Id throws and
                                                // is logged.
                                                if (oState.Id == 1) // Overall state
                                                    oOverallState = oState;
                                                else
                                                    lock (m_states)
                                                    {
                                                        m_states.Add(oState.Id, oState);
                                                    }

                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failing field is logged, and parsing continues with
                                        // the next node.
                                        ErrorClass.GetInstance.Write(ex);
                                    }
                                }
                            }
                        }

            if (bChange)
                OnChildModified(new ComponentChangedEventArgs(this, null, ComponentEvent.STATUS_UPDATED));
        }

        protected virtual void FillLayout()
        {
        }

        protected static void OnChildModified(ComponentChangedEventArgs e)
        {
            ChildModifiedEvent?.Invoke(e.Component, e);
        }

        public virtual void UpdateComponent(Component oNewComponent)
        {
        }

        /// <summary>
        /// Merges a freshly built component into this long-lived one. The alarm, state and layout
        /// lists are copied only when isSameList finds a difference. The overall state is always
        /// taken. After that come the subclass hook, the measures and the children. Last,
        /// STATUS_UPDATED is raised with Parent as the first argument if the alarm flag changed.
        /// </summary>
        public void Update(Component oNewComponent)
        {
            lock (m_alarms)
            {
                if (!isSameList(m_alarms, oNewComponent.m_alarms))
                {
                    m_alarms.Clear();
                    foreach (var oAlarm in oNewComponent.m_alarms)
                    {
                        m_alarms.Add(oAlarm.Key, oAlarm.Value);
                    }
                }
            }

            oOverallState = oNewComponent.oOverallState;
            lock (m_states)
            {
                if (!isSameList(m_states, oNewComponent.m_states))
                {
                    m_states.Clear();
                    foreach (var state in oNewComponent.m_states)
                    {
                        m_states.Add(state.Key, state.Value);
                    }
                }
            }

            lock (m_layout)
            {
                if (!isSameList(m_layout, oNewComponent.m_layout))
                {
                    m_layout.Clear();
                    foreach (var state in oNewComponent.m_layout)
                    {
                        m_layout.Add(state.Key, state.Value);
                    }
                }
            }

            UpdateComponent(oNewComponent);

            UpdateMesure(oNewComponent);

            UpdateChild(oNewComponent);

            if (m_alarmStatus != oNewComponent.m_alarmStatus)
            {
                m_alarmStatus = oNewComponent.m_alarmStatus;
                OnChildModified(new ComponentChangedEventArgs(Parent, this, ComponentEvent.STATUS_UPDATED));
            }
        }

        /// <summary>
        /// Compares only counts and keys, never values. For example, keys {1,2} against {1,3} give
        /// false, and {1,2} against {1,2} with different objects give true.
        /// </summary>
        private static bool isSameList<T>(SortedList<int, T> m_ListOriginal, SortedList<int, T> m_ListNew)
        {
            return (m_ListOriginal.Count == m_ListNew.Count) && m_ListNew.All(VARIABLE => m_ListOriginal.ContainsKey(VARIABLE.Key));
        }

        /// <summary>
        /// Measures for matching ids are always replaced by the new objects, new ids are added, and
        /// ids missing from the new component are removed. For example, old {1,2,3} and new {2,4}
        /// leave 2 (replaced) and 4 (added); 1 and 3 are dropped. No event is raised.
        /// </summary>
        private void UpdateMesure(Component oNewComponent)
        {
            var m_mesureComponentList = new Dictionary<int, Mesure>();
            lock (m_oMesures)
            {
                foreach (var mesure in m_oMesures)
                {
                    m_mesureComponentList.Add(mesure.Key, mesure.Value);
                }

                foreach (var mesure in oNewComponent.m_oMesures)
                {
                    if (m_oMesures.ContainsKey(mesure.Key))
                    {
                        m_oMesures[mesure.Key] = mesure.Value;
                        m_mesureComponentList.Remove(mesure.Key);
                    }
                    else
                    {
                        m_oMesures.Add(mesure.Key, mesure.Value);
                    }
                }

                foreach (var mesure in m_mesureComponentList)
                {
                    m_oMesures.Remove(mesure.Key);
                }
            }
        }

        /// <summary>
        /// Matches children by GetKey and has three cases. A child still present is updated
        /// recursively. A child found in the removed list is reattached as the same object,
        /// announced, then updated. Any other child is adopted as the new object with its parent
        /// reset. Children that no snapshot entry matched are removed afterwards.
        /// </summary>
        private void UpdateChild(Component oNewComponent)
        {
            var m_componentList = new Dictionary<string, Component>();

            lock (m_children)
            {
                foreach (var oOldComponent in m_children)
                {
                    // Dictionary.Add throws if two current children have the same key in the same
                    // case.
                    m_componentList.Add(oOldComponent.GetKey(), oOldComponent);
                }

                foreach (var oNewChild in oNewComponent.m_children)
                {
                    var sKeys = oNewChild.GetKey();
                    // FindComponent takes the m_children lock again. Monitor locks are reentrant,
                    // so this does not block the current thread.
                    var oOldComponent = FindComponent(sKeys);
                    if (oOldComponent != null) // Existe == update
                    {
                        oOldComponent.Update(oNewChild);
                        m_componentList.Remove(oOldComponent.GetKey());
                        continue;
                    }

                    oOldComponent = FindComponentRemoved(sKeys); // Done before by Finder == ADD to other tree
                    if (oOldComponent != null)
                    {
                        m_children.Add(oOldComponent);
                        OnChildModified(new ComponentChangedEventArgs(this, oOldComponent, ComponentEvent.ADD));
                        // The ADD event is raised before Update runs, so listeners first see the
                        // reattached node as it was.
                        oOldComponent.Update(oNewChild);
                        var key = oOldComponent.GetKey();
                        oListRemoved.Remove(key);
                        m_componentList.Remove(key);
                        continue;
                    }

                    // Component is new
                    m_children.Add(oNewChild);
                    // The cast needs this node to be a Composite; on any other type it throws
                    // InvalidCastException.
                    oNewChild.m_parent = (Composite)this;
                    OnChildModified(new ComponentChangedEventArgs(this, oNewChild, ComponentEvent.ADD));
                    // Pauses 25 ms for each newly adopted child while m_children is still locked.
                    // For example, eight new children hold the lock for at least 200 ms.
                    Thread.Sleep(25);
                    // Announces the adopted child's descendants after the child itself.
                    oNewChild.FireAddAll();
                }
            }

            // Runs after the lock is released. The dropped nodes leave m_children and go to the
            // removed list, from which a later snapshot that lists them again takes them back.
            foreach (var oOldComponent in m_componentList)
            {
                lock (m_children)
                {
                    m_children.Remove(oOldComponent.Value);
                }
                // The node's descendants are removed and parked before the node's own REMOVE event
                // is raised.
                oOldComponent.Value.FireRemoveAll();

                if (!oListRemoved.ContainsKey(oOldComponent.Key))
                {
                    oListRemoved.Add(oOldComponent.Key, oOldComponent.Value);
                }

                OnChildModified(new ComponentChangedEventArgs(this, oOldComponent.Value, ComponentEvent.REMOVE));
            }
        }

        /// <summary>
        /// Returns the first child whose key equals the value ignoring case, or null.
        /// </summary>
        public Component FindComponent(string oValue)
        {
            lock (m_children)
                foreach (var oChildren in m_children.Where(oChildren => oChildren.GetKey().Equals(oValue, StringComparison.OrdinalIgnoreCase)))
                {
                    return oChildren;
                }

            return null;
        }

        /// <summary>
        /// Same case-insensitive match as FindComponent, but over the parked children.
        /// </summary>
        public Component FindComponentRemoved(string oValue)
        {
            lock (oListRemoved)
                foreach (var oChildren in oListRemoved.Where(oChildren => oChildren.Key.Equals(oValue, StringComparison.OrdinalIgnoreCase)))
                {
                    return oChildren.Value;
                }

            return null;
        }

        /// <summary>
        /// Uses an ordinal, case-sensitive substring match and returns the first hit. An empty
        /// string matches the first child.
        /// </summary>
        public Component FindComponentPartialKey(string oValue)
        {
            lock (m_children)
                foreach (var oChildren in m_children.Where(oChildren => oChildren.GetKey().Contains(oValue)))
                {
                    return oChildren;
                }

            return null;
        }

        /// <summary>
        /// Substring match over the parked children; returns null when none matches.
        /// </summary>
        public Component FindComponentRemovedPartialKey(string oValue)
        {
            lock (oListRemoved)
                foreach (var oChildren in oListRemoved.Where(oChildren => oChildren.Key.Contains(oValue)))
                {
                    return oChildren.Value;
                }

            return null;
        }

        /// <summary>
        /// Searches in a fixed order: overall state, states, layouts, measures, then alarms. The
        /// first exact, case-sensitive name match wins, and null is returned when nothing matches.
        /// </summary>
        public Field FindField(string sName)
        {
            if (oOverallState.Name.Equals(sName))
                return oOverallState;

            foreach (var state in States.Where(state => state.Name.Equals(sName)))
            {
                return state;
            }

            foreach (var layout in Layouts.Where(layout => layout.Name.Equals(sName)))
            {
                return layout;
            }

            foreach (var mesure in MesuresClone.Where(mesure => mesure.Value.Name.Equals(sName)))
            {
                return mesure.Value;
            }

            return Alarms.FirstOrDefault(alarm => alarm.Name.Equals(sName));
        }

        /// <summary>
        /// The key that UpdateChild, FireRemoveAll and the Find methods use to identify a child; by
        /// default it is ToString().
        /// </summary>
        public virtual string GetKey()
        {
            return ToString();
        }

        /// <summary>
        /// Red when the hard check (bCheckOverwall false) finds an alarm anywhere in the reachable
        /// subtree. Yellow when only the broader check does, for example an overall value above 0
        /// that is not in oListErrorState. Green otherwise. The alarm flag and IsInAlarmType count
        /// in both checks, so they always give Red.
        /// </summary>
        public virtual eAlarmColor GetAlarmColor()
        {
            if (PropagatedAlarmPresent(true))
            {
                if (PropagatedAlarmPresent(false))
                    return eAlarmColor.Red;
                return eAlarmColor.Yellow;
            }

            return eAlarmColor.Green;
        }

        #endregion // Method
    }
}
