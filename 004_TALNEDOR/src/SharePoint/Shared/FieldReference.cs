/*
 * Holds a field's ID and link-field ID, plus a display name and a new-window flag, as a
 * serializable, identifiable value. The Field constructor fills only the two IDs, and the other
 * two properties are set afterwards through their setters.
 */
using System;
using Microsoft.SharePoint;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// A simple wrapper for a field ID
    /// </summary>
    [Serializable]
    public class FieldReference : IIdentifiable<string>
    {
        #region Private instance variables
        private string _id;
        private string _linkFieldId;
        private string _displayName;
        private bool _openInNewWindow;
        #endregion

        #region Constructor(s)
        public FieldReference()
        {
        }

        /// <summary>
        /// Copies only Id and LinkFieldId; a null field leaves both strings null, just like the
        /// parameterless constructor.
        /// </summary>
        public FieldReference(Field field)
        {
            if (field != null)
            {
                _id = field.Id;
                _linkFieldId = field.LinkFieldId;
            }
        }
        #endregion

        #region Public instance properties

        public string LinkFieldId
        {
            get { return _linkFieldId; }
            set { _linkFieldId = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        /// <summary>
        /// Stays false unless set, since neither constructor assigns it.
        /// </summary>
        public bool OpenInNewWindow
        {
            get { return _openInNewWindow; }
            set { _openInNewWindow = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        #endregion
    }
}
