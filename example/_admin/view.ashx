<%@ WebHandler Language="C#" Class="Example.Host.ViewHandler" %>
