<%@ Control Language="C#" Inherits="TALNEDOR.SharePointObjects.WebControls.SiteObjectGrid" %>
<%@ Register TagPrefix="SO" Namespace="TALNEDOR.SharePointObjects.WebControls" Assembly="TALNEDOR.SharePointObjects" %>
<h3><asp:Label id="labelTitle" runat="server" /></h3>
<asp:Table runat="server">
  <asp:TableRow id="rowHelp" runat="server"><asp:TableCell ColumnSpan="2"><asp:Label id="labelHelp" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow id="rowGroup" runat="server"><asp:TableCell>Group:</asp:TableCell><asp:TableCell><asp:DropDownList id="selectGroup" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow id="rowSearch" runat="server"><asp:TableCell>Search:</asp:TableCell><asp:TableCell><asp:TextBox id="searchSiteObject" runat="server" /></asp:TableCell></asp:TableRow>
</asp:Table>
<SO:SortGrid id="grid" runat="server" />
