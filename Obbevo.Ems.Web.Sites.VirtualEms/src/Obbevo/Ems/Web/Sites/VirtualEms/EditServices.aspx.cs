/*
 * Builds the editing page for the service orders of one booking. On the first request only,
 * Page_Load loads the booking's data set, gathers category models for the categories not past
 * their cut-off and fills default times and counts. It then merges each existing service order
 * into its category model, duplicating the model for repeated instances and marking the resource
 * items already chosen. The sorted model, template parameters, existing orders and reservation
 * fields go into PageData as one JSON object, and the orders are bound to a repeater whose
 * ItemCreated handler loads an editable or view-only user control for each order.
 */
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Web;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using Utilities = Obbevo.Web.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class EditServices : BasePage, IRegisterHolidays
    {
        #region Defines

        // query string items
        private int _bookingId = -1;

        /// <summary>
        /// Stays "{}" on postbacks because Page_Load only fills it on the first request.
        /// </summary>
        public string PageData = "{}";

        #endregion

        #region Properties
        public BaseMasterPage Master
        {
            get { return (BaseMasterPage)base.Master; }
        }
        #endregion

        #region Event Handlers
        protected void Page_Load(object sender, EventArgs e)
        {
            // The session timeout and license checks come before anything reads the query string
            // or the database.
            if (DidSessionTimeout()) return;
            if (!License.HasResourcesLicense)
            {
                Utilities.RedirectToExpectedError("NoLicense");
                return;
            }

            NameValueCollection reservationsQueryString = Utilities.DecryptedQueryString;

            // grab bookingId from the querystring
            GetItemFromQueryString(ref _bookingId, "BookingId", reservationsQueryString, true);

            if (!Page.IsPostBack)
            {
                // The code below expects table 0 to list the categories, table 1 to hold the
                // reservation row, and named tables UdfAnswers, TemplateParameters and
                // BookingResources; Rows[0] throws if table 1 has no row.
                DataSet data = ServiceOrdersDatabase.EditServicesLoadData(_bookingId, WebUser);

                DataRow reservation = data.Tables[1].Rows[0];

                int serviceCount = (int)reservation["SetupCount"];
                // Only categories whose PastCutOff flag is 0 are offered; the query is lazy and
                // runs in the foreach below.
                var categories = data.Tables[0].AsEnumerable().Where(cat => cat.Field<byte>("PastCutOff") == 0).Select(ac => ac.Field<int>("CategoryId"));

                Master.SetDefaultHelpParentValues("VEMSCategoryGroupsHelp", ParentTypes.WebTemplate, Obbevo.Core.Utilities.GetInt(reservation["WebTemplateId"]));

                ServiceOrdersCollection currentServices = new ServiceOrdersCollection();
                currentServices.LoadCollectionFromTable(data);

                CategoryServicesModel model = new CategoryServicesModel();
                model.ResourceHelpText = ServerApi.GetHelpTextRecordFromKey("VEMSResourceDetailsHelp", "None", 0, string.Empty);

                // Each category's data is added to the same model, so AvailableCategories grows
                // with each call.
                foreach (int cat in categories)
                {
                    DataSet categoryData = ServiceOrdersDatabase.GetCategory(cat, _bookingId);
                    ServerApi.PopulateCategoryServicesModel(model, categoryData, false);
                }

                // Service times keep only the clock time of the event and put it on today's date:
                // an event from 14:30 to 16:00 gives today at 14:30 and today at 16:00, whatever
                // day the booking is on.
                DateTime bookingDateStart = DateTime.Now.Date;
                var udfAnswers = data.Tables["UdfAnswers"].AsEnumerable().Select(row => new ServiceUdfAnswer { ServiceOrderId = row.Field<int>("ServiceOrderID"), FieldValue = row.Field<string>("FieldValue"), UdfTypeId = row.Field<int>("UDFTypeID") }).ToList();

                var eventStart = (DateTime)reservation["TimeEventStart"];
                var eventEnd = (DateTime)reservation["TimeEventEnd"];

                #region Defaulting
                foreach (var cm in model.AvailableCategories)
                {
                    // Only CAT and RSO categories get these service defaults; other kinds keep
                    // what PopulateCategoryServicesModel set.
                    if (cm.ResourceCategoryTypeCode == "CAT" || cm.ResourceCategoryTypeCode == "RSO")
                    {
                        cm.AvailableService = true;
                        cm.ServiceStartTime = bookingDateStart.AddHours(eventStart.Hour).AddMinutes(eventStart.Minute);
                        cm.ServiceEndTime = bookingDateStart.AddHours(eventEnd.Hour).AddMinutes(eventEnd.Minute);
                        cm.ServiceEstimatedCount = serviceCount;
                    }

                    // We have to populate this for each category regardless if the
                    // user chose a service or not because if they do, whether from the
                    // ResourceDetails page or this page, the user has already agreed to it.
                    string helpText = ServerApi.GetHelpTextRecordFromKey("VEMSCategoryGroupsHelp", "Category", cm.CategoryId, string.Empty);
                    cm.ShowHelpText = !String.IsNullOrEmpty(helpText);
                }

                #endregion

                foreach (var category in currentServices)
                {
                    // Only the first model with the order's CategoryId is matched; copies made
                    // below are appended to the end of the list, so a copy is never the one
                    // matched.
                    var cm = model.AvailableCategories.FirstOrDefault(ac => ac.CategoryId == category.CategoryId);
                    if (cm != null)
                    {
                        // we have a form of repeatable categories, so we need to add a duplicate item in the list when one is found.
                        if (category.InstanceCount > 0)
                        {
                            // duplicate the model (make a deep copy)
                            cm = JsonConvert.DeserializeObject<CategoryModel>(JsonConvert.SerializeObject(cm));
                            // add the new one to the list
                            model.AvailableCategories.Add(cm);
                        }

                        // From here on, values from the existing order overwrite the defaults, and
                        // they go on the copy when one was made.
                        cm.ServiceEstimatedCount = category.EstimatedCount;
                        if (cm.ResourceCategoryTypeCode == "CAT" || cm.ResourceCategoryTypeCode == "RSO")
                        {
                            cm.DefaultServeTypeId = category.ServiceTypeId;
                            cm.ServiceChosenServiceType = category.ServiceTypeId;
                            cm.ServiceStartTime = bookingDateStart.AddHours(eventStart.Hour).AddMinutes(eventStart.Minute);
                            cm.ServiceEndTime = bookingDateStart.AddHours(eventEnd.Hour).AddMinutes(eventEnd.Minute);
                            cm.TermsAndConditionsChecked = true;
                            cm.AvailableService = true;
                        }
                        // Answers are matched by service order Id, so each instance keeps only its
                        // own answers.
                        cm.UdfAnswers = udfAnswers.Where(ans => ans.ServiceOrderId == category.Id).ToList();
                        cm.InstanceCount = category.InstanceCount;

                        foreach (var resource in category.ServiceOrderDetails)
                        {
                            foreach (var res in cm.CategoryGroups.SelectMany(cg => cg.Resources))
                            {
                                if (res.ResourceId == resource.ResourceId)
                                {
                                    // selectedItems is built from the order's groups as they are
                                    // when this line runs, so it refers to the old list. The
                                    // projection below calls ToList and evaluates Contains before
                                    // the assignment replaces ResourceGroups. The result is the
                                    // category's full list of groups and items, with IsSelected
                                    // set on the items the order already had.
                                    var selectedItems = resource.ResourceGroups.SelectMany(rg => rg.ResourceItems.Select(rgi => rgi.Id));
                                    resource.ResourceGroups = res.ResourceGroups.Select(rg => new Obbevo.Ems.Categories.ResourceGroup
                                    {
                                        Id = rg.ResourceGroupId,
                                        Description = rg.Description,
                                        MinPick = rg.MinPick,
                                        MaxPick = rg.MaxPick,
                                        SeqNo = rg.SeqNo,
                                        ResourceItems = rg.ResourceGroupItems.Select(rgi => new Categories.ResourceItem
                                        {
                                            Id = rgi.ResourceItemId,
                                            Description = rgi.Description,
                                            ResourceGroupId = rgi.ResourceGroupId,
                                            SeqNo = rgi.SeqNo,
                                            Notes = rgi.Notes,
                                            IsSelected = selectedItems.Contains(rgi.ResourceItemId),
                                        }).ToList(),
                                    }).ToList();
                                }
                            }
                        }
                    }
                }

                // Each OrderBy sorts the whole list again, and because LINQ sorting is stable the
                // last key decides first. The final order is by WebSequence, then by
                // CategoryDescription, then by InstanceCount. For example, two instances of one
                // category with the same sequence and description end with instance 0 before
                // instance 1.
                model.AvailableCategories = model.AvailableCategories.OrderBy(cat => cat.InstanceCount).OrderBy(cat => cat.CategoryDescription).OrderBy(cat => cat.WebSequence).ToList();


                var serveTemplate = new MakeReservationProcessTemplate();
                serveTemplate.LoadParameters(data.Tables["TemplateParameters"]);
                VEMSCategoryGroupsHelp.ParentId = serveTemplate.Id;
                // Each setting reads the template's parameter, with the matching EmsParameters
                // value as the second argument.
                model.CategoryParameters = new CategoryParametersModel
                {
                    SetServiceTimesFromBooking = serveTemplate.GetParameter("VEMS_Services_PopulateServiceTimesFromBooking", Obbevo.Ems.Configuration.EmsParameters.SetServiceTimesFromBooking),
                    AddServicesRestrictSOTimeToEvent = serveTemplate.GetParameter("Vems_Services_RestrictSOTimeToEvent", Obbevo.Ems.Configuration.EmsParameters.AddServicesRestrictSOTimeToEvent),
                    SetEstimatedCountFromAttendance = serveTemplate.GetParameter("VEMS_Services_PopulateEstimatedCount", Obbevo.Ems.Configuration.EmsParameters.SetEstimatedCountFromAttendance),
                    DefaultAttendance = serveTemplate.GetParameter("VEMS_Reservations_DefaultAttendance", Obbevo.Ems.Configuration.EmsParameters.ReservationsDefaultAttendance),
                };

                bool showBillingDropdown = serveTemplate.GetParameter("Vems_ShowBillingRefLookup", Obbevo.Ems.Configuration.EmsParameters.ShowBillingReferenceLookup);
                bool showPODropdown = serveTemplate.GetParameter("Vems_ShowPONumberLookup", Obbevo.Ems.Configuration.EmsParameters.ShowPONumberLookup);
                // The validation settings are read as int and cast to BillingAndPOValidation.
                model.CategoryParameters.BillingReferenceValidation = (BillingAndPOValidation)serveTemplate.GetParameter("VEMS_BillingReferenceValidation", (int)Obbevo.Ems.Configuration.EmsParameters.ReservationsBillingReferenceValidation);
                model.CategoryParameters.PoNumberValidation = (BillingAndPOValidation)serveTemplate.GetParameter("VEMS_PONumberValidation", (int)Obbevo.Ems.Configuration.EmsParameters.ReservationsPOValidation);
                // The ReservationId set here goes into the encrypted string used for returnUrl
                // below.
                base.QSBuilder["ReservationId"] = reservation["ReservationId"].ToString();
                PageData = JsonConvert.SerializeObject(new
                {
                    reservationName = reservation["EventName"].ToString(),
                    reservationId = (int)reservation["ReservationId"],
                    bookingId = _bookingId,
                    returnLink = reservation["EventName"].ToString(),
                    returnUrl = Utilities.BuildVirtualPath("ReservationSummary.aspx?" + base.QSBuilder.EncryptedString),
                    serveParams = serveTemplate,
                    serviceOrders = currentServices,
                    categoryServicesModel = model,
                    showBillingDropDown = showBillingDropdown,
                    showPoNumDropDown = showPODropdown,
                    eventServiceCount = serviceCount,
                    billingReference = reservation["BillingReference"].ToString(),
                    poNumber = reservation["PONumber"].ToString(),
                    udfAnswers = udfAnswers,
                    bookingResources = data.Tables["BookingResources"],
                });
                // Binding raises ItemCreated for each order, which loads that order's template.
                ServiceOrdersRepeater.DataSource = currentServices;
                ServiceOrdersRepeater.DataBind();
            }
        }

        /// <summary>
        /// Shows each service order in its template: one the user may still change in the AS existing template of its
        /// category's kind (attendees, notes, else items), else in the view-only one.
        /// </summary>
        protected void ServiceOrdersRepeater_ItemCreated(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
            var so = e.Item.DataItem as ServiceOrder;
            // DataItem is only set during data binding; items rebuilt on a postback carry none and
            // get no template here.
            if (so == null)
                return;
            string kind = so.CategoryTypeCode == CategoryTypeCodes.ATT ? "Att" : so.CategoryTypeCode == CategoryTypeCodes.NOT ? "Not" : "Sod";
            // Examples: an editable ATT order gets ASExistingAttITemplate, a view-only ATT order
            // gets ViewOnlyAttItemplate with a lowercase i, and a view-only order of any kind
            // other than ATT or NOT gets ViewOnlySodITemplate.
            string template = so.EditAllowed ? "ASExisting" + kind + "ITemplate" : "ViewOnly" + kind + (kind == "Att" ? "Itemplate" : "ITemplate");
            LoadTemplate("~/Controls/" + template + ".ascx").InstantiateIn(e.Item.FindControl("so"));
        }
        #endregion
    }
}
