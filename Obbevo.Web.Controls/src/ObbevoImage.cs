using System;
using System.Web.Caching;
using System.Web.UI.WebControls;

namespace Obbevo.Web.Controls
{
	/// <summary>
	/// Image control for a picture held in memory: StoreData puts it in the cache and points
	/// ImageUrl at ImageHandler.axd, which streams it from there.
	/// </summary>
	public class ObbevoImage : Image
	{
		public System.Drawing.Image Image { get; set; }

		public void StoreData()
		{
			string key = Guid.NewGuid().ToString("N");
			Page.Cache.Insert(key, Image, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(20));
			ImageUrl = Obbevo.Web.Core.Utilities.BuildVirtualPath("ImageHandler.axd", "data=" + key);
		}
	}
}
