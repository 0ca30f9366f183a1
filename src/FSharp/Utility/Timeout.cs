/*
 * Runs an async computation under a time limit and reports its outcome as a Result instead of
 * letting it throw. functionOrTimeout returns a delayed async built from TimeoutWorker, which
 * wraps a body in TryWithAsync. When run, the body starts the worker as a child with the timeout
 * through StartChildWithTimeout, awaits it through BindNested and BindChild, and maps the value to
 * Ok through OkAsyncFunc. Any exception raised along that path, including the TimeoutException
 * from an overdue child, reaches ExceptionHandler and is turned by ExceptionToAsyncResult into
 * Error Timeout or Error OtherException.
 */
namespace FSharp.Utility;

using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

/// <summary>
/// Holds the public entry point, the two-case error union and the function objects that put
/// together the async pipeline; most helpers are stateless singletons or carry only the worker and
/// timeout.
/// </summary>
[CompilationMapping(SourceConstructFlags.Module)]
public static class Timeout {

    /// <summary>
    /// Converts a caught exception into an already-completed async, so the caller gets an Error
    /// value on the normal result path rather than a rethrown exception.
    /// </summary>
    [DebuggerNonUserCode]
    internal static FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>> ExceptionToAsyncResult<T>(Exception error) {
        TimeoutException timeoutError = error as TimeoutException;
        FSharpResult<T, Timeout.TimeoutErrorResult> result;
        // The as-test also matches any subclass of TimeoutException, and such exceptions are
        // reported as Timeout with the exception object dropped.
        if (timeoutError != null) {
            result = FSharpResult<T, Timeout.TimeoutErrorResult>.NewError(Timeout.TimeoutErrorResult.Timeout);
            return AsyncPrimitives.MakeAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>(new Timeout.TimeoutReturner<T>(result));
        }
        // Every other exception is kept inside OtherException, so the caller can still inspect it
        // through Item.
        result = FSharpResult<T, Timeout.TimeoutErrorResult>.NewError(Timeout.TimeoutErrorResult.NewOtherException(error));
        return AsyncPrimitives.MakeAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>(new Timeout.OtherExceptionReturner<T>(result));
    }

