/*
 * Filter web part that sends the value of chosen web properties to connected web parts. Properties
 * can come from the current site, its parent site and the site collection's root site, and are
 * read through SelectWebPropertyEditor.GetValueForProperty. ParameterValues collects values in the
 * order current, parent, root, and MultipleValueHandling decides whether all, the first, or one
 * joined string is sent. DefaultValue returns the first non-empty value in that same order. The
 * settings are edited through SelectWebPropertyEditor. Outside page design mode the part is
 * hidden.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.ComponentModel;
using Microsoft.SharePoint.WebPartPages;
using System.Collections.ObjectModel;
using System.Web.UI.WebControls;
using TALNEDOR.SharePoint.Shared;
using Microsoft.SharePoint;

namespace TALNEDOR.WebParts
{
    public class WebPropertyFilter : Microsoft.SharePoint.WebPartPages.WebPart, IWebEditable, ITransformableFilterValues, IDefaultFilterValue
    {
        private string _currentSiteProperty;
        private string _parentSiteProperty;
        private string _rootSiteProperty;
        private FilterMultipleValueHandling _multipleValueHandling;
        private Exception _exception = null;
        /// <summary>
        /// Used only when values are combined and in the design-time text. A null separator joins
        /// values with nothing between them.
        /// </summary>
        private string _valueSeparator;

        /// <summary>
        /// Name of a property read from SPContext.Current.Web. It is empty when the current site is
        /// not used.
        /// </summary>
        [Browsable(false)]
        [Personalizable(PersonalizationScope.Shared)]
        public string CurrentSiteProperty
        {
            get { return _currentSiteProperty; }
            set { _currentSiteProperty = value; }
        }

        /// <summary>
        /// Name of a property read from the parent web. It is skipped on a top-level site, where
        /// ParentWeb is null.
        /// </summary>
        [Browsable(false)]
        [Personalizable(PersonalizationScope.Shared)]
        public string ParentSiteProperty
        {
            get { return _parentSiteProperty; }
            set { _parentSiteProperty = value; }
        }

        /// <summary>
        /// Name of a property read from the root web of the current site collection.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(false)]
        public string RootSiteProperty
        {
            get { return _rootSiteProperty; }
            set { _rootSiteProperty = value; }
        }

        /// <summary>
        /// Decides what ParameterValues sends when more than one property yields a value.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(false)]
        public FilterMultipleValueHandling MultipleValueHandling
        {
            get { return _multipleValueHandling; }
            set { _multipleValueHandling = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(false)]
        public string ValueSeparator
        {
            get { return _valueSeparator; }
            set { _valueSeparator = value; }
        }


        /// <summary>
        /// With no property chosen, returns only the selection prompt. Otherwise it appends one
        /// sentence per configured source, each starting with a space, and then the sentence for
        /// the matching MultipleValueHandling case.
        /// </summary>
        private string DesignTimeHtml
        {
            get
            {
                string designTimeHtml = string.Empty;
                if (string.IsNullOrEmpty(CurrentSiteProperty) && string.IsNullOrEmpty(ParentSiteProperty) && string.IsNullOrEmpty(RootSiteProperty))
                {
                    designTimeHtml = "Please select one of the properties in the web part toolpane.";
                    return designTimeHtml;
                }
                if (!string.IsNullOrEmpty(CurrentSiteProperty))
                {
                    designTimeHtml = string.Format(" This webpart sends the value of '{0}' of the current site to connected webparts.", CurrentSiteProperty);
                }
                if (!string.IsNullOrEmpty(ParentSiteProperty))
                {
                    designTimeHtml += string.Format(" This webpart sends the value of '{0}' of the parent site to connected webparts.", ParentSiteProperty);
                }
                if (!string.IsNullOrEmpty(RootSiteProperty))
                {
                    designTimeHtml += string.Format(" This webpart sends the value of '{0}' of the root site to connected webparts.", RootSiteProperty);
                }
                switch (MultipleValueHandling)
                {
                    case FilterMultipleValueHandling.Combine:
                        designTimeHtml += string.Format(" If multiple properties are selected, the values will be combined to 1 single value, separated by a '{0}'", ValueSeparator);
                        break;
                    case FilterMultipleValueHandling.SendAll:
                        designTimeHtml += " If multiple properties are selected, all values will be sent.";
                        break;
                    case FilterMultipleValueHandling.SendFirst:
                        designTimeHtml += " If multiple properties are selected, just the first property value will be sent.";
                        break;
                }
                return designTimeHtml;
            }
        }

        private bool FilterConfigured
        {
            // True when at least one of the three property names is non-empty. !(A && B) || !C is
            // the same as !A || !B || !C.
            get { return !(string.IsNullOrEmpty(CurrentSiteProperty) && string.IsNullOrEmpty(ParentSiteProperty)) || !string.IsNullOrEmpty(RootSiteProperty); }
        }

        /// <summary>
        /// An unconfigured part shows the configure prompt, and a configured one shows
        /// DesignTimeHtml.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);
            if (!FilterConfigured)
            {
                writer.WriteLine(BaseDataWebPart.GetOpenToolPaneText("This webpart is not yet configured", ID));
            }
            else
            {
                writer.WriteLine(DesignTimeHtml);
            }
            if (_exception != null)
            {
                writer.WriteLine(string.Format("Error: {0}", _exception.Message));
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (HideWebPart)
            {
                Hidden = true;
                ChromeType = PartChromeType.None;
            }
        }

        /// <summary>
        /// True when a WebPartManager exists and the display mode does not allow page design.
        /// </summary>
        private bool HideWebPart
        {
            get { return (WebPartManager != null && !WebPartManager.DisplayMode.AllowPageDesign); }
        }

        [ConnectionProvider("default value", "UniqueIDForWebPropertyFilterDefaultValueConnection", AllowsMultipleConnections = true)]
        public IDefaultFilterValue SetDefaultValueConnection()
        {
            return this;
        }

        [ConnectionProvider("filter value", "UniqueIDForWebPropertyFilterFilterValueConnection", AllowsMultipleConnections = true)]
        public ITransformableFilterValues SetFilterConnection()
        {
            return this;
        }

        #region IWebEditable
        /// <summary>
        /// Keeps the base editor parts and adds SelectWebPropertyEditor for this part's three
        /// property names and value settings.
        /// </summary>
        EditorPartCollection IWebEditable.CreateEditorParts()
        {
            List<EditorPart> editors = new List<EditorPart>();
            EditorPartCollection baseEditors = base.CreateEditorParts();
            foreach (EditorPart ep in baseEditors)
                editors.Add(ep);
            editors.Add(new SelectWebPropertyEditor(ID));
            return new EditorPartCollection(editors);
        }

        object IWebEditable.WebBrowsableObject
        {
            get { return this; }
        }

        #endregion
        #region IDefaultFilterValue
        /// <summary>
        /// Returns as soon as one source yields a non-empty value, in the order current, parent,
        /// root. The values list is never filled here, so the SendFirst test never skips a source.
        /// For example, if the current value is empty and the parent gives "B", the result is "B".
        /// Returns null when no source has a value.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                List<string> values = new List<string>();
                string value;
                if (!string.IsNullOrEmpty(CurrentSiteProperty))
                {
                    value = SelectWebPropertyEditor.GetValueForProperty(CurrentSiteProperty, SPContext.Current.Web);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
                if (!string.IsNullOrEmpty(ParentSiteProperty) && (MultipleValueHandling != FilterMultipleValueHandling.SendFirst || values.Count == 0))
                {
                    // ParentWeb returns a new SPWeb object that the caller disposes, which the
                    // using block does here.
                    using (SPWeb parentWeb = SPContext.Current.Web.ParentWeb)
                    {
                        if (parentWeb != null)
                        {
                            value = SelectWebPropertyEditor.GetValueForProperty(ParentSiteProperty, parentWeb);
                            if (!string.IsNullOrEmpty(value))
                            {
                                return value;
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(RootSiteProperty) && (MultipleValueHandling != FilterMultipleValueHandling.SendFirst || values.Count == 0))
                {
                    // RootWeb belongs to the context site, so it is not disposed here.
                    SPWeb rootWeb = SPContext.Current.Site.RootWeb;
                    value = SelectWebPropertyEditor.GetValueForProperty(RootSiteProperty, rootWeb);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
                return null;
            }

        }
        #endregion

        #region ITransformableFilterValues

        public bool AllowAllValue
        {
            get { return false; }
        }

        public bool AllowEmptyValue
        {
            get { return false; }
        }

        public bool AllowMultipleValues
        {
            get { return true; }
        }

        public string ParameterName
        {
            get { return "FilterValue"; }
        }

        /// <summary>
        /// Collects non-empty values in the order current, parent, root. Under SendFirst the parent
        /// and root lookups are skipped once values holds an entry, so at most one value is found.
        /// If nothing is found the result is null rather than an empty collection.
        /// </summary>
        public ReadOnlyCollection<string> ParameterValues
        {
            get
            {
                List<string> values = new List<string>();

                string value;
                if (!string.IsNullOrEmpty(CurrentSiteProperty))
                {
                    value = SelectWebPropertyEditor.GetValueForProperty(CurrentSiteProperty, SPContext.Current.Web);
                    if (!string.IsNullOrEmpty(value))
                    {
                        values.Add(value);
                    }
                }
                if (!string.IsNullOrEmpty(ParentSiteProperty) && (MultipleValueHandling != FilterMultipleValueHandling.SendFirst || values.Count == 0))
                {
                    // The parent SPWeb is disposed after its value is read.
                    using (SPWeb parentWeb = SPContext.Current.Web.ParentWeb)
                    {
                        if (parentWeb != null)
                        {
                            value = SelectWebPropertyEditor.GetValueForProperty(ParentSiteProperty, parentWeb);
                            if (!string.IsNullOrEmpty(value))
                            {
                                values.Add(value);
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(RootSiteProperty) && (MultipleValueHandling != FilterMultipleValueHandling.SendFirst || values.Count == 0))
                {
                    // RootWeb is left undisposed here as well.
                    SPWeb rootWeb = SPContext.Current.Site.RootWeb;
                    value = SelectWebPropertyEditor.GetValueForProperty(RootSiteProperty, rootWeb);
                    if (!string.IsNullOrEmpty(value))
                    {
                        values.Add(value);
                    }
                }

                if (values.Count > 0)
                {
                    // A single value is sent as-is under every handling mode. With values "A", "B"
                    // and "C", SendAll sends all three.
                    if (values.Count == 1 || MultipleValueHandling == FilterMultipleValueHandling.SendAll)
                    {
                        return new ReadOnlyCollection<string>(values);
                    }
                    if (MultipleValueHandling == FilterMultipleValueHandling.Combine)
                    {
                        string result = string.Empty;
                        foreach (string v in values)
                        {

                            // Each value is followed by the separator. With "A", "B" and ";" this
                            // gives "A;B;" before the trim.
                            result += string.Format("{0}{1}", v, ValueSeparator);
                        }
                        // Only the one separator after the last value is removed.
                        result = result.Substring(0, result.Length - (ValueSeparator ?? string.Empty).Length);
                        // The joined string, for example "A;B", is sent as a single value.
                        return new ReadOnlyCollection<string>(new List<string> { result });
                    }
                }
                return null;
            }
        }

        #endregion
    }
}
