/*
 * Base for editor parts of BaseDataWebPart web parts; WebPart is null when the part being edited
 * is of another type.
 */
using System.Web.UI.WebControls.WebParts;

namespace TALNEDOR.SharePoint.Shared
{
    public abstract class EditorBase : EditorPart
    {
        public BaseDataWebPart WebPart
        {
            get
            {
                return WebPartToEdit as BaseDataWebPart;
            }
        }

        protected EditorBase()
        {
        }
    }
}
