/*
 * Keeps all InspectionCategory rows from the app database in one lazily created shared instance.
 * The table is read once per instance.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class InspectionCategoryRepository
    {
        private List<InspectionCategory> categories;
        private static InspectionCategoryRepository instance;


        private InspectionCategoryRepository() {
            categories = App.Database.Connection.Table<InspectionCategory>().ToList();
        }


        public static InspectionCategoryRepository Instance {
            get {
                if (instance == null) {
                    instance = new InspectionCategoryRepository();
                }
                return instance;
            }
        }

        public List<InspectionCategory> Categories {
            get {
                return categories;
            }
        }

        /// <summary>
        /// Unlike a lazy reset, this rereads the table immediately. The object Clear was called on
        /// is left with null categories, so callers must go back through Instance to get the fresh
        /// list.
        /// </summary>
        public void Clear()
        {
            categories = null;
            instance = null;
            instance = new InspectionCategoryRepository();
        }
    }
}
