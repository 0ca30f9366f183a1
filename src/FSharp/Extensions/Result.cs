/*
 * Adds helpers for F# Result values: unwrapping with a default or an exception, converting to and
 * from options, folding a list of unit results, and catching exceptions either directly or inside
 * async workflows. Each helper checks the Tag itself or delegates to FSharp.Core modules, passing
 * small closure classes nested below. Stateless closures keep one static Instance per generic
 * instantiation, while the others capture a function or value through their constructor. For
 * tryFailWithExnAsync, DelayedAsync, DelayedAsyncBind, AsyncBinder, AsyncResultWrapper,
 * TryWithAsync and ExceptionOptionHandler chain together so the source workflow's value becomes Ok
 * and any exception it raises becomes Error.
 */
namespace FSharp.Extensions;
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using System.Globalization;

public static partial class Result
{
    /// <summary>
    /// Ok becomes Some of the value; any Error becomes None, which F# represents as null, so the
    /// error value is dropped.
    /// </summary>
    public static FSharpOption<a> toOption<a,b>(FSharpResult<a,b> r)
    {
        if (r.Tag == FSharpResult<a,b>.Tags.Ok)
        {
            return FSharpOption<a>.Some(r.ResultValue);
        }
        return null;
    }

    /// <summary>
    /// The generic order is swapped relative to the result: f maps the error type a to the success
    /// type b, and it is invoked only for an Error.
    /// </summary>
    public static b defaultWith<a,b>(FSharpFunc<a,b> f, FSharpResult<b,a> r)
    {
        if (r.Tag == FSharpResult<b,a>.Tags.Ok)
        {
            return r.ResultValue;
        }
        return f.Invoke(r.ErrorValue);
    }

    /// <summary>
    /// Unlike defaultWith, d is already evaluated by the caller even when r is Ok; it is returned
    /// only for an Error.
    /// </summary>
    public static a defaultValue<a,b>(a d, FSharpResult<a,b> r)
    {
        if (r.Tag == FSharpResult<a,b>.Tags.Ok)
        {
            return r.ResultValue;
        }
        return d;
    }

    /// <summary>
    /// Goes through defaultWith with ErrorThrower, an FSharpFunc from the error type to the success
    /// type, so an Ok value is returned and an Error always throws System.Exception carrying the
    /// error's text.
    /// </summary>
    public static a get<a,b>(FSharpResult<a,b> r)
    {
        return Result.defaultWith(Result.ErrorThrower<a,b>.Instance
        , r);
    }

    /// <summary>
    /// Some v maps through OkWrapper to Ok v; on None, DefaultWith calls ErrorProducer, which
    /// invokes f with unit and wraps its output as Error, so f runs only when the option is empty.
    /// </summary>
    public static FSharpResult<b, a> ofOption<a, b>(FSharpFunc<Unit, a> f, FSharpOption<b> vO)
    {
        return OptionModule.DefaultWith(new Result.ErrorProducer<a,b>(
            f),
            OptionModule.Map(Result.OkWrapper<a,b>.Instance,
            vO));
    }

    /// <summary>
    /// Flattens a result holding an option: an Error passes through unchanged, Ok(Some v) becomes
    /// Ok v, and Ok(None) becomes Error of f's output through OptionBinder and ofOption.
    /// </summary>
    public static FSharpResult<b, a> absorbO<a, b>(FSharpFunc<Unit, a> f, FSharpResult<FSharpOption<b>, a> vOR)
    {
        return ResultModule.Bind<FSharpOption<b>, b, a>(new Result.OptionBinder<a,b>(
            f),
            vOR);
    }

    /// <summary>
    /// Throws the stored exception object itself, so the caller sees its original type; the stack
    /// trace then starts at this throw.
    /// </summary>
    public static a getOrThrow<a, b>(FSharpResult<a, b> r) where b: Exception
    {
        if (r.Tag == FSharpResult<a, b>.Tags.Ok)
        {
            return r.ResultValue;
        }
        b failure = r.ErrorValue;
        throw failure;
    }

