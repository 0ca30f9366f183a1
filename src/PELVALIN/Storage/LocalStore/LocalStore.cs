/*
 * Persists typed values as rows of one SQLite table, told apart by table Guid and string key, and
 * optionally AES-encrypted. SQLiteLocalStore hands out table objects and opens a new connection
 * for each operation through openAndAct, while the static SQLiteFunctions do the row work. Nothing
 * is updated in place: putValue appends a row, getValue reads the live row with the highest id,
 * and deleteValue flags the live rows as deleted, so older rows stay in the file.
 */
using System;
using System.Linq;
using System.Text.Json;
using SQLite;
using System.Text;
using System.Security.Cryptography;
using PELVALIN.Utility.Extensions;
using LocalStoreHelpers;

namespace PELVALIN.Storage.LocalStore;

[Serializable]
[Table("localstoretableentry")]
public partial class LocalStoreTableEntry
{
    /// <summary>
    /// The column attributes sit on the properties below, which read and write these fields.
    /// </summary>
    internal int entryId;
    internal string? entryKey;
    internal Guid entryTableId;
    internal bool entryDeleted;
    internal DateTime entryTimestamp;
    internal string? entryData;

    [PrimaryKey]
    [AutoIncrement]
    [Column("id")]
    public int Id { get => entryId; set => entryId = value; }

    [Column("key")]
    public string? Key { get => entryKey; set => entryKey = value; }

    [Column("tableid")]
    public Guid TableId { get => entryTableId; set => entryTableId = value; }

    [Column("deleted")]
    public bool IsDeleted { get => entryDeleted; set => entryDeleted = value; }

    [Column("timestamp")]
    public DateTime Timestamp { get => entryTimestamp; set => entryTimestamp = value; }

    [Column("data")]
    public string? Data { get => entryData; set => entryData = value; }

    /// <summary>
    /// The timestamp is taken in UTC when the entry is built, and Id stays 0 until the
    /// AutoIncrement column assigns it on insert.
    /// </summary>
    public static LocalStoreTableEntry Create(string key, Guid tableId, bool deleted, string data) =>
        new LocalStoreTableEntry { Key = key, TableId = tableId, IsDeleted = deleted, Timestamp = DateTime.UtcNow, Data = data };
}

[Serializable]
public partial class SQLiteLocalStore : ILocalStore
{
    internal Action? purgeDbFileAction;
    internal string? databaseString;
    internal Guid defaulttableid;
    internal Aes? aesProvider;

    /// <summary>
    /// Without an AES provider values are stored as plain JSON; purging deletes the database file.
    /// </summary>
    public SQLiteLocalStore(string databasePath, Guid defaultTableId, Aes aesProvider = null)
    {
        this.databaseString = databasePath;
        this.defaulttableid = defaultTableId;
        this.aesProvider = aesProvider;
        // The delegate captures the constructor's path, so purging deletes that file even if
        // databaseString is changed later.
        this.purgeDbFileAction = () => System.IO.File.Delete(databasePath);
    }

    /// <summary>
    /// Each call opens its own connection, makes sure the entry table exists, runs the action and
    /// closes the connection.
    /// </summary>
    internal T openAndAct<T>(Func<SQLiteConnection, T> action)
    {
        using var db = new SQLiteConnection(databaseString);
        // This runs on every open, so a new or purged file gets the entry table before the action
        // touches it.
        db.CreateTable<LocalStoreTableEntry>();
        return action(db);
    }

    /// <summary>
    /// Wraps the action so it can reuse the generic overload; the true it returns is discarded.
    /// </summary>
    internal void openAndAct(Action<SQLiteConnection> action) => openAndAct(db => { action(db); return true; });

    /// <summary>
    /// Tables share the one entry table and differ by their id column, so a table exists once the
    /// entry table does.
    /// </summary>
    internal Guid getOrCreateTableId(Guid tableId) => openAndAct(db => tableId);

