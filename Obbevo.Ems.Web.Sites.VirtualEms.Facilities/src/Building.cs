using System;

using Obbevo.Core;
using Obbevo.Ems.Facilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Facilities {
    /// <summary>
    /// A false coding building extension, does not provide anything that the
    /// base._building classes dont
    /// </summary>

	[Serializable]
	public class Building : Obbevo.Ems.Facilities.Building {

		public Building() {
		}

		/// <summary>
		/// Adds nothing to the base Load; kept so page types can override it.
		/// </summary>
		public override void Load(System.Data.DataRow buildingDetails) {
			base.Load(buildingDetails);
		}
    }
}
