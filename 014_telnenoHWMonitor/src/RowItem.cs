/*
 * One row of a single-column panel: the Field it shows, the value text taken when the row was
 * built, and the owning component's name. FieldName reads Field, which must be set first.
 */
namespace telneno.HWMonitor
{
    public class RowItem
    {
        #region members
        private Field m_oField;
        #endregion

        #region propreties
        public Field Field
        {
            get { return m_oField; }
            set { m_oField = value; }
        }

        public string Value
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string FieldName
        {
            get
            {
                return m_oField.Name;
            }
        }
        #endregion
    }
}
