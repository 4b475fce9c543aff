<%@ Page Language="C#" Inherits="Example.Host.WebPartPage" %>
<html>
<head><title>Web part page</title></head>
<body>
<form id="formWebParts" runat="server">
  <div id="zone"><asp:PlaceHolder id="zone" runat="server" /></div>
  <h2>Connections</h2>
  <ul id="connections"><asp:PlaceHolder id="connections" runat="server" /></ul>
  <div id="editorZone"><asp:PlaceHolder id="editorZone" runat="server" /></div>
</form>
</body>
</html>
