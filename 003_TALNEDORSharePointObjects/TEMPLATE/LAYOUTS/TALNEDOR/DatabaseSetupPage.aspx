<%@ Page Language="C#" Inherits="TALNEDOR.SharePointObjects.DatabaseSetupPage" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>SharePoint Objects database</title></head>
<body>
<form id="formDatabaseSetup" runat="server">
  <h1>SharePoint Objects database</h1>
  <p><asp:Label id="labelStatus" runat="server" /></p>
  <table>
    <tr><td>Version:</td><td><asp:Label id="labelVersion" runat="server" /></td></tr>
    <tr><td>Created:</td><td><asp:Label id="labelCreated" runat="server" /></td></tr>
    <tr><td>Created by:</td><td><asp:Label id="labelCreatedBy" runat="server" /></td></tr>
    <tr><td>Licence type:</td><td><asp:Label id="labelLicenseType" runat="server" /></td></tr>
    <tr><td>End date:</td><td><asp:Label id="labelEndDate" runat="server" /></td></tr>
    <tr><td>Database:</td><td><asp:Label id="labelDatabase" runat="server" /></td></tr>
    <tr><td>Server:</td><td><asp:Label id="labelServer" runat="server" /></td></tr>
  </table>
  <SharePoint:InputFormSection id="licensingSection" runat="server" Title="Licensing" />
  <asp:Button id="buttonCreatePage" runat="server" Text="Create" />
  <asp:Button id="buttonDelete" runat="server" Text="Delete" />
  <asp:Button id="buttonCancel" runat="server" Text="Cancel" />
</form>
</body>
</html>
