/*
 * Turns menu rows into MenuItem objects and decides which of them a user sees. MenuItemCollection
 * loads one item per row and then filters the list in one of three ways: by a fixed parent id for
 * top-level entries, by the mobile flag, or by parent plus the static ShowMenuItem check for a
 * given user. The last two results are sorted by Sequence and then Text. ShowMenuItem maps certain
 * menu ids to role, authentication, template or two-factor tests and applies the item's
 * authenticated-only flag to every other id.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Security;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Security
{
	[Serializable]
	public class MenuItem : IComparable<MenuItem>
	{
		#region Fields
		private bool _mobileDeviceEnabled;
		private bool _webAppEnabled;
		private int _templateMode;
		private string _text;
		private readonly string _menuId;
		private readonly int _templateId;
		private readonly bool _newWindow;
		private readonly bool _authenticatedOnly;
		private readonly int _sequence;
		private readonly string _parentMenuId;
		private string _link;
		private string _iconClass;
		#endregion

		/// <summary>
		/// Every listed column except IconClass must exist in the row, because reading a missing
		/// column throws; IconClass stays null when its column is absent. Link is trimmed, so a
		/// whitespace-only link becomes empty and GetChildMenus treats it as having no link.
		/// </summary>
		public MenuItem(System.Data.DataRow menuDetails)
		{
			if (menuDetails == null)
			{
				throw new ArgumentException("menuDetails cannot be null", "menuDetails");
			}
			_text = menuDetails["MenuText"].ToString();
			_menuId = menuDetails["MenuId"].ToString();
			_parentMenuId = menuDetails["ParentId"].ToString();
			_newWindow = Utilities.GetBool(menuDetails["NewWindow"]);
			_link = menuDetails["Link"].ToString().Trim();
			_sequence = Utilities.GetInt(menuDetails["Sequence"]);
			_authenticatedOnly = Utilities.GetBool(menuDetails["AuthenticatedOnly"]);
			_templateId = Utilities.GetInt(menuDetails["TemplateId"]);
			_templateMode = Utilities.GetInt(menuDetails["TemplateMode"]);
			_mobileDeviceEnabled = Utilities.GetBool(menuDetails["MobileDeviceEnabled"]);
			_webAppEnabled = Utilities.GetBool(menuDetails["WebApp"]);
			if (menuDetails.Table.Columns.Contains("IconClass"))
			{
				_iconClass = menuDetails["IconClass"].ToString();
			}
		}

		#region Properties

		public bool MobileDeviceEnabled 
		{ 
			get { return _mobileDeviceEnabled; }
		}

		public bool WebAppEnabled
		{
			get { return _webAppEnabled; }
		}

		public int TemplateMode
		{
			get { return _templateMode; }
		}

		public string Text
		{
			get
			{
				return _text;
			}
			set { _text = value; }
		}

		public string MenuId
		{
			get { return _menuId; }
		}

		public int TemplateId
		{
			get { return _templateId; }
		}

		public bool NewWindow
		{
			get { return _newWindow; }
		}

		public bool AuthenticatedOnly
		{
			get { return _authenticatedOnly; }
		}

		public int Sequence
		{
			get { return _sequence; }
		}

		public string ParentMenuId
		{
			get { return _parentMenuId; }
		}

		public string Link
		{
			get { return _link; }
			set { _link = value; }
		}

		public string IconClass
		{
			get { return _iconClass; }
		}

		/// <summary>
		/// Returns false for the listed ids and true for every other id.
		/// </summary>
		public bool IsMainMenuItem
		{
			get
			{
				if (
					string.CompareOrdinal(_menuId, "mnu-10") == 0 ||
					string.CompareOrdinal(_menuId, "mnu-11") == 0 ||
					string.CompareOrdinal(_menuId, "mnu-10") == 0 ||
					string.CompareOrdinal(_menuId, "mnu-33") == 0 ||
					string.CompareOrdinal(_menuId, "mnu-12") == 0 ||
					string.CompareOrdinal(_menuId, "mnu-3") == 0 ||
					string.CompareOrdinal(_menuId, "mnu-2") == 0 ||
					string.CompareOrdinal(_menuId, "mnu-14") == 0 ||
					string.CompareOrdinal(_menuId, "mnu-30") == 0 ||
					string.CompareOrdinal(_menuId, "mnu-20") == 0||
					string.CompareOrdinal(_menuId,"mnu-48")==0)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Orders by Sequence alone, so items with equal sequences compare as equal; a null
		/// argument throws instead of sorting first.
		/// </summary>
		public int CompareTo(MenuItem other)
		{
			if(other == null)
			{
				throw new ArgumentNullException("other", "Other can't be null");
			}

			return Sequence.CompareTo(other.Sequence);
			
		}


		#endregion
	}

	[Serializable]
	public class MenuItemCollection : System.Collections.Generic.List<MenuItem>

    {
		#region Methods
		/// <summary>
		/// Appends to any items already present, so calling it twice duplicates the entries.
		/// </summary>
		public void LoadCollectionFromTable(System.Data.DataTable menuItems)
		{
			if (menuItems == null)
			{
				throw new ArgumentNullException("menuItems", "Parameter cannot be null");
			}
			foreach (System.Data.DataRow menuDetails in menuItems.Rows)
			{
				Add(new MenuItem(menuDetails));
			}

			
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns items whose parent id is exactly "mnu0", in list order and unsorted; the ordinal
		/// comparison is case-sensitive.
		/// </summary>
		public MenuItemCollection TopLevelMenus
		{
			get
			{
				MenuItemCollection coll = new MenuItemCollection();

				foreach (MenuItem mnu in this)
				{
					if (string.CompareOrdinal("mnu0", mnu.ParentMenuId) == 0)
					{
						coll.Add(mnu);
					}
				}

				return coll;
			}
		}

		/// <summary>
		/// Linear scan that is true if any item names this menu as its parent.
		/// </summary>
		private bool hasChildMenus(MenuItem menu)
		{
			foreach (MenuItem myMenu in this)
			{
				if (string.CompareOrdinal(menu.MenuId, myMenu.ParentMenuId) == 0)
				{
					return true;
				}
			}

			return false;
		}

		public MenuItemCollection MobileTemplateMenus
		{ 
			get
			{
				MenuItemCollection mobileMenuItems = new MenuItemCollection();

				foreach (MenuItem menuItem in this)
				{
					if(menuItem.MobileDeviceEnabled)
					{
						mobileMenuItems.Add(menuItem);
					}
				}

				var comparer = new GenericComparer<MenuItem>(new Collection<PropertySorter>
				{
					new PropertySorter("Sequence", ListSortDirection.Ascending),
					new PropertySorter("Text", ListSortDirection.Ascending)
				});

				mobileMenuItems.Sort(comparer);

				return mobileMenuItems;
			}
		}

		/// <summary>
		/// Only items with TemplateId 0 are considered. A child needs a non-empty link or children
		/// of its own, so empty grouping entries are dropped, and it must then pass ShowMenuItem.
		/// The result is a new collection sorted by Sequence and then Text.
		/// </summary>
		public MenuItemCollection GetChildMenus(MenuItem menu, ObbevoPrincipal currentUser, bool isAuthenticated)
		{

			VirtualIdentity id = currentUser.Identity as VirtualIdentity;

			MenuItemCollection coll = new MenuItemCollection();
			foreach (MenuItem mnu in from m in this
			                         where m.TemplateId == 0
			                         select m)
			{
				if (0 == string.CompareOrdinal(menu.MenuId, mnu.ParentMenuId)
				    && ((!(string.IsNullOrEmpty(mnu.Link))) || (hasChildMenus(mnu))))
				{
					if (ShowMenuItem(mnu.MenuId, currentUser, isAuthenticated, mnu.AuthenticatedOnly))
					{
						coll.Add(mnu);
					}
				}
			}

			var comparer = new GenericComparer<MenuItem>(new Collection<PropertySorter>
				{
					new PropertySorter("Sequence", ListSortDirection.Ascending),
					new PropertySorter("Text", ListSortDirection.Ascending)
				});

			coll.Sort(comparer);

			return coll;
		}

		/// <summary>
		/// Role-gated ids return false when the role is missing and do not fall back to the
		/// authenticated-only rule of the default case. Ids not listed use only that rule: the item
		/// is shown unless it is authenticated-only and the user is not authenticated.
		/// </summary>
		public static bool ShowMenuItem(string menuId, ObbevoPrincipal currentUser, bool isAuthenticated, bool menuAuthenticatedOnly)
		{

			VirtualIdentity id = currentUser.Identity as VirtualIdentity;

			#region Switch
			switch (menuId)
			{
				case "mnu-5":
					if(currentUser.IsInRole(VemsRoles.eventbrowser))
					{
						return true;
					}
					break;
				case "mnu-21": //bulletin board
					return false;
				case "mnu-23":
					if (currentUser.IsInRole(VemsRoles.spacebrowser))
					{
						return true;
					}
					break;
				case "mnu-10":
					if (currentUser.IsInRole(VemsRoles.login))
					{
						return true;
					}
					break;
				case "mnu-12":
					if (currentUser.IsInRole(VemsRoles.createaccount))
					{
						return true;
					}
					break;
				case "mnu-13":
					if (isAuthenticated)
					{
						return true;
					}
					break;
				case "mnu-22": //reports
					if (currentUser.IsInRole(VemsRoles.locategroup))
					{
						return true;
					}
					break;
				case "mnu-32":
					if (currentUser.IsInRole(VemsRoles.allowcheckin))
					{
						return true;
					}
					break;
				case "mnu-15":
				case "mnu-20":
				case "mnu-30":
					if (currentUser.IsInRole(VemsRoles.admin))
					{
						return true;
					}
					break;
				case "mnu-31":
					// Shown if any of the identity's templates allows personalization; an empty
					// template list hides it.
					foreach (WebTemplate template in id.Templates)
					{
						if (template.AllowPersonalization)
						{
							return true;
						}
					}
					break;
				case "mnu-9":
					foreach (WebTemplate webTemplate in id.Templates)
					{
						if (webTemplate.Id > 0 || webTemplate.Id == -2 || webTemplate.Id == -3)
						{
							return true;
						}
					}
					break;
				// Shown to anonymous users when unauthenticated requests are allowed; otherwise it
				// follows the default rule.
				case "mnu-37":
					if (!isAuthenticated && EmsParameters.AllowUnauthenticatedRequest)
					{
						return true;
					}
					if((!menuAuthenticatedOnly || (menuAuthenticatedOnly && isAuthenticated)))
					{
						return true;
					}
					break;
				// Shown only when mobile requires two-factor and the identity's TwoFactorState is
				// set and equal to 0; in every other case it is hidden.
				case "mnu-49":
					if (EmsParameters.MobileRequiresTwoFactor)
					{
						if (id.TwoFactorState != null)
						{
							return (id.TwoFactorState == 0);
						}
					}
					return false;
				default:
					if ((!menuAuthenticatedOnly || (menuAuthenticatedOnly && isAuthenticated)))
					{
						return true;
					}
					break;
			}
			#endregion

			return false;
		}

        

	}

    #endregion

}
