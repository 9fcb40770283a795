/*
 * Builds and refreshes the observable tables that show one platform's details. It fills rows for
 * the platform's communication unit and for the platform itself. It also fills two multi-column
 * grids, where each row is a field name and each column is one ACM or one actuator. Activate hooks
 * a static global status event, and each firing queues a full rebuild on the application
 * dispatcher. The rebuild clears every collection, recreates the rows, places each field object in
 * its column and then raises DataChangedEvent. The collections are created once and are only
 * cleared and refilled, so bindings to the properties keep the same instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace telneno.HWMonitor
{
    public class DetailsViewModel : IDisposable
    {
        #region PrivateMember
        /// <summary>
        /// Grid with one row per distinct ACM field name and one column per ACM child of the
        /// platform; it is cleared and rebuilt on each refresh.
        /// </summary>
        private readonly MultiColumnRowItemCollection m_oAcmFields;

        /// <summary>
        /// String forms of the ACM indices seen, without duplicates. A refresh does not clear this
        /// list, so indices from earlier refreshes stay in it until Dispose.
        /// </summary>
        private readonly ObservableCollection<string> m_oAcmIdList;

        /// <summary>
        /// ACM children of the platform in child order, refilled on each refresh.
        /// </summary>
        private readonly ObservableCollection<ActuatorControlModule> m_oAcmList;

        /// <summary>
        /// Grid with one row per distinct actuator field name and one column per actuator, counted
        /// across all ACMs.
        /// </summary>
        private readonly MultiColumnRowItemCollection m_oActuatorFields;

        /// <summary>
        /// Holds the actuators of every ACM, flattened in ACM order, not only those of a single
        /// ACM.
        /// </summary>
        private readonly ObservableCollection<Actuator> m_oSelectedAcmActuators;

        /// <summary>
        /// Platform given at construction; every refresh reads its parent and its children from it.
        /// </summary>
        private readonly Platform oSelectedPlatform;

        /// <summary>
        /// Not readonly because FillFields takes it by ref, which the language forbids for a
        /// readonly field outside the constructor.
        /// </summary>
        private ObservableCollection<RowItem> m_oComUnitFields;

        /// <summary>
        /// Rows for the platform itself; they are filled only when the platform is configured or
        /// its unit is a Scorpion.
        /// </summary>
        private ObservableCollection<RowItem> m_oPlatformFields;
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Only stores the platform and creates empty collections; nothing is filled until Activate
        /// has been called and a status event arrives.
        /// </summary>
        public DetailsViewModel(Platform oSelectedPlatform)
        {
            this.oSelectedPlatform = oSelectedPlatform;
            m_oComUnitFields = new ObservableCollection<RowItem>();
            m_oAcmFields = new MultiColumnRowItemCollection();
            m_oPlatformFields = new ObservableCollection<RowItem>();
            m_oActuatorFields = new MultiColumnRowItemCollection();
            m_oAcmIdList = new ObservableCollection<string>();
            m_oAcmList = new ObservableCollection<ActuatorControlModule>();
            m_oSelectedAcmActuators = new ObservableCollection<Actuator>();
        }

        /// <summary>
        /// Clear liste at term
        /// </summary>
        public void Dispose()
        {
            // Only empties the collections; the status-event subscription is removed by
            // Deactivate, not here.
            m_oAcmFields.Clear();
            m_oAcmIdList.Clear();
            m_oAcmList.Clear();
            m_oActuatorFields.Clear();
            m_oSelectedAcmActuators.Clear();
            m_oComUnitFields.Clear();
            m_oPlatformFields.Clear();
        }
        #endregion

        #region Properties
        public ObservableCollection<RowItem> ComUnitFields
        {
            get => m_oComUnitFields;
        }

        public ObservableCollection<RowItem> PlatformFields
        {
            get => m_oPlatformFields;
        }

        public ObservableCollection<MultiColumnRowItem> AcmFields
        {
            get
            {
                // Exposes the inner collection, which Clear empties rather than replaces, so a
                // binding made once keeps tracking later refills.
                return m_oAcmFields.Items;
            }
        }

        public ObservableCollection<MultiColumnRowItem> ActuatorFields
        {
            get
            {
                return m_oActuatorFields.Items;
            }
        }

        public ObservableCollection<Actuator> SelectedAcmActuators
        {
            get => m_oSelectedAcmActuators;
        }

        public ObservableCollection<string> AcmIdCollection
        {
            get => m_oAcmIdList;
        }
        #endregion

        #region events
        /// <summary>
        /// EventHandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void DataChangededHandler(object sender, EventArgs e);

        /// <summary>
        /// Event on data change
        /// </summary>
        public event DataChangededHandler DataChangedEvent;
        #endregion

        #region Methods
        /// <summary>
        /// Acivate events on data change
        /// </summary>
        public void Activate()
        {
            // The event is static, so this subscription keeps the instance reachable and
            // refreshing until Deactivate removes the same handler.
            DataManager.GlobalStatusChangedEvent += DataManager_SelectedPlatformStatusChangedEvent;
        }

        /// <summary>
        /// Desactivate on data change
        /// </summary>
        public void Deactivate()
        {
            // Removes the handler that Activate added; removing it when it was never added does
            // nothing.
            DataManager.GlobalStatusChangedEvent -= DataManager_SelectedPlatformStatusChangedEvent;
        }

        private void DataManager_SelectedPlatformStatusChangedEvent(object sender, GlobalStatusChangedEventArgs e)
        {
            // Passes the stored platform rather than the event arguments, so every status change
            // triggers a full rebuild whatever changed.
            RefreshThread(oSelectedPlatform);
        }

        private void RefreshThread(object oSelectedPlatform)
        {
            if (oSelectedPlatform != null)
            {
                // Queues the rebuild on the application dispatcher, so the bound observable
                // collections change on the UI thread and the event handler returns at once.
                // Several events in a row queue several full rebuilds.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        RefreshDelegate(oSelectedPlatform);
                    }
                    catch (Exception oEx)
                    {
                        // Any exception in the rebuild, such as a child of an unexpected type, is
                        // logged here. The collections then stay as far as the rebuild got.
                        ErrorClass.GetInstance.Write(oEx);
                    }
                }));
            }
        }

        private void RefreshDelegate(object oSelectedPlatformObj)
        {
            // Throws InvalidCastException if a non-Platform object is passed; the exception
            // reaches the catch in RefreshThread.
            Platform oSelectedPlatform = (Platform)oSelectedPlatformObj;

            // Everything is cleared first so a removed ACM or actuator leaves no stale rows; the
            // ACM id list is left as it is.
            m_oAcmList.Clear();
            m_oAcmFields.Clear();
            m_oPlatformFields.Clear();
            m_oComUnitFields.Clear();
            m_oSelectedAcmActuators.Clear();

            // A parent that is not a CommunicationUnit makes this cast throw; a null parent skips
            // both row panels.
            CommunicationUnit oCom = (CommunicationUnit)oSelectedPlatform.Parent;

            // Fill platform fields
            if (oCom != null)
            {
                // RowPanel fields
                FillFields(oCom, ref m_oComUnitFields);

                // Platform rows are shown only for a configured platform or for a Scorpion unit.
                if (oSelectedPlatform.GetConfiguration != Platform.EConfiguration.eUnDefined || oCom.TypeId == CommunicationUnitType.Scorpion)
                {
                    // FillFields only appends, so the clears above are what keep rows from
                    // doubling on each refresh.
                    FillFields(oSelectedPlatform, ref m_oPlatformFields);
                }
            }

            // Fill Actuators fields
            FillActuatorsFields();

            // Fill ACM fields
            FillAcmFields();

            // Clone enumeration
            foreach (Component oAcmTemp in oSelectedPlatform.ChildrenClone)
            {
                // Each platform child is cast to an ACM; a child of any other type throws and
                // aborts this refresh.
                ActuatorControlModule oAcm = (ActuatorControlModule)oAcmTemp;

                // Search for ID
                bool bFound = false;

                // Example: with the list {"1","2"}, an ACM with Index 2 finds a match and adds
                // nothing, while Index 3 adds "3". The invariant culture keeps the digits free of
                // locale formatting.
                if (m_oAcmIdList.Count == 0) m_oAcmIdList.Add(oAcm.Index.ToString(CultureInfo.InvariantCulture));
                else
                {
                    foreach (string sElement in m_oAcmIdList.ToList().Where(sId => sId == oAcm.Index.ToString(CultureInfo.InvariantCulture)))
                    {
                        bFound = true;
                    }

                    if (!bFound) m_oAcmIdList.Add(oAcm.Index.ToString(CultureInfo.InvariantCulture));
                }

                // Column positions for ACM values come from oAcm.Index, not from the order of this
                // list.
                m_oAcmList.Add(oAcm);

                // Fill Acm fields
                FillAcmFields(oAcm);

                // Fill list of actuators, those of every ACM
                foreach (Actuator oActuator in oAcm.ChildrenClone)
                {
                    m_oSelectedAcmActuators.Add(oActuator);
                }
            }

            // Fire event
            OnDataChanged(new EventArgs());
        }

        /// <summary>
        /// Appends one RowItem per value of the component in a fixed order: overall state, sorted
        /// states, layouts, measures, then alarms. Each row carries the component's ToString as
        /// Name and the value text taken at this moment, which stays unchanged until the next
        /// refresh.
        /// </summary>
        private static void FillFields(Component oComp, ref ObservableCollection<RowItem> oListObs)
        {
            // Add own fields
            oListObs.Add(new RowItem { Field = oComp.OverallState, Value = oComp.OverallState.ValueToString(), Name = oComp.ToString() });

            // Add fields
            foreach (KeyValuePair<string, State> oTemp in oComp.StatesSort)
            {
                oListObs.Add(new RowItem { Field = oTemp.Value, Value = oTemp.Value.ValueToString(), Name = oComp.ToString() });
            }

            // Add layouts
            foreach (KeyValuePair<string, State> oTemp in oComp.LayoutsSort)
            {
                oListObs.Add(new RowItem { Field = oTemp.Value, Value = oTemp.Value.ValueToString(), Name = oComp.ToString() });
            }

            // Add measures
            foreach (KeyValuePair<string, Mesure> oTemp in oComp.MesuresSort)
            {
                oListObs.Add(new RowItem { Field = oTemp.Value, Value = oTemp.Value.ValueToString(), Name = oComp.ToString() });
            }

            foreach (KeyValuePair<string, Alarm> oTemp in oComp.AlarmsSort)
            {
                oListObs.Add(new RowItem { Field = oTemp.Value, Value = oTemp.Value.ValueToString(), Name = oComp.ToString() });
            }
        }

        /// <summary>
        /// Writes this ACM's fields into column oComp.Index of the ACM grid, matching rows by field
        /// name. A field whose name has no row, or an index at or beyond the column count, is
        /// dropped. Example: with two ACMs the grid has columns 0 and 1, so an ACM with Index 2
        /// leaves no value in it.
        /// </summary>
        private void FillAcmFields(ActuatorControlModule oComp)
        {
            // Overallstate
            UpdateActuatorField(m_oAcmFields, oComp.OverallState, oComp.Index);

            // State
            foreach (State oTemp in oComp.States)
            {
                UpdateActuatorField(m_oAcmFields, oTemp, oComp.Index);
            }

            // layouts
            foreach (State oTemp in oComp.Layouts)
            {
                UpdateActuatorField(m_oAcmFields, oTemp, oComp.Index);
            }

            // Measures
            foreach (KeyValuePair<int, Mesure> oTemp in oComp.MesuresClone)
            {
                UpdateActuatorField(m_oAcmFields, oTemp.Value, oComp.Index);
            }

            // Alarms
            foreach (Alarm oTemp in oComp.Alarms)
            {
                UpdateActuatorField(m_oAcmFields, oTemp, oComp.Index);
            }
        }

        /// <summary>
        /// Builds only the rows of the ACM grid, not their values. Every row gets as many columns
        /// as the platform has children. Because AddItem ignores repeated names, each field name
        /// appears once and holds the Field of the first ACM that has it.
        /// </summary>
        private void FillAcmFields()
        {
            m_oAcmFields.Clear();

            // Retreive acms
            IList<Component> oChildren = oSelectedPlatform.ChildrenClone;
            int nIndex = oChildren.Count;

            foreach (ActuatorControlModule oChild in oChildren)
            {
                // Overallstate
                m_oAcmFields.AddItem(new MultiColumnRowItem(nIndex) { Field = oChild.OverallState });

                // Add fields
                foreach (KeyValuePair<string, State> oTemp in oChild.StatesSort)
                {
                    m_oAcmFields.AddItem(new MultiColumnRowItem(nIndex) { Field = oTemp.Value });
                }

                // Add layouts
                foreach (KeyValuePair<string, State> oTemp in oChild.LayoutsSort)
                {
                    m_oAcmFields.AddItem(new MultiColumnRowItem(nIndex) { Field = oTemp.Value });
                }

                // Add measures
                foreach (KeyValuePair<string, Mesure> oTemp in oChild.MesuresSort)
                {
                    m_oAcmFields.AddItem(new MultiColumnRowItem(nIndex) { Field = oTemp.Value });
                }

                // Add alarms
                foreach (KeyValuePair<string, Alarm> oTemp in oChild.AlarmsSort)
                {
                    m_oAcmFields.AddItem(new MultiColumnRowItem(nIndex) { Field = oTemp.Value });
                }
            }
        }

        /// <summary>
        /// Builds the actuator grid rows from the union of the field names of every actuator of
        /// every ACM; UpdateFields then fills the columns.
        /// </summary>
        private void FillActuatorsFields()
        {
            // Retreive list of name
            m_oActuatorFields.Clear();

            IList<Component> oChildren = oSelectedPlatform.ChildrenClone;
            // The column count is the total number of actuators across ACMs; for example, ACMs
            // with 2 and 3 actuators give 5 columns.
            int nIndex = oChildren.Cast<ActuatorControlModule>().Sum(oAcm => oAcm.Children.Count);

            // Flattens the actuators ACM by ACM, the same order UpdateFields uses to number
            // columns, so the rows found here match the columns filled there.
            foreach (Component oChild in oChildren.Cast<ActuatorControlModule>().Select(oAcm => oAcm.ChildrenClone).Select(oListAcm => oListAcm).SelectMany(oListAcm => oListAcm))
            {
                // Overallstate
                m_oActuatorFields.AddItem(new MultiColumnRowItem(nIndex) { Field = oChild.OverallState });

                // Add fields
                foreach (KeyValuePair<string, State> oTemp in oChild.StatesSort)
                {
                    m_oActuatorFields.AddItem(new MultiColumnRowItem(nIndex) { Field = oTemp.Value });
                }

                // Add layouts
                foreach (KeyValuePair<string, State> oTemp in oChild.LayoutsSort)
                {
                    m_oActuatorFields.AddItem(new MultiColumnRowItem(nIndex) { Field = oTemp.Value });
                }

                // Add measures
                foreach (KeyValuePair<string, Mesure> oTemp in oChild.MesuresSort)
                {
                    m_oActuatorFields.AddItem(new MultiColumnRowItem(nIndex) { Field = oTemp.Value });
                }

                // Add alarms
                foreach (KeyValuePair<string, Alarm> oTemp in oChild.AlarmsSort)
                {
                    m_oActuatorFields.AddItem(new MultiColumnRowItem(nIndex) { Field = oTemp.Value });
                }
            }

            UpdateFields(oChildren);
        }

        /// <summary>
        /// Assigns each actuator's fields to column nPos, the actuator's position in the flattened
        /// list. Example: ACM A with actuators a0 and a1, then ACM B with b0, puts b0 in column 2.
        /// </summary>
        private void UpdateFields(IList<Component> oChildren)
        {
            // Fill values
            int nPos = 0;
            foreach (Component oActuator in oChildren.Cast<ActuatorControlModule>().Select(oAcm => oAcm.ChildrenClone).Select(oListAcm => oListAcm).SelectMany(oListAcm => oListAcm))
            {
                // Overallstate
                UpdateActuatorField(m_oActuatorFields, oActuator.OverallState, nPos);

                // State
                foreach (State oTemp in oActuator.States)
                {
                    UpdateActuatorField(m_oActuatorFields, oTemp, nPos);
                }

                // Layouts
                foreach (State oTemp in oActuator.Layouts)
                {
                    UpdateActuatorField(m_oActuatorFields, oTemp, nPos);
                }

                // Measures
                foreach (KeyValuePair<int, Mesure> oTemp in oActuator.MesuresClone)
                {
                    UpdateActuatorField(m_oActuatorFields, oTemp.Value, nPos);
                }

                // Alarms
                foreach (Alarm oAlarm in oActuator.Alarms)
                {
                    UpdateActuatorField(m_oActuatorFields, oAlarm, nPos);
                }
                // Incremented only after all of one actuator's fields are placed, so each actuator
                // owns exactly one column.
                nPos++;
            }
        }

        private static void UpdateActuatorField(MultiColumnRowItemCollection oMultiColumnRowItemCollection, Field oField, int nPos)
        {

            // Null fields and unnamed fields are skipped before the lookup, because the dictionary
            // lookup would throw on a null key.
            if (oField == null || oField.Name == null) return;
            MultiColumnRowItem oRowItem = oMultiColumnRowItemCollection.GetItem(oField.Name);

            if (oRowItem != null)
            {
                // setField ignores positions at or beyond the column count instead of throwing.
                oRowItem.Values.setField(nPos, oField);
            }
        }

        /// <summary>
        /// Call event on data changed
        /// </summary>
        /// <param name="e"></param>
        private void OnDataChanged(EventArgs e)
        {
            // Raised on the dispatcher thread after every collection has been refilled, so
            // handlers see a complete set.
            DataChangedEvent?.Invoke(this, e);
        }
        #endregion
    }
}
