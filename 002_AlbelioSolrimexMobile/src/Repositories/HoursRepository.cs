/*
 * Loads every UrenBuitendienst row from the app database into one lazily created shared instance
 * and serves that cached list. The table is read only when Instance is first requested, or again
 * after Clear drops the instance.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class HoursRepository
    {
        private static HoursRepository instance;
        private List<UrenBuitendienst> urenBuitendienst;

        private HoursRepository() {
            urenBuitendienst = App.Database.Connection.Table<UrenBuitendienst>().ToList();
        }

        public static HoursRepository Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HoursRepository();
                }
                return instance;
            }
        }


        /// <summary>
        /// Returns the cached list object itself, so changes callers make to it are seen by later
        /// callers until Clear.
        /// </summary>
        public List<UrenBuitendienst> UrenBuitendienst
        {
            get
            {
                return urenBuitendienst;
            }
        }

        public static void Clear()
        {
            instance = null;
        }

    }
}
