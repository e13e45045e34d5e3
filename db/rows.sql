-- Rows the portal needs from the start. Re-runnable: existing rows are kept (INSERT IGNORE).

-- Settings: one row per key EmsParameters/CampusParameters read, valued as the code's defaults
-- (enum defaults as their numbers; ServerTimeZone = the UTC zone below). Not stored, so the
-- code's own default applies: keys whose default no single row can hold (EmsCampusMasterPage,
-- EmsCampusTitle, VirtualEmsTitle, MOBILE_QueryStringKey, AcademicBookRoomSortProperty) and
-- PAM_MsgAddedToMeetingRequest (default text kept in the code; vems_PamConfiguration_Save adds the row).
-- CUSTOM_ShowTimezones must stay absent (the code computes it). PAM_WebServiceURL points at the calendar-invitation
-- service's stand-in (stubs/PlanAMeeting, which start-site.sh starts on its port).
INSERT IGNORE INTO tblRegistry (KeyValue, Number) VALUES
('VEMS_Reservations_ShowServiceAvailability', 1), ('VEMS_RequireAuthenticationFromLink', 1), ('Vems_Services_RestrictSOTimeToEvent', 0),
('VEMS_Services_PopulateEstimatedCount', 0), ('VEMS_Reservations_AllowAttachments', 0), ('Vems_ShowBillingRefLookup', 0),
('Vems_ShowPONumberLookup', 0), ('ServerTimeZone', 1), ('VEMS_NumberOfHolidayRecordsToReturn', 1000), ('VEMS_MobileNumberOfDaysForRequest', 14),
('VEMS_MobileStartHourForRequest', 0), ('VEMS_MobileEndHourForRequest', 24), ('MaxEventNameLength', 255), ('Vems_ShowResourcePricing', 0),
('Vems_ShowRoomPricing', 0), ('Vems_AllowUnauthenticatedRequest', 0), ('Vems_EncodeText', 1), ('Vems_EncodeComments', 1),
('Vems_AllowAddToPersonalCalendar', 0), ('Vems_ShowSendInviteOnResSum', 0), ('VEMS_ShowSocailNetworkingOptions', 0),
('VEMS_ClassicRequest_ShowAvailability', 1), ('VEMS_ClassicRequest_ShowRooms', 1), ('vems_UseHelpTextIcon', 1), ('PAM_CalendaringProvider', 0),
('PAM_MaxAttachmentSize', 50), ('PAM_AllowAttachments', 1), ('VEMS_PAMAllowSingleDateConflict', 1), ('PAM_ServiceAuthType', 0),
('PAM_AllowCriticalBookingChanges', 1), ('Vems_Book_OverrideDOWForRoom', 0), ('VEMS_EmailServerPort', 25), ('SMTPUseSSL', 0),
('Vems_AllowEmailMyPassword', 0), ('VEMS_User_AllowEmailOptOut', 1), ('VEMS_User_RequirePhone', 0), ('Vems_MakeAreaItsOwnFilter', 0),
('ConfirmationSummaryRoomDescriptionFormat', 0), ('VEMS_PortalAuthenticationMethod', 2), ('VEMS_User_LoginFields', 0),
('VEMS_Default_RoomDisplay', 1), ('VEMS_Book_RoomDisplay', 1), ('VEMS_Book_BuildingDisplay', 1), ('VEMS_DropDown_BuildingDisplay', 1),
('Vems_Reservations_RoomSort', 0), ('VEMS_Default_BuildingDisplay', 1), ('VEMS_User_WebTemplate', 1), ('VEMS_DefaultCancelReason', 0),
('VEMS_ShowInfographics', 0), ('Vems_ShowBillingRefOnWebUser', 0), ('VEMS_AutoCreateUsers', 0), ('VemsBuildingDropDownDisplay', 1),
('VemsBuildingDropDownSortDirection', 0), ('VemsRoomDropDownDisplay', 1), ('VemsRoomDropDownSortDirection', 0), ('VemsPageLabelLookup', 0),
('VEMS_Browse_DefaultDisplayFormat', 0), ('VEMS_Browse_ShowGroupNameInResults', 1), ('VEMS_Browse_ThirdLevelSort', 0),
('VEMS_Browse_ShowGroupTypeDropDown', 0), ('VEMS_Browse_ShowRoomTypeDropDown', 0), ('VEMS_Browse_ShowLocation', 1),
('VEMS_Browse_MaxEventsPerDayDaily', 50), ('VEMS_Browse_MaxEventsPerDayMonthly', 5), ('VEMS_Browse_MaxEventsPerDayWeekly', 10),
('VEMS_Browse_ShowEndTime', 1), ('VEMS_Browse_DropEventsInPast', 0), ('Vems_Browse_CollapseToReservation', 0),
('Vems_Reservations_WarnUserIfSelectionMissingDate', 0), ('VEMS_LocationFormat', 6), ('VEMS_BrowseEvents_LocationFormat', 6),
('VEMS_Tip_LocationFormat', 6), ('VEMS_ReservationSummary_LocationFormat', 6), ('VEMS_BrowseFacilities_LocationFormat', 6),
('VEMS_RoomRequest_LocationFormat', 6), ('LDAP_Authenticate', 0), ('LDAP_AuthenticateEverydayMobile', 0), ('LDAP_UseForTemplateAssignment', 1),
('LDAP_WebUserFieldForGroupLookup', 0), ('LDAP_AuthenticationType', 0), ('LDAP_UseAD', 0), ('LDAP_UseAdvancedCommOptions', 0), ('LDAP_UseSSL', 0),
('LDAP_ProtocolAuthType', 1), ('LDAP_ProtocolVersion', 3), ('LDAP_UdpateUserFromDS', 0), ('VEMS_RoomColumnWidth', 20),
('VEMS_CapacityColumnWidth', 4), ('VEMS_Book_NumberOfHoursToShow', 12), ('VEMS_ResBook_ShowWhatInBar', 0),
('VEMS_Reservations_NumberOfRowsForList', 50), ('VEMS_DefaultRatePlanID', 0), ('Vems_Book_ShowSetupTeardown', 0),
('VEMS_Reservations_SetupValidationRule', 0), ('VEMS_Reservations_DefaultAttendance', 0), ('VEMS_AllowBookingsWithinPerf', 14),
('VEMS_DatesExcludeWeekends', 0), ('VEMS_Reservations_ShowAttendance', 1), ('VEMS_Reservations_AutoSendSummary', 0),
('VEMS_CheckMakeCalendarItemByDefault', 1), ('Vems_Reservations_GenerateTentativeIcs', 0), ('VEMS_Reservations_AnchorTimes', 1),
('VEMS_DefaultDuration', 60), ('VEMS_Reservations_ShowAltContact', 1), ('DefaultResBlkID', -66), ('VEMS_ReservationComment', 0),
('Vems_Reservations_AutoEmailFormat', 1), ('VEMS_BillingReferenceDisplay', 0), ('VEMS_BillingReferenceValidation', 0),
('VEMS_PONumberValidation', 0), ('VEMS_ShowPONumber', 0), ('VEMS_Reservations_ShowFloorList', 0), ('VEMS_Reservations_ShowRoomType', 0),
('VEMS_Reservations_ShowFeatureList', 0), ('VEMS_Reservations_ShowAdditionalFilters', 0), ('vems_Res_AllowQuickSetupCount', 0),
('VEMS_Services_PopulateServiceTimesFromBooking', 0), ('VEMS_Reservations_AllowReservationEdit', 1), ('VEMS_ReservationSource', 0),
('VEMS_Reservations_RequireContactPhone', 0), ('VEMS_Reservations_RequireContactEmail', 0), ('Vems_Reservations_AllowTempContact', 0),
('Vems_Reservations_ShowGroupOnBrowse', 1), ('VEMS_Reservations_HideDailyRecurrence', 0), ('VEMS_Reservations_HideWeeklyRecurrence', 0),
('VEMS_Reservations_HideMonthlyRecurrence', 0), ('VEMS_Reservations_HideRandom', 0), ('PasswordEncryptionMethod', 1),
('VEMS_DefaultSearchResultsDisplay', 0), ('MOBILE_Require2fa', 0), ('MOBILE_PersistAuthentication', 0), ('MOBILE_MinutesToRememberLogin', 20),
('OpenIdProviderHttpMethod', 0), ('SAML_IdentityField', 0), ('VEMS_MinuteIncrement', 15), ('VEMS_ShowMinCapacity', 0),
('VEMS_UseInternalTokenApproval', 0), ('CampusDefaultRoomDisplay', 1), ('AcademicBookRoomDisplay', 1), ('CampusRoomDropDownDisplay', 1),
('CampusDefaultBuildingDisplay', 1), ('AcademicBookBuildingDisplay', 1), ('CampusBuildingDropDownDisplay', 1), ('CampusDefaultTermDisplay', 1),
('CampusTermDropDownDisplay', 1), ('CampusTermDropDownSortDirection', 0), ('CampusDefaultSubjectDisplay', 1), ('CampusSubjectDropDownDisplay', 1),
('CampusSubjectDropDownSortDirection', 0), ('CampusDefaultAcademicUnitDisplay', 1), ('CampusAcademicUnitDropDownDisplay', 1),
('CampusAcademicUnitDropDownSortDirection', 0), ('CampusDefaultRoomSortDirection', 0), ('CampusRoomDropDownSortDirection', 0),
('CampusDefaultBuildingSortDirection', 0), ('AcademicBookBuildingSortDirection', 0), ('CampusBuildingDropDownSortDirection', 0),
('AcademicBookDisplayText', 0), ('AcademicBookStartHour', 7), ('AcademicBookTipUnpublishedShowDate', 1),
('AcademicBookTipUnpublishedShowInstructor', 1), ('AcademicBookTipUnpublishedShowRoom', 1), ('AcademicBookTipUnpublishedShowSetup', 1),
('AcademicBookTipUnpublishedShowTime', 1), ('VirtualCampusBrowserRowCount', 100), ('CampusDefaultSeatFillPercentage', 100),
('CampusHideCrossListGridWhenEmpty', 0), ('CampusAcademicBookCourseColor', -16711681), ('CampusSelectedRowHighlightColor', -5260255),
('CampusShowHelpText', 1), ('AcademicBookRoomSortDirection', 0), ('VEMS_User_SecurityStatus', 1), ('VEMS_DefaultHomePage', 1),
('VEMS_DefaultHomePageUnauthenticated', 0);
INSERT IGNORE INTO tblRegistry (KeyValue, Text) VALUES
('VEMS_Reservations_AttachmentExtensions', ''), ('EmsCampusTheme', 'Default'), ('VirtualURL', ''), ('Vems_FloorMappingWebServiceUrl', ''),
('PAM_WebServiceURL', 'http://127.0.0.1:8229/service.asmx'), ('PAM_ExchangeUser', ''), ('PAM_AttendeePropertyLabels', ''), ('PAM_AttendeePropertiesToDisplay', ''),
('PAM_ServiceCallingAccount', ''), ('PAM_ServiceCallingAccountPwd', ''), ('SODAttendeeCompanyName', ''), ('SODAttendeeEmailAddress', ''),
('SODAttendeeName', ''), ('SODAttendeeNotes', ''), ('SODAttendeePhone', ''), ('SODAttendeeVisitor', ''), ('VEMS_EmailServer', ''),
('VEMS_EmailAccount', ''), ('VEMS_EmailAccountPassword', ''), ('VEMS_EmailSender', ''), ('VEMS_EmailSenderAddress', ''),
('VirtualWebLinkHyperlinkText', 'View Reservation Summary'), ('DefaultPhone1Label', 'Phone'), ('DefaultPhone2Label', 'Fax'),
('RoomSizeTitle', 'Size'), ('BuildingTitleSingular', 'Building'), ('BuildingTitlePlural', 'Buildings'), ('RoomTitleSingular', 'Room'),
('RoomTitlePlural', 'Rooms'), ('AcademicUnitTitleSingular', 'Academic Unit'), ('AcademicUnitTitlePlural', 'Academic Units'),
('SubjectTitleSingular', 'Subject'), ('SubjectTitlePlural', 'Subjects'), ('DomainTitleSingular', 'Domain'), ('DomainTitlePlural', 'Domains'),
('VEMS_EventTitleSingular', 'Event'), ('VEMS_EventTitlePlural', 'Events'), ('GroupTitleSingular', 'Group'), ('GroupTitlePlural', 'Groups'),
('FirstContactTitle', 'Contact'), ('SecondContactTitle', 'Alternate Contact'), ('SalesCategoryTitle', 'Sales Category'),
('EventCoordinatorTitle', 'Event Coordinator'), ('SalesCategoryTitlePlural', 'Sales Categories'), ('BillingReferenceTitle', 'Billing Reference'),
('BillingReferenceTitlePlural', 'Billing References'), ('PONumberTitle', 'PO Number'), ('AreaTitleSingular', 'Area'), ('AreaTitlePlural', 'Areas'),
('VEMS_PrivateTitle', 'Private'), ('VEMS_UserIdLabel', 'User Id'), ('ExternalReferenceTitle', 'External Reference'), ('SISTitle', 'SIS'),
('VEMS_PortalAuthenticationVariable', 'NetworkId'), ('VEMS_PortalAuthenticationEmailVariable', 'Email'),
('VEMS_PortalAuthenticationNameVariable', 'Name'), ('VEMS_PortalAuthenticationPhoneVariable', 'Phone'),
('VEMS_PortalAuthenticationFaxVariable', 'Fax'), ('VEMS_PortalAuthenticationExRefVariable', 'ExternalReference'),
('VEMS_PortalAuthenticationCookieKey', 'ExternalReference'), ('VEMS_LocationStringFormat', '{0} - {1}'), ('Ldap_AdsPath', 'adspath'),
('LDAP_FullUserId', 'cn'), ('LDAP_GroupCategoryName', 'groupOfNames'), ('LDAP_GroupMemberName', 'member'), ('LDAP_GroupMemberUserName', 'cn'),
('LDAP_GroupName', 'cn'), ('LDAP_LDAPDomainAndUser', ''), ('LDAP_NameProperty', 'displayname'), ('LDAP_PhoneProperty', 'telephonenumber'),
('LDAP_UserId', ''), ('LDAP_DomainToAppendToUsers', ''), ('VEMS_MobileDevices', 'windows ce|blackberry|opera mini|mobile|palm|portable'),
('VEMS_ThemeStyleSheet', ''), ('VEMS_ThemeStyles', ''), ('VEMS_ReservationBook_StartTime', '06:00:00'),
('VEMS_Reservations_DefaultSubject', 'Email Confirmation'), ('MOBILE_TwoFactorNamedApp', 'Google Authenticator'),
('MOBILE_IOSAppStoreUrl', 'https://appstore.com'), ('MOBILE_AndroidAppStoreUrl', 'https://play.google.com/store'), ('Mobile_AuthHeaderVariable', ''),
('OpenIdProviderUserInfoURL', ''), ('SAML_HttpFormPostAttribute', ''), ('SAML_IdentityAttributeName', ''),
('CampusDefaultRoomSortProperty', 'Description'), ('CampusDefaultBuildingSortProperty', 'Description'),
('AcademicBookBuildingSortProperty', 'Description');
INSERT IGNORE INTO tblRegistry (KeyValue, Memo) VALUES
('PAM_ExchangePassword', ''), ('PAM_TextAboveDetailsLink', ''), ('PAM_TextAboveEditLink', ''), ('LDAP_DomainList', ''), ('LDAP_LDAPPassword', ''),
('LDAP_LDAPRootPath', ''), ('LDAP_SecurityGroupQuery', ''), ('LDAP_UserQuery', ''), ('LDAP_UserQueryWithSpace', ''), ('LDAP_CertificatePath', ''),
('LDAP_ProtocolSearchRoot', ''), ('LDAP_ProtocolUserSearchFilter', ''), ('LDAP_ProtocolGroupSearchFilter', ''),
('MOBILE_EverydayAppConfigJson', '{}'), ('SAML_IdpCertPublicPath', ''), ('SAML_IdpIssuer', ''), ('SAML_IdpRedirectURL', ''),
('SAML_SPCallbackURL', ''), ('SAML_SPCertPrivatePath', ''), ('SAML_SPCertPublicPath', ''), ('SAML_SPIssuer', ''),
('MOBILE_SAMLRequestURL', '');

