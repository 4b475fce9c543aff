// The example's stand-in for SharePoint's web part page (Mono has no WebPartManager, zones or
// editor zone): a page of a Pages library whose file holds web parts (see SPLimitedWebPartManager)
// is shown here. The page creates the parts with their stored properties, hands each provider's
// filter to the consumer it is connected to, lists what each connection hands on, and with
// ?edit=<part id> shows that part's editor parts and stores what they apply (?design=1: design
// mode). It lists the values each filter part sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;

namespace Example.Host
{
    public class WebPartPage : Page
    {
        protected PlaceHolder zone;
        protected PlaceHolder connections;
        protected PlaceHolder editorZone;
        private SPLimitedWebPartManager _manager;
        private List<System.Web.UI.WebControls.WebParts.WebPart> _parts;
        private System.Web.UI.WebControls.WebParts.WebPart _edited;
        private readonly List<EditorPart> _editors = new List<EditorPart>();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SPListItem page = SPContext.Current.ListItem;
            _manager = SPContext.Current.Web.GetLimitedWebPartManager(page.File.ServerRelativeUrl, PersonalizationScope.Shared);
            _parts = _manager.WebParts.ToList();
            string edit = Request.QueryString["edit"];
            var webPartManager = new SPWebPartManager(edit != null || Request.QueryString["design"] == "1");
            foreach (System.Web.UI.WebControls.WebParts.WebPart part in _parts)
            {
                var sharePointPart = part as Microsoft.SharePoint.WebPartPages.WebPart;
                if (sharePointPart != null)
                {
                    sharePointPart.WebPartManager = webPartManager;
                    sharePointPart.Zone = zone;
                }
                zone.Controls.Add(new LiteralControl(string.Format("<div class=\"webpart\" id=\"part_{0}\"><h3>{1}</h3>", part.ID, HttpUtility.HtmlEncode(part.Title))));
                zone.Controls.Add(part);
                zone.Controls.Add(new LiteralControl("</div>"));
            }
            Connect();
            foreach (System.Web.UI.WebControls.WebParts.WebPart part in _parts)
            {
                var values = part as ITransformableFilterValues;
                var defaultValue = part as IDefaultFilterValue;
                if (values != null)
                {
                    connections.Controls.Add(new LiteralControl(string.Format("<li class=\"filter\" id=\"values_{0}\">{1}: values <span class=\"values\">{2}</span>, default <span class=\"default\">{3}</span></li>",
                        part.ID, HttpUtility.HtmlEncode(part.Title), HttpUtility.HtmlEncode(string.Join("|", values.ParameterValues ?? new string[0].ToList().AsReadOnly())), HttpUtility.HtmlEncode(defaultValue == null ? null : defaultValue.DefaultValue))));
                }
            }
            _edited = edit == null ? null : _parts.First(p => p.ID == edit);
            if (_edited != null)
            {
                foreach (EditorPart editor in ((IWebEditable)_edited).CreateEditorParts())
                {
                    // Mono's EditorPart has no setters for these; an editor zone would set them.
                    typeof(EditorPart).GetField("webPartToEdit", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(editor, _edited);
                    typeof(EditorPart).GetField("zone", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(editor, editorZone);
                    editorZone.Controls.Add(new LiteralControl("<fieldset><legend>" + HttpUtility.HtmlEncode(editor.Title) + "</legend>"));
                    editorZone.Controls.Add(editor);
                    editorZone.Controls.Add(new LiteralControl("</fieldset>"));
                    _editors.Add(editor);
                }
                var apply = new Button { ID = "applyEditors", Text = "OK" };
                apply.Click += (sender, args) => Apply();
                editorZone.Controls.Add(apply);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsPostBack)
            {
                _editors.ForEach(editor => editor.SyncChanges());
            }
        }

        private void Apply()
        {
            _editors.ForEach(editor => editor.ApplyChanges());
            _manager.SaveChanges(_edited);
            Response.Redirect(SPContext.Current.ListItem.File.ServerRelativeUrl, true);
        }

        /// <summary>Posts back to the page's own URL, not to this page's; parts that hide themselves are not shown.</summary>
        protected override void OnPreRenderComplete(EventArgs e)
        {
            base.OnPreRenderComplete(e);
            Form.Action = Request.RawUrl;
            foreach (System.Web.UI.WebControls.WebParts.WebPart part in _parts.Where(p => p.Hidden))
            {
                part.Visible = false;
            }
        }

        /// <summary>Hands each provider's value (its provider method's result, or the part itself) to the consumer method; a filter goes to an IFilterValues consumer through a transformer.</summary>
        private void Connect()
        {
            foreach (XConnection connection in _manager.Connections.Select(c => new XConnection(c)))
            {
                System.Web.UI.WebControls.WebParts.WebPart provider = _parts.First(p => p.ID == connection.Provider);
                System.Web.UI.WebControls.WebParts.WebPart consumer = _parts.First(p => p.ID == connection.Consumer);
                object provided = connection.ProviderMethod == null ? provider : provider.GetType().GetMethod(connection.ProviderMethod).Invoke(provider, null);
                MethodInfo consume = consumer.GetType().GetMethod(connection.ConsumerMethod);
                if (consume.GetParameters()[0].ParameterType == typeof(IFilterValues) && provided is ITransformableFilterValues)
                {
                    provided = new FilterValuesTransformer((ITransformableFilterValues)provided, connection.ConsumerParameter);
                }
                consume.Invoke(consumer, new[] { provided });
                var filter = provided as IFilterValues;
                var values = provided as ITransformableFilterValues;
                var defaultValue = provided as IDefaultFilterValue;
                string handed = filter != null ? string.Join("; ", filter.ParameterValues ?? new string[0].ToList().AsReadOnly())
                    : values != null ? string.Join("; ", values.ParameterValues ?? new string[0].ToList().AsReadOnly())
                    : defaultValue != null ? defaultValue.DefaultValue : string.Empty;
                connections.Controls.Add(new LiteralControl(string.Format("<li class=\"connection\" id=\"connection_{0}_{1}\">{2} &rarr; {3}: <span class=\"values\">{4}</span></li>",
                    provider.ID, consumer.ID, HttpUtility.HtmlEncode(provider.Title), HttpUtility.HtmlEncode(consumer.Title), HttpUtility.HtmlEncode(handed))));
            }
        }

        private class XConnection
        {
            public readonly string Provider, ProviderMethod, Consumer, ConsumerMethod, ConsumerParameter;
            public XConnection(string[] c) { Provider = c[0]; ProviderMethod = c[1]; Consumer = c[2]; ConsumerMethod = c[3]; ConsumerParameter = c[4]; }
        }
    }

    /// <summary>What SharePoint's filter transformer does: a provider's filter values as the consumer parameter chosen for the connection.</summary>
    public class FilterValuesTransformer : IFilterValues
    {
        private readonly ITransformableFilterValues _provider;
        private readonly string _parameterName;

        public FilterValuesTransformer(ITransformableFilterValues provider, string parameterName)
        {
            _provider = provider;
            _parameterName = parameterName;
        }

        public string ParameterName { get { return _parameterName ?? _provider.ParameterName; } }
        public System.Collections.ObjectModel.ReadOnlyCollection<string> ParameterValues { get { return _provider.ParameterValues; } }
        public void SetConsumerParameters(System.Collections.ObjectModel.ReadOnlyCollection<ConsumerParameter> parameters) { }
    }
}
