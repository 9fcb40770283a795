/*
 * Holds one Field per column in an array whose size is fixed at construction. Reads past the end
 * give an empty string or null, and writes past the end are ignored, so callers need not check
 * column counts.
 */
namespace telneno.HWMonitor
{
    public class MultiColumnValues
    {
        #region members
        /// <summary>
        /// List of fields
        /// </summary>
        private readonly Field[] m_sValues;
        #endregion

        #region propreties
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IndexedColumnsCount"></param>
        public MultiColumnValues(int IndexedColumnsCount)
        {
            m_sValues = new Field[IndexedColumnsCount];
        }

        public string this[int index]
        {
            get
            {
                // Only the upper bound is checked; a negative index throws from the array access.
                if (index >= m_sValues.Length) return "";
                Field oField = m_sValues[index];
                if (oField == null) return "";
                return oField.ValueToString();
            }
        }

        public int Count
        {
            get => m_sValues.Length;
        }
        #endregion

        #region public
        /// <summary>
        /// Accessor
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Field getField(int index)
        {
            if (index >= m_sValues.Length) return null;
            return m_sValues[index];
        }

        /// <summary>
        /// Mutator
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void setField(int index, Field value)
        {
            if (index < m_sValues.Length) m_sValues[index] = value;
        }

        /// <summary>
        /// To copy array
        /// </summary>
        /// <returns></returns>
        public Field[] Fields()
        {
            // Returns the backing array itself, so writes through it change what the indexer and
            // getField return.
            return m_sValues;
        }
        #endregion
    }
}
