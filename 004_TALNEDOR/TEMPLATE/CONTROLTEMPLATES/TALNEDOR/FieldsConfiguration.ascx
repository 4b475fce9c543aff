<%@ Control Language="C#" Inherits="TALNEDOR.WebParts.FieldsConfiguration" %>
<p>Fields to show:</p>
<asp:CheckBoxList id="selectFields" runat="server" />
<p>Field that links to the item: <asp:DropDownList id="selectItemLink" runat="server" /></p>
