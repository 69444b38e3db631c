/*
 * Holds the app's single SQLite connection to SOLRIMEX.sqlite in the app data directory.
 * Constructing it creates the file if needed, every model table, and four secondary indexes. Other
 * code reaches the database through Connection. ReOpen swaps in a new connection object, and
 * Rebuild deletes the file.
 */
using SQLite;

using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.DB;

public class LocalDatabase
{
    private SQLiteConnection connection;
    
    public LocalDatabase()
    {
        openConnection();
        CreateTables();
    }

    private void openConnection()
    {
        string path = FileSystem.AppDataDirectory + "/SOLRIMEX.sqlite";
        // FullMutex opens SQLite in serialized mode so one connection can be shared across
        // threads. The final false stores DateTime values as text rather than ticks.
        connection = new SQLiteConnection(path, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex, false);
    }

    public void CreateTables()
    {

        // CreateTable creates a missing table or adds missing columns and keeps existing rows, so
        // this runs on every construction.
        connection.CreateTable<ServiceOrder>();
        connection.CreateTable<TransitIndication>();
        connection.CreateTable<TransitDef>();
        connection.CreateTable<UnitDef>();
        connection.CreateTable<Solution>();
        connection.CreateTable<Option>();
        connection.CreateTable<TransitPicture>();
        connection.CreateTable<FSWorksheet>();
        connection.CreateTable<FSWorksheetHourline>();
        connection.CreateTable<Workorder>();
        connection.CreateTable<UrenBuitendienst>();
        connection.CreateTable<TransitInput>();
        connection.CreateTable<UnitInput>();
        connection.CreateTable<FSWItemLine>();
        connection.CreateTable<Product>();
        connection.CreateTable<UnitPricebook>();
        connection.CreateTable<InternalBudgetLine>();
        connection.CreateTable<Document>();
        connection.CreateTable<TextValue>();
        connection.CreateTable<ExtraFieldsLogbook>();
        connection.CreateTable<SolutionDescription>();
        connection.CreateTable<SolutionTextValue>();
        connection.CreateTable<ServiceLocation>();
        connection.CreateTable<InspectionLine>();
        connection.CreateTable<InspectionCategory>();
        connection.CreateTable<TransitDownloadqueue>();        
        connection.CreateTable<LocationComponent>();
        connection.CreateTable<Plan>();
        connection.CreateTable<Marker>();
        connection.CreateTable<SurveyLine>();
        connection.CreateTable<UnbindedSenbasedSensor>();
        connection.CreateTable<UserAccount>();
        connection.CreateTable<Tool>();

        // These indexes come after the CreateTable calls because their columns must already exist.
        // IF NOT EXISTS lets them run again without error.
        connection.Execute("CREATE INDEX IF NOT EXISTS UnitDefIndex ON UnitDef(Service_Order_No, Transit_Code);");
        connection.Execute("CREATE INDEX IF NOT EXISTS UnitInputIndex ON UnitInput(GuidReference);");
        connection.Execute("CREATE INDEX IF NOT EXISTS TransitPictureIndex ON TransitPicture(Transit);");
        connection.Execute("CREATE INDEX IF NOT EXISTS MarkersPlanIndex ON Marker(Plan_Id);");
    }

    public void ReindexPhotos()
    {
        // REINDEX rebuilds the photo index from the current TransitPicture rows.
        connection.RunInTransaction(() => {
            connection.Execute("REINDEX TransitPictureIndex;");
        });
    }

    /// <summary>
    /// ReOpen replaces the object behind this property, so a reference taken earlier still points
    /// to the closed connection.
    /// </summary>
    public SQLiteConnection Connection
    {
        get {
            return connection;
        }
    }

    /// <summary>
    /// Errors from Close are swallowed so that a new connection is always opened. CreateTables is
    /// not run again.
    /// </summary>
    public void ReOpen()
    {
        try
        {
            connection.Close();
        } catch { }
        connection = null;
        openConnection();
    }

    /// <summary>
    /// Only deletes the file. An existing instance keeps its connection, and the tables come back
    /// only when a new LocalDatabase is constructed.
    /// </summary>
    public static void Rebuild() 
    {
        string path = FileSystem.AppDataDirectory + "/SOLRIMEX.sqlite";
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

}
