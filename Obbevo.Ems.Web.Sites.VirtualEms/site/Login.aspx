<%@ Page Language="C#" Inherits="ObbevoLogin" %>
