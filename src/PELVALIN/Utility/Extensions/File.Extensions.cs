/*
 * Adds an extension that writes a byte array to a file, replacing any existing contents.
 */
using System.IO.Compression;

namespace PELVALIN.Utility.Extensions
{
    public static class FileExtensions
    {
        public static void WriteToFile(this byte[] data, string filename)
        {
            File.WriteAllBytes(filename, data);
        }
    }
}
