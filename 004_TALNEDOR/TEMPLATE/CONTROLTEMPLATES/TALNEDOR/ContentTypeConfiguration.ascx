<%@ Control Language="C#" Inherits="TALNEDOR.WebParts.ContentTypeConfiguration" %>
<%@ Register TagPrefix="TALNEDOR" Namespace="TALNEDOR.WebParts.Shared.WebControls" Assembly="TALNEDOR" %>
<asp:Panel id="panelDatasource" runat="server">
  <asp:Table id="tableDatasource" runat="server">
    <asp:TableRow><asp:TableCell><asp:Label id="labelContentTypeGroup" runat="server" Text="Content type group" /></asp:TableCell>
      <asp:TableCell><TALNEDOR:SortDropDownList id="selectContentTypeGroup" runat="server" AutoPostBack="true" OnSelectedIndexChanged="selectContentTypeGroup_SelectedIndexChanged" /></asp:TableCell></asp:TableRow>
    <asp:TableRow><asp:TableCell><asp:Label id="labelContentType" runat="server" Text="Content type" /></asp:TableCell>
      <asp:TableCell><TALNEDOR:SortDropDownList id="selectContentType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="selectContentType_SelectedIndexChanged" /></asp:TableCell></asp:TableRow>
    <asp:TableRow><asp:TableCell><asp:Label id="labelScope" runat="server" Text="Scope" /></asp:TableCell>
      <asp:TableCell><asp:RadioButtonList id="selectScope" runat="server">
        <asp:ListItem Value="0" Text="This site" />
        <asp:ListItem Value="1" Text="This site and below" />
        <asp:ListItem Value="2" Text="The whole site collection" />
      </asp:RadioButtonList></asp:TableCell></asp:TableRow>
    <asp:TableRow><asp:TableCell><asp:Label id="labelincludeDescending" runat="server" Text="Include descending content types" /></asp:TableCell>
      <asp:TableCell><asp:CheckBox id="cbkIncludeDescending" runat="server" /></asp:TableCell></asp:TableRow>
    <asp:TableRow><asp:TableCell><asp:Label id="labelSelectListType" runat="server" Text="List type" /></asp:TableCell>
      <asp:TableCell><TALNEDOR:SortDropDownList id="selectListType" runat="server" /></asp:TableCell></asp:TableRow>
    <asp:TableRow><asp:TableCell><asp:Label id="labelDisplayOption" runat="server" Text="Display" /></asp:TableCell>
      <asp:TableCell><asp:Label id="labelJustSearchOnQuery" runat="server" Text="Show items only when a filter sends a value" /> <asp:CheckBox id="cbkJustSearchOnQuery" runat="server" /><br />
        <asp:CheckBox id="cbkFilterInverse" runat="server" Text="Show the items that do not match the filters" /></asp:TableCell></asp:TableRow>
  </asp:Table>
</asp:Panel>
