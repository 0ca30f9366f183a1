/*
 * Adapts a SQLiteLocalStore to ILocalStoreTable. Each method opens a fresh connection through the
 * store's openAndAct and passes it, with this table's id, to the matching SQLiteFunctions call.
 */
namespace LocalStoreHelpers;

using System;
using PELVALIN.Storage.LocalStore;

internal static class StoreDelegates
{
    [Serializable]
    internal sealed class SQLiteLocalStoreTable : ILocalStoreTable
    {
        public SQLiteLocalStore store;
        public Guid tableId;

        T ILocalStoreTable.GetValue<T>(string key)
        {
            return store.openAndAct(db => SQLiteFunctions.getValue<T>(db, store.aesProvider, tableId, key));
        }

        void ILocalStoreTable.PutValue<T>(string key, T item)
        {
            store.openAndAct(db => SQLiteFunctions.putValue<T>(db, store.aesProvider, tableId, key, item));
        }

        void ILocalStoreTable.DeleteValue(string key)
        {
            // No AES provider is passed here because deleting only flags rows and never reads or
            // writes stored data.
            store.openAndAct(db => SQLiteFunctions.deleteValue(db, tableId, key));
        }
    }
}
