using System;
using System.Data;
using Obbevo.Core;

namespace Obbevo.Ems.Facilities
{
    /// <summary>
    /// Represents a room feature.
    /// </summary>
    [Serializable]
    public class Feature:IComparable<Feature>
    {
        int _id;
        string _description;

        /// <summary>
        /// Constructs a feature from a <see cref="DataRow" />.
        /// </summary>
        /// <param name="featureDetails">The details.</param>
        public Feature(DataRow featureDetails)
        {
            if (featureDetails == null)
            {
                throw new ArgumentNullException("featureDetails", Resources.DataRowCantBeNull);
            }
            // Columns are read by position, so the procedure must return the id first and the
            // description second.
            _id = Utilities.GetInt(featureDetails[0]);
            _description = featureDetails[1].ToString();
        }

        /// <summary>
        /// Gets the <see cref="Feature" /> id.
        /// </summary>
        public int Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets the descriptive text for the <see cref="Feature" />.
        /// </summary>
        public string Description {
            get{ return _description; }
        }

        #region IComparable<Feature> Members

        /// <summary>
        /// Compares two feature objects based on the description (A-> Z).
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(Feature other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other", Resources.FeatureCantBeNull);
            }
            // Case-sensitive ordinal ordering by description.
            return StringComparer.Ordinal.Compare(Description, other.Description);
        }

        #endregion
    }
}
