namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    /// <summary>
    /// Values of the browse events third level sort setting (VEMS_Browse_ThirdLevelSort); any
    /// other value sorts by location.
    /// </summary>
    public static class BrowseEventsSorting
    {
        public const int OrderByAlphabetical = 1;
    }
}
