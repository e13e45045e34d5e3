using System.Security.Principal;


// Have these as interfaces because we eventually want to be able to throw
// different kind of security providers and we don't want to loosely couple these.
// Tight coupling is perfect and desired around interfaces.
//
namespace Obbevo.Security 
{
    public interface IWebSecurity
	{
		 BaseWebIdentity EmptyIdentity { get; } 

         BaseWebIdentity UnauthenticatedIdentity { get; } 


        #region Public methods
        void Logon(string logonName, int originalUserId, string password, BaseWebIdentity id);

        void Logon(string logonName, int originalUserId, string password, BaseWebIdentity id, int allowedNumberOfWebUsers);

        
        void LogonLdap(string logonName, string password, string securityGroups, BaseWebIdentity id, BaseWebLdap ldap);


        ObbevoPrincipal LoadIdentity(IIdentity id);

        string GetUserRoles(int webTemplateId);
        #endregion

        #region Public properties
        string AuthCookieName { get;}
        #endregion

    }

    public enum UserSecurityState
    {
        Active,
        Pending,
        Inactive,
        ActivateOnLogin
    }

   public enum VemsRoles
   {
	   None                 =  0,
	   eventbrowser         =  1,
	   servicesonly         =  4,
	   login                =  5,
	   createaccount        =  6,
	   admin                =  7,
	   customevents         = 8,
	   reservationform      = 9,
	   delegation           = 10,
	   browsefacilities     = 11,
	   locategroup          = 12,
	   spacebrowser         = 13,
	   locationdetails      = 14,
	   allowcheckin         = 15,
	   viewfloormap         = 16
   }

    /// <summary>
    /// Defines the external security state of the user
    /// </summary>
    public enum LoginResult
    {
        LoginSuccess = 0, 
        UserNotFound = -1, 
        AmbiguousUserFound = -2, 
        InvalidPassword = -3,
        InvalidDefaultTemplate = -4,
        InActiveUser = -5, 
        ResetPassword = -6,
        NoWebUserDatabaseRecord = -7,
        DirectoryServiceAuthenticationFailure = -8,   // Failed a DirectoryServices authentication
        UserNotValidated = -9    // User did not finish activation
    }

    public enum CampusRoles
    {
	    None = 0,
	    AcademicBook = -307,
	    AcademicBrowser = -308, WebUser = -1, Admin = -2
    }

    public enum MCRoles
    {
	    None = 0,
	    admin = 1,
	    calendarmanager = 2,
	    login = 3,
	    eventscalendar = 4,
	    eventdetails = 5,
	    selectcalendar = 6,
	    calendaruser = 7,
	    addevent = 8,
	    changepass = 15,
	    MyRequests = 21
    }

    public enum AuthenticationMethod 
    { 
        Standard, 
        PortalAuthentication, 
        WindowsAuthentication,
        DirectoryService,
        DynamicLDAPAndStandardVems,
        ObbevoHelpDeb,
        DebForEms
    }
}
