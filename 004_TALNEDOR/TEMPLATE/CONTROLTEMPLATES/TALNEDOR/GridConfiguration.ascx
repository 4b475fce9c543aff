<%@ Control Language="C#" Inherits="TALNEDOR.WebParts.GridConfiguration" %>
<table>
  <tr><td>Items per page (0: no paging)</td><td><asp:TextBox id="editPageSize" runat="server" Columns="4" /></td></tr>
  <tr><td>Pager</td><td><asp:DropDownList id="selectPagerMode" runat="server" /></td></tr>
  <tr><td>Maximum number of items (0: all)</td><td><asp:TextBox id="editMaximumItems" runat="server" Columns="4" /></td></tr>
  <tr><td>Group by</td><td><asp:DropDownList id="selectGroupBy" runat="server" /></td></tr>
  <tr><td>Sort by</td><td><asp:DropDownList id="selectSortBy" runat="server" />
    <asp:DropDownList id="selectSortOrder" runat="server"><asp:ListItem Value="asc" Text="Ascending" /><asp:ListItem Value="desc" Text="Descending" /></asp:DropDownList></td></tr>
  <tr><td>Page the data source itself</td><td><asp:CheckBox id="cbkCustomPaging" runat="server" /></td></tr>
  <tr><td>Open all links in a new window</td><td><asp:CheckBox id="cbkOpenLinksInNewWindow" runat="server" /></td></tr>
</table>
