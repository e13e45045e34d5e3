using System;
using System.Collections.Generic;
using System.Data;
using Obbevo.Core;

namespace Obbevo.Ems.Facilities
{
    /// <summary>
    /// Represents a collection of features.
    /// </summary>
    [Serializable]
    public class FeaturesCollection:List<Feature>
    {
        /// <summary>
        /// Constructs a feature collection from a data table.
        /// </summary>
        /// <param name="features"></param>
        public FeaturesCollection(DataTable features)
        {
            if (features == null)
            {
                // The reported parameter name is "featureDetails", not "features".
                throw new ArgumentNullException("featureDetails", Resources.DataTableCantBeNull);
            }
            foreach (DataRow feature in features.Rows)
            {

                this.Add(new Feature(feature));
            }
        }
    }
}
