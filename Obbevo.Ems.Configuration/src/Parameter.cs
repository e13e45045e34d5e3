/*
 * Declares the enumerations that name configuration choices, and every member has an explicit
 * integer. No logic lives here. Callers switch on these values, as the location builder does with
 * LocationFormats. Casting a stored or incoming integer to one of them maps purely by number, so
 * renumbering a member changes what existing values mean.
 */
using System;
using System.ComponentModel;
using System.Configuration;

using Obbevo.Core;

namespace Obbevo.Ems.Configuration
{
	#region Enumerations

    #region public enum AuthenticationFields
    /// <summary>
    /// All is 0, so default(AuthenticationFields) and an unset field both read as All.
    /// </summary>
    public enum AuthenticationFields {
	    All = 0,
	   	
	    EmailAddress = 1,
	   	
	    ExternalReference = 2,
	   	
	    NetworkId = 3,
    }
    #endregion

    #region public enum BillingAndPOValidation
    public enum BillingAndPOValidation {
        None = 0,

        RequiredOnly = 1,

        RequiredAndValid = 2,
    }
    #endregion

    #region public enum DisplayResultsAs
    /// <summary>
    /// Zero is List, so an unset value shows results as a list rather than a grid or floor map.
    /// </summary>
    public enum DisplayResultsAs
    {
	    List = 0,
	   	
	    Grid = 1,

        FloorMap = 2
    }
    #endregion

    #region public enum BuildingDisplay
    public enum BuildingDisplay
    {
        Code = 0,

        Description = 1,
    }
    #endregion

    #region public enum RoomDisplay
    public enum RoomDisplay
    {
        Code = 0,

        Description = 1,
    }
    #endregion

    #region public enum VemsPageLabelLookupOptions
    public enum VemsPageLabelLookupOptions {
        Database = 0,

        ResourceFile = 1,
    }
    #endregion

    #region public enum ProcessTemplateModes
    /// <summary>
    /// Zero is Unauthenticated, so an uninitialised mode falls to it.
    /// </summary>
    public enum ProcessTemplateModes
    {
	    Unauthenticated = 0,
	   	
	    Request = 1,
	   	
	    Reserve = 2,

        ServiceOnly = 3,

        Invitation = 4,

        Submission = 5
    }
    #endregion

    #region public enum ReservationBookBarText
    public enum ReservationBookBarText
    {
	    None = 0,
	   	
	    EventName = 1,
	   	
	    GroupName = 2,
    }
    #endregion

    #region public enum RoomRequestSortOptions
    public enum RoomRequestSortOptions
    {
	    RoomDescription = 0,
	   	
	    SeqNo = 1,
    }
    #endregion

    #region public enum StatusType
    /// <summary>
    /// The named statuses use -14 to -11 and leave 0 for Undefined, so any positive value or a gap
    /// such as -10 casts to an unnamed member.
    /// </summary>
    public enum StatusType
    {

        BookedSpace = -14,
        Wait = -13,
        Cancel = -12,
        InfoOnly = -11,
        Undefined = 0,
    }
    #endregion

    #region public enum LocationFormats
    /// <summary>
    /// Member numbers do not follow the order in which Builder.BuildLocationFromParameter checks
    /// them. For example, 5 maps to BuildingDescriptionRoomCode and gives the building description
    /// followed by the room code, while any value above 8 falls to that method's empty-string
    /// default.
    /// </summary>
    public enum LocationFormats {
        None = 0,

        RoomCode = 1,

        RoomDescription = 2,

        BuildingCodeRoomCode = 3,

        BuildingCodeRoomDescription = 4,

        BuildingDescriptionRoomCode = 5,

        BuildingDescriptionRoomDescription = 6,

        BuildingDescription = 7,

        BuildingCode = 8

    }
    #endregion

    #region public enum RoomSortColumns
    public enum RoomSortColumns
    {
        RoomDescription = 0,

        SeqNo = 1
    }
    #endregion

    #region public enum TermDisplay
    public enum TermDisplay
    {
        Code = 0,

        Description = 1
    }
    #endregion

    #region public enum SubjectDisplay
    public enum SubjectDisplay
    {
        Code = 0,

        Description = 1
    }
    #endregion
    #region public enum AcademicUnitDisplay
    public enum AcademicUnitDisplay
    {
        Code = 0,

        Description = 1
    }
    #endregion

    #region public enum AcademicBookDisplayText
    public enum AcademicBookDisplayText
    {
        CourseName = 0,

        Instructor = 1
    }
    #endregion

    #region public enum CampusRecordState
    public enum CampusRecordState {
        Unchanged = 0,
        New = 1,
        Edited = 2,
        Cancelled = 3
    }
    #endregion

    #region public enum CampusParentType
    public enum CampusParentType {
        CourseDates = 0,
        Instructor = 1
    }
    #endregion

    #region public enum CampusPreferenceType
    public enum CampusPreferenceType {
        Building = 0,
        Room = 1,
        RoomType = 2,
        Feature = 3
    }
    #endregion

    #region public enum Pages
    public enum Pages {
        BrowseEvents = 0,
        BrowseForSpace = 1,
        BookingDetails = 2,
        RoomRequest = 3,
        EditBooking = 4,
        PamManageBooking = 5
    }
    #endregion

    #region public enum SetupTypeValidationRules
    /// <summary>
    /// The numbers do not rise with strictness: 1 validates without showing and 3 shows without
    /// validating. A range check on the number therefore cannot tell showing from validating.
    /// </summary>
    public enum SetupTypeValidationRules
    {
        None = 0,

        ValidateButDoNotShow = 1,

        ShowAndValidate = 2,

        ShowButDoNotValidate = 3
    }
    #endregion

    #region public enum PamProviders
    /// <summary>
    /// NoProvider is -1, not 0, so default(PamProviders) or an uninitialised field is
    /// ExchangePre2007Provider rather than no provider.
    /// </summary>
    public enum PamProviders
    {
        ExchangePre2007Provider = 0,

        LotusProvider = 1,

        Exchange2007Provider = 2,

        ExchangeOffice365 = 3,

        NoProvider = -1
    }
    #endregion

    #region public enum RoomCrossListTypes
    public enum RoomCrossListTypes {
        None = 0,

        EventRoom = 1,

        All = 2,
    }
    #endregion

    #region public enum EmsUserTypes
    /// <summary>
    /// Standard is 0, so an unset user type is Standard and never Administrator.
    /// </summary>
    public enum EmsUserTypes {
        Standard = 0,

        Administrator = 1,
    }
    #endregion

    #region public enum CategoryTypeCodes
    public enum CategoryTypeCodes {
        CAT = 0,//Category
        ATT = 1,//Attribute
        NOT = 2, //Note
        RES = 3,//Restriction
        RSO = 4,//Resource Owner
        Lodging = 5,
        Rooms = 6
    }
    #endregion

    #region public enum AcademicUserTypes
    public enum AcademicUserTypes
    {
        Standard = 0,
        Registrar = 1,
        Template = 2
    }
    #endregion

    #region public enum ConfirmationWebTemplateFormats
    /// <summary>
    /// Numbering starts at 1, so default(ConfirmationWebTemplateFormats), which is 0, matches no
    /// named member.
    /// </summary>
    public enum ConfirmationWebTemplateFormats {
        Detail = 1,
        Summary = 2,
        MobileFriendly = 3
    }
    #endregion

	#endregion

}
