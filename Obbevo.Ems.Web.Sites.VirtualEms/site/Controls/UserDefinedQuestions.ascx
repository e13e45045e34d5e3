<%@ Control Language="C#" Inherits="Controls_UserDefinedQuestions" %>
<%-- The questions (list, text, number, date) the hosting page binds, in their order. --%>
<div class="user-defined-questions"><asp:PlaceHolder ID="QuestionsHolder" runat="server" /></div>
