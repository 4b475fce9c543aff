/*
 * Web part that shows content type data in a SharePointGrid. The configuration XML held in
 * Configuration is read into the single DatasourceContentType that the constructor makes, both
 * when the child controls are built and when a filter connects. Filter providers that connect
 * before the grid exists are handed to it in CreateChildControls; later ones go to it directly.
 * Without custom paging, an ObjectDataSource calls GetData on this same instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using TALNEDOR.SharePoint.Shared;
using TALNEDOR.SharePoint.Shared.WebControls;

namespace TALNEDOR.WebParts
{
    /// <summary>
    /// Shows the items of one content type across the lists of the site collection or web, as its
    /// configuration (made in the Content By Type editor dialog) says, narrowed by connected filters.
    /// </summary>
    public class ContentByTypeWebPart : BaseDataWebPart, IWebEditable
    {
        private SharePointGrid _grid;
        private readonly List<IFilterValues> _filterProviders = new List<IFilterValues>();

        public ContentByTypeWebPart()
        {
            DataSources.Add(new DatasourceContentType());
        }

        private DatasourceConfiguration ReadConfiguration()
        {
            // An empty Configuration gives a new configuration for the content type data source,
            // so an unconfigured part still builds its grid.
            return string.IsNullOrEmpty(Configuration) ? new DatasourceConfiguration { DatasourceID = GridDatasource.IDDATASOURCECONTENTTYPE } : DatasourceConfiguration.ReadXml(Configuration);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            DatasourceConfiguration configuration = ReadConfiguration();
            GridDatasource datasource = DataSources[0];
            datasource.Configuration = configuration;
            datasource.ReadConfiguration(configuration);
            _grid = new SharePointGrid(datasource, configuration) { ID = "grid" };
            // Connections may be set before the child controls exist; providers gathered meanwhile
            // are passed on here.
            _grid.FilterProviders.AddRange(_filterProviders);
            if (!configuration.CustomPaging)
            {
                var source = new ObjectDataSource { ID = "gridSource", TypeName = GetType().AssemblyQualifiedName, SelectMethod = "GetData" };
                // Without this handler, ObjectDataSource would create a new web part from TypeName
                // whose data source has not read this part's configuration; handing it this
                // instance makes GetData use the configured one.
                source.ObjectCreating += (sender, e) => e.ObjectInstance = this;
                Controls.Add(source);
                _grid.DataSourceID = source.ID;
            }
            Controls.Add(_grid);
        }

        /// <summary>The grid's rows: the data source's data for the configuration and the connected filters.</summary>
        public DataTable GetData()
        {
            return DataSources[0].GetData();
        }

        /// <summary>Receives a filter; its parameter names the field (by display name) that it narrows.</summary>
        [ConnectionConsumer("filter", "UniqueIDForContentByTypeFilterConsumer", AllowsMultipleConnections = true)]
        public void SetFilter(IFilterValues filterValues)
        {
            if (filterValues == null)
            {
                return;
            }
            _filterProviders.Add(filterValues);
            GridDatasource datasource = DataSources[0];
            // Reads the configuration first, so that Fields describes the chosen content type even
            // before CreateChildControls has run.
            datasource.ReadConfiguration(ReadConfiguration());
            // Each field that is not internal is offered to the provider by its display name and
            // accepts single or multiple values.
            filterValues.SetConsumerParameters(new ReadOnlyCollection<ConsumerParameter>(datasource.Fields.Cast<Field>().Where(f => !f.IsInternal)
                .Select(f => new ConsumerParameter(f.DisplayName, ConsumerParameterCapabilities.SupportsSingleValue | ConsumerParameterCapabilities.SupportsMultipleValues)).ToList()));
            if (_grid != null)
            {
                _grid.FilterProviders.Add(filterValues);
            }
        }

        EditorPartCollection IWebEditable.CreateEditorParts()
        {
            var editors = new List<EditorPart>();
            foreach (EditorPart editor in base.CreateEditorParts())
            {
                editors.Add(editor);
            }
            // Adds the Content By Type editor after the base editor parts and passes it the part's
            // ID.
            editors.Add(new ContentByTypeEditorPart(ID));
            return new EditorPartCollection(editors);
        }

        object IWebEditable.WebBrowsableObject
        {
            get { return this; }
        }
    }
}
