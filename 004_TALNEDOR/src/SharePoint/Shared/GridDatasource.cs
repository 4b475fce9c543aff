using System;
using System.Collections.Generic;
using System.Data;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// Base of the data sources a grid shows: the fields it offers and the typed data it reads for
    /// a configuration.
    /// </summary>
    public abstract class GridDatasource
    {
        /// <summary>Id of the content type data source, and the custom property that holds its content type name.</summary>
        public const string IDDATASOURCECONTENTTYPE = "contenttype";
        public const string DisplayLinkId = "LinkUrl";
        public const string DisplayListLinkId = "LinkUrlList";
        public const string DisplayFolderLinkId = "LinkUrlFolder";
        public const string DisplayWebLinkId = "LinkUrlWeb";

        protected List<string> _queryDebug = new List<string>();

        public string Id { get; set; }

        public DatasourceConfiguration Configuration { get; set; }

        /// <summary>The fields the source offers now, for the configuration it last read.</summary>
        public Fields Fields
        {
            get
            {
                var fields = new Fields();
                foreach (Field loaded in LoadFields())
                {
                    fields.Add(loaded);
                }
                return fields;
            }
        }

        protected abstract IEnumerable<Field> LoadFields();

        public abstract DataTable GetData();

        public virtual void ReadConfiguration(DatasourceConfiguration configuration)
        {
        }

        /// <summary>The data source the configuration names, holding that configuration.</summary>
        public static GridDatasource GetDatasource(DatasourceConfiguration configuration)
        {
            switch (configuration.DatasourceID)
            {
                case IDDATASOURCECONTENTTYPE:
                    return new DatasourceContentType { Configuration = configuration };
                default:
                    throw new DataSourceException(string.Format("Unknown data source {0}.", configuration.DatasourceID));
            }
        }
    }
}
