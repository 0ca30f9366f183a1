/*
 * Converts between hex text, byte lists and big integers using F# option, list and printf types.
 * The try-parse functions return an option whose None is null. hexStringtoBytes builds on the byte
 * parser, bytesToHexStringFmt folds a printf format over the bytes, and bigintToBytes produces a
 * 16-byte big-endian list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Numerics;

namespace FUtilLib {
    public static partial class Parse {
        public static FSharpOption<byte> tryParseHexToByte(String s) {
            byte r;
            // Accepts hex digits in either case plus surrounding whitespace, with no prefix or
            // sign; " ff " gives 255, while "100" overflows a byte and yields None.
            var testPassed = byte.TryParse(s, System.Globalization.NumberStyles.HexNumber | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite, System.Globalization.CultureInfo.InvariantCulture, out r);
            return tryParseHexTo<byte>(testPassed, r);
        }
        public static FSharpOption<uint> tryParseHexToUInt32(String s) {
            uint r;
            var testPassed = uint.TryParse(s, System.Globalization.NumberStyles.HexNumber | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite, System.Globalization.CultureInfo.InvariantCulture, out r);
            return tryParseHexTo<uint>(testPassed, r);
        }

        /// <summary>
        /// Some v when the parse succeeded, else None.
        /// </summary>
        internal static FSharpOption<T> tryParseHexTo<T>(bool ok, T v) {
            return ok ? FSharpOption<T>.Some(v) : null;
        }

        public static string bytesToHexStringFmt(IEnumerable<byte> b, PrintfFormat<FSharpFunc<byte, String>, Unit, String, String> fmt) {
            return SeqModule.Fold<byte, String>(new HexByteAppender(fmt), "", b);
        }
        public static FSharpList<byte> hexStringtoBytes(String ss) {
            // Splits on single spaces and drops only a final empty token, so "0A FF " gives [10;
            // 255] and "" gives an empty list; any other unparsable token, including one left by a
            // double space, makes .Value throw.
            FSharpList<string> parts = ArrayModule.ToList<string>(ss.Split(' '));
            return ListModule.Map<String, byte>(FSharpFunc<String, byte>.FromConverter(st => tryParseHexToByte(st).Value),
                ListModule.Last<string>(parts).Equals("") ?
                    ListModule.Take<string>(parts.Length - 1, parts)
                        : parts);
        }

        public static FSharpList<byte> bigintToBytes(BigInteger bi) {
            byte[] b = bi.ToByteArray();
            byte[] a = ArrayModule.Replicate<byte>(16, 0);
            Array.Copy(b, a, b.Length);
            // ToByteArray is little-endian, so the zero-padded array is reversed: 258 ([02; 01])
            // becomes 14 zero bytes then 01 02; more than 16 bytes makes Array.Copy throw.
            return SeqModule.ToList<byte>(a.Reverse());
        }

        [Serializable]
        private sealed class HexByteAppender : OptimizedClosures.FSharpFunc<String, byte, String> {
            public PrintfFormat<FSharpFunc<byte, String>, Unit, String, String> fmt;

            internal HexByteAppender(PrintfFormat<FSharpFunc<byte, String>, Unit, String, String> fmt) {
                this.fmt = fmt;
            }
            public override String Invoke(String acc, byte elem) {
                return acc + ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<byte, String>>(fmt).Invoke(elem);
            }
        }
    }
}
