using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace PELVALIN.Communications.CYREZA
{
    internal static partial class CYREZA
    {
        /// This method checks the last response of the response sequence for either "OK" or "?". These
        /// are the only two responses that indicate success or failure. If a "?" is returned, the adapter failed to parse
        /// the command entirely. If "OK" is returned the adapter parsed the command and processed it. Any other reply
        /// is passed on as a response, and a cancelled read is reported as a timeout.
        internal static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> SendAndReceive(FSharpAsync<FSharpResult<FSharpList<string>, Exception>> myTask)
        {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Delay means myTask does not start until the returned async is run, and each run
            // starts it again.
            return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>(_ =>
                builder.Bind(myTask, FuncConvert.FromFunc<FSharpResult<FSharpList<string>, Exception>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>(a =>
                {
                    if (a.IsError)
                    {
                        // Only cancellation maps to Timeout; every other exception is carried
                        // inside Exception.
                        if (a.ErrorValue is OperationCanceledException)
                        {
                            return builder.Return(FSharpResult<ELMStatus, ELMStatus>.NewError(ELMStatus.Timeout));
                        }
                        return builder.Return(FSharpResult<ELMStatus, ELMStatus>.NewError(ELMStatus.NewException(a.ErrorValue)));
                    }
                    FSharpList<string> lines = a.ResultValue;
                    // An empty F# list has a null tail, so an empty reply is Ok EmptyResponse
                    // rather than an error, and Last never sees an empty sequence.
                    if (lines.TailOrNull == null)
                    {
                        return builder.Return(FSharpResult<ELMStatus, ELMStatus>.NewOk(ELMStatus.EmptyResponse));
                    }
                    // Only the final line decides. The match is exact and case-sensitive, so "ok"
                    // falls through to Response.
                    if (string.Equals("OK", SeqModule.Last<string>(Operators.CreateSequence<string>(lines))))
                    {
                        return builder.Return(FSharpResult<ELMStatus, ELMStatus>.NewOk(ELMStatus.OK));
                    }
                    if (string.Equals("?", SeqModule.Last<string>(Operators.CreateSequence<string>(lines))))
                    {
                        return builder.Return(FSharpResult<ELMStatus, ELMStatus>.NewError(ELMStatus.BadCommand));
                    }
                    return builder.Return(FSharpResult<ELMStatus, ELMStatus>.NewOk(ELMStatus.NewResponse(Operators.CreateSequence<string>(lines))));
                }))));
        }
    }
}
