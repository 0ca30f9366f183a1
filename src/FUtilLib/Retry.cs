/*
 * Runs an attempt function up to a given number of times until it reports completion, either
 * synchronously with a loop or as an F# async computation. Each attempt returns a RetryState,
 * which is either the shared RS_Retry value or RS_Complete carrying a result. The retry helpers
 * then produce a RetryResult, which is either RetryComplete with that result or the shared
 * RetryFailed value. The async path delays the work until the computation is started. It then runs
 * one attempt, binds its outcome through AttemptBinder, and on RS_Retry starts again with the
 * count lowered by one.
 */
namespace FUtilLib;

using System;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Quotations;
using System.Numerics;

/// <summary>
/// Module class holding the two retry entry points and the union and closure types they use.
/// </summary>
[CompilationMapping(SourceConstructFlags.Module)]
public static class Retry
{
    /// <summary>
    /// Calls f at most ct times and returns the first RS_Complete item wrapped as RetryComplete, or
    /// RetryFailed once the count reaches zero; with ct of 0 the function is never called. The
    /// attribute marks the method as taking two curried arguments.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static RetryResult<T> retryGeneric<T>(FSharpFunc<Unit, RetryState<T>> f, int ct)
    {
        // The loop takes the place of recursion: each RS_Retry lowers ct and goes round again. For
        // example, with ct 3 and attempts giving Retry, Retry, Complete(5), f runs three times and
        // the result is RetryComplete(5); if the third attempt also retried, ct would reach 0 and
        // RetryFailed would be returned.
        while (true)
            switch (ct)
            {
                case 0: return RetryResult<T>.RetryFailed;
                default:
                    {
                        // Unit is passed as null, so f receives the F# unit value.
                        var state = f.Invoke(null);
                        // Anything that is not RS_Complete counts as a retry; only the completed
                        // case stops the loop early.
                        if (state is RetryState<T>.RS_Complete complete)
                        {
                            return RetryResult<T>.NewRetryComplete(complete.item);
                        }
                        ct = ct - 1;
                        // This break leaves only the switch, not the while loop, so control
                        // returns to the top with the lowered count.
                        break;
                    }
            }
    }

    /// <summary>
    /// Async form of retryGeneric with the same counting rules. Nothing runs and f is not called
    /// until the returned computation is started, and every start begins again from the full count.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static FSharpAsync<RetryResult<T>> retryGenericAsync<T>(FSharpFunc<Unit, FSharpAsync<RetryState<T>>> f, int ct)
    {
        // Delay makes DelayedRetry run each time the async is started, instead of once when this
        // method is called.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new DelayedRetry<T>(f, ct));
    }

