/*
 * Turns an async computation that yields a Result with any error type into one whose error carries
 * unit, so Ok values pass through and error contents are dropped. The public function wraps the
 * work in Delay, so nothing runs until the returned async is started. When it starts, delayed
 * builds a bind step that awaits the source. mapError then rebuilds its Result, and continuation
 * completes with that Result on the same activation.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace FUtilLib;

[CompilationMapping(SourceConstructFlags.Module)]
public static class ResultConverter
{
    /// <summary>
    /// Example: a source yielding Error "timeout" becomes Error (), and a source yielding Ok 5
    /// still yields Ok 5.
    /// </summary>
    public static FSharpAsync<FSharpResult<a, Unit>> badResultExnToUnit<a, b>(FSharpAsync<FSharpResult<a, b>> r) =>
        ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<a, Unit>>(new delayed<a, b>(r));

    [Serializable]
    internal sealed class delayed<a, b> : FSharpFunc<Unit, FSharpAsync<FSharpResult<a, Unit>>>
    {
        [DebuggerNonUserCode]
        internal delayed(FSharpAsync<FSharpResult<a, b>> r) => this.r = r;

        public FSharpAsync<FSharpResult<a, b>> r;

        public override FSharpAsync<FSharpResult<a, Unit>> Invoke(Unit unitVar)
        {
            // mapError holds no state, so one shared instance serves every call with the same type
            // arguments.
            FSharpFunc<FSharpResult<a, b>, FSharpAsync<FSharpResult<a, Unit>>> binder = mapError<a, b>.Instance;
            return AsyncPrimitives.MakeAsync<FSharpResult<a, Unit>>(new bindResult<a, b>(r, binder));
        }
    }

    [Serializable]
    internal sealed class bindResult<a, b> : FSharpFunc<AsyncActivation<FSharpResult<a, Unit>>, AsyncReturn>
    {
        public FSharpAsync<FSharpResult<a, b>> r;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<FSharpResult<a, b>, FSharpAsync<FSharpResult<a, Unit>>> binder;

        [DebuggerNonUserCode]
        internal bindResult(FSharpAsync<FSharpResult<a, b>> r, FSharpFunc<FSharpResult<a, b>, FSharpAsync<FSharpResult<a, Unit>>> binder)
        {
            this.r = r;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<a, Unit>> ctxt)
        {
            // Bind runs r under the caller's activation, passes its Result to binder, and the
            // async binder returns continues with the same ctxt.
            return AsyncPrimitives.Bind<FSharpResult<a, Unit>, FSharpResult<a, b>>(ctxt, r, binder);
        }
    }

    [Serializable]
    internal sealed class mapError<a, b> : FSharpFunc<FSharpResult<a, b>, FSharpAsync<FSharpResult<a, Unit>>>
    {
        internal static readonly mapError<a, b> Instance = new mapError<a, b>();

        [DebuggerNonUserCode]
        internal mapError()
        {
        }

        public override FSharpAsync<FSharpResult<a, Unit>> Invoke(FSharpResult<a, b> result)
        {
            FSharpResult<a, Unit> res;
            
            if (result.IsError)
            {
                // F# represents the single unit value as null, so this builds Error ().
                res = FSharpResult<a, Unit>.NewError(null);
                return AsyncPrimitives.MakeAsync<FSharpResult<a, Unit>>(new continuation<a>(res));
            }
            else
            {
                // The Ok value is carried over unchanged; only the error type of the Result
                // changes.
                var okValue = result.ResultValue;
                res = FSharpResult<a, Unit>.NewOk(okValue);
                return AsyncPrimitives.MakeAsync<FSharpResult<a, Unit>>(new continuation<a>(res));
            }
        }

    }

    [Serializable]
    internal sealed class continuation<a> : FSharpFunc<AsyncActivation<FSharpResult<a, 
        Unit>>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpResult<a, Unit> value;

        [DebuggerNonUserCode]
        internal continuation(FSharpResult<a, Unit> value)
        {
            this.value = value;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<a, Unit>> ctxt)
        {
            // Completes at once with the stored Result and does no further async work.
            return AsyncActivation<FSharpResult<a, Unit>>.Success(ctxt, value);
        }
    }

}