    public static a getOrThrowExn<a, b>(FSharpResult<a, b> r)
    {
        if (r.Tag == FSharpResult<a, b>.Tags.Ok)
        {
            return r.ResultValue;
        }
        b failure = r.ErrorValue;
        // The %A structured printer formats an error of any type; for example an Error holding the
        // string x gives the message Result was not successful ("x").
        string message = Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen
        (new PrintfFormat<FSharpFunc<b, string>, Unit, string, string, b>
        ("Result was not successful (%A)"))
        .Invoke(failure);
        throw new InvalidOperationException(message);
    }

    /// <summary>
    /// Folds left to right starting from Ok (), so an empty list or an all-Ok list yields Ok (),
    /// and otherwise the first Error is returned.
    /// </summary>
    public static FSharpResult<Unit, a> bindList<a>(FSharpList<FSharpResult<Unit, a>> resultList)
    {
        FSharpFunc<FSharpResult<Unit, a>, FSharpFunc<FSharpResult<Unit, a>, FSharpResult<Unit, a>>> folder = Result.ResultFolder<a>.Instance;
        return ListModule.Fold<FSharpResult<Unit, a>, FSharpResult<Unit, a>>(
        folder,
        (FSharpResult<Unit, a>.NewOk(null as Unit)),
        resultList);
    }

    public static FSharpResult<a, Exception> tryFailWithExn<a>(a f)
    {
        FSharpResult<a, Exception> result;
        try
        {
            result = FSharpResult<a, Exception>.NewOk(f);
        }
        catch (Exception exn)
        {
            result = FSharpResult<a, Exception>.NewError(exn);
        }
        return result;
    }

