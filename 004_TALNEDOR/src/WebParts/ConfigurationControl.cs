using System.Web.UI;
using Microsoft.SharePoint;
using TALNEDOR.SharePoint.Shared;

namespace TALNEDOR.WebParts
{
    /// <summary>A part of the configuration editor: edits some settings of the configuration for a web.</summary>
    public class ConfigurationControl : UserControl
    {
        public SPWeb Web { get; set; }

        /// <summary>The configuration being edited.</summary>
        public DatasourceConfiguration CurrentConfiguration { get; set; }

        /// <summary>The configuration as the dialog keeps it between its postbacks.</summary>
        public DatasourceConfiguration EditConfiguration { get; set; }

        public GridDatasource Datasource { get; set; }
    }
}