    /// <summary>
    /// Two-case union an attempt reports: RS_Retry (tag 0, no data) asks for another try, and
    /// RS_Complete (tag 1) carries the finished item. Instances can only be made inside this
    /// assembly, so these two cases are the only subclasses.
    /// </summary>
    [System.Serializable]
    [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class RetryState<T> : IEquatable<RetryState<T>>, System.Collections.IStructuralEquatable, IComparable<RetryState<T>>, IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Single shared instance handed out by RS_Retry, so every retry value is the same object.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly RetryState<T> _unique_RS_Retry = new _RS_Retry();
        internal RetryState() { }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static RetryState<T> RS_Retry
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get => _unique_RS_Retry;
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsRS_Retry => this is _RS_Retry;
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static RetryState<T> NewRS_Complete(T item) => new RS_Complete(item);
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsRS_Complete => this is RS_Complete;
        /// <summary>
        /// Case number used to order and compare values: 0 for RS_Retry and 1 for RS_Complete.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public int Tag => this switch { RS_Complete _ => 1, _ => 0, };
        [System.Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(RetryState<>.RS_RetryProxy))]
        [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        internal class _RS_Retry : RetryState<T>
        {
            internal _RS_Retry() { }
        }
        [System.Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(RetryState<>.RS_CompleteProxy))]
        [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class RS_Complete : RetryState<T>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly T item;
            internal RS_Complete(T item) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public T Item => item;
        }
        /// <summary>
        /// Debugger text uses F# structured printing with a depth-limited format; ToString below
        /// prints the full value.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal object __DebugDisplay() => PrintFormatToString<FSharpFunc<RetryState<T>, string>>(new PrintfFormat<FSharpFunc<RetryState<T>, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        public override string ToString() => PrintFormatToString<FSharpFunc<RetryState<T>, string>>(new PrintfFormat<FSharpFunc<RetryState<T>, string>, Unit, string, string, RetryState<T>>("%+A")).Invoke(this);
        /// <summary>
        /// Orders first by tag, so any RS_Retry sorts before any RS_Complete. Two completed values
        /// are ordered by their items using the F# generic comparer. A null argument compares as
        /// smaller than this value, giving 1.
        /// </summary>
        public int CompareTo(RetryState<T> obj)
        {
            if (obj == null) return 1;
            int thisTag = Tag;
            int objTag = obj.Tag;
            // Tags are only 0 or 1, so this subtraction returns -1 or 1 and cannot overflow.
            if (thisTag != objTag) return thisTag - objTag;
            return this is RS_Complete self
                ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, self.item, ((RS_Complete)obj).item)
                : 0;
        }
        /// <summary>
        /// The cast throws InvalidCastException for an object of another type; a null object
        /// becomes a null RetryState and yields 1.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((RetryState<T>)obj);
        /// <summary>
        /// Same ordering as the typed overload, but items are compared with the caller's comparer.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            var other = (RetryState<T>)obj;
            if (other == null) return 1;
            int thisTag = Tag;
            int otherTag = other.Tag;
            if (thisTag != otherTag) return thisTag - otherTag;
            return this is RS_Complete self
                ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, self.item, ((RS_Complete)other).item)
                : 0;
        }
        /// <summary>
        /// RS_Retry hashes to its tag, 0. RS_Complete combines the item's hash with a fixed offset
        /// plus the shifted constant: with hash 1, (1&lt;&lt;6)+(1&gt;&gt;2) is 64+0, so the result
        /// is the offset plus the item hash plus 64.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if (this is RS_Complete self)
            {
                int hash = 1;
                return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, self.item) + ((hash << 6) + (hash >> 2)));
            }
            return Tag;
        }
        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        /// <summary>
        /// Values of another type are unequal. Matching tags with no fields (both RS_Retry) are
        /// equal, and completed values compare their items with the given comparer.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            if (!(obj is RetryState<T> other)) return false;
            if (Tag != other.Tag) return false;
            return this is RS_Complete self
                ? LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, self.item, ((RS_Complete)other).item)
                : true;
        }
        /// <summary>
        /// Typed equality. A null argument is unequal, and items are compared with the F# generic
        /// equality rather than a supplied comparer.
        /// </summary>
        public bool Equals(RetryState<T> obj)
        {
            if (obj == null) return false;
            if (Tag != obj.Tag) return false;
            return this is RS_Complete self
                ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(self.item, ((RS_Complete)obj).item)
                : true;
        }
        /// <summary>
        /// Keeps the object overload consistent with the typed one, so hashing and equality agree
        /// for use as dictionary keys.
        /// </summary>
        public sealed override bool Equals(object obj) => obj is RetryState<T> other && Equals(other);
        /// <summary>
        /// Debugger proxy types; the RS_Complete proxy exposes the item, and the RS_Retry proxy
        /// shows nothing extra.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal class RS_RetryProxy
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal RetryState<T>._RS_Retry _obj;
            public RS_RetryProxy(RetryState<T>._RS_Retry obj) { _obj = obj; }
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal class RS_CompleteProxy
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal RetryState<T>.RS_Complete _obj;
            public RS_CompleteProxy(RetryState<T>.RS_Complete obj) { _obj = obj; }
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public T Item => _obj.item;
        }
    }

    /// <summary>
    /// Two-case union returned by the retry helpers. RetryComplete is tag 0 and carries the item;
    /// RetryFailed is tag 1, has no data and is a single shared instance.
    /// </summary>
    [System.Serializable]
    [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class RetryResult<T> : IEquatable<RetryResult<T>>, System.Collections.IStructuralEquatable, IComparable<RetryResult<T>>, IComparable, System.Collections.IStructuralComparable
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly RetryResult<T> _unique_RetryFailed = new _RetryFailed();
        internal RetryResult() { }
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static RetryResult<T> NewRetryComplete(T item) => new RetryComplete(item);
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsRetryComplete => this is RetryComplete;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static RetryResult<T> RetryFailed
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get => _unique_RetryFailed;
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsRetryFailed => this is _RetryFailed;
        /// <summary>
        /// The tag order here is the reverse of RetryState: the case with data is 0. As a result,
        /// in CompareTo every RetryComplete sorts before RetryFailed.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public int Tag => this switch { _RetryFailed _ => 1, _ => 0, };
        [System.Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(RetryResult<>.RetryCompleteProxy))]
        [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        public class RetryComplete : RetryResult<T>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly T item;
            internal RetryComplete(T item) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public T Item => item;
        }
        [System.Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(RetryResult<>.RetryFailedProxy))]
        [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        internal class _RetryFailed : RetryResult<T>
        {
            internal _RetryFailed() { }
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal object __DebugDisplay() => PrintFormatToString<FSharpFunc<RetryResult<T>, string>>(new PrintfFormat<FSharpFunc<RetryResult<T>, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        public override string ToString() => PrintFormatToString<FSharpFunc<RetryResult<T>, string>>(new PrintfFormat<FSharpFunc<RetryResult<T>, string>, Unit, string, string, RetryResult<T>>("%+A")).Invoke(this);
        /// <summary>
        /// Same tag-then-item ordering as RetryState, including returning 1 for a null argument.
        /// </summary>
        public int CompareTo(RetryResult<T> obj)
        {
            if (obj == null) return 1;
            int thisTag = Tag;
            int objTag = obj.Tag;
            if (thisTag != objTag) return thisTag - objTag;
            return this is RetryComplete self
                ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, self.item, ((RetryComplete)obj).item)
                : 0;
        }
        public int CompareTo(object obj) => CompareTo((RetryResult<T>)obj);
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            var other = (RetryResult<T>)obj;
            if (other == null) return 1;
            int thisTag = Tag;
            int otherTag = other.Tag;
            if (thisTag != otherTag) return thisTag - otherTag;
            return this is RetryComplete self
                ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, self.item, ((RetryComplete)other).item)
                : 0;
        }
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if (this is RetryComplete self)
            {
                // Here the constant starts at 0, so the shift term adds nothing and a
                // RetryComplete hash is the fixed offset plus the item hash. RetryFailed hashes to
                // its tag, 1.
                int hash = 0;
                return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, self.item) + ((hash << 6) + (hash >> 2)));
            }
            return Tag;
        }
        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            if (!(obj is RetryResult<T> other)) return false;
            if (Tag != other.Tag) return false;
            return this is RetryComplete self
                ? LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, self.item, ((RetryComplete)other).item)
                : true;
        }
        public bool Equals(RetryResult<T> obj)
        {
            if (obj == null) return false;
            if (Tag != obj.Tag) return false;
            return this is RetryComplete self
                ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(self.item, ((RetryComplete)obj).item)
                : true;
        }
        public sealed override bool Equals(object obj) => obj is RetryResult<T> other && Equals(other);
        [System.Runtime.CompilerServices.SpecialName]
        internal class RetryCompleteProxy
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal RetryResult<T>.RetryComplete _obj;
            public RetryCompleteProxy(RetryResult<T>.RetryComplete obj) { _obj = obj; }
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public T Item => _obj.item;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal class RetryFailedProxy
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal RetryResult<T>._RetryFailed _obj;
            public RetryFailedProxy(RetryResult<T>._RetryFailed obj) { _obj = obj; }
        }
    }

    /// <summary>
    /// Async body that completes the activation with the stored result; DelayedRetry uses it to
    /// return RetryFailed when the count is exhausted.
    /// </summary>
    [System.Serializable]
    internal sealed class ReturnFailedResult<T> : FSharpFunc<AsyncActivation<RetryResult<T>>, AsyncReturn>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public RetryResult<T> value;
        internal ReturnFailedResult(RetryResult<T> value) { this.value = value; }
        public override AsyncReturn Invoke(AsyncActivation<RetryResult<T>> ctxt) => AsyncActivation<RetryResult<T>>.Success(ctxt, value);
    }

    /// <summary>
    /// Same behaviour as ReturnFailedResult, used by AttemptBinder to return a RetryComplete
    /// result.
    /// </summary>
    [System.Serializable]
    internal sealed class ReturnCompleteResult<T> : FSharpFunc<AsyncActivation<RetryResult<T>>, AsyncReturn>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public RetryResult<T> value;
        internal ReturnCompleteResult(RetryResult<T> value) { this.value = value; }
        public override AsyncReturn Invoke(AsyncActivation<RetryResult<T>> ctxt) => AsyncActivation<RetryResult<T>>.Success(ctxt, value);
    }

    /// <summary>
    /// Continuation run after one async attempt finishes. It keeps f and the count from that
    /// attempt so that a retry can start the next round.
    /// </summary>
    [System.Serializable]
    internal sealed class AttemptBinder<T> : FSharpFunc<RetryState<T>, FSharpAsync<RetryResult<T>>>
    {
        public FSharpFunc<Unit, FSharpAsync<RetryState<T>>> f;
        public int ct;
        internal AttemptBinder(FSharpFunc<Unit, FSharpAsync<RetryState<T>>> f, int ct)
        {
            this.f = f;
            this.ct = ct;
        }
        public override FSharpAsync<RetryResult<T>> Invoke(RetryState<T> state)
        {
            // A completed attempt ends the chain with its item. Any other state calls
            // retryGenericAsync with ct − 1, which builds a fresh delayed computation for the
            // remaining attempts.
            if (state is RetryState<T>.RS_Complete complete)
            {
                T item = complete.item;
                var result = RetryResult<T>.NewRetryComplete(item);
                return AsyncPrimitives.MakeAsync(new ReturnCompleteResult<T>(result));
            }
            else
                return retryGenericAsync(f, ct - 1);
        }
    }

    /// <summary>
    /// Async body that runs the attempt computation and passes its RetryState to the binder through
    /// the F# async Bind primitive.
    /// </summary>
    [System.Serializable]
    internal sealed class BindAttempt<T> : FSharpFunc<AsyncActivation<RetryResult<T>>, AsyncReturn>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpAsync<RetryState<T>> computation;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<RetryState<T>, FSharpAsync<RetryResult<T>>> binder;
        internal BindAttempt(FSharpAsync<RetryState<T>> computation, FSharpFunc<RetryState<T>, FSharpAsync<RetryResult<T>>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }
        public override AsyncReturn Invoke(AsyncActivation<RetryResult<T>> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
    }

    /// <summary>
    /// Delayed body behind retryGenericAsync. It decides on each start whether to stop or to run
    /// one more attempt.
    /// </summary>
    [System.Serializable]
    internal sealed class DelayedRetry<T> : FSharpFunc<Unit, FSharpAsync<RetryResult<T>>>
    {
        public FSharpFunc<Unit, FSharpAsync<RetryState<T>>> f;
        public int ct;
        internal DelayedRetry(FSharpFunc<Unit, FSharpAsync<RetryState<T>>> f, int ct)
        {
            this.f = f;
            this.ct = ct;
        }
        public override FSharpAsync<RetryResult<T>> Invoke(Unit unitVar)
        {
            switch (ct)
            {
                // A zero count returns RetryFailed without calling f; this is also where a chain
                // of retries ends after the last failed attempt.
                case 0:
                    var failed = RetryResult<T>.RetryFailed;
                    return AsyncPrimitives.MakeAsync(new ReturnFailedResult<T>(failed));
                default:
                    // Calling f only builds the attempt's async computation; the attempt itself
                    // runs when BindAttempt is invoked.
                    var computation = f.Invoke(null);
                    // The binder gets the current count, not the lowered one, because
                    // AttemptBinder subtracts one itself when it retries.
                    var binder = new AttemptBinder<T>(f, ct);
                    return AsyncPrimitives.MakeAsync(new BindAttempt<T>(computation, binder));
            }
        }
    }
}
