/*
 * Reads the leading bytes of an array as big-endian unsigned 16, 32 and 64-bit integers, reads a
 * CryptoStream to its end, and compares two arrays element by element. Each integer converter
 * copies at most its type's width of leading bytes, passes the copy through
 * revIfSmallEndianPlatform, and then hands it to BitConverter. Bytes past that width are ignored.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Security.Cryptography;

namespace FSharp.Extensions;

/// <summary>
/// Module containg array extensions functions
/// </summary>
public static partial class Array {

    /// <summary>
    /// Converts byte[] to UInt16
    /// Makes the byte array endian-safe
    /// </summary>
    /// <param name="arr">The array to convert</param>
    public static ushort toUInt16(byte[] arr) {
        
        const int startIndex = 0;
        int endIndex = 1;

        // With two or more bytes only arr[0] and arr[1] are copied. A shorter array moves endIndex
        // to its last index, so the loop never reads past the end.
        if(1 >= arr.Length) {
            endIndex = arr.Length - 1;
        }

        int count = endIndex - startIndex + 1;

        // With an empty array endIndex is -1, so count would already be 0. The clamp keeps new
        // byte[count] from ever getting a negative size.
        if(count < 0) {
            count = 0;
        }

        byte[] uIn16Bytes = new byte[count];

        for(int i=startIndex; i <= endIndex; i++) {
            uIn16Bytes[i - startIndex] = arr[i];
        }

        // Example: {0x01, 0x02} is reversed to {0x02, 0x01} on a little-endian platform, and
        // BitConverter returns 0x0102, which is 258.
        return System.BitConverter.ToUInt16(revIfSmallEndianPlatform(uIn16Bytes), 0);
    }

    /// <summary>
    /// Converts byte[] to UInt32
    /// Makes the byte array endian-safe
    /// </summary>
    /// <param name="arr">The array to convert</param>
    public static uint toUInt32(byte[] arr) {
        
        const int startIndex = 0;
        int endIndex = 3;

        // Same scheme as toUInt16, but it copies up to four leading bytes.
        if(3 >= arr.Length) {
            endIndex = arr.Length - 1;
        }
        
        int count = endIndex - startIndex + 1;

        if(count < 0) {
            count = 0;
        }

        byte[] uIn32Bytes = new byte[count];

        for(int i=startIndex; i <= endIndex; i++) {
            uIn32Bytes[i - startIndex] = arr[i];
        }

        return System.BitConverter.ToUInt32(revIfSmallEndianPlatform(uIn32Bytes), 0);
    }

    /// <summary>
    /// Converts byte[] to UInt64
    /// Makes the byte array endian-safe
    /// </summary>
    /// <param name="arr">The array to convert</param>
    public static ulong toUInt64(byte[] arr) {
        const int startIndex = 0;
        int endIndex = 7;

        // Same scheme again, with up to eight leading bytes.
        if(7 >= arr.Length) {
            endIndex = arr.Length - 1;
        }
        
        int count = endIndex - startIndex + 1;

        if(count < 0) {
            count = 0;
        }

        byte[] uIn64Bytes = new byte[count];

        for(int i=startIndex; i <= endIndex; i++) {
            uIn64Bytes[i - startIndex] = arr[i];
        }

        return System.BitConverter.ToUInt64(revIfSmallEndianPlatform(uIn64Bytes), 0);
    }

    /// <summary>
    /// The bytes are taken as big-endian: on a little-endian platform a reversed copy is returned,
    /// otherwise the array itself.
    /// </summary>
    internal static byte[] revIfSmallEndianPlatform(byte[] arr) {
        // Reversing puts the most significant first byte last, which is where little-endian
        // BitConverter expects it.
        return System.BitConverter.IsLittleEndian ? ArrayModule.Reverse<byte>(arr) : arr;
    }

    /// <summary>
    /// dataRead is a prefix: the decrypted bytes are appended after whatever it already holds.
    /// </summary>
    internal static byte[] ReadStreamToEnd(CryptoStream csDecrypt, byte[] dataRead) {
        while(true) {
            // A fresh 20000-byte buffer is made on every pass, so later reads cannot overwrite
            // data that was already appended.
            byte[] buffer = Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<byte>(20000);
            int numBytes = csDecrypt.Read(buffer, 0, 20000);

            // A Read result of 0 marks the end of the stream. Any positive count is taken as data,
            // even if it is short.
            if(numBytes == 0) {
                return dataRead;
            }

            // Take keeps only the bytes actually read. Append builds a new array each time, so the
            // total grows chunk by chunk.
            dataRead = Microsoft.FSharp.Collections.ArrayModule.Append<byte>(
                dataRead,
                Microsoft.FSharp.Collections.ArrayModule.Take<byte>(numBytes, buffer));
        }
    }

    /// <summary>
    /// This tells F# callers that the method takes two curried arguments of one value each.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static bool isSame<T>(T[] array1, T[] array2) {
        // Null arguments throw and are caught below, so they yield false like any other exception.
        try {
            if(array1 == null) {
                throw new System.ArgumentNullException(nameof(array1));
            }

            if(array2 == null) {
                throw new System.ArgumentNullException(nameof(array2));
            }

            var result = 0;
            int array1Len = array1.Length;
            int array2Len = array2.Length;
            int i = 0;
            result = 0;

            // Only the shorter length is compared, which keeps the indexing in bounds. The loop
            // stops at the first pair that GenericEquality finds unequal.
            if (array1Len < array2Len)
            {
                while (i < array1.Length && result == 0)
                {
                    var value = array1[i];
                    var value2 = array2[i];

                    result = (!LanguagePrimitives.GenericEquality<T>(value, value2) ? 1 : 0);
                    i = i + 1;
                }
            }
            else
            {
                while (i < array2.Length && result == 0)
                {
                    var value3 = array1[i];
                    var value4 = array2[i];

                    result = (!LanguagePrimitives.GenericEquality<T>(value3, value4) ? 1 : 0);
                    i = i + 1;
                }
            }
            
            // A matching prefix is not enough: {1,2} against {1,2,3} matches on both compared
            // elements but returns false because the lengths differ.
            if (result == 0)
            {
                if (array1Len != array2Len)
                {
                    if (array1Len >= array2Len)
                    {
                        return false;
                    }

                    return false;
                }

                return true;
            }

            return false;
        }
        catch (System.Exception) {
            return false;
        }
    }

}
