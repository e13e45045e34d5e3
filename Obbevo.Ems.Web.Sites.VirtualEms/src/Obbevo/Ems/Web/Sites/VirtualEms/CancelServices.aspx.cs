/*
 * Lets a user cancel service orders on a reservation, one service category at a time. Page_Load
 * requires a resources license and reads the reservation and template ids. It then loads the
 * reservation's event name and service categories and serializes them into jsonViewModel.
 * Callbacks read the reservation id again from the query string. getServiceOrders lists one
 * category's orders; cancelServiceOrders cancels the chosen ones and replies with a summary URL
 * that carries the count.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using AutoMapper;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Personalization;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.WebText;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.License;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Resources;
using Obbevo.ExceptionHandling;
using Newtonsoft.Json;
using Obbevo.Ems.Categories;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.WebText;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using System.Data;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
  public class CancelServices : BasePage, ICallbackEventHandler
  {
    protected Obbevo.Web.Controls.HelpButton VEMSCancelServicesHelp;

    #region Control Events and Overrides

    #region Page Level Events

    protected void Page_Load(object sender, EventArgs e)
    {
      if (DidSessionTimeout())
      {
        return;
      }
      // Without the resources license the page redirects before any id is read.
      if (!License.HasResourcesLicense)
      {
        Utilities.RedirectToExpectedError("NoLicense");
        return;
      }

      int reservationId = -1;
      int processTemplateId = -1;
      NameValueCollection queryString = Utilities.DecryptedQueryString;
      GetItemFromQueryString(ref reservationId, "ReservationId", queryString, true);
      GetItemFromQueryString(ref processTemplateId, "ProcessTemplateId", queryString, true);

      if (!Page.IsPostBack)
      {
        CancelServicesModel csm = new CancelServicesModel();
        csm.ReservationId = reservationId;
        csm.ProcessTemplateId = processTemplateId;

        VEMSCancelServicesHelp.ParentId = processTemplateId;

        DataSet ds = ServiceOrdersDatabase.CancelServicesLoadData(csm.ReservationId);
        // Tables are found by name. If the data set lacks either name, the indexer returns null
        // and the Rows access below throws.
        DataTable reservationDetails = ds.Tables["ReservationDetails"];
        DataTable serviceCategories = ds.Tables["ServiceCategories"];
        // Only the first detail row is used. With no rows, EventName stays empty and the page
        // redirects further down.
        if (reservationDetails.Rows.Count > 0)
        {
          csm.EventName = reservationDetails.Rows[0].Field<string>("EventName");
        }
        // Each category row becomes an id and description pair; with no rows, the model keeps its
        // own default list.
        if (serviceCategories.Rows.Count > 0)
        {
          csm.ServiceCategories = serviceCategories.AsEnumerable()
            .Select(row => new KeyValuePair<int, string>(row.Field<int>("CategoryId"), row.Field<string>("CategoryDescription")))
            .ToList();
        }

        // An empty event name counts as no access, so the user goes to the NoAccessToItem error
        // instead of the page.
        if (!String.IsNullOrEmpty(csm.EventName))
        {
          Master.SetDefaultHelpParentValues("VEMSCancelServicesHelp", ParentTypes.Building | ParentTypes.Room, processTemplateId);
          QSBuilder["ReservationId"] = csm.ReservationId.ToString();
          csm.BreadcrumbLink = Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString);

          jsonViewModel = JsonConvert.SerializeObject(csm);

          return;
        }
        else
        {
          Utilities.RedirectToExpectedError("NoAccessToItem");
          return;
        }
      }
    }
    #endregion Page Level Events

    /// <summary>
    /// The page's callbacks: getServiceOrders answers a category's service orders (categoryId) with their bookings;
    /// cancelServiceOrders cancels the orders named (serviceOrderIds, comma separated) and answers the reservation
    /// summary's address, which reports how many were cancelled.
    /// </summary>
    public override void RaiseCallbackEvent(string eventArgument)
    {
      base.RaiseCallbackEvent(eventArgument);
      if (ProcessCallback)
      {
        int reservationId = -1;
        // Callbacks send no reservation id; it is taken from the page's decrypted query string on
        // every call.
        GetItemFromQueryString(ref reservationId, "ReservationId", Utilities.DecryptedQueryString, true);
        switch (_callbackParameters["router"].ToString())
        {
          case "getServiceOrders":
            DataTable orders = ServiceOrdersDatabase.CancelServicesGetServiceOrdersForCategory(reservationId, Obbevo.Core.Utilities.GetInt(_callbackParameters["categoryId"]));
            // The table is read through a data reader and mapped by AutoMapper onto
            // CancelServicesBooking objects, which the client receives under bookingList.
            _callbackResult = JsonConvert.SerializeObject(new { bookingList = Mapper.DynamicMap<IDataReader, List<CancelServicesBooking>>(orders.CreateDataReader()) });
            break;
          case "cancelServiceOrders":
            // Empty entries are dropped, and each id goes through GetInt before entering the XML:
            // "4,,9," gives <sos><so id="4"/><so id="9"/></sos>.
            string[] ids = Convert.ToString(_callbackParameters["serviceOrderIds"]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            ServiceOrdersDatabase.CancelServicesCancelSos(reservationId, "<sos>" + string.Concat(ids.Select(id => "<so id=\"" + Obbevo.Core.Utilities.GetInt(id) + "\"/>")) + "</sos>");
            QSBuilder["ReservationId"] = reservationId.ToString();
            // The count shown on the summary is the number of ids received, not a figure returned
            // by the cancel call.
            QSBuilder["ServicesCancelled"] = ids.Length.ToString();
            _callbackResult = JsonConvert.SerializeObject(new { url = Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString) });
            // There is no default case, so an unknown router leaves _callbackResult as it is.
            break;
        }
      }
    }

    #endregion Control Events and Overrides

    #region Public Properties

    public new BaseMasterPage Master
    {
      get { return (BaseMasterPage)base.Master; }
    }
    /// <summary>
    /// Filled only on a first load that finds an event name; otherwise it stays empty.
    /// </summary>
    protected string jsonViewModel = string.Empty;
    #endregion Public Properties

  }
}
