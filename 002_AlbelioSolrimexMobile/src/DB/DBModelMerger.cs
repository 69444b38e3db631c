/*
 * Writes lists of model objects into the SQLite table named after T, using reflection to fill
 * key-derived properties before saving. Merge upserts each row and can delete stored rows whose
 * key is missing from the incoming list. TruncateAndAdd clears all or part of the table and then
 * bulk-inserts, while MergeAll bulk-inserts without clearing. Each method looks up the key field
 * by exact name and other properties by name fragment, and a key such as "ABC;42" supplies "42" as
 * the internal key. Every method returns the list it was given, with those properties filled in.
 */
using Albelio.Solrimex.MobileMaui;
using SQLite;
using System.Reflection;

namespace Albelio.Solrimex.Mobile.DB;

public class DBModelMerger<T> where T : new()
{
    public static List<T> Merge(List<T> models, string keyField)
    {
        return Merge(models, keyField, null, false);
    }

    public static List<T> Merge(List<T> models, string keyField, bool removeOldRows)
    {
        return Merge(models, keyField, null, removeOldRows);
    }

    public static List<T> Merge(List<T> models, string keyField,  string guidReference)
    {
        return Merge(models, keyField, guidReference, false);
    }

    /// <summary>
    /// The key property must exist and be non-null on every model, because its ToString() is read
    /// with no check.
    /// </summary>
    public static List<T> Merge(List<T> models, string keyField, string guidReference, bool removeOldRows)
    {
        String tableName = typeof(T).Name;
        // DeclaredProperties holds only properties declared on T itself, and Find returns the
        // first whose name contains the fragment.
        PropertyInfo? lid = typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name.Contains("LocalGuid"));
        PropertyInfo? ik =  typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name.Contains("InternalKey"));
        PropertyInfo? fi = null;
        // The GuidReference property is looked up only when a reference is passed, so a non-null
        // fi also turns off pruning further down.
        if (!String.IsNullOrEmpty(guidReference))
        {
            fi = typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name.Contains("GuidReference"));
        }
        PropertyInfo? kf = typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name == keyField);
        foreach (T model in models)
        {
            String? keyValue = kf.GetValue(model).ToString();
            // For key "ABC;42", InternalKey becomes "42". A key without ';' leaves InternalKey
            // unchanged.
            if (keyValue.Contains(";") && ik != null)
            {
                var ti = keyValue.Split(';')[1];
                ik.SetValue(model, ti);
            }
            if (lid != null)
            {
                // An existing LocalGuid is kept, and a null one receives the whole key string, for
                // example "ABC;42".
                if (lid.GetValue(model) == null)
                {
                    lid.SetValue(model, keyValue);
                }
            }
            if (fi != null)
            {
                fi.SetValue(model, guidReference);
            }
            App.Database.Connection.InsertOrReplace(model);
        }
        // Pruning happens only when it is requested and no guidReference was given.
        if (removeOldRows && fi == null)
        {
            List<T> modelList = App.Database.Connection.Table<T>().ToList();
            foreach (T model in modelList)
            {
                String? keyValue = kf.GetValue(model).ToString();
                // Only stored rows whose key contains ';' can be deleted, and all other rows are
                // kept.
                if (keyValue.Contains(";"))
                {
                    Boolean alive = false;
                    // Each stored key is compared with every incoming key, so the cost grows as
                    // stored rows times incoming rows.
                    foreach (T model2 in models)
                    {
                        if (kf.GetValue(model2).ToString() == keyValue)
                        {
                            alive = true;
                            break;  
                        }
                    }
                    if (!alive)
                    {
                        // Table and column names are concatenated into the SQL, so keyField must
                        // be a real column of T. Only the key value is bound as a parameter.
                        App.Database.Connection.Execute("DELETE FROM " + tableName + " WHERE " + keyField + " = ?", keyValue);
                    }
                }
            }
        }
        return models;
    }

    public static List<T> TruncateAndAdd(List<T> models, string keyField)
    {
        return TruncateAndAdd(models, keyField, null);        
    }


    /// <summary>
    /// removeBy is a raw SQL condition placed after WHERE with COLLATE NOCASE appended, so a
    /// trailing comparison such as "Col = 'x'" matches case-insensitively. A null or empty removeBy
    /// clears the whole table.
    /// </summary>
    public static List<T> TruncateAndAdd(List<T> models, string keyField, String? removeBy)
    {
        String tableName = typeof(T).Name;
        PropertyInfo? lid = typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name.Contains("LocalGuid"));
        PropertyInfo? ik = typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name.Contains("InternalKey"));
        PropertyInfo? id = typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name.Equals("Id"));
        PropertyInfo? kf = typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name == keyField);

        if (!String.IsNullOrEmpty(removeBy))
        {
            App.Database.Connection.Execute("DELETE FROM " + tableName + " WHERE " + removeBy + " COLLATE NOCASE");
        }
        else
        {
            App.Database.Connection.Execute("DELETE FROM " + tableName);
        }

        foreach (T model in models)
        {
            String? keyValue = kf.GetValue(model).ToString();
            if (ik != null)
            {
                // Unlike Merge, a null LocalGuid here receives only the second segment, "42" for
                // "ABC;42", not the full key.
                if (keyValue.Contains(";"))
                {
                    var ti = keyValue.Split(';')[1];
                    ik.SetValue(model, ti);
                    if (lid != null)
                    {
                        if (lid.GetValue(model) == null)
                        {
                            lid.SetValue(model, ti);
                        }
                    }
                }
                else
                {
                    // A key without ';' gets a new 32-hex-digit GUID as InternalKey, but only when
                    // T also declares an Id property.
                    if (id != null)
                    {
                        ik.SetValue(model, Guid.NewGuid().ToString("N"));
                    }
                }
            }            
        }

        try
        {
            // If any insert throws, the transaction is rolled back and each row is inserted on its
            // own, with failing rows skipped. The DELETE above ran outside this transaction and
            // stays in effect.
            App.Database.Connection.RunInTransaction(() => {
                App.Database.Connection.InsertAll(models, true);
            });
        }
        catch (Exception)
        {
            foreach (T model in models)
            {
                try
                {
                    App.Database.Connection.Insert(model);

                }
                catch { }
            }
        }

        return models;
    }

    /// <summary>
    /// Fills keys the same way as TruncateAndAdd but deletes nothing. The batch is a plain insert,
    /// so if it fails, every row is written again with InsertOrReplace.
    /// </summary>
    public static List<T> MergeAll(List<T> models, string keyField)
    {
        String tableName = typeof(T).Name;
        PropertyInfo? lid = typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name.Contains("LocalGuid"));
        PropertyInfo? ik = typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name.Contains("InternalKey"));
        PropertyInfo? id = typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name.Equals("Id"));
        PropertyInfo? kf = typeof(T).GetTypeInfo().DeclaredProperties.ToList().Find(x => x.Name == keyField);
        foreach (T model in models)
        {
            String kfVal = kf.GetValue(model).ToString();            
            if (ik != null)
            {
                if (kfVal.Contains(";"))
                {
                    var ti = kfVal.Split(';')[1];
                    ik.SetValue(model, ti);
                    if (lid != null)
                    {
                        if (lid.GetValue(model) == null)
                        {
                            lid.SetValue(model, ti);
                        }
                    }
                }
                else
                {
                    if (id != null)
                    {
                        ik.SetValue(model, Guid.NewGuid().ToString("N"));
                    }
                }
            }
            
        }
        try
        {
            App.Database.Connection.RunInTransaction(() => {
                App.Database.Connection.InsertAll(models, true);
            });
        }
        catch (Exception)
        {
            foreach (T model in models)
            {
                try
                {
                    App.Database.Connection.InsertOrReplace(model);

                }
                catch { }
            }
        }
        return models;
    }

}
