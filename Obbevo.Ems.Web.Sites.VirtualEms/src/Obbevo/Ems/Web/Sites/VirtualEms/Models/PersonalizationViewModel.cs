/*
 * Holds a user's personalization settings: saved filters, templates shown as menu items, and a
 * TemplateDefaultSet with the option lists and default values that fill the template form. Both
 * constructors start every collection empty, so a view can enumerate any of them before data
 * arrives; AllowFloorMap starts false.
 */
#region

using System.Collections.Generic;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class PersonalizationViewModel
    {
        public List<SavedFilter> Filters { get; set; }
        public List<MenuItem> Templates { get; set; }
        public TemplateDefaultSet TemplateDefaultSet { get; set; }
        public bool AllowFloorMap { get; set; }

        public PersonalizationViewModel()
        {
            // Templates reuse MenuItem, whose only constructor needs text and a URL, so each
            // template entry is built with both.
            Templates = new List<MenuItem>();
            Filters = new List<SavedFilter>();
            TemplateDefaultSet = new TemplateDefaultSet();
        }
    }

    public class TemplateDefaultSet
    {
        public int TemplateId { get; set; }
        public int WebUserId { get; set; }
        public string TemplateName { get; set; }

        /// <summary>
        /// The option lists are lists of key/value pairs rather than dictionaries, so they keep the
        /// order they were added in and may hold the same key twice; a dropdown shows them in that
        /// order.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> DisplayRoomAsOptions { get; set; }
        public IEnumerable<KeyValuePair<string, string>> ShowTimeAsOptions { get; set; }
        public IEnumerable<KeyValuePair<string, string>> ReminderOptions { get; set; }

        /// <summary>
        /// Use this to populate time zone dropdowns, where the TimeZoneId is the Key
        /// and the TimeZone string is the Value
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> TimeZoneOptions { get; set; }
        public IEnumerable<KeyValuePair<string, string>> LocationOptions { get; set; }
        public IEnumerable<KeyValuePair<string, string>> EventTypeOptions { get; set; }
        public IEnumerable<KeyValuePair<string, string>> FloorOptions { get; set; }
        public IEnumerable<KeyValuePair<string, string>> RoomTypeOptions { get; set; }
        public IEnumerable<KeyValuePair<string, string>> SetupTypeOptions { get; set; }
        /// <summary>
        /// These three are dictionaries, so each key appears once: Add with an existing key throws
        /// ArgumentException, while assigning through the indexer replaces the value.
        /// </summary>
        public Dictionary<string, string> UserOptions { get; set; }
        public Dictionary<string, string> TemplateOptions { get; set; }
        // these are more for when we reset the current data
        public Dictionary<string, string> TemplateDefaults { get; set; }

        /// <summary>
        /// A collection of locationIds and the TimeZoneIds associated with them
        /// </summary>
        public IEnumerable<KeyValuePair<int, int>> LocationTimezones { get; set; }

        public TemplateDefaultSet()
        {
            // The properties are typed IEnumerable, so a caller may replace any of these empty
            // lists with another sequence; only what is assigned here is known to be a List.
            DisplayRoomAsOptions = new List<KeyValuePair<string, string>>();
            ShowTimeAsOptions = new List<KeyValuePair<string, string>>();
            ReminderOptions = new List<KeyValuePair<string, string>>();
            TimeZoneOptions = new List<KeyValuePair<string, string>>();
            LocationOptions = new List<KeyValuePair<string, string>>();
            EventTypeOptions = new List<KeyValuePair<string, string>>();
            FloorOptions = new List<KeyValuePair<string, string>>();
            RoomTypeOptions = new List<KeyValuePair<string, string>>();
            SetupTypeOptions = new List<KeyValuePair<string, string>>();
            UserOptions = new Dictionary<string, string>();
            TemplateOptions = new Dictionary<string, string>();
            TemplateDefaults = new Dictionary<string, string>();
            LocationTimezones = new List<KeyValuePair<int, int>>();
        }
    }
}
