/*
 * Groups an integer success value, two violation counts and a DataSet into one struct.
 */
using System.Data;

namespace Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders
{
    public struct UpdateSoResult
    {
        public int Success;
        public int InventoryViolationCount;
        public int RoomExclusionViolationCount;
        /// <summary>
        /// Copying this struct copies only the reference, so every copy shares this DataSet.
        /// </summary>
        public DataSet ForRebuild;
    }
}
