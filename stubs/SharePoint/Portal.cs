// Stand-in for SharePoint Server's context filter web part (Microsoft.SharePoint.Portal.WebControls):
// a filter provider whose values are GetRawFilterValues, shown in the page as its design-time text.
using System.Collections.ObjectModel;
using System.Web.UI;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint.Portal.WebControls
{
    public abstract class ContextFilterWebPart : WebPart, ITransformableFilterValues, IDefaultFilterValue
    {
        /// <summary>The text that describes the filter's state on the page.</summary>
        protected abstract string DesignTimeHtml { get; }

        /// <summary>The values the filter sends, or null.</summary>
        protected abstract string[] GetRawFilterValues();

        public virtual bool FilterConfigured
        {
            get { return true; }
        }

        public bool AllowAllValue { get { return false; } }
        public bool AllowEmptyValue { get { return false; } }
        public bool AllowMultipleValues { get { return false; } }
        public string ParameterName { get { return Title; } }

        public ReadOnlyCollection<string> ParameterValues
        {
            get
            {
                string[] values = FilterConfigured ? GetRawFilterValues() : null;
                return values == null ? null : new ReadOnlyCollection<string>(values);
            }
        }

        public string DefaultValue
        {
            get
            {
                ReadOnlyCollection<string> values = ParameterValues;
                return values == null || values.Count == 0 ? null : values[0];
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(DesignTimeHtml);
        }
    }
}