    /// <summary>
    /// Nothing runs until the returned workflow starts; Delay then calls DelayedAsync, which places
    /// a further delayed bind of f inside TryWithAsync. f's value becomes Ok through
    /// AsyncResultWrapper, and an exception from f becomes Error through ExceptionOptionHandler and
    /// errorAsync.
    /// </summary>
    public static FSharpAsync<FSharpResult<a, Exception>> tryFailWithExnAsync<a>(FSharpAsync<a> f)
    {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new Result.DelayedAsync<a>(
        f));
    }

    /// <summary>
    /// fE runs on an Error value and f on an Ok value; exactly one of them runs.
    /// </summary>
    public static void iter<a, b>(FSharpFunc<a, Unit> fE, FSharpFunc<b, Unit> f, FSharpResult<b, a> r)
    {
        if (r.Tag == FSharpResult<b, a>.Tags.Ok)
        {
            f.Invoke(r.ResultValue);
        }
        else
        {
            fE.Invoke(r.ErrorValue);
        }
    }

    /// <summary>
    /// Builds a workflow that, when started, completes at once with Error exn instead of raising
    /// the exception.
    /// </summary>
    public static FSharpAsync<FSharpResult<a, Exception>> errorAsync<a>(Exception exn)
    {
        return AsyncPrimitives.MakeAsync(new Result.AsyncResultValue<a>(
        FSharpResult<a, Exception>.NewError(exn)));
    }

    [Serializable]
    internal sealed class ErrorThrower<a,b>: FSharpFunc<b,a>
    {
        /// <summary>
        /// Formattable errors, such as numbers, are rendered with the invariant culture, so a
        /// double 1.5 gives 1.5 even under a culture using a decimal comma; a null error gives an
        /// empty message and anything else uses ToString. Every path throws, so no value of type a
        /// is ever returned.
        /// </summary>
        public override a Invoke(b x) {
            object obj = x;
            System.IFormattable formattable = obj as System.IFormattable;
            string message;
            if (formattable != null) {
                message = formattable.ToString(null, CultureInfo.InvariantCulture);
            } else {
                if (obj == null)
                {
                    message = "";
                } else {
                    message = x.ToString();
                }
            }
            throw new System.Exception(message);
        }

        [DebuggerNonUserCode()]
        internal ErrorThrower() {
        }

        internal static readonly Result.ErrorThrower<a,b> Instance = new Result.ErrorThrower<a,b>();
    }

    [Serializable]
    internal sealed class ErrorProducer<a,b>: FSharpFunc<Unit,FSharpResult<b,a>>
    {
        /// <summary>
        /// Calls the captured producer with unit on each invocation and wraps its result as Error.
        /// </summary>
        public override FSharpResult<b, a> Invoke(Unit x) {
            return (
            FSharpResult<b, a>.NewError
            (Producer.Invoke(x))
            );
        }

        [DebuggerNonUserCode()]
        internal ErrorProducer(FSharpFunc<Unit,a> f) {
            this.Producer = f;
        }

        public FSharpFunc<Unit,a> Producer;
    }

    [Serializable]
    internal sealed class OkWrapper<a,b>: FSharpFunc<b,FSharpResult<b,a>>
    {
        /// <summary>
        /// Used by ofOption as the mapping for a Some value.
        /// </summary>
        public override FSharpResult<b, a> Invoke(b value) {
            return FSharpResult<b, a>.NewOk(value);
        }

        [DebuggerNonUserCode()]
        internal OkWrapper() {
        }

        internal static readonly Result.OkWrapper<a,b> Instance = new Result.OkWrapper<a,b>();
    }

    [Serializable]
    internal sealed class EmptyOkProvider<a,b>: FSharpFunc<Unit,FSharpResult<FSharpOption<a>,b>>
    {
        /// <summary>
        /// Returns Ok holding None; null is F#'s representation of None.
        /// </summary>
        public override FSharpResult<FSharpOption<a>, b> Invoke(Unit unitVar0) {
            return FSharpResult<FSharpOption<a>, b>.NewOk
            (null as FSharpOption<a>);
        }

        [DebuggerNonUserCode()]
        internal EmptyOkProvider() {
        }

        internal static readonly Result.EmptyOkProvider<a,b> Instance = new Result.EmptyOkProvider<a,b>();
    }

    [Serializable]
    internal sealed class SomeWrapper<a>: FSharpFunc<a,FSharpOption<a>>
    {
        /// <summary>
        /// Wraps any value, including null, as Some.
        /// </summary>
        public override FSharpOption<a> Invoke(a value) {
            return FSharpOption<a>.Some(value);
        }

        [DebuggerNonUserCode()]
        internal SomeWrapper() {
        }

        internal static readonly Result.SomeWrapper<a> Instance = new Result.SomeWrapper<a>();
    }

    [Serializable]
    internal sealed partial class OptionMapper<a,b>: FSharpFunc<FSharpResult<a,b>,FSharpResult<FSharpOption<a>,b>>
    {
        /// <summary>
        /// Maps only an Ok value through the captured mapping; an Error is returned unchanged by
        /// ResultModule.Map.
        /// </summary>
        public override FSharpResult<FSharpOption<a>, b> Invoke(FSharpResult<a, b> r) {
            return ResultModule.Map<a, FSharpOption<a>, b>(mapping, r);
        }

        [DebuggerNonUserCode()]
        internal OptionMapper(FSharpFunc<a,FSharpOption<a>> mapping) {
            this.mapping = mapping;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<a,FSharpOption<a>> mapping;
    }

    [Serializable]
    internal sealed partial class OptionBinder<a,b>: FSharpFunc<FSharpOption<b>,FSharpResult<b,a>>
    {
        /// <summary>
        /// Serves as the binder in absorbO and delegates to ofOption with the stored producer, so
        /// None yields Error of the producer's value.
        /// </summary>
        public override FSharpResult<b, a> Invoke(FSharpOption<b> vO) => ofOption<a, b>(Producer, vO);

        [DebuggerNonUserCode()]
        internal OptionBinder(FSharpFunc<Unit,a> f) {
            this.Producer = f;
        }

        public FSharpFunc<Unit,a> Producer;
    }

    [Serializable]
    internal sealed class ConstantResult<a>: FSharpFunc<Unit,FSharpResult<Unit,a>>
    {
        /// <summary>
        /// Ignores the unit input and returns the captured element, which lets Bind replace an Ok
        /// accumulator with the current list element.
        /// </summary>
        public override FSharpResult<Unit, a> Invoke(Unit unitVar) {
            return elem;
        }

        [DebuggerNonUserCode()]
        internal ConstantResult(FSharpResult<Unit,a> elem) {
            this.elem = elem;
        }

        public FSharpResult<Unit,a> elem;
    }

    [Serializable]
    internal sealed class ResultFolder<a>: OptimizedClosures.FSharpFunc<FSharpResult<Unit,a>,FSharpResult<Unit,a>,FSharpResult<Unit,a>>
    {
        /// <summary>
        /// An Error accumulator makes Bind return it unchanged, while an Ok () accumulator is
        /// replaced by elem; for example [Ok (); Error e1; Error e2] folds to Ok (), then Error e1,
        /// then stays Error e1.
        /// </summary>
        public override FSharpResult<Unit, a> Invoke(FSharpResult<Unit, a> acc, FSharpResult<Unit, a> elem) {
            return ResultModule.Bind<Unit, Unit, a>(
                new Result.ConstantResult<a>(
                elem), acc);
        }

        [DebuggerNonUserCode()]
        internal ResultFolder() {
        }

        internal static readonly Result.ResultFolder<a> Instance = new Result.ResultFolder<a>();
    }

    [Serializable]
    internal sealed class ValueCompletion<a>: FSharpFunc<AsyncActivation<FSharpResult<a,Exception>>,AsyncReturn>
    {
        /// <summary>
        /// Completes the activation through its success continuation with the stored result,
        /// without waiting.
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<a, Exception>> ctxt) {
            return AsyncActivation<FSharpResult<a, Exception>>.Success(ctxt, value);
        }

        [DebuggerNonUserCode()]
        internal ValueCompletion(FSharpResult<a,Exception> value) {
            this.value = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpResult<a,Exception> value;
    }

    [Serializable]
    internal sealed class AsyncResultWrapper<a>: FSharpFunc<a,FSharpAsync<FSharpResult<a,Exception>>>
    {
        /// <summary>
        /// Acts as the bind continuation for the source workflow: wraps its value as Ok and returns
        /// a workflow that yields that result at once.
        /// </summary>
        public override FSharpAsync<FSharpResult<a, Exception>> Invoke(a r) {
            FSharpResult<a, Exception> ok = FSharpResult<a, Exception>.NewOk(r);
            return AsyncPrimitives.MakeAsync(new Result.ValueCompletion<a>(
            ok));
        }

        [DebuggerNonUserCode()]
        internal AsyncResultWrapper() {
        }

        internal static readonly Result.AsyncResultWrapper<a> Instance = new Result.AsyncResultWrapper<a>();
    }

    [Serializable]
    internal sealed class AsyncBinder<a>: FSharpFunc<AsyncActivation<FSharpResult<a,Exception>>,AsyncReturn>
    {
        /// <summary>
        /// Runs Source and passes its value to binder within the same activation; an exception from
        /// Source goes to the activation's exception path, which TryWithAsync intercepts.
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<a, Exception>> ctxt) {
            return AsyncPrimitives.Bind(
            ctxt,
            Source,
            binder);
        }

        [DebuggerNonUserCode()]
        internal AsyncBinder(FSharpAsync<a> f, FSharpFunc<a,FSharpAsync<FSharpResult<a,Exception>>> binder) {
            this.Source = f;
            this.binder = binder;
        }

        public FSharpAsync<a> Source;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<a,FSharpAsync<FSharpResult<a,Exception>>> binder;
    }

    [Serializable]
    internal sealed class DelayedAsyncBind<a>: FSharpFunc<Unit,FSharpAsync<FSharpResult<a,Exception>>>
    {
        /// <summary>
        /// Builds the bind of Source into AsyncResultWrapper only when the delayed workflow starts,
        /// so each run creates a fresh AsyncBinder.
        /// </summary>
        public override FSharpAsync<FSharpResult<a, Exception>> Invoke(Unit unitVar) {
            FSharpFunc<a, FSharpAsync<FSharpResult<a, Exception>>> binder = Result.AsyncResultWrapper<a>.Instance;
            return AsyncPrimitives.MakeAsync(new Result.AsyncBinder<a>(
            Source,
            binder));
        }

        [DebuggerNonUserCode()]
        internal DelayedAsyncBind(FSharpAsync<a> f) {
            this.Source = f;
        }

        public FSharpAsync<a> Source;
    }

    [Serializable]
    internal sealed partial class AsyncResultValue<a>: FSharpFunc<AsyncActivation<FSharpResult<a,Exception>>,AsyncReturn>
    {
        /// <summary>
        /// Completes the activation with the stored result the same way ValueCompletion does;
        /// errorAsync uses it to deliver a prebuilt Error.
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<a, Exception>> ctxt) {
            return AsyncActivation<FSharpResult<a, Exception>>.Success(ctxt, value);
        }

        [DebuggerNonUserCode()]
        internal AsyncResultValue(FSharpResult<a,Exception> value) {
            this.value = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpResult<a,Exception> value;
    }

    [Serializable]
    internal sealed class ExceptionOptionHandler<a>: FSharpFunc<Exception,FSharpOption<FSharpAsync<FSharpResult<a,Exception>>>>
    {
        /// <summary>
        /// Returning Some for every exception means TryWith handles all of them by continuing with
        /// an Error workflow rather than rethrowing.
        /// </summary>
        public override FSharpOption<FSharpAsync<FSharpResult<a, Exception>>> Invoke(Exception exn) {
            return FSharpOption<FSharpAsync<FSharpResult<a, Exception>>>.Some(
        Result.errorAsync<a>(exn));
        }

        [DebuggerNonUserCode()]
        internal ExceptionOptionHandler() {
        }

        internal static readonly Result.ExceptionOptionHandler<a> Instance = new Result.ExceptionOptionHandler<a>();
    }

    [Serializable]
    internal sealed class TryWithAsync<a>: FSharpFunc<AsyncActivation<FSharpResult<a,Exception>>,AsyncReturn>
    {
        /// <summary>
        /// Runs the computation under ExceptionOptionHandler, so an exception raised while it runs
        /// completes ctxt with an Error result.
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<a, Exception>> ctxt) {
            return AsyncPrimitives.TryWith(
            ctxt,
            computation,
            Result.ExceptionOptionHandler<a>.Instance);
        }

        [DebuggerNonUserCode()]
        internal TryWithAsync(FSharpAsync<FSharpResult<a,Exception>> computation) {
            this.computation = computation;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<FSharpResult<a,Exception>> computation;
    }

    [Serializable]
    internal sealed class DelayedAsync<a>: FSharpFunc<Unit,FSharpAsync<FSharpResult<a,Exception>>>
    {
        /// <summary>
        /// Called by Delay each time the workflow from tryFailWithExnAsync starts; because the
        /// inner delay sits inside TryWithAsync, exceptions raised while building the bind or while
        /// running Source are both caught.
        /// </summary>
        public override FSharpAsync<FSharpResult<a, Exception>> Invoke(Unit unitVar) {
            FSharpAsync<FSharpResult<a, Exception>> recover = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new Result.DelayedAsyncBind<a>(
            Source));
            return AsyncPrimitives.MakeAsync(new Result.TryWithAsync<a>(
            recover));
        }

        [DebuggerNonUserCode()]
        internal DelayedAsync(FSharpAsync<a> f) {
            this.Source = f;
        }

        public FSharpAsync<a> Source;
    }
}
