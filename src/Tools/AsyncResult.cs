/*
 * Chains asynchronous computations that each produce an F# Result, so that a later step runs only
 * when the earlier one succeeded. Bind returns a delayed async built from DelayedBind; when that
 * async is run, BindContinuation runs the source async and hands its Result to ResultBinder.
 * ResultBinder either passes an Error straight through via ResultReturn or calls the user binder
 * on the Ok value. ComposedBinder uses Bind to join two Result-returning async functions into one.
 */
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Tools
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class AsyncResult
    {
        /// <summary>
        /// Nothing runs until the returned async is started. For example, with binder x -&gt; async
        /// Ok(x+1), a source giving Ok 2 ends in Ok 3, while a source giving Error "e" ends in
        /// Error "e" and never calls binder.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpAsync<FSharpResult<b, c>> Bind<a, b, c>(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> binder, FSharpAsync<FSharpResult<a, c>> asyncFun)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<b, c>>(new DelayedBind<a, b, c>(binder, asyncFun));
        }
        [System.Serializable]
        internal sealed class ResultReturn<b, c> : FSharpFunc<AsyncActivation<FSharpResult<b, c>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpResult<b, c> value;

            [DebuggerNonUserCode]
            internal ResultReturn(FSharpResult<b, c> value)
            {
                this.value = value;
            }

            /// <summary>
            /// Completes the async at once with the stored Result, without scheduling further work.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<FSharpResult<b, c>> ctxt)
            {
                return AsyncActivation<FSharpResult<b, c>>.Success(ctxt, value);
            }
        }
        [System.Serializable]
        internal sealed class ResultBinder<a, b, c> : FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>>
        {
            public FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> binder;

            [DebuggerNonUserCode]
            internal ResultBinder(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> binder)
            {
                this.binder = binder;
            }

            public override FSharpAsync<FSharpResult<b, c>> Invoke(FSharpResult<a, c> result)
            {
                // Tag 0 is the Ok case of FSharpResult, so any other tag is an Error and
                // short-circuits the chain.
                if (result.Tag != 0)
                {
                    c value = result.ErrorValue;
                    // The error value is rebuilt as a Result whose Ok type is b, since the input
                    // Result has Ok type a and the two Result types differ.
                    FSharpResult<b, c> value2 = FSharpResult<b, c>.NewError(value);
                    return AsyncPrimitives.MakeAsync<FSharpResult<b, c>>(new ResultReturn<b, c>(value2));
                }
                // Only on Ok does the binder run, and its async becomes the rest of the
                // computation.
                return binder.Invoke(result.ResultValue);
            }
        }
        [System.Serializable]
        internal sealed class BindContinuation<a, b, c> : FSharpFunc<AsyncActivation<FSharpResult<b, c>>, AsyncReturn>
        {
            public FSharpAsync<FSharpResult<a, c>> asyncFun;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>> binder;

            [DebuggerNonUserCode]
            internal BindContinuation(FSharpAsync<FSharpResult<a, c>> asyncFun, FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>> binder)
            {
                this.asyncFun = asyncFun;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<FSharpResult<b, c>> ctxt)
            {
                // Waits for asyncFun first, then continues in the same activation with binder, so
                // its error handling and cancellation carry over.
                return AsyncPrimitives.Bind<FSharpResult<b, c>, FSharpResult<a, c>>(ctxt, asyncFun, binder);
            }
        }
        [System.Serializable]
        internal sealed class DelayedBind<a, b, c> : FSharpFunc<Unit, FSharpAsync<FSharpResult<b, c>>>
        {
            public FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> binder;
            public FSharpAsync<FSharpResult<a, c>> asyncFun;

            [DebuggerNonUserCode]
            internal DelayedBind(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> binder, FSharpAsync<FSharpResult<a, c>> asyncFun)
            {
                this.binder = binder;
                this.asyncFun = asyncFun;
            }

            public override FSharpAsync<FSharpResult<b, c>> Invoke(Unit unitVar)
            {
                // A fresh ResultBinder is created each time the delayed async is started, so
                // running the same async twice repeats the whole chain.
                FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>> binder = new ResultBinder<a, b, c>(this.binder);
                return AsyncPrimitives.MakeAsync<FSharpResult<b, c>>(new BindContinuation<a, b, c>(asyncFun, binder));
            }
        }

        [SpecialName]
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpFunc<a, FSharpAsync<FSharpResult<d, c>>> op_GreaterEqualsGreater<a, b, c, d>(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> f, FSharpFunc<b, FSharpAsync<FSharpResult<d, c>>> g)
        {
            return new ComposedBinder<a, b, c, d>(f, g);
        }
        [System.Serializable]
        internal sealed partial class ComposedBinder<a, b, c, d> : FSharpFunc<a, FSharpAsync<FSharpResult<d, c>>>
        {
            public FSharpFunc<b, FSharpAsync<FSharpResult<d, c>>> Right;

            public FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> Left;

            [DebuggerNonUserCode]
            internal ComposedBinder(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> f, FSharpFunc<b, FSharpAsync<FSharpResult<d, c>>> g)
            {
                this.Left = f;
                this.Right = g;
            }

            public override FSharpAsync<FSharpResult<d, c>> Invoke(a x)
            {
                // Left is called as soon as the composed function is applied; Right runs only if
                // the async Left returned ends in Ok.
                return Bind<b, d, c>(Right, Left.Invoke(x));
            }
        }
    }
}
