/*
 * Shows live details of one selected platform in four WPF DataGrids (communication unit, platform,
 * ACM interfaces and actuators), each paired with a label that is hidden while its grid is empty.
 * Activate builds the column layouts and a DetailsViewModel on first use, then subscribes to the
 * view model's change event. Each event merges the view model's row collections into the grids by
 * field name, recolors status and alarm cells, and refreshes visibility. Grids are filled through
 * Items directly, so ItemsSource is cleared on activate and deactivate. Columns for the ACM,
 * actuator and platform grids are rebuilt on a later event if they were empty while the platform
 * configuration was still undefined.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Activate and Deactivate may be called repeatedly; Dispose releases the view model only if
    /// Activate ever ran.
    /// </summary>
    public class DetailsView : IDisposable
    {
        private readonly DataGrid m_oAcmGrid;
        private readonly DataGrid m_oActuatorGrid;
        private readonly DataGrid m_oComUnitGrid;
        private readonly DataGrid m_oPlatformGrid;
        private readonly Label m_oAcmLabel;
        private readonly Label m_oActuatorLabel;
        private readonly Label m_oComUnitLabel;
        private readonly Label m_oPlatformLabel;
        /// <summary>
        /// Source for the column layouts: its children and grandchildren decide how many value
        /// columns the ACM and actuator grids get.
        /// </summary>
        private readonly Platform oSelectedPlatform;
        private bool bDisconnect;
        /// <summary>
        /// Set by the first Init so the view model and column layouts are created once, however
        /// often Activate runs; Deactivate checks it because before that there is no view model to
        /// detach from.
        /// </summary>
        private bool bIsInit;
        /// <summary>
        /// Stays null until the first Activate.
        /// </summary>
        private DetailsViewModel m_oDetailsViewModel;

        /// <summary>
        /// Only the communication-unit grid gets its Field/Value columns here; the other grids are
        /// laid out in Init.
        /// </summary>
        public DetailsView(Platform oSelectedPlatform, DataGrid ComUnitGrid, DataGrid AcmGrid,
            DataGrid PlatformGrid, DataGrid ActuatorGrid, Label oComUnitLabel, Label oAcmLabel, Label oPlatformLabel,
            Label oActuatorLabel)
        {
            m_oComUnitGrid = ComUnitGrid;
            GridInit(ComUnitGrid);

            m_oAcmGrid = AcmGrid;

            m_oPlatformGrid = PlatformGrid;
            m_oActuatorGrid = ActuatorGrid;
            m_oComUnitLabel = oComUnitLabel;
            m_oAcmLabel = oAcmLabel;
            m_oPlatformLabel = oPlatformLabel;
            m_oActuatorLabel = oActuatorLabel;

            this.oSelectedPlatform = oSelectedPlatform;
        }

        /// <summary>
        /// Grays out the text of all four grids while disconnected and restores white otherwise;
        /// the early return skips creating brushes when the value does not change. Cells already
        /// given a red, yellow or white foreground by ColorRowField keep it, since their own value
        /// overrides the inherited grid foreground.
        /// </summary>
        public bool Disconnect
        {
            get => bDisconnect;
            set
            {
                if (bDisconnect == value)
                    return;

                bDisconnect = value;

                var brush = bDisconnect
                    ? new SolidColorBrush(Colors.DarkGray)
                    : new SolidColorBrush(Colors.White);

                m_oAcmGrid.Foreground = brush;
                m_oActuatorGrid.Foreground = brush;
                m_oComUnitGrid.Foreground = brush;
                m_oPlatformGrid.Foreground = brush;
            }
        }

        #region IDispose Implementation

        public void Dispose()
        {
            if (m_oDetailsViewModel != null)
                m_oDetailsViewModel.Dispose();
        }

        #endregion

        /// <summary>
        /// Gives a grid the two-column Field/Value layout used for single-column RowItem rows, plus
        /// the shared dark styling; column 1 is the Value column that ColorRowItem colors. Each
        /// call adds another column pair, so DataChangedEvent calls it only on a grid with no
        /// columns.
        /// </summary>
        static void GridInit(DataGrid oGrid)
        {
            oGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Field",
                Binding = new Binding("FieldName")
            });
            oGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Value",
                Binding = new Binding("Value")
            });
            var oHeaderStyle = new Style(typeof(DataGridColumnHeader));
            oHeaderStyle.Setters.Add(new Setter
            {
                Property = Control.BackgroundProperty,
                Value = new SolidColorBrush(Color.FromRgb(121, 121, 121))
            });
            oGrid.ColumnHeaderStyle = oHeaderStyle;
            oGrid.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            oGrid.RowBackground = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            oGrid.AlternatingRowBackground = new SolidColorBrush(Color.FromRgb(60, 60, 60));
            oGrid.AlternationCount = 2;
            oGrid.GridLinesVisibility = DataGridGridLinesVisibility.Horizontal;
        }

        /// <summary>
        /// Applies the same styling as GridInit but leaves columns alone, because the ACM grid gets
        /// one value column per interface from CreateAcmGridColumns.
        /// </summary>
        void AcmGridInit()
        {
            var oHeaderStyle = new Style(typeof(DataGridColumnHeader));
            oHeaderStyle.Setters.Add(new Setter
            {
                Property = Control.BackgroundProperty,
                Value = new SolidColorBrush(Color.FromRgb(121, 121, 121))
            });
            m_oAcmGrid.ColumnHeaderStyle = oHeaderStyle;
            m_oAcmGrid.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            m_oAcmGrid.RowBackground = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            m_oAcmGrid.AlternatingRowBackground = new SolidColorBrush(Color.FromRgb(60, 60, 60));
            m_oAcmGrid.AlternationCount = 2;
            m_oAcmGrid.GridLinesVisibility = DataGridGridLinesVisibility.Horizontal;
        }

        /// <summary>
        /// Same styling for the actuator grid, whose columns come from CreateActuatorGridColumns.
        /// </summary>
        void ActuatorGridInit()
        {
            var oHeaderStyle = new Style(typeof(DataGridColumnHeader));
            oHeaderStyle.Setters.Add(new Setter
            {
                Property = Control.BackgroundProperty,
                Value = new SolidColorBrush(Color.FromRgb(121, 121, 121))
            });
            m_oActuatorGrid.ColumnHeaderStyle = oHeaderStyle;
            m_oActuatorGrid.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            m_oActuatorGrid.RowBackground = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            m_oActuatorGrid.AlternatingRowBackground = new SolidColorBrush(Color.FromRgb(60, 60, 60));
            m_oActuatorGrid.AlternationCount = 2;
            m_oActuatorGrid.GridLinesVisibility = DataGridGridLinesVisibility.Horizontal;
        }

        /// <summary>
        /// Creates the view model on first use, turns off the real-time periodic status of
        /// CommunicationController, and clears ItemsSource so UpdateList may edit Items directly,
        /// since WPF rejects Items changes while ItemsSource is set. It subscribes before asking
        /// DataManager to resend status, so any change that follows reaches the handler. Each call
        /// adds one subscription, so calls pair with Deactivate.
        /// </summary>
        public void Activate()
        {
            Init();
            CommunicationController.RealTimePeriodicStatusEnabled = false;
            m_oDetailsViewModel.Activate();
            m_oComUnitGrid.ItemsSource = null;
            m_oAcmGrid.ItemsSource = null;
            m_oPlatformGrid.ItemsSource = null;
            m_oActuatorGrid.ItemsSource = null;
            m_oDetailsViewModel.DataChangedEvent += DataChangedEvent;
            DataManager.Instance.ResendStatusChanged();
        }

        /// <summary>
        /// The platform grid gets Field/Value columns here only for a non-virtual platform;
        /// otherwise it stays without columns until DataChangedEvent sees a defined configuration.
        /// </summary>
        private void Init()
        {
            if (bIsInit)
                return;

            bIsInit = true;

            m_oDetailsViewModel = new DetailsViewModel(oSelectedPlatform);

            if (!oSelectedPlatform.IsVirtual)
            {
                GridInit(m_oPlatformGrid);
            }

            // Both builders return with no columns when the platform has no children yet;
            // DataChangedEvent retries them later.
            CreateAcmGridColumns();
            CreateActuatorGridColumns();

            AcmGridInit();
            ActuatorGridInit();
        }

        /// <summary>
        /// Before any Activate only the ItemsSource reset runs; afterwards the view model is
        /// stopped and detached so no further updates reach the grids.
        /// </summary>
        public void Deactivate()
        {
            if (bIsInit)
            {
                m_oDetailsViewModel.Deactivate();
                m_oDetailsViewModel.DataChangedEvent -= DataChangedEvent;
            }

            m_oComUnitGrid.ItemsSource = null;
            m_oAcmGrid.ItemsSource = null;
            m_oPlatformGrid.ItemsSource = null;
            m_oActuatorGrid.ItemsSource = null;
        }

        /// <summary>
        /// Grids whose columns could not be built earlier are completed first, then all four grids
        /// are merged and recolored. Visibility is refreshed last because it depends on the row
        /// counts the merge produced.
        /// </summary>
        private void DataChangedEvent(object sender, EventArgs e)
        {
            // Attempted only once the configuration is no longer eUnDefined; each grid is rebuilt
            // only if it has no columns, so existing layouts are kept.
            if (oSelectedPlatform.GetConfiguration != Platform.EConfiguration.eUnDefined &&
                (m_oAcmGrid.Columns.Count == 0 ||
                 m_oActuatorGrid.Columns.Count == 0 ||
                 m_oPlatformGrid.Columns.Count == 0))
            {
                // dirty fix for reconstructing grids once the platform is awake
                if (m_oAcmGrid.Columns.Count == 0)
                    CreateAcmGridColumns();
                if (m_oActuatorGrid.Columns.Count == 0)
                    CreateActuatorGridColumns();
                if (m_oPlatformGrid.Columns.Count == 0)
                    GridInit(m_oPlatformGrid);
            }

            UpdateList(m_oComUnitGrid, m_oDetailsViewModel.ComUnitFields);
            UpdateList(m_oPlatformGrid, m_oDetailsViewModel.PlatformFields);
            UpdateList(m_oAcmGrid, m_oDetailsViewModel.AcmFields);
            UpdateList(m_oActuatorGrid, m_oDetailsViewModel.ActuatorFields);

            // check if there rows being displayed in each DataGrid
            HandleGridAndLabelVisibility(m_oComUnitGrid, m_oComUnitLabel);
            HandleGridAndLabelVisibility(m_oPlatformGrid, m_oPlatformLabel);
            HandleGridAndLabelVisibility(m_oAcmGrid, m_oAcmLabel);
            HandleGridAndLabelVisibility(m_oActuatorGrid, m_oActuatorLabel);
        }

        /// <summary>
        /// Merges the new rows into the grid by FieldName instead of replacing the whole item list,
        /// so rows keep their position. Example: the grid holds A, B, C and the new rows are B, D.
        /// B is replaced in place, D is appended, and C, the only name left in the dictionary, is
        /// removed unless its Value is null. Every item already in the grid must be a RowItem with
        /// a unique FieldName, or the cast or ToDictionary throws.
        /// </summary>
        private static void UpdateList(DataGrid oGrid, ObservableCollection<RowItem> oRows)
        {
            // Snapshot of the names currently shown; matched names are removed below, so what
            // remains are rows absent from the new data.
            var oFieldsDictionary = oGrid.Items.Cast<RowItem>().ToDictionary(oItem => oItem.FieldName);
            lock (oGrid) //To avoid IncosistentEx
            {
                foreach (var oRow in oRows)
                {
                    if (oRow.FieldName == null)
                        continue;

                    var sFieldName = oRow.FieldName;
                    var nIndex = findRow(oGrid, sFieldName);

                    if (nIndex == -1)
                    {
                        // A new row is colored at once, and the final pass colors it again.
                        oGrid.Items.Add(oRow); // Field is not present, add
                        ColorRowItem(oGrid, oRow);
                    }
                    else
                    {
                        // Replacing the item keeps its index, so the row does not move.
                        oGrid.Items[nIndex] = oRow; // Field is present, replace
                        oFieldsDictionary.Remove(sFieldName);
                    }
                }
                // Look for not found fields and remove them

                foreach (var nIndex in oFieldsDictionary
                             .Select(RowItem => new
                             {
                                 RowItem,
                                 nIndex = findRow(oGrid, RowItem.Value.FieldName)
                             })
                             .Where(e => e.nIndex >= 0 && e.RowItem.Value.Value!=null)
                             .Select(e => e.nIndex))
                {
                    // Each leftover row is found by name and removed; a leftover whose Value is
                    // null stays in the grid.
                    oGrid.Items.RemoveAt(nIndex);
                }

                // The final pass recolors every row, including replaced ones, whose new items
                // carry no cell colors yet.
                oGrid.ApplyTemplate();
                // Dirty fix !!!!!!!!!!!!!!!!!!!
                foreach (var item in oGrid.Items)
                    ColorRowItem(oGrid, (RowItem)item);
            }
        }

        /// <summary>
        /// Colors only the Value column (index 1) of a single-column row, and only for a State
        /// whose Id is 1 or for any Alarm; other field types keep the grid foreground. Grids with
        /// no columns and rows with no generated container, such as ones not yet realized, are
        /// skipped.
        /// </summary>
        private static void ColorRowItem(DataGrid oGrid, RowItem rowItem)
        {
            if (oGrid.Columns.Count > 0)
                if (rowItem.Field is State)
                {
                    if (rowItem.Field.Id == 1) // Status
                        if (oGrid.ItemContainerGenerator.ContainerFromItem(rowItem) is DataGridRow oRow)
                            ColorRowField(oGrid, (State)rowItem.Field, oRow, 1); // Offset 1
                }
                else if (rowItem.Field is Alarm)
                {
                    if (oGrid.ItemContainerGenerator.ContainerFromItem(rowItem) is DataGridRow oRow)
                        ColorRowField(oGrid, (Alarm)rowItem.Field, oRow, 1); // Offset 1
                }
        }

        /// <summary>
        /// Multi-column counterpart: the row's Field decides the kind, and element i of
        /// Values.Fields() colors column i + 1, because column 0 holds the field name. Example:
        /// with three interfaces, Fields()[0], [1] and [2] color columns 1, 2 and 3.
        /// </summary>
        private static void ColorRowItem(DataGrid oGrid, MultiColumnRowItem rowItem)
        {
            if (oGrid.Columns.Count > 0)
                if (rowItem.Field is State)
                {
                    if (rowItem.Field.Id == 1) // Status
                        if (oGrid.ItemContainerGenerator.ContainerFromItem(rowItem) is DataGridRow oRow)
                        {
                            var aoFields = rowItem.Values.Fields();
                            for (var i = 0; i < aoFields.Length; i++)
                                ColorRowField(oGrid, (State)aoFields[i], oRow, i + 1); // Offset 1
                        }
                }
                else if (rowItem.Field is Alarm)
                {
                    if (oGrid.ItemContainerGenerator.ContainerFromItem(rowItem) is DataGridRow oRow)
                    {
                        var aoFields = rowItem.Values.Fields();
                        for (var i = 0; i < aoFields.Length; i++)
                            ColorRowField(oGrid, (Alarm)aoFields[i], oRow, i + 1); // Offset 1
                    }
                }
        }

        /// <summary>
        /// A value of 0 or less turns the cell white. A positive value checks the parent's
        /// propagated alarms: red if PropagatedAlarmPresent(false) also holds, yellow if only
        /// PropagatedAlarmPresent(true) does, and otherwise the cell keeps its current color. A
        /// null field or a column index past the last column does nothing.
        /// </summary>
        private static void ColorRowField(DataGrid oGrid, State oField, DataGridRow oRow, int nColumn)
        {
            if (oField == null || oGrid.Columns.Count <= nColumn)
                return;

            if (oGrid.Columns[nColumn].GetCellContent(oRow).Parent is DataGridCell oCell)
            {
                if (oField.Value > 0)
                {
                    var oParent = oField.Parent;
                    if (oParent.PropagatedAlarmPresent(true))
                    {
                        if (oParent.PropagatedAlarmPresent(false))
                            oCell.Foreground = Brushes.Red;
                        else
                            oCell.Foreground = Brushes.Yellow;
                    }
                }
                else
                    oCell.Foreground = Brushes.White;
            }
        }

        /// <summary>
        /// A set alarm shows red and a cleared one white, behind the same null and column-range
        /// guard as the State overload.
        /// </summary>
        private static void ColorRowField(DataGrid oGrid, Alarm oField, DataGridRow oRow, int nColumn)
        {
            if (oField == null || oGrid.Columns.Count <= nColumn)
                return;

            if (oGrid.Columns[nColumn].GetCellContent(oRow).Parent is DataGridCell oCell)
                oCell.Foreground = oField.Value ? Brushes.Red : Brushes.White;
        }

        /// <summary>
        /// Same merge as the single-column UpdateList, matched with findRowMulti, except that every
        /// leftover name is removed and only the final pass colors rows. All items must be
        /// MultiColumnRowItem with unique FieldName.
        /// </summary>
        private static void UpdateList(DataGrid oGrid, ObservableCollection<MultiColumnRowItem> oRows)
        {
            var oFieldsDictionary = oGrid.Items.Cast<MultiColumnRowItem>().ToDictionary(oItem => oItem.FieldName);
            lock (oGrid) //To avoid IncosistentEx
            {
                foreach (var oRow in oRows)
                {
                    // As in the single-column merge, a row without a field name is skipped, so
                    // ToDictionary never meets a null key.
                    if (oRow.FieldName == null)
                        continue;

                    var sFieldName = oRow.FieldName;
                    var nIndex = findRowMulti(oGrid, sFieldName);
                    if (nIndex == -1)
                        oGrid.Items.Add(oRow); // Field is not present, add
                    else
                    {
                        oGrid.Items[nIndex] = oRow; // Field is present, replace
                        oFieldsDictionary.Remove(sFieldName);
                    }
                }
                // Look for not found fields and remove them
                foreach (var nIndex in oFieldsDictionary.Select(multiColumnRowItem =>
                                 findRowMulti(oGrid, multiColumnRowItem.Value.FieldName))
                             .Where(nIndex => nIndex >= 0))
                {
                    oGrid.Items.RemoveAt(nIndex);
                }

                oGrid.ApplyTemplate();
                // Dirty fix !!!!!!!!!!!!!!!!!!!
                foreach (var oItem in oGrid.Items)
                    ColorRowItem(oGrid, (MultiColumnRowItem)oItem);
            }
        }

        /// <summary>
        /// Linear scan returning the index of the first item whose FieldName equals sName, or -1
        /// when none does or sName is null. Every item is cast to RowItem, so it fits only grids
        /// filled with single-column rows.
        /// </summary>
        private static int findRow(DataGrid oGrid, string sName)
        {
            for (var i = 0; i < oGrid.Items.Count; i++)
            {
                var oColumnName = ((RowItem)oGrid.Items[i]).FieldName;
                if (oColumnName != null && oColumnName.Equals(sName))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Same scan for grids filled with MultiColumnRowItem rows.
        /// </summary>
        private static int findRowMulti(DataGrid oGrid, string sName)
        {
            for (var i = 0; i < oGrid.Items.Count; i++)
            {
                var oColumnName = ((MultiColumnRowItem)oGrid.Items[i]).FieldName;
                if (oColumnName != null && oColumnName.Equals(sName))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Lays out one Field column plus one column per child ACM, clearing any previous layout
        /// first. The binding index follows position in ChildrenClone, not the ACM's own Index:
        /// ACMs with Index 3 and 5 give headers Interface 3 and Interface 5, bound to Values[0] and
        /// Values[1]. With no children the grid is left without columns, which DataChangedEvent
        /// treats as a cue to rebuild.
        /// </summary>
        private void CreateAcmGridColumns()
        {
            m_oAcmGrid.Columns.Clear();

            var oACMs = oSelectedPlatform.ChildrenClone;
            if (oACMs.Count <= 0)
                return;

            m_oAcmGrid.Columns.Add(new DataGridTextColumn
            {
                Header = " Field",
                Binding = new Binding("FieldName")
            });

            var nIndex = 0;
            foreach (ActuatorControlModule oACM in oACMs)
            {
                var oDataGridTextColumn = new DataGridTextColumn
                {
                    Header = $" Interface {oACM.Index.ToString(System.Globalization.CultureInfo.InvariantCulture)} "
                };
                oDataGridTextColumn.Binding = new Binding(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Values[{0}]", nIndex++));
                m_oAcmGrid.Columns.Add(oDataGridTextColumn);
            }
        }

        /// <summary>
        /// Flattens the actuators of all ACMs in order into one list, so binding indices run across
        /// ACMs. Two actuators under the first ACM and one under the second bind Values[0],
        /// Values[1] and Values[2]. Every child must cast to ActuatorControlModule and every
        /// grandchild to Actuator.
        /// </summary>
        private void CreateActuatorGridColumns()
        {
            m_oActuatorGrid.Columns.Clear();
            var oActuators = new List<Actuator>();
            foreach (ActuatorControlModule oChild in oSelectedPlatform.ChildrenClone)
            {
                oActuators.AddRange(oChild.ChildrenClone.Cast<Actuator>());
            }

            if (oActuators.Count <= 0)
                return;

            m_oActuatorGrid.Columns.Add(new DataGridTextColumn
            {
                Header = " Field",
                Binding = new Binding("FieldName")
            });


            var nIndex = 0;
            foreach (var oActuator in oActuators)
            {
                var oDataGridTextColumn = new DataGridTextColumn
                {
                    Header = $" Actuator {oActuator.Index.ToString(System.Globalization.CultureInfo.InvariantCulture)} "
                };
                oDataGridTextColumn.Binding = new Binding(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Values[{0}]", nIndex++));
                m_oActuatorGrid.Columns.Add(oDataGridTextColumn);
            }

            // Fixes the Field column at 200 device-independent pixels, while the value columns
            // keep their default width.
            if (m_oActuatorGrid.Columns[0] != null)
                m_oActuatorGrid.Columns[0].Width = 200;
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so an empty grid and its label keep their layout
        /// space and the surrounding layout does not shift.
        /// </summary>
        private void HandleGridAndLabelVisibility(DataGrid oGrid, Label oLabel)
        {
            if (oGrid.Items.Count == 0)
            {
                oGrid.Visibility = Visibility.Hidden;
                oLabel.Visibility = Visibility.Hidden;
            }
            else
            {
                oGrid.Visibility = Visibility.Visible;
                oLabel.Visibility = Visibility.Visible;
            }
        }


    }
}
