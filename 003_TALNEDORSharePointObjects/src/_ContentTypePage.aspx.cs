/*
 * Shows the content types of the current SharePoint web in a sortable grid and, for the selected
 * one, lists the objects that reference it, filtered by reference type, scope and search text.
 * OnLoad builds the grid columns, loads the content type list using the group drop-down and search
 * box, then sets up and queries the reference grid. A row selection event, raised after OnLoad,
 * queries references again for the new key. OnPreRender sorts both lists, binds them and restores
 * the highlighted row from the stored key. Site index status and licensing rows are filled on
 * every load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

using TALNEDOR.SharePointObjects.WebControls;

namespace TALNEDOR.SharePointObjects {
  public class _ContentTypePage : SOPageBase {
    protected SortGrid grid;
    protected SortGrid gridReferences;
    protected Button buttonIndex;
    protected DropDownList selectGroup;
    protected Label labelSiteTitle;
    protected Label labelIndexed;
    protected CheckBox indexItems;
    protected CheckBox indexItemsSub;

    protected Label labelSelectComment;
    protected TableRow rowLicensingHeader;
    protected TableRow rowLicensingInfo;
    protected Label labelLicenseInfo;

    protected TextBox searchContentType;
    protected TextBox searchReferences;
    protected DropDownList selectReferenceType;
    protected DropDownList selectScope;
    protected TextBox saveIDs;

    private ContentTypeList _contentTypeList;

    protected override void OnLoad(EventArgs e) {
      base.OnLoad(e);

      // Hidden with an inline style rather than Visible = false, so the text box is still rendered
      // and its value still posts back.
      saveIDs.Attributes.Add("style", "display:none");
      // With "Id" as the data key, SelectedDataKey.Value in grid_SelectedIndexChanged is the
      // content type Id, which GetItemById and the PreRender row match both use.
      grid.Grid.DataKeyNames = new string[] { "Id" };
      grid.Grid.AutoGenerateColumns = false;
      grid.Grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);

      CreateColumns();
      _details = new DetailList();
      _contentTypeList = new ContentTypeList(VersionInfo.License.LicensingMode, SPContext.Current.Site, SPContext.Current.Web, SPFarm.Local.Id, Database);
      // Reads the group and search text posted with this request, so changing either control
      // reloads the list on that postback.
      _contentTypeList.LoadFromWeb(selectGroup.SelectedValue, searchContentType.Text);

      grid.Grid.DataSource = _contentTypeList.Items;

      // Default sort is by name until the user sorts by another column.
      if (grid.GridSortExpression == string.Empty)
        grid.GridSortExpression = "Name";

      buttonIndex.Click += new EventHandler(buttonIndex_Click);
      SetupGroups();

      // SetupReferences hides the reference grid, and GetLicensingInfo below shows it again for
      // demo and full licenses, so this order decides its final visibility.
      SetupReferences();
      // Uses the key stored before this request; a new row selection is handled later by
      // grid_SelectedIndexChanged.
      GetReferences();
      GetSiteInfo();
      GetLicensingInfo();
    }

    private void GetSiteInfo() {      
      labelSiteTitle.Text = SPContext.Current.Web.Title;

      SiteInfoStore siteInfoStore = new SiteInfoStore(SPContext.Current.Site.ID, SPContext.Current.Web.ID,
        SPContext.Current.Site.WebApplication.Id, SPContext.Current.Site.WebApplication.Farm.Id, Database);

      // GetInfo returns false when no stored info is found for this site, and the red bold warning
      // is shown instead.
      if (siteInfoStore.GetInfo()) {
        // The web's locale is the format provider, so Indexed is shown in the site's regional
        // format.
        labelIndexed.Text = String.Format(SPContext.Current.Web.Locale, "{0}", siteInfoStore.Indexed);
        labelIndexed.ForeColor = System.Drawing.Color.Green;
        labelIndexed.Font.Bold = false;
      }
      else {
        labelIndexed.Text = "This site has not been indexed.";
        labelIndexed.ForeColor = System.Drawing.Color.Red;
        labelIndexed.Font.Bold = true;
      }
    }

    private ObjectReferenceList _references;
    private void GetReferences() {
      // SelectedKey is the Id kept from an earlier selection.
      if (grid.SelectedKey != string.Empty) { // Nothing selected, no go.
        BaseObject item = _contentTypeList.GetItemById(grid.SelectedKey);

        if (item != null) {
          ObjectReferenceType referenceType = ObjectReferenceType.Unknown;
          // Drop-down values are enum names from ToString, so Enum.Parse maps them back; the empty
          // placeholder keeps Unknown.
          if (selectReferenceType.SelectedValue != string.Empty)
            referenceType = (ObjectReferenceType)Enum.Parse(typeof(ObjectReferenceType), selectReferenceType.SelectedValue);

          ObjectReferenceScope scope = ObjectReferenceScope.Farm;
          // On first load the Web item is preselected, so Web is the usual scope; picking the
          // placeholder, whose value is empty, gives Farm.
          if (selectScope.SelectedValue != string.Empty)
            scope = (ObjectReferenceScope)Enum.Parse(typeof(ObjectReferenceScope), selectScope.SelectedValue);

          ObjectReferenceStore objectReferenceStore = new ObjectReferenceStore(SPContext.Current.Site.ID, SPContext.Current.Web.ID, VersionInfo.License.LicensingMode, Database);

          ObjectReferenceSelection selection = new ObjectReferenceSelection(scope, referenceType, item.Id, searchReferences.Text);
          _references = objectReferenceStore.GetObjectReferences(selection, 0);

          // When the store returns null, the reference grid keeps no data source and OnPreRender
          // skips binding it.
          if (_references != null) {
            gridReferences.Grid.DataSource = _references.Items;
            labelSelectComment.Text = "In the list below you will find...";
          }
        }
        else {
          labelSelectComment.Text = "Select one of the content types in the list.";
        }
      }
      else {
        labelSelectComment.Text = "Select one of the content types in the list.";
      }
    }

    private void GetLicensingInfo() {
      // Expired changes neither row nor the grid, so the reference grid stays hidden as
      // SetupReferences left it.
      switch (VersionInfo.License.LicensingMode) {
        case LicensingMode.Demo:
          rowLicensingHeader.Visible = true;
          rowLicensingInfo.Visible = true;
          labelLicenseInfo.Text = "You have a demo license; you will only see 5 objects, and 5 objects using the selected content type.";
          gridReferences.Visible = true;
          break;
        case LicensingMode.FullLicense:
          rowLicensingHeader.Visible = false;
          rowLicensingInfo.Visible = false;
          gridReferences.Visible = true;
          break;
        case LicensingMode.Expired:
          break;
      }
    }

    protected void buttonIndex_Click(object sender, EventArgs e) {
    }

    private void SaveSiteInfo() {
      // The root web belongs to the context site, so it is not disposed here.
      SPWeb webRoot = SPContext.Current.Site.RootWeb;
      SiteInfoStore siteInfoStore = new SiteInfoStore(SPContext.Current.Site.ID, SPContext.Current.Web.ID,
        SPContext.Current.Site.WebApplication.Id, SPContext.Current.Site.WebApplication.Farm.Id, SPContext.Current.Web.Title, SPContext.Current.Web.Url, webRoot.Title, webRoot.Url, Database);

      // Stores the current web's IDs, title and URL together with the root web's title and URL.
      siteInfoStore.SaveSiteInfo();
    }

    private void SetupReferences() {
      // Cleared first so rebuilding on every load starts from an empty column set.
      gridReferences.Grid.Columns.Clear();

      HyperLinkField link = new HyperLinkField();
      link.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      link.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
      // With format "{0}" the Url field value is used as the link target unchanged; _blank opens
      // it in a new window.
      link.DataNavigateUrlFields = new string[] { "Url" };
      link.DataNavigateUrlFormatString = "{0}";
      link.SortExpression = "Name";
      link.DataTextField = "Name";
      link.HeaderText = "Name";
      link.Target = "_blank";
      gridReferences.Grid.Columns.Add(link);

      BoundField bound = new BoundField();
      bound.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      bound.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
      bound.SortExpression = "ReferenceTypeDescription";
      bound.DataField = "ReferenceTypeDescription";
      bound.HeaderText = "Object type";
      bound.HtmlEncode = false;
      gridReferences.Grid.Columns.Add(bound);

      link = new HyperLinkField();
      link.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      link.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
      link.DataNavigateUrlFields = new string[] { "SiteUrl" };
      link.DataNavigateUrlFormatString = "{0}";
      // These sort expressions are what _references.Sort receives when the user sorts by this
      // column.
      link.SortExpression = "Site";
      link.DataTextField = "SiteTitle";
      link.Target = "_blank";
      link.HeaderText = "Site";
      gridReferences.Grid.Columns.Add(link);

      link = new HyperLinkField();
      link.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      link.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
      link.DataNavigateUrlFields = new string[] { "ListUrl" };
      link.DataNavigateUrlFormatString = "{0}";
      link.SortExpression = "List";
      link.DataTextField = "ListTitle";
      link.Target = "_blank";
      link.HeaderText = "List";
      gridReferences.Grid.Columns.Add(link);

      gridReferences.Visible = false;

      SetupReferenceSearch();
    }

    /// <summary>
    /// Build the search table.
    /// </summary>
    private void SetupReferenceSearch() {
      // The items added here persist across postbacks, so adding them again would duplicate them.
      if (!Page.IsPostBack) {
        //Build the Select Reference Type drop down.
        selectReferenceType.AutoPostBack = true;
        selectReferenceType.Items.Add(new ListItem("-- Select a reference type --", string.Empty));
        // Each item's value is the enum name, which GetReferences parses back.
        selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.ContentTypeList), ObjectReferenceType.ContentTypeList.ToString()));
        selectReferenceType.Items.Add(new ListItem(Globals.GetReferenceTypeDescription(ObjectReferenceType.ContentTypeListItem), ObjectReferenceType.ContentTypeListItem.ToString()));

        //Build the scope dropdown.
        selectScope.AutoPostBack = true;
        selectScope.Items.Add(new ListItem("-- Select a scope --", string.Empty));
        ListItem selected = new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.Web), ObjectReferenceScope.Web.ToString());
        selected.Selected = true;
        selectScope.Items.Add(selected);
        selectScope.Items.Add(new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.SiteCollection), ObjectReferenceScope.SiteCollection.ToString()));
        selectScope.Items.Add(new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.WebApplication), ObjectReferenceScope.WebApplication.ToString()));
        selectScope.Items.Add(new ListItem(Globals.GetScopeDescription(ObjectReferenceScope.Farm), ObjectReferenceScope.Farm.ToString()));

        //Setup text
        searchReferences.AutoPostBack = true;
        // Limits the search text to the shared name search length.
        searchReferences.MaxLength = Globals.NAMESEARCHLENGTH;
      }
    }

    protected Literal pageTitle;
    protected override void OnPreRender(EventArgs e) {
      base.OnPreRender(e);
      // Runs after all postback events, so the lists reflect any selection made during this
      // request.
      SetSecurityMessage(); // From the base class.

      // The list is sorted in place before binding, so the grid shows it in the chosen order.
      _contentTypeList.Sort(grid.GridSortExpression, grid.GridSortDirection);
      grid.DataBind();

      if (_references != null) {
        // References default to sorting by object type description.
        if (gridReferences.GridSortExpression == string.Empty)
          gridReferences.GridSortExpression = "ReferenceTypeDescription";
        _references.Sort(gridReferences.GridSortExpression, gridReferences.GridSortDirection);
        gridReferences.DataBind();
      }

      // Restores the highlight when a key is stored but the grid has no selected row; Ids are
      // compared ignoring case and the first match wins. If the key sits at position 3 of the
      // sorted list, SelectedIndex becomes 3; with no match it stays -1.
      if ((grid.SelectedKey != string.Empty) && (grid.Grid.SelectedIndex == -1)) {
        for (int x = 0; x < _contentTypeList.Items.Count; x++) {
          if (string.Compare(_contentTypeList.Items[x].Id, grid.SelectedKey, true) == 0) {
            grid.Grid.SelectedIndex = x;
            break;
          }
        }
      }
    }

    private DetailList _details;
    /// <summary>
    /// Create the drop down, but only on the first load. The Items collection is maintained in the view state.
    /// </summary>
    private void SetupGroups() {
      if (!Page.IsPostBack) {
        selectGroup.Items.Add(new ListItem("-- Select a group --", string.Empty));

        List<string> groupNames = new List<string>();
        // Group names are collected once each; for types in groups "B", "A", "B" the drop-down
        // becomes the placeholder, "A", "B".
        foreach(SPContentType type in SPContext.Current.Web.ContentTypes)
          if (!groupNames.Contains(type.Group))
            groupNames.Add(type.Group);
        groupNames.Sort();

        foreach(string groupName in groupNames)
          selectGroup.Items.Add(groupName);

        // Both controls post back on change, so OnLoad reloads the list with the new filter.
        selectGroup.AutoPostBack = true;
        searchContentType.AutoPostBack = true;
      }
    }

    private void grid_SelectedIndexChanged(object sender, EventArgs e) {
      // Stores the Id of the clicked row so it is kept across postbacks and used by GetReferences
      // and the PreRender row match.
      if (grid.Grid.SelectedIndex != -1)
        grid.SelectedKey = grid.Grid.SelectedDataKey.Value.ToString();
      GetReferences();
    }

    /// <summary>
    /// Create the columns in the grid.
    /// </summary>
    private void CreateColumns() {
      grid.Grid.Columns.Clear();

      TemplateField rowSelection = new TemplateField();
      rowSelection.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      // First column holds the row selection control and is kept narrow.
      rowSelection.ItemTemplate = new RowSelectColumn();
      rowSelection.HeaderText = string.Empty;
      rowSelection.ItemStyle.Width = 20;
      grid.Grid.Columns.Add(rowSelection);

      BoundField bound = new BoundField();
      bound.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      bound.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
      bound.DataField = "Name";
      bound.HeaderText = "Name";
      bound.SortExpression = "Name";
      // Names are HTML-encoded before display.
      bound.HtmlEncode = true;
      grid.Grid.Columns.Add(bound);
    }

    public string SelectedGroup {
      get {
        // Returns an empty string when the value was never set in view state.
        if (ViewState["SelectedGroup"] != null)
          return (ViewState["SelectedGroup"].ToString());
        return string.Empty;
      }
      set { ViewState["SelectedGroup"] = value; }
    }
  }
}
