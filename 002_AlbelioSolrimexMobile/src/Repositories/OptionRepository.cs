/*
 * Loads Option rows from the app database by type, by code, or as help text by code. The singleton
 * caches the MARKERCOLOR and DEFUNITCOM lists once, when Instance is first accessed.
 */
using System.Collections.Generic;
using Albelio.Solrimex.Mobile.Models;
using System.Linq;
using System;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Repositories;

public class OptionRepository
{
    static OptionRepository instance;
    List<Option> markerColors;
    List<Option> defUnitCom;
    private OptionRepository()
    {
        markerColors = FindByType("MARKERCOLOR");
        defUnitCom = FindByType("DEFUNITCOM");
    }

    public static OptionRepository Instance
    {
        get
        {
            if (instance == null)
                instance = new OptionRepository();
            return instance;
        }
    }

    public void Clear()
    {
        markerColors = null;
        defUnitCom = null;
        // Dropping the instance makes the next Instance access build a new repository and query
        // both cached lists again.
        instance = null;
    }

    public List<Option> MarkerColors => markerColors;
    public List<Option> DefUnitCom => defUnitCom;

    public static List<Option> FindByType(string type)
    {
        // The query compares against the trimmed, uppercased type, so " markercolor " matches rows
        // typed "MARKERCOLOR".
        type = type.ToLower().Trim();
        var now = DateTime.Now;
        var result = App.Database.Connection.Query<Option>("SELECT * FROM Option WHERE Type = ? AND textvalue <> ''", type.ToUpper());
        return result;
    }

    public static Option FindByCode(string code)
    {
        return App.Database.Connection.Query<Option>("SELECT * FROM Option WHERE Code LIKE ?", code.ToUpper()).FirstOrDefault();
    }

    public static Option FindHelpByCode(string code, bool cert)
    {
        if (cert)
            code += "FULLCERT";
        // Reads the whole Option table and filters it in memory. With cert true, code "X" matches
        // "XFULLCERT". Of the matches, the one with the lowest textvalue is returned, or null if
        // none match.
        return App.Database.Connection.Table<Option>().ToList().FindAll(x => x.Type.ToUpper().Trim() == "HELPTEXT" && !string.IsNullOrEmpty(x.textvalue) && x.Code == code).OrderBy(x => x.textvalue).FirstOrDefault();
    }
}
