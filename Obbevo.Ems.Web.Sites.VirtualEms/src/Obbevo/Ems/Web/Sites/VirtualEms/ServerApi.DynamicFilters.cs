namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Web.Services;
    using Newtonsoft.Json;
    using Obbevo.Core;
    using Obbevo.Ems.Web.Sites.VirtualEms.Models;
    using Obbevo.Ems.Web.Sites.VirtualEms.Personalization;

    /// <summary>
    /// The signed-in user's saved dynamic filters (EmsPersonalizationDb) for the browse pages' scripts:
    /// parentId is the page's DynamicFilterParents, filterValues the filter items as JSON.
    /// </summary>
    public partial class ServerApi
    {
        [WebMethod(EnableSession = true)]
        public string GetSavedFilters(int parentId)
        {
            return JsonConvert.SerializeObject(EmsPersonalizationDb.GetSavedFilters(BasePage.GetIdentityForStaticContext().UserId, parentId).AsEnumerable().Select(savedFilter));
        }

        /// <summary>
        /// The filter, or null when the user has none of that id.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetSavedFilter(int id)
        {
            return JsonConvert.SerializeObject(EmsPersonalizationDb.GetSavedFilter(BasePage.GetIdentityForStaticContext().UserId, id).AsEnumerable().Select(savedFilter).FirstOrDefault());
        }

        [WebMethod(EnableSession = true)]
        public bool AddDynamicFilter(string filterName, int parentId, string filterValues)
        {
            var user = BasePage.GetIdentityForStaticContext();
            return EmsPersonalizationDb.AddDynamicFilter(filterName, parentId, filterValues, user.UserId, user.NowForUser);
        }

        [WebMethod(EnableSession = true)]
        public bool UpdateFilter(int id, string filterName, string filterValues)
        {
            return EmsPersonalizationDb.UpdateFilter(filterName, id, filterValues, BasePage.GetIdentityForStaticContext().UserId);
        }

        [WebMethod(EnableSession = true)]
        public bool DeleteSavedFilter(int id)
        {
            return EmsPersonalizationDb.DeleteSavedFilter(BasePage.GetIdentityForStaticContext().UserId, id);
        }

        private static SavedFilter savedFilter(DataRow row)
        {
            return new SavedFilter(row["Id"].GetInt(), row["ParentId"].GetInt(), row["FilterName"].ToString(), Convert.ToString(column(row, "FilterValues")), row["SaveTime"].GetDate());
        }
    }
}
