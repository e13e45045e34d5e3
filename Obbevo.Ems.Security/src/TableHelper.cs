/*
 * Names the DataSet tables that SecurityDatabase loads and CampusSecurity reads back; a name must
 * match on both sides for a lookup to find its table.
 */
using System.Data.Common;

using Obbevo.Core;
using Obbevo.Data;
using System.Data.SqlClient;

namespace Obbevo.Ems.Security
{
    struct TableHelper
    {
        public const string CountOfUsers = "CountOfUsers";
        public const string User = "User";
        public const string Roles = "Roles";
        public const string Delegates = "Delegates";
        public const string MenuBar = "MenuBar";
        public const string Menu = "Menu";
        public const string DomainTermOptions = "DomainTermOptions";
        public const string PersonalizationOptions = "PersonalizationOptions";
    }
}
