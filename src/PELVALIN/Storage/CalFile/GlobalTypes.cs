/*
 * Declares three enums; only the container type is a bit-flag set, so its values combine.
 */
using System;

namespace PELVALIN.Storage.CalFile
{
    /// <summary>
    /// Each value is a distinct power of two, so Signed | Encrypted equals 5.
    /// </summary>
    [Flags]
    public enum CalFileContainerType
    {
        Signed = 1,
        Compressed = 2,
        Encrypted = 4
    }

    public enum CalOriginator
    {
        OE = 0,
        PELVALIN = 1
    }
}

namespace PELVALIN.GM
{
    public enum ECUType
    {
        E88_9099 = 0,
        E01 = 1,
        T93 = 2
    }
}
