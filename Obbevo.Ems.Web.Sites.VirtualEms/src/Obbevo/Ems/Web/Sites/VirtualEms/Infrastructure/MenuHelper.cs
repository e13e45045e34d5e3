/*
 * Builds the navigation menu and the list of request-template shortcuts a web user may see, as
 * lists of Models.MenuItem. Both public methods sort the identity's database menu by Sequence then
 * Text. They filter each item through MenuItemCollection.ShowMenuItem and the private showMenu
 * rules, then convert the items that pass, using getMenuItemText for captions and buildMenuLink
 * for URLs. BuildMenu walks the top-level items and recurses through buildChildMenus for their
 * descendants. showMenu calls BuildTemplateItems to decide on the quick-request item, and
 * buildMenuLink reuses one SecureQueryString field, so calls on one instance share that query
 * string state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using Obbevo.Ems.Web.Sites.VirtualEms.Constants;
using Obbevo.Web.Core;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Ems.Web.Sites.VirtualEms.Security.Interfaces;
using Obbevo.Core;
using Obbevo.Security;
using Obbevo.Web.Text;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Infrastructure
{
    public class MenuHelper
    {
        private readonly IVirtualIdentity _virtualIdentity;
        /// <summary>
        /// Shared by every buildMenuLink call for a template item; it is cleared before each use so
        /// one template's ProcessTemplateId never carries into the next link.
        /// </summary>
        private readonly SecureQueryString _qs = new SecureQueryString();
        private readonly ObbevoPrincipal _currentUser;

        public MenuHelper(IVirtualIdentity virtualIdentity, ObbevoPrincipal currentUser)
        {
            _virtualIdentity = virtualIdentity;
            _currentUser = currentUser;
        }

        /// <summary>
        /// Retrieves the collection of menu items the web user has authorization to see
        /// </summary>
        public List<Models.MenuItem> BuildMenu()
        {
            // Without an identity or a principal there is nothing to authorize against, so the
            // result is empty, without even the Home item.
            if (_virtualIdentity == null || _currentUser == null)
            {
                return new List<Models.MenuItem>();
            }

            List<Models.MenuItem> menus = new List<Models.MenuItem>();

            // Home is always first and is not read from the database; it gets int.MaxValue as its
            // Id instead of an id parsed from a MenuId.
            Models.MenuItem mnuHome = new Models.MenuItem(Resources.ScreenText.Home, "Default.aspx") { IconClass = "fa fa-home", Id = int.MaxValue, IsMainMenuItem = true, IsMobile = true, IsWebApp = true };
            menus.Add(mnuHome);

            //Break out if user not initialized
            if (_virtualIdentity == null)
            {
                return menus;
            }

            //Retrieve all the menu items from the database
            var allMenus = _virtualIdentity.Menu;

            //Sort by Sequence/Text from db
            GenericComparer<MenuItem> menuSorter = new GenericComparer<MenuItem>(new System.Collections.ObjectModel.Collection<Core.PropertySorter> { new Core.PropertySorter("Sequence", System.ComponentModel.ListSortDirection.Ascending),
                                                                                new Core.PropertySorter("Text", System.ComponentModel.ListSortDirection.Ascending) });
            // Sorts the collection returned by Menu, ordering by Sequence and breaking ties by
            // Text, before the top-level items are enumerated.
            allMenus.Sort(menuSorter);

            // The cast requires the identity to derive from BaseIdentity, or it throws
            // InvalidCastException. userId > 0 serves as the authenticated test throughout, while
            // -1 selects the anonymous request case in showMenu.
            var user = (BaseIdentity)_virtualIdentity;

            int userId = user.UserId;

            //Load in child menu items for user
            //dynamically build menu based on objects shown
            foreach (MenuItem m in allMenus.TopLevelMenus)
            {
                // An item must pass both the collection's permission check and the id-specific
                // rules in showMenu. showMenu can also rewrite m's Text and Link for the anonymous
                // request item, which is why it runs before the model is built.
                if (MenuItemCollection.ShowMenuItem(m.MenuId, _currentUser, userId > 0, m.AuthenticatedOnly) && showMenu(user.Authentication, userId, m))
                {
                    var childMenus = allMenus.GetChildMenus(m, _currentUser, userId > 0);

                   
                    // A top-level item with neither a link nor any child candidates is dropped
                    // here, before a model object is created.
                    if (!string.IsNullOrEmpty(m.Link) || childMenus.Count > 0)
                    {
                        // Id strips the prefix, so "mnu-10" becomes 10 and "mnu9" becomes 9. The
                        // target is _blank only when NewWindow is set, and Selectable is true only
                        // when the item has a link of its own.
                        var menu = new Models.MenuItem(getMenuItemText(m),
                            buildMenuLink(m),
                            m.NewWindow ? "_blank" : (string)null)
                        {
                            Id = m.MenuId.Contains('-') ? Convert.ToInt32(m.MenuId.Replace("mnu-", "")) : Convert.ToInt32(m.MenuId.Replace("mnu", "")),
                            Selectable = m.Link.Length > 0,
                            IconClass = m.IconClass,
                            IsMainMenuItem = m.IsMainMenuItem,
                            IsMobile = m.MobileDeviceEnabled,
                            IsWebApp = m.WebAppEnabled
                        };

                        //are there child menus for the current menu?
                        buildChildMenus(user.Authentication, userId, m, menu, allMenus);

                        // Checked again after the children are filtered: an item with no URL of
                        // its own whose children were all hidden by showMenu is left out.
                        if (!string.IsNullOrEmpty(menu.NavigateUrl) || menu.ChildMenus.Any())
                        {
                            menus.Add(menu);
                        }
                    }
                }
            }

            return menus;
        }

        /// <summary>
        /// Returns the menu items that point at request templates (TemplateId &gt; 0), each passing
        /// the same permission checks and needing a non-empty link. Ids come from MenuId with "tpl"
        /// removed, so "tpl5" becomes 5. No Home item is added.
        /// </summary>
        public List<Models.MenuItem> BuildTemplateItems()
        {
            List<Models.MenuItem> menus = new List<Models.MenuItem>();

            //Break out if user not initialized
            if (_virtualIdentity == null)
            {
                return menus;
            }

            //Retrieve all the menu items from the database
            var allMenus = _virtualIdentity.Menu;

            //Sort by Sequence/Text from db
            GenericComparer<MenuItem> menuSorter = new GenericComparer<MenuItem>(new System.Collections.ObjectModel.Collection<Core.PropertySorter> { new Core.PropertySorter("Sequence", System.ComponentModel.ListSortDirection.Ascending),
                                                                                new Core.PropertySorter("Text", System.ComponentModel.ListSortDirection.Ascending) });
            allMenus.Sort(menuSorter);

            var user = (BaseIdentity)_virtualIdentity;

            int userId = user.UserId;

            //Load in child menu items for user
            //dynamically build menu based on objects shown
            foreach (MenuItem m in allMenus.Where(menu => menu.TemplateId > 0))
            {
                //are there child menus for the current menu?
                if (MenuItemCollection.ShowMenuItem(m.MenuId, _currentUser, userId > 0, m.AuthenticatedOnly)
                    && showMenu(user.Authentication, userId, m)
                    && !string.IsNullOrEmpty(m.Link))
                {
                    var menu = new Models.MenuItem(getMenuItemText(m),
                        buildMenuLink(m),
                        m.NewWindow ? "_blank" : (string)null)
                    {
                        Id = Convert.ToInt32(m.MenuId.Replace("tpl", "")),
                        Selectable = m.Link.Length > 0,
                        IsMobile = m.MobileDeviceEnabled,
                        IsWebApp = m.WebAppEnabled
                    };
                    if (!string.IsNullOrEmpty(menu.NavigateUrl))
                    {
                        menus.Add(menu);
                    }
                }
            }

            return menus;
        }

        /// <summary>
        /// Looks up the caption stored in the EMS web text database under "MenuItem", using the
        /// number after the three-character prefix ("tpl5" gives 5). The parent type is WebMenu
        /// when TemplateId is 0 and WebTemplate otherwise. A new text collection is built on every
        /// call, and when the stored text is empty the item's own Text is used.
        /// </summary>
        private string getMenuItemText(MenuItem item)
        {
            WebTextCollection webTexts = new WebTextCollection();
            webTexts.DatabaseObject = new Obbevo.Ems.WebText.EmsTextDatabase();
            webTexts.AllowEmpty = true;
            int menuId = Core.Utilities.GetInt(item.MenuId.Substring(3));
            Obbevo.Web.Text.WebText mi = webTexts.GetByLookupKey("MenuItem", menuId, item.TemplateId == 0 ? ParentTypes.WebMenu : ParentTypes.WebTemplate, 0);
            if (!string.IsNullOrEmpty(mi.Text))
            {
                return mi.Text;
            }
            return item.Text;
        }

        /// <summary>
        /// Applies id-specific visibility rules in order, returning at the first rule that decides;
        /// an item that passes every rule is shown. Order matters here: the anonymous mnu-37 case
        /// returns true before the AuthenticatedOnly and template-count checks, so it appears even
        /// when the item is marked authenticated-only.
        /// </summary>
        private bool showMenu(AuthenticationMethod authenticationMethod, int userId, MenuItem m)
        {
            //For obbevoHelp DEB authentication, hide logout button
            if (authenticationMethod == AuthenticationMethod.ObbevoHelpDeb || authenticationMethod == AuthenticationMethod.DebForEms)
            {
                if (string.CompareOrdinal(m.MenuId, "mnu-10") == 0) //logout
                {
                    return false;
                }
            }
            
            //For unauthenticated user, show login
            if (string.CompareOrdinal(m.MenuId, "mnu-10") == 0 || string.CompareOrdinal(m.MenuId, "mnu-12") == 0 ) //10 logout, 12 profile
            {
                //Break out if they're authenticated
                if (userId > 0)
                {
                    // mnu-10 and mnu-12 are shown only when userId is zero or less.
                    return false;
                }
            }

            //Always show Create a Request Menu - handle unauthenticated...
            if (m.MenuId == "mnu-37" && userId == -1 && Obbevo.Ems.Configuration.EmsParameters.AllowUnauthenticatedRequest)
            {
                // Mutates the MenuItem itself by replacing its Text and Link with the
                // create-request caption and an encrypted link to ClassicRequestForm.aspx carrying
                // ProcessTemplateId -1. Later reads of this item see the rewritten values.
                m.Text = Resources.ScreenText.CreateARequest;
                SecureQueryString forwardToAnon = new SecureQueryString();
                forwardToAnon["ProcessTemplateId"] = "-1";
                m.Link = Obbevo.Web.Core.Utilities.BuildVirtualPath("ClassicRequestForm.aspx?" + forwardToAnon.EncryptedString);
                return true;
            }
            
            //For non authorized display only menu items, don't show
            if (m.AuthenticatedOnly && userId <= 0)
            {
                return false;
            }

            //Suppress the help menu if the flag is set
            if (string.CompareOrdinal(m.MenuId, "mnu-34") == 0 && !string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["suppressHelpMenu"]) && StringComparer.InvariantCultureIgnoreCase.Compare(System.Configuration.ConfigurationManager.AppSettings["suppressHelpMenu"], "true") == 0)
            {
                // Hidden only when suppressHelpMenu is set and equals "true", ignoring case; any
                // other value leaves the help item visible.
                return false;
            }

            //Suppress new request menu if no templates have been authorized
            if (string.CompareOrdinal(m.MenuId, "mnu-9") == 0 && _virtualIdentity.Templates.Count == 0)
            {
                // A Templates count of zero leaves the user no request template to start from.
                return false;
            }

            //Suppress my delegates menu if no delegation options are available
            if (string.CompareOrdinal(m.MenuId, "mnu-13") == 0 && _virtualIdentity.OriginalUserId > 0 && _virtualIdentity.OriginalUserId != userId)
            {
                // Reached when OriginalUserId is positive and differs from the current UserId.
                return false;
            }

            //Quick link request - suppress if no options
            if (string.CompareOrdinal(m.MenuId, "mnu-37") == 0 && BuildTemplateItems().Count == 0)
            {
                // Every check of mnu-37 rebuilds the whole template list, including its sort and a
                // text lookup per item.
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Recursively adds the visible descendants of m to menu.ChildMenus, depth first, from the
        /// same sorted collection. Unlike a top-level item, a child is added even when it has no
        /// link and no visible children. IsMainMenuItem, IsMobile and IsWebApp are taken from the
        /// parent item m, not from the child.
        /// </summary>
        private void buildChildMenus(AuthenticationMethod authenticationMethod, int userId, MenuItem m, Models.MenuItem menu, MenuItemCollection allMenus)
        {
            var childMenus = allMenus.GetChildMenus(m, _currentUser, userId > 0);
            if (!string.IsNullOrEmpty(m.Link) || childMenus.Count > 0 )
            {
                foreach (MenuItem cm in childMenus)
                {
                    if (showMenu(authenticationMethod, userId, cm))
                    {
                        Models.MenuItem cMenu = new Models.MenuItem(getMenuItemText(cm),
                            buildMenuLink(cm),
                            cm.NewWindow ? "_blank" : (string) null)
                        {
                            Id = Convert.ToInt32(cm.MenuId.Replace("mnu", string.Empty)),
                            Selectable = cm.Link.Length > 0,
                            IconClass = cm.IconClass,
                            IsMainMenuItem = m.IsMainMenuItem,
                            IsMobile = m.MobileDeviceEnabled,
                            IsWebApp = m.WebAppEnabled
                        };

                        // Id comes from MenuId with "mnu" removed; when that yields 0 and the
                        // child points at a template, the template id is used instead.
                        if (cm.TemplateId > 0 && cMenu.Id == 0)
                        {
                            cMenu.Id = cm.TemplateId;
                        }

                        buildChildMenus(authenticationMethod, userId, cm, cMenu, allMenus);

                        menu.ChildMenus.Add(cMenu);
                    }
                }
            }
        }

        /// <summary>
        /// Modifies the menu link for specific hard coded cases to build the URLs used by the front end
        /// </summary>
        private string buildMenuLink(MenuItem menu)
        {
            //Template, forward to request page
            if (menu.TemplateId != 0)
            {
                // The shared query string is cleared first so only ProcessTemplateId is encrypted.
                // For example, TemplateId 12 yields Link + "?" + the encrypted form of
                // ProcessTemplateId=12, written with the invariant culture.
                _qs.Clear();
                _qs["ProcessTemplateId"] = menu.TemplateId.ToString(System.Globalization.CultureInfo.InvariantCulture);
                return menu.Link + "?" + _qs.EncryptedString;
            }

            //Help is handled special
            if (string.CompareOrdinal(menu.MenuId, "mnu-34") == 0)
            {
                // The help link carries a hash only when suppressHelpMenu is explicitly "false",
                // ignoring case; when the setting is missing or holds any other value, the plain
                // link is returned.
                if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["suppressHelpMenu"]) && StringComparer.InvariantCultureIgnoreCase.Compare(System.Configuration.ConfigurationManager.AppSettings["suppressHelpMenu"], "false") == 0)
                {
                    SecureQueryString helpQs = new SecureQueryString(false, true);
                    string data = "<help-hash-secret>";
                    //M/d/yyyy, date in GMT
                    string helpHash = Obbevo.Security.PasswordHash.ComputeHash(data + DateTime.Today.ToUniversalTime().ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture), null);
                    helpQs.Clear();
                    helpQs["ObbevoComHelp44Vems"] = helpHash;
                    return menu.Link + "?" + helpQs.EncryptedString;
                }
                return menu.Link;
            }

            if (string.CompareOrdinal(menu.MenuId, "mnu-10") == 0) //logout
            {
                string link = menu.Link;
                // A non-empty loginOverrideUrl app setting replaces the logout link entirely, with
                // no query string added.
                if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["loginOverrideUrl"]))
                {
                    link = System.Configuration.ConfigurationManager.AppSettings["loginOverrideUrl"];
                }
                return link;
            }

            //Otherwise, return the link as is
            return menu.Link;
        }
    }
}
