/*
 * Backs a configuration control where an editor picks a content type group and content type, a
 * scope, whether to include descending items, a list template, and two search flags. The choices
 * are stored in CurrentConfiguration, mostly as CustomProperties under the keys "contenttype",
 * "includedescending", "scope" and "listservertemplate". OnPreRender rebuilds the drop-downs on
 * every request from the web's available content types and the root web's list templates, then
 * restores the selections. ReadConfiguration copies the stored values into the controls on the
 * first request only. The selection handlers write back to the configuration, make Datasource
 * reread it and raise SelectedContentTypeChanged. Handlers catch their exceptions into _exception,
 * and Render reports it.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using TALNEDOR.WebParts.Shared.WebControls;
using Microsoft.SharePoint;
using TALNEDOR.SharePoint.Shared;

namespace TALNEDOR.WebParts
{
    /// <summary>
    /// This class provides the backend for the (reuseable) content type configuration control.
    /// </summary>
    public class ContentTypeConfiguration : ConfigurationControl
    {
        protected Panel panelDatasource;
        protected System.Web.UI.WebControls.Table tableDatasource;
        protected Label labelContentTypeGroup;
        protected SortDropDownList selectContentTypeGroup;
        protected Label labelContentType;
        protected SortDropDownList selectContentType;
        protected Label labelScope;
        protected RadioButtonList selectScope;
        protected Label labelincludeDescending;
        protected CheckBox cbkIncludeDescending;
        protected Label labelSelectListType;
        protected SortDropDownList selectListType;
        protected Label labelDisplayOption;
        protected Label labelJustSearchOnQuery;
        protected CheckBox cbkJustSearchOnQuery;
        protected CheckBox cbkFilterInverse;

        /// <summary>
        /// Content type ID prefixes that are listed even when the type is hidden. Matching is by
        /// prefix, so a content type whose ID extends one of these also qualifies.
        /// </summary>
        private string[] _supportedHiddenTypes = new string[] {"0x010108", "0x0102", "0x010801", "0x0109", "0x0110", "0x0111"};
        /// <summary>
        /// Last exception caught by any handler during the request; Render writes it out.
        /// </summary>
        private Exception _exception;

        /// <summary>
        /// Raised after the configuration and Datasource have been updated for a new group or
        /// content type.
        /// </summary>
        public event EventHandler SelectedContentTypeChanged;

        /// <summary>
        /// A new group clears the content type: the drop-down goes back to the "-1" placeholder,
        /// and "-1" is written to the "contenttype" property before Datasource rereads the
        /// configuration. Other settings are not written here.
        /// </summary>
        protected void selectContentTypeGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                SelectedGroup = selectContentTypeGroup.SelectedValue;
                selectContentType.SelectedValue = "-1";
                WriteSelectedContentType();
                Datasource.ReadConfiguration(CurrentConfiguration);
                
                if (SelectedContentTypeChanged != null)
                {
                    SelectedContentTypeChanged(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                _exception = ex;
            }
        }

        /// <summary>
        /// Kept in ViewState because OnPreRender clears and refills the group list on each request;
        /// an unset value reads as an empty string.
        /// </summary>
        private string SelectedGroup
        {
            get { return ((ViewState["selectedGroup"] ?? string.Empty) as string); }
            set { ViewState["selectedGroup"] = value; }
        }
        
        /// <summary>
        /// Only acts when Datasource is a DatasourceContentType whose current ContentTypeName
        /// differs from the selection, so picking the same type again does nothing. The content
        /// type and the other settings are written first so that Datasource.ReadConfiguration and
        /// the event listeners see the new values.
        /// </summary>
        protected void selectContentType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (Datasource != null && Datasource is DatasourceContentType)
                {
                    string selectedType = ((DatasourceContentType)Datasource).ContentTypeName;
                    if (selectedType != selectContentType.SelectedValue)
                    {
                        WriteSelectedContentType();
                        WriteConfiguration();
                        Datasource.ReadConfiguration(CurrentConfiguration);

                        if (SelectedContentTypeChanged != null)
                        {
                            SelectedContentTypeChanged(this, new EventArgs());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _exception = ex;
            }
        }

        /// <summary>
        /// Adds the "contenttype" property or updates it; when the placeholder is selected, "-1" is
        /// stored.
        /// </summary>
        private void WriteSelectedContentType()
        {
            string contentTypeName = selectContentType.SelectedValue;
            
            if (!CurrentConfiguration.CustomProperties.Contains("contenttype")) CurrentConfiguration.CustomProperties.Add(new CustomProperty("contenttype", contentTypeName));
            else CurrentConfiguration.CustomProperties["contenttype"].Value = contentTypeName;
        }

        /// <summary>
        /// Writes the list's configuration on webpart level.
        /// </summary>
        public void WriteConfiguration()
        {
            try
            {
                // Without a configuration nothing is written and no error is raised.
                if (CurrentConfiguration == null) { return; }

                if (!CurrentConfiguration.CustomProperties.Contains("includedescending")) CurrentConfiguration.CustomProperties.Add(new CustomProperty("includedescending", cbkIncludeDescending.Checked ? "true" : "false"));
                else CurrentConfiguration.CustomProperties["includedescending"].Value = cbkIncludeDescending.Checked ? "true" : "false";

                // When no scope is selected, the previously stored scope is kept unchanged.
                if (!string.IsNullOrEmpty(selectScope.SelectedValue))
                {
                    if (!CurrentConfiguration.CustomProperties.Contains("scope")) CurrentConfiguration.CustomProperties.Add(new CustomProperty("scope", selectScope.SelectedValue));
                    else CurrentConfiguration.CustomProperties["scope"].Value = selectScope.SelectedValue;
                }

                // Stores the value of the selected template, the Type attribute or the name built
                // in OnPreRender, or "-1" for the placeholder.
                if (!CurrentConfiguration.CustomProperties.Contains("listservertemplate")) CurrentConfiguration.CustomProperties.Add(new CustomProperty("listservertemplate", selectListType.SelectedValue));
                else CurrentConfiguration.CustomProperties["listservertemplate"].Value = selectListType.SelectedValue;

                CurrentConfiguration.JustSearchOnQuery = cbkJustSearchOnQuery.Checked;
                CurrentConfiguration.FilterInverse = cbkFilterInverse.Checked;
            }
            catch (Exception ex)
            {
                _exception = ex;
            }
        }

        /// <summary>
        /// Compares the content type ID as text, case-insensitively; an ID beginning with "0x0109"
        /// matches the fourth prefix.
        /// </summary>
        private bool HiddenTypeSupported(SPContentType ct)
        {
            for (int i = 0; i < this._supportedHiddenTypes.Length; i++)
            {
                if (ct.Id.ToString().ToLower().StartsWith(this._supportedHiddenTypes[i].ToLower())) return true;
            }

            return false;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Without a web the lists are not rebuilt and the stored configuration is not read.
            if (Web == null) return;

            try
            {
                // The selection is read before the list is cleared below. If nothing real is
                // selected, the stored content type is used instead.
                string ct = selectContentType.SelectedValue;
                if ((string.IsNullOrEmpty(ct) || ct == "-1") && CurrentConfiguration.CustomProperties.Contains("contenttype")) ct = CurrentConfiguration.CustomProperties["contenttype"].Value;
                
                // When ViewState has no group yet, as on the first request, the group comes from
                // the first available content type whose name matches case-insensitively.
                if (string.IsNullOrEmpty(SelectedGroup) && !string.IsNullOrEmpty(ct) && ct != "-1")
                {
                    foreach (SPContentType contentType in Web.AvailableContentTypes)
                    {
                        if (string.Compare(contentType.Name, ct, true) == 0)
                        {
                            SelectedGroup = contentType.Group;
                            break;
                        }
                    }
                }

                // Both lists are rebuilt on every request, which drops their earlier items and
                // selections; the values saved above are used to restore them.
                selectContentType.Items.Clear();
                selectContentType.Items.Add(new ListItem("-- Select a content type --", "-1"));

                selectContentTypeGroup.Items.Clear();
                selectContentTypeGroup.Items.Add(new ListItem("-- Select a group --", "-1"));

                for (int i = 0; i < Web.AvailableContentTypes.Count; i++)
                {
                    SPContentType contentType = Web.AvailableContentTypes[i];
                    // Lists a type that is neither hidden nor in the "_Hidden" group, or whose ID
                    // matches a supported prefix.
                    if ((!contentType.Hidden && contentType.Group != "_Hidden") || HiddenTypeSupported(contentType))
                    {
                        // Add content type group
                        ListItem groupItem = new ListItem(contentType.Group);
                        // ListItem equality compares text and value, so each group name is added
                        // only once.
                        if (!selectContentTypeGroup.Items.Contains(groupItem)) selectContentTypeGroup.Items.Add(groupItem);
                        
                        // Add content types
                        if (SelectedGroup == contentType.Group)
                        {
                            ListItem typeItem = new ListItem(contentType.Name, contentType.Name);
                            selectContentType.Items.Add(typeItem);
                            typeItem.Selected = string.Compare(ct, typeItem.Value, true) == 0;
                        }
                    }
                }

                // Setting SelectedValue to a value that is not in the list throws, so the group is
                // selected only when it is present.
                if (!string.IsNullOrEmpty(SelectedGroup) && selectContentTypeGroup.Items.FindByValue(SelectedGroup) != null) selectContentTypeGroup.SelectedValue = SelectedGroup;

                // Saved before Clear so the user's choice can be selected again after the list is
                // refilled.
                string selectedListType = selectListType.SelectedValue;
                selectListType.Items.Clear();
                selectListType.Items.Add(new ListItem("-- Select a list template --", "-1"));

                // RootWeb belongs to the site, so it is not disposed here.
                SPWeb rootWeb = Web.Site.RootWeb;
                SPListTemplateCollection templates = rootWeb.ListTemplates;
                foreach (SPListTemplate template in templates)
                {
                    // The item value is the Type attribute from the template's schema XML when it
                    // is present, otherwise the template name; this value is what
                    // WriteConfiguration stores.
                    string templateId = template.Name;
                    System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                    xml.LoadXml(template.SchemaXml);
                    System.Xml.XmlAttribute xmlAttr = xml.DocumentElement.Attributes["Type"];
                    if (xmlAttr != null) templateId = xmlAttr.InnerXml;
                    selectListType.Items.Add(new ListItem(template.Name, templateId));
                }
                selectListType.SelectedValue = selectedListType;

                // Runs after the lists are filled, so the stored values can find their items. On
                // postbacks the controls keep what the user chose.
                if (!Page.IsPostBack)
                {
                    ReadConfiguration();
                }
            }
            catch (Exception ex)
            {
                _exception = ex;
            }
        }

        /// <summary>
        /// Reads the list's configuration on webpart level.
        /// </summary>
        public void ReadConfiguration()
        {
            try
            {
                // Without a configuration the controls keep their current values.
                if (CurrentConfiguration == null) { return; }

                if (CurrentConfiguration.CustomProperties.Contains("contenttype"))
                {
                    selectContentType.SelectedValue = CurrentConfiguration.CustomProperties["contenttype"].Value;
                }
                
                // Checked only when the stored value is "true" in any letter case; a missing
                // property leaves the box unchecked.
                cbkIncludeDescending.Checked = (CurrentConfiguration.CustomProperties.Contains("includedescending") && CurrentConfiguration.CustomProperties["includedescending"].Value.ToLower() == "true");
                
                // Scope and list template are changed only when they are stored, so other controls
                // keep their defaults.
                if (CurrentConfiguration.CustomProperties.Contains("scope")) selectScope.SelectedValue = CurrentConfiguration.CustomProperties["scope"].Value;
                if (CurrentConfiguration.CustomProperties.Contains("listservertemplate")) selectListType.SelectedValue = CurrentConfiguration.CustomProperties["listservertemplate"].Value;

                cbkJustSearchOnQuery.Checked = CurrentConfiguration.JustSearchOnQuery;
                cbkFilterInverse.Checked = CurrentConfiguration.FilterInverse;
            }
            catch (Exception ex)
            {
                _exception = ex;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                // A failure while rendering replaces any exception captured earlier in the
                // request.
                base.Render(writer);
            }
            catch (Exception ex)
            {
                _exception = ex;
            }

            // Any exception caught during this request, in any handler, is written to the page
            // with its encoded message, and to the trace log with its stack trace.
            if (_exception != null)
            {
                writer.WriteLine(string.Format("Error: {0}.", System.Web.HttpUtility.HtmlEncode(_exception.Message)));
                System.Diagnostics.Trace.WriteLine(string.Format("Error: {0} - {1}.", _exception.Message, _exception.StackTrace));
                // Only the first inner exception is reported; deeper ones are not.
                if (_exception.InnerException != null)
                {
                    writer.WriteLine(string.Format("Error: {0}.", System.Web.HttpUtility.HtmlEncode(_exception.InnerException.Message)));
                    System.Diagnostics.Trace.WriteLine(string.Format("Error: {0} - {1}.", _exception.InnerException.Message, _exception.InnerException.StackTrace));
                }
            }
        }
    }
}
