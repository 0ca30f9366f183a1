/*
 * Splits a response into its first line, decoded to bytes, and the remaining lines, using
 * Util.formatCANResponse and then Util.stringSeqToByteSeq to do the decoding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace ValleRel.ELM.CAN
{
    [AutoOpen]
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class RegularTransfer
    {
        /// <summary>
        /// If res is empty or its first line does not decode, the byte option is None and all of
        /// res comes back untouched; otherwise the decoded bytes come back with res minus its first
        /// line.
        /// </summary>
        public static RegularTransferResult<
            FSharpOption<IEnumerable<byte>>, 
            IEnumerable<string>> processRegularResponse(
                IEnumerable<string> res) =>
            OptionModule.Bind<string, IEnumerable<byte>>(
                CanResponseDecoder.Decoder,
                SeqModule.TryHead(res)) switch
            {
                null => new RegularTransferResult<
                    FSharpOption<IEnumerable<byte>>, 
                    IEnumerable<string>>(null, res),
                var bytes => new RegularTransferResult<
                    FSharpOption<IEnumerable<byte>>, 
                    IEnumerable<string>>(
                        FSharpOption<IEnumerable<byte>>.Some(bytes.Value),
                        SeqModule.Skip(1, res))
            };

        /// <summary>
        /// Chains the two Util calls for OptionModule.Bind; its option result decides which branch
        /// processRegularResponse takes.
        /// </summary>
        [Serializable]
        internal sealed class CanResponseDecoder : FSharpFunc<string, FSharpOption<IEnumerable<byte>>>
        {
            [DebuggerNonUserCode]
            internal CanResponseDecoder()
            {
            }

            public override FSharpOption<IEnumerable<byte>> Invoke(string a) =>
                Util.stringSeqToByteSeq(Util.formatCANResponse(a));

            internal static readonly CanResponseDecoder Decoder = new CanResponseDecoder();
        }
    }
}
