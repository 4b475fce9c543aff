<%@ Page Language="C#" MasterPageFile="~/_layouts/dialog.master" Inherits="TALNEDOR.WebParts.ContentByTypeEditor" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="TALNEDOR" TagName="ContentTypeConfiguration" Src="~/_controltemplates/TALNEDOR/ContentTypeConfiguration.ascx" %>
<%@ Register TagPrefix="TALNEDOR" TagName="FieldsConfiguration" Src="~/_controltemplates/TALNEDOR/FieldsConfiguration.ascx" %>
<%@ Register TagPrefix="TALNEDOR" TagName="GridConfiguration" Src="~/_controltemplates/TALNEDOR/GridConfiguration.ascx" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Content By Type</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogHeaderPageTitle" runat="server">
  <asp:Image id="pickerIcon" runat="server" /> <asp:Literal id="dialogTitle" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogDescription" runat="server">
  <asp:Literal id="dialogDescription" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogBodySection" runat="server">
  <SharePoint:FormDigest runat="server" />
  <script type="text/javascript">
    function ConfigurationSaved() { window.returnValue = true; window.close(); }
    function ReceiveServerData(arg, context) { }
  </script>
  <h2>Data source</h2>
  <TALNEDOR:ContentTypeConfiguration id="contentTypeConfiguration" runat="server" />
  <h2>Fields</h2>
  <TALNEDOR:FieldsConfiguration id="fieldsConfiguration" runat="server" />
  <asp:Panel id="panelGrid" runat="server">
    <h2>Display</h2>
    <TALNEDOR:GridConfiguration id="gridConfiguration" runat="server" />
  </asp:Panel>
</asp:Content>
