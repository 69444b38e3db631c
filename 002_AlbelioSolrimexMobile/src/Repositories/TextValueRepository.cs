/*
 * Holds the whole TextValue table in memory as a lazily created singleton and looks up texts by
 * their numeric index.
 */
using System.Collections.Generic;
using Albelio.Solrimex.Mobile.Models;
using System.Linq;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class TextValueRepository
    {
        List<TextValue> textValues;
        static TextValueRepository instance;
        private TextValueRepository()
        {
            textValues = App.Database.Connection.Table<TextValue>().ToList();
        }

        public static TextValueRepository Instance
        {
            get
            {
                if (instance == null)
                    instance = new TextValueRepository();
                return instance;
            }
        }

        public List<TextValue> TextValues => textValues;

        public string FindTextByIndex(int index)
        {
            // The first row with the index wins. Null comes back both when no such row exists and
            // when that row's Text is null.
            var result = TextValues.Where(x => x.Index == index).FirstOrDefault();
            if (result == null)
                return null;
            return result.Text;
        }

        public void Clear()
        {
            // The table is reloaded immediately, so Instance is not null after Clear.
            textValues = null;
            instance = null;
            instance = new TextValueRepository();
        }
    }
}
