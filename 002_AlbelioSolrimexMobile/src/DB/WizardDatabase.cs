/*
 * Opens a connection to a SQLite file named after DbName in the AlbelioCache folder, but only if
 * that file already exists.
 */
using Albelio.Solrimex.Mobile.Services;
using SQLite;

namespace Albelio.Solrimex.Mobile.DB;

public class WizardDatabase
{
    private SQLiteConnection connection;
    public String? DbName { get; set; }
    public WizardDatabase(String name)
    {
        DbName = name;
        openConnection();
    }
    private void openConnection()
    {
        string path = FileSystem.AppDataDirectory + "/AlbelioCache/" + DbName + ".sqlite";
        // When the file is absent, the path is logged and Connection stays null, so callers must
        // check it.
        if (File.Exists(path))
        {
            connection = new SQLiteConnection(path, false);
        } else
        {
            ErrorService.Add("WizardDatabase, openConnection", "Wizard file not found -> " + path);
			Console.WriteLine("Wizard file not found -> " + path);
		}
    }
    public SQLiteConnection? Connection
    {
        get
        {
            return connection;
        }
    }
}
