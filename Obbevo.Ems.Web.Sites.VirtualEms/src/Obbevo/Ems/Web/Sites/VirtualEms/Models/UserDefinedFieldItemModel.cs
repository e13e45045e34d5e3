/*
 * One item a user-defined field can offer: its ID, the text shown for it and its UDFTypeId.
 */
#region

using System.Web.Mvc;
using Obbevo.Ems.UserDefinedFields;
using UserDefinedFieldItem = Obbevo.Ems.Web.Sites.VirtualEms.Models.UserDefinedFieldItemModel;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class UserDefinedFieldItemModel
    {
        public int ID { get; set; }
        public string ItemDescription { get; set; }
        public int UDFTypeId { get; set; }
    }
}
