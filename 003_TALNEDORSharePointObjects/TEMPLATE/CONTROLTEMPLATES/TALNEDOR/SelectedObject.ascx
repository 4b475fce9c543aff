<%@ Control Language="C#" Inherits="TALNEDOR.SharePointObjects.WebControls.SelectedObject" %>
<p>Selected: <asp:HyperLink id="linkSelectedSiteObject" runat="server" /></p>
<p><asp:CheckBox id="indexObject" runat="server" Text="Index" />
   <asp:CheckBox id="indexItems" runat="server" Text="Index items" /></p>
<p><asp:Label id="labelIndexScope" runat="server" Text="Index scope:" /> <asp:DropDownList id="selectIndexScope" runat="server" />
   <asp:Label id="labelindexBy" runat="server" Text="Index by:" /> <asp:DropDownList id="selectIndexBy" runat="server" /></p>
<asp:Button id="buttonSaveOptions" runat="server" Text="Save" />
