/*
 * Base page for room-request screens. On load it reads the reservation, booking and
 * process-template ids from the decrypted query string. During callbacks it builds the filter
 * controls for the chosen facilities and returns their HTML as JSON. The template id read in
 * OnLoad forms the session key that activeReservation reads, so the filter methods rely on OnLoad
 * having run first. getFiltersForFacility loads a DataSet for facilityIdXml and binds it through
 * setFiltersForFacility, which calls setFilterVisibility before rendering each control into the
 * callback result.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Web.UI;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
	public class BaseRoomRequest : BasePage
	{
		#region vars
		/// <summary>
		/// Stays at -1 until OnLoad reads a ReservationId key; _bookingId follows the same pattern
		/// with BookingId.
		/// </summary>
		protected int		  _reservationId = -1;
		protected int		  _bookingId	 = -1;
		/// <summary>
		/// Defaults to 0; after OnLoad it picks the session key used by activeReservation, e.g. id
		/// 7 gives "Reservation7".
		/// </summary>
		protected int		  _templateId;
		private   NameValueCollection	_qs;
		private   Reservation	_activeReservation;
		#endregion

		#region public routines

		public BaseRoomRequest() { }

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			GetItemFromQueryString(ref _reservationId, "ReservationId", QS, false);
			GetItemFromQueryString(ref _bookingId,     "BookingId", QS, false);
			GetItemFromQueryString(ref _templateId,    "ProcessTemplateId", QS, false);
		}

		#endregion

		#region private/protected routines
		/// <summary>
		/// Decrypted query string, fetched on first use and cached in _qs, so the three reads in
		/// OnLoad share one collection.
		/// </summary>
		protected NameValueCollection QS {
			get {
				if (_qs == null) {
					_qs = Obbevo.Web.Core.Utilities.DecryptedQueryString;
				}
				return _qs;
			}
		}

		/// <summary>
		/// Reads a callback parameter as an int. Returns -1 when the key is absent or the value's
		/// text is empty; otherwise the value goes through GetInt.
		/// </summary>
		protected int gcbp(string key) {
			if(this._callbackParameters.ContainsKey(key))
				if(!string.IsNullOrEmpty(this._callbackParameters[key].ToString()))
					return Obbevo.Core.Utilities.GetInt(this._callbackParameters[key]);
				else
					return -1;
			else
				return -1;
		}

		/// <summary>
		/// Throws outside a callback. A FacilityIdList such as "3,5" is passed whole to
		/// BuildFacilityXmlFromString. When the key is missing (treated as "-1"), or its first
		/// entry is -1 or empty, one id is chosen instead: FacilityId if positive, else AreaId if
		/// positive, else -1. For example, FacilityId 0 and AreaId 12 give "12".
		/// </summary>
		protected string facilityIdXml {
			get {
				if(!this.Page.IsCallback)
					throw new Exception("only available during callback");

				string options = this._callbackParameters.ContainsKey("FacilityIdList") ? this._callbackParameters["FacilityIdList"].ToString() : "-1";
				string[] list = options.Split(',');
				
				//get the value we expect
				if(list[0] == "-1" || list[0] == "") {
					string found = string.Empty;
					int areaId = this.gcbp("AreaId");
					int facilityId = this.gcbp("FacilityId");

					if(facilityId > 0) {
						found = facilityId.ToString(CultureInfo.InvariantCulture);
					} else 	if (areaId > 0) {
						found = areaId.ToString(CultureInfo.InvariantCulture);
					}

					if(String.IsNullOrEmpty(found))
						found = "-1";

					return WebUtilities.BuildFacilityXmlFromString(found);
				} else {
					return WebUtilities.BuildFacilityXmlFromString(options);
				}
			}
		}

		/// <summary>
		/// Read lazily from session and kept in the field once found; returns null while the
		/// session holds nothing under that key. setFiltersForFacility reads RulesTemplate from it,
		/// so a reservation must be in session before filters are built.
		/// </summary>
		protected Reservation activeReservation {
			get {
				if ((_activeReservation == null) && (Session["Reservation" + _templateId.ToString()] != null) ) {
					 _activeReservation = ((Reservation)(Session["Reservation" + _templateId.ToString()]));
				}
				return _activeReservation;
			}
		}

		/// <summary>
		/// Must run during a callback, because facilityIdXml throws otherwise; the JSON built here
		/// becomes _callbackResult.
		/// </summary>
		protected void getFiltersForFacility(DropDownWithLabel floors, DropDownWithLabel roomTypes, Obbevo.Web.Controls.ObbevoCheckBoxList features, DropDownWithLabel setupType, DropDownWithLabel areas, System.Web.UI.WebControls.Label featureLabel) {
			System.Data.DataSet ds = Obbevo.Ems.Web.Sites.VirtualEms.Facilities.FacilitiesDatabase.GetFiltersForFacility(this.facilityIdXml, _templateId);
			StringBuilder sb = JsonSB;
			setFiltersForFacility(ds, sb, floors, roomTypes, features, setupType, areas, featureLabel);
			_callbackResult = CloseJsonSB(sb);
		}

		/// <summary>
		/// Tables are looked up by name, and each control is bound before visibility is applied and
		/// before BuildJsonPair renders it. areas is only passed on to setFilterVisibility; it is
		/// neither bound nor rendered here.
		/// </summary>
		protected void setFiltersForFacility(System.Data.DataSet ds, StringBuilder sb, DropDownWithLabel floors, DropDownWithLabel roomTypes, Obbevo.Web.Controls.ObbevoCheckBoxList features, DropDownWithLabel setupType, DropDownWithLabel areas, System.Web.UI.WebControls.Label featureLabel) {
			floors.DataSource = ds.Tables["Floors"];
			floors.DataBind();

			roomTypes.DataSource = ds.Tables["RoomTypes"];
			roomTypes.DataBind();

			features.DataSource = ds.Tables["Features"];
			features.DataValueField = "FeatureId";
			features.DataTextField = "FeatureName";
			features.DataBind();

			setupType.DataSource = ds.Tables["SetupTypes"];
			setupType.DataBind();

			// Runs after binding, because the ShowAndValidate branch edits an item that exists
			// only once setupType is bound.
			setFilterVisibility(this.activeReservation.RulesTemplate, floors, roomTypes, features, setupType, areas, featureLabel);

			this.BuildJsonPair("floorsHtml",     floors,     sb);
			this.BuildJsonPair("roomTypesHtml",  roomTypes,  sb);
			this.BuildJsonPair("featuresHtml",   features,   sb);
			this.BuildJsonPair("setupTypesHtml", setupType,  sb);
		}

		/// <summary>
		/// Virtual so derived pages can change which filters show. Each flag comes from the
		/// template parameter, with the EmsParameters value as the default; areas depend only on
		/// the Areas license key.
		/// </summary>
		protected virtual void setFilterVisibility(Obbevo.Ems.Web.Sites.VirtualEms.Security.MakeReservationProcessTemplate rulesTemplate, DropDownWithLabel floors, DropDownWithLabel roomTypes, Obbevo.Web.Controls.ObbevoCheckBoxList features, DropDownWithLabel setupType, DropDownWithLabel areas, System.Web.UI.WebControls.Label featureLabel) {
			areas.Visible = ((Obbevo.License.BaseLicense)(this.License)).LicensedKeys.Contains(
				Obbevo.License.BaseLicense.LicenseKey.Areas);
			roomTypes.Visible = rulesTemplate.GetParameter("VEMS_Reservations_ShowRoomType", Obbevo.Ems.Configuration.EmsParameters.ReservationsShowRoomTypeFilter);
			floors.Visible = rulesTemplate.GetParameter("VEMS_Reservations_ShowFloorList", Obbevo.Ems.Configuration.EmsParameters.ReservationsShowFloorFilter);
			// Features and their label share one flag and are hidden for video-conference
			// templates whatever the parameter says.
			features.Visible = featureLabel.Visible = rulesTemplate.GetParameter("VEMS_Reservations_ShowFeatureList", Obbevo.Ems.Configuration.EmsParameters.ReservationsShowFeatureFilter) && !rulesTemplate.IsVideoConference;
			// The stored rule is an int cast to the enum; a value outside the three cases below
			// leaves setupType's visibility unchanged.
			Obbevo.Ems.Configuration.SetupTypeValidationRules setupRule = (Obbevo.Ems.Configuration.SetupTypeValidationRules)rulesTemplate.GetParameter("VEMS_Reservations_SetupValidationRule", (int)Obbevo.Ems.Configuration.EmsParameters.ReservationsSetupTypeValidationRule);
			switch (setupRule){
				case Obbevo.Ems.Configuration.SetupTypeValidationRules.None:
				case Obbevo.Ems.Configuration.SetupTypeValidationRules.ValidateButDoNotShow:
					setupType.Visible = false;
					break;
				case Obbevo.Ems.Configuration.SetupTypeValidationRules.ShowAndValidate: {
						//setup type is required and the first value must be changed to nothing
						setupType.IsRequired = true;
						// Blanks the text of the item with value 0, so the required list opens on
						// an empty choice; skipped when no such item was bound.
						var firstSetup = setupType.Items.FindByValue("0");
						if (firstSetup != null) {
							firstSetup.Text = string.Empty;
						}
					}
					break;
			}
		}

		#endregion
	}
}
