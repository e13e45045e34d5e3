<%@ Page Language="C#" Inherits="LinkLander" %>
