/*
 * A Field subclass that adds no behaviour of its own; both constructors defer to Field.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;

namespace TALNEDOR.SharePoint.Shared
{
    public class FieldCustom : Field
    {
        public FieldCustom() { }
        public FieldCustom(string Id) : base(Id) { }
    }
}
