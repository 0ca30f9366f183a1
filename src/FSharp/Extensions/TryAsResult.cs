/*
 * Turns a synchronous or asynchronous computation into an F# async whose outcome is a Result
 * instead of a thrown exception. Both public entry points build a delayed computation that, when
 * started, runs the action inside an async try/with, wraps success as Ok and hands any exception
 * plus the caller's context to a handler that returns Error. ErrorInfo is the immutable record
 * pairing that context with the exception, with structural equality, hashing and formatted text.
 * No state is shared between calls, and each start of a returned async runs the action again.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace FSharp.Extensions;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class TryAsResult
{
    /// <summary>
    /// Runs a synchronous action inside an async try/with, so an exception it throws becomes Error
    /// carrying the given context rather than escaping to the caller of the async.
    /// </summary>
    [CompilationArgumentCounts(new[] { 1, 1 })]
    public static FSharpAsync<FSharpResult<TResult, ErrorInfo<TContext>>> tryAsResult<TResult, TContext>(
        FSharpFunc<Unit, TResult> action, TContext context)
    {
        // The default async builder supplies the Delay, TryWith, Bind and Return steps used to
        // compose the computation.
        var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
        // The outer Delay keeps the action from running when this method is called; it runs only
        // when the returned async is started, and again on every start.
        return builder.Delay(FSharpFunc<Unit, FSharpAsync<FSharpResult<TResult, ErrorInfo<TContext>>>>.FromConverter(unitVar =>
            builder.TryWith(
                builder.Delay(FSharpFunc<Unit, FSharpAsync<FSharpResult<TResult, ErrorInfo<TContext>>>>.FromConverter(innerUnit =>
                {
                    // Unit is passed as null, its runtime form in F#. This call sits inside the
                    // inner Delay so a throw from it happens within the TryWith body and is caught
                    // there.
                    var result = action.Invoke(null);
                    // Reached only if the action returned normally; its value becomes the Ok case.
                    return builder.Return(FSharpResult<TResult, ErrorInfo<TContext>>.NewOk(result));
                })),
                FSharpFunc<Exception, FSharpAsync<FSharpResult<TResult, ErrorInfo<TContext>>>>.FromConverter(exn =>
                    tryAsResultHandler<TResult, TContext>(context, exn)))));
    }

    /// <summary>
    /// Same shape as tryAsResult, but the action returns an async, so exceptions raised while that
    /// async runs are caught too, not just those thrown when it is created.
    /// </summary>
    [CompilationArgumentCounts(new[] { 1, 1 })]
    public static FSharpAsync<FSharpResult<TResult, ErrorInfo<TContext>>> tryAsAsyncResult<TResult, TContext>(
        FSharpFunc<Unit, FSharpAsync<TResult>> action, TContext context)
    {
        // Same builder as above; the steps below mirror tryAsResult, adding a Bind so the action's
        // async is awaited before its result is wrapped.
        var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
        // Inside the protected body the action is invoked to get its async, which is bound; its
        // result is wrapped as Ok, and any exception from creating or running it reaches the
        // handler.
        return builder.Delay(FSharpFunc<Unit, FSharpAsync<FSharpResult<TResult, ErrorInfo<TContext>>>>.FromConverter(unitVar =>
            builder.TryWith(
                builder.Delay(FSharpFunc<Unit, FSharpAsync<FSharpResult<TResult, ErrorInfo<TContext>>>>.FromConverter(innerUnit =>
                    builder.Bind(
                        action.Invoke(null),
                        FSharpFunc<TResult, FSharpAsync<FSharpResult<TResult, ErrorInfo<TContext>>>>.FromConverter(result =>
                            builder.Return(FSharpResult<TResult, ErrorInfo<TContext>>.NewOk(result)))))),
                FSharpFunc<Exception, FSharpAsync<FSharpResult<TResult, ErrorInfo<TContext>>>>.FromConverter(exn =>
                    tryAsAsyncResultHandler<TResult, TContext>(context, exn)))));
    }

    /// <summary>
    /// The handler of tryAsResult: the exception becomes Error with the caller's context.
    /// </summary>
    internal static FSharpAsync<FSharpResult<TResult, ErrorInfo<TContext>>> tryAsResultHandler<TResult, TContext>(TContext context, Exception exn) =>
        ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpResult<TResult, ErrorInfo<TContext>>.NewError(new ErrorInfo<TContext>(context, exn)));

    /// <summary>
    /// The handler of tryAsAsyncResult, as tryAsResultHandler.
    /// </summary>
    internal static FSharpAsync<FSharpResult<TResult, ErrorInfo<TContext>>> tryAsAsyncResultHandler<TResult, TContext>(TContext context, Exception exn) =>
        tryAsResultHandler<TResult, TContext>(context, exn);


    /// <summary>
    /// Immutable two-field record: the caller-supplied context and the exception that stopped the
    /// action.
    /// </summary>
    [Serializable()]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ErrorInfo<TContext> : IEquatable<ErrorInfo<TContext>>, System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// Stores both values as given; neither is checked for null.
        /// </summary>
        public ErrorInfo(TContext context, Exception exception)
        {
            this.contextValue = context;
            this.exceptionValue = exception;
        }

        /// <summary>
        /// Backing fields are hidden from the debugger, so the public properties appear instead.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly TContext contextValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly Exception exceptionValue;

        /// <summary>
        /// Field index 0 fixes the context as the record's first field; the exception is field 1.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public TContext Context
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this.contextValue;
            }
        }

        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public Exception Exception
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this.exceptionValue;
            }
        }

        /// <summary>
        /// Formats the record with the F# structured "%+A" printf format.
        /// </summary>
        public override string ToString() => Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(
            new Microsoft.FSharp.Core.PrintfFormat<
                Microsoft.FSharp.Core.FSharpFunc<TryAsResult.ErrorInfo<TContext>, string>, Unit, string, string, TryAsResult.ErrorInfo<TContext>
            >("%+A")).Invoke(this);

        /// <summary>
        /// Mixes the exception's hash first, then the context's, each step adding the previous
        /// value shifted left by 6 and right by 2 plus a fixed constant.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }
            else
            {
                // Starting from 0, the first step is just the constant plus the exception's hash;
                // with an exception hash of 5 it gives -1640531522, which the context step then
                // mixes.
                int tmp = 0;
                tmp = (-1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Exception>(comp, this.exceptionValue) + ((tmp <<
                                                                                                                                                                     6) +
                                                                                                                                                                     (tmp >>
                                                                                                                                                                          2))));
                tmp = (-1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TContext>(comp, this.contextValue) + ((tmp <<
                   6) +
                  (tmp >>
                       2))));
                return tmp;
            }
        }

        /// <summary>
        /// Hashing without a comparer uses F#'s generic equality comparer, so it agrees with the
        /// comparer-free Equals.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public sealed override int GetHashCode() =>
            GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Equality under a supplied comparer: false for a different type, otherwise the contexts
        /// are compared first, and the exceptions only if the contexts match.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            if (this == null)
            {
                return obj == null;
            }
            else
            {
                TryAsResult.ErrorInfo<TContext> other;

                if ((other = obj as TryAsResult.ErrorInfo<TContext>) != null)
                {
                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare
                        .GenericEqualityWithComparerIntrinsic<TContext>(comp, this.contextValue, other.contextValue)
                        ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic
                            <Exception>(comp, this.exceptionValue, other.exceptionValue)
                        : false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Typed equality using F# generic equality on both fields; a null argument is unequal to
        /// this instance.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(TryAsResult.ErrorInfo<TContext> obj)
        {
            if (this == (null))
            {
                return obj == (null);
            }
            else
            {
                return (!(obj == (null)))
                       && (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare
                               .GenericEqualityERIntrinsic<TContext>(this.contextValue, obj.contextValue))
                       && (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Exception>(
                               this.exceptionValue,
                               obj.exceptionValue));
            }
        }

        /// <summary>
        /// Anything that is not an ErrorInfo of the same TContext, including null, fails the type
        /// pattern and yields false; otherwise the typed Equals decides.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public sealed override bool Equals(object obj) =>
            obj is ErrorInfo<TContext> objv
            && Equals(objv);
    }
}
