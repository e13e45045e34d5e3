/*
 * Holds the buildings for an event grid and a CanBook flag. The setup and teardown flag is read
 * from EmsParameters on each access and is not stored.
 */
using System.Collections.Generic;
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class EventGridModel
    {
        public bool CanBook { get; set; }
        public bool ShowSetupTeardown
        {
            get { return EmsParameters.BookShowSetupTearDown; }
        }
        public IEnumerable<EventGridBuildingModel> Buildings { get; set; }
        public IEnumerable<EventGridBuildingModel> AvailableBuildings { get; set; }
    }
}
