/*
 * Four named failure reasons for opening a file, with explicit numeric codes zero to three.
 */
namespace PELVALIN.Utility.Extensions
{
    public enum FileOpenFailureReason
    {
        InitialOpenFailed = 0x00,
        TFXParseFailed = 0x01,
        TRTParseFailed = 0x02,
        NotTFX = 0x3
    }
}