-- Time zones (MinuteBias/DaylightMinutes: minutes from UTC to local time in standard/daylight time)
INSERT IGNORE INTO zstblTimeZone (TimeZoneID, TimeZone, TimeZoneName, Abbreviation, MinuteBias, DaylightSavings, DaylightMinutes) VALUES
(1, '(GMT) Coordinated Universal Time', 'UTC', 'UTC', 0, 0, NULL),
(2, '(GMT-05:00) Eastern Time (US & Canada)', 'America/New_York', 'ET', -300, 1, -240),
(3, '(GMT-06:00) Central Time (US & Canada)', 'America/Chicago', 'CT', -360, 1, -300),
(4, '(GMT-07:00) Mountain Time (US & Canada)', 'America/Denver', 'MT', -420, 1, -360),
(5, '(GMT-08:00) Pacific Time (US & Canada)', 'America/Los_Angeles', 'PT', -480, 1, -420),
(6, '(GMT) London', 'Europe/London', 'GMT', 0, 1, 60),
(7, '(GMT+01:00) Central European Time', 'Europe/Berlin', 'CET', 60, 1, 120);

-- Statuses (StatusTypeID: -14 booked space, -13 wait, -12 cancel, -11 information only)
INSERT IGNORE INTO tblStatus (ID, Description, StatusTypeID) VALUES
(1, 'Confirmed', -14), (2, 'Tentative', -14), (3, 'Web Request', -13), (4, 'Cancelled', -12), (5, 'Information Only', -11);

