/*
 * Describes the choices of a location picker as favorites, buildings, areas and views, plus a
 * default location, in a form that serializes to camel-case JSON through the JsonProperty names.
 * Every list and the default start non-null, and each new Location starts with an id of
 * int.MinValue rather than 0.
 */
using System;
using System.Collections.Generic;
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Location = Obbevo.Ems.Web.Sites.VirtualEms.Models.Location;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    [Serializable]
    public class LocationPickerModel
    {

        public LocationPickerModel()
        {
            Favorites = new List<Location>();
            Buildings = new List<Location>();
            Areas = new List<Location>();
            Views = new List<Location>();
            DefaultLocation = new Location();
        }
        [JsonProperty(PropertyName = "favorites")]
        public List<Location> Favorites { get; set; }
        [JsonProperty(PropertyName = "buildings")]
        public List<Location> Buildings { get; set; }
        [JsonProperty(PropertyName = "areas")]
        public List<Location> Areas { get; set; }
        [JsonProperty(PropertyName = "views")]
        public List<Location> Views { get; set; }
        [JsonProperty(PropertyName = "defaultLocation")]
        public Location DefaultLocation { get; set; }
    }

    [Serializable]
    public class Location
    {
        public Location()
        {
            // A new Location serializes as
            // {"locationId":-2147483648,"locationDesc":"","locationType":"favorites"}, since
            // int.MinValue is -2147483648 and StringEnumConverter writes the enum member's name
            // rather than its number.
            LocationId = int.MinValue;
            LocationDesc = string.Empty;
            LocationType = LocationTypes.favorites;
        }

        [JsonProperty(PropertyName = "locationId")]
        public int LocationId { get; set; }

        [JsonProperty(PropertyName = "locationDesc")]
        public string LocationDesc { get; set; }

        [JsonProperty(PropertyName = "locationType")]
        
        [JsonConverter(typeof(StringEnumConverter))]
        public LocationTypes LocationType { get; set; }
    }
}
