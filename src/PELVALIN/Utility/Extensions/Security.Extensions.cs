/*
 * Byte-array extensions that hash with SHA-256, encrypt and decrypt with AES, and compress and
 * decompress with raw Deflate. Each one works fully in memory and returns a new array. Encryption
 * and decryption use the caller's Aes instance, so both must share the same key, IV, mode and
 * padding. Decryption reads its output through the StreamExtensions ReadAllBytes helper. Compress
 * and Decompress are inverses of each other.
 */
using System.IO.Compression;
using System.Security.Cryptography;

namespace PELVALIN.Utility.Extensions
{
    public static class SecurityExtensions
    {
        public static byte[] ComputeSHA256Hash(this byte[] buffer)
        {
            using SHA256 sha256ReferenceHash = SHA256.Create();
            // The result is always 32 bytes, whatever the input length, including empty input.
            return sha256ReferenceHash.ComputeHash(buffer);
        }

        /// <summary>
        /// The caller owns the Aes instance and disposes it; only its encryptor is created here.
        /// </summary>
        public static byte[] AesEncrypt(this byte[] buffer, Aes aes)
        {
            using MemoryStream memoryStream = new MemoryStream();
            using CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
            using BinaryWriter cryptoWriter = new BinaryWriter(cryptoStream);

            // The byte[] overload writes the raw bytes with no length prefix, so the ciphertext
            // covers the data alone.
            cryptoWriter.Write(buffer);
            cryptoWriter.Flush();
            // Writes the last padded block; without it the array would miss the final block. With
            // PKCS7 padding, 20 input bytes give 32 output bytes.
            cryptoStream.FlushFinalBlock();

            memoryStream.Flush();
            return memoryStream.ToArray();
        }

        public static byte[] AesDecrypt(this byte[] buffer, Aes aes)
        {
            using MemoryStream memoryStream = new MemoryStream(buffer);
            using CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Read);
            using BinaryReader cryptoReader = new BinaryReader(cryptoStream);
            // The BinaryReader overload reads its base stream, the CryptoStream, to the end, so
            // padding is removed as the final block is read.
            return cryptoReader.ReadAllBytes();
        }

        public static byte[] Compress(this byte[] buffer)
        {
            // The output is raw Deflate data with no zlib or gzip header.
            using (MemoryStream memoryStreamToCompress = new MemoryStream(buffer))
            using (MemoryStream memoryStreamOut = new MemoryStream())
            using (DeflateStream deflateStreamCompress = new DeflateStream(memoryStreamOut, CompressionMode.Compress))
            {
                memoryStreamToCompress.CopyTo(deflateStreamCompress);
                // Closing writes the final compressed block before ToArray; ToArray still works
                // after the output stream is closed.
                deflateStreamCompress.Close();
                memoryStreamOut.Flush();
                return memoryStreamOut.ToArray();
            }
        }

        public static byte[] Decompress(this byte[] buffer)
        {
            using (MemoryStream memoryStreamToDecompress = new MemoryStream(buffer))
            using (MemoryStream memoryStreamOut = new MemoryStream())
            using (DeflateStream deflateStreamDecompress = new DeflateStream(memoryStreamToDecompress, CompressionMode.Decompress))
            {
                // Input that is not valid raw Deflate data throws InvalidDataException here.
                deflateStreamDecompress.CopyTo(memoryStreamOut);
                deflateStreamDecompress.Flush();
                memoryStreamOut.Flush();
                return memoryStreamOut.ToArray();
            }
        }
    }
}
