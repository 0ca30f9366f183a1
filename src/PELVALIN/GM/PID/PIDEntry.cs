/*
 * Holds a 16-bit PID paired with a one-byte length.
 */
namespace PELVALIN.GM.PID
{
    /// <summary>
    /// As a record, entries with equal fields compare equal.
    /// </summary>
    public record PIDEntry(ushort PID, byte PIDLength);
}
