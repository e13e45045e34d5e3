/*
 * Loads the parent's option lists through the base constructor, then swaps Filters for the saved
 * JSON. As a result, required defaults are discarded and saved values skip date normalization.
 */
using System;
using System.Collections.Generic;
using System.Web;

using Obbevo.Ems.Categories;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Facilities;
using Newtonsoft.Json;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class SavedFilter : DynamicFilterModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ParentId { get; set; }
        public string Parent { get; set; }
        public DateTime DateAdded { get; set; }

        public SavedFilter(int filterId, int parentId, string filterName, string filterListJson, DateTime dateAdded, int templateId = -1)
            : base((DynamicFilterParents)parentId, templateId)
        {
            Id = filterId;
            Name = filterName;
            ParentId = parentId;
            Parent = Enum.GetName(typeof(DynamicFilterParents), parentId);
            // A null JSON string gives an empty list. NullValueHandling.Ignore leaves a property
            // at its default when the JSON holds null, so a null filterType stays 0 instead of
            // failing.
            Filters = filterListJson == null ? new List<DynamicFilterItem>() : JsonConvert.DeserializeObject<List<DynamicFilterItem>>
                (filterListJson,
                    new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            DateAdded = dateAdded;
        }
    }
}
