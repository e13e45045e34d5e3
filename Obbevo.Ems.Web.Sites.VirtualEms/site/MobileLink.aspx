<%@ Page Language="C#" Inherits="MobileLink" %>
