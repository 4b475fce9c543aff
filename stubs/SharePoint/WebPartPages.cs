// Stand-in for SharePoint's web part pages (Microsoft.SharePoint.WebPartPages): the web part base,
// the filter connection interfaces, and the limited web part manager over the web parts stored in
// a page. Mono's System.Web has no WebPartManager or zones, and its WebPart lacks CreateEditorParts,
// WebPartManager and Zone: SharePoint's WebPart supplies those here, and the page that shows web
// parts (the example's) plays the manager.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>The manager of the page showing the part; null where no page manages parts.</summary>
        public new SPWebPartManager WebPartManager { get; set; }

        /// <summary>The zone holding the part, or null.</summary>
        public new Control Zone { get; set; }

        /// <summary>Mono's WebPart leaves Direction unimplemented; parts follow the page's direction.</summary>
        public override System.Web.UI.WebControls.ContentDirection Direction
        {
            get { return System.Web.UI.WebControls.ContentDirection.NotSet; }
            set { }
        }

        /// <summary>The editor parts a part brings besides its own: none.</summary>
        public new virtual EditorPartCollection CreateEditorParts()
        {
            return new EditorPartCollection();
        }
    }

    /// <summary>The page's web part manager as the parts see it: its display mode.</summary>
    public class SPWebPartManager
    {
        public SPWebPartManager(bool design) { DisplayMode = new SPWebPartDisplayMode(design); }
        public SPWebPartDisplayMode DisplayMode { get; private set; }
    }

    public class SPWebPartDisplayMode
    {
        internal SPWebPartDisplayMode(bool allowPageDesign) { AllowPageDesign = allowPageDesign; }
        public bool AllowPageDesign { get; private set; }
    }

    /// <summary>
    /// The web parts stored in a page file: a WebParts XML document of WebPart elements (id, type,
    /// title, Property name/value) and Connection elements. A part is made from its stored
    /// properties; SaveChanges stores its personalizable properties back into the file.
    /// </summary>
    public class SPLimitedWebPartManager : IDisposable
    {
        private readonly SPFile _file;

        internal SPLimitedWebPartManager(SPFile file, SPWeb web) { _file = file; Web = web; }

        /// <summary>The web the manager opened the page from; the caller disposes it.</summary>
        public SPWeb Web { get; private set; }

        internal XDocument Document
        {
            get { return XDocument.Parse(Encoding.UTF8.GetString(_file.OpenBinary())); }
        }

        public SPLimitedWebPartCollection WebParts
        {
            get { return new SPLimitedWebPartCollection(Document.Root.Elements("WebPart").Select(Create).ToList()); }
        }

        /// <summary>The page's connections: provider id, provider method, consumer id, consumer method, consumer parameter.</summary>
        public IEnumerable<string[]> Connections
        {
            get
            {
                return Document.Root.Elements("Connection").Select(c => new[] { (string)c.Attribute("provider"), (string)c.Attribute("providerMethod"), (string)c.Attribute("consumer"), (string)c.Attribute("consumerMethod"), (string)c.Attribute("consumerParameter") });
            }
        }

        private static System.Web.UI.WebControls.WebParts.WebPart Create(XElement element)
        {
            Type type = Type.GetType((string)element.Attribute("type"), true);
            var part = (System.Web.UI.WebControls.WebParts.WebPart)Activator.CreateInstance(type);
            part.ID = (string)element.Attribute("id");
            part.Title = (string)element.Attribute("title") ?? part.ID;
            foreach (XElement property in element.Elements("Property"))
            {
                PropertyInfo info = type.GetProperty((string)property.Attribute("name"));
                info.SetValue(part, TypeDescriptor.GetConverter(info.PropertyType).ConvertFromInvariantString((string)property.Attribute("value")));
            }
            return part;
        }

        /// <summary>Stores the part's personalizable properties in the page.</summary>
        public void SaveChanges(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            XDocument document = Document;
            XElement element = document.Root.Elements("WebPart").First(e => (string)e.Attribute("id") == webPart.ID);
            element.Elements("Property").Remove();
            foreach (PropertyInfo info in webPart.GetType().GetProperties().Where(p => p.IsDefined(typeof(PersonalizableAttribute), true)))
            {
                object value = info.GetValue(webPart);
                if (value != null)
                {
                    element.Add(new XElement("Property", new XAttribute("name", info.Name), new XAttribute("value", TypeDescriptor.GetConverter(info.PropertyType).ConvertToInvariantString(value))));
                }
            }
            _file.SaveBinary(Encoding.UTF8.GetBytes(document.ToString()));
        }

        public void Dispose() { }
    }

    public class SPLimitedWebPartCollection : IEnumerable<System.Web.UI.WebControls.WebParts.WebPart>
    {
        private readonly List<System.Web.UI.WebControls.WebParts.WebPart> _parts;
        internal SPLimitedWebPartCollection(List<System.Web.UI.WebControls.WebParts.WebPart> parts) { _parts = parts; }
        public int Count { get { return _parts.Count; } }
        public System.Web.UI.WebControls.WebParts.WebPart this[string storageKey] { get { return _parts.FirstOrDefault(p => p.ID == storageKey); } }
        public IEnumerator<System.Web.UI.WebControls.WebParts.WebPart> GetEnumerator() { return _parts.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum ConsumerParameterCapabilities { None = 0, SupportsSingleValue = 1, SupportsMultipleValues = 2, SupportsAllValue = 4, SupportsEmptyValue = 8 }

    public sealed class ConsumerParameter
    {
        public ConsumerParameter(string name, ConsumerParameterCapabilities capabilities)
        {
            Name = name;
        }
        public string Name { get; private set; }
    }

    /// <summary>What a filter provider hands a consumer: a named parameter and its values.</summary>
    public interface ITransformableFilterValues
    {
        bool AllowAllValue { get; }
        bool AllowEmptyValue { get; }
        bool AllowMultipleValues { get; }
        string ParameterName { get; }
        ReadOnlyCollection<string> ParameterValues { get; }
    }

    public interface IDefaultFilterValue
    {
        string DefaultValue { get; }
    }

    /// <summary>A filter as a consumer receives it; SetConsumerParameters tells the provider the parameters the consumer offers.</summary>
    public interface IFilterValues
    {
        string ParameterName { get; }
        ReadOnlyCollection<string> ParameterValues { get; }
        void SetConsumerParameters(ReadOnlyCollection<ConsumerParameter> parameters);
    }
}