    /// <summary>
    /// Delay means nothing starts until the returned async is run, and each run starts a new child;
    /// for example, functionOrTimeout(work, 500) gives Ok v if work finishes within 500
    /// milliseconds, Error Timeout if it does not, and Error (OtherException e) if work throws e.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>> functionOrTimeout<T>(FSharpAsync<T> workerF, int timeout) =>
        ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new Timeout.TimeoutWorker<T>(workerF, timeout));

    /// <summary>
    /// Error half of the Result: either the shared Timeout case (Tag 0) or OtherException carrying
    /// the exception that was thrown (Tag 1).
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class TimeoutErrorResult : IEquatable<TimeoutErrorResult>, IStructuralEquatable {
        /// <summary>
        /// Single shared instance for the Timeout case, so every Timeout value is the same
        /// reference; IsTimeout and Tag use type tests, not reference checks.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly TimeoutErrorResult _unique_Timeout = new _Timeout();

        [DebuggerNonUserCode]
        internal TimeoutErrorResult() {
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static TimeoutErrorResult Timeout {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get => _unique_Timeout;
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsTimeout {
            [DebuggerNonUserCode]
            get => this is _Timeout;
        }

        /// <summary>
        /// Allocates a new case object on each call; two such values are equal only when their
        /// exceptions compare equal under the equality used.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static TimeoutErrorResult NewOtherException(Exception item) => new OtherException(item);

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsOtherException {
            [DebuggerNonUserCode]
            get => this is OtherException;
        }

        /// <summary>
        /// Derived from the runtime type alone: 1 for OtherException, 0 for anything else, which
        /// here means the Timeout case.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag {
            [DebuggerNonUserCode]
            get {
                return
                    this is OtherException ?
                        1 :
                        0;
            }
        }

        /// <summary>
        /// Debugger display text that uses structured %A formatting.
        /// </summary>
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay() =>
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TimeoutErrorResult, string>>(
                new PrintfFormat<FSharpFunc<TimeoutErrorResult, string>, Unit, string, string, string>("%+0.8A"))
                .Invoke(this);

        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TimeoutErrorResult, string>>(
                new PrintfFormat<FSharpFunc<TimeoutErrorResult, string>, Unit, string, string, TimeoutErrorResult>("%+A")).Invoke(this);

        /// <summary>
        /// The Timeout case hashes to its tag, 0. OtherException adds a fixed constant, the
        /// comparer's hash of the wrapped exception and 64 ((1 &lt;&lt; 6) is 64 and (1 &gt;&gt; 2)
        /// is 0), so equal exceptions give equal hashes.
        /// </summary>
        [DebuggerNonUserCode]
        public int GetHashCode(System.Collections.IEqualityComparer comp) => this != null ?
                this is OtherException ?
                    -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ((OtherException)this).item) + ((1 << 6) + (1 >> 2))) :
                    (this is OtherException ?
                        1 :
                        0) :
                0;

        /// <summary>
        /// Delegates to the comparer overload with the generic equality comparer, so it agrees with
        /// the Equals overloads below.
        /// </summary>
        [DebuggerNonUserCode]
        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Tags must match first. Only after that is the cast of obj to OtherException reached, so
        /// the cast cannot fail. Two Timeout values are always equal, and two OtherException values
        /// are compared by their exceptions through the supplied comparer.
        /// </summary>
        [DebuggerNonUserCode]
        public bool Equals(object obj, System.Collections.IEqualityComparer comp) => this != null ?
                obj is TimeoutErrorResult ?
                    (this is OtherException ?
                        1 :
                        0) ==
                        (obj is OtherException ?
                            1 :
                            0) &&
                        (this is OtherException ?
                            LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ((OtherException)this).item, ((OtherException)obj).item) :
                            true) :
                    false :
                !(obj != null);

        /// <summary>
        /// Same tag-then-payload check as the comparer overload, but the exceptions are compared
        /// with the built-in generic equality.
        /// </summary>
        [DebuggerNonUserCode]
        public bool Equals(TimeoutErrorResult obj) => this != null ?
                obj != null ?
                    (this is OtherException ?
                        1 :
                        0) ==
                        (obj is OtherException ?
                            1 :
                            0) &&
                        (this is OtherException ?
                            LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((OtherException)this).item, ((OtherException)obj).item) :
                            true) :
                    false :
                !(obj != null);

        /// <summary>
        /// Anything that is not a TimeoutErrorResult, null included, is unequal; otherwise the
        /// typed Equals decides.
        /// </summary>
        [DebuggerNonUserCode]
        public sealed override bool Equals(object obj) =>
            obj is TimeoutErrorResult other ?
                Equals(other) :
                false;

        /// <summary>
        /// Timeout case; it has no payload and is created only for the shared instance.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(TimeoutCaseProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class _Timeout : TimeoutErrorResult {
            [DebuggerNonUserCode]
            internal _Timeout() {
            }
        }

        /// <summary>
        /// Case that carries a non-timeout exception; item is set once in the constructor and
        /// exposed read-only through Item.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(OtherExceptionProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class OtherException : TimeoutErrorResult {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Exception item;

            [DebuggerNonUserCode]
            internal OtherException(Exception item) => this.item = item;

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public Exception Item {
                [DebuggerNonUserCode]
                get => this.item;
            }
        }

        /// <summary>
        /// Debugger view for the Timeout case; it exposes no members because the case has no data.
        /// </summary>
        [SpecialName]
        internal class TimeoutCaseProxy {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal _Timeout _obj;

            [DebuggerNonUserCode]
            public TimeoutCaseProxy(_Timeout obj) => _obj = obj;
        }

        /// <summary>
        /// Debugger view for OtherException that shows only the wrapped exception.
        /// </summary>
        [SpecialName]
        internal class OtherExceptionProxy {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal OtherException _obj;

            [DebuggerNonUserCode]
            public OtherExceptionProxy(OtherException obj) => _obj = obj;

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public Exception Item {
                [DebuggerNonUserCode]
                get => this._obj.item;
            }
        }
    }

    /// <summary>
    /// Async body that completes at once with the stored Result; OkAsyncFunc uses it to deliver the
    /// Ok value.
    /// </summary>
    [Serializable]
    internal sealed class SuccessReturner<T> : FSharpFunc<AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>>, AsyncReturn> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpResult<T, Timeout.TimeoutErrorResult> value;

        [DebuggerNonUserCode]
        internal SuccessReturner(FSharpResult<T, Timeout.TimeoutErrorResult> value) => this.value = value;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>> ctxt) =>
            AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>>.Success(ctxt, this.value);
    }

    /// <summary>
    /// Continuation run after the child's value is available; it wraps the value as Ok and returns
    /// an async that completes with it at once.
    /// </summary>
    [Serializable]
    internal sealed class OkAsyncFunc<T> : FSharpFunc<T, FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>> {
        internal static readonly Timeout.OkAsyncFunc<T> Instance = new Timeout.OkAsyncFunc<T>();

        [DebuggerNonUserCode]
        internal OkAsyncFunc() {
        }

        public override FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>> Invoke(T result) {
            FSharpResult<T, Timeout.TimeoutErrorResult> okResult = FSharpResult<T, Timeout.TimeoutErrorResult>.NewOk(result);
            return AsyncPrimitives.MakeAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>(new Timeout.SuccessReturner<T>(okResult));
        }
    }

    /// <summary>
    /// Async body that awaits the started child and passes its value to binder. An exception from
    /// the child, a timeout included, is raised here and travels out to the enclosing TryWith.
    /// </summary>
    [Serializable]
    internal sealed class BindChild<T> : FSharpFunc<AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>>, AsyncReturn> {
        public FSharpAsync<T> child;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<T, FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>> binder;

        [DebuggerNonUserCode]
        internal BindChild(FSharpAsync<T> child, FSharpFunc<T, FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>> binder) {
            this.child = child;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>> ctxt) =>
            AsyncPrimitives.Bind<FSharpResult<T, Timeout.TimeoutErrorResult>, T>(ctxt, this.child, this.binder);
    }

    /// <summary>
    /// Receives the handle returned by StartChild and builds the step that awaits it and then
    /// applies OkAsyncFunc.
    /// </summary>
    [Serializable]
    internal sealed class ChildBinder<T> : FSharpFunc<FSharpAsync<T>, FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>> {
        internal static readonly Timeout.ChildBinder<T> Instance = new Timeout.ChildBinder<T>();

        [DebuggerNonUserCode]
        internal ChildBinder() {
        }

        public override FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>> Invoke(FSharpAsync<T> child) {
            FSharpFunc<T, FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>> binder = Timeout.OkAsyncFunc<T>.Instance;
            return AsyncPrimitives.MakeAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>(new Timeout.BindChild<T>(child, binder));
        }
    }

    /// <summary>
    /// Async body that runs the StartChild computation to get the child handle and then hands the
    /// handle to binder.
    /// </summary>
    [Serializable]
    internal sealed class BindNested<T> : FSharpFunc<AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>>, AsyncReturn> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<FSharpAsync<T>> computation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<FSharpAsync<T>, FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>> binder;

        [DebuggerNonUserCode]
        internal BindNested(FSharpAsync<FSharpAsync<T>> computation, FSharpFunc<FSharpAsync<T>, FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>> binder) {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>> ctxt) =>
            AsyncPrimitives.Bind<FSharpResult<T, Timeout.TimeoutErrorResult>, FSharpAsync<T>>(ctxt, this.computation, this.binder);
    }

    /// <summary>
    /// Delayed body of the pipeline; its fields are copied from TimeoutWorker, so each run uses the
    /// same worker and timeout.
    /// </summary>
    [Serializable]
    internal sealed class StartChildWithTimeout<T> : FSharpFunc<Unit, FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>> {
        public FSharpAsync<T> workerF;

        public int timeout;

        [DebuggerNonUserCode]
        internal StartChildWithTimeout(FSharpAsync<T> workerF, int timeout) {
            this.workerF = workerF;
            this.timeout = timeout;
        }

        public override FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>> Invoke(Unit unitVar) {
            // StartChild starts the worker and yields a handle to await; the timeout is applied as
            // milliseconds to the wait on that handle, and awaiting past it raises
            // TimeoutException.
            FSharpAsync<FSharpAsync<T>> startedChild = FSharpAsync.StartChild<T>(this.workerF, FSharpOption<int>.Some(this.timeout));
            FSharpFunc<FSharpAsync<T>, FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>> binder = Timeout.ChildBinder<T>.Instance;
            return AsyncPrimitives.MakeAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>(new Timeout.BindNested<T>(startedChild, binder));
        }
    }

    /// <summary>
    /// Completes at once with the Error Timeout result built by ExceptionToAsyncResult.
    /// </summary>
    [Serializable]
    internal sealed class TimeoutReturner<T> : FSharpFunc<AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>>, AsyncReturn> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpResult<T, Timeout.TimeoutErrorResult> value;

        [DebuggerNonUserCode]
        internal TimeoutReturner(FSharpResult<T, Timeout.TimeoutErrorResult> value) => this.value = value;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>> ctxt) =>
            AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>>.Success(ctxt, this.value);
    }

    /// <summary>
    /// Completes at once with the Error OtherException result; it behaves the same as
    /// TimeoutReturner and differs only in the value it is given.
    /// </summary>
    [Serializable]
    internal sealed class OtherExceptionReturner<T> : FSharpFunc<AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>>, AsyncReturn> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpResult<T, Timeout.TimeoutErrorResult> value;

        [DebuggerNonUserCode]
        internal OtherExceptionReturner(FSharpResult<T, Timeout.TimeoutErrorResult> value) => this.value = value;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>> ctxt) =>
            AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>>.Success(ctxt, this.value);
    }

    /// <summary>
    /// Handler for TryWith that returns Some for every exception, so no exception passed to it
    /// escapes the pipeline.
    /// </summary>
    [Serializable]
    internal sealed class ExceptionHandler<T> : FSharpFunc<Exception, FSharpOption<FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>>> {
        internal static readonly Timeout.ExceptionHandler<T> Instance = new Timeout.ExceptionHandler<T>();

        [DebuggerNonUserCode]
        internal ExceptionHandler() {
        }

        public override FSharpOption<FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>> Invoke(Exception exn) => FSharpOption<FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>>.Some(Timeout.ExceptionToAsyncResult<T>(exn));
    }

    /// <summary>
    /// Runs the pipeline body under TryWith, so exceptions from starting, awaiting or timing out
    /// the child become Error results.
    /// </summary>
    [Serializable]
    internal sealed class TryWithAsync<T> : FSharpFunc<AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>>, AsyncReturn> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>> computation;

        [DebuggerNonUserCode]
        internal TryWithAsync(FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>> computation) => this.computation = computation;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<T, Timeout.TimeoutErrorResult>> ctxt) =>
            AsyncPrimitives.TryWith<FSharpResult<T, Timeout.TimeoutErrorResult>>(ctxt, this.computation, Timeout.ExceptionHandler<T>.Instance);
    }

    /// <summary>
    /// Built by functionOrTimeout and invoked when the outer delayed async runs; it assembles the
    /// guarded pipeline afresh on each run.
    /// </summary>
    [Serializable]
    internal sealed class TimeoutWorker<T> : FSharpFunc<Unit, FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>> {
        public FSharpAsync<T> workerF;

        public int timeout;

        [DebuggerNonUserCode]
        internal TimeoutWorker(FSharpAsync<T> workerF, int timeout) {
            this.workerF = workerF;
            this.timeout = timeout;
        }

        public override FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>> Invoke(Unit unitVar) {
            // The body is delayed as well, so StartChild is called inside the TryWith, and a
            // failure when starting the child is caught too.
            FSharpAsync<FSharpResult<T, Timeout.TimeoutErrorResult>> body = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new Timeout.StartChildWithTimeout<T>(this.workerF, this.timeout));
            return AsyncPrimitives.MakeAsync<FSharpResult<T, Timeout.TimeoutErrorResult>>(new Timeout.TryWithAsync<T>(body));
        }
    }
}