-- The guest: web user -1 with security template -1 (may sign in) and web process template -1 (unauthenticated mode);
-- security template 1 is the one new web users get (setting VEMS_User_WebTemplate).
INSERT IGNORE INTO sSecurityTemplate (TemplateID, Description) VALUES (-1, 'Guest'), (1, 'Web User');
INSERT IGNORE INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (-1, 'login'), (1, 'login');
INSERT IGNORE INTO tblWebTemplate (TemplateID, MenuText, Mode, TimeZoneID) VALUES (-1, 'Guest', 0, 1);
INSERT IGNORE INTO sSecurityTemplateProcessTemplate (SecurityTemplateID, ProcessTemplateID) VALUES (-1, -1);
INSERT IGNORE INTO sWebUser (WebUserID, UserName, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (-1, 'Guest', -1, 0, -1, 1);

-- Menu: the fixed items have negative ids, read as MenuIds 'mnu-10' etc. (Security.MenuIds); ParentID 0 is the top level ('mnu0').
-- Login shows to guests holding role login, Log Out (AuthenticatedOnly) to signed-in users. MenuItemCollection.ShowMenuItem
-- gives the roles: Browse Events (-5) eventbrowser, Locate Group (-22) locategroup, Browse for Space (-23) spacebrowser,
-- Group Check-in (-32) allowcheckin, Create Account (-12) createaccount, the admin pages (-20, -30) admin; a parent
-- without a link shows when a child does. Create a Reservation (-37) lists the process templates (webapp_Configuration_GetMenuItems
-- puts their items under it) and becomes the request form for guests where Vems_AllowUnauthenticatedRequest allows it.
INSERT IGNORE INTO sWebMenu (MenuID, ParentID, MenuText, Link, Sequence, AuthenticatedOnly, MobileDeviceEnabled, WebApp, IconClass) VALUES
(-10, 0, 'Login', 'Default.aspx', 100, 0, 1, 1, 'fa fa-sign-in'), (-11, 0, 'Log Out', 'Logout.aspx', 101, 1, 1, 1, 'fa fa-sign-out'),
(-1, 0, 'Browse', '', 10, 0, 1, 1, 'fa fa-search'), (-5, -1, 'Browse Events', 'BrowseEvents.aspx', 1, 0, 1, 1, 'fa fa-calendar'),
(-23, -1, 'Browse for Space', 'BrowseForSpace.aspx', 2, 0, 1, 1, 'fa fa-building'), (-22, -1, 'Locate Group', 'LocateGroup.aspx', 3, 0, 1, 1, 'fa fa-map-marker'),
(-32, -1, 'Group Check-in', 'GroupCheckin.aspx', 4, 0, 1, 1, 'fa fa-check'),
(-37, 0, 'Create a Reservation', 'Default.aspx', 20, 1, 1, 1, 'fa fa-plus'), (-2, 0, 'My Reservations', 'BrowseReservations.aspx', 30, 1, 1, 1, 'fa fa-list'),
(-13, 0, 'My Account', 'AccountManagement.aspx', 40, 1, 1, 1, 'fa fa-user'), (-49, 0, 'Two-Factor Authentication', 'TwoFactor.aspx', 41, 1, 1, 1, 'fa fa-lock'),
(-12, 0, 'Create an Account', 'AccountManagement.aspx', 99, 0, 1, 1, 'fa fa-user-plus'),
(-14, 0, 'Admin', '', 50, 1, 0, 1, 'fa fa-cog'), (-30, -14, 'Admin Functions', 'AdminFunctions.aspx', 1, 1, 0, 1, NULL),
(1, -30, 'LDAP Configuration', 'Admin_LdapConfiguration.aspx', 1, 1, 0, 1, NULL), (2, -30, 'REST Administration', 'Admin/RestAdmin.aspx', 2, 1, 0, 1, NULL),
(-20, -14, 'Generate Custom Link', 'GenerateCustomLink.aspx', 2, 1, 0, 1, NULL),
(-33, 0, 'Help', '', 90, 0, 1, 1, 'fa fa-question-circle'), (-36, -33, 'About', 'About.aspx', 1, 0, 1, 1, NULL);

-- Web text culture of translation 0
INSERT IGNORE INTO tblCulture (ID, Culture, Description) VALUES (0, 'en-us', 'English (United States)');

-- Help texts the home page's help buttons look up (a help button without a row throws), and the password reset e-mail's text
INSERT IGNORE INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text) VALUES
('vemsDefaultPageGetStarted', 0, 0, 0, 'Home page: getting started (guests)', '<p>Sign in with your user ID and password to request rooms and manage your reservations.</p>'),
('VEMS_ManualAccountCreation_PasswordResetEmail', 0, 0, 0, 'E-mail: password reset link ({0})', '<p>To reset your password, follow this link: <a href="{0}">{0}</a></p>'),
('vemsDefaultPageUserHelp', 0, 0, 0, 'Home page: help for signed-in users', '<p>Use the menu to request rooms, browse events and manage your reservations.</p>'),
('VemsCustomEventsTop', 0, 0, 0, 'Custom events page: help', '<p>The events of this list for today.</p>'),
('VemsLocationDetailsHelp', 0, 0, 0, 'Location details popup: help', '<p>The building or room, its setups and features.</p>'),
('vemslocateGroupHelp', 0, 0, 0, 'Locate group page: help', '<p>Find where a group is booked today.</p>'),
('VemsBrowseEventsHelp', 0, 0, 0, 'Browse events page: help', '<p>Browse the events by day, week or month.</p>'),
('VemsBrowseForSpaceHelp', 0, 0, 0, 'Browse for space page: help', '<p>The rooms you can book on a day; pick a room and an hour to book it.</p>'),
('VEMSReservationSummaryQMark', 0, 0, 0, 'Reservation summary: help', '<p>Your reservation and its bookings.</p>'),
('VEMSCategoryAvailabilityHelp', 0, 0, 0, 'Reservation summary: service availability help', '<p>The services available in each building.</p>'),
('VemsWebRequestThankYouHelp', 0, 0, 0, 'Request thank-you page: help', '<p>Thank you. Your request has been received and will now be processed.</p>'),
('VEMSBrowseReservationsHelp', 0, 0, 0, 'My reservations: help', '<p>Your reservations, your bookings of a day and your calendar.</p>');

