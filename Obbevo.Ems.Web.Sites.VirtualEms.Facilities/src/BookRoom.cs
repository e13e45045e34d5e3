using Obbevo.Ems.Facilities;
using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Facilities {
    /// <summary>
    /// Room class to be used on the book facilities page, has formatted display options
    /// </summary>
    public class BookRoom : Room {
        public BookRoom() { }

        /// <summary>
        /// The row must supply SetupHours, TeardownHours and RecordType columns on top of the base
        /// room columns, or the indexer throws.
        /// </summary>
        public override void Load(System.Data.DataRow room) {
            base.Load(room);
            base.SetupHours = Core.Utilities.GetDouble(room["SetupHours"]);
            base.TeardownHours = Core.Utilities.GetDouble(room["TeardownHours"]);
            base.RecordType = (RoomRequestType)Core.Utilities.GetInt(room["RecordType"]);
        }

        /// <summary>
        /// Gets the type of the allowed request.
        /// </summary>
        /// <value>The type of the allowed request.</value>
        public RoomRequestType AllowedRequestType {
            // Same value as RecordType, exposed under a name for the book page.
            get { return base.RecordType; }
        }

        /// <summary>
        /// Builds the display string for the room
        /// </summary>
        public override string Display {
            get { return base.BuildDisplay(EmsParameters.BookRoomDisplay); }
        }
    }
}
