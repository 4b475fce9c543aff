<%@ Page Language="C#" Inherits="TALNEDOR.SharePoint.Shared.TALNEDORRedirect" %>
