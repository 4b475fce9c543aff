/*
 * Holds one filter condition: the field it applies to, an operator, an operand joining it to other
 * conditions, and a list of values, keyed by an id copied from the field. XML serialization writes
 * the values as FilterValue items inside a FilterValues element.
 */
using System;
using System.Xml.Serialization;

namespace TALNEDOR.SharePoint.Shared
{
    [Serializable()]
    public class Filter : IIdentifiable<string>
    {
        #region private fields
        private string _id;
        private Field _field;
        private FilterOperator _operator;
        private FilterValues _filterValues;
        private FilterOperand _operand;
        #endregion
        #region constructor
        /// <summary>
        /// Starts with an empty value list and the operand set to And, a state derived types build
        /// on.
        /// </summary>
        protected Filter()
        {
            _filterValues = new FilterValues();
            _operand = FilterOperand.And;
        }
        /// <summary>
        /// A null field leaves both id and field null. Unlike the protected constructor, this one
        /// doesn't set the operand, so it keeps the enum's default value.
        /// </summary>
        public Filter(Field field)
        {
            _filterValues = new FilterValues();
            if (field != null)
            {
                _id = field.Id;
                _field = field;
            }
        }
        #endregion
        #region public properties
        public Field Field
        {
            get
            {
                return _field;
            }
            set
            {
                // Id isn't updated here, so replacing the field can leave Id holding the old
                // field's id.
                _field = value;
            }
        }
        public FilterOperator FilterOperator
        {
            get
            {
                return _operator;
            }
            set
            {
                _operator = value;
            }
        }
        public FilterOperand FilterOperand
        {
            get
            {
                return _operand;
            }
            set
            {
                _operand = value;
            }
        }
        [XmlArray("FilterValues"), XmlArrayItem("FilterValue", typeof(FilterValue))]
        public FilterValues FilterValues
        {
            get
            {
                return _filterValues;
            }
            set
            {
                _filterValues = value;
            }
        }
        #endregion
        #region interface
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        #endregion
    }
}
