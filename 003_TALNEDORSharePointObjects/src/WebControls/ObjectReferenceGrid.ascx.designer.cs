namespace TALNEDOR.SharePointObjects.WebControls
{
    public partial class ObjectReferenceGrid
    {
        protected global::System.Web.UI.WebControls.DropDownList selectReferenceType;

        protected global::System.Web.UI.WebControls.DropDownList selectScope;

        protected global::System.Web.UI.WebControls.TextBox searchReferences;

        protected SortGrid gridReferences;

        protected global::System.Web.UI.WebControls.Label labelSelectComment;

        protected global::System.Web.UI.WebControls.Label labelTitle;
    }
}
