/*
 * Writes server-assigned identifiers onto local rows of the table named after T, matching by
 * LocalGuid or by the old internal key. Each update sets SyncStatus and RecordStatus back to 0,
 * and DeleteByLocalGuid removes the matched row instead.
 */
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.DB;

public class DBSyncUpdate
{
    public static void UpdateKeyByLocalGuid<T>(String key, String guid)
    {
        String tableName = typeof(T).Name;
        // The key must contain ';'. For "ABC;42" the InternalKey becomes "42", and a key without
        // ';' throws IndexOutOfRangeException.
        String newInternalKey = key.Split(';')[1];
        // The Key <> ? guard skips rows that already hold this key, so a repeated call leaves
        // their status columns unchanged.
        App.Database.Connection.Execute("UPDATE "+ tableName + " SET Key = ?, InternalKey = ?, SyncStatus=0, RecordStatus=0 WHERE LocalGuid = ? AND (Key IS NULL OR Key <> ?)",
            new object[] { key, newInternalKey, guid, key });
    }

    public static void UpdateIdByLocalGuid<T>(int id, String guid)
    {
        String tableName = typeof(T).Name;
        App.Database.Connection.Execute("UPDATE " + tableName + " SET Id = ?, SyncStatus=0, RecordStatus=0 WHERE LocalGuid = ?",
            new object[] { id, guid });
    }

    public static void DeleteByLocalGuid<T>(String guid)
    {
        String tableName = typeof(T).Name;
        App.Database.Connection.Execute("DELETE FROM " + tableName + " WHERE LocalGuid = ?",
            new object[] { guid });
    }

    public static void UpdateKey<T>(String oldKey, String newKey)
    {
        String tableName = typeof(T).Name;
        String newInternalKey = newKey.Split(';')[1];
        String oldInternalKey = oldKey.Split(';')[1];
        App.Database.Connection.Execute("UPDATE " + tableName + " SET Key = ?, InternalKey = ?, SyncStatus=0, RecordStatus=0 WHERE InternalKey = ?",
            new object[] { newKey, newInternalKey, oldInternalKey });
    }
}
