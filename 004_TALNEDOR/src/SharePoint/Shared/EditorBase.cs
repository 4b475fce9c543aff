using System.Web.UI.WebControls.WebParts;

namespace TALNEDOR.SharePoint.Shared
{
    public abstract class EditorBase : EditorPart
    {
        public BaseDataWebPart WebPart
        {
            get
            {
                BaseDataWebPart webPart = WebPartToEdit as BaseDataWebPart;
                return webPart;
            }
        }

        protected EditorBase()
        {
        }
    }
}
