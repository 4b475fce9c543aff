<%@ Control Language="C#" Inherits="TALNEDOR.WebParts.FieldsConfiguration" %>
<p>Fields to show:</p>
<asp:CheckBoxList id="selectFields" runat="server" />
<p>Field that links: <asp:DropDownList id="selectItemLink" runat="server" /> to its
  <asp:DropDownList id="selectLinkTarget" runat="server">
    <asp:ListItem Value="LinkUrl" Text="item" />
    <asp:ListItem Value="LinkUrlList" Text="list" />
    <asp:ListItem Value="LinkUrlFolder" Text="folder" />
    <asp:ListItem Value="LinkUrlWeb" Text="web" />
  </asp:DropDownList></p>
