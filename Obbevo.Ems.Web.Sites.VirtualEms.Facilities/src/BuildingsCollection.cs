using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Xml;

using Obbevo.Core;
using Obbevo.Ems.Facilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Facilities {
    /// <summary>
    /// A virtual buildings collection, to be inherited by the page specific collection
    /// to ensure code flexibility.
    /// </summary>
    public class BuildingsCollection<T> : Obbevo.Ems.Facilities.BuildingsCollection
        where T : Building, new() {
        /// <summary>
        /// Load in buildings from a data table. if the building is null, it 
        /// will throw argument null exception
        /// </summary>
        /// <param name="buildings">Data table containing the buildings, with ids.</param>
        /// <exception cref="ArgumentNullException">buildings cant be null</exception>
        public void LoadCollectionFromTable(System.Data.DataTable buildings) {
            if (buildings == null) {
                throw new ArgumentNullException("buildings", Facilities.Resources.DataTableCantBeNull);
            } else {
                foreach (System.Data.DataRow building in buildings.Rows) {
                    T temp = new T();
                    temp.Load(building);
                    base.Add(temp);
                }
            }
        }

        /// <summary>
        /// Checks if there are multiple timezones in the list
        /// </summary>
        public bool HaveMultipleTimezones {
            get {
                System.Collections.Generic.List<int> checkList = new List<int>(base.Count);
                // True until the first building is seen, which seeds the list with its timezone
                // id.
                bool isInter = true;

                foreach (T building in this) {
                    if (isInter) {
                        checkList.Add(building.TimezoneId);
                        // skip the rest because we just added the first timezone
                        isInter = false;
                        continue;
                    }
                    // Any later building with a different timezone id ends the loop at once; empty
                    // or single-building lists give false.
                    if (!checkList.Contains(building.TimezoneId)) {
                        return true;
                    }
                }
                return false;
            }
        }
		
		#region Shared interface
		/// <summary>
		/// Builds a buildings root with one building element per id, e.g. ids 3 and 7 give two
		/// elements with id="3" and id="7"; duplicates are kept.
		/// </summary>
		public static string GetBuildingListXML(System.Collections.Generic.List<int> buildingIds) {
            StringBuilder sb = new StringBuilder();
            XmlTextWriter writer = XmlHelper.GetWriter(sb, "buildings");

            foreach (int buildingId in buildingIds) {
                writer.WriteStartElement("building");
                // Invariant culture keeps the digits free of local formatting.
                writer.WriteAttributeString("id", buildingId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            XmlHelper.CleanUpWriter(writer);
            return sb.ToString();
        }
		#endregion
	}
}
