/*
 * Builds URLs for the site: cache-busting links to static files, absolute URLs from the current
 * request's scheme and host, and page links whose parameters are packed into an encrypted
 * SecureQueryString. The file-version helpers read a file's last write time and keep the result in
 * the ASP.NET cache for five minutes, so a file changed within that window keeps its old version
 * until the entry expires. Most page links pass through BuildVirtualPath, but
 * BuildTemplateNavigateUrl and BuildEditServicesLink return a bare page name with its query. The
 * cache, scheme and share helpers need a current HttpContext.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Helpers
{
    using System.Web.Mvc;
    using System;
    using System.Web.Hosting;
    using System.IO;
    using System.Web;
    using Obbevo.Web.Core;
    using Obbevo.Ems.Configuration;
    using Obbevo.Ems.Reservations;
    using Obbevo.Ems.Web.Sites.VirtualEms.Models;

    public static class UrlHelpers
    {
        /// <summary>
        /// Gets a versioned Url for the Resource.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="rootRelativePath"></param>
        /// <returns></returns>
        public static string VersionedUrl(this UrlHelper url, string rootRelativePath)
        {
            // On a miss the URL is built and cached; later calls for the same path return the
            // cached string until it expires.
            if (System.Web.HttpContext.Current.Cache.Get(rootRelativePath) == null)
            {
                var fileTime = File.GetLastWriteTime(HostingEnvironment.MapPath(rootRelativePath)); // we'll add that ticks value to the cache to make sure we get updates
                // The query value is the tick count of the file's last write time, so any write
                // produces a new URL and browsers fetch the file again. For example, "~/a.js"
                // becomes the content path of a.js followed by "?v=" and that tick count.
                var url1 = url.Content(rootRelativePath) + "?v=" + fileTime.Ticks;
                // Sets only an absolute expiration, since ASP.NET's Cache.Add throws when both an
                // absolute and a sliding expiration are set.
                HttpContext.Current.Cache.Add(rootRelativePath, url1, null, DateTime.Now.AddMinutes(5), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
            }

            return System.Web.HttpContext.Current.Cache.Get(rootRelativePath) as string;
        }

        public static string GetFileVersion(string rootRelativePath)
        {
            // The "-version" suffix keeps this entry apart from VersionedUrl's entry, which is
            // keyed by the bare path and holds a whole URL rather than a tick string.
            var key = string.Format("{0}-version", rootRelativePath);
            if (System.Web.HttpContext.Current.Cache.Get(key) == null)
            {
                var fileTime = File.GetLastWriteTime(HostingEnvironment.MapPath(rootRelativePath));
                var fileTimeStr = fileTime.Ticks.ToString();
                HttpContext.Current.Cache.Add(key, fileTimeStr, null, DateTime.Now.AddMinutes(5), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
            }

            return System.Web.HttpContext.Current.Cache.Get(key) as string;
        }

        public static string AbsoluteAction(this UrlHelper url, string actionName, string controllerName, object routeValues = null)
        {
            // Passing the request's scheme as the protocol makes Url.Action return an absolute URL
            // rather than a relative one.
            var scheme = url.RequestContext.HttpContext.Request.Url.Scheme;

            return url.Action(actionName, controllerName, routeValues, scheme);
        }

        public static string AbsoluteFilePath(this UrlHelper url, string relativeFilePath)
        {
            return AbsoluteFilePathString(url, relativeFilePath);
        }

        public static string AbsoluteFilePathString(UrlHelper url, string relativeFilePath)
        {
            // Strips one leading ~ and then one leading /, so "~/Content/a.png" becomes
            // "Content/a.png". The rest is passed to Url.Action as the controller name, with an
            // empty action and the request scheme, so the result is absolute.
            var scheme = url.RequestContext.HttpContext.Request.Url.Scheme;

            // Remove any leading ~'s since we will just insert our own
            if (relativeFilePath.StartsWith("~"))
            {
                relativeFilePath = relativeFilePath.Substring(1);
            }

            // Remove any leading /'s since we will just insert our own
            if (relativeFilePath.StartsWith("/"))
            {
                relativeFilePath = relativeFilePath.Substring(1);
            }

            return url.Action(string.Empty, relativeFilePath, null, scheme);
        }

        /// <summary>
        /// Takes a roomid and returns a url for linking to that room's details page.
        /// </summary>
        /// <param name="roomId"></param>
        /// <returns></returns>
        public static string GetNavigateUrlForLocationLink(object roomId, object buildingId)
        {
            // The process template id in this link is always -1.
            int processtemplateId = -1;
            // ToString is called on both ids, so neither may be null.
            var query = new SecureQueryString
                            {
                                ["RoomId"] = roomId.ToString(),
                                ["BuildingId"] = buildingId.ToString(),
                                ["ProcessTemplateId"] = processtemplateId.ToString()
                            };

            return Obbevo.Web.Core.Utilities.BuildVirtualPath("LocationDetails.aspx?" + query.EncryptedString);
        }

        /// <summary>
        /// Only the reservation id goes into the query.
        /// </summary>
        public static string GetNavigateUrlForReservation(object reservationId, object webRequestId)
        {
            var queryString = new SecureQueryString
            {
                ["ReservationId"] = reservationId.ToString()
            };
            return Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationSummary.aspx?" + queryString.EncryptedString);
        }

        public static string GetNavigateUrlForShare(string relativeNavigateUrl)
        {
            // Authority is the host plus any non-default port, so relativeNavigateUrl must begin
            // with "/" to join into a valid URL.
            return $"{System.Web.HttpContext.Current.Request.Url.Scheme}://{System.Web.HttpContext.Current.Request.Url.Authority}{relativeNavigateUrl}";
        }

        /// <summary>
        /// Formats the id with the invariant culture and returns a page-relative link without using
        /// BuildVirtualPath.
        /// </summary>
        public static string BuildTemplateNavigateUrl(int templateId)
        {
            var query = new SecureQueryString
            {
                ["ProcessTemplateId"] = templateId.ToString(System.Globalization.CultureInfo.InvariantCulture)
            };

            return "RoomRequest.aspx?" + query.EncryptedString;
        }

        public static string BuildBookingEditUrl(int reservationId, int bookingId, int templateId, bool usePamEdit,
            ProcessTemplateModes templateMode = ProcessTemplateModes.Reserve)
        {
            var query = new SecureQueryString
                               {
                                   ["BookingId"] = bookingId.ToString(),
                                   ["ReservationId"] = reservationId.ToString(),
                                   ["ProcessTemplateId"] = templateId.ToString(),
                                   ["IsEdit"] = "1",
                               };

            if (usePamEdit)
            {
                query["rr"] = "1"; // You have a room, so go ahead and edit it.
            }

            // PAM edits go to PamManageBookings.aspx and other edits to RoomRequest.aspx, but
            // ServiceOnly mode overrides both with EditServiceOnlyBooking.aspx.
            var page = usePamEdit ? "PamManageBookings.aspx" : "RoomRequest.aspx";
            if (templateMode == ProcessTemplateModes.ServiceOnly)
            {
                page = "EditServiceOnlyBooking.aspx";
            }

            return Obbevo.Web.Core.Utilities.BuildVirtualPath(page + "?" + query.EncryptedString);
        }

        /// <summary>
        /// Unlike BuildBookingEditUrl, this always targets RoomRequest.aspx and marks PAM editing
        /// with an extra IsPamEdit flag.
        /// </summary>
        public static string BuildBookingEditUrlForMobile(int reservationId, int bookingId, int templateId, bool usePamEdit)
        {
            var query = new SecureQueryString
            {
                ["BookingId"] = bookingId.ToString(),
                ["ReservationId"] = reservationId.ToString(),
                ["ProcessTemplateId"] = templateId.ToString(),
                ["IsEdit"] = "1"
            };

            if (usePamEdit)
            {
                query["rr"] = "1"; // You have a room, so go ahead and edit it.
                query["IsPamEdit"] = "1"; // You have a room, so go ahead and edit it.
            }

            return Obbevo.Web.Core.Utilities.BuildVirtualPath("RoomRequest.aspx" + "?" + query.EncryptedString);
        }

        /// <summary>
        /// The download link of a reservation's attachment: AttachmentHandler.axd reads it with the attachment procedure
        /// (for the user of the site's sign-in cookie).
        /// </summary>
        public static string BuildAttachmentLink(int attachmentId)
        {
            // FromImageTable is fixed at 0, and the attachment id is formatted with the invariant
            // culture.
            var query = new SecureQueryString
            {
                ["ConnectionName"] = Obbevo.Core.Configuration.Defaults.ConnectionName,
                ["StoredProcName"] = Constants.Other.AttachmentStoredProcedure,
                ["authCookieName"] = new Security.VirtualSecurity().AuthCookieName,
                ["AttachmentId"] = attachmentId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["FromImageTable"] = "0"
            };
            return Obbevo.Web.Core.Utilities.BuildVirtualPath("AttachmentHandler.axd?" + query.EncryptedString);
        }

        public static string BuildEditServicesLink(int bookingId)
        {
            var query = new SecureQueryString
            {
                ["BookingId"] = bookingId.ToString(System.Globalization.CultureInfo.InvariantCulture)
            };

            // Returned as a page-relative link, without using BuildVirtualPath.
            return "EditServices.aspx?" + query.EncryptedString;
        }
    }
}
