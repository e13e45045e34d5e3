#region

using System.Collections.Generic;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// Holds both the saved favourite rooms and any unsaved search results, so the page can show
    /// the two apart.
    /// </summary>
    public class FavoriteRoomsViewModel
    {
        /// <summary>
        /// Favorite rooms, should be all favorite rooms for the current user
        /// </summary>
        public List<RoomModel> Rooms { get; set; }
        /// <summary>
        /// Any rooms to show on the page in search results, but not saved to the persisted data model
        /// </summary>
        public List<RoomModel> RoomsSearchResults { get; set; }
        /// <summary>
        /// A key/value pair list where the key is a locationid and the value is a location name.
        /// The order shown here will be the order shown in the Location dropdown. The user will have
        /// to select a location from the dropdown to search for rooms.
        /// </summary>
        public List<KeyValuePair<string, string>> Locations { get; set; }

        /// <summary>
        /// All three lists start empty, so a user with no favourites and no search still gets a
        /// valid model.
        /// </summary>
        public FavoriteRoomsViewModel()
        {
            Rooms = new List<RoomModel>();
            RoomsSearchResults = new List<RoomModel>();
            Locations = new List<KeyValuePair<string, string>>();
        }
    }
}
