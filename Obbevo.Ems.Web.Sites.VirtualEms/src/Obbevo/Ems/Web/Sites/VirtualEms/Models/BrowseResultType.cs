namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Respresents the result type used for generating a browse results view
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BrowseResultType
    {
        Daily = 0,
        Weekly = 1,
        Monthly = 2
    }
}
