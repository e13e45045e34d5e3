using System.Collections.Generic;

namespace Obbevo.Web.Text {
    /// <summary>
    /// Container class for a list of WebText objects
    /// </summary>
    public class WebTextList : List<WebText> {
        #region Constructors
        /// <summary>
        /// root n/a constructor
        /// </summary>
        public WebTextList() {
        }
        #endregion
    }
}