    ILocalStoreTable ILocalStore.GetTable(Guid tableId)
    {
        // The returned id is ignored; the call only opens the file and makes sure the entry table
        // exists.
        this.getOrCreateTableId(tableId);

        return new StoreDelegates.SQLiteLocalStoreTable { store = this, tableId = tableId };
    }

    /// <summary>
    /// The cast is needed because the interface members are implemented explicitly.
    /// </summary>
    ILocalStoreTable ILocalStore.GetDefaultTable() => ((ILocalStore)this).GetTable(defaulttableid);

    void ILocalStore.PurgeDatabaseFile()
    {
        this.purgeDbFileAction?.Invoke();
    }
    void ILocalStore.TestDatabaseAccess(bool isAutoPurge) {
        try
        {
            this.openAndAct(
                db =>
                {
                    // Counting rows serves as a probe that the file opens and the table can be
                    // queried.
                    db.Table<LocalStoreTableEntry>().Count();
                });
        }
        catch (Exception exc)
        {
            // With auto-purge the error is swallowed and the file is deleted, so the next
            // openAndAct starts from a fresh file.
            if (isAutoPurge)
            {
                ((ILocalStore)this).PurgeDatabaseFile();
            }
            else
            {
                throw exc;
            }
        }
           
    }
}

public static class SQLiteFunctions
{

    public static T getValue<T>(SQLiteConnection db, Aes? csp, Guid tableId, string key)
    {
        // AsEnumerable pulls every row into memory before filtering. If the key was put twice, as
        // ids 3 and 7, the descending order makes row 7 win.
        LocalStoreTableEntry? probe = db.Table<LocalStoreTableEntry>().AsEnumerable()
                .Where(entry => entry.TableId.Equals(tableId))
                .Where(entry => entry.IsDeleted != true)
                .Where(entry => string.Equals(entry.Key, key))
                .OrderByDescending(entry => entry.Id)
                .FirstOrDefault();

        string? json;
        if (probe==null)            
        {
            // A missing key and a key whose rows are all flagged deleted both end here rather than
            // returning a default value.
            throw new InvalidOperationException("The value could not be found.");
        }
        else
            json = probe.Data;

        if (csp != null)
        {
            // This reverses putValue: Base64 text back to encrypted bytes, then decryption, then
            // UTF-8 JSON.
            byte[]? enc = Convert.FromBase64String(json);
            var bytesDec = enc.AesDecrypt(csp);

            json = Encoding.UTF8.GetString(bytesDec,0,bytesDec.Length);
        }

        return JsonSerializer.Deserialize<T>(json);
    }

    public static void putValue<T>(SQLiteConnection db, Aes? csp, Guid tableId, string key, T item)
    {
        var data = "";
        if (csp == null)
        {
            data = JsonSerializer.Serialize(item);
        }
        else
        {
            // Encrypted bytes are Base64-encoded so they fit the text data column; without a
            // provider the JSON text is stored as is.
            var bytes = JsonSerializer.SerializeToUtf8Bytes(item);
            var bytesEnc = bytes.AesEncrypt(csp);


            data = Convert.ToBase64String(bytesEnc);
        }

        // Always inserts a new row; earlier rows for the key stay and are only shadowed by the
        // higher id.
        var entry = LocalStoreTableEntry.Create(key, tableId, false, data);
        db.Insert(entry);
    }

    public static void deleteValue(SQLiteConnection db, Guid tableId, string key)
    {
        var tquery = db.Table<LocalStoreTableEntry>().AsEnumerable();

        // The Select sets IsDeleted as UpdateAll enumerates it, so every live row for the key is
        // flagged; if none match, nothing is updated.
        var entries = tquery.Where(entry => string.Equals(entry.Key, key))
            .Where(entry => entry.IsDeleted != true)
            .Where(entry => entry.TableId.Equals(tableId))
            .Select(entry => { entry.IsDeleted = true; return entry; });

        db.UpdateAll(entries);
    }

}
