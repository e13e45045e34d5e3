using System.Collections.Generic;
using System.Data;
using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// A process template's parameters (key/value rows, read by position). A key the template does
    /// not set falls back to the site setting of the same name.
    /// </summary>
    public class ProcessTemplateParameterModel
    {
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        public ProcessTemplateParameterModel()
        {
        }

        public ProcessTemplateParameterModel(DataTable parameters)
        {
            foreach (DataRow row in parameters.Rows)
            {
                _parameters[row[0].ToString()] = row[1].ToString();
            }
        }

        public int DefaultAttendance
        {
            get { return GetIntParam(EmsParameters.Keys.RoomRequest.DefaultAttendance, EmsParameters.ReservationsDefaultAttendance); }
        }

        public int DefaultDisplayResultsAs
        {
            get { return GetIntParam(EmsParameters.Keys.RoomRequest.DefaultDisplayResultsAs, (int)EmsParameters.DefaultDisplayResultsAs); }
        }

        public int SetupTypeValidation
        {
            get { return GetIntParam(EmsParameters.Keys.RoomRequest.SetupTypeValidationRule, (int)EmsParameters.SetupTypeValidationRule); }
        }

        public bool ShowAttendance
        {
            get { return GetBoolParam(EmsParameters.Keys.RoomRequest.ShowAttendance, EmsParameters.ReservationsShowAttendance); }
        }

        public bool ShowFloorFilter
        {
            get { return GetBoolParam(EmsParameters.Keys.RoomRequest.ShowFloorFlilter, EmsParameters.ReservationsShowFloorFilter); }
        }

        public bool ShowRoomTypeFilter
        {
            get { return GetBoolParam(EmsParameters.Keys.RoomRequest.ShowRoomTypeFilter, EmsParameters.ReservationsShowRoomTypeFilter); }
        }

        public bool ShowFeatureFilter
        {
            get { return GetBoolParam(EmsParameters.Keys.RoomRequest.ShowFeatureFilter, EmsParameters.ReservationsShowFeatureFilter); }
        }

        public bool ShowServiceAvailability
        {
            get { return GetBoolParam(EmsParameters.Keys.ShowServiceAvailablity, EmsParameters.ShowServiceAvailability); }
        }

        /// <summary>
        /// A stored value is read as "true"/"false" or as "1" (true) and anything else (false).
        /// </summary>
        public bool GetBoolParam(string key, bool defaultValue)
        {
            string value;
            bool result;
            if (!_parameters.TryGetValue(key, out value))
            {
                return defaultValue;
            }
            return bool.TryParse(value, out result) ? result : value == "1";
        }

        public int GetIntParam(string key, int defaultValue)
        {
            string value;
            return _parameters.TryGetValue(key, out value) ? Obbevo.Core.Utilities.GetInt(value, defaultValue) : defaultValue;
        }
    }
}
