/*
 * Describes a user-defined field's prompt, type, default, ordering and parent links, with its
 * items and nested child fields. In this file UserDefinedField is an alias for
 * UserDefinedFieldModel, so Children forms a tree of these models.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Obbevo.Ems.UserDefinedFields;
using UserDefinedField = Obbevo.Ems.Web.Sites.VirtualEms.Models.UserDefinedFieldModel;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class UserDefinedFieldModel
    {
        public int ID { get; set; }
        public string Prompt { get; set; }
        public int FieldType { get; set; }
        public string DefaultValue { get; set; }
        public bool Required { get; set; }
        public int Sequence { get; set; }
        public int CategoryID { get; set; }
        public int ParentTypeID { get; set; }
        public bool Multiline { get; set; }
        public bool AllowMultiSelect { get; set; }
        public int ParentUDFTypeID { get; set; }
        public int ParentUDFItemID { get; set; }
        /// <summary>
        /// No constructor sets Items or Children, so both are null until assigned.
        /// </summary>
        public IEnumerable<UserDefinedFieldItemModel> Items { get; set; }
        public IList<UserDefinedField> Children { get; set; }
    }
}
