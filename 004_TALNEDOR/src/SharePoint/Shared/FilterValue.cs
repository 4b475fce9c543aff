/*
 * Wraps one filter value and uses its string form, taken at construction, as the identifier.
 */
namespace TALNEDOR.SharePoint.Shared
{
    using System;

    [Serializable]
    public class FilterValue : IIdentifiable<string>
    {
        private string _id;
        private object _value;

        protected FilterValue()
        {
        }

        public FilterValue(object value)
        {
            // A null value leaves both Id and Value null.
            if (value != null)
            {
                this._id = value.ToString();
                this._value = value;
            }
        }

        public string Id
        {
            get
            {
                return this._id;
            }
        }

        public object Value
        {
            get
            {
                return this._value;
            }
            // Setting Value does not update Id, which keeps the string taken at construction.
            set
            {
                this._value = value;
            }
        }
    }
}
