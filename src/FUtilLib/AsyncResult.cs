/*
 * Provides bind and composition for async computations that yield an F# Result, built directly on
 * the F# async primitives. bind delays all work until the returned async runs. BindContinuation
 * then awaits the source async and hands its Result to ResultBinder. ResultBinder either calls the
 * user binder with the Ok value or turns an Error into an already-completed async through
 * ResultReturn. ComposedBinder chains two such functions, so an Error from the first means the
 * second is never invoked.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace FUtilLib {
    public static partial class AsyncResult  {
        /// <summary>
        /// Nothing runs at call time: asyncFun starts only when the returned async is started, and
        /// the ResultBinder and BindContinuation closures are created afresh inside the delayed
        /// function on each run.
        /// </summary>
        public static FSharpAsync<FSharpResult<b, c>> bind<a, b, c> (FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> binder, FSharpAsync<FSharpResult<a, c>> asyncFun) {
            FSharpAsyncBuilder ab = ExtraTopLevelOperators.DefaultAsyncBuilder;
            Converter<Unit, FSharpAsync<FSharpResult<b, c>>> returnFunc = (unitvar) => {
                FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>> newBindFun = new ResultBinder<a, b, c>(binder);
                return AsyncPrimitives.MakeAsync<FSharpResult<b, c>>(new BindContinuation<a, b, c>(asyncFun, newBindFun));
            };
            FSharpFunc<Unit, FSharpAsync<FSharpResult<b, c>>> ffunc = FSharpFunc<Unit, FSharpAsync<FSharpResult<b, c>>>.FromConverter(returnFunc);
            return ab.Delay<FSharpResult<b, c>>(ffunc);
        }
        public static FSharpFunc<a, FSharpAsync<FSharpResult<d, c>>> op_GreaterEqualsGreater<a, b, c, d>(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> f, FSharpFunc<b, FSharpAsync<FSharpResult<d, c>>> g) {
            return new ComposedBinder<a, b, c, d>(f, g);
        }

        [Serializable]
        private sealed class ResultBinder<a, b, c> : FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>> {
            public FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> binder;

            internal ResultBinder (FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> binder) {
                this.binder = binder;
            }
            public sealed override FSharpAsync<FSharpResult<b, c>> Invoke(FSharpResult<a, c> result) {
                // Error short-circuits: the error value is rewrapped under the new Ok type b and
                // returned as a completed async, so binder is never called.
                if (result.Tag != FSharpResult<a, c>.Tags.Ok) {
                    c x = result.ErrorValue;
                    FSharpResult<b, c> newError = FSharpResult<b, c>.NewError(x);
                    return AsyncPrimitives.MakeAsync<FSharpResult<b, c>>(new ResultReturn<b, c>(newError));
                }
                return this.binder.Invoke(result.ResultValue);
            }
        }

        [Serializable]
        private sealed class ResultReturn<b, c> : FSharpFunc<AsyncActivation<FSharpResult<b, c>>, AsyncReturn> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpResult<b, c> value;

            internal ResultReturn (FSharpResult<b, c> value) {
                this.value = value;
            }
            public sealed override AsyncReturn Invoke(AsyncActivation<FSharpResult<b, c>> ctxt) {
                // Completes the async at once with the stored Result, scheduling no further work.
                return AsyncActivation<FSharpResult<b, c>>.Success(ctxt, value);
            }
        }

        [Serializable]
        private sealed class BindContinuation<a, b, c> : FSharpFunc<AsyncActivation<FSharpResult<b, c>>, AsyncReturn> {
            public FSharpAsync<FSharpResult<a, c>> asyncFun;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>> binder;

            internal BindContinuation (FSharpAsync<FSharpResult<a, c>> asyncFun, FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>> binder) {
                this.asyncFun = asyncFun;
                this.binder = binder;
            }
            public sealed override AsyncReturn Invoke(AsyncActivation<FSharpResult<b, c>> ctxt) {
                // Runs asyncFun under the same activation context and, when it finishes, passes
                // its Result to binder, whose async then supplies the final value.
                return AsyncPrimitives.Bind<FSharpResult<b, c>, FSharpResult<a, c>>(ctxt, asyncFun, binder);
            }
        }
        [Serializable]
        private sealed partial class ComposedBinder<a, b, c, d> : FSharpFunc<a, FSharpAsync<FSharpResult<d, c>>> {
            public FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> f;

            public FSharpFunc<b, FSharpAsync<FSharpResult<d, c>>> g;

            internal ComposedBinder(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> f, FSharpFunc<b, FSharpAsync<FSharpResult<d, c>>> g) {
                this.f = f;
                this.g = g;
            }

            public override FSharpAsync<FSharpResult<d, c>> Invoke(a x) {
                // f runs first on x and its async Result is bound to g: if f yields Error e, the
                // whole call yields Error e without running g, while Ok y yields whatever g y
                // produces.
                return bind<b, d, c>(g, f.Invoke(x));
            }
        }
    }
}
