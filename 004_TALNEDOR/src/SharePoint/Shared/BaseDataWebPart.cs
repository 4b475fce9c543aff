using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls.WebParts;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>A web part that shows the data of its data sources as its configuration (XML) says.</summary>
    public abstract class BaseDataWebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        private string _configuration = string.Empty;

        protected BaseDataWebPart()
        {
            DataSources = new List<GridDatasource>();
        }

        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(false)]
        public string Configuration
        {
            get { return _configuration; }
            set { _configuration = value ?? string.Empty; }
        }

        public List<GridDatasource> DataSources { get; private set; }

        /// <summary>The text followed by a link that opens the web part's tool pane (its editor parts).</summary>
        public static string GetOpenToolPaneText(string text, string webPartId)
        {
            return string.Format("{0}. <a href=\"?edit={1}\">Open the tool pane</a> to configure it.", HttpUtility.HtmlEncode(text), HttpUtility.UrlEncode(webPartId));
        }
    }
}
