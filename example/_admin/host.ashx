<%@ WebHandler Language="C#" Class="Example.Host.HostHandler" %>
