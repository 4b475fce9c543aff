/*
 * Text field wrapper that adds nothing to Field beyond its two constructors.
 */
using Microsoft.SharePoint;

namespace TALNEDOR.SharePoint.Shared
{
    public class FieldText : Field
    {
        public FieldText() { }
        public FieldText(string Id) : base(Id) { }
    }
}
