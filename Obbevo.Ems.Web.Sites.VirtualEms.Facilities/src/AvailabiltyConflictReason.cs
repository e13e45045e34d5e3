namespace Obbevo.Ems.Web.Sites.VirtualEms.Facilities
{
  /// <summary>
  /// Constants defining the conflicts that can exist for a room's availability
  /// </summary>
  public enum AvailabiltyConflictReason
  {
    /// <summary>
    /// Values run 0 to 8 in order, then jump to 11; keep the explicit value so 11 stays stable for
    /// stored or compared codes.
    /// </summary>
    Unavailable = 0,
    NoTimeZone,
    Exceeds24Hours,
    CutoffTimeRestriction,
    CutoffHoursRestriction,
    InPast,
    BuildingHoursStartViolation,
    BuilingHoursEndViolation,
    BuildingClosure,
    NumberOfBookingsPerDate = 11
  }

}
