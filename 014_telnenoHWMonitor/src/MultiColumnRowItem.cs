/*
 * Represents one grid row: the Field that names it and a fixed-size set of per-column Field slots.
 * FieldName and ToString read that Field, so it must be set before either is used.
 */
namespace telneno.HWMonitor
{
    public class MultiColumnRowItem
    {
        #region member
        private Field m_oField;
        #endregion

        #region propreties
        public MultiColumnRowItem(int nIndexedColumnsCount)
        {
            Values = new MultiColumnValues(nIndexedColumnsCount);
        }

        public string FieldName
        {
            get
            {
                return m_oField.Name;
            }
        }

        public Field Field
        {
            get { return m_oField; }
            set { m_oField = value; }
        }


        public MultiColumnValues Values
        {
            get;
            set;
        }

        public override string ToString()
        {
            return m_oField.ValueToString();
        }
        #endregion
    }
}
