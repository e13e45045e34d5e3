using System.Data;

namespace Obbevo.Web.Text {
    /// <summary>
    /// Interface for database access
    /// </summary>
    public interface ITextDatabase {

        #region Methods
        /// <summary>
        /// Gets a web text item by the lookup key and parent id
        /// </summary>
        /// <param name="lookupKey"></param>
        /// <param name="parentId"></param>
        /// <param name="parentType"></param>
        /// <param name="translationId"></param>
        /// <returns></returns>
        DataTable GetWebTextItem(string lookupKey, int parentId, ParentTypes parentType, int translationId);

        /// <summary>
        /// Gets all web text items
        /// </summary>
        /// <returns></returns>
        DataTable GetAllWebTextItems { get; }

        /// <summary>
        /// Inserts or updates a web text item
        /// </summary>
        /// <param name="lookupKey"></param>
        /// <param name="parentId"></param>
        /// <param name="parentType"></param>
        /// <param name="text"></param>
        void SaveWebTextItem(string lookupKey, int parentId, ParentTypes parentType, string text);

        /// <summary>
        /// Gets a list of all the translations available
        /// </summary>
        /// <returns></returns>
        DataTable GetTranslations { get; }
        #endregion
    }
}
