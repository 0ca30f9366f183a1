/*
 * Tests the byte, stream and file extension methods in PELVALIN.Utility.Extensions: compression
 * and deflate streams, AES encryption, SHA-256 hashing, stream read helpers, span helpers and file
 * writing. Text is 900 bytes of one repeated 15-character phrase, so it compresses well. Data is
 * 600 bytes counting 0 to 255 and wrapping, so any slice is easy to check.
 */
using System.Security.Cryptography;
using System.Text;
using PELVALIN.Utility.Extensions;
using Xunit;

namespace PELVALIN.Tests;

public class UtilityExtensionsTests
{
    static readonly byte[] Text = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("pelvalin block ", 60)));
    static readonly byte[] Data = Enumerable.Range(0, 600).Select(i => (byte)i).ToArray();

    [Fact]
    public void CompressShrinksAndDecompressRestores()
    {
        var packed = Text.Compress();
        // Under a quarter means fewer than 225 of the 900 bytes.
        Assert.True(packed.Length < Text.Length / 4);
        Assert.Equal(Text, packed.Decompress());
        // A finished stream ends at its final block; an unfinished one reads on into what follows.
        Assert.Equal(Text, packed.Concat(new byte[] { 0x4B, 0x04, 0x00 }).ToArray().Decompress());
    }

    [Fact]
    public void DeflateStreamsRoundTripFromAnyPosition()
    {
        // The source starts at its end, and the packed stream comes back positioned at its end.
        // The round trip still restores all 900 bytes, so both methods read their input from the
        // start.
        var src = new MemoryStream(Text) { Position = Text.Length };
        var packed = src.CompressDeflateStream();
        Assert.Equal(packed.Length, packed.Position);
        Assert.Equal(Text, packed.UncompressDeflateStream().ToArray());
    }

    /// <summary>
    /// The same byte always gives the same 32-byte key, so Key(1) twice encrypts and decrypts
    /// alike.
    /// </summary>
    static Aes Key(byte k) { var a = Aes.Create(); a.Key = Enumerable.Repeat(k, 32).ToArray(); a.IV = new byte[16]; return a; }

    [Fact]
    public void AesRoundTripsAndRejectsWrongKey()
    {
        var secret = Data[..20];
        var cipher = secret.AesEncrypt(Key(1));
        Assert.Equal(32, cipher.Length); // 20 bytes padded to two 16-byte blocks
        Assert.Equal(secret, cipher.AesDecrypt(Key(1)));
        Assert.Throws<CryptographicException>(() => cipher.AesDecrypt(Key(2)));
    }

    [Fact]
    public void Sha256OfAbcIsTheKnownDigest() =>
        Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD",
            Convert.ToHexString(Encoding.ASCII.GetBytes("abc").ComputeSHA256Hash()));

    [Fact]
    public void ReadHelpersReadFromThePositionOn()
    {
        var s = new MemoryStream(Data) { Position = 15 };
        // From 15 that is 585 bytes: two full chunks and 73 more.
        Assert.Equal(Data[15..], s.ReadAllBytes()); // several 256-byte chunks, short last one
        // Unlike the deflate helpers, these read from the position set, not from the start.
        s.Position = 300;
        Assert.Equal(Data[300..], s.ReadBytesToEndAsync().Result);
        s.Position = 500;
        Assert.Equal(Data[500..], new BinaryReader(s).ReadAllBytes());
        s.Position = 550;
        Assert.Equal(Data[550..], s.ReadBytesToEndAsSpan().ToArray());
        s.Position = 595;
        // From 595 only 5 bytes remain, so 5 come back; likewise 3 from 597.
        Assert.Equal(Data[595..], s.ReadAsSpan(10).ToArray()); // trimmed to what was there
        s.Position = 597;
        Assert.Equal(Data[597..], s.ReadAsMemoryAsync(10).Result.ToArray());
    }

    [Fact]
    public void SpanConcatAndAscii()
    {
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, new Span<byte>(new byte[] { 1, 2, 3 }).Concat(new Span<byte>(new byte[] { 4, 5 })).ToArray());
        // 0x80 is outside ASCII and becomes '?'.
        Assert.Equal("AB?", new ReadOnlySpan<byte>(new byte[] { 0x41, 0x42, 0x80 }).ToASCIIString());
    }

    [Fact]
    public void WriteToFileReplacesTheWholeFile()
    {
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, Data);
            Text[..5].WriteToFile(path);
            // The file now holds just the 5 bytes, so the earlier 600 are truncated rather than
            // overwritten in place.
            Assert.Equal(Text[..5], File.ReadAllBytes(path));
        }
        finally { File.Delete(path); }
    }
}
