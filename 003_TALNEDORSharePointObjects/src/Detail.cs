/*
 * Holds one labeled text pair, a description and its value, both set by the constructor and
 * changeable afterwards through the properties; neither is checked, so either may be null or
 * empty.
 */
namespace TALNEDOR.SharePointObjects
{
    public class Detail
    {
        #region Private Fields

        private string _description;
        private string _value;

        #endregion

        #region Constructor

        public Detail(string description, string value)
        {
            _description = description;
            _value = value;
        }

        #endregion

        #region Public Properties

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        #endregion
    }
}
