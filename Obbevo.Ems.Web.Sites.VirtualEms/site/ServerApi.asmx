<%@ WebService Language="C#" Class="Obbevo.Ems.Web.Sites.VirtualEms.ServerApi, Obbevo.Ems.Web.Sites.VirtualEms" %>
