<%@ Control Language="C#" Inherits="TALNEDOR.SharePointObjects.WebControls.SiteInfo" %>
<p>Site: <asp:Label id="labelSiteTitle" runat="server" /> &mdash; last indexed: <asp:Label id="labelIndexed" runat="server" />
   <asp:LinkButton id="runIndex" runat="server" Text="Run index" /></p>
