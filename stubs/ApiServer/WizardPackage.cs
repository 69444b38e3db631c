// Stand-in for the app's REST server: builds the wizard database it serves as
// Content/sqlite/{code}_{yyyyMMdd}.sqlite.zip. The app unzips the one entry to AlbelioCache/{name}.sqlite and
// opens it with sqlite-net (DB/WizardDatabase.cs), querying table UnitWizardItem (Repositories/
// UnitWizardItemRepository.cs) into Models/UnitWizardItem.cs. So the table has exactly that class's columns,
// in its order, declared as sqlite-net (1.11) CreateTable declares them (string: varchar, int and bool: integer,
// the [PrimaryKey] InternalKey: "varchar primary key not null"). InternalKey is the part of Key after ';', as
// the app's own merge sets it. The optional precomputed "<field>_TABLE" tables are not made: the app falls
// back to UnitWizardItem without them.
using System.IO.Compression;
using Albelio.Solrimex.Api;
using Microsoft.Data.Sqlite;

namespace Albelio.Solrimex.ApiStandIn
{
    public static class WizardPackage
    {
        /// <summary>The columns of the app's Models/UnitWizardItem.cs, in declaration order.</summary>
        public static readonly string[] Columns =
        {
            "InternalKey", "Key", "Line_no", "Unit_Type", "unit_code", "start_unit_code", "Enabled_for_APP", "base_unit",
            "Last_Base_Question", "Solution_code", "Fire_retardancy_factor", "Contruction_Category", "Constuction_Part",
            "Question_1", "Answer_1", "Question_2", "Answer_2", "Question_3", "Answer_3", "Question_4", "Answer_4",
            "Question_5", "Answer_5", "Question_6", "Answer_6", "Question_7", "Answer_7", "Question_8", "Answer_8",
            "Question_9", "Answer_9", "Question_10", "Answer_10"
        };

        private static readonly HashSet<string> TextColumns = new() { "InternalKey", "Key", "Unit_Type", "unit_code", "start_unit_code", "base_unit", "Solution_code" };

        /// <summary>As the app names it (SyncHelper.SyncWizards, UnitWizardItemRepository.FormatName).</summary>
        public static string Name(string priceBookCode, DateTime indexDate) =>
            priceBookCode.ToLower().Replace(" ", "") + "_" + indexDate.ToString("yyyyMMdd");

        /// <summary>The CREATE TABLE statement sqlite-net would issue for Models/UnitWizardItem.cs.</summary>
        public static string CreateTableSql() =>
            "create table \"UnitWizardItem\" (\n" +
            string.Join(",\n", Columns.Select(c =>
                "\"" + c + "\" " + (TextColumns.Contains(c) ? "varchar" : "integer") + " " + (c == "InternalKey" ? "primary key not null " : ""))) +
            ")";

        /// <summary>A zip with one entry, "{name}.sqlite", holding the items.</summary>
        public static byte[] Build(IEnumerable<ApiUnitWizardItem> items, string name)
        {
            var file = Path.Combine(Path.GetTempPath(), "apiserver-wizard-" + Guid.NewGuid().ToString("N") + ".sqlite");
            try
            {
                var cs = new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, Mode = SqliteOpenMode.ReadWriteCreate }.ToString();
                using (var con = new SqliteConnection(cs))
                {
                    con.Open();
                    using (var create = con.CreateCommand())
                    {
                        create.CommandText = CreateTableSql();
                        create.ExecuteNonQuery();
                    }
                    using var tx = con.BeginTransaction();
                    using var insert = con.CreateCommand();
                    insert.Transaction = tx;
                    insert.CommandText = "insert into \"UnitWizardItem\"(" + string.Join(",", Columns.Select(c => "\"" + c + "\"")) +
                                         ") values (" + string.Join(",", Columns.Select((_, i) => "$p" + i)) + ")";
                    var parameters = Columns.Select((_, i) => insert.Parameters.Add("$p" + i, SqliteType.Text)).ToArray();
                    foreach (var w in items)
                    {
                        var values = Values(w);
                        for (int i = 0; i < values.Length; i++)
                        {
                            parameters[i].SqliteType = values[i] is string ? SqliteType.Text : SqliteType.Integer;
                            parameters[i].Value = values[i] ?? DBNull.Value;
                        }
                        insert.ExecuteNonQuery();
                    }
                    tx.Commit();
                }

                using var ms = new MemoryStream();
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
                {
                    var entry = zip.CreateEntry(name + ".sqlite", CompressionLevel.Optimal);
                    using var es = entry.Open();
                    var bytes = File.ReadAllBytes(file);
                    es.Write(bytes, 0, bytes.Length);
                }
                return ms.ToArray();
            }
            finally
            {
                try { File.Delete(file); } catch { /* a temp file left behind does no harm */ }
            }
        }

        private static object[] Values(ApiUnitWizardItem w) => new object[]
        {
            w.Key.Contains(';') ? w.Key.Split(';')[1] : w.Key, w.Key, w.Line_no, w.Unit_Type, w.unit_code, w.start_unit_code,
            w.Enabled_for_APP ? 1 : 0, w.base_unit, w.Last_Base_Question, w.Solution_code, w.Fire_retardancy_factor,
            w.Contruction_Category, w.Constuction_Part,
            w.Question_1, w.Answer_1, w.Question_2, w.Answer_2, w.Question_3, w.Answer_3, w.Question_4, w.Answer_4,
            w.Question_5, w.Answer_5, w.Question_6, w.Answer_6, w.Question_7, w.Answer_7, w.Question_8, w.Answer_8,
            w.Question_9, w.Answer_9, w.Question_10, w.Answer_10
        };
    }
}
