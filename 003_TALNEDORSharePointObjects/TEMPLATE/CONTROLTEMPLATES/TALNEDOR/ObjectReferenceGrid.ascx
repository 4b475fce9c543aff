<%@ Control Language="C#" Inherits="TALNEDOR.SharePointObjects.WebControls.ObjectReferenceGrid" %>
<%@ Register TagPrefix="SO" Namespace="TALNEDOR.SharePointObjects.WebControls" Assembly="TALNEDOR.SharePointObjects" %>
<h3><asp:Label id="labelTitle" runat="server" /></h3>
<p>Type: <asp:DropDownList id="selectReferenceType" runat="server" />
   Scope: <asp:DropDownList id="selectScope" runat="server" />
   Search: <asp:TextBox id="searchReferences" runat="server" /></p>
<p><asp:Label id="labelSelectComment" runat="server" /></p>
<SO:SortGrid id="gridReferences" runat="server" />
