<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.ChangeDb" %>
