/*
 * Keeps grid rows in an observable list plus a name-to-position map, so a row can be found by
 * field name without scanning. Rows are only appended, and both stores are cleared together, which
 * keeps each stored position valid.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace telneno.HWMonitor
{
    public class MultiColumnRowItemCollection
    {
        #region members
        /// <summary>
        /// Content list
        /// </summary>
        private readonly ObservableCollection<MultiColumnRowItem> m_oItems;

        /// <summary>
        /// Lookup table for find line
        /// </summary>
        private readonly Dictionary<string, int> m_oLookupTable;
        #endregion

        #region propreties
        public MultiColumnRowItemCollection()
        {
            m_oItems = new ObservableCollection<MultiColumnRowItem>();

            m_oLookupTable = new Dictionary<string, int>();
        }

        public ObservableCollection<MultiColumnRowItem> Items
        {
            get
            {
                return m_oItems;
            }
        }
        #endregion

        #region public
        public void AddItem(MultiColumnRowItem oRowItem)
        {
            // Rows with no name, or with a name already present, are dropped, so the first row
            // added for a name wins.
            if (oRowItem.FieldName == null || m_oLookupTable.ContainsKey(oRowItem.FieldName))
            {
                return;
            }

            m_oItems.Add(oRowItem);
            // The row was just appended, so its position is the last index of the list.
            m_oLookupTable.Add(oRowItem.FieldName, m_oItems.IndexOf(oRowItem));
        }

        /// <summary>
        /// Clear values of dictionnary
        /// </summary>
        public void Clear()
        {
            m_oItems.Clear();
            m_oLookupTable.Clear();
        }

        public MultiColumnRowItem GetItem(string sField)
        {
            // The count check returns null rather than throwing if the public Items list has
            // become shorter than the stored position.
            if (m_oLookupTable.TryGetValue(sField, out int nIndex) && m_oItems.Count > nIndex)
            {
                return m_oItems[nIndex];
            }
            return null;
        }
        #endregion
    }
}
