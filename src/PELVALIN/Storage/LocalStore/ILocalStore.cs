/*
 * Declares the store contract: a store hands out key-value tables by Guid and manages its database
 * file, and each table reads, writes and deletes typed values by string key.
 */
namespace PELVALIN.Storage.LocalStore;

using System.Text.Json;
using SQLite;
using System;
using Microsoft.FSharp.Core;
using System.Security.Cryptography;

public interface ILocalStore
{
    ILocalStoreTable GetTable(Guid tableId);
    ILocalStoreTable GetDefaultTable();

    void PurgeDatabaseFile();

    void TestDatabaseAccess(bool isAutoPurge = false);
}

public interface ILocalStoreTable
{
    T GetValue<T>(string key);
    void PutValue<T>(string key, T value);
    void DeleteValue(string key);
}
