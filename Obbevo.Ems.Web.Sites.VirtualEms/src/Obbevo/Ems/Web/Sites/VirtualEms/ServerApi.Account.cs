namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Linq;
    using System.Web.Services;
    using System.Web.UI;
    using Newtonsoft.Json;
    using Obbevo.Core;
    using Obbevo.Ems.Configuration;
    using Obbevo.Ems.UserDefinedFields;
    using Obbevo.Ems.Web.Sites.VirtualEms.Constants;
    using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
    using Obbevo.Ems.Web.Sites.VirtualEms.Models;
    using Obbevo.Ems.Web.Sites.VirtualEms.Security;
    using Obbevo.Security;
    using Resources;

    /// <summary>
    /// The web methods of the account page (AccountManagement.aspx), for the session's user: saving the account (a
    /// guest's save makes one), the delegates, the template defaults of personalization and the favourite rooms.
    /// Each answers JSON.
    /// </summary>
    public partial class ServerApi
    {
        /// <summary>
        /// Sends the account e-mail a sign-in message's link names (vems.sendEmail: the activation mail again, from the
        /// encrypted hash the page made).
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void SendAccountEmail(string emailHash)
        {
            SendEmail(emailHash);
        }

        /// <summary>
        /// Saves the account tab. A guest answers the page's captcha (its posted name and answer); the password must
        /// match its confirmation, and a new account under standard sign-in needs one. A new account goes on to the
        /// confirmation page, which mails it; an edit answers its new change counter.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string SaveAccount(UserInfoModel user, string captchaName, string captchaAnswer)
        {
            VirtualIdentity webUser = BasePage.GetIdentityForStaticContext();
            bool isCreate = webUser.UserId <= 0 || webUser.LoginResult == LoginResult.NoWebUserDatabaseRecord;
            if (BasePage.IsCaptchaVisible(webUser.UserId) && !captchaSolved(captchaName, captchaAnswer))
                return accountAnswer(Messages.EnterValidCode, null, user.ChangeCounter);
            if (string.IsNullOrEmpty(user.EmailAddress))
                return accountAnswer(Messages.EmailRequired, null, user.ChangeCounter);
            if ((user.Password ?? string.Empty) != (user.ConfirmPassword ?? string.Empty))
                return accountAnswer(Messages.PasswordsDoNotMatch, null, user.ChangeCounter);
            if (isCreate && webUser.Authentication == AuthenticationMethod.Standard && string.IsNullOrEmpty(user.Password))
                return accountAnswer(Messages.PleaseTypeAStrongPassword, null, user.ChangeCounter);

            var answers = new UserDefinedFieldsCollection();
            answers.AddRange(user.UserDefinedFields ?? new List<UserDefinedField>());
            SecurityDatabase.AccountManagementSaveResult result = SecurityDatabase.SaveAccountManagementPage(user.EmailAddress, user.UserName, user.Phone,
                user.Fax, user.TimeZoneId, webUser.Authentication == AuthenticationMethod.Standard ? user.Password : null, user.Note, answers.ToXml(),
                user.ChangeCounter, user.EmailOptOut, webUser.UserId, webUser.AuditName);
            switch (result.ResultCode)
            {
                case -1:
                    return accountAnswer(isCreate ? Messages.AccountManagementUserAlreadyExists : Messages.AccountManagementUpdateFailedDuplicateEmail, null, user.ChangeCounter);
                case -2:
                    return accountAnswer(Messages.AccountManagementUpdateFailedSteppedOn, null, user.ChangeCounter);
            }
            if (isCreate)
            {
                string confirmType = EmsParameters.DefaultWebUserSecurityState == SecurityState.Active ? ConfirmationTypes.CreateAccount : ConfirmationTypes.RequestAccount;
                return accountAnswer(null, BasePage.GenerateConfirmationUrl(confirmType, user.EmailAddress, result.ResultCode.ToString()), 0);
            }
            webUser.EmailAddress = user.EmailAddress;
            webUser.Name = user.UserName;
            webUser.Phone = user.Phone;
            webUser.Fax = user.Fax;
            webUser.EmailOptOut = user.EmailOptOut;
            return accountAnswer(Messages.AccountManagementActionSuccessful, null, user.ChangeCounter + 1);
        }

        /// <summary>
        /// Users the signed-in user may make delegates, by name or e-mail address.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string SearchForDelegates(string searchFor)
        {
            VirtualIdentity webUser = delegatingUser();
            return JsonConvert.SerializeObject(webUser == null ? new List<DelegateModel>() : map<DelegateModel>(SecurityDatabase.SearchForDelegates(searchFor, webUser.UserId)));
        }

        /// <summary>
        /// Adds ("Add") or removes ("Remove") a delegate of the signed-in user; answers the delegates then.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string AddRemoveDelegate(string actionToTake, int delegateId)
        {
            VirtualIdentity webUser = delegatingUser();
            if (webUser == null)
                return JsonConvert.SerializeObject(new List<DelegateModel>());
            SecurityDatabase.AddRemoveWebUserDelegate(actionToTake, delegateId, webUser.UserId);
            return JsonConvert.SerializeObject(map<DelegateModel>(SecurityDatabase.GetUserDelegates(webUser.UserId)));
        }

        /// <summary>
        /// A process template's defaults, the user's options for it and the lists to choose them from.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetTemplateDefaults(int templateId)
        {
            VirtualIdentity webUser = BasePage.GetIdentityForStaticContext();
            DataSet ds = SecurityDatabase.GetUserPersonalizationTemplate(templateId, webUser.UserId);
            var set = new TemplateDefaultSet
            {
                TemplateId = templateId,
                WebUserId = webUser.UserId,
                LocationOptions = pairs(ds.Tables["Facilities"]),
                TimeZoneOptions = pairs(ds.Tables["Timezones"]),
                FloorOptions = pairs(ds.Tables["Floors"]),
                RoomTypeOptions = pairs(ds.Tables["RoomTypes"]),
                SetupTypeOptions = pairs(ds.Tables["SetupTypes"]),
                EventTypeOptions = pairs(ds.Tables["EventTypes"]),
                UserOptions = pairs(ds.Tables["UserOptions"]).ToDictionary(p => p.Key, p => p.Value),
                TemplateOptions = pairs(ds.Tables["Parameters"]).ToDictionary(p => p.Key, p => p.Value),
                LocationTimezones = ds.Tables["Facilities"].AsEnumerable().Select(r => new KeyValuePair<int, int>(r["BuildingId"].GetInt(), r["TimeZoneId"].GetInt())).ToList()
            };
            foreach (DataRow template in ds.Tables["Template"].Rows)
            {
                set.TemplateName = template["MenuText"].ToString();
                foreach (DataColumn column in ds.Tables["Template"].Columns)
                    set.TemplateDefaults[column.ColumnName] = template[column].ToString();
            }
            return JsonConvert.SerializeObject(set);
        }

        /// <summary>
        /// Saves the user's options for a process template (UserOptionsHelper).
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string SaveTemplateDefaults(int templateId, Dictionary<string, string> userOptions)
        {
            UserOptionsHelper.SetUserOptionsFromDictionary(userOptions, templateId, BasePage.GetIdentityForStaticContext().UserId);
            return JsonConvert.SerializeObject(Messages.TemplateDefaultsSaved);
        }

        /// <summary>
        /// The user's favourite rooms: the first view and the rooms in it (ViewId 0 while the user has none).
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetFavoriteRooms()
        {
            VirtualIdentity webUser = BasePage.GetIdentityForStaticContext();
            DataSet ds = SecurityDatabase.GetUserPersonalizationLoadData(-1, webUser.UserId, webUser.Templates.ToXml());
            int viewId = ds.Tables["Favorites"].Rows.Count > 0 ? ds.Tables["Favorites"].Rows[0]["Id"].GetInt() : 0;
            return favoriteRooms(viewId, ds.Tables["FavoriteLocations"].Select("ViewId = " + viewId).Select(r => new RoomModel
            {
                Id = r["Id"].GetInt(), Code = r["Code"].ToString(), Description = r["Description"].ToString(), BuildingId = r["BuildingId"].GetInt()
            }).ToList());
        }

        /// <summary>
        /// The rooms of a location that are not yet favourites.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string SearchFavoriteRooms(int viewId, int buildingId)
        {
            return JsonConvert.SerializeObject(map<RoomModel>(SecurityDatabase.UserPersonalizationGetRoomsForFilter(viewId, buildingId, -1, -1,
                BasePage.GetIdentityForStaticContext().UserId).Tables["Rooms"]));
        }

        /// <summary>
        /// Adds a favourite room, first making the user's view (named My Favorite Rooms) when there is none.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string AddFavoriteRoom(int viewId, int roomId)
        {
            VirtualIdentity webUser = BasePage.GetIdentityForStaticContext();
            if (viewId <= 0)
                viewId = SecurityDatabase.UserPersonalizationSaveView(0, ScreenText.MyFavoriteRooms, webUser.UserId, webUser.AuditName).Tables["ViewId"].Rows[0][0].GetInt();
            return favoriteRooms(viewId, map<RoomModel>(SecurityDatabase.UserPersonalizationAddRoomToView(viewId, roomId, webUser.UserId).Tables["RoomsInView"]));
        }

        [WebMethod(EnableSession = true)]
        public string RemoveFavoriteRoom(int viewId, int roomId)
        {
            return favoriteRooms(viewId, map<RoomModel>(SecurityDatabase.UserPersonalizationRemoveRoomFromView(viewId, roomId,
                BasePage.GetIdentityForStaticContext().UserId).Tables["RoomsInView"]));
        }

        private static string accountAnswer(string message, string redirectUrl, int changeCounter)
        {
            return JsonConvert.SerializeObject(new { Message = message, RedirectUrl = redirectUrl, ChangeCounter = changeCounter });
        }

        /// <summary>
        /// Whether the answer is the one the page's captcha control (posted under its name) expects.
        /// </summary>
        private static bool captchaSolved(string captchaName, string captchaAnswer)
        {
            var captcha = new DevExpress.Web.ASPxCaptcha { ID = captchaName };
            ((IPostBackDataHandler)captcha).LoadPostData(captchaName, new NameValueCollection { { captchaName, captchaAnswer } });
            return captcha.IsValid;
        }

        /// <summary>
        /// The signed-in user when the account page offers them the delegates tab (role delegation), else null.
        /// </summary>
        private static VirtualIdentity delegatingUser()
        {
            VirtualIdentity webUser = BasePage.GetIdentityForStaticContext();
            return webUser.UserId > 0 && new ObbevoPrincipal(webUser).IsInRole(VemsRoles.delegation) ? webUser : null;
        }

        private static string favoriteRooms(int viewId, List<RoomModel> rooms)
        {
            return JsonConvert.SerializeObject(new { ViewId = viewId, Rooms = rooms });
        }

        /// <summary>
        /// A list's rows as pairs of its first two columns (value, text).
        /// </summary>
        private static List<KeyValuePair<string, string>> pairs(DataTable table)
        {
            return table.AsEnumerable().Select(r => new KeyValuePair<string, string>(r[0].ToString(), r[1].ToString())).ToList();
        }
    }
}