-- Help texts of the cancel-bookings and reconfirm-bookings pages' help buttons
INSERT IGNORE INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text) VALUES
('VemsCancelBookingsHelp', 0, 0, 0, 'Cancel bookings: help', '<p>Tick the bookings to cancel, give the reason and cancel them.</p>'),
('VemsReconfirmBookingsHelp', 0, 0, 0, 'Reconfirm bookings: help', '<p>Tick the bookings to keep and reconfirm them.</p>');

-- The account page's help buttons and the account e-mails' texts ({0}: the activation link)
INSERT IGNORE INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text) VALUES
('VemsCreateAccountOnPage', 0, 0, 0, 'Account page: help when asking for an account', '<p>Fill in your details and choose a password; we e-mail you when your account is ready.</p>'),
('VemsEditAccountOnPage', 0, 0, 0, 'Account page: help when editing an account', '<p>Change your details, time zone or password, and choose who may act for you.</p>'),
('VEMS_ManualAccountCreation_ConfirmationEmail', 0, 0, 0, 'E-mail: account activation link ({0})', '<p>To activate your account, follow this link: <a href="{0}">{0}</a></p>'),
('VEMS_ManualAccountCreation_RequestReceivedEmail', 0, 0, 0, 'E-mail: account request received', '<p>We have received your request for an account and will e-mail you when it is ready.</p>'),
('VEMS_ManualAccountCreation_SignUpSuccessEmail', 0, 0, 0, 'E-mail: account activated', '<p>Your account is active. You can now sign in.</p>');

