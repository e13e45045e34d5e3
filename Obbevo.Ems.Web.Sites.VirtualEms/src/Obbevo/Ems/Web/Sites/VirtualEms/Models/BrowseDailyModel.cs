/*
 * Builds and reads a set of named filter values for browse-style searches. The parameterized
 * constructor deserializes filter options from the JSON string ServerApi.GetFilterOptions returns,
 * normalizes date and time values, splits the options by their required flag and seeds Filters
 * with copies of the required ones only. GetValue then turns a stored string into a typed, boxed
 * value for each filter name. SetValue overwrites an existing string, and BuildXMLString passes
 * the integer-list filters to XMLHelpers to build an XML id filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Globalization;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Ems.Categories;
using Obbevo.Web;
using Obbevo.Ems.Security;
using Newtonsoft.Json;
using AutoMapper;



namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class DynamicFilterModel
    {
        /// <summary>
        /// Holds the current values. Entries are matched by filterName against the
        /// DynamicFilterNames member's ToString, and when names repeat, only the first match is
        /// read or written.
        /// </summary>
        public IList<DynamicFilterItem> Filters { get; set; }
        public IList<DynamicFilterOption> RequiredFilters { get; set; }
        public IList<DynamicFilterOption> OptionalFilters { get; set; }
        public DynamicFilterModel()
        {
            Filters = new List<DynamicFilterItem>();
            RequiredFilters = new List<DynamicFilterOption>();
            OptionalFilters = new List<DynamicFilterOption>();
        }
        public DynamicFilterModel(DynamicFilterParents parent, int templateId = -1)
        {
            var filterOptions = JsonConvert.DeserializeObject<List<DynamicFilterOption>>(ServerApi.GetFilterOptions((int)parent, templateId));
            foreach(var filter in filterOptions)
            {
                // Normalizing happens here, before the split and copy below, so both the option
                // lists and the seeded Filters carry the rewritten date and time strings.
                filter.value = BuildSafeFilterValue(filter.filterType, filter.value);
            }
            RequiredFilters = filterOptions.Where((filter) => { return filter.required; }).ToList();
            OptionalFilters = filterOptions.Where((filter) => { return !filter.required; }).ToList();
            // Only required options become initial filter items. Optional ones stay in
            // OptionalFilters, and GetValue cannot read them until something adds them to Filters.
            Filters = RequiredFilters.Select((filter) => {
                return new DynamicFilterItem() {
                    filterName = filter.filterName,
                    value = filter.value,
                    displayValue = filter.displayValue,
                    filterType = filter.filterType
                };
            }).ToList();

        }
        /// <summary>
        /// Rewrites date and time values in a culture-independent 24-hour form, so 2:30 PM on any
        /// parsed day comes out with 14:30:00 as its time. The parse uses the current culture. Text
        /// that does not parse, and values of any other filter type, are returned unchanged.
        /// </summary>
        private string BuildSafeFilterValue(int filterType, string filterValue)
        {
            var type = (DynamicFilterTypes)filterType;
            if (type == DynamicFilterTypes.date || type == DynamicFilterTypes.time)
            {
                DateTime date;
                if(DateTime.TryParse(filterValue, out date))
                {
                    filterValue = date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
            }
            return filterValue;
        }
        /// <summary>
        /// Returns an object whose runtime type depends on the name, so callers must cast to the
        /// matching type: DateTime, int, List&lt;int&gt;, string, bool or BrowseResultType. A
        /// missing item or empty value yields the fallback shown below for that type, and names not
        /// listed in the switch return null.
        /// </summary>
        public object GetValue(DynamicFilterNames filterName)
        {
            var value = Filters.Any((f) => { return f.filterName == filterName.ToString(); }) 
                ? Filters.First((f) => { return f.filterName == filterName.ToString(); }).value : null;
            object val = null;
            switch (filterName)
            {
                case DynamicFilterNames.EndDate:
                case DynamicFilterNames.EndTime:
                case DynamicFilterNames.StartDate:
                case DynamicFilterNames.StartTime:
                    {
                        // An absent date or time gives default(DateTime), which is
                        // DateTime.MinValue. Non-empty text that DateTime.Parse cannot read throws
                        // FormatException.
                        val = string.IsNullOrEmpty(value) ? default(DateTime) : DateTime.Parse(value);
                    }
                    break;
                case DynamicFilterNames.Capacity:
                case DynamicFilterNames.TimeZone:
                    {
                        val = string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
                    }
                    break;
                case DynamicFilterNames.RoomId:
                    {
                        // RoomId falls back to -1 rather than 0, unlike Capacity and TimeZone
                        // above.
                        val = string.IsNullOrEmpty(value) ? -1 : int.Parse(value);
                    }
                    break;
                case DynamicFilterNames.Locations:
                case DynamicFilterNames.Floors:
                case DynamicFilterNames.RoomTypes:
                case DynamicFilterNames.Features:
                case DynamicFilterNames.SetupTypes:
                case DynamicFilterNames.EventTypes:
                case DynamicFilterNames.GroupTypes:
                case DynamicFilterNames.BuildingId:
                    {
                        // Comma-separated ids become a list, so "3,7" gives [3, 7]. Each piece
                        // goes through int.Parse, so an empty piece such as one left by a trailing
                        // comma throws FormatException.
                        val = string.IsNullOrEmpty(value) ? new List<int>() : value.Split(',').Select((v) => { return int.Parse(v); }).ToList();
                    }
                    break;
                case DynamicFilterNames.Room:
                case DynamicFilterNames.EventName:
                case DynamicFilterNames.GroupName:
                    {
                        val = value;
                    }
                    break;
                case DynamicFilterNames.RollupEventsToReservation:
                    {
                        val = !string.IsNullOrEmpty(value) ? bool.Parse(value) : false;
                    }
                    break;
                case DynamicFilterNames.ResultType:
                    {
                        // Enum.Parse accepts a member name or its numeric text and is
                        // case-sensitive here. The boxed result is a BrowseResultType.
                        val = string.IsNullOrEmpty(value) ? BrowseResultType.Daily : Enum.Parse(typeof(BrowseResultType), value);
                    }
                    break;
                default:
                    break;
            }
            return val;
        } 
        /// <summary>
        /// Only updates an item already in Filters. A name with no item is ignored, and nothing is
        /// added.
        /// </summary>
        public void SetValue(DynamicFilterNames filterName, string value)
        {
            var item = Filters.FirstOrDefault((f) => { return f.filterName == filterName.ToString(); });
            if(item != null)
            {
                item.value = value;
            }
        }

        public string BuildXMLString(DynamicFilterNames filterName)
        {
            // The as-cast yields the List<int> that GetValue builds for list names, and null for
            // any name whose value is not an integer sequence.
            var filterValues = GetValue(filterName) as IEnumerable<int>;
            string collectionString = string.Empty;
            string itemString = string.Empty;
            switch (filterName)
            {
                case DynamicFilterNames.BuildingId:
                case DynamicFilterNames.Locations:
                    {
                        collectionString = "facilities";
                        itemString = "facility";
                    }
                    break;
                case DynamicFilterNames.Floors:
                    {
                        collectionString = "floors";
                        itemString = "floor";
                        if (filterValues == null || !filterValues.Any())
                        {
                            // Floors and RoomTypes with nothing selected are sent as the single id
                            // -1 instead of an empty list. The other list filters pass an empty
                            // selection through as it is.
                            filterValues = new List<int>() { -1 };
                        }
                    }
                    break;
                case DynamicFilterNames.Features:
                    {
                        collectionString = "features";
                        itemString = "feature";
                    }
                    break;
                case DynamicFilterNames.RoomTypes:
                    {
                        collectionString = "roomtypes";
                        itemString = "roomtype";
                        if (filterValues == null || !filterValues.Any())
                        {
                            filterValues = new List<int>() { -1 };
                        }
                    }
                    break;
                case DynamicFilterNames.SetupTypes:
                    {
                        collectionString = "setuptypes";
                        itemString = "setuptype";
                    }
                    break;
                case DynamicFilterNames.EventTypes:
                    {
                        collectionString = "eventtypes";
                        itemString = "eventtype";
                    }
                    break;
                case DynamicFilterNames.GroupTypes:
                    {
                        collectionString = "grouptypes";
                        itemString = "grouptype";
                    }
                    break;
                default:
                    break;
            }
            // Names not handled in the switch leave both element names as empty strings.
            return XMLHelpers.BuildXMLIdFilterString(collectionString, itemString, filterValues.ToList());
        }
    }
    public class DynamicFilterItem
    {
        public string filterName { get; set; }
        public string value { get; set; }
        public string displayValue { get; set; }
        public int filterType { get; set; }
    }

    public class DynamicFilterOption : DynamicFilterItem
    {
        public string filterLabel { get; set; }
        public bool hide { get; set; }
        /// <summary>
        /// Decides whether the option lands in RequiredFilters or OptionalFilters, and so whether
        /// it seeds Filters.
        /// </summary>
        public bool required { get; set; }
        public string linkedFilterName { get; set; }
        public DynamicFilterTypes? linkedFilterType { get; set; }
        public int? linkedFilterInterval { get; set; }
        public string defaultDisplayValue { get; set; }
    }
}
