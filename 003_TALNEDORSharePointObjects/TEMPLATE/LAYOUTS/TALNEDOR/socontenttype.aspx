<%@ Page Language="C#" Inherits="TALNEDOR.SharePointObjects.ContentTypePage" %>
<%@ Register TagPrefix="SO" TagName="SiteObjectGrid" Src="~/_controltemplates/TALNEDOR/siteobjectgrid.ascx" %>
<%@ Register TagPrefix="SO" TagName="SelectedObject" Src="~/_controltemplates/TALNEDOR/SelectedObject.ascx" %>
<%@ Register TagPrefix="SO" TagName="ObjectReferenceGrid" Src="~/_controltemplates/TALNEDOR/ObjectReferenceGrid.ascx" %>
<%@ Register TagPrefix="SO" TagName="SiteInfo" Src="~/_controltemplates/TALNEDOR/SiteInfo.ascx" %>
<html>
<head><title>Content types</title></head>
<body>
<form id="formSiteObjects" runat="server">
  <h1>Content types</h1>
  <SO:SiteInfo id="siteInfo" runat="server" />
  <asp:Table runat="server" Width="100%">
    <asp:TableRow>
      <asp:TableCell VerticalAlign="Top"><SO:SiteObjectGrid id="siteObjectGrid" runat="server" /></asp:TableCell>
      <asp:TableCell VerticalAlign="Top"><SO:SiteObjectGrid id="siteObjectGridIndexed" runat="server" /></asp:TableCell>
    </asp:TableRow>
    <asp:TableRow id="rowSiteObjectOptionsHeader" runat="server"><asp:TableCell ColumnSpan="2"><h3>Index options</h3></asp:TableCell></asp:TableRow>
    <asp:TableRow id="rowSiteObjectOptions" runat="server"><asp:TableCell ColumnSpan="2"><SO:SelectedObject id="selectedObject" runat="server" /></asp:TableCell></asp:TableRow>
  </asp:Table>
  <SO:ObjectReferenceGrid id="referenceList" runat="server" />
</form>
</body>
</html>
