/*
 * Defines what a signed-in user's identity gives the site: names and network id, email opt-out,
 * security state, role checks, time zone data with user-local now and today, and granted menus and
 * web templates. Several members have an Original counterpart kept beside the current value.
 */
using System;
using System.Data;
using Obbevo.Security;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Security.Interfaces
{
    public interface IVirtualIdentity
    {
        string AuditName { get; }

        string CalendarPathText { get; set; }

        DataTable Delegates { get; set; }

        bool EmailOptOut { get; set; }

        bool IsInRole(VemsRoles requestedRole, string roleList);

        string LogonName { get; }

        MenuItemCollection Menu { get; }

        string NetworkId { get; set; }

        DateTime NowForUser { get; }

        string OriginalEmail { get; set; }

        string OriginalExternalReference { get; set; }

        MenuItemCollection OriginalMenu { get; }

        string OriginalNetworkId { get; set; }

        WebTemplateCollection<WebTemplate> OriginalTemplates { get; }

        int OriginalUserId { get; set; }

        string OriginalUserName { get; set; }

        UserSecurityState SecurityState { get; set; }

        /// <summary>
        /// Templates, Menu and their Original forms are get-only, so implementers own these
        /// collections and callers can change their contents but never replace them.
        /// </summary>
        WebTemplateCollection<WebTemplate> Templates { get; }

        int TimeZoneId { get; set; }

        string TimeZoneDescription { get; set; }

        DateTime TodayForUser { get; }

        double TodaysGmtBias { get; set; }
    }//interface
}//ns
