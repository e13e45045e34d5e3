/*
 * Produces the JSON model for adding services to an existing reservation, which is identified by
 * an encrypted ReservationId query-string value. On the first request one ServiceOrdersDatabase
 * data set supplies the reservation details, the bookings with their resource ids, the
 * process-template parameters and the available categories. Each category is then filled in by one
 * more database call through ServerApi. Groups are then cut down to resources that are booked on
 * the reservation, and categories with no groups left are removed unless they are notes or
 * attendance types. The model is serialized only when the reservation has an event name; otherwise
 * the user is redirected to a no-access error.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;

using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.WebText;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Obbevo.Web.Text;

using Newtonsoft.Json;
using DevExpress.Web;
using Utilities = Obbevo.Web.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class AddServices : BasePage, IRegisterHolidays
    {
        /// <summary>
        /// Starts as an empty JSON object, so postbacks and redirect paths still give the markup
        /// valid JSON.
        /// </summary>
        protected string jsonViewModel = "{}";

        public BaseMasterPage Master
        {
            get { return (BaseMasterPage)this.Page.Master; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (DidSessionTimeout())
            {
                return;
            }
            // -1 marks a missing value. A missing ReservationId triggers the redirect below, while
            // ProcessTemplateId may stay -1 and is passed on as it is.
            int reservationId = -1;
            int parentId = -1;
            NameValueCollection qsCol = Utilities.DecryptedQueryString;
            GetItemFromQueryString(ref reservationId, "ReservationId", qsCol);
            GetItemFromQueryString(ref parentId, "ProcessTemplateId", qsCol);
            if (reservationId == -1)
            {
                Utilities.RedirectToExpectedError("MissingOrInvalidExpectedQuerystring");
            }
            if (!Page.IsPostBack)
            {
                AddServicesModel viewModel = new AddServicesModel();
                viewModel.ReservationId = reservationId;
                viewModel.ProcessTemplateId = parentId;
                viewModel.Services.ResourceHelpText = ServerApi.GetHelpTextRecordFromKey("VEMSResourceDetailsHelp", "None", 0, string.Empty);
                VEMSCategoryGroupsHelp.ParentId = parentId;

                // The tables are read by name from this one data set, and the BookingResources
                // table is used again further down for filtering.
                DataSet ds = ServiceOrdersDatabase.MultiAddServicesLoadData(viewModel.ReservationId);
                DataTable dtAvailableCategories = ds.Tables["AvailableCategories"];
                DataTable dtReservationDetails = ds.Tables["ReservationDetails"];
                DataTable dtBookings = ds.Tables["Bookings"];
                DataTable dtTemplateParameters = ds.Tables["TemplateParameters"];
                DataTable dtBookingResources = ds.Tables["BookingResources"];

                // Only the first details row is read. EventName, set here, later decides whether
                // the page renders at all.
                if (dtReservationDetails.Rows.Count > 0)
                {
                    viewModel.EventName = dtReservationDetails.Rows[0]["EventName"].ToString();
                    viewModel.BillingReference = dtReservationDetails.Rows[0]["BillingReference"].ToString();
                    viewModel.PoNumber = dtReservationDetails.Rows[0]["PONumber"].ToString();
                }

                if (dtBookings.Rows.Count > 0)
                {
                    List<BookingResourceRelation> bookingResourceList = new List<BookingResourceRelation>();
                    if (dtBookingResources.Rows.Count > 0)
                    {
                        bookingResourceList = dtBookingResources
                        .AsEnumerable()
                        .Select(row => new BookingResourceRelation
                        {
                            BookingId = row.Field<int>("BookingId"),
                            ResourceId = row.Field<int>("ResourceId")
                        })
                        .ToList();
                    }

                    // Each booking gets the ResourceIds of its own BookingResources rows. For
                    // example, rows (10,5), (10,7) and (11,5) give booking 10 [5,7] and booking 11
                    // [5]. Without the locationdetails role, LocationLink is "#".
                    viewModel.BookingList = dtBookings
                        .AsEnumerable()
                        .Select(row => new AddServicesBooking
                        {
                            Id = row.Field<int>("BookingId"),
                            EventName = row.Field<string>("EventName"),
                            EventStart = row.Field<DateTime>("TimeEventStart"),
                            EventEnd = row.Field<DateTime>("TimeEventEnd"),
                            Status = row.Field<string>("Status"),
                            Location = row.Field<string>("Location"),
                            LocationLink = WebUser.IsInRole(Obbevo.Security.VemsRoles.locationdetails, WebUser.Roles) ? Obbevo.Ems.Web.Sites.VirtualEms.Helpers.UrlHelpers.GetNavigateUrlForLocationLink(row.Field<int>("RoomId"), row.Field<int>("BuildingId")) : "#",
                            TimeZone = row.Field<string>("TimeZone"),
                            EventType = row.Field<string>("EventType"),
                            AvailableResources = bookingResourceList
                            .Where(brr => brr.BookingId == row.Field<int>("BookingId"))
                            .Select(brr => brr.ResourceId)
                            .ToList()
                        })
                        .ToList();
                }

                // Each GetParameter call prefers the process template's own value and falls back
                // to the matching system-wide EmsParameters setting. The two validation settings
                // are read as ints and cast back to BillingAndPOValidation.
                MakeReservationProcessTemplate processTemplate = new MakeReservationProcessTemplate();
                processTemplate.LoadParameters(dtTemplateParameters);

                // show the VEMS new reservation billing ref or po number lookup or not
                viewModel.ShowBillingReferenceLookup = processTemplate.GetParameter("Vems_ShowBillingRefLookup", EmsParameters.ShowBillingReferenceLookup);
                viewModel.ShowPoNumberLookup = processTemplate.GetParameter("Vems_ShowPONumberLookup", EmsParameters.ShowPONumberLookup);
                viewModel.Services.CategoryParameters.BillingReferenceValidation = (BillingAndPOValidation)processTemplate.GetParameter("VEMS_BillingReferenceValidation", (int)EmsParameters.ReservationsBillingReferenceValidation);
                viewModel.Services.CategoryParameters.PoNumberValidation = (BillingAndPOValidation)processTemplate.GetParameter("VEMS_PONumberValidation", (int)EmsParameters.ReservationsPOValidation);

                List<int> categories = new List<int>();

                if (dtAvailableCategories.Rows.Count > 0)
                {
                    // Get the category ids to loop through to get services
                    categories = dtAvailableCategories
                        .AsEnumerable()
                        .Select(row => row.Field<int>("CategoryId"))
                        .ToList();
                }

                // Build the layout for every category in the reservation
                foreach (int categoryId in categories)
                {    
                    // One database round trip per available category. Each result is merged into
                    // viewModel.Services by PopulateCategoryServicesModel.
                    DataSet dsCategory = ServiceOrdersDatabase.GetCategoryForReservation(categoryId, viewModel.ReservationId);

                    ServerApi.PopulateCategoryServicesModel(viewModel.Services, dsCategory, false);
                }

                // Mark the resources related to the reservations as active
                IEnumerable<int> resResourceIds = dtBookingResources.AsEnumerable().Select(row => row.Field<int>("ResourceId")).Distinct();
                // The attendance default follows the same template-first, system-second rule and
                // becomes the estimated count for every CAT and RSO category.
                int defaultAttendance = processTemplate.GetParameter("VEMS_Reservations_DefaultAttendance", EmsParameters.ReservationsDefaultAttendance);

                foreach (CategoryModel cat in viewModel.Services.AvailableCategories)
                {
                    // Service categories (CAT or RSO) take their default times from the first
                    // booking. Every such category assigns the same values, so repeated
                    // assignments change nothing.
                    if (cat.ResourceCategoryTypeCode == "CAT" || cat.ResourceCategoryTypeCode == "RSO")
                    {
                        if (viewModel.BookingList != null && viewModel.BookingList.Any())
                        {
                            viewModel.DefaultStartTime = viewModel.BookingList.First().EventStart;
                            viewModel.DefaultEndTime = viewModel.BookingList.First().EventEnd;
                        }
                        cat.AvailableService = (cat.ResourceCategoryTypeCode == "CAT" || cat.ResourceCategoryTypeCode == "RSO");
                        cat.ServiceEstimatedCount = defaultAttendance;
                    }

                    // Only whether help text exists is kept, and it is looked up once per
                    // category.
                    string rawHelpText = ServerApi.GetHelpTextRecordFromKey("VEMSCategoryGroupsHelp", "Category", cat.CategoryId, string.Empty);
                    cat.ShowHelpText = !string.IsNullOrEmpty(rawHelpText);

                    // Only display the resources related to the reservation
                    foreach (CategoryGroupModel group in cat.CategoryGroups)
                    {
                        // Keeps only resources that are booked on some booking of this
                        // reservation. For example, booked ids {5,7} reduce a group holding 5, 6
                        // and 7 to 5 and 7. resResourceIds is a deferred Distinct query, so it is
                        // re-evaluated for each Contains check.
                        group.Resources = group.Resources.Where(res => resResourceIds.Contains(res.ResourceId)).ToList();
                    }

                    // Get rid of empty groups
                    cat.CategoryGroups = cat.CategoryGroups.Where(grp => grp.Resources.Count > 0).ToList();
                }

                // Get rid of blank categories
                viewModel.Services.AvailableCategories = viewModel.Services.AvailableCategories
                    .Where(cat => cat.CategoryGroups.Count > 0 || (cat.ResourceCategoryTypeCode == "NOT" || cat.ResourceCategoryTypeCode == "ATT")).ToList();

                // EventName is set only from a ReservationDetails row, so an empty name sends the
                // user to the NoAccessToItem error and leaves jsonViewModel as "{}".
                if (!string.IsNullOrEmpty(viewModel.EventName))
                {
                    // The help parent types are OR-combined flags covering category, resource,
                    // service order, reservation and booking.
                    this.Master.SetDefaultHelpParentValues("VEMSCategoryGroupsHelp", ((((ParentTypes.Category | ParentTypes.Resource) | ParentTypes.ServiceOrder) | ParentTypes.Reservation) | ParentTypes.Booking), viewModel.ProcessTemplateId);
                    QSBuilder["ReservationId"] = viewModel.ReservationId.ToString();
                    // The breadcrumb returns to ReservationSummary with the reservation id in an
                    // encrypted query string built by QSBuilder.
                    viewModel.BreadcrumbLink = Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString);

                    this.jsonViewModel = JsonConvert.SerializeObject(viewModel);
                }
                else
                {
                    Utilities.RedirectToExpectedError("NoAccessToItem");
                }
            }
        }
    }
}
