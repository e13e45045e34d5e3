using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using Obbevo.Core;

namespace Obbevo.Ems.Facilities
{
    [Serializable]
    public class BuildingsCollection : List<Building>, IBindableToDropDown
    {

        public BuildingsCollection()
        { }


        public BuildingsCollection(DataTable buildings)
        {
            if (buildings == null)
            {
                throw new ArgumentNullException("buildings", Resources.DataTableCantBeNull);
            }
            foreach (DataRow building in buildings.Rows)
            {

                this.Add(new Building(building));
            }
        }

        /// <summary>
        /// Every building filters the full rooms table itself, so the cost grows with buildings ×
        /// rooms.
        /// </summary>
        public BuildingsCollection(DataTable buildings, DataTable rooms)
        {
            if (buildings == null)
            {
                throw new ArgumentNullException("buildings", Resources.DataTableCantBeNull);
            }
            if (rooms == null)
            {
                throw new ArgumentNullException("rooms", Resources.DataTableCantBeNull);
            }
            foreach (DataRow building in buildings.Rows)
            {
                Building loadBuilding = new Building(building);
                loadBuilding.LoadRooms(rooms);
                this.Add(loadBuilding);
            }
        }

        /// <summary>
        /// Creates a <seealso cref="BuildingsCollection"/> from the given <seealso cref="DataTable"/>, using the 
        /// room/room setup types to build the buildings and the rooms and room setup types to build the rooms.
        /// </summary>
        /// <param name="buildings"><see cref="DataTable"/> containing building data.</param>
        /// <param name="rooms"><see cref="DataTable"/> containing room data.</param>
        /// <param name="setupTypes"><see cref="DataTable"/> containing room setup type data.</param>
        public BuildingsCollection(DataTable buildings, DataTable rooms, DataTable setupTypes)
        {
            if (buildings == null)
            {
                throw new ArgumentNullException("buildings", Resources.DataTableCantBeNull);
            }
            if (rooms == null)
            {
                throw new ArgumentNullException("rooms", Resources.DataTableCantBeNull);
            }
            if (setupTypes == null)
            {
                throw new ArgumentNullException("setupTypes", Resources.DataTableCantBeNull);
            }
            foreach (DataRow building in buildings.Rows)
            {
                Building loadBuilding = new Building(building);
                loadBuilding.LoadRooms(rooms, setupTypes);
                this.Add(loadBuilding);
            }
        }

        /// <summary>
        /// Indicates whether or not we should suppress optgroups from appearing in drop downs populated by this collection.
        /// Defaults to false.
        /// </summary>
        public Boolean SuppressOptGroups
        {
            get { return _suppressOptGroups; }
            set { _suppressOptGroups = value; }
        }
        private Boolean _suppressOptGroups;


        /// <summary>
        /// Creates a <seealso cref="BuildingsCollection"/> from the given <see cref="DataTable"/>, 
        /// sorted by the given property and <see cref="ListSortDirection"/>.
        /// </summary>
        /// <param name="buildingsTable">The building <see cref="DataTable"/>.</param>
        /// <param name="sortProperty">The property name to sort by.</param>
        /// <param name="sortDirection">The direction to sort.</param>
        /// <returns>A <seealso cref="BuildingsCollection"/>.</returns>
        public static BuildingsCollection BuildingsDataSource(DataTable buildingsTable, String sortProperty, ListSortDirection sortDirection)
        {
            return BuildingsDataSource(buildingsTable, false, sortProperty, sortDirection);
        }

        /// <summary>
        /// Creates an <seealso cref="BuildingsCollection"/> from the given <seealso cref="DataTable"/>, 
        /// sorted by the given property and <seealso cref="ListSortDirection"/>, supressing optgroups if specified.
        /// </summary>
        /// <param name="buildingsTable">The building <seealso cref="DataTable"/>.</param>
        /// <param name="suppressOptGroups">True to suppress any OptGroups (optional grouping term) loaded in the data, False to include them.</param>
        /// <param name="sortProperty">The property name to sort by.</param>
        /// <param name="sortDirection">The direction to sort.</param>
        /// <returns>A <seealso cref="BuildingsCollection"/>.</returns>
        public static BuildingsCollection BuildingsDataSource(DataTable buildingsTable, Boolean suppressOptGroups,
            String sortProperty, ListSortDirection sortDirection)
        {
            BuildingsCollection buildings = new BuildingsCollection(buildingsTable);

            // The sorted result depends on suppressOptGroups as well as the property and
            // direction, because it is passed to the sorter builder.
            buildings.Sort(new GenericComparer<Building>(Utilities.SortersForDropDown(sortProperty, sortDirection, suppressOptGroups)));

            // Set after the sort so bound drop-downs render with the same grouping choice that was
            // used to order the items.
            buildings.SuppressOptGroups = suppressOptGroups;

            return buildings;
        }
    }
}
