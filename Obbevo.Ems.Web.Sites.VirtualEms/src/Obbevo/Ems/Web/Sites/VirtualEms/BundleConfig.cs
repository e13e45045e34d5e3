/*
 * Registers the site's script and style bundles with System.Web.Optimization, so each group of
 * files is served under one virtual path and joined, and minified when bundling optimizations are
 * on. A single static method adds every bundle to the collection it is given. It keeps no state
 * and returns nothing. Library bundles, a shared site bundle and one bundle per page are kept
 * apart, so a page pulls in several of them by path. Many scripts appear in more than one page
 * bundle, so editing such a script changes every page whose bundle lists it.
 */
using System.Web;
using System.Web.Optimization;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    /// <summary>
    /// The class has no fields, and RegisterBundles only adds to the BundleCollection passed in.
    /// Every virtual path registered below is distinct, so a new bundle needs a path not already
    /// used.
    /// </summary>
    public class BundleConfig
    {
        // For more information on bundling, visit http://go.microsoft.com/fwlink/?LinkId=301862
        public static void RegisterBundles(BundleCollection bundles)
        {
            // Files in a bundle are joined in the listed order, so jQuery comes first and migrate,
            // globalize, jQuery UI, validation and the other plugins follow it. The {version}
            // token matches a dotted version number in the file name, so an upgraded jquery file
            // is found without editing this path. Each * pattern takes every file in that folder
            // whose name starts with the text before it.
            bundles.Add(new ScriptBundle("~/bundles/jquery").Include(
                                                                    "~/Scripts/jquery-{version}.js",
                                                                    "~/Scripts/jquery-migrate-{version}.js",
                                                                    "~/Scripts/jquery.globalize/globalize.js",
                                                                    "~/Scripts/jqueryui.1.11.4/jquery-ui.*",
                                                                    "~/Scripts/jquery.validate-*",
                                                                    "~/Scripts/jquery.scrollTo.min.js",
                                                                    "~/Scripts/jquery.toaster.js",
                                                                    "~/Scripts/jHtmlArea-0.7.5.min.js"));

            // Bootstrap's scripts need jQuery, which sits in ~/bundles/jquery, so a page must
            // render that bundle first. bootstrap-datetimepicker files need their own pattern
            // because "bootstrap.*" only matches names that continue with a dot.
            bundles.Add(new ScriptBundle("~/bundles/bootstrap").Include(
                "~/Scripts/bootstrap.*",
                "~/Scripts/bootstrap-datetimepicker.*"));

            bundles.Add(new ScriptBundle("~/bundles/moment").Include(
                "~/Scripts/moment-with-locales.*"));

            // The mapping plugin extends the knockout object, so it is listed after the knockout
            // core file that {version} matches.
            bundles.Add(new ScriptBundle("~/bundles/knockout").Include(
                        "~/Scripts/knockout-{version}.js",
                        "~/Scripts/knockout.mapping-latest.js"));

            bundles.Add(new ScriptBundle("~/bundles/perfect-scrollbar").Include(
                "~/Scripts/perfect-scrollbar.jquery.js",
                "~/Scripts/perfect-scrollbar.min.js"));

            bundles.Add(new ScriptBundle("~/bundles/dx").Include(
                        "~/Scripts/dx.webappjs.*",
                        "~/Scripts/dx.chartjs.*"));

            bundles.Add(new ScriptBundle("~/bundles/touche").Include(
                       "~/Scripts/touche.min.js"));

            bundles.Add(new ScriptBundle("~/bundles/hammer").Include(
                       "~/Scripts/hammer.min.js"));

            bundles.Add(new ScriptBundle("~/bundles/bleach").Include(
                       "~/Scripts/bleach.js"));

            bundles.Add(new ScriptBundle("~/bundles/typeahead").Include(
                "~/Scripts/bloodhound.*",
                "~/Scripts/typeahead.bundle.*",
                "~/Scripts/typeahead.jquery.*"));

            // Joined in the listed order, so register-components.js runs first and act-as.js last.
            // A file that reads something another file here sets up at load time must be listed
            // after that file.
            bundles.Add(new ScriptBundle("~/bundles/vems").Include(
                        "~/Scripts/vems/register-components.js",
                        "~/Scripts/vems/ems-plugins.js",
                        "~/Scripts/vems/json.js",
                        "~/Scripts/vems/globals.js",
                        "~/Scripts/idleTimeout.js",
                        "~/Scripts/ui.tabs.aria.js",
                        "~/Scripts/vems/vems.js",
                        "~/Scripts/vems/act-as.js"));
            
            bundles.Add(new ScriptBundle("~/bundles/user-defined-fields").Include(
                        "~/Scripts/modules/user-defined-fields/userDefinedFieldViewModel.js",
                        "~/Scripts/modules/user-defined-fields/service-udf-viewmodel.js"));

            // Page bundles hold only a page script and the view models and plugins it uses, so a
            // page must also render the library bundles above. floorplans-reserve-viewmodel.js is
            // also listed in location-details, browse-events, locate-group and room-request.
            // vems.calendarscroller.js is also listed in browse-events, custom-browse-events and
            // calendar-scroller.
            bundles.Add(new ScriptBundle("~/bundles/home").Include(
                        "~/Scripts/modules/floorplans/reserve/floorplans-reserve-viewmodel.js",
                        "~/Scripts/vems/home.js",
                        "~/Scripts/vems/template-display.js",
                        "~/Scripts/vems-plugins/vems.calendarscroller.js"
                    ));

            // Shares vems.verticalbookgrid.js with location-details-component, and
            // template-display.js with home, room-request and classic-request.
            bundles.Add(new ScriptBundle("~/bundles/location-details").Include(
                        "~/Scripts/vems/location-details.js",
                        "~/Scripts/modules/floorplans/reserve/floorplans-reserve-viewmodel.js",
                        "~/Scripts/vems/template-display.js",
                        "~/Scripts/vems-plugins/vems.verticalbookgrid.js"));

            // jquery.tablesorter.staticrow.js follows jquery.tablesorter.min.js here and in
            // classic-request and pam-manage-bookings. Keep it after the tablesorter plugin it
            // adds to.
            bundles.Add(new ScriptBundle("~/bundles/booking-details").Include(
                        "~/Scripts/jquery.tablesorter.min.js",
                        "~/Scripts/jquery.tablesorter.staticrow.js",
                        "~/Scripts/modules/booking-details/booking-details-viewmodel.js"));

            bundles.Add(new ScriptBundle("~/bundles/location-details-component").Include(
                        "~/Scripts/modules/location-details/location-details-viewmodel.js",
                        "~/Scripts/vems-plugins/vems.verticalbookgrid.js"));
            
            bundles.Add(new ScriptBundle("~/bundles/leaflet").Include(
                       "~/Scripts/leaflet.js"));

            // vems.dynamicfilters.js is also included by browse-for-space, account-management,
            // room-request and classic-request.
            bundles.Add(new ScriptBundle("~/bundles/browse-events").Include(
                        "~/Scripts/modules/floorplans/reserve/floorplans-reserve-viewmodel.js",
                        "~/Scripts/vems/browse-events.js",
                        "~/Scripts/vems-plugins/vems.dynamicfilters.js",
                        "~/Scripts/vems-plugins/vems.calendarscroller.js"
                    ));

            bundles.Add(new ScriptBundle("~/bundles/custom-browse-events").Include(
                        "~/Scripts/vems/custom-browse-events.js",
                        "~/Scripts/vems-plugins/vems.calendarscroller.js"
                        ));

            // tou.js is also included in account-management.
            bundles.Add(new ScriptBundle("~/bundles/locate-group").Include(
                        "~/Scripts/modules/floorplans/reserve/floorplans-reserve-viewmodel.js",
                        "~/Scripts/vems/locate-group.js",
                        "~/Scripts/vems/tou.js"));

            bundles.Add(new ScriptBundle("~/bundles/browse-for-space").Include(
                        "~/Scripts/vems/browse-for-space.js",
                        "~/Scripts/vems-plugins/vems.bookgrid.js",
                        "~/Scripts/vems-plugins/vems.dynamicfilters.js"
                    ));

            bundles.Add(new ScriptBundle("~/bundles/account-management").Include(
                        "~/Scripts/modules/webuserdefinedfields/UDFViewModel.js",
                        "~/Scripts/vems-plugins/vems.dynamicfilters.js",
                        "~/Scripts/vems/account-management.js",
                        "~/Scripts/vems/tou.js"
                    ));


            bundles.Add(new ScriptBundle("~/bundles/jcarousel").Include(
                        "~/Scripts/jquery.jcarousel.min.js"
                    ));

            // vems.po-lookup.js and vems.billingref-lookup.js are listed as a pair here and in
            // classic-request, edit-reservation, edit-services and add-services. The add-a-group
            // and add-contacts view models also appear together in classic-request and
            // edit-reservation.
            bundles.Add(new ScriptBundle("~/bundles/room-request").Include(
                        "~/Scripts/vems/reservationDetailsViewModel.js",
                        "~/Scripts/vems/room-request.js",
                        "~/Scripts/modules/booking-services/booking-services-viewmodel.js",
                        "~/Scripts/modules/floorplans/reserve/floorplans-reserve-viewmodel.js",
                        "~/Scripts/vems/room-request-model.js",
                        "~/Scripts/vems/template-display.js",
                        "~/Scripts/vems-plugins/vems.dynamicfilters.js",
                        "~/Scripts/vems-plugins/vems.po-lookup.js",
                        "~/Scripts/vems-plugins/vems.billingref-lookup.js",
                        "~/Scripts/vems-plugins/vems.bookgrid.js",
                        "~/Scripts/vems-plugins/vems.attendeegrid.js",
                        "~/Scripts/modules/add-a-group/add-a-group-viewmodel.js",
                        "~/Scripts/modules/add-contacts/add-contacts-viewmodel.js"
                    ));

            // Lists vems/services-viewmodel.js alongside the shared booking-services view model,
            // and adds the same two tablesorter scripts as booking-details.
            bundles.Add(new ScriptBundle("~/bundles/classic-request").Include(
                        "~/Scripts/vems/classic-request-form.js",
                        "~/Scripts/vems/services-viewmodel.js",
                        "~/Scripts/vems/template-display.js",
                        "~/Scripts/vems-plugins/vems.dynamicfilters.js",
                        "~/Scripts/vems/reservationDetailsViewModel.js",
                        "~/Scripts/modules/booking-services/booking-services-viewmodel.js",
                        "~/Scripts/vems-plugins/vems.po-lookup.js",
                        "~/Scripts/vems-plugins/vems.billingref-lookup.js",
                        "~/Scripts/modules/add-a-group/add-a-group-viewmodel.js",
                        "~/Scripts/modules/add-contacts/add-contacts-viewmodel.js",
                        "~/Scripts/modules/booking-services/booking-services-viewmodel.js",
                        "~/Scripts/jquery.tablesorter.min.js",
                        "~/Scripts/jquery.tablesorter.staticrow.js"
                    ));

            // Shares vems.bookgrid.js with browse-for-space and room-request, and
            // vems.attendeegrid.js with room-request.
            bundles.Add(new ScriptBundle("~/bundles/pam-manage-bookings").Include(
                        "~/Scripts/vems/pam-manage-bookings.js",
                        "~/Scripts/vems-plugins/vems.bookgrid.js",
                        "~/Scripts/vems-plugins/vems.attendeegrid.js",
                        "~/Scripts/jquery.tablesorter.min.js",
                        "~/Scripts/jquery.tablesorter.staticrow.js"
                    ));

            bundles.Add(new ScriptBundle("~/bundles/pam-manage-attendees").Include(
                        "~/Scripts/vems/pam-manage-attendees.js",
                        "~/Scripts/jquery.tablesorter.min.js"
                    ));

            bundles.Add(new ScriptBundle("~/bundles/edit-reservation").Include(
                        "~/Scripts/vems/reservationDetailsViewModel.js",
                        "~/Scripts/vems/edit-reservation.js",
                        "~/Scripts/vems-plugins/vems.po-lookup.js",
                        "~/Scripts/vems-plugins/vems.billingref-lookup.js",
                        "~/Scripts/modules/add-a-group/add-a-group-viewmodel.js",
                        "~/Scripts/modules/add-contacts/add-contacts-viewmodel.js"
                    ));

            // summary-services.js is shared with reservation-summary.
            bundles.Add(new ScriptBundle("~/bundles/edit-service-only").Include(
                        "~/Scripts/vems/edit-service-only.js",
                        "~/Scripts/modules/summary-services/summary-services.js"
                    ));

            bundles.Add(new ScriptBundle("~/bundles/edit-services").Include(
                        "~/Scripts/vems/edit-services.js",
                        "~/Scripts/modules/booking-services/booking-services-viewmodel.js",
                        "~/Scripts/vems-plugins/vems.po-lookup.js",
                        "~/Scripts/vems-plugins/vems.billingref-lookup.js"
                    ));

            bundles.Add(new ScriptBundle("~/bundles/browse-reservations").Include(
                        "~/Scripts/vems/browse-reservations.js"
                    ));

            // This bundle and reconfirm-bookings, booking-tools (whose page script is
            // edit-bookings.js) and cancel-services each pair one page script with
            // jquery.tablesorter.min.js alone, without the staticrow script.
            bundles.Add(new ScriptBundle("~/bundles/cancel-bookings").Include(
                        "~/Scripts/vems/cancel-bookings.js",
                        "~/Scripts/jquery.tablesorter.min.js"
                    ));

            bundles.Add(new ScriptBundle("~/bundles/reconfirm-bookings").Include(
                        "~/Scripts/vems/reconfirm-bookings.js",
                        "~/Scripts/jquery.tablesorter.min.js"
                    ));

            bundles.Add(new ScriptBundle("~/bundles/booking-tools").Include(
                        "~/Scripts/vems/edit-bookings.js",
                        "~/Scripts/jquery.tablesorter.min.js"
                    ));

            bundles.Add(new ScriptBundle("~/bundles/cancel-services").Include(
                        "~/Scripts/vems/cancel-services.js",
                        "~/Scripts/jquery.tablesorter.min.js"
                    ));

            // Carries the same booking-services view model and lookup pair as edit-services, plus
            // tablesorter.
            bundles.Add(new ScriptBundle("~/bundles/add-services").Include(
                        "~/Scripts/vems/add-services.js",
                        "~/Scripts/modules/booking-services/booking-services-viewmodel.js",
                        "~/Scripts/vems-plugins/vems.po-lookup.js",
                        "~/Scripts/vems-plugins/vems.billingref-lookup.js",
                        "~/Scripts/jquery.tablesorter.min.js"
                    ));

            bundles.Add(new ScriptBundle("~/bundles/reservation-summary").Include(
                        "~/Scripts/vems/reservation-summary.js",
                        "~/Scripts/modules/summary-services/summary-services.js",
                        "~/Scripts/jquery.tablesorter.min.js"
                    ));

            // Style bundles use ~/Content paths. So ~/Content/dx, ~/Content/leaflet,
            // ~/Content/perfect-scrollbar and ~/Content/calendar-scroller do not clash with the
            // script bundles of the same names under ~/bundles.
            bundles.Add(new StyleBundle("~/Content/font-open-sans").Include(
                        "~/Content/font-open-sans.css"));

            bundles.Add(new StyleBundle("~/Content/pure").Include(
                        "~/Content/pure-min.css"));

            bundles.Add(new StyleBundle("~/Content/jquery-ui").Include(
                        "~/Content/jqueryui.1.11.4/jquery-ui.css"));

            bundles.Add(new StyleBundle("~/Content/font-awesome").Include(
                        "~/Content/font-awesome.min.css",
                        "~/Content/ems-font.css"));

            bundles.Add(new StyleBundle("~/Content/dx").Include(
                        "~/Content/dx.common.css",
                        "~/Content/dx.light.css"));

            bundles.Add(new StyleBundle("~/Content/leaflet").Include(
                       "~/Content/leaflet.css"));

            bundles.Add(new StyleBundle("~/Content/perfect-scrollbar").Include(
                        "~/Content/perfect-scrollbar.min.css"));

            // Joined in this order, so rules in vems/vems.css come after Bootstrap's and win over
            // Bootstrap rules of equal specificity. The wildcards take every ~/Content file whose
            // name starts with "bootstrap." or "bootstrap-datetimepicker.".
            bundles.Add(new StyleBundle("~/Content/core").Include(
                        "~/Content/bootstrap.*",
                        "~/Content/bootstrap-datetimepicker.*",
                        "~/Content/vems/simple-sidebar.css",
                        "~/Content/vems/vems.css"));

            bundles.Add(new StyleBundle("~/Content/plugins").Include(
                        "~/Content/vems-plugins/vems.animations.css",
                        "~/Content/vems-plugins/vems.plugins.css"));

            // Bundles are looked up by path, not by registration order, so these script bundles
            // placed among the style bundles work like the ones above.
            bundles.Add(new ScriptBundle("~/bundles/password-strength").Include(
                        "~/Scripts/vems-plugins/vems.passwordstrength.js"));

            // Carries its own copy of hammer.min.js ahead of the scroller, so it does not depend
            // on ~/bundles/hammer. Home, browse-events and custom-browse-events bundle the
            // scroller without hammer.
            bundles.Add(new ScriptBundle("~/bundles/calendar-scroller").Include(
                        "~/Scripts/hammer.min.js",
                        "~/Scripts/vems-plugins/vems.calendarscroller.js"));

            bundles.Add(new ScriptBundle("~/bundles/vems-plugins").Include(
                        "~/Scripts/vems-plugins/vems.infinite.scroller.js",
                        "~/Scripts/vems-plugins/vems.locationpicker.js"));

            bundles.Add(new StyleBundle("~/Content/plugin/book-grid").Include(
                       "~/Content/vems/book-grid.css"));

            bundles.Add(new StyleBundle("~/Content/dynamic-filters").Include(
                       "~/Content/vems/dynamic-filters.css"));

            bundles.Add(new StyleBundle("~/Content/calendar-scroller").Include(
                        "~/Content/vems/calendar-scroller.css"));
        }
    }
}
