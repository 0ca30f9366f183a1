/*
 * Stream extensions that compress or decompress a whole stream with Deflate into a new
 * MemoryStream, and read bytes into arrays, spans or memory. ReadAllBytes is the core loop:
 * compression, ReadBytesToEndAsSpan and the BinaryReader overload all go through it. The
 * compression helpers rewind their input first, so it must be seekable. Each returned MemoryStream
 * is left positioned at its end, so callers must seek back to 0 before reading it.
 */
using System.IO.Compression;

namespace PELVALIN.Utility.Extensions
{
    public static class StreamExtensions
    {

        #region Compression

        /// <summary>
        /// The final Deflate block is written when the using block disposes deflateStream, after
        /// the return value is taken but before the caller receives it; leaveOpen keeps
        /// memoryStream usable.
        /// </summary>
        public static MemoryStream CompressDeflateStream(this Stream streamToCompress)
        {
            var memoryStream = new MemoryStream();
            using (DeflateStream deflateStream = new DeflateStream(memoryStream, CompressionLevel.Optimal, leaveOpen: true))
            {
                // Compresses from the start, not from the current position; a non-seekable stream
                // throws NotSupportedException here.
                streamToCompress.Seek(0, SeekOrigin.Begin);
                
                var bytes = streamToCompress.ReadAllBytes();
                deflateStream.Write(bytes, 0, bytes.Length);
                deflateStream.Flush();
                memoryStream.Flush();
                return memoryStream;
            }
        }

        public static MemoryStream UncompressDeflateStream(this Stream streamToUncompress)
        {
            var memoryStream = new MemoryStream();
            streamToUncompress.Seek(0, SeekOrigin.Begin);
            // leaveOpen keeps the caller's input stream open after decompression.
            using (DeflateStream deflateStream = new DeflateStream(streamToUncompress, CompressionMode.Decompress, leaveOpen: true))
            {
                deflateStream.CopyTo(memoryStream);
                memoryStream.Flush();
                return memoryStream;
            }
        }

        #endregion

        /// <summary>
        /// Reads from the base stream's current position to its end.
        /// </summary>
        public static byte[] ReadAllBytes(this BinaryReader reader)
        {
            return reader.BaseStream.ReadAllBytes();
        }

        public static byte[] ReadAllBytes(this Stream reader)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Example: a 600-byte stream is read as 256, 256 and 88 bytes, and the next read
                // returns 0, which ends the loop.
                Span<byte> readBuffer = stackalloc byte[256];
                int bytesRead = 0;
                while ((bytesRead = reader.Read(readBuffer)) > 0)
                {
                    // Only the bytes filled by this read are copied, since a short read leaves old
                    // data in the rest of the buffer.
                    memoryStream.Write(readBuffer[..bytesRead]);
                }

                readBuffer.Clear();
                
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }

        public static ReadOnlySpan<byte> ReadBytesToEndAsSpan(this Stream reader)
        {
            var fullBytesArray = reader.ReadAllBytes();
            return new ReadOnlySpan<byte>(fullBytesArray);
        }

        /// <summary>
        /// Makes one Read call, which may return fewer bytes than asked for. Four bytes from the
        /// end, a request for 10 gives a 4-byte span. A negative count throws OverflowException.
        /// </summary>
        public static ReadOnlySpan<byte> ReadAsSpan(this Stream reader, int numBytesToRead)
        {
            var readBytesSpan = new byte[numBytesToRead].AsSpan();
            var numBytes = reader.Read(readBytesSpan);
            
            // The copy is needed because the next line zeroes readBytesSpan, which would otherwise
            // also zero the returned bytes.
            var ret = new ReadOnlySpan<byte>(readBytesSpan.Slice(0, numBytes).ToArray());
            readBytesSpan.Clear();
            
            return ret;
        }

        /// <summary>
        /// Async form of ReadAsSpan, with the same single read and a possible short result.
        /// </summary>
        public async static Task<ReadOnlyMemory<byte>> ReadAsMemoryAsync(this Stream reader, int numBytesToRead)
        {
            var readMemory = new byte[numBytesToRead].AsMemory();
            var numBytes = await reader.ReadAsync(readMemory);
            
            var ret = new ReadOnlyMemory<byte>(readMemory.Slice(0, numBytes).ToArray());
            readMemory.Span.Clear();
            
            return ret;
        }

        /// <summary>
        /// Async form of ReadAllBytes; it uses a heap buffer because stackalloc spans are not
        /// allowed in async methods.
        /// </summary>
        public async static Task<byte[]> ReadBytesToEndAsync(this Stream reader)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                Memory<byte> readBuffer = new byte[256];
                int bytesRead = 0;
                while ((bytesRead = await reader.ReadAsync(readBuffer)) > 0)
                {
                    memoryStream.Write(readBuffer.Span[..bytesRead]);
                }

                readBuffer.Span.Clear();
                
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
    }
}
