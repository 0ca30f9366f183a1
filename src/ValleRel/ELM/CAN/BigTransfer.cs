using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace ValleRel.ELM.CAN
{
    [AutoOpen]
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class BigTransfer
    {
        /// <summary>
        /// Takes one multi-frame transfer in ELM's form off the front of the reply: a line with the
        /// payload length in hex ("014"), then frame lines "0: ...", "1: ..." (the index runs 0-F
        /// and wraps). The frames' bytes, cut to the length, come back with the lines after them as
        /// raw OK. Anything else gives None and res unchanged.
        /// </summary>
        public static BigTransferResult<FSharpOption<IEnumerable<byte>>, CANStatus> removeBigTransfer(CANStatus res)
        {
            FSharpOption<IEnumerable<string>> lines = Util.unwrapRawResponse(res);
            FSharpList<string> rest = lines == null ? FSharpList<string>.Empty : SeqModule.ToList(lines.Value);
            FSharpOption<uint> length = rest.IsEmpty || rest.Head.Trim().Length > 3 ? null : FUtilLib.Parse.tryParseHexToUInt32(rest.Head);
            if (length == null || rest.Tail.IsEmpty || !isFrameLine(rest.Tail.Head))
            {
                return new BigTransferResult<FSharpOption<IEnumerable<byte>>, CANStatus>(null, res);
            }
            int len = (int)length.Value;
            List<byte> payload = new List<byte>();
            rest = rest.Tail;
            while (payload.Count < len && !rest.IsEmpty && isFrameLine(rest.Head))
            {
                FSharpOption<IEnumerable<byte>> bytes = Util.stringSeqToByteSeq(Util.formatCANResponse(rest.Head));
                if (bytes == null)
                {
                    return new BigTransferResult<FSharpOption<IEnumerable<byte>>, CANStatus>(null, res);
                }
                payload.AddRange(bytes.Value);
                rest = rest.Tail;
            }
            // Frames that stop short of the announced length are no complete transfer.
            if (payload.Count < len)
            {
                return new BigTransferResult<FSharpOption<IEnumerable<byte>>, CANStatus>(null, res);
            }
            return new BigTransferResult<FSharpOption<IEnumerable<byte>>, CANStatus>(FSharpOption<IEnumerable<byte>>.Some(ListModule.OfSeq(payload.GetRange(0, len))), CANStatus.NewCAN_ResponseRAWOK(rest));
        }

        /// <summary>
        /// One hex digit and a colon, e.g. "0: 49 02 01".
        /// </summary>
        internal static bool isFrameLine(string s)
        {
            string t = s.TrimStart();
            return t.Length > 1 && t[1] == ':' && Uri.IsHexDigit(t[0]);
        }
    }
}
