using System;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// Field for file type.
    /// </summary>
    public class FieldFile : Field
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public FieldFile() : base() { }

        /// <summary>
        /// Constructor with ID
        /// </summary>
        /// <param Name="Id"></param>
        public FieldFile(string Id) : base(Id) { }

        /// <summary>
        /// Type of field.
        /// </summary>
        public override TALNEDOR.SharePoint.Shared.FieldType FieldType
        {
            // Reports File so this field is treated as a file reference rather than by the base
            // class's type.
            get { return FieldType.File; }
        }
    }
}
