using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace ValleRel.ELM
{
    /// <summary>
    /// Helpers for the adapter's reply lines.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Util
    {
        /// <summary>
        /// The characters a reply line may hold: printable ASCII. The prompt '>' ends the read
        /// before this list is consulted.
        /// </summary>
        public static FSharpList<char> validELMChars { get; } = ListModule.Initialize(95, FuncConvert.FromFunc((int i) => (char)(' ' + i)));

        /// <summary>
        /// Adds the line just read after the lines before it, unless it is empty or blank.
        /// </summary>
        public static FSharpList<string> stripEmptyEntries(FSharpList<string> resps, string resp) =>
            string.IsNullOrWhiteSpace(resp) ? resps : ListModule.Append(resps, FSharpList<string>.Cons(resp, FSharpList<string>.Empty));

        /// <summary>
        /// Drops the "STOPPED" lines the adapter sends when a character interrupts its reply.
        /// </summary>
        public static FSharpAsync<FSharpResult<FSharpList<string>, Exception>> stripStopped(FSharpList<string> resplist) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpResult<FSharpList<string>, Exception>.NewOk(ListModule.Filter(FuncConvert.FromFunc((string s) => !string.Equals(s, "STOPPED")), resplist)));

        /// <summary>
        /// Drops the adapter's echo of the command that was written.
        /// </summary>
        public static FSharpAsync<FSharpResult<FSharpList<string>, Exception>> stripCmd(string cmd, FSharpList<string> resplist) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpResult<FSharpList<string>, Exception>.NewOk(ListModule.Filter(FuncConvert.FromFunc((string s) => !string.Equals(s, cmd)), resplist)));

        /// <summary>
        /// The reply lines of a raw OK status; None for any other status.
        /// </summary>
        public static FSharpOption<IEnumerable<string>> unwrapRawResponse(CAN.CANStatus res) =>
            res is CAN.CANStatus.CAN_ResponseRAWOK raw ? FSharpOption<IEnumerable<string>>.Some(raw.item) : null;

        /// <summary>
        /// Splits a frame line into its hex byte tokens, e.g. "0: 41 00 BE " gives ["41"; "00"; "BE"]:
        /// the frame index ("0:") and empty tokens go.
        /// </summary>
        public static FSharpList<string> formatCANResponse(string s) =>
            ListModule.Filter(FuncConvert.FromFunc((string t) => !t.EndsWith(":")), ArrayModule.ToList(s.Split(' ', StringSplitOptions.RemoveEmptyEntries)));

        /// <summary>
        /// The bytes of hex tokens; None when any token is no hex byte or there are none.
        /// </summary>
        public static FSharpOption<IEnumerable<byte>> stringSeqToByteSeq(IEnumerable<string> ss)
        {
            FSharpList<FSharpOption<byte>> bytes = ListModule.Map(FuncConvert.FromFunc((string t) => FUtilLib.Parse.tryParseHexToByte(t)), SeqModule.ToList(ss));
            return bytes.IsEmpty || ListModule.Exists(FuncConvert.FromFunc((FSharpOption<byte> b) => b == null), bytes) ? null : FSharpOption<IEnumerable<byte>>.Some(ListModule.Map(FuncConvert.FromFunc((FSharpOption<byte> b) => b.Value), bytes));
        }
    }
}
