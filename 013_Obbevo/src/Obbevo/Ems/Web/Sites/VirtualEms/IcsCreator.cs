namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System;
    using System.Data;

    public static class IcsCreator
    {
        public static string CreateIcsString(DataSet ds, bool generateTentative) { throw new NotImplementedException(); }
    }
}
