namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System;
    using System.Data;
    using System.Resources;
    using Obbevo.Ems.Configuration;

    public static class DetailsBuilder
    {
        public static string BuildConfirmation(DataSet ds, ResourceManager screenText, string reservationLink, bool showPricing, bool forPrint, ConfirmationWebTemplateFormats format) { throw new NotImplementedException(); }
    }
}
