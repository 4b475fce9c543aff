using System;
using System.IO;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>The fields a grid shows, in order.</summary>
    [Serializable]
    public class FieldReferences : HashList<string, FieldReference>
    {
    }

    /// <summary>
    /// What a data web part shows and how: its data source and that source's settings, the fields,
    /// the filters from connected web parts, and the grid's paging, grouping and sorting. It is
    /// kept in the web part as XML.
    /// </summary>
    [Serializable]
    public class DatasourceConfiguration
    {
        public enum GridPagerMode
        {
            NextPreviousButtons,
            NextPreviousFirstLastButtons,
            NextPreviousFirstLastImages,
            NextPreviousImages,
            NumericButtons,
            NumericFirstLastButtons
        }

        public DatasourceConfiguration()
        {
            Fields = new FieldReferences();
            Filters = new Filters();
            CustomProperties = new CustomProperties();
            PagerPosition = PagerPosition.Bottom;
            PagerMode = GridPagerMode.NumericButtons;
            SortOrder = "asc";
        }

        public string DatasourceID { get; set; }
        public FieldReferences Fields { get; set; }

        /// <summary>Filters come from connected web parts at run time; they are not stored.</summary>
        [XmlIgnore]
        public Filters Filters { get; set; }

        public CustomProperties CustomProperties { get; set; }
        public bool JustSearchOnQuery { get; set; }
        public bool FilterInverse { get; set; }
        public bool CustomPaging { get; set; }
        public bool OpenAllLinksInNewWindows { get; set; }
        public bool HideGroupFieldName { get; set; }
        public int PageSize { get; set; }
        public int PageButtonCount { get; set; }
        public int MaximumItems { get; set; }
        public PagerPosition PagerPosition { get; set; }
        public GridPagerMode PagerMode { get; set; }

        /// <summary>Id of the link field whose column carries the item menu.</summary>
        public string ItemMenu { get; set; }
        public string GroupBy { get; set; }
        public string SortBy { get; set; }

        /// <summary>"asc" or "desc".</summary>
        public string SortOrder { get; set; }

        public static DatasourceConfiguration ReadXml(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                var configuration = (DatasourceConfiguration)new XmlSerializer(typeof(DatasourceConfiguration)).Deserialize(reader);
                configuration.Filters = new Filters();
                return configuration;
            }
        }

        public string WriteXml()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(DatasourceConfiguration)).Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}
