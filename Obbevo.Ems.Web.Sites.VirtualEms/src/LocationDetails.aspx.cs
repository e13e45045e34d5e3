/*
 * Shows the details of a building or room. Page_Load reads the encrypted BuildingId, RoomId and
 * ProcessTemplateId. On the first request it loads the location, builds the details model through
 * ServerApi and adds floor map data. It attaches the building's user-defined fields, plus the
 * room's when a single room was requested, and serializes everything into Model.
 * BuildUdfCollection turns flat UDF rows into a parent and child tree, and GetUdfAnswer supplies
 * each field's answer.
 */
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Security;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Security;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;
using Utilities = Obbevo.Web.Core.Utilities;


	public partial class LocationDetails : BasePage, IPopupWindow
	{
		/// <summary>
		/// -1 marks a missing id; the check below treats any value of zero or less as absent.
		/// </summary>
		private int _buildingId = -1;
		private int _roomId = -1;
		private int _templateId = -1;
		public string Model { get; set; }
		protected HelpButton VEMSLocationDetailsHelp;

		protected void Page_Load(object sender, EventArgs e)
		{
			if (!BasePage.IsAvailableToGuest(VemsRoles.locationdetails))
			{
				if (this.DidSessionTimeout())
					return;
			}

			// The ids are read on every request, postbacks included.
			System.Collections.Specialized.NameValueCollection decryptedQueryStrings = Obbevo.Web.Core.Utilities.DecryptedQueryString;
			GetItemFromQueryString(ref _buildingId, "BuildingId", decryptedQueryStrings, false);
			GetItemFromQueryString(ref _roomId, "RoomId", decryptedQueryStrings, false);
			GetItemFromQueryString(ref _templateId, "ProcessTemplateId", decryptedQueryStrings, false);

			if (!Page.IsPostBack)
			{
				AllowedRoles.Add(VemsRoles.locationdetails);
				SetDefaultHelpLookupKey("VemsLocationDetailsHelp");

				// make sure we have a location
				if (_buildingId <= 0 && _roomId <= 0)
				{
					Utilities.RedirectToExpectedError("MissingOrInvalidExpectedQuerystring");
					return;
				}

				try
				{
					Building building = Obbevo.Ems.Web.Sites.VirtualEms.Facilities.FacilitiesDatabase.GetLocationDetails(_buildingId, _roomId, WebUser);
					// Assumes the loaded building holds at least one room and that its first entry
					// is a Room.
					Room room = (Room)building.Rooms[0];

					BuildingsCollection buildingList = new BuildingsCollection() { building };

					var model = ServerApi.BuildLocationDetailsModel(_buildingId, _roomId, building, room, buildingList);
					model.FloorMapHash = SecurityHash.GetFloorMapHash();
					model.FloorMapWebserviceUrl = Obbevo.Ems.Configuration.EmsParameters.FloorMappingWebServiceUrl;

					if (model.BuildingUdfs == null)
						model.BuildingUdfs = new List<UdfsModel>();

					// building udfs
					BuildUdfCollection(
						building.BuildingUdfs,
						building.BuildingUdfAnswers,
						model.BuildingUdfs);

					// The room title, floor map and room fields are set only when exactly one room
					// came back and a room id was requested; a building-only request keeps just
					// the building fields.
					if (building.Rooms.Count == 1 && _roomId > 0)
					{
						Page.Title = buildingList[0].Description + " - " + room.Description;

						// A floor map is offered only when the room has a map id above zero, a
						// floor map license exists and the user holds the viewfloormap role.
						model.HasFloorMap = room.FloorMapId > 0
							&& License.HasFloorMapLicense
							&& (WebUser.Roles != null
								&& WebUser.IsInRole(VemsRoles.viewfloormap, WebUser.Roles));
						model.FloorMapId = room.FloorMapId;

						if (model.RoomUdfs == null)
							model.RoomUdfs = new List<UdfsModel>();

						// room udfs
						BuildUdfCollection(
							room.RoomUdfs,
							room.RoomUdfAnswers,
							model.RoomUdfs);
					}

					Model = JsonConvert.SerializeObject(model);
				}
				catch (UnauthorizedAccessException)
				{
					// An access error anywhere above leaves Model empty and sends the user to
					// NoAccessToItem.
					Utilities.RedirectToExpectedError("NoAccessToItem");
				}
			}
		}

		/// <summary>
		/// Rows are ordered by ParentUDF, so top-level rows (ParentUDF 0) are added before any
		/// child looks for its parent; OrderBy is stable, so rows keep table order within each
		/// parent value. A child is attached only to a parent found in udfCollection, so only one
		/// level of nesting is built and children without a matching parent are dropped. Example:
		/// rows (ID 5, parent 0), (ID 7, parent 5) and (ID 9, parent 3) give one entry 5 with child
		/// 7, and row 9 is left out.
		/// </summary>
		private void BuildUdfCollection(
			DataTable udfData,
			DataTable udfAnswers,
			IList<UdfsModel> udfCollection)
		{
			foreach (DataRow udf in udfData.AsEnumerable().OrderBy(u => (int)u["ParentUDF"]))
			{
				if ((int)udf["ParentUDF"] == 0)
				{
					// parents
					udfCollection.Add(
						new UdfsModel()
						{
							Description = udf["Prompt"].ToString(),
							Value = GetUdfAnswer((int)udf["ID"], udfAnswers),
							UdfId = (int)udf["ID"],
							Children = new List<UdfsModel>()
						});
				}
				else
				{
					// child
					UdfsModel parentModel = udfCollection
						.FirstOrDefault(mu => mu.UdfId == (int)udf["ParentUDF"]);
					if (parentModel != null)
					{
						parentModel.Children.Add(
							new UdfsModel()
							{
								Description = udf["Prompt"].ToString(),
								Value = GetUdfAnswer((int)udf["ID"], udfAnswers),
								UdfId = (int)udf["ID"]
							});
					}
				}
			}
		}

		/// <summary>
		/// Returns the FieldValue of the first answer row whose UDFTypeID equals the UDF id, or an
		/// empty string when there is none.
		/// </summary>
		private string GetUdfAnswer(int udfId, DataTable udfAnswers)
		{
			DataRow answer = udfAnswers.AsEnumerable().FirstOrDefault(u => (int)u["UDFTypeID"] == udfId);
			return answer == null ? string.Empty : answer["FieldValue"].ToString();
		}


		#region Properties
		/// <summary>
		/// Access the master page we need to present for this particular page
		/// </summary>
		public new BaseMasterPage Master
		{
			get
			{
				return (BaseMasterPage)base.Master;
			}
		}
		#endregion Properties
	}
