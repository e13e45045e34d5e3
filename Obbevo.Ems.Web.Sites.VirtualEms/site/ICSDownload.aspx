<%@ Page Language="C#" Inherits="ICSDownload" %>
