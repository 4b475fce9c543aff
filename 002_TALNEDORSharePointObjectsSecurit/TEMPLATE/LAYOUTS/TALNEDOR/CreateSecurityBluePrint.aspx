<%@ Page Language="C#" Inherits="TALNEDOR.SharePointObjects.SecurityBluePrint.Pages.CreateSecurityBluePrint" %>
<html>
<head><title>Create security blueprint</title></head>
<body>
<form id="formCreateSecurityBluePrint" runat="server">
  <h1>Create security blueprint</h1>
  <p>Site: <asp:Label id="labelCurrentSite" runat="server" /> (<asp:Label id="labelUrl" runat="server" />)</p>
  <p>Library site URL (empty: this site; a site of this site collection; or the full URL of another site collection):<br />
    <asp:TextBox id="editLibrarySiteUrl" runat="server" Columns="70" /></p>
  <p>End points, one per line (the walk stops below a site whose URL ends with one):<br />
    <asp:TextBox id="editEndPoints" runat="server" TextMode="MultiLine" Rows="5" Columns="70" /></p>
  <asp:Button id="buttonCreateBluePrint" runat="server" Text="Create" />
  <asp:Button id="buttonCancel" runat="server" Text="Cancel" />
</form>
</body>
</html>
