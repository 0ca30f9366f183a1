/*
 * Tests the SQLite-backed local store through its ILocalStore and table interfaces: replacing and
 * deleting values, optional AES encryption of stored values, separation between tables, and a
 * database check that either throws or deletes a damaged file. xUnit makes a new instance per
 * test, so each test gets its own temporary database path and key, and Dispose removes the file.
 */
namespace PELVALIN.Tests;

using System.Security.Cryptography;
using PELVALIN.Storage.LocalStore;
using SQLite;
using Xunit;

public class LocalStoreTests : IDisposable
{
    readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    readonly Aes aes = Aes.Create();

    public void Dispose() { aes.Dispose(); File.Delete(path); }

    [Theory, InlineData(false), InlineData(true)]
    public void PutGetNewestWinsAndDeleteOrMissingThrows(bool keyed)
    {
        var t = ((ILocalStore)new SQLiteLocalStore(path, Guid.NewGuid(), keyed ? aes : null)).GetDefaultTable();
        t.PutValue("k", new[] { "old-marker" });
        t.PutValue("k", new[] { "new-marker" });
        Assert.Equal(new[] { "new-marker" }, t.GetValue<string[]>("k"));
        // With no key the JSON text of the value shows in the file; with a key it does not.
        Assert.Equal(!keyed, File.ReadAllText(path).Contains("[\"new-marker\"]"));
        t.DeleteValue("k");
        // A deleted key reads the same as one never stored.
        Assert.Throws<InvalidOperationException>(() => t.GetValue<string[]>("k"));
        Assert.Throws<InvalidOperationException>(() => t.GetValue<int>("missing"));
    }

    [Fact]
    public void TablesKeepApart()
    {
        var id = Guid.NewGuid();
        ILocalStore store = new SQLiteLocalStore(path, id);
        ILocalStoreTable a = store.GetDefaultTable(), b = store.GetTable(Guid.NewGuid());
        a.PutValue("k", 1);
        b.PutValue("k", 2);
        Assert.Equal(1, store.GetTable(id).GetValue<int>("k")); // the default table is the id given
        a.DeleteValue("k");
        Assert.Equal(2, b.GetValue<int>("k"));
        Assert.Throws<InvalidOperationException>(() => a.GetValue<int>("k"));
    }

    [Fact]
    public void TestDatabaseAccessFailsOrPurgesAndPurgeDeletesFile()
    {
        ILocalStore store = new SQLiteLocalStore(path, Guid.NewGuid());
        store.GetDefaultTable().PutValue("k", 1);
        store.TestDatabaseAccess();
        store.PurgeDatabaseFile();
        Assert.False(File.Exists(path));
        // 4096 bytes of text replace the database, so opening it fails.
        File.WriteAllText(path, new string('x', 4096));
        Assert.Throws<SQLiteException>(() => store.TestDatabaseAccess());
        Assert.True(File.Exists(path));
        // With true the check deletes the unreadable file instead of throwing.
        store.TestDatabaseAccess(true);
        Assert.False(File.Exists(path));
    }
}
