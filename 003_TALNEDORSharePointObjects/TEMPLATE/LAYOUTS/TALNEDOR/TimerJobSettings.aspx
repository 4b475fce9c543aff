<%@ Page Language="C#" Inherits="TALNEDOR.SharePointObjects.TimerJobSettings" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>SharePoint Objects timer job</title></head>
<body>
<form id="formTimerJobSettings" runat="server">
  <h1>SharePoint Objects timer job</h1>
  <p>Web application: <SharePoint:WebApplicationSelector id="selectWebApplication" runat="server" OnContextChange="OnSelectorContextChange" /></p>
  <p><asp:Label id="labelStatus" runat="server" /></p>
  <p>Title: <asp:TextBox id="editTitle" runat="server" Columns="70" /></p>
  <p>Schedule: <SharePoint:SchedulePicker id="schedulePicker" runat="server" /></p>
  <asp:Button id="buttonOK" runat="server" Text="OK" OnClick="buttonOK_Click" />
  <asp:Button id="buttonCancel" runat="server" Text="Cancel" OnClick="buttonCancel_Click" />
</form>
</body>
</html>