-- Help texts of the edit reservation and booking tools pages' help buttons
INSERT IGNORE INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text) VALUES
('VEMSEditReservation', 0, 0, 0, 'Edit reservation: help', '<p>Change the details of your reservation.</p>'),
('VemsEditBookingsHelp', 0, 0, 0, 'Booking tools: help', '<p>Move several bookings of your reservation at once.</p>');

-- Help texts of the service pages' help buttons.
INSERT IGNORE INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text) VALUES
('VEMSCategoryGroupsHelp', 0, 0, 0, 'Add and edit services: help', '<p>Choose the services for your bookings.</p>'),
('VEMSCancelServicesHelp', 0, 0, 0, 'Cancel services: help', '<p>Choose a category, then the services to cancel.</p>'),
('VEMSEditServiceOnlyBooking', 0, 0, 0, 'Service-only booking edit: help', '<p>Change the event and times of this booking.</p>'),
('VemsResourceDetailsHelp', 0, 0, 0, 'Resource details popup: help', '<p>The details of this item.</p>');

-- The dynamic filters of browse for space (parent 0: the day and time zone are required) and browse events (parent 1)
INSERT IGNORE INTO tblMasterTemplateFilter (ID, ParentID, ParameterName, FilterTypeID, Label, Required, Sequence) VALUES
(1, 0, 'StartDate', 3, 'Date', 1, 1), (2, 0, 'TimeZone', 5, 'Time Zone', 1, 2), (3, 0, 'Locations', 8, 'Locations', 0, 3), (4, 0, 'RoomTypes', 6, 'Room Types', 0, 4),
(5, 0, 'SetupTypes', 6, 'Setup Types', 0, 5), (6, 0, 'Features', 6, 'Features', 0, 6), (7, 0, 'Floors', 6, 'Floors', 0, 7), (8, 0, 'Capacity', 2, 'Capacity', 0, 8),
(11, 1, 'Locations', 8, 'Locations', 0, 1), (12, 1, 'EventTypes', 6, 'Event Types', 0, 2), (13, 1, 'GroupTypes', 6, 'Group Types', 0, 3), (14, 1, 'RoomTypes', 6, 'Room Types', 0, 4),
(15, 1, 'Room', 1, 'Room', 0, 5), (16, 1, 'EventName', 1, 'Event Name', 0, 6), (17, 1, 'GroupName', 1, 'Group Name', 0, 7);

