<%@ Page Language="C#" Inherits="TALNEDOR.SharePointObjects.SecurityBluePrint.Pages.CreateBluePrintsTimerJobSettings" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Security blueprint timer job</title></head>
<body>
<form id="formCreateBluePrintsTimerJob" runat="server">
  <h1>Security blueprint timer job</h1>
  <p>Web application: <SharePoint:WebApplicationSelector id="selectWebApplication" runat="server" OnContextChange="OnSelectorContextChange" /></p>
  <p><asp:Label id="labelStatus" runat="server" /></p>
  <p>Title: <asp:TextBox id="editTitle" runat="server" Columns="70" /></p>
  <p>Schedule: <SharePoint:SchedulePicker id="schedulePicker" runat="server" /></p>
  <p>Library site URL:<br /><asp:TextBox id="editLibrarySiteUrl" runat="server" Columns="70" /></p>
  <p>End points, one per line:<br /><asp:TextBox id="editEndPoints" runat="server" TextMode="MultiLine" Rows="5" Columns="70" /></p>
  <asp:Button id="buttonOK" runat="server" Text="OK" OnClick="buttonOK_Click" />
  <asp:Button id="buttonCancel" runat="server" Text="Cancel" OnClick="buttonCancel_Click" />
</form>
</body>
</html>
