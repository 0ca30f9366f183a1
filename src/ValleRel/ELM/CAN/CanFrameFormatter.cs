using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace ValleRel.ELM.CAN
{
    [AutoOpen]
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class CanFrameFormatter
    {
        [DebuggerNonUserCode]
        internal static void WriteHexByte(FSharpList<byte[]> frameList, FSharpRef<int> x, FSharpRef<int> y, string b)
        {
            // A hex pair that fails to parse is stored as zero rather than rejected, so malformed
            // input yields a zero byte in the frame.
            FSharpOption<byte> parsed = FUtilLib.Parse.tryParseHexToByte(b);
            frameList[y.contents][x.contents] = parsed != null ? parsed.Value : (byte)0;

            // The first frame holds six bytes (x 0 to 5) and every later frame seven (x 0 to 6);
            // e.g. after x reaches 5 in frame 0, the next byte goes to frame 1 at x 0.
            int lastIndex = y.contents == 0 ? 5 : 6;
            if (x.contents == lastIndex)
            {
                // Moving past the last slot advances to the next frame; the caller must supply
                // enough frames in frameList or the next write indexes past the list.
                y.contents = y.contents + 1;
                x.contents = 0;
            }
            else
            {
                x.contents = x.contents + 1;
            }
        }

        /// <summary>
        /// An ST adapter hands back a reassembled multi-frame answer as one line of bytes. A line
        /// longer than one frame (7 bytes) is put back into ELM's multi-frame form: the length in
        /// hex ("014"), then the frame lines, six bytes in the first and seven in each later one.
        /// Shorter lines, and lines that are not bytes at all ("NO DATA"), stay as they are.
        /// </summary>
        public static FSharpList<string> convertSTPXLine(string item)
        {
            string[] bytes = item.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int n = bytes.Length;
            if (n <= 7)
            {
                return FSharpList<string>.Cons(item, FSharpList<string>.Empty);
            }
            System.Collections.Generic.List<byte[]> frames = new System.Collections.Generic.List<byte[]> { new byte[6] };
            for (int left = n - 6; left > 0; left -= 7)
            {
                frames.Add(new byte[Math.Min(7, left)]);
            }
            FSharpList<byte[]> frameList = ListModule.OfSeq(frames);
            FSharpRef<int> x = new FSharpRef<int>(0);
            FSharpRef<int> y = new FSharpRef<int>(0);
            foreach (string b in bytes)
            {
                WriteHexByte(frameList, x, y, b);
            }
            return FSharpList<string>.Cons(n.ToString("X3"), ListModule.Map(HexLineFormatter.Formatter, frameList));
        }

        /// <summary>
        /// Each reply line may expand to several output lines, so the results are concatenated in
        /// input order.
        /// </summary>
        public static FSharpList<string> convertSTPXResponse(FSharpList<string> s) => 
            ListModule.Collect(ResponseSplitter.Splitter, s);

        [Serializable]
        internal sealed class SpaceJoiner : OptimizedClosures.FSharpFunc<string, string, string>
        {
            [DebuggerNonUserCode]
            internal SpaceJoiner()
            {
            }

            /// <summary>
            /// Every element is followed by a space, so a fold with this leaves a trailing space.
            /// </summary>
            public override string Invoke(string acc, string elem) => 
                acc + elem + " ";

            internal static readonly SpaceJoiner Joiner = new SpaceJoiner();
        }

        [Serializable]
        internal sealed class HexLineFormatter : FSharpFunc<byte[], string>
        {
            [DebuggerNonUserCode]
            internal HexLineFormatter()
            {
            }

            /// <summary>
            /// Every line gets the same "0: " prefix, and each byte is written as two uppercase hex
            /// digits plus a space.
            /// </summary>
            public override string Invoke(byte[] li) => 
                "0: " + 
                    FUtilLib.Parse.bytesToHexStringFmt(li, 
                        new PrintfFormat<FSharpFunc<byte, string>, Unit, string, string, byte>("%02X "));

            internal static readonly HexLineFormatter Formatter = new HexLineFormatter();
        }

        [Serializable]
        internal sealed class ResponseSplitter : FSharpFunc<string, FSharpList<string>>
        {
            [DebuggerNonUserCode]
            internal ResponseSplitter()
            {
            }

            public override FSharpList<string> Invoke(string item) =>
                CanFrameFormatter.convertSTPXLine(item);

            internal static readonly ResponseSplitter Splitter = new ResponseSplitter();
        }
    }
}
