/*
 * Base for controls that edit a grid data source's configuration. Subclasses implement
 * WriteConfiguration and ReadConfiguration. The base keeps a working copy of the configuration in
 * view state, so edits carry across postbacks. The view-state key includes the web part id, so
 * several editors on one page keep separate copies.
 */
using System;
using System.Web.UI;

namespace TALNEDOR.SharePoint.Shared
{
    public abstract class CustomPropertyEditor : Control
    {
        protected const string DOTTEDLINE = "<div style='width:100%' class='UserDottedLine'></div>";
        private GridDatasource _datasource;
        private DatasourceConfiguration _configuration;
		private string _webpartId;
		protected Exception _exception;

        public abstract void WriteConfiguration();
        public abstract void ReadConfiguration();

		public CustomPropertyEditor(GridDatasource datasource, DatasourceConfiguration configuration, string webPartId)
            : base()
        {
            ID = "CustomPropertyEditor";
            _datasource = datasource;
            _configuration = configuration;
			_webpartId = webPartId;
			EnableViewState = true;
        }

        protected GridDatasource Datasource
        {
            get
            {
                return _datasource;
            }
        }

        protected DatasourceConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
        }
        
        /// <summary>
        /// On first read the value is seeded from the constructor's configuration, or from a new
        /// empty one when that is null, and stored in view state. Later reads return the stored
        /// object, so the setter replaces what following postbacks see.
        /// </summary>
        protected DatasourceConfiguration CurrentConfiguration
        {
            get 
            {
				if (ViewState[ViewStateName] == null)
				{
					DatasourceConfiguration configuration;
					if (Configuration != null) configuration = Configuration;
					else configuration = new DatasourceConfiguration();
					ViewState[ViewStateName] = configuration;
					return configuration;
				}
				else
				{
					return (DatasourceConfiguration)ViewState[ViewStateName];
				}
            }
            set
            {
				ViewState[ViewStateName] = value;
            }
        }

		private string ViewStateName
		{
			get
			{
				return "EditorCurrentConfiguration" + _webpartId;
			}
		}	


        protected override void Render(HtmlTextWriter writer)
        {
			base.Render(writer);
			// The error text is written after the normal child output instead of replacing it.
			if (_exception != null)
			{
				writer.Write(string.Format("Error: {0}", _exception.Message));
			}
        }
    }
}
