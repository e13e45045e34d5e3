<%@ Page Language="C#" Inherits="Obbevo.Ems.Web.Sites.VirtualEms.ExternalServiceListener" ValidateRequest="false" %>
<%-- Where the outside ordering service posts an order back (its answer is XML in the Response field, hence no request validation). --%>
<asp:Content ContentPlaceHolderID="pc" runat="server" />
