/*
 * Serves the application's settings as typed static properties. Most of them look up one named
 * parameter through a single shared ParameterUtility and pass a fallback for when nothing is
 * stored. Booleans, strings, integers and TimeSpans go through GetBool, GetString, GetNumber and
 * GetTimeSpan. Enum settings cast the returned integer to the enum and pass the number of a chosen
 * member as the fallback. Many label and title properties check a settable static Override
 * property first and use the stored parameter only when that override is null or empty. Several
 * settings pass another property as their fallback, so an unset specific key inherits a general
 * one, and the nested Keys struct holds the parameter names.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Obbevo.Core;
using Obbevo.Web.Core;
using Utilities = Obbevo.Core.Utilities;
using System.ComponentModel;

namespace Obbevo.Ems.Configuration
{
    /// <summary>
    /// Every member is static, so an instance of this class would hold no state of its own. The
    /// getters read on each access instead of caching. ShowTimezones is the one getter that writes
    /// back, and it writes into the table held by the getter.
    /// </summary>
    public class EmsParameters
    {
        #region parmeters return types
        /// <summary>
        /// This single static instance serves every caller in the process. Every property below
        /// reads through it, so a Refresh is seen by all of them at once.
        /// </summary>
        static ParameterUtility _getter = new ParameterUtility();

        #region public static methods

        /// <summary>
        /// Get new instances of all paramters
        /// </summary>
        public static void Refresh()
        {
            // Reloads using the getter's own DatabaseObject, so the refreshed values come from the
            // same source as the first load.
            _getter.Refresh(_getter.DatabaseObject);
        }

        #endregion

        /// <summary>
        /// This is the live shared table, not a copy. Writes through it, like the one in
        /// ShowTimezones, are visible to every later reader.
        /// </summary>
        public static Hashtable ParametersTable
        {
            // Fetched from _getter on every access. Nothing about the table is held in this class
            // itself.
            get { return _getter.ParametersTable;}
        }

        /// <summary>
        /// Its key string is VEMS_Reservations_ShowServiceAvailability.
        /// </summary>
        public static bool ShowServiceAvailability
        {
            // Defaults to true, so availability is shown unless it is switched off.
            get { return _getter.GetBool(Keys.ShowServiceAvailablity, true);  }
        }

        /// <summary>
        /// Get the value for need to authenticate the request
        /// </summary>
        /// <value></value>
        public static bool RequireAuthenticationFromLink
        {
            // Defaults to true.
            get {return _getter.GetBool(Keys.RequireAuthenticationFromLink, true);  }
        }

        /// <summary>
        /// Gets a value indicating whether [services restrict global times to event].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [services restrict global times to event]; otherwise, <c>false</c>.
        /// </value>
        public static bool AddServicesRestrictSOTimeToEvent
        {
            
            // Looks up Vems_Services_RestrictSOTimeToEvent. With false as the fallback, the
            // restriction stays off until the stored value is true.
            get { return _getter.GetBool(Keys.AddServicesRestrictSOTimeToEvent, false); }
        }

        /// <summary>
        /// Gets a value indicating whether [set esitmated count from attendance].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [set esitmated count from attendance]; otherwise, <c>false</c>.
        /// </value>
        public static bool SetEstimatedCountFromAttendance
        {
            // Looks up VEMS_Services_PopulateEstimatedCount through the constant named
            // SetEsitmatedCountFromAttendance. It is off when nothing is stored.
            get { return _getter.GetBool(Keys.SetEsitmatedCountFromAttendance, false); }
        }

        /// <summary>
        /// Gets a value indicating whether [allow attachments].
        /// </summary>
        /// <value><c>true</c> if [allow attachments]; otherwise, <c>false</c>.</value>
        public static bool AllowAttachments
        {
            // Reads VEMS_Reservations_AllowAttachments and is off when unset. The extension list
            // is a separate parameter, read by AllowedAttachmentsExtensions.
            get { return _getter.GetBool(Keys.AllowAttachments, false); }
        }

        /// <summary>
        /// Gets the allowed extensions.
        /// </summary>
        /// <value>The allowed extensions.</value>
        public static string AllowedAttachmentsExtensions
        {
            // Defaults to empty, which supplies no extensions.
            get { return _getter.GetString(Keys.AllowedAttachmentExtensions, string.Empty); }
        }

        /// <summary>
        /// Reads Vems_ShowBillingRefLookup from the Billing group of Keys and falls back to false.
        /// </summary>
        public static bool ShowBillingReferenceLookup
        {
            get { return _getter.GetBool(Keys.Billing.ShowBillingRefernceLookup, false); }
        }

        /// <summary>
        /// Reads Vems_ShowPONumberLookup. The lookup stays hidden unless this parameter is stored
        /// as true.
        /// </summary>
        public static bool ShowPONumberLookup
        {
            get { return _getter.GetBool(Keys.Billing.ShowPONumberLookup, false); }
        }

        /// <summary>
        /// Returned as a plain int. This property applies no range check of its own, so any stored
        /// integer passes through.
        /// </summary>
        public static int ServerTimezone
        {
            // The key is a literal rather than a member of Keys. The default is 0.
            get { return _getter.GetNumber("ServerTimeZone", 0); }
        }

        /// <summary>
        /// Key VEMS_NumberOfHolidayRecordsToReturn. No bounds are applied here, so a stored 0 or a
        /// negative number comes back unchanged.
        /// </summary>
        public static int HiddentNumberOfHolidayRecords
        {
            // This is the cap on how many holiday records are returned. The default is 1000.
            get { return _getter.GetNumber(Keys.Hidden.NumberOfHolidayRecords, 1000); }
        }

        /// <summary>
        /// Key VEMS_MobileNumberOfDaysForRequest. It is read on its own, with no link to the hour
        /// window below.
        /// </summary>
        public static int HiddenMobileNumberOfDaysForRequest
        {
            // Number of days ahead offered on mobile requests. The default is two weeks.
            get { return _getter.GetNumber(Keys.Hidden.MobileNumberOfDaysForRequest, 14);}
        }

        /// <summary>
        /// Key VEMS_MobileStartHourForRequest. Nothing here keeps it below HiddenMobileEndHour. A
        /// stored start of 20 with the default end of 24 spans four hours, and a start above the
        /// end is returned unchanged.
        /// </summary>
        public static int HiddenMobileStartHour
        {
            // Together with HiddenMobileEndHour, this bounds the mobile request window in hours.
            // The defaults 0 and 24 cover the whole day.
            get { return _getter.GetNumber(Keys.Hidden.MobileStartHourForRequest, 0); } 
        }

        /// <summary>
        /// Key VEMS_MobileEndHourForRequest. It is read independently of the start hour on every
        /// access.
        /// </summary>
        public static int HiddenMobileEndHour
        {
            // An end hour of 24 is the default, so the stored range is expected to run from 0 to
            // 24, not 0 to 23.
            get { return _getter.GetNumber(Keys.Hidden.MobileEndHourForRequest, 24); } }

        /// <summary>
        /// Key MaxEventNameLength. No lower bound is applied, so a stored 0 comes back as 0.
        /// </summary>
        public static int EventNameMaxLength
        {
            // Defaults to 255 characters.
            get { return _getter.GetNumber(Keys.EventNameMaxLength, 255); }
        }
        
        /// <summary>
        /// Key Vems_ShowResourcePricing. It is read separately from ShowRoomPricing, so either one
        /// can be on alone.
        /// </summary>
        public static bool ShowResourcePricing
        {
            get { return _getter.GetBool(Keys.ShowResourcePricing, false); }
        }
        /// <summary>
        /// Key Vems_ShowRoomPricing, off when unset.
        /// </summary>
        public static bool ShowRoomPricing
        {
            get { return _getter.GetBool(Keys.ShowRoomPricing, false); }
        }
        /// <summary>
        /// Key Vems_AllowUnauthenticatedRequest. With false as the fallback, this stays off unless
        /// it is stored as true.
        /// </summary>
        public static bool AllowUnauthenticatedRequest
        {
            get { return _getter.GetBool(Keys.AllowUnauthenticatedRequest, false); }
        }

        /// <summary>
        /// Key Vems_EncodeText. It is read separately from EncodeComments, so text and comments can
        /// be switched independently.
        /// </summary>
        public static bool EncodeText
        {
            // Defaults to true. Encoding stays on unless this key is stored as false.
            get { return _getter.GetBool(Keys.EncodeText, true); }
        }

        /// <summary>
        /// Key Vems_EncodeComments.
        /// </summary>
        public static bool EncodeComments
        {
            // Defaults to true, just as EncodeText does.
            get { return _getter.GetBool(Keys.EncodeComments, true); }
        }

        /// <summary>
        /// Reads Vems_AllowAddToPersonalCalendar through the constant
        /// VirtualAllowAddToPersonalCalendar. Search by that constant when tracing this setting.
        /// </summary>
        public static bool ShowAddToPersonalCalendarOnVirtual
        {
            get { return _getter.GetBool(Keys.VirtualAllowAddToPersonalCalendar, false); }
        }

        /// <summary>
        /// Key Vems_ShowSendInviteOnResSum, off when unset.
        /// </summary>
        public static bool ShowSendInvitaionOnReservationSummary
        {
            get { return _getter.GetBool(Keys.ShowSendInvitaionOnReservationSummary, false); }
        }

        /// <summary>
        /// Key VEMS_ShowSocailNetworkingOptions, off when unset.
        /// </summary>
        public static bool ShowSocialNetworkingOptions
        {
            get { return _getter.GetBool(Keys.ShowSocialNetworkingOptions, false); }
        }
        

        /// <summary>
        /// Gets a value indicating whether [classic request show availability].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [classic request show availability]; otherwise, <c>false</c>.
        /// </value>
        public static bool ClassicRequestShowAvailability
        {
            // Key VEMS_ClassicRequest_ShowAvailability. It stays on unless it is stored as false.
            get { return _getter.GetBool(Keys.ClassicRequest.ShowAvailability, true); }
        }

        /// <summary>
        /// Gets a value indicating whether [classic request show rooms].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [classic request show rooms]; otherwise, <c>false</c>.
        /// </value>
        public static bool ClassicRequestShowRooms
        {
            // Key VEMS_ClassicRequest_ShowRooms. Like the availability flag above, it stays on
            // unless it is stored as false.
            get { return _getter.GetBool(Keys.ClassicRequest.ShowRooms, true); }
        }

        /// <summary>
        /// Key vems_UseHelpTextIcon, with its lowercase prefix. The icon is used unless the
        /// parameter is stored as false.
        /// </summary>
        public static bool UseHelpTextIcon
        {
            get { return _getter.GetBool(Keys.UseHelpTextIcon, true); }
        }

        /// <summary>
        /// Gets a value indicating whether [show time zones].
        /// </summary>
        /// <value><c>true</c> if [show time zones]; otherwise, <c>false</c>.</value>
        public static bool ShowTimezones
        {
            // Suppose there are 3 timezones: the first read stores true and returns it. Later
            // reads return that cached true even if the count changes, until the table entry is
            // removed or replaced.
            get
            {
                // The computed result is written back into the shared ParametersTable under the
                // same key as Keys.ShowTimezones. Later reads then skip the timezone count. A
                // stored parameter with this key takes precedence over the count.
                object o = ParametersTable["CUSTOM_ShowTimezones"];
                // Null means there is no entry under this key. A cached false is a non-null boxed
                // value, so it is not recomputed.
                if (o == null)
                {
                    // True only when more than one timezone exists. With zero or one timezone the
                    // selector stays hidden.
                    o = EmsConfigurationDb.CountOfTimezones > 1;
                    // Writes into the same Hashtable that ParametersTable returns, so the cached
                    // value lives in the getter's table, not in this class.
                    ParametersTable["CUSTOM_ShowTimezones"] = o;
                }
                // The unboxing cast throws InvalidCastException if the table holds anything but a
                // boxed bool under this key, such as a string loaded from storage.
                return (bool)o;
            }
        }

        /// <summary>
        /// Parameter name read by EmsCampusTitle.
        /// </summary>
        private const string emsCampusTitleKey = "EmsCampusTitle";
        /// <summary>
        /// Parameter name read by VirtualEmsTitle.
        /// </summary>
        private const string virtualEmsTitleKey = "VirtualEmsTitle";
        /// <summary>
        /// The caller supplies the fallback. With nothing stored, two callers passing different
        /// defaults get different titles. Once a value is stored, they both get that value.
        /// </summary>
        public static string EmsCampusTitle(string defaultValue)
        {
            return _getter.GetString(emsCampusTitleKey, defaultValue);    
        }

        /// <summary>
        /// Same shape as EmsCampusTitle, but under its own key, so the two titles can be set
        /// separately.
        /// </summary>
        public static string VirtualEmsTitle(string defaultValue)
        {
            return _getter.GetString(virtualEmsTitleKey, defaultValue);
        }

        private const string emsCampusMasterPageKey = "EmsCampusMasterPage";
        private const string emsCampusThemeKey = "EmsCampusTheme";

        /// <summary>
        /// Ems Campus Master Page
        /// </summary>
        public static string EmsCampusMasterPage { get { return _getter.GetString("EmsCampusMasterPage", "MasterEmsCampus.master"); } }

        /// <summary>
        /// Ems Campus Theme
        /// </summary>
        public static string EmsCampusTheme { get { return _getter.GetString("EmsCampusTheme", "Default"); } }

        /// <summary>
        /// Reads the same EmsCampusMasterPage key as EmsCampusMasterPage, and only the fallback
        /// differs. With nothing stored this returns MasterVirtualEms.master. Once a value is
        /// stored, both properties return it.
        /// </summary>
        public static string VemsMasterPage { get { return _getter.GetString("EmsCampusMasterPage", "MasterVirtualEms.master"); } }
        private const string vemsMasterPageKey = "EmsCampusMasterPage";
        /// <summary>
        /// Reads the same EmsCampusTheme key with the same Default fallback as EmsCampusTheme, so
        /// the two return the same value.
        /// </summary>
        public static string VemsTheme { get { return _getter.GetString("EmsCampusTheme", "Default"); } }
        private const string vemsThemeKey = "EmsCampusTheme";

        /// <summary>
        /// Key VirtualURL. An unset value gives an empty string rather than null.
        /// </summary>
        public static string VirtualUrl
        {
            get { return _getter.GetString(Keys.VirtualUrl, ""); }
        }

        /// <summary>
        /// Key Vems_FloorMappingWebServiceUrl, empty when unset.
        /// </summary>
        public static string FloorMappingWebServiceUrl
        {
            get { return _getter.GetString(Keys.FloorMappingWebServiceUrl, ""); }
        }

        /// <summary>
        /// Key PAM_WebServiceURL. The Pam properties that follow read parameters prefixed PAM_,
        /// apart from the single-date conflict flag, which uses VEMS_PAMAllowSingleDateConflict.
        /// </summary>
        public static string PamWebServiceUrl
        {
            get { return _getter.GetString(Keys.Pam.WebServiceUrl, ""); }
        }
        /// <summary>
        /// Key PAM_ExchangeUser, empty when unset.
        /// </summary>
        public static string PamUserName
        {
            get { return _getter.GetString(Keys.Pam.UserName, ""); }
        }
        /// <summary>
        /// Key PAM_ExchangePassword, which gives an empty string when unset.
        /// </summary>
        public static string PamPassword
        {
            get { return _getter.GetString(Keys.Pam.Password, ""); }
        }

        /// <summary>
        /// Key PAM_CalendaringProvider. The fallback passed to GetNumber is the integer of
        /// ExchangePre2007Provider, produced by Utilities.GetInt.
        /// </summary>
        public static PamProviders PamProvider
        {
            get
            {
                // The cast is unchecked. A stored number with no PamProviders member comes back as
                // that raw number. With nothing stored, the result is the member whose value is 0.
                return (PamProviders)_getter.GetNumber(Keys.Pam.Provider, Utilities.GetInt(PamProviders.ExchangePre2007Provider));
            }
        }

        /// <summary>
        /// Key PAM_MaxAttachmentSize. This code fixes no unit, and the number is passed through as
        /// stored.
        /// </summary>
        public static int PamMaxAttachmentSize
        {
            // Defaults to 50.
            get { return _getter.GetNumber(Keys.Pam.MaxFileAttachmentSize, 50); }
        }

        /// <summary>
        /// Key PAM_MsgAddedToMeetingRequest.
        /// </summary>
        public static string PamMessageAddedToRequest
        {
            get
            {
                // This text is used when nothing is stored under Keys.Pam.MessageAddedToRequest.
                return _getter.GetString(Keys.Pam.MessageAddedToRequest,"***********Generated By Virtual EMS***********");
            }
        }

        /// <summary>
        /// Gets the PAM text above details link.
        /// </summary>
        /// <value>The PAM text above details link.</value>
        public static string PamTextAboveDetailsLink
        {
            // Key PAM_TextAboveDetailsLink. It is an empty string when unset, so callers can test
            // for empty to skip the text.
            get
            {
                return _getter.GetString(Keys.Pam.TextAboveDetailsLink, "");
            }
        }

        /// <summary>
        /// Key PAM_TextAboveEditLink, read the same way as the details-link text.
        /// </summary>
        public static string PamTextAboveEditLink
        {
            get
            {
                return _getter.GetString(Keys.Pam.TextAboveEditLink, "");
            }
        }

        /// <summary>
        /// Key PAM_AttendeePropertyLabels. It is read on its own, and any pairing with
        /// PamAttendeeColumnFields is left to callers.
        /// </summary>
        public static string PamAttendeeColumnNames
        {
            get
            {
                return _getter.GetString(Keys.Pam.AttendeeColumnNames, "");
            }
        }

        /// <summary>
        /// Key PAM_AttendeePropertiesToDisplay, read independently of the labels above.
        /// </summary>
        public static string PamAttendeeColumnFields
        {
            get
            {
                return _getter.GetString(Keys.Pam.AttendeeColumnFields, "");
            }
        }

        /// <summary>
        /// Key PAM_AllowAttachments, true when unset. This differs from the general
        /// AllowAttachments, which falls back to false.
        /// </summary>
        public static bool PamAllowAttachments
        {
            get { return _getter.GetBool(Keys.Pam.AllowAttachments, true); }
        }

        /// <summary>
        /// Key VEMS_PAMAllowSingleDateConflict, true when unset.
        /// </summary>
        public static bool PamAllowAllowSingleDayConflicts
        {
            get { return _getter.GetBool(Keys.Pam.AllowSingleDateConflict, true); }
        }

        /// <summary>
        /// Key PAM_ServiceAuthType, read through the constant spelled SerivceAuthType. It comes
        /// back as a raw int, not an enum.
        /// </summary>
        public static int PamSerivceAuthType
        {
            get { return _getter.GetNumber(Keys.Pam.SerivceAuthType, 0); }
        }

        /// <summary>
        /// Key PAM_ServiceCallingAccount, empty when unset.
        /// </summary>
        public static string PamCallingUser
        {
            get { return _getter.GetString(Keys.Pam.CallingUserName, ""); }
        }

        /// <summary>
        /// Key PAM_ServiceCallingAccountPwd, empty when unset.
        /// </summary>
        public static string PamCallingUserPwd
        {
            get { return _getter.GetString(Keys.Pam.CallingPassword, ""); }
        }

        /// <summary>
        /// Key PAM_AllowCriticalBookingChanges, true when unset.
        /// </summary>
        public static bool PamAllowCriticalBookingChanges
        {
            get { return _getter.GetBool(Keys.Pam.AllowCriticalBookingChanges, true); }
        }
        /// <summary>
        /// Key Vems_Book_OverrideDOWForRoom, false when unset.
        /// </summary>
        public static bool BookOverrideDOWForRoom
        {
            get { return _getter.GetBool(Keys.BookOverrideDOWForRoom, false); }
        }
        /// <summary>
        /// The override is static, so one assignment applies process-wide to every request and user
        /// until it is changed again.
        /// </summary>
        public static string AttendeeCompanyLabelOverride
        {
            // An auto-property starts as null, so until this is assigned AttendeeCompanyLabel
            // reads the stored parameter.
            get;
            set;
        }
        /// <summary>
        /// When the override is not in use, this reads SODAttendeeCompanyName.
        /// </summary>
        public static string AttendeeCompanyLabel
        {
            get
            {
                // A null or empty override falls back to the stored value, and that stored value
                // itself defaults to an empty string. An override of "" therefore cannot blank the
                // label over a stored value.
                if (string.IsNullOrEmpty(AttendeeCompanyLabelOverride))
                    return _getter.GetString(Keys.Attendees.AttendeeCompanyLabel, string.Empty);

                return AttendeeCompanyLabelOverride;
            }
        }

        /// <summary>
        /// Process-wide like the company override, and null until assigned.
        /// </summary>
        public static string AttendeeEmailLabelOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Resolution runs from the override to SODAttendeeEmailAddress to an empty string. With
        /// the override null and nothing stored, the label is empty.
        /// </summary>
        public static string AttendeeEmailLabel
        {
            get
            {
                if (string.IsNullOrEmpty(AttendeeEmailLabelOverride))
                    return _getter.GetString(Keys.Attendees.AttendeeEmailLabel, string.Empty);

                return AttendeeEmailLabelOverride;
            }
        }

        /// <summary>
        /// Null until assigned. A whitespace-only value counts as set, because IsNullOrEmpty does
        /// not trim, so a single space would become the label.
        /// </summary>
        public static string AttendeeNameLabelOverride
        {
            get;
            set;
        }
        /// <summary>
        /// A null or empty override defers to SODAttendeeName, whose own fallback is an empty
        /// string.
        /// </summary>
        public static string AttendeeNameLabel
        {
            get
            {
                if (string.IsNullOrEmpty(AttendeeNameLabelOverride))
                    return _getter.GetString(Keys.Attendees.AttendeeNameLabel, string.Empty);

                return AttendeeNameLabelOverride;
            }
        }

        /// <summary>
        /// Static, so an assignment affects every later read of AttendeeNotesLabel in the process.
        /// </summary>
        public static string AttendeeNotesLabelOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Uses SODAttendeeNotes when the override is null or empty.
        /// </summary>
        public static string AttendeeNotesLabel
        {
            get
            {
                if (string.IsNullOrEmpty(AttendeeNotesLabelOverride))
                    return _getter.GetString(Keys.Attendees.AttendeeNotesLabel, string.Empty);

                return AttendeeNotesLabelOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string AttendeePhoneLabelOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Uses SODAttendeePhone and falls back to an empty string. This is separate from
        /// DefaultPhoneLabel, which reads DefaultPhone1Label and falls back to Phone.
        /// </summary>
        public static string AttendeePhoneLabel
        {
            get
            {
                if (string.IsNullOrEmpty(AttendeePhoneLabelOverride))
                    return _getter.GetString(Keys.Attendees.AttendeePhoneLabel, string.Empty);

                return AttendeePhoneLabelOverride;
            }
        }

        /// <summary>
        /// Null until assigned, like the other attendee overrides.
        /// </summary>
        public static string AttendeeVisitorLabelOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Uses SODAttendeeVisitor when the override is null or empty.
        /// </summary>
        public static string AttendeeVisitorLabel
        {
            get
            {
                if (string.IsNullOrEmpty(AttendeeVisitorLabelOverride))
                    return _getter.GetString(Keys.Attendees.AttendeeVisitorLabel, string.Empty);

                return AttendeeVisitorLabelOverride;
            }
        }

        /// <summary>
        /// Key VEMS_EmailServer, empty when unset.
        /// </summary>
        public static string MailServer
        {
            get { return _getter.GetString(Keys.Email.Mailserver, "");        }
        }
        /// <summary>
        /// Key VEMS_EmailServerPort.
        /// </summary>
        public static int SMTPServerPort
        {
            // Defaults to 25, the standard SMTP port. The SmtpUseSsl setting is read separately,
            // so enabling it does not change the port.
            get { return _getter.GetNumber(Keys.Email.SmtpServerPort, 25); }
        }
        /// <summary>
        /// Key SMTPUseSSL, which has no VEMS prefix. It is false when unset.
        /// </summary>
        public static bool SmtpUseSsl
        {
            get { return _getter.GetBool(Keys.Email.UseSSL, false); }
        }

        /// <summary>
        /// Key VEMS_EmailAccount.
        /// </summary>
        public static string AccountForEmail
        {
            get { return _getter.GetString(Keys.Email.Account, ""); }
        }
        /// <summary>
        /// Key VEMS_EmailAccountPassword, empty when unset.
        /// </summary>
        public static string PasswordForEmail
        {
            get { return _getter.GetString(Keys.Email.AccountPassword, ""); }
        }

        /// <summary>
        /// Key VEMS_EmailSender. The address is kept separately under VEMS_EmailSenderAddress and
        /// read by EmailOfSenderForEmail.
        /// </summary>
        public static string NameOfSenderForEmail
        {
            get { return _getter.GetString(Keys.Email.NameOfSender, ""); }
        }
        /// <summary>
        /// Key VEMS_EmailSenderAddress.
        /// </summary>
        public static string EmailOfSenderForEmail
        {
            get { return _getter.GetString(Keys.Email.EmailOfSender, ""); }
        }

        /// <summary>
        /// Key Vems_AllowEmailMyPassword, false when unset.
        /// </summary>
        public static bool AllowEmailMyPassword
        {
            get { return _getter.GetBool(Keys.AllowEmailMyPassword, false); }
        }
        /// <summary>
        /// Null until assigned. Once it is set to a non-empty string, it replaces the stored link
        /// text for every caller in the process.
        /// </summary>
        public static string WebAppLinkTextOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads VirtualWebLinkHyperlinkText from the Email group of Keys.
        /// </summary>
        public static string WebAppLinkText
        {
            get
            {
                // A null or empty override falls back to the stored text. When neither is set, the
                // result is "View Reservation Summary".
                if (string.IsNullOrEmpty(WebAppLinkTextOverride))
                    return _getter.GetString(Keys.Email.WebAppLinkText, "View Reservation Summary");

                return WebAppLinkTextOverride;
            }
        }

        /// <summary>
        /// Key VEMS_User_AllowEmailOptOut, true when unset.
        /// </summary>
        public static bool AllowEmailOptOut
        {
            get { return _getter.GetBool(Keys.AllowEmailOptOut, true); }
        }
        /// <summary>
        /// Key VEMS_User_RequirePhone, false when unset. It is separate from
        /// ReservationsRequireContactPhone.
        /// </summary>
        public static bool AccountRequirePhone
        {
            get { return _getter.GetBool(Keys.AccountRequirePhone, false); }
        }

        /// <summary>
        /// Key Vems_MakeAreaItsOwnFilter, false when unset.
        /// </summary>
        public static bool MakeAreaItsOwnFilter
        {
            get { return _getter.GetBool(Keys.MakeAreaItsOwnFilter, false); }
        }

        /// <summary>
        /// Static and null by default. A non-empty value changes the phone label for all later
        /// reads in the process.
        /// </summary>
        public static string DefaultPhoneLabelOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads DefaultPhone1Label.
        /// </summary>
        public static string DefaultPhoneLabel
        {
            get
            {
                // A null or empty override falls back to the stored title, and then to the literal
                // default. The same override-first pattern applies to every title below.
                if (string.IsNullOrEmpty(DefaultPhoneLabelOverride))
                    return _getter.GetString(Keys.Titles.Phone, "Phone");

                return DefaultPhoneLabelOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string DefaultFaxLabelOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads DefaultPhone2Label, the second phone label, with Fax as the literal fallback. With
        /// the override null and nothing stored, the label is Fax.
        /// </summary>
        public static string DefaultFaxLabel
        {
            get
            {
                if (string.IsNullOrEmpty(DefaultFaxLabelOverride))
                    return _getter.GetString(Keys.Titles.Fax, "Fax");

                return DefaultFaxLabelOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string RoomSizeLabelOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads RoomSizeTitle and falls back to Size.
        /// </summary>
        public static string RoomSizeLabel
        {
            get
            {
                if (string.IsNullOrEmpty(RoomSizeLabelOverride))
                    return _getter.GetString(Keys.Titles.RoomSizeLabel, "Size");

                return RoomSizeLabelOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string BuildingTitleSingularOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads BuildingTitleSingular.
        /// </summary>
        public static string BuildingTitleSingular
        {
            get
            {
                if (string.IsNullOrEmpty(BuildingTitleSingularOverride))
                    return _getter.GetString(Keys.Titles.BuildingSingular, "Building");

                return BuildingTitleSingularOverride;
            }
        }

        /// <summary>
        /// Null until assigned, and set independently of the singular override.
        /// </summary>
        public static string BuildingTitlePluralOverride
        {
            get;
            set;
        }
        /// <summary>
        /// The plural is not derived from the singular. Storing only BuildingTitleSingular as Hall
        /// still leaves this at Buildings.
        /// </summary>
        public static string BuildingTitlePlural
        {
            get
            {
                if (string.IsNullOrEmpty(BuildingTitlePluralOverride))
                    return _getter.GetString(Keys.Titles.BuildingPlural, "Buildings");

                return BuildingTitlePluralOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string RoomTitleSingularOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads RoomTitleSingular.
        /// </summary>
        public static string RoomTitleSingular
        {
            get
            {
                if (string.IsNullOrEmpty(RoomTitleSingularOverride))
                    return _getter.GetString(Keys.Titles.RoomSingular, "Room");

                return RoomTitleSingularOverride;
            }
        }
        /// <summary>
        /// Reads the parameter ConfirmationSummaryRoomDescriptionFormat and returns it as a raw
        /// int, 0 when unset.
        /// </summary>
        public static int ConfirmationSummaryBuildingFormat
        {
            get
            {
                return _getter.GetNumber(Keys.ConfirmationSummaryRoomDescriptionFormat, 0);
            }
        }

        /// <summary>
        /// Null until assigned, like every override in this class.
        /// </summary>
        public static string RoomTitlePluralOverride
        {
            get;
            set;
        }
        public static string RoomTitlePlural
        {
            get
            {
                // Resolution order is the override, then the stored title, then "Rooms".
                if (string.IsNullOrEmpty(RoomTitlePluralOverride))
                    return _getter.GetString(Keys.Titles.RoomPlural, "Rooms");
                return RoomTitlePluralOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string AcademicUnitTitleSingularOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads AcademicUnitTitleSingular.
        /// </summary>
        public static string AcademicUnitTitleSingular
        {
            get
            {
                if (string.IsNullOrEmpty(AcademicUnitTitleSingularOverride))
                    return _getter.GetString(Keys.Titles.AcademicUnitSingular, "Academic Unit");

                return AcademicUnitTitleSingularOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string AcademicUnitTitlePluralOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads AcademicUnitTitlePlural and falls back to Academic Units, independent of the
        /// singular.
        /// </summary>
        public static string AcademicUnitTitlePlural
        {
            get
            {
                if (string.IsNullOrEmpty(AcademicUnitTitlePluralOverride))
                    return _getter.GetString(Keys.Titles.AcademicUnitPlural, "Academic Units");

                return AcademicUnitTitlePluralOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string SubjectTitleSingularOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads SubjectTitleSingular.
        /// </summary>
        public static string SubjectTitleSingular
        {
            get
            {
                if (string.IsNullOrEmpty(SubjectTitleSingularOverride))
                    return _getter.GetString(Keys.Titles.SubjectSingular, "Subject");

                return SubjectTitleSingularOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string SubjectTitlePluralOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads SubjectTitlePlural and falls back to Subjects.
        /// </summary>
        public static string SubjectTitlePlural
        {
            get
            {
                if (string.IsNullOrEmpty(SubjectTitlePluralOverride))
                    return _getter.GetString(Keys.Titles.SubjectPlural, "Subjects");

                return SubjectTitlePluralOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string DomainTitleSingularOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads DomainTitleSingular.
        /// </summary>
        public static string DomainTitleSingular
        {
            get
            {
                if (string.IsNullOrEmpty(DomainTitleSingularOverride))
                    return _getter.GetString(Keys.Titles.DomainSingular, "Domain");

                return DomainTitleSingularOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string DomainTitlePluralOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads DomainTitlePlural and falls back to Domains.
        /// </summary>
        public static string DomainTitlePlural
        {
            get
            {
                if (string.IsNullOrEmpty(DomainTitlePluralOverride))
                    return _getter.GetString(Keys.Titles.DomainPlural, "Domains");

                return DomainTitlePluralOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string EventsTitleSingularOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads VEMS_EventTitleSingular, which, unlike most title keys, carries the VEMS_ prefix.
        /// </summary>
        public static string EventsTitleSingular
        {
            get
            {
                if (string.IsNullOrEmpty(EventsTitleSingularOverride))
                    return _getter.GetString(Keys.Titles.EventSingular, "Event");

                return EventsTitleSingularOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string EventsTitlePluralOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads VEMS_EventTitlePlural and falls back to Events.
        /// </summary>
        public static string EventsTitlePlural
        {
            get
            {
                if (string.IsNullOrEmpty(EventsTitlePluralOverride))
                    return _getter.GetString(Keys.Titles.EventPlural, "Events");
                return EventsTitlePluralOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string GroupTitleSingularOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads GroupTitleSingular.
        /// </summary>
        public static string GroupTitleSingular
        {
            get
            {
                if (string.IsNullOrEmpty(GroupTitleSingularOverride))
                    return _getter.GetString(Keys.Titles.GroupSingular, "Group");

                return GroupTitleSingularOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string GroupTitlePluralOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads GroupTitlePlural and falls back to Groups.
        /// </summary>
        public static string GroupTitlePlural
        {
            get
            {
                if (string.IsNullOrEmpty(GroupTitlePluralOverride))
                    return _getter.GetString(Keys.Titles.GroupPlural, "Groups");
                return GroupTitlePluralOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string FirstContactTitleOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads FirstContactTitle and falls back to Contact.
        /// </summary>
        public static string FirstContactTitle
        {
            get
            {
                if (string.IsNullOrEmpty(FirstContactTitleOverride))
                    return _getter.GetString(Keys.Titles.FirstContact, "Contact");

                return FirstContactTitleOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string AlternateContactTitleOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads SecondContactTitle through the constant SecondContact and falls back to Alternate
        /// Contact.
        /// </summary>
        public static string AlternateContactTitle
        {
            get
            {
                if (string.IsNullOrEmpty(AlternateContactTitleOverride))
                    return _getter.GetString(Keys.Titles.SecondContact, "Alternate Contact");

                return AlternateContactTitleOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string SalesCategoryTitleSingularOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads SalesCategoryTitle, whose name has no Singular suffix.
        /// </summary>
        public static string SalesCategoryTitleSingular
        {
            get
            {
                if (string.IsNullOrEmpty(SalesCategoryTitleSingularOverride))
                    return _getter.GetString(Keys.Titles.SalesCategory, "Sales Category");

                return SalesCategoryTitleSingularOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string EventCoordinatorTitleOverride
        {
            get;
            set;
        }

        /// <summary>
        /// Reads EventCoordinatorTitle and falls back to Event Coordinator.
        /// </summary>
        public static string EventCoordinatorTitle
        {
            get
            {
                if (string.IsNullOrEmpty(EventCoordinatorTitleOverride))
                    return _getter.GetString(Keys.Titles.EventCoordinator, "Event Coordinator");
                return EventCoordinatorTitleOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string SalesCategoryTitlePluralOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads SalesCategoryTitlePlural and falls back to Sales Categories.
        /// </summary>
        public static string SalesCategoryTitlePlural
        {
            get
            {
                if (string.IsNullOrEmpty(SalesCategoryTitlePluralOverride))
                    return _getter.GetString(Keys.Titles.SalesCategoryPlural, "Sales Categories");

                return SalesCategoryTitlePluralOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string BillingReferenceTitleSingularOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads BillingReferenceTitle.
        /// </summary>
        public static string BillingReferenceTitleSingular
        {
            get
            {
                if (string.IsNullOrEmpty(BillingReferenceTitleSingularOverride))
                    return _getter.GetString(Keys.Titles.BillingReference, "Billing Reference");

                return BillingReferenceTitleSingularOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string BillingReferenceTitlePluralOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads BillingReferenceTitlePlural and falls back to Billing References.
        /// </summary>
        public static string BillingReferenceTitlePlural
        {
            get
            {
                if (string.IsNullOrEmpty(BillingReferenceTitlePluralOverride))
                    return _getter.GetString(Keys.Titles.BillingReferencePlural, "Billing References");

                return BillingReferenceTitlePluralOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string PONumberTitleOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads PONumberTitle and falls back to PO Number.
        /// </summary>
        public static string PONumberTitle
        {
            get
            {
                if (string.IsNullOrEmpty(PONumberTitleOverride))
                    return _getter.GetString(Keys.Titles.PoNumber, "PO Number");

                return PONumberTitleOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string AreaTitleSingularOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads AreaTitleSingular.
        /// </summary>
        public static string AreaTitleSingular
        {
            get
            {
                if (string.IsNullOrEmpty(AreaTitleSingularOverride))
                    return _getter.GetString(Keys.Titles.AreaSingular, "Area");

                return AreaTitleSingularOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string AreaTitlePluralOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads AreaTitlePlural and falls back to Areas.
        /// </summary>
        public static string AreaTitlePlural
        {
            get
            {
                if (string.IsNullOrEmpty(AreaTitlePluralOverride))
                    return _getter.GetString(Keys.Titles.AreaPlural, "Areas");

                return AreaTitlePluralOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string PrivateLabelOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads VEMS_PrivateTitle and falls back to Private.
        /// </summary>
        public static string PrivateLabel
        {
            get
            {
                if (string.IsNullOrEmpty(PrivateLabelOverride))
                    return _getter.GetString(Keys.Titles.PrivateLabel, "Private");

                return PrivateLabelOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string UserIdLabelOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads VEMS_UserIdLabel and falls back to User Id.
        /// </summary>
        public static string UserIdLabel
        {
            get
            {
                if (string.IsNullOrEmpty(UserIdLabelOverride))
                    return _getter.GetString(Keys.Titles.UserIdLabel, "User Id");

                return UserIdLabelOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string ExternalReferenceTitleOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads ExternalReferenceTitle.
        /// </summary>
        public static string ExternalReferenceTitle
        {
            get
            {
                if (string.IsNullOrEmpty(ExternalReferenceTitleOverride))
                    return _getter.GetString(Keys.Titles.ExternalReference, "External Reference");

                return ExternalReferenceTitleOverride;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static string SisTitleOverride
        {
            get;
            set;
        }
        /// <summary>
        /// Reads SISTitle and falls back to SIS.
        /// </summary>
        public static string SisTitle
        {
            get
            {
                if (string.IsNullOrEmpty(SisTitleOverride))
                    return _getter.GetString(Keys.Titles.Sis, "SIS");

                return SisTitleOverride;
            }
        }

        #region Portal Authentication Parameters

        /// <summary>
        /// Key VEMS_PortalAuthenticationMethod. The fallback is the number of the Querystring
        /// member.
        /// </summary>
        public static Core.PortalAuthenticationMethod PortalAuthenticationMethod
        {
            get
            {
                // The stored number is cast straight to the enum with no range check. A number
                // with no matching member passes through unchanged, so callers must handle unknown
                // values. The same applies to every enum property here.
                return
                    (Core.PortalAuthenticationMethod)_getter.GetNumber(Keys.Authentication.Portal.Method,
                                                                       Utilities.GetInt(
                                                                           Core.PortalAuthenticationMethod.Querystring));
            }
        }

        /// <summary>
        /// Key VEMS_PortalAuthenticationVariable.
        /// </summary>
        public static string PortalAuthenticationVariable
        {
            // Names the request variable from which the portal identity is read. It is used
            // together with PortalAuthenticationMethod.
            get { return _getter.GetString(Keys.Authentication.Portal.Variable, "NetworkId"); }
        }

        /// <summary>
        /// Key VEMS_PortalAuthenticationEmailVariable, falling back to Email. Each portal variable
        /// name is read on its own, independent of the method setting.
        /// </summary>
        public static string PortalAuthenticationEmailVariable
        {
            get { return _getter.GetString(Keys.Authentication.Portal.EmailVariable, "Email"); }
        }

        /// <summary>
        /// Key VEMS_PortalAuthenticationNameVariable, falling back to Name.
        /// </summary>
        public static string PortalAuthenticationNameVariable
        {
            get { return _getter.GetString(Keys.Authentication.Portal.NameVariable, "Name"); }
        }

        /// <summary>
        /// Key VEMS_PortalAuthenticationPhoneVariable, falling back to Phone.
        /// </summary>
        public static string PortalAuthenticationPhoneVariable
        {
            get { return _getter.GetString(Keys.Authentication.Portal.PhoneVariable, "Phone"); }
        }

        /// <summary>
        /// Key VEMS_PortalAuthenticationFaxVariable, falling back to Fax.
        /// </summary>
        public static string PortalAuthenticationFaxVariable
        {
            get { return _getter.GetString(Keys.Authentication.Portal.FaxVariable, "Fax"); }
        }

        /// <summary>
        /// Key VEMS_PortalAuthenticationExRefVariable.
        /// </summary>
        public static string PortalAuthenticationExternalRefernceVariable
        {
            get { return _getter.GetString(Keys.Authentication.Portal.ExternalReferenceVariable, "ExternalReference"); }
        }

        /// <summary>
        /// Defaults to the same text as the external-reference variable, so with nothing stored
        /// both return "ExternalReference".
        /// </summary>
        public static string PortalAuthenticationCookieKey
        {
            // Key VEMS_PortalAuthenticationCookieKey. It is separate from the ExRef variable key,
            // so storing one does not change the other.
            get { return _getter.GetString(Keys.Authentication.Portal.CookieName, "ExternalReference"); }
        }

        /// <summary>
        /// Reads VEMS_User_LoginFields, given as a literal instead of a Keys constant.
        /// </summary>
        public static AuthenticationFields FieldForAuthentication
        {
            get
            {
                // The fallback is AuthenticationFields.All, so an unset key allows every login
                // field.
                return (AuthenticationFields)
                    _getter.GetNumber("VEMS_User_LoginFields", Utilities.GetInt(AuthenticationFields.All));
            }
        }

        #endregion 

        /// <summary>
        /// Key VEMS_Default_RoomDisplay. BookRoomDisplay and VemsRoomDropDownDisplay pass this
        /// property as their fallback.
        /// </summary>
        public static RoomDisplay DefaultRoomDisplay
        {
            get
            {
                return (RoomDisplay)_getter.GetNumber(Keys.RoomDisplay.Default, Utilities.GetInt(RoomDisplay.Description));
            }
        }

        /// <summary>
        /// Key VEMS_Book_RoomDisplay. C# evaluates arguments before the call, so DefaultRoomDisplay
        /// is read on every access, even when the book key is stored.
        /// </summary>
        public static RoomDisplay BookRoomDisplay
        {
            get
            {
                // The fallback is DefaultRoomDisplay, so when the book key is unset the book
                // follows the default display. For example, if the default key holds 2 and the
                // book key is missing, this returns 2. If both are missing, it returns
                // RoomDisplay.Description.
                return (RoomDisplay)_getter.GetNumber(Keys.RoomDisplay.Book, Utilities.GetInt(DefaultRoomDisplay));
            }
        }

        /// <summary>
        /// Key VEMS_Book_BuildingDisplay.
        /// </summary>
        public static BuildingDisplay BookBuildingDisplay
        {
            get
            {
                // The fallback chains to DefaultBuildingDisplay, so an unset book key follows
                // whatever the default building display resolves to.
                return
                    (BuildingDisplay)_getter.GetNumber(Keys.BuildingDisplay.Book, Utilities.GetInt(DefaultBuildingDisplay));
            }
        }
        /// <summary>
        /// Key VEMS_DropDown_BuildingDisplay. DefaultBuildingDisplay is looked up each time as the
        /// argument, whether or not this key is stored.
        /// </summary>
        public static BuildingDisplay DropDownBuildingDisplay
        {
            get
            {
                // The fallback chains to DefaultBuildingDisplay, just as BookBuildingDisplay does.
                return
                    (BuildingDisplay)_getter.GetNumber(Keys.BuildingDisplay.DropDown, Utilities.GetInt(DefaultBuildingDisplay));
            }
        }

        /// <summary>
        /// Reads Vems_Reservations_RoomSort, the same key as DefaultRoomSortColumn and
        /// RoomSortColumn, but casts to RoomRequestSortOptions. One stored number is read as a
        /// member of whichever enum the caller uses.
        /// </summary>
        public static RoomRequestSortOptions ReservationsRoomSort
        {
            get
            {
                return
                    (RoomRequestSortOptions)
                    _getter.GetNumber(Keys.RoomSort, Utilities.GetInt(RoomRequestSortOptions.RoomDescription));
            }
        }



        /// <summary>
        /// Key VEMS_Default_BuildingDisplay. Three building display properties use it as their
        /// fallback, so its stored value carries into each of them whose own key is unset.
        /// </summary>
        public static BuildingDisplay DefaultBuildingDisplay
        {
            get
            {
                return
                    (BuildingDisplay)
                    _getter.GetNumber(Keys.BuildingDisplay.Default, Utilities.GetInt(BuildingDisplay.Description));
            }
        }

        /// <summary>
        /// Parameter name read by DefaultWebTemplate.
        /// </summary>
        private const string defaultWebTemplateKey = "VEMS_User_WebTemplate";
        /// <summary>
        /// Returned as a raw int, 0 when unset.
        /// </summary>
        public static int DefaultWebTemplate
        {
            get
            {
                return _getter.GetNumber(defaultWebTemplateKey, 0);
            }
        }

        private const string defaultCancelReason = "VEMS_DefaultCancelReason";
        /// <summary>
        /// Returned as a raw integer, 0 when unset.
        /// </summary>
        public static int DefaultCancelReason
        {
            get
            {
                // Reads through Keys.DefaultCancelReason. That holds the same string as the
                // private defaultCancelReason constant above.
                return _getter.GetNumber(Keys.DefaultCancelReason, 0);
            }
        }

        /// <summary>
        /// Parameter name read by DefaultWebUserSecurityState.
        /// </summary>
        private const string defaultWebUserSecurityStateKey = "VEMS_User_SecurityStatus";
        /// <summary>
        /// Reads VEMS_User_SecurityStatus.
        /// </summary>
        public static Core.SecurityState DefaultWebUserSecurityState
        {
            get
            {
                // The fallback is SecurityState.Pending for web users with no stored state.
                return (Core.SecurityState)_getter.GetNumber(defaultWebUserSecurityStateKey, Utilities.GetInt(Core.SecurityState.Pending));
            }
        }

        /// <summary>
        /// Parameter name read by DefaultHomePage.
        /// </summary>
        private const string defaultHomePageKey = "VEMS_DefaultHomePage";
        /// <summary>
        /// Gets the default home page.
        /// </summary>
        /// <value>The default home page.</value>
        public static Core.HomePageTypes DefaultHomePage
        {
            // The fallback is the number of SiteHome. An unknown stored number passes through the
            // cast.
            get
            {
                // Authenticated users land on the site home tab by default, and unauthenticated
                // users on the my home tab, where the sign-in form is.
                return (Core.HomePageTypes)_getter.GetNumber(defaultHomePageKey, Utilities.GetInt(Core.HomePageTypes.SiteHome));
            }
        }

        /// <summary>
        /// Parameter name for the unauthenticated home page, kept separate from the authenticated
        /// one.
        /// </summary>
        private const string defaultHomePageUnauthenticatedKey = "VEMS_DefaultHomePageUnauthenticated";
        /// <summary>
        /// Gets the default home page.
        /// </summary>
        /// <value>The default home page.</value>
        public static Obbevo.Core.HomePageTypes DefaultHomePageUnauthenticated
        {
            // Falls back to the number of MyHome, so the two home page settings differ when
            // neither is stored.
            get
            {
                return (Core.HomePageTypes)_getter.GetNumber(defaultHomePageUnauthenticatedKey,
                                                             Utilities.GetInt(Core.HomePageTypes.MyHome));
            }
        }

        /// <summary>
        /// Parameter name read by ShowInfographicsOnMyHome.
        /// </summary>
        private const string showInfographicsKey = "VEMS_ShowInfographics";

        /// <summary>
        /// Gets a value indicating whether [show infographics on my home].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show infographics on my home]; otherwise, <c>false</c>.
        /// </value>
        public static bool ShowInfographicsOnMyHome
        {
            // False when unset.
            get
            {
                return _getter.GetBool(showInfographicsKey, false);
            }
        }
        /// <summary>
        /// Parameter name read by ShowBillingReferencesOnWebUser.
        /// </summary>
        private const string showBillingReferencesOnWebUser = "Vems_ShowBillingRefOnWebUser";

        /// <summary>
        /// Gets a value indicating whether [show billing references on web user].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show billing references on web user]; otherwise, <c>false</c>.
        /// </value>
        public static bool ShowBillingReferencesOnWebUser
        {
            // False when unset.
            get
            {
                return _getter.GetBool(showBillingReferencesOnWebUser, false);
            }
        }

        /// <summary>
        /// Parameter name read by AutoCreateUsers.
        /// </summary>
        private const string autoAddWindowsUsersKey = "VEMS_AutoCreateUsers";
        /// <summary>
        /// Off unless that parameter is stored as true.
        /// </summary>
        public static bool AutoCreateUsers
        {
            get
            {
                return _getter.GetBool(autoAddWindowsUsersKey, false);
            }
        }

        /// <summary>
        /// Literal key VemsBuildingDropDownDisplay.
        /// </summary>
        public static BuildingDisplay VemsBuildingDropDownDisplay
        {
            get
            {
                // The fallback chains to DefaultBuildingDisplay, so this drop-down follows the
                // default display unless its own key is set.
                return (BuildingDisplay)_getter.GetNumber("VemsBuildingDropDownDisplay", Utilities.GetInt(DefaultBuildingDisplay));
            }
        }
        /// <summary>
        /// Literal key VemsBuildingDropDownSortDirection. The number is cast to
        /// System.ComponentModel.ListSortDirection, where Ascending is 0 and Descending is 1. Any
        /// other number passes through.
        /// </summary>
        public static ListSortDirection VemsBuildingDropDownSortDirection
        {
            get
            {
                // Defaults to Ascending, the same as the room drop-down below.
                return (ListSortDirection)_getter.GetNumber("VemsBuildingDropDownSortDirection", Utilities.GetInt(ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Literal key VemsRoomDropDownDisplay.
        /// </summary>
        public static RoomDisplay VemsRoomDropDownDisplay
        {
            get
            {
                // The fallback chains to DefaultRoomDisplay, so this drop-down follows the default
                // room display unless its own key is set.
                return (RoomDisplay)_getter.GetNumber("VemsRoomDropDownDisplay", Utilities.GetInt(DefaultRoomDisplay));
            }
        }


        /// <summary>
        /// Literal key VemsRoomDropDownSortDirection. A stored 1 gives Descending, and a stored 0
        /// or no value gives Ascending.
        /// </summary>
        public static ListSortDirection VemsRoomDropDownSortDirection
        {
            get
            {
                return (ListSortDirection)_getter.GetNumber("VemsRoomDropDownSortDirection", Utilities.GetInt(ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Parameter name read by VemsPageLabelLookupLocation.
        /// </summary>
        private const string vemsPageLabelLookupLocation = "VemsPageLabelLookup";
        /// <summary>
        /// An unchecked cast, like the other enum settings.
        /// </summary>
        public static VemsPageLabelLookupOptions VemsPageLabelLookupLocation
        {
            get
            {
                // Defaults to looking labels up in the database.
                return
                    (VemsPageLabelLookupOptions)_getter.GetNumber(vemsPageLabelLookupLocation,
                                                                  Utilities.GetInt(VemsPageLabelLookupOptions.Database));
            }
        }

        #region BrowseEvents Parameters

        /// <summary>
        /// Key VEMS_Browse_DefaultDisplayFormat, returned as a raw int, 0 when unset.
        /// </summary>
        public static int BrowseEventsDefaultDisplayFormat
        {
            get
            {
                return _getter.GetNumber(Keys.BrowseEvents.DefaultDisplayFormat, 0);
            }
        }

        /// <summary>
        /// Key VEMS_Browse_ShowGroupNameInResults, true when unset.
        /// </summary>
        public static bool BrowseEventsShowGroupName
        {
            get
            {
                return _getter.GetBool(Keys.BrowseEvents.ShowGroupNameInResults, true);
            }
        }

        /// <summary>
        /// Key VEMS_Browse_ThirdLevelSort, returned as a raw int, 0 when unset.
        /// </summary>
        public static int BrowseEventsThirdLevelSort
        {
            get
            {
                return _getter.GetNumber(Keys.BrowseEvents.ThirdLevelSort, 0);
            }
        }

        /// <summary>
        /// Key VEMS_Browse_ShowGroupTypeDropDown, hidden unless stored as true.
        /// </summary>
        public static bool BrowseEventsShowGroupTypeDropDown
        {
            get { return _getter.GetBool(Keys.BrowseEvents.ShowGroupTypeDropDown, false);  }
        }
        /// <summary>
        /// Key VEMS_Browse_ShowRoomTypeDropDown, hidden unless stored as true.
        /// </summary>
        public static bool BrowseEventsShowRoomTypeDropDown
        {
            get { return _getter.GetBool(Keys.BrowseEvents.ShowRoomTypeDropDown, false);  }
        }
        /// <summary>
        /// Key VEMS_Browse_ShowLocation, true when unset.
        /// </summary>
        public static bool BrowseEventsShowLocation
        {
            get { return _getter.GetBool(Keys.BrowseEvents.ShowLocation, true); }
        }

        /// <summary>
        /// Key VEMS_Browse_MaxEventsPerDayDaily.
        /// </summary>
        public static int BrowseNumberOfEventsToDisplayOnDailyView
        {
            get
            {
                // This is the number of events shown per day in the daily view. The monthly view
                // defaults to 5 and the weekly view to 10, so each view keeps its own limit.
                return _getter.GetNumber(Keys.BrowseEvents.MaxEventsPerDayDaily, 50);
            }
        }
        /// <summary>
        /// Key VEMS_Browse_MaxEventsPerDayMonthly. With nothing stored, the monthly view is given
        /// 5.
        /// </summary>
        public static int BrowseNumberOfEventsToDisplayOnMonthlyView
        {
            get
            {
                return _getter.GetNumber(Keys.BrowseEvents.MaxEventsPerDayMonthly, 5);
            }
        }
        /// <summary>
        /// Key VEMS_Browse_MaxEventsPerDayWeekly. With nothing stored, the weekly view is given 10.
        /// </summary>
        public static int BrowseNumberOfEventsToDisplayOnWeeklyView
        {
            get
            {
                return _getter.GetNumber(Keys.BrowseEvents.MaxEventsPerDayWeekly, 10);
            }
        }

        /// <summary>
        /// Key VEMS_Browse_ShowEndTime, true when unset.
        /// </summary>
        public static bool BrowseShowEndTime
        {
            get { return _getter.GetBool(Keys.BrowseEvents.ShowEndTime, true); }
        }

        /// <summary>
        /// Key VEMS_Browse_DropEventsInPast, false when unset.
        /// </summary>
        public static bool BrowseEventsDropEventsInPastForToday
        {
            get { return _getter.GetBool(Keys.BrowseEvents.DropEventsInPast, false); }
        }
        /// <summary>
        /// Key Vems_Browse_CollapseToReservation, false when unset.
        /// </summary>
        public static bool BrowseEventsCollapseToReservation
        {
            get { return _getter.GetBool(Keys.BrowseEvents.CollapseToReservation, false); }
        }

        #endregion

        /// <summary>
        /// Key Vems_Reservations_WarnUserIfSelectionMissingDate, false when unset.
        /// </summary>
        public static bool ReservationsWarnIfDateMissing
        {
            get { return _getter.GetBool(Keys.RoomRequest.WarnIfDateMissing, false); }
        }

        /// <summary>
        /// Key VEMS_LocationFormat. Five location format properties pass this one as their
        /// fallback.
        /// </summary>
        public static LocationFormats DefaultLocationFormat
        {
            get {
                return
                    (LocationFormats)
                    _getter.GetNumber(Keys.LocationFormats.Default,
                                      Utilities.GetInt(LocationFormats.BuildingDescriptionRoomDescription));
            }
        }

        /// <summary>
        /// Key VEMS_LocationStringFormat.
        /// </summary>
        public static string LocationStringFormat
        {
            // The value is used as a composite format string with two slots. Given "A" and "B",
            // the default "{0} - {1}" yields "A - B". A stored value that references a slot beyond
            // {1} makes string.Format throw FormatException.
            get { return _getter.GetString(Keys.LocationFormats.FormatString, "{0} - {1}"); }
        }

        /// <summary>
        /// Key VEMS_BrowseEvents_LocationFormat. If the default key holds 3 and this key is unset,
        /// the result is 3 cast to LocationFormats.
        /// </summary>
        public static LocationFormats BrowseEventsLocationFormat
        {
            get
            {
                // The fallback is DefaultLocationFormat, so every location format below inherits
                // the default one until its own key is set. When nothing is stored at all, the
                // result is BuildingDescriptionRoomDescription.
                return (LocationFormats)
                    _getter.GetNumber(Keys.LocationFormats.BrowseEvents,
                                      Utilities.GetInt(DefaultLocationFormat));
            }
        }
        /// <summary>
        /// Key VEMS_Tip_LocationFormat, which falls back to DefaultLocationFormat.
        /// </summary>
        public static LocationFormats ToolTipLocationFormat
        {
            get
            {
                return (LocationFormats)
                    _getter.GetNumber(Keys.LocationFormats.ToolTip,
                                      Utilities.GetInt(DefaultLocationFormat));
            }
        }

        /// <summary>
        /// Key VEMS_ReservationSummary_LocationFormat, which falls back to DefaultLocationFormat.
        /// </summary>
        public static LocationFormats ReservationSummaryLocationFormat
        {
            get
            {
                return (LocationFormats)
                    _getter.GetNumber(Keys.LocationFormats.ReservationSummary,
                                      Utilities.GetInt(DefaultLocationFormat));
            }
        }

        /// <summary>
        /// Key VEMS_BrowseFacilities_LocationFormat, which falls back to DefaultLocationFormat.
        /// </summary>
        public static LocationFormats BrowseFacilitiesLocationFormat
        {
            get
            {
                return (LocationFormats)
                    _getter.GetNumber(Keys.LocationFormats.BrowseFacilities,
                                      Utilities.GetInt(DefaultLocationFormat));
            }
        }

        /// <summary>
        /// Key VEMS_RoomRequest_LocationFormat, which falls back to DefaultLocationFormat.
        /// </summary>
        public static LocationFormats RoomRequestLocationFormat
        {
            get
            {
                return (LocationFormats)
                    _getter.GetNumber(Keys.LocationFormats.RoomRequest,
                                      Utilities.GetInt(DefaultLocationFormat));
            }
        }

        #region LDAP parameters

        /// <summary>
        /// The directory keys are literals. Most start with LDAP_, while this one is written
        /// Ldap_AdsPath.
        /// </summary>
        public static string LdapAdsPath
        {
            // Default attribute names like this one are used when the directory keys are unset.
            get { return _getter.GetString("Ldap_AdsPath", "adspath"); }
        }

        /// <summary>
        /// Key LDAP_Authenticate, off when unset.
        /// </summary>
        public static bool LdapAuthenticate
        {
            get { return _getter.GetBool("LDAP_Authenticate", false); }
        }

        /// <summary>
        /// Key LDAP_AuthenticateEverydayMobile. It is read separately from LdapAuthenticate, so the
        /// two can differ.
        /// </summary>
        public static bool LdapAuthenticateEverydayMobile
        {
            get { return _getter.GetBool("LDAP_AuthenticateEverydayMobile", false); }
        }

        /// <summary>
        /// Key LDAP_UseForTemplateAssignment, true when unset, unlike LdapAuthenticate.
        /// </summary>
        public static bool LdapUseForTemplateAssignment
        {
            get { return _getter.GetBool("LDAP_UseForTemplateAssignment", true); }
        }

        /// <summary>
        /// Key LDAP_WebUserFieldForGroupLookup, returned as a raw int, 0 when unset.
        /// </summary>
        public static int LdapWebUserFieldToUseForGroupLookup
        {
            get { return _getter.GetNumber("LDAP_WebUserFieldForGroupLookup", 0); }
        }

        /// <summary>
        /// Key LDAP_AuthenticationType, returned as a raw int, 0 when unset.
        /// </summary>
        public static int LdapAuthenticationType
        {
            get { return _getter.GetNumber("LDAP_AuthenticationType", 0); }
        }

        /// <summary>
        /// Key LDAP_FullUserId, falling back to cn.
        /// </summary>
        public static string LdapFullUserId
        {
            get { return _getter.GetString("LDAP_FullUserId", "cn"); }
        }

        /// <summary>
        /// Key LDAP_GroupCategoryName, falling back to groupOfNames.
        /// </summary>
        public static string LdapGroupCategoryName
        {
            get { return _getter.GetString("LDAP_GroupCategoryName", "groupOfNames"); }
        }

        public static string LdapDomainList
        {
            // Defaults to empty.
            get { return _getter.GetString("LDAP_DomainList", string.Empty); }
        }
        

        /// <summary>
        /// Key LDAP_GroupMemberName, falling back to member.
        /// </summary>
        public static string LdapGroupMemberName
        {
            get { return _getter.GetString("LDAP_GroupMemberName", "member"); }
        }

        /// <summary>
        /// Key LDAP_GroupMemberUserName, falling back to cn.
        /// </summary>
        public static string LdapGroupMemberUserName
        {
            get { return _getter.GetString("LDAP_GroupMemberUserName", "cn"); }
        }

        /// <summary>
        /// Three settings fall back to cn: LdapFullUserId, LdapGroupMemberUserName and this one.
        /// Each has its own key.
        /// </summary>
        public static string LdapGroupName
        {
            get { return _getter.GetString("LDAP_GroupName", "cn"); }
        }

        /// <summary>
        /// Key LDAP_LDAPDomainAndUser, empty when unset.
        /// </summary>
        public static string LdapDomainAndUser
        {
            get { return _getter.GetString("LDAP_LDAPDomainAndUser", ""); }
        }

        /// <summary>
        /// Key LDAP_LDAPPassword, empty when unset.
        /// </summary>
        public static string LdapPassword
        {
            get { return _getter.GetString("LDAP_LDAPPassword", ""); }
        }

        /// <summary>
        /// Key LDAP_LDAPRootPath, empty when unset.
        /// </summary>
        public static string LdapRootPath
        {
            get { return _getter.GetString("LDAP_LDAPRootPath", ""); }
        }

        /// <summary>
        /// Key LDAP_NameProperty, falling back to displayname.
        /// </summary>
        public static string LdapNameProperty
        {
            get { return _getter.GetString("LDAP_NameProperty", "displayname"); }
        }

        /// <summary>
        /// Key LDAP_PhoneProperty, falling back to telephonenumber.
        /// </summary>
        public static string LdapPhoneProperty
        {
            get { return _getter.GetString("LDAP_PhoneProperty", "telephonenumber"); }
        }

        /// <summary>
        /// Key LDAP_SecurityGroupQuery, empty when unset.
        /// </summary>
        public static string LdapSecurityGroupQuery
        {
            get { return _getter.GetString("LDAP_SecurityGroupQuery", ""); }
        }

        /// <summary>
        /// Key LDAP_UseAD, false when unset.
        /// </summary>
        public static bool LdapUseActiveDirectory
        {
            get { return _getter.GetBool("LDAP_UseAD", false); }
        }

        /// <summary>
        /// Key LDAP_UserId, empty when unset.
        /// </summary>
        public static string LdapUserId
        {
            get { return _getter.GetString("LDAP_UserId", ""); }
        }

        /// <summary>
        /// Key LDAP_UserQuery, empty when unset.
        /// </summary>
        public static string LdapUserQuery
        {
            get
            {
                return _getter.GetString("LDAP_UserQuery", "");
            }
        }

        /// <summary>
        /// Key LDAP_UserQueryWithSpace, a separate query string from LdapUserQuery.
        /// </summary>
        public static string LdapUserQueryWithSpace
        {
            get
            {
                return _getter.GetString("LDAP_UserQueryWithSpace", "");
            }
        }

        /// <summary>
        /// Key LDAP_DomainToAppendToUsers, empty when unset.
        /// </summary>
        public static string LdapDomainToAppendToUsers
        {
            get
            {
                return _getter.GetString("LDAP_DomainToAppendToUsers", "");
            }
        }

        /// <summary>
        /// Key LDAP_UseAdvancedCommOptions, false when unset.
        /// </summary>
        public static bool LdapUseAdvancedCommOptions
        {
            get { return _getter.GetBool("LDAP_UseAdvancedCommOptions", false); }
        }
        /// <summary>
        /// Key LDAP_UseSSL, false when unset and independent of SmtpUseSsl.
        /// </summary>
        public static bool LdapUseSSL
        {
            get { return _getter.GetBool("LDAP_UseSSL", false); }
        }
        /// <summary>
        /// Key LDAP_CertificatePath, empty when unset.
        /// </summary>
        public static string LdapCertificatePath
        {
            get { return _getter.GetString("LDAP_CertificatePath", ""); }
        }
        public static int LdapProtocolAuthenticationType
        {
            // Defaults to 1.
            get { return _getter.GetNumber("LDAP_ProtocolAuthType", 1); }
        }
        /// <summary>
        /// Key LDAP_ProtocolSearchRoot, empty when unset.
        /// </summary>
        public static string LdapProtocolSearchRoot
        {
            get { return _getter.GetString("LDAP_ProtocolSearchRoot", ""); }
        }
        /// <summary>
        /// Key LDAP_ProtocolUserSearchFilter, empty when unset.
        /// </summary>
        public static string LdapProtocolUserSearchFilter
        {
            get
            {
                return _getter.GetString("LDAP_ProtocolUserSearchFilter", "");
            }
        }
        /// <summary>
        /// Key LDAP_ProtocolGroupSearchFilter, empty when unset.
        /// </summary>
        public static string LdapProtocolGroupSearchFilter
        {
            get
            {
                return _getter.GetString("LDAP_ProtocolGroupSearchFilter", "");
            }
        }

        /// <summary>
        /// Key LDAP_ProtocolVersion. This property passes any stored integer through unchanged.
        /// </summary>
        public static int LdapProtocolVersion
        {
            get
            {
                // Defaults to version 3.
                return _getter.GetNumber("LDAP_ProtocolVersion", 3);
            }
        }

        /// <summary>
        /// Key LDAP_UdpateUserFromDS, false when unset.
        /// </summary>
        public static bool LdapUpdateUserFromDirectoryServices
        {
            get
            {
                return _getter.GetBool("LDAP_UdpateUserFromDS", false);
            }
        }

        #endregion

        /// <summary>
        /// Key VEMS_MobileDevices.
        /// </summary>
        public static string MobileDevicesList
        {
            get
            {
                // The value is a pipe-separated list of device names. With the default it splits
                // into six entries, starting with "windows ce" and ending with "portable".
                return _getter.GetString("VEMS_MobileDevices", "windows ce|blackberry|opera mini|mobile|palm|portable");
            }
        }

        /// <summary>
        /// Gets the default website stylesheet.
        /// </summary>
        /// <value>The theme style sheet.</value>
        public static string ThemeStyleSheet
        {
            // Key VEMS_ThemeStyleSheet, empty when unset.
            get { return _getter.GetString("VEMS_ThemeStyleSheet", string.Empty); }
        }

        public static string ThemeStyles
        {
            // Key VEMS_ThemeStyles, empty when unset and read separately from the stylesheet.
            get { return _getter.GetString("VEMS_ThemeStyles", string.Empty); }
        }


        /// <summary>
        /// Key VEMS_RoomColumnWidth, 20 when unset. The unit is not set here.
        /// </summary>
        public static int HiddenBookRoomColumnWidth
        {
            get { return _getter.GetNumber("VEMS_RoomColumnWidth", 20); }
        }
        /// <summary>
        /// Key VEMS_CapacityColumnWidth, 4 when unset.
        /// </summary>
        public static int HiddenBookCapacityColumnWidth
        {
            get { return _getter.GetNumber("VEMS_CapacityColumnWidth", 4); }
        }

        /// <summary>
        /// Key VEMS_Book_NumberOfHoursToShow.
        /// </summary>
        public static int BookNumberOfHoursToDisplay
        {
            // Paired with BookStartTime: with both defaults, the book shows 06:00 through 18:00.
            get { return _getter.GetNumber("VEMS_Book_NumberOfHoursToShow", 12); }
        }

        /// <summary>
        /// Key VEMS_ReservationBook_StartTime, read through GetTimeSpan rather than GetNumber. The
        /// fallback is a six-hour TimeSpan.
        /// </summary>
        public static TimeSpan BookStartTime
        {
            get
            {
                return
                    _getter.GetTimeSpan("VEMS_ReservationBook_StartTime", TimeSpan.FromHours(6));
            }
        }

        /// <summary>
        /// Key VEMS_ResBook_ShowWhatInBar. The fallback is the number of
        /// ReservationBookBarText.None.
        /// </summary>
        public static ReservationBookBarText BookDisplayTextForBar
        {
            get
            {
                // The cast is unchecked, and an unset key gives the member numbered 0.
                return (ReservationBookBarText)_getter.GetNumber("VEMS_ResBook_ShowWhatInBar", Utilities.GetInt(ReservationBookBarText.None));
            }
        }

        /// <summary>
        /// Key VEMS_Reservations_NumberOfRowsForList, 50 when unset.
        /// </summary>
        public static int RowCount
        {
            get
            {
                return _getter.GetNumber(Keys.RowCount, 50);
            }
        }
        /// <summary>
        /// Key VEMS_DefaultRatePlanID, 0 when unset.
        /// </summary>
        public static int DefaultRatePlan
        {
            get
            {
                return _getter.GetNumber(Keys.DefaultRatePlanId, 0);
            }
        }

        /// <summary>
        /// Gets the RowCount for Reservation Book
        /// </summary>
        /// <value>The RowCount for Reservation Book</value>
        public static int RowCountForBook
        {
            // Reads the same key as RowCount, with RowCount itself as the fallback. Both
            // properties therefore return the same number, which is 50 when nothing is stored.
            get { return _getter.GetNumber(Keys.RowCount, RowCount); }
        }

        /// <summary>
        /// Casts to RoomSortColumns. The fallback is the number of RoomDescription in that enum.
        /// </summary>
        public static RoomSortColumns DefaultRoomSortColumn
        {
            get
            {
                // Reads the same key as RoomSortColumn, so the two always agree.
                return (RoomSortColumns)_getter.GetNumber(Keys.RoomSort, Utilities.GetInt(RoomSortColumns.RoomDescription));
            }
        }

        /// <summary>
        /// Makes the same call as DefaultRoomSortColumn.
        /// </summary>
        public static RoomSortColumns RoomSortColumn
        {
            get { return (RoomSortColumns)_getter.GetNumber(Keys.RoomSort, Utilities.GetInt(RoomSortColumns.RoomDescription)); }
        }

        /// <summary>
        /// Key Vems_Book_ShowSetupTeardown, false when unset.
        /// </summary>
        public static bool BookShowSetupTearDown
        {
            get
            {
                return _getter.GetBool("Vems_Book_ShowSetupTeardown", false);
            }
        }

        /// <summary>
        /// Key VEMS_Reservations_SetupValidationRule. SetupTypeValidationRule passes this property
        /// as its fallback.
        /// </summary>
        public static SetupTypeValidationRules DefaultSetupTypeValidationRule
        {
            get
            {
                return (SetupTypeValidationRules)_getter.GetNumber(Keys.SetupValidationRule, Utilities.GetInt(SetupTypeValidationRules.None));
            }
        }

        /// <summary>
        /// Key VEMS_Reservations_DefaultAttendance, returned as a raw int, 0 when unset.
        /// </summary>
        public static int ReservationsDefaultAttendance
        {
            get
            {
                return _getter.GetNumber(Keys.RoomRequest.DefaultAttendance, 0);
            }
        }

        /// <summary>
        /// Key VEMS_AllowBookingsWithinPerf.
        /// </summary>
        public static int AllowBookingWithinPerformanceThreshold
        {
            get
            {
                // Defaults to 14.
                return _getter.GetNumber(Keys.RoomRequest.AllowBookingWithinPerformanceThreshold, 14);
            }
        }

        /// <summary>
        /// Key VEMS_DatesExcludeWeekends, false when unset.
        /// </summary>
        public static bool DatesExcludeWeekends
        {
            get
            {
                return _getter.GetBool(Keys.RoomRequest.DatesExcludeWeekends, false);
            }
        }
        /// <summary>
        /// Key VEMS_Reservations_ShowAttendance, true when unset.
        /// </summary>
        public static bool ReservationsShowAttendance
        {
            get
            {
                return _getter.GetBool(Keys.RoomRequest.ShowAttendance, true);
            }
        }

        /// <summary>
        /// Key VEMS_Reservations_AutoSendSummary, false when unset.
        /// </summary>
        public static bool ReservationsSendSummaryOnSubmit
        {
            get
            {
                return _getter.GetBool(Keys.RoomRequest.SendConfirmationOnSubmit, false);
            }
        }

        /// <summary>
        /// Key VEMS_CheckMakeCalendarItemByDefault, true when unset.
        /// </summary>
        public static bool CheckMakeCalendarItemByDefault
        {
            get
            {
                return _getter.GetBool(Keys.RoomRequest.CheckMakeCalendarItemByDefault, true);
            }
        }
        /// <summary>
        /// Key VEMS_Reservations_DefaultSubject, falling back to Email Confirmation.
        /// </summary>
        public static string ReservationsSubjectForEmail
        {
            get
            {
                return _getter.GetString(Keys.RoomRequest.SubjectForEmail, "Email Confirmation");
            }
        }

        /// <summary>
        /// Key Vems_Reservations_GenerateTentativeIcs, false when unset.
        /// </summary>
        public static bool ReservationsGenerateTentativeIcs
        {
            get
            {
                return _getter.GetBool(Keys.RoomRequest.GenerateTentativeIcs, false);
            }
        }

        /// <summary>
        /// Key VEMS_Reservations_AnchorTimes, true when unset.
        /// </summary>
        public static bool ReservationsAnchorTimes
        {
            get
            {
                return _getter.GetBool(Keys.RoomRequest.AnchorTimes, true);
            }
        }

        /// <summary>
        /// Key VEMS_DefaultDuration.
        /// </summary>
        public static int DefaultDuration
        {
            // Default length of 60, given in minutes.
            get { return _getter.GetNumber(Keys.RoomRequest.DefaultDuration, 60); }
        }
        /// <summary>
        /// Key VEMS_Reservations_ShowAltContact, true when unset.
        /// </summary>
        public static bool ReservationsShowAltContact
        {
            get { return _getter.GetBool(Keys.RoomRequest.ShowAltContact, true); }
        }

        /// <summary>
        /// Key DefaultResBlkID.
        /// </summary>
        public static int DefaultResBlkId
        {
            // The default is the negative number -66, not 0. Callers comparing against 0 for
            // "unset" will not see it that way.
            get { return _getter.GetNumber(Keys.RoomRequest.DefaultResBlkId, -66); }
        }

        /// <summary>
        /// Key VEMS_ReservationComment, returned as a raw int id, 0 when unset.
        /// </summary>
        public static int ReservationCommentTypeId
        {
            get { return _getter.GetNumber(Keys.RoomRequest.ReservationComment, 0); }
        }

        /// <summary>
        /// Gets the automatic confirmation format.
        /// </summary>
        /// <value>The automatic confirmation format.</value>
        public static ConfirmationWebTemplateFormats AutoConfirmationFormat
        {
            // Key Vems_Reservations_AutoEmailFormat. The fallback is the number of Detail.
            get
            {
                return
                    (ConfirmationWebTemplateFormats)
                    _getter.GetNumber(Keys.RoomRequest.AutoConfirmationFormat, Utilities.GetInt(ConfirmationWebTemplateFormats.Detail));
            }
        }

        /// <summary>
        /// Gets a value indicating whether [reservations show billing reference].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [reservations show billing reference]; otherwise, <c>false</c>.
        /// </value>
        public static bool ReservationsShowBillingReference
        {
            // Key VEMS_BillingReferenceDisplay, false when unset.
            get
            {
                return _getter.GetBool(Keys.RoomRequest.BillingReferenceDisplay, false);
            }
        }
        /// <summary>
        /// Gets the reservations billing reference validation.
        /// </summary>
        /// <value>The reservations billing reference validation.</value>
        public static BillingAndPOValidation ReservationsBillingReferenceValidation
        {
            // Key VEMS_BillingReferenceValidation. The fallback is the number of None.
            get
            {
                return (BillingAndPOValidation)
                    _getter.GetNumber(Keys.RoomRequest.BillingReferenceValidation, Utilities.GetInt(BillingAndPOValidation.None));
            }
        }
        /// <summary>
        /// Gets the reservations PO number validation.
        /// </summary>
        /// <value>The reservations PO number validation.</value>
        public static BillingAndPOValidation ReservationsPOValidation
        {
            // Key VEMS_PONumberValidation, stored separately from the billing validation, with
            // None as the fallback.
            get
            {
                return (BillingAndPOValidation)
                    _getter.GetNumber(Keys.RoomRequest.PONumberValidation, Utilities.GetInt(BillingAndPOValidation.None));
            }
        }
        /// <summary>
        /// Gets a value indicating whether [reservations show PO number].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [reservations show PO number]; otherwise, <c>false</c>.
        /// </value>
        public static bool ReservationsShowPONumber
        {
            // Key VEMS_ShowPONumber, false when unset.
            get
            {
                return _getter.GetBool(Keys.RoomRequest.ShowPONumber, false);
            }
        }

        /// <summary>
        /// Gets the setup validation rule.
        /// </summary>
        /// <value>The setup validation rule.</value>
        public static SetupTypeValidationRules ReservationsSetupTypeValidationRule
        {
            // Reads VEMS_Reservations_SetupValidationRule, the same string as
            // DefaultSetupTypeValidationRule, with the same fallback, so the two give the same
            // result.
            get
            {
                return
                    (SetupTypeValidationRules)
                    _getter.GetNumber(Keys.RoomRequest.SetupTypeValidationRule, Utilities.GetInt(SetupTypeValidationRules.None));
            }
        }


        /// <summary>
        /// Key VEMS_Reservations_ShowFloorList, false when unset.
        /// </summary>
        public static bool ReservationsShowFloorFilter
        {
            get
            {
                return _getter.GetBool(Keys.RoomRequest.ShowFloorFlilter, false);
            }
        }
        /// <summary>
        /// Key VEMS_Reservations_ShowRoomType, false when unset.
        /// </summary>
        public static bool ReservationsShowRoomTypeFilter
        {
            get
            {
                return _getter.GetBool(Keys.RoomRequest.ShowRoomTypeFilter, false);
            }
        }
        /// <summary>
        /// Key VEMS_Reservations_ShowFeatureList, false when unset.
        /// </summary>
        public static bool ReservationsShowFeatureFilter
        {
            get
            {
                return _getter.GetBool(Keys.RoomRequest.ShowFeatureFilter, false);
            }
        }

        /// <summary>
        /// Key VEMS_Reservations_ShowAdditionalFilters, false when unset.
        /// </summary>
        public static bool IntiallyShowAdditionalFilters
        {
            get { return _getter.GetBool(Keys.RoomRequest.IntiallyShowAdditionalFilters, false); }
        }

        /// <summary>
        /// Key vems_Res_AllowQuickSetupCount, false when unset.
        /// </summary>
        public static bool AllowUserToChangeSetupCountInCart
        {
            get { return _getter.GetBool(Keys.RoomRequest.AllowQuickSetupCount, false); }
        }

        /// <summary>
        /// Key VEMS_Services_PopulateServiceTimesFromBooking, false when unset.
        /// </summary>
        public static bool SetServiceTimesFromBooking
        {
            get
            { return _getter.GetBool(Keys.RoomRequest.SetServiceTimesFromBooking, false); }
        }

        /// <summary>
        /// Key VEMS_Reservations_AllowReservationEdit, true when unset.
        /// </summary>
        public static bool AllowReservationEdits
        {
            get
            {
                return _getter.GetBool(Keys.RoomRequest.AllowReservationEdits, true);
            }
        }

        /// <summary>
        /// Key VEMS_ReservationSource, returned as a raw int, 0 when unset.
        /// </summary>
        public static int ReservationSource
        {
            get { return _getter.GetNumber(Keys.RoomRequest.ReservationSource, 0); }
        }

        /// <summary>
        /// Gets a value indicating whether [reservations require contact phone].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [reservations require contact phone]; otherwise, <c>false</c>.
        /// </value>
        public static bool ReservationsRequireContactPhone
        {
            // Key VEMS_Reservations_RequireContactPhone, false when unset. It is separate from
            // AccountRequirePhone.
            get { return _getter.GetBool(Keys.RoomRequest.RequireContactPhone, false); }
        }

        /// <summary>
        /// Gets a value indicating whether [reservations require contact email].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [reservations require contact email]; otherwise, <c>false</c>.
        /// </value>
        public static bool ReservationsRequireContactEmail
        {
            // Key VEMS_Reservations_RequireContactEmail, false when unset.
            get { return _getter.GetBool(Keys.RoomRequest.RequireContactEmail, false); }
        }

        /// <summary>
        /// Gets a value indicating whether [reservations allow temp contact].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [reservations allow temp contact]; otherwise, <c>false</c>.
        /// </value>
        public static bool ReservationsAllowTempContact
        {
            // Key Vems_Reservations_AllowTempContact, false when unset.
            get { return _getter.GetBool(Keys.RoomRequest.AllowTempContact, false); }
        }

        /// <summary>
        /// Key Vems_Reservations_ShowGroupOnBrowse, true when unset.
        /// </summary>
        public static bool BrowseReservationShowGroup
        {
            get { return _getter.GetBool(Keys.BrowseReservations.ShowGroup, true); }
        }

        /// <summary>
        /// Each recurrence option stays visible unless its own hide parameter is stored as true.
        /// The four are read independently, so all four can be hidden at once.
        /// </summary>
        public static bool RecurrenceHideDailyOption
        {
            get
            {
                return _getter.GetBool(Keys.Recurrence.HideDailyRecurrence, false);
            }
        }

        /// <summary>
        /// Key VEMS_Reservations_HideWeeklyRecurrence.
        /// </summary>
        public static bool RecurrenceHideWeeklyOption
        {
            get
            {
                return _getter.GetBool(Keys.Recurrence.HideWeeklyRecurrence, false);
            }
        }

        /// <summary>
        /// Key VEMS_Reservations_HideMonthlyRecurrence.
        /// </summary>
        public static bool RecurrenceHideMonthlyOption
        {
            get
            {
                return _getter.GetBool(Keys.Recurrence.HideMonthlyRecurrence, false);
            }
        }

        /// <summary>
        /// Key VEMS_Reservations_HideRandom.
        /// </summary>
        public static bool RecurrenceHideRandomOption
        {
            get
            {
                return _getter.GetBool(Keys.Recurrence.HideRandomRecurrence, false);
            }
        }

        /// <summary>
        /// Suppose VEMS_Reservations_SetupValidationRule is stored as 2: both the lookup and its
        /// fallback give 2. With nothing stored, both give the number of None.
        /// </summary>
        public static SetupTypeValidationRules SetupTypeValidationRule
        {
            get
            {
                // The fallback is DefaultSetupTypeValidationRule, which reads
                // Keys.SetupValidationRule. Keys.RoomRequest.SetupTypeValidationRule holds the
                // same key string, so both resolve to the same stored value.
                return (SetupTypeValidationRules)_getter.GetNumber(Keys.RoomRequest.SetupTypeValidationRule,
                                                                   Utilities.GetInt(DefaultSetupTypeValidationRule));
            }
        }


        /// <summary>
        /// Gets the user password encryption method.
        /// </summary>
        /// <value>The user password encryption method.</value>

        public static int UserPasswordEncryptionMethod
        {
            // The default is 1.
            get { return _getter.GetNumber(Keys.UserPasswordEncryptionMethod, 1); }
        }

        /// <summary>
        /// Gets the default display results as.
        /// </summary>
        /// <value>The default display results as.</value>
        public static DisplayResultsAs DefaultDisplayResultsAs
        {
            // Key VEMS_DefaultSearchResultsDisplay.
            get
            {
                // Defaults to List.
                return
                    (DisplayResultsAs)
                    _getter.GetNumber(Keys.RoomRequest.DefaultDisplayResultsAs,
                                      Utilities.GetInt(DisplayResultsAs.List));
            }
        }

        #region Everyday Mobile parameters

        /// <summary>
        /// Key MOBILE_QueryStringKey.
        /// </summary>
        public static string MobileQueryStringKey
        {
            // Defaults to null rather than an empty string, so callers must check for null when no
            // key is stored.
            get { return _getter.GetString(Keys.Mobile.QueryStringKey, null); }
        }

        /// <summary>
        /// Key MOBILE_TwoFactorNamedApp.
        /// </summary>
        public static string MobileTwoFactorNamedApp
        {
            // Display name of the two-factor app, used only as text. The default names Google
            // Authenticator.
            get { return _getter.GetString(Keys.Mobile.TwoFactorNamedApp, "Google Authenticator"); }
        }

        /// <summary>
        /// Key MOBILE_IOSAppStoreUrl, with a store address as the fallback.
        /// </summary>
        public static string IOSAppStoreUrl
        {
            get { return _getter.GetString(Keys.Mobile.IOSAppStoreUrl, "https://appstore.com"); }
        }

        /// <summary>
        /// Key MOBILE_AndroidAppStoreUrl, with a store address as the fallback.
        /// </summary>
        public static string AndroidAppStoreUrl
        {
            get { return _getter.GetString(Keys.Mobile.AndroidAppStoreUrl, "https://play.google.com/store"); }
        }

        /// <summary>
        /// Key MOBILE_Require2fa, false when unset.
        /// </summary>
        public static bool MobileRequiresTwoFactor
        {
            get { return _getter.GetBool(Keys.Mobile.RequireTwoFactor, false); }
        }

        /// <summary>
        /// Key MOBILE_EverydayAppConfigJson.
        /// </summary>
        public static string MobileEverydayAppConfigJson
        {
            // Defaults to an empty JSON object, so parsing succeeds even when nothing is
            // configured.
            get { return _getter.GetString(Keys.Mobile.EverydayAppConfigJson, "{}"); }
        }

        /// <summary>
        /// Key Mobile_AuthHeaderVariable, empty when unset.
        /// </summary>
        public static string MobileAuthHeaderVariable
        {
            get { return _getter.GetString(Keys.Mobile.MobileAuthHeaderVariable, ""); }
        }

        /// <summary>
        /// Key MOBILE_PersistAuthentication, false when unset.
        /// </summary>
        public static bool MobileAuthIsPersistent
        {
            get { return _getter.GetBool(Keys.Mobile.MobileAuthIsPersistent, false); }
        }

        /// <summary>
        /// Key MOBILE_MinutesToRememberLogin.
        /// </summary>
        public static int MobileAuthPersistMinutes
        {
            // Only takes effect alongside MobileAuthIsPersistent. The default is 20 minutes.
            get { return _getter.GetNumber(Keys.Mobile.MobileAuthPersistMinutes, 20); }
        }

        /// <summary>
        /// Key MOBILE_SAMLRequestURL, empty when unset.
        /// </summary>
        public static string MobileSAMLRequestURL
        {
            get { return _getter.GetString(Keys.Mobile.SAMLRequestURL, ""); }
        }

        #endregion

        #region OpenID parameters

        /// <summary>
        /// Key OpenIdProviderUserInfoURL, empty when unset.
        /// </summary>
        public static string OpenIDUserInfoEndpoint
        {
            get { return _getter.GetString(Keys.OpenID.OpenIDUserInfoEndpoint, ""); }
        }

        /// <summary>
        /// Key OpenIdProviderHttpMethod, returned as a raw int, 0 when unset.
        /// </summary>
        public static int OpenIDUserInfoRequestMethod
        {
            get { return _getter.GetNumber(Keys.OpenID.OpenIDUserInfoRequestMethod, 0); }
        }

        #endregion

        #region SAML parameters

        /// <summary>
        /// Key SAML_HttpFormPostAttribute. Every SAML text setting below is an empty string when
        /// unset.
        /// </summary>
        public static string SAMLHttpFormPostAttribute
        {
            get { return _getter.GetString(Keys.Saml.HttpFormPostAttribute, ""); }
        }

        /// <summary>
        /// Key SAML_IdentityAttributeName.
        /// </summary>
        public static string SAMLIdentityAttributeName
        {
            get { return _getter.GetString(Keys.Saml.IdentityAttributeName, ""); }
        }
        /// <summary>
        /// Key SAML_IdentityField, returned as a raw int, 0 when unset.
        /// </summary>
        public static int SAMLIdentityField
        {
            get { return _getter.GetNumber(Keys.Saml.IdentityField, 0); }
        }
        /// <summary>
        /// Key SAML_IdpCertPublicPath.
        /// </summary>
        public static string SAMLIdpCertPublicPath
        {
            get { return _getter.GetString(Keys.Saml.IdpCertPublicPath, ""); }
        }
        /// <summary>
        /// Key SAML_IdpIssuer.
        /// </summary>
        public static string SAMLIdpIssuer
        {
            get { return _getter.GetString(Keys.Saml.IdpIssuer, ""); }
        }
        /// <summary>
        /// Key SAML_IdpRedirectURL.
        /// </summary>
        public static string SAMLIdpRedirectURL
        {
            get { return _getter.GetString(Keys.Saml.IdpRedirectURL, ""); }
        }
        /// <summary>
        /// Key SAML_SPCallbackURL.
        /// </summary>
        public static string SAMLSPCallbackURL
        {
            get { return _getter.GetString(Keys.Saml.SPCallbackURL, ""); }
        }
        /// <summary>
        /// Key SAML_SPCertPrivatePath.
        /// </summary>
        public static string SAMLSPCertPrivatePath
        {
            get { return _getter.GetString(Keys.Saml.SPCertPrivatePath, ""); }
        }
        /// <summary>
        /// Key SAML_SPCertPublicPath.
        /// </summary>
        public static string SAMLSPCertPublicPath
        {
            get { return _getter.GetString(Keys.Saml.SPCertPublicPath, ""); }
        }
        /// <summary>
        /// Key SAML_SPIssuer.
        /// </summary>
        public static string SAMLSPIssuer
        {
            get { return _getter.GetString(Keys.Saml.SPIssuer, ""); }
        }

        #endregion

        #endregion

        #region Hidden Parameters

        /// <summary>
        /// Key VEMS_MinuteIncrement, passed through as stored.
        /// </summary>
        public static int MinuteIncrement
        {
            // The time picker step defaults to 15. Durations and times chosen in the UI are
            // multiples of this value.
            get { return _getter.GetNumber(Keys.Hidden.MinuteIncrementKey, 15); }
        }

        /// <summary>
        /// Key VEMS_ShowMinCapacity, false when unset.
        /// </summary>
        public static bool ShowMinCapacity
        {
            get { return _getter.GetBool(Keys.Hidden.ShowMinCapacity, false); }
        }

        /// <summary>
        /// Key VEMS_UseInternalTokenApproval, false when unset.
        /// </summary>
        public static bool UseInternalTokenApproval
        {
            get { return _getter.GetBool(Keys.Hidden.UseInternalTokenApproval, false); }
        }
        #endregion

        #region Parameter keys

        /// <summary>
        /// Holds the stored parameter names. Changing a string here changes which stored row is
        /// read, and an existing stored value under the old name stops being found.
        /// </summary>
        public struct Keys
        {
            /// <summary>
            /// Holds the same string as Keys.RoomRequest.SetupTypeValidationRule, so both names
            /// address one stored value.
            /// </summary>
            public const string SetupValidationRule = "VEMS_Reservations_SetupValidationRule";
            /// <summary>
            /// Read by ReservationsRoomSort, DefaultRoomSortColumn and RoomSortColumn, each casting
            /// to its own enum.
            /// </summary>
            public const string RoomSort = "Vems_Reservations_RoomSort";
            /// <summary>
            /// RowCountForBook reads this key twice per access: once directly and once through
            /// RowCount as its fallback.
            /// </summary>
            public const string RowCount = "VEMS_Reservations_NumberOfRowsForList";
            public const string DefaultRatePlanId = "VEMS_DefaultRatePlanID";
            public const string ShowResourcePricing = "Vems_ShowResourcePricing";
            public const string ShowRoomPricing = "Vems_ShowRoomPricing";
            public const string VirtualAllowAddToPersonalCalendar = "Vems_AllowAddToPersonalCalendar";
            public const string ShowSendInvitaionOnReservationSummary = "Vems_ShowSendInviteOnResSum";
            public const string FloorMappingWebServiceUrl = "Vems_FloorMappingWebServiceUrl";
            public const string EncodeText = "Vems_EncodeText";
            public const string EncodeComments = "Vems_EncodeComments";
            public const string VirtualUrl = "VirtualURL";
            public const string AllowUnauthenticatedRequest = "Vems_AllowUnauthenticatedRequest";
            public const string AllowEmailMyPassword = "Vems_AllowEmailMyPassword";
            public const string MakeAreaItsOwnFilter = "Vems_MakeAreaItsOwnFilter";
            public const string AllowEmailOptOut = "VEMS_User_AllowEmailOptOut";
            public const string AccountRequirePhone = "VEMS_User_RequirePhone";
            public const string BookOverrideDOWForRoom = "Vems_Book_OverrideDOWForRoom";
            public const string AddServicesRestrictSOTimeToEvent = "Vems_Services_RestrictSOTimeToEvent";
            public const string EventNameMaxLength = "MaxEventNameLength";
            public const string SetEsitmatedCountFromAttendance = "VEMS_Services_PopulateEstimatedCount";
            public const string AllowAttachments = "VEMS_Reservations_AllowAttachments";
            public const string AllowedAttachmentExtensions = "VEMS_Reservations_AttachmentExtensions";
            /// <summary>
            /// Same string that ShowTimezones uses as its literal cache key in ParametersTable.
            /// </summary>
            public const string ShowTimezones = "CUSTOM_ShowTimezones";
            public const string UserPasswordEncryptionMethod = "PasswordEncryptionMethod";
            public const string UseHelpTextIcon = "vems_UseHelpTextIcon";
            public const string ShowSocialNetworkingOptions = "VEMS_ShowSocailNetworkingOptions";
            public const string RequireAuthenticationFromLink = "VEMS_RequireAuthenticationFromLink";
            public const string ShowServiceAvailablity = "VEMS_Reservations_ShowServiceAvailability";
            public const string ConfirmationSummaryRoomDescriptionFormat = "ConfirmationSummaryRoomDescriptionFormat";
            public const string DefaultCancelReason = "VEMS_DefaultCancelReason";

            /// <summary>
            /// Attendee label names, each prefixed SOD. They are read only when the matching
            /// override is null or empty.
            /// </summary>
            public struct Attendees
            {
                public const string AttendeeCompanyLabel = "SODAttendeeCompanyName";
                public const string AttendeeEmailLabel = "SODAttendeeEmailAddress";
                public const string AttendeeNameLabel = "SODAttendeeName";
                public const string AttendeeNotesLabel = "SODAttendeeNotes";
                public const string AttendeePhoneLabel = "SODAttendeePhone";
                public const string AttendeeVisitorLabel = "SODAttendeeVisitor";
            }

            /// <summary>
            /// Groups the portal names and holds no constants of its own.
            /// </summary>
            public struct Authentication
            {
                public struct Portal
                {
                    public const string Method = "VEMS_PortalAuthenticationMethod";
                    public const string Variable = "VEMS_PortalAuthenticationVariable";
                    public const string CookieName = "VEMS_PortalAuthenticationCookieKey";
                    public const string EmailVariable = "VEMS_PortalAuthenticationEmailVariable";
                    public const string NameVariable = "VEMS_PortalAuthenticationNameVariable";
                    public const string PhoneVariable = "VEMS_PortalAuthenticationPhoneVariable";
                    public const string FaxVariable = "VEMS_PortalAuthenticationFaxVariable";
                    public const string ExternalReferenceVariable = "VEMS_PortalAuthenticationExRefVariable";
                }
            }

            /// <summary>
            /// Names for the billing reference and PO lookup flags.
            /// </summary>
            public struct Billing
            {
                public const string ShowBillingRefernceLookup = "Vems_ShowBillingRefLookup";
                public const string ShowPONumberLookup = "Vems_ShowPONumberLookup";
            }

            /// <summary>
            /// Names read by the BrowseEvents region properties.
            /// </summary>
            public struct BrowseEvents
            {
                public const string CollapseToReservation = "Vems_Browse_CollapseToReservation";
                public const string DropEventsInPast = "VEMS_Browse_DropEventsInPast";
                public const string ShowEndTime = "VEMS_Browse_ShowEndTime";
                public const string MaxEventsPerDayWeekly = "VEMS_Browse_MaxEventsPerDayWeekly";
                public const string MaxEventsPerDayMonthly = "VEMS_Browse_MaxEventsPerDayMonthly";
                public const string MaxEventsPerDayDaily = "VEMS_Browse_MaxEventsPerDayDaily";
                public const string ShowGroupTypeDropDown = "VEMS_Browse_ShowGroupTypeDropDown";
                public const string ShowRoomTypeDropDown = "VEMS_Browse_ShowRoomTypeDropDown";
                public const string ShowGroupNameInResults = "VEMS_Browse_ShowGroupNameInResults";
                public const string DefaultDisplayFormat = "VEMS_Browse_DefaultDisplayFormat";
                public const string ThirdLevelSort = "VEMS_Browse_ThirdLevelSort";
                public const string ShowLocation = "VEMS_Browse_ShowLocation";
            }

            public struct BrowseReservations
            {
                public const string ShowGroup = "Vems_Reservations_ShowGroupOnBrowse";
            }

            /// <summary>
            /// Default is the fallback source for Book and DropDown through DefaultBuildingDisplay.
            /// </summary>
            public struct BuildingDisplay
            {
                public const string Default = "VEMS_Default_BuildingDisplay";
                public const string Book = "VEMS_Book_BuildingDisplay";
                public const string DropDown = "VEMS_DropDown_BuildingDisplay";
            }

            /// <summary>
            /// Both classic request flags are true when unset.
            /// </summary>
            public struct ClassicRequest
            {
                public const string ShowAvailability = "VEMS_ClassicRequest_ShowAvailability";
                public const string ShowRooms = "VEMS_ClassicRequest_ShowRooms";
            }

            /// <summary>
            /// Holds the SMTP settings alongside the sign-up and password-reset names.
            /// </summary>
            public struct Email
            {
                public const string Mailserver = "VEMS_EmailServer";
                public const string Account = "VEMS_EmailAccount";
                public const string AccountPassword = "VEMS_EmailAccountPassword";
                public const string NameOfSender = "VEMS_EmailSender";
                public const string EmailOfSender = "VEMS_EmailSenderAddress";
                public const string UseSSL = "SMTPUseSSL";
                public const string SmtpServerPort = "VEMS_EmailServerPort";
                public const string SignUpConfirmation = "VEMS_ManualAccountCreation_ConfirmationEmail";
                public const string SignUpRequest = "VEMS_ManualAccountCreation_RequestReceivedEmail";
                public const string SignUpSuccess = "VEMS_ManualAccountCreation_SignUpSuccessEmail";
                public const string PasswordReset = "VEMS_ManualAccountCreation_PasswordResetEmail";
                public const string PasswordResetSuccess = "VEMS_ManualAccountCreation_PasswordResetSuccessEmail";
                public const string WebAppLinkText = "VirtualWebLinkHyperlinkText";
            }

            /// <summary>
            /// Names read by the Hidden region properties and by the hidden mobile settings.
            /// </summary>
            public struct Hidden
            {
                public const string MinuteIncrementKey = "VEMS_MinuteIncrement";
                public const string ShowMinCapacity = "VEMS_ShowMinCapacity";
                public const string NumberOfHolidayRecords = "VEMS_NumberOfHolidayRecordsToReturn";
                public const string MobileNumberOfDaysForRequest = "VEMS_MobileNumberOfDaysForRequest";
                public const string MobileStartHourForRequest = "VEMS_MobileStartHourForRequest";
                public const string MobileEndHourForRequest = "VEMS_MobileEndHourForRequest";
                public const string UseInternalTokenApproval = "VEMS_UseInternalTokenApproval";
            }

            /// <summary>
            /// FormatString names the composite format text, and the others name integer
            /// LocationFormats values.
            /// </summary>
            public struct LocationFormats
            {
                public const string FormatString = "VEMS_LocationStringFormat";
                public const string Default = "VEMS_LocationFormat";
                public const string BrowseEvents = "VEMS_BrowseEvents_LocationFormat";
                public const string BookingDetails = "VEMS_BookingDetails_LocationFormat";
                public const string ReservationSummary = "VEMS_ReservationSummary_LocationFormat";
                public const string ToolTip = "VEMS_Tip_LocationFormat";
                public const string BrowseFacilities = "VEMS_BrowseFacilities_LocationFormat";
                public const string RoomRequest = "VEMS_RoomRequest_LocationFormat";
            }

            /// <summary>
            /// Mobile names. MobileAuthHeaderVariable is the one written with the mixed-case
            /// Mobile_ prefix.
            /// </summary>
            public struct Mobile
            {
                public const string QueryStringKey = "MOBILE_QueryStringKey";
                public const string TwoFactorNamedApp = "MOBILE_TwoFactorNamedApp";
                public const string AndroidAppStoreUrl = "MOBILE_AndroidAppStoreUrl";
                public const string IOSAppStoreUrl = "MOBILE_IOSAppStoreUrl";
                public const string RequireTwoFactor = "MOBILE_Require2fa";
                public const string EverydayAppConfigJson = "MOBILE_EverydayAppConfigJson";
                public const string MobileAuthHeaderVariable = "Mobile_AuthHeaderVariable";
                public const string MobileAuthIsPersistent = "MOBILE_PersistAuthentication";
                public const string MobileAuthPersistMinutes = "MOBILE_MinutesToRememberLogin";
                public const string SAMLRequestURL = "MOBILE_SAMLRequestURL";
            }

            /// <summary>
            /// Names for the OpenID user info endpoint and request method.
            /// </summary>
            public struct OpenID
            {
                public const string OpenIDUserInfoEndpoint = "OpenIdProviderUserInfoURL";
                public const string OpenIDUserInfoRequestMethod = "OpenIdProviderHttpMethod";
            }

            /// <summary>
            /// Pam names, including the service calling account and its password.
            /// </summary>
            public struct Pam
            {
                public const string WebServiceUrl = "PAM_WebServiceURL";
                public const string UserName = "PAM_ExchangeUser";
                public const string Password = "PAM_ExchangePassword";
                public const string Provider = "PAM_CalendaringProvider";
                public const string MaxFileAttachmentSize = "PAM_MaxAttachmentSize";
                public const string MessageAddedToRequest = "PAM_MsgAddedToMeetingRequest";
                public const string TextAboveDetailsLink = "PAM_TextAboveDetailsLink";
                public const string TextAboveEditLink = "PAM_TextAboveEditLink";
                public const string AllowAttachments = "PAM_AllowAttachments";
                public const string AttendeeColumnNames = "PAM_AttendeePropertyLabels";
                public const string AttendeeColumnFields = "PAM_AttendeePropertiesToDisplay";
                public const string AllowCriticalBookingChanges = "PAM_AllowCriticalBookingChanges";
                public const string CallingUserName = "PAM_ServiceCallingAccount";
                public const string CallingPassword = "PAM_ServiceCallingAccountPwd";
                public const string SerivceAuthType = "PAM_ServiceAuthType";
                public const string AllowSingleDateConflict = "VEMS_PAMAllowSingleDateConflict";
            }

            /// <summary>
            /// One hide flag per recurrence option.
            /// </summary>
            public struct Recurrence
            {
                public const string HideDailyRecurrence = "VEMS_Reservations_HideDailyRecurrence";
                public const string HideWeeklyRecurrence = "VEMS_Reservations_HideWeeklyRecurrence";
                public const string HideMonthlyRecurrence = "VEMS_Reservations_HideMonthlyRecurrence";
                public const string HideRandomRecurrence = "VEMS_Reservations_HideRandom";
            }

            /// <summary>
            /// Default is the fallback source for Book through DefaultRoomDisplay.
            /// </summary>
            public struct RoomDisplay
            {
                public const string Default = "VEMS_Default_RoomDisplay";
                public const string Book = "VEMS_Book_RoomDisplay";
            }

            /// <summary>
            /// Reservation request names. Two of them repeat strings held directly under Keys.
            /// </summary>
            public struct RoomRequest
            {
                public const string ShowAttendance = "VEMS_Reservations_ShowAttendance";
                public const string DefaultAttendance = "VEMS_Reservations_DefaultAttendance";
                public const string AnchorTimes = "VEMS_Reservations_AnchorTimes";
                public const string ShowAltContact = "VEMS_Reservations_ShowAltContact";
                public const string AllowTempContact = "Vems_Reservations_AllowTempContact";
                public const string ReservationComment = "VEMS_ReservationComment";
                public const string RequireContactEmail = "VEMS_Reservations_RequireContactEmail";
                public const string RequireContactPhone = "VEMS_Reservations_RequireContactPhone";
                public const string BillingReferenceDisplay = "VEMS_BillingReferenceDisplay";
                public const string BillingReferenceValidation = "VEMS_BillingReferenceValidation";
                public const string PONumberValidation = "VEMS_PONumberValidation";
                public const string ShowPONumber = "VEMS_ShowPONumber";
                /// <summary>
                /// Same string as Keys.SetupValidationRule. Both names address one stored
                /// parameter.
                /// </summary>
                public const string SetupTypeValidationRule = "VEMS_Reservations_SetupValidationRule";
                public const string ShowFloorFlilter = "VEMS_Reservations_ShowFloorList";
                public const string ShowRoomTypeFilter = "VEMS_Reservations_ShowRoomType";
                public const string ShowFeatureFilter = "VEMS_Reservations_ShowFeatureList";
                public const string ReservationSource = "VEMS_ReservationSource";
                public const string DefaultResBlkId = "DefaultResBlkID";
                public const string AutoConfirmationFormat = "Vems_Reservations_AutoEmailFormat";
                public const string WarnIfDateMissing = "Vems_Reservations_WarnUserIfSelectionMissingDate";
                /// <summary>
                /// Same string as Keys.RoomSort.
                /// </summary>
                public const string RoomSort = "Vems_Reservations_RoomSort";
                public const string SendConfirmationOnSubmit = "VEMS_Reservations_AutoSendSummary";
                public const string GenerateTentativeIcs = "Vems_Reservations_GenerateTentativeIcs";
                public const string SubjectForEmail = "VEMS_Reservations_DefaultSubject";
                public const string DefaultDisplayResultsAs = "VEMS_DefaultSearchResultsDisplay";
                public const string CheckMakeCalendarItemByDefault = "VEMS_CheckMakeCalendarItemByDefault";
                public const string AllowBookingWithinPerformanceThreshold = "VEMS_AllowBookingsWithinPerf";
                public const string DatesExcludeWeekends = "VEMS_DatesExcludeWeekends";
                public const string DefaultDuration = "VEMS_DefaultDuration";
                public const string IntiallyShowAdditionalFilters = "VEMS_Reservations_ShowAdditionalFilters";
                public const string AllowQuickSetupCount = "vems_Res_AllowQuickSetupCount";
                public const string SetServiceTimesFromBooking = "VEMS_Services_PopulateServiceTimesFromBooking";
                public const string AllowReservationEdits = "VEMS_Reservations_AllowReservationEdit";
            }

            /// <summary>
            /// Names for the SAML identity provider and service provider settings.
            /// </summary>
            public struct Saml
            {
                public const string HttpFormPostAttribute = "SAML_HttpFormPostAttribute";
                public const string IdentityAttributeName = "SAML_IdentityAttributeName";
                public const string IdentityField = "SAML_IdentityField";
                public const string IdpCertPublicPath = "SAML_IdpCertPublicPath";
                public const string IdpIssuer = "SAML_IdpIssuer";
                public const string IdpRedirectURL = "SAML_IdpRedirectURL";
                public const string SPCallbackURL = "SAML_SPCallbackURL";
                public const string SPCertPrivatePath = "SAML_SPCertPrivatePath";
                public const string SPCertPublicPath = "SAML_SPCertPublicPath";
                public const string SPIssuer = "SAML_SPIssuer";
            }

            /// <summary>
            /// Title and label names. The Override properties take precedence over whatever is
            /// stored under these.
            /// </summary>
            public struct Titles
            {
                public const string BuildingSingular = "BuildingTitleSingular";
                public const string BuildingPlural = "BuildingTitlePlural";
                public const string RoomSingular = "RoomTitleSingular";
                public const string RoomPlural = "RoomTitlePlural";
                public const string AcademicUnitSingular = "AcademicUnitTitleSingular";
                public const string AcademicUnitPlural = "AcademicUnitTitlePlural";
                public const string SubjectSingular = "SubjectTitleSingular";
                public const string SubjectPlural = "SubjectTitlePlural";
                public const string DomainSingular = "DomainTitleSingular";
                public const string DomainPlural = "DomainTitlePlural";
                public const string EventPlural = "VEMS_EventTitlePlural";
                public const string EventSingular = "VEMS_EventTitleSingular";
                public const string GroupSingular = "GroupTitleSingular";
                public const string GroupPlural = "GroupTitlePlural";
                public const string FirstContact = "FirstContactTitle";
                public const string SecondContact = "SecondContactTitle";
                public const string SalesCategory = "SalesCategoryTitle";
                public const string SalesCategoryPlural = "SalesCategoryTitlePlural";
                public const string BillingReference = "BillingReferenceTitle";
                public const string BillingReferencePlural = "BillingReferenceTitlePlural";
                public const string PoNumber = "PONumberTitle";
                public const string AreaSingular = "AreaTitleSingular";
                public const string AreaPlural = "AreaTitlePlural";
                public const string ExternalReference = "ExternalReferenceTitle";
                public const string Sis = "SISTitle";
                public const string EventCoordinator = "EventCoordinatorTitle";
                /// <summary>
                /// The phone label is stored as the first phone label.
                /// </summary>
                public const string Phone = "DefaultPhone1Label";
                /// <summary>
                /// The fax label reads the second phone label name.
                /// </summary>
                public const string Fax = "DefaultPhone2Label";
                public const string PrivateLabel = "VEMS_PrivateTitle";
                public const string UserIdLabel = "VEMS_UserIdLabel";
                public const string RoomSizeLabel = "RoomSizeTitle";
            }
        }

        #endregion

    }
}