-- The licence record read by LicenseDb (id 2012); it holds no licence.
INSERT IGNORE INTO tblLicense (VersionID, License) VALUES (2012, NULL);

-- Version row: ServerVersion.ServerMinorVersion must equal the Obbevo.Ems.License assembly's
-- major.minor (43.1), and version 43 needs patch 201503021 or later (BasePage.checkVersion).
INSERT INTO tblVersion (ID, ClientVersion, ClientSQLInterface, VirtualSQLInterface, RoomWizardSQLInterface, KioskSQLInterface, MasterCalendarSQLInterface, PatchNumber, ServerVersion, ServerMinorVersion)
VALUES (1, '1.0.0.0', 0, 6, 0, 0, 0, 201503021, 43, 1)
ON DUPLICATE KEY UPDATE ClientVersion = VALUES(ClientVersion), VirtualSQLInterface = VALUES(VirtualSQLInterface), PatchNumber = VALUES(PatchNumber), ServerVersion = VALUES(ServerVersion), ServerMinorVersion = VALUES(ServerMinorVersion);

-- Help texts of the room request page's help buttons
INSERT IGNORE INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text) VALUES
('VEMSAddBookingHelp', 0, 0, 0, 'Room request: adding a booking', '<p>Pick a date, a time and a room to add a booking to your reservation.</p>'),
('VEMSEditBookingHelp', 0, 0, 0, 'Room request: editing a booking', '<p>Change the date, time or room of the booking.</p>'),
('VEMSReservationRecurrenceHelp', 0, 0, 0, 'Room request: recurrence', '<p>Repeat the booking daily, weekly, monthly or on dates you pick.</p>'),
('VEMSResDetailsEventHelp', 0, 0, 0, 'Room request: event details', '<p>Name your event and choose its type.</p>'),
('VEMSResDetailsGroupHelp', 0, 0, 0, 'Room request: group and contact', '<p>The group you book for and its contact.</p>'),
('VEMSManageUserGroupsHelp', 0, 0, 0, 'Room request: your groups', '<p>Add or remove the groups you book for.</p>'),
('VEMSFindContacts', 0, 0, 0, 'Room request: contacts', '<p>Find or add a contact of the group.</p>'),
('VemsResDetailsPayHelp', 0, 0, 0, 'Room request: billing', '<p>The billing reference and PO number of the reservation.</p>'),
('VEMSResDetailsTicklerHelp', 0, 0, 0, 'Room request: additional information', '<p>Answer the questions about your event.</p>'),
('VEMSResCheckoutMessageHelp', 0, 0, 0, 'Room request: before you book', '<p>Check your rooms and details, then create the reservation.</p>'),
('VEMSReservationSummaryHelp', 0, 0, 0, 'Room request: reservation summary', '<p>Your reservation opens once it is created.</p>');

-- Help texts of the meeting invitation pages' help buttons
INSERT IGNORE INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text) VALUES
('VEMSMultiBookingHelp', 0, 0, 0, 'Manage bookings of a meeting: help', '<p>Change the meeting''s time and message, add or take off its locations, then save.</p>'),
('VEMSManageAttendeesHelp', 0, 0, 0, 'Manage attendees of a meeting: help', '<p>Add or take off the meeting''s attendees, then save; they are told of the change.</p>');
