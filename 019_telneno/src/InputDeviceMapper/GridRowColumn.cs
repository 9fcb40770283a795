/*
 * Extends the WPF Grid with settable array properties and a helper so that children, row
 * definitions and column definitions can be declared together with their grid positions. Each
 * child is described by an ElementRowColumn, whose optional row, column and span values pass
 * through ChildrenAddRowCol. Only values that are given are applied as Grid attached properties,
 * so Grid's defaults hold for the rest.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace telneno.InputDeviceMapper
{
    public class GridRowColumn : Grid
    {
        public class ElementRowColumn
        {
            public UIElement UIElement { get; set; }
            public int? Row { get; set; }
            public int? Column { get; set; }
            public int? RowSpan { get; set; }
            public int? ColumnSpan { get; set; }

            /// <summary>
            /// Allows building an entry property by property, such as in an object initializer.
            /// </summary>
            public ElementRowColumn() {}

            public ElementRowColumn(UIElement oUIElement)
            {
                UIElement = oUIElement;
            }

            /// <summary>
            /// A call with only an element resolves to the one-argument constructor, and both give
            /// the same result.
            /// </summary>
            public ElementRowColumn(UIElement oUIElement, int? nRow = null, int? nColumn = null, int? nRowSpan = null, int? nColumnSpan = null)
            {
                UIElement = oUIElement;
                Row = nRow;
                Column = nColumn;
                RowSpan = nRowSpan;
                ColumnSpan = nColumnSpan;
            }
        }

        public ElementRowColumn[] ChildrenAddRange
        {
            // Appends to the existing children rather than replacing them, so assigning twice adds
            // both sets.
            set
            {
                foreach (ElementRowColumn oElemCol in value)
                {
                    ChildrenAddRowCol(oElemCol.UIElement, oElemCol.Row, oElemCol.Column, oElemCol.RowSpan, oElemCol.ColumnSpan);
                }
            }
        }

        public RowDefinition[] RowDefinitionRange
        {
            get
            {
                // Builds a snapshot copy, so changing the returned array does not change the
                // grid's row definitions.
                List<RowDefinition> cRowDefinitions = new List<RowDefinition>();
                foreach (RowDefinition oRowDefinition in RowDefinitions)
                {
                    cRowDefinitions.Add(oRowDefinition);
                }
                return cRowDefinitions.ToArray();
            }
            set
            {
                // Appends to any existing definitions; rows already present keep their indexes.
                foreach (RowDefinition oRowDefinition in value)
                {
                    RowDefinitions.Add(oRowDefinition);
                }
            }
        }

        public ColumnDefinition[] ColumnDefinitionRange
        {
            get
            {
                List<ColumnDefinition> cColumnDefinitions = new List<ColumnDefinition>();
                foreach (ColumnDefinition oColumnDefinition in ColumnDefinitions)
                {
                    cColumnDefinitions.Add(oColumnDefinition);
                }
                return cColumnDefinitions.ToArray();
            }
            set
            {
                foreach (ColumnDefinition oColumnDefinition in value)
                {
                    ColumnDefinitions.Add(oColumnDefinition);
                }
            }
        }

        public void ChildrenAddRowCol(UIElement oUIElement, int? r = null, int? c = null, int? rs = null, int? cs = null)
        {
            // The element is added before its attached properties are set; the order has no effect
            // on those values.
            Children.Add(oUIElement);

            // A null argument leaves that attached property untouched, so Grid's defaults apply:
            // row and column 0, spans 1.
            if (r != null)
            {
                SetRow(oUIElement, (int)r);
            }
            if (c != null)
            {
                SetColumn(oUIElement, (int)c);
            }
            if (rs != null)
            {
                SetRowSpan(oUIElement, (int)rs);
            }
            if (cs != null)
            {
                SetColumnSpan(oUIElement, (int)cs);
            }
        }
    }
}
