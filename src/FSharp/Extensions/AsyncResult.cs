/*
 * Builds F# async computations whose result is an FSharpResult, so that a chain of steps stops at
 * the first Error. The public helpers do little themselves: they wire small FSharpFunc subclasses
 * together. Activation classes hand AsyncPrimitives either a fixed value to succeed with or a
 * source and a binder to run in turn. Binder classes look at each Result and either call the
 * user's function or pass the Error along. BindResultAsync is the bind that map, bind,
 * traverseSeq, insertO, insertR and ConditionalLoop go through. iterS and iterA run a computation
 * and give its Result to Result.iter together with two actions; iterS blocks the caller until that
 * is done, and iterA starts it and returns.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
namespace FSharp.Extensions{
 public static partial class AsyncResult{
/// <summary>
/// Wraps a Result that is already known in an async that completes with it as soon as it is run;
/// MapperClosure uses it to return the rewritten Result.
/// </summary>
internal static FSharpAsync<FSharpResult<c, b>> ResultToAsync<b, c>(FSharpResult<c, b> v)
{
return AsyncPrimitives.MakeAsync<FSharpResult<c, b>>(new ResultReturn<b, c>(v));
}

 /// <summary>
 /// Nothing is computed here; the async succeeds with vR each time it is run.
 /// </summary>
 public static FSharpAsync<a> Return<a>(
  a vR)
 {
  return AsyncPrimitives.MakeAsync<a>(new ValueReturn<a>(vR));
 }

/// <summary>
/// Lifts the Unit that a synchronous action returned into an async, so that ResultUnitCallback can
/// serve as an async binder on the iterS path.
/// </summary>
internal static FSharpAsync<Unit> UnitToAsync(Unit v)
{
return AsyncPrimitives.MakeAsync<Unit>(new UnitReturn(v));
}

 /// <summary>
 /// vRA runs on the calling thread through RunSynchronously, so this returns only after the Result
 /// has been handed to Result.iter with fE and f; an exception raised in vRA or in an action
 /// reaches the caller from there.
 /// </summary>
 public static void iterS<a, b>(
FSharpFunc<a, Unit> fE,
FSharpFunc<b, Unit> f,
     FSharpAsync<FSharpResult<b, a>> vRA) {
 IterSyncFactory<a, b> factory = IterSyncFactory<a, b>.Instance;
 // The factory chains ResultUnitCallback, IterSyncAsyncMaker and IterSyncRunner around the Result
 // action; the second Invoke builds the async for vRA and runs it.
 factory.Invoke(new ResultIterSync<a, b>(fE, f)).Invoke(vRA);
}

/// <summary>
/// Same shape as UnitToAsync, but serves ResultUnitAsyncWrapper on the iterA path.
/// </summary>
internal static FSharpAsync<Unit> UnitValueToAsync(Unit v)
{
return AsyncPrimitives.MakeAsync<Unit>(new UnitValueReturn(v));
}

 /// <summary>
 /// Unlike iterS, the computation is started with FSharpAsync.Start and this returns at once, so fE
 /// or f runs later, after the caller has moved on.
 /// </summary>
 public static void iterA<a, b>(
 FSharpFunc<a, Unit> fE,
 FSharpFunc<b, Unit> f,
     FSharpAsync<FSharpResult<b, a>> vRA) {
  // The factory holds no state, so one cached instance per type pair serves every call.
  IterAsyncFactory<a, b> factory = IterAsyncFactory<a, b>.Instance;
  factory.Invoke(new ResultIterAsync<a, b>(fE, f)).Invoke(vRA);
 }

 /// <summary>
 /// Delay defers everything, including building the binder, until the result is run, so each run
 /// starts vRA afresh. BindResultFunction then calls fRA only for an Ok value and rewraps an Error
 /// at the new type, so fRA never sees an Error. Example: vRA yielding Ok 3 and fRA = x -&gt; rtn
 /// (x * 2) gives Ok 6; vRA yielding Error "e" gives Error "e" and fRA is not called.
 /// </summary>
 public static FSharpAsync<FSharpResult<b, c>> BindResultAsync<a, b, c>(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> fRA, FSharpAsync<FSharpResult<a, c>> vRA) {
  return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<b, c>>(new BindDelayed<a, b, c>(fRA, vRA));
 }

 /// <summary>
 /// f is a plain function, so MapBinder wraps what it returns in Ok before the bind; f is applied
 /// to Ok values alone. Example: Ok 2 with f = x -&gt; x + 1 gives Ok 3.
 /// </summary>
 public static FSharpAsync<FSharpResult<b, c>> MapResultAsync<a, b, c>(FSharpFunc<a, b> f,
  FSharpAsync<FSharpResult<a, c>> m) {
  return BindResultAsync<a, b, c>(new MapBinder<a, b, c>(f), m);
 }

 /// <summary>
 /// Lifts v into an async that succeeds with Ok v; the error type b is left for the caller to
 /// choose, which lets the result feed any bind.
 /// </summary>
 public static FSharpAsync<FSharpResult<a, b>> rtn<a, b>(a v) {
  return AsyncPrimitives.MakeAsync<FSharpResult<a, b>>(new ResultValue<a, b>(FSharpResult<a, b>.NewOk(v)));
 }

 /// <summary>
 /// The same bind as BindResultAsync, under the name callers use.
 /// </summary>
 public static FSharpAsync<FSharpResult<b, c>> bind<a, b, c>(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> fRA, FSharpAsync<FSharpResult<a, c>> vRA) {
  return BindResultAsync<a, b, c>(fRA, vRA);
 }

 /// <summary>
 /// This binds straight through AsyncPrimitives with ResultBinder instead of going through
 /// BindResultAsync, because MapperClosure needs to see both cases: it rewrites an Error and passes
 /// an Ok on.
 /// </summary>
 public static FSharpAsync<FSharpResult<c, b>> mapError<a, b, c>(FSharpFunc<a, b> fE, FSharpAsync<FSharpResult<c, a>> vRA) {
  return AsyncPrimitives.MakeAsync<FSharpResult<c, b>>(new ResultBinder<a, b, c>(vRA, new MapperClosure<a, b, c>(fE)));
 }

 /// <summary>
 /// The asyncs f returns run in order; the first Error stops the rest, else Ok of all the values.
 /// </summary>
 public static FSharpAsync<FSharpResult<IEnumerable<b>, c>> traverseSeq<a, b, c>(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> f, IEnumerable<a> sq) {
  // FoldBack walks from the last element to the first, starting from async Ok of an empty list,
  // and for each x calls f x at once, so f is called for every element here, before anything runs.
  // Each step runs f's async first and the tail only on Ok, so the asyncs run in sequence order.
  // Example with [1; 2]: f 1's async runs, on Ok v1 f 2's async runs, on Ok v2 the seed yields Ok
  // [], then cons gives [v2] and [v1; v2].
  FSharpAsync<FSharpResult<FSharpList<b>, c>> list = SeqModule.FoldBack<a, FSharpAsync<FSharpResult<FSharpList<b>, c>>>(new CurriedBinder<a, b, c>(f), sq, rtn<FSharpList<b>, c>(FSharpList<b>.Empty));
  // An F# list already implements IEnumerable, so ListToSeq just returns the list as the Ok value.
  return BindResultAsync<FSharpList<b>, IEnumerable<b>, c>(ListToSeq<b, c>.Instance, list);
 }

 public static FSharpAsync<FSharpResult<IEnumerable<a>, b>> sequenceSeq<a, b>(IEnumerable<FSharpAsync<FSharpResult<a, b>>> sq) {
// The elements are already asyncs, so the identity closure stands in for f and each element runs
// as given, in order, until the first Error.
return traverseSeq<FSharpAsync<FSharpResult<a, b>>, a, b>(IdentityAsync<a, b>.Instance, sq);
}

/// <summary>
/// None becomes an async that yields Ok None without running anything. Some m runs m and wraps its
/// Ok value in Some, while an Error from m comes out as the outer Error.
/// </summary>
public static FSharpAsync<FSharpResult<FSharpOption<a>, b>> insertO<a, b>(FSharpOption<FSharpAsync<FSharpResult<a, b>>> vRAO) {
    return OptionModule.DefaultWith<FSharpAsync<FSharpResult<FSharpOption<a>, b>>>(NoneAsync<a, b>.Instance,
            OptionModule.Map<FSharpAsync<FSharpResult<a, b>>, FSharpAsync<FSharpResult<FSharpOption<a>, b>>>(OptionBinder<a, b>.Instance, vRAO));
}

 public static FSharpAsync<FSharpResult<FSharpResult<a, c>, b>> insertR<a, b, c>(
  FSharpResult<FSharpAsync<FSharpResult<a, b>>, c> vRAR) {
  // Ok holds an async to run: its Ok x becomes Ok (Ok x), and its Error e stays the outer Error e.
  if (vRAR.IsOk) {
   return BindResultAsync<a, FSharpResult<a, c>, b>(OkAsync<a, b, c>.Instance, vRAR.ResultValue);
  }
  else {
   // An outer Error c needs nothing run and becomes an async yielding Ok (Error c), so the error
   // of the Result type c ends up inside the Ok.
   return rtn<FSharpResult<a, c>, b>(FSharpResult<a, c>.NewError(vRAR.ErrorValue));
  }
 }

/// <summary>
/// Completes at once with v; ResultFlatten uses it to return the flattened Result.
/// </summary>
internal static FSharpAsync<FSharpResult<a, b>> ResultAsync<a, b>(FSharpResult<a, b> v)
{
return AsyncPrimitives.MakeAsync<FSharpResult<a, b>>(new ResultActivation<a, b>(v));
}

/// <summary>
/// The Result is returned as it is; only the order of its type parameters is written the other way
/// round, to fit ErrorProducer.
/// </summary>
internal static FSharpAsync<FSharpResult<b, a>> SwapResultAsync<a, b>(FSharpResult<b, a> v)
{
return AsyncPrimitives.MakeAsync<FSharpResult<b, a>>(new SwapActivation<a, b>(v));
}

[Serializable]
internal sealed partial class ResultReturn<b, c> : FSharpFunc<AsyncActivation<FSharpResult<c, b>>, AsyncReturn> {
/// <summary>
/// Handed back on every run, so running the same async twice gives the same Result.
/// </summary>
public FSharpResult<c, b> Result;

internal ResultReturn(FSharpResult<c, b> v)
{
this.Result = v;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpResult<c, b>> ctxt)
{
return AsyncActivation<FSharpResult<c, b>>.Success(ctxt, Result);
}
}

[Serializable]
internal sealed partial class MapperClosure<a, b, c> : FSharpFunc<FSharpResult<c, a>, FSharpAsync<FSharpResult<c, b>>> {
public FSharpFunc<a, b> Mapper;

internal MapperClosure(FSharpFunc<a, b> fE)
{
this.Mapper = fE;
}

/// <summary>
/// AsyncPrimitives.Bind in ResultBinder calls this with the whole Result that the source produced.
/// </summary>
public override FSharpAsync<FSharpResult<c, b>> Invoke(FSharpResult<c, a> vR)
{
// Only the error is mapped; an Ok value is rewrapped as it is, because the error type changes.
return ResultToAsync<b, c>(vR.IsOk ? FSharpResult<c, b>.NewOk(vR.ResultValue) : FSharpResult<c, b>.NewError(Mapper.Invoke(vR.ErrorValue)));
}
}

[Serializable]
internal sealed partial class ResultBinder<a, b, c> : FSharpFunc<AsyncActivation<FSharpResult<c, b>>, AsyncReturn> {
/// <summary>
/// Runs first; its Result, Ok or Error alike, goes to Binder.
/// </summary>
public FSharpAsync<FSharpResult<c, a>> Source;

public FSharpFunc<FSharpResult<c, a>, FSharpAsync<FSharpResult<c, b>>> Binder;

internal ResultBinder(FSharpAsync<FSharpResult<c, a>> v, FSharpFunc<FSharpResult<c, a>, FSharpAsync<FSharpResult<c, b>>> f)
{
this.Source = v;
this.Binder = f;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpResult<c, b>> ctxt)
{
// Bind runs Source under ctxt and passes its result to Binder; the async Binder returns is what
// completes ctxt.
return AsyncPrimitives.Bind<FSharpResult<c, b>, FSharpResult<c, a>>(ctxt, Source, Binder);
}
}

[Serializable]
internal sealed partial class ResultValue<a, b> : FSharpFunc<AsyncActivation<FSharpResult<a, b>>, AsyncReturn> {
/// <summary>
/// The Ok value that rtn builds; Invoke succeeds with it on every run.
/// </summary>
public FSharpResult<a, b> value;

internal ResultValue(FSharpResult<a, b> value)
{
this.value = value;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpResult<a, b>> ctxt)
{
return AsyncActivation<FSharpResult<a, b>>.Success(ctxt, value);
}
}

[Serializable]
internal sealed partial class SwappedResultValue<a, b> : FSharpFunc<AsyncActivation<FSharpResult<b, a>>, AsyncReturn> {
public FSharpResult<b, a> value;

internal SwappedResultValue(FSharpResult<b, a> value)
{
this.value = value;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpResult<b, a>> ctxt)
{
return AsyncActivation<FSharpResult<b, a>>.Success(ctxt, value);
}
}

[Serializable]
internal sealed partial class ValueReturn<a> : FSharpFunc<AsyncActivation<a>, AsyncReturn> {
/// <summary>
/// The value Return's async succeeds with on each run.
/// </summary>
public a Value;

internal ValueReturn(a vR)
{
this.Value = vR;
}

public override AsyncReturn Invoke(AsyncActivation<a> ctxt)
{
return AsyncActivation<a>.Success(ctxt, Value);
}
}

[Serializable]
internal sealed partial class UnitReturn : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
/// <summary>
/// The Unit returned by the action on the iterS path.
/// </summary>
public Unit Input;

internal UnitReturn(Unit v)
{
this.Input = v;
}

public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
{
return AsyncActivation<Unit>.Success(ctxt, Input);
}
}

/// <summary>
/// Adapts a Unit-returning Result action into the async binder that IterSyncBind needs; the action
/// runs when Bind hands over the source's Result.
/// </summary>
[Serializable]
internal sealed class ResultUnitCallback<a, b> : FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> {
public FSharpFunc<FSharpResult<b, a>, Unit> Continuation;

internal ResultUnitCallback(FSharpFunc<FSharpResult<b, a>, Unit> f)
{
this.Continuation = f;
}

public override FSharpAsync<Unit> Invoke(FSharpResult<b, a> x)
{
return UnitToAsync(Continuation.Invoke(x));
}
}

/// <summary>
/// Runs Source, then Binder with its Result, under one activation.
/// </summary>
[Serializable]
internal sealed class IterSyncBind<a, b> : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
public FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> Binder;

public FSharpAsync<FSharpResult<b, a>> Source;

internal IterSyncBind(FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> f, FSharpAsync<FSharpResult<b, a>> vA)
{
this.Binder = f;
this.Source = vA;
}

public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
{
return AsyncPrimitives.Bind<Unit, FSharpResult<b, a>>(ctxt, Source, Binder);
}
}

/// <summary>
/// Each call builds a new async for the given source; nothing runs until IterSyncRunner runs it.
/// </summary>
[Serializable]
internal sealed class IterSyncAsyncMaker<a, b> : FSharpFunc<FSharpAsync<FSharpResult<b, a>>, FSharpAsync<Unit>> {
public FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> Continuation;

internal IterSyncAsyncMaker(FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> f)
{
this.Continuation = f;
}

public override FSharpAsync<Unit> Invoke(FSharpAsync<FSharpResult<b, a>> vA)
{
return AsyncPrimitives.MakeAsync<Unit>(new IterSyncBind<a, b>(Continuation, vA));
}
}

/// <summary>
/// Runs the async built for x on the calling thread; the two nulls give RunSynchronously no timeout
/// and the default cancellation token.
/// </summary>
[Serializable]
internal sealed class IterSyncRunner<a, b> : FSharpFunc<FSharpAsync<FSharpResult<b, a>>, Unit> {
public FSharpFunc<FSharpAsync<FSharpResult<b, a>>, FSharpAsync<Unit>> Maker;

internal IterSyncRunner(FSharpFunc<FSharpAsync<FSharpResult<b, a>>, FSharpAsync<Unit>> maker)
{
this.Maker = maker;
}

public override Unit Invoke(FSharpAsync<FSharpResult<b, a>> x)
{
FSharpAsync<Unit> computation = Maker.Invoke(x);
return FSharpAsync.RunSynchronously<Unit>(computation, null, null);
}
}

/// <summary>
/// Turns a Result action into a function over async Results, which iterS then applies to vRA.
/// </summary>
[Serializable]
internal sealed class IterSyncFactory<a, b> : FSharpFunc<FSharpFunc<FSharpResult<b, a>, Unit>, FSharpFunc<FSharpAsync<FSharpResult<b, a>>, Unit>> {
internal static readonly IterSyncFactory<a, b> Instance = new IterSyncFactory<a, b>();

internal IterSyncFactory()
{
}

public override FSharpFunc<FSharpAsync<FSharpResult<b, a>>, Unit> Invoke(FSharpFunc<FSharpResult<b, a>, Unit> f)
{
FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> continuation = new ResultUnitCallback<a, b>(f);
FSharpFunc<FSharpAsync<FSharpResult<b, a>>, FSharpAsync<Unit>> maker = new IterSyncAsyncMaker<a, b>(continuation);
return new IterSyncRunner<a, b>(maker);
}
}

/// <summary>
/// The Result action for iterS: hands both actions and r to Result.iter.
/// </summary>
[Serializable]
internal sealed class ResultIterSync<a, b> : FSharpFunc<FSharpResult<b, a>, Unit> {
public FSharpFunc<a, Unit> ErrorAction;

public FSharpFunc<b, Unit> Action;

internal ResultIterSync(FSharpFunc<a, Unit> fE, FSharpFunc<b, Unit> f)
{
this.ErrorAction = fE;
this.Action = f;
}

public override Unit Invoke(FSharpResult<b, a> r)
{
Result.iter<a, b>(ErrorAction, Action, r);
// Compiled F# code represents the single Unit value as null.
return null;
}
}

[Serializable]
internal sealed partial class UnitValueReturn : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
public Unit Input;

internal UnitValueReturn(Unit v)
{
this.Input = v;
}

public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
{
return AsyncActivation<Unit>.Success(ctxt, Input);
}
}

/// <summary>
/// The iterA counterpart of ResultUnitCallback: runs the action on the Result and lifts its Unit
/// into an async.
/// </summary>
[Serializable]
internal sealed class ResultUnitAsyncWrapper<a, b> : FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> {
public FSharpFunc<FSharpResult<b, a>, Unit> Action;

internal ResultUnitAsyncWrapper(FSharpFunc<FSharpResult<b, a>, Unit> f)
{
this.Action = f;
}

public override FSharpAsync<Unit> Invoke(FSharpResult<b, a> x)
{
return UnitValueToAsync(Action.Invoke(x));
}
}

/// <summary>
/// Same bind as IterSyncBind, kept apart for the iterA path.
/// </summary>
[Serializable]
internal sealed class IterAsyncBind<a, b> : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
public FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> Binder;

public FSharpAsync<FSharpResult<b, a>> Source;

internal IterAsyncBind(FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> f, FSharpAsync<FSharpResult<b, a>> vA)
{
this.Binder = f;
this.Source = vA;
}

public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
{
return AsyncPrimitives.Bind<Unit, FSharpResult<b, a>>(ctxt, Source, Binder);
}
}

/// <summary>
/// Builds, for each source, the async that IterAsyncStarter will start.
/// </summary>
[Serializable]
internal sealed class IterAsyncMaker<a, b> : FSharpFunc<FSharpAsync<FSharpResult<b, a>>, FSharpAsync<Unit>> {
public FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> Binder;

internal IterAsyncMaker(FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> f)
{
this.Binder = f;
}

public override FSharpAsync<Unit> Invoke(FSharpAsync<FSharpResult<b, a>> vA)
{
return AsyncPrimitives.MakeAsync<Unit>(new IterAsyncBind<a, b>(Binder, vA));
}
}

[Serializable]
internal sealed class IterAsyncStarter<a, b> : FSharpFunc<FSharpAsync<FSharpResult<b, a>>, Unit> {
public FSharpFunc<FSharpAsync<FSharpResult<b, a>>, FSharpAsync<Unit>> Maker;

internal IterAsyncStarter(FSharpFunc<FSharpAsync<FSharpResult<b, a>>, FSharpAsync<Unit>> maker)
{
this.Maker = maker;
}

public override Unit Invoke(FSharpAsync<FSharpResult<b, a>> x)
{
FSharpAsync<Unit> computation = Maker.Invoke(x);
// The null cancellation token means the default one; Start returns before the computation ends, so
// the Unit returned here does not mean the action has run.
FSharpAsync.Start(computation, null);
return null;
}
}

/// <summary>
/// Chains ResultUnitAsyncWrapper, IterAsyncMaker and IterAsyncStarter around the Result action for
/// iterA.
/// </summary>
[Serializable]
internal sealed class IterAsyncFactory<a, b> : FSharpFunc<FSharpFunc<FSharpResult<b, a>, Unit>, FSharpFunc<FSharpAsync<FSharpResult<b, a>>, Unit>> {
internal static readonly IterAsyncFactory<a, b> Instance = new IterAsyncFactory<a, b>();

internal IterAsyncFactory()
{
}

public override FSharpFunc<FSharpAsync<FSharpResult<b, a>>, Unit> Invoke(FSharpFunc<FSharpResult<b, a>, Unit> f)
{
FSharpFunc<FSharpResult<b, a>, FSharpAsync<Unit>> binder = new ResultUnitAsyncWrapper<a, b>(f);
FSharpFunc<FSharpAsync<FSharpResult<b, a>>, FSharpAsync<Unit>> maker = new IterAsyncMaker<a, b>(binder);
return new IterAsyncStarter<a, b>(maker);
}
}

/// <summary>
/// The Result action for iterA, handing both actions and r to Result.iter.
/// </summary>
[Serializable]
internal sealed class ResultIterAsync<a, b> : FSharpFunc<FSharpResult<b, a>, Unit> {
public FSharpFunc<a, Unit> ErrorAction;

public FSharpFunc<b, Unit> Action;

internal ResultIterAsync(FSharpFunc<a, Unit> fE, FSharpFunc<b, Unit> f)
{
this.ErrorAction = fE;
this.Action = f;
}

public override Unit Invoke(FSharpResult<b, a> r)
{
Result.iter<a, b>(ErrorAction, Action, r);
return null;
}
}

/// <summary>
/// Completes with an Error that BindResultFunction has already rewrapped.
/// </summary>
[Serializable]
internal sealed class ResultSuccess<b, c> : FSharpFunc<AsyncActivation<FSharpResult<b, c>>, AsyncReturn> {
public FSharpResult<b, c> value;

internal ResultSuccess(FSharpResult<b, c> value)
{
this.value = value;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpResult<b, c>> ctxt)
{
return AsyncActivation<FSharpResult<b, c>>.Success(ctxt, value);
}
}

/// <summary>
/// The binder that gives BindResultAsync its short circuit: it decides per Result case.
/// </summary>
[Serializable]
internal sealed class BindResultFunction<a, b, c> : FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>> {
public FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> Binder;

internal BindResultFunction(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> fRA)
{
this.Binder = fRA;
}

public override FSharpAsync<FSharpResult<b, c>> Invoke(FSharpResult<a, c> vR)
{
// The error is copied into a new Result because the Ok type changes from a to b, so the old Result
// cannot be returned as it is.
if (vR.IsError) {
var e = vR.ErrorValue;
FSharpResult<b, c> error = FSharpResult<b, c>.NewError(e);
return AsyncPrimitives.MakeAsync<FSharpResult<b, c>>(new ResultSuccess<b, c>(error));
}
else {
// The async fRA returns is what the bind completes with, so a failure it reports ends the chain
// there.
return Binder.Invoke(vR.ResultValue);
}
}
}

/// <summary>
/// Runs Source under ctxt and hands its Result to the short-circuiting binder.
/// </summary>
[Serializable]
internal sealed class BindActivation<a, b, c> : FSharpFunc<AsyncActivation<FSharpResult<b, c>>, AsyncReturn> {
public FSharpAsync<FSharpResult<a, c>> Source;

public FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>> binder;

internal BindActivation(FSharpAsync<FSharpResult<a, c>> vRA, FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>> binder)
{
this.Source = vRA;
this.binder = binder;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpResult<b, c>> ctxt)
{
return AsyncPrimitives.Bind<FSharpResult<b, c>, FSharpResult<a, c>>(ctxt, Source, binder);
}
}

/// <summary>
/// The thunk BindResultAsync gives to Delay; Invoke runs each time the async starts, building a new
/// binder and activation for that run.
/// </summary>
[Serializable]
internal sealed class BindDelayed<a, b, c> : FSharpFunc<Unit, FSharpAsync<FSharpResult<b, c>>> {
public FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> Binder;

public FSharpAsync<FSharpResult<a, c>> Source;

internal BindDelayed(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> fRA, FSharpAsync<FSharpResult<a, c>> vRA)
{
this.Binder = fRA;
this.Source = vRA;
}

public override FSharpAsync<FSharpResult<b, c>> Invoke(Unit unitVar)
{
FSharpFunc<FSharpResult<a, c>, FSharpAsync<FSharpResult<b, c>>> binder = new BindResultFunction<a, b, c>(Binder);
return AsyncPrimitives.MakeAsync<FSharpResult<b, c>>(new BindActivation<a, b, c>(Source, binder));
}
}

[Serializable]
internal sealed partial class MapBinder<a, b, c> : FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> {
/// <summary>
/// Applied to Ok values alone; its result is wrapped by rtn.
/// </summary>
public FSharpFunc<a, b> Mapper;

internal MapBinder(FSharpFunc<a, b> f)
{
this.Mapper = f;
}

public override FSharpAsync<FSharpResult<b, c>> Invoke(a x)
{
return rtn<b, c>(Mapper.Invoke(x));
}
}

[Serializable]
internal sealed partial class ConditionalLoop<a> : FSharpFunc<Unit, FSharpAsync<FSharpResult<Unit, a>>> {
/// <summary>
/// Checked before every pass; when false the loop ends with Ok ().
/// </summary>
public FSharpFunc<Unit, bool> cond;

/// <summary>
/// Each call produces the async for one pass.
/// </summary>
public FSharpFunc<Unit, FSharpAsync<FSharpResult<Unit, a>>> Body;

internal ConditionalLoop(FSharpFunc<Unit, bool> cond, FSharpFunc<Unit, FSharpAsync<FSharpResult<Unit, a>>> fRA)
{
this.cond = cond;
this.Body = fRA;
}

/// <summary>
/// Binding this same closure after Body makes the next pass; example: cond true twice then false
/// runs Body twice, then yields Ok ().
/// </summary>
public override FSharpAsync<FSharpResult<Unit, a>> Invoke(Unit unitVar)
{
// Body runs while cond holds; the first Error ends the loop, as BindResultAsync skips this binder.
return cond.Invoke(null) ? BindResultAsync<Unit, Unit, a>(this, Body.Invoke(null)) : rtn<Unit, a>(null);
}
}

[Serializable]
internal sealed class ConsHead<b, c> : FSharpFunc<FSharpList<b>, FSharpAsync<FSharpResult<FSharpList<b>, c>>> {
/// <summary>
/// The element that its own step produced, put in front of the tail list once the tail has
/// succeeded.
/// </summary>
public b Head;

internal ConsHead(b h)
{
this.Head = h;
}

/// <summary>
/// Prepends Head to the tail's list, so the list keeps sequence order.
/// </summary>
public override FSharpAsync<FSharpResult<FSharpList<b>, c>> Invoke(FSharpList<b> t)
{
return rtn<FSharpList<b>, c>(FSharpList<b>.Cons(Head, t));
}
}

/// <summary>
/// The tail runs only after this element's async has yielded Ok, which is why later elements never
/// start after an Error.
/// </summary>
[Serializable]
internal sealed class ConsTail<b, c> : FSharpFunc<b, FSharpAsync<FSharpResult<FSharpList<b>, c>>> {
public FSharpAsync<FSharpResult<FSharpList<b>, c>> tail;

internal ConsTail(FSharpAsync<FSharpResult<FSharpList<b>, c>> tail)
{
this.tail = tail;
}

public override FSharpAsync<FSharpResult<FSharpList<b>, c>> Invoke(b h)
{
return BindResultAsync<FSharpList<b>, FSharpList<b>, c>(new ConsHead<b, c>(h), tail);
}
}

[Serializable]
internal sealed partial class CurriedBinder<a, b, c> : OptimizedClosures.FSharpFunc<a, FSharpAsync<FSharpResult<FSharpList<b>, c>>, FSharpAsync<FSharpResult<FSharpList<b>, c>>> {
/// <summary>
/// f, called with the element in Invoke while traverseSeq builds the chain.
/// </summary>
public FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> Binder;

internal CurriedBinder(FSharpFunc<a, FSharpAsync<FSharpResult<b, c>>> f)
{
this.Binder = f;
}

/// <summary>
/// Deriving from the two-argument closure type lets FoldBack pass the element and the accumulated
/// tail in one call.
/// </summary>
public override FSharpAsync<FSharpResult<FSharpList<b>, c>> Invoke(a x, FSharpAsync<FSharpResult<FSharpList<b>, c>> tail)
{
return BindResultAsync<b, FSharpList<b>, c>(new ConsTail<b, c>(tail), Binder.Invoke(x));
}
}

[Serializable]
internal sealed class ListToSeq<b, c> : FSharpFunc<FSharpList<b>, FSharpAsync<FSharpResult<IEnumerable<b>, c>>> {
internal static readonly ListToSeq<b, c> Instance = new ListToSeq<b, c>();

internal ListToSeq()
{
}

/// <summary>
/// Wraps the finished list as Ok, typed as a sequence.
/// </summary>
public override FSharpAsync<FSharpResult<IEnumerable<b>, c>> Invoke(FSharpList<b> x)
{
return rtn<IEnumerable<b>, c>(x);
}
}

[Serializable]
internal sealed class IdentityAsync<a, b> : FSharpFunc<FSharpAsync<FSharpResult<a, b>>, FSharpAsync<FSharpResult<a, b>>> {
internal static readonly IdentityAsync<a, b> Instance = new IdentityAsync<a, b>();

internal IdentityAsync()
{
}

public override FSharpAsync<FSharpResult<a, b>> Invoke(FSharpAsync<FSharpResult<a, b>> x)
{
return Operators.Identity<FSharpAsync<FSharpResult<a, b>>>(x);
}
}

/// <summary>
/// Yields Ok None; compiled F# code represents None as null.
/// </summary>
[Serializable]
internal sealed class NoneAsync<a, b> : FSharpFunc<Unit, FSharpAsync<FSharpResult<FSharpOption<a>, b>>> {
internal static readonly NoneAsync<a, b> Instance = new NoneAsync<a, b>();

internal NoneAsync()
{
}

public override FSharpAsync<FSharpResult<FSharpOption<a>, b>> Invoke(Unit unitVar0)
{
return rtn<FSharpOption<a>, b>(null);
}
}

[Serializable]
internal sealed class SomeAsync<a, b> : FSharpFunc<a, FSharpAsync<FSharpResult<FSharpOption<a>, b>>> {
internal static readonly SomeAsync<a, b> Instance = new SomeAsync<a, b>();

internal SomeAsync()
{
}

/// <summary>
/// Wraps an Ok value in Some for insertO.
/// </summary>
public override FSharpAsync<FSharpResult<FSharpOption<a>, b>> Invoke(a x)
{
return rtn<FSharpOption<a>, b>(FSharpOption<a>.Some(x));
}
}

[Serializable]
internal sealed class OptionBinder<a, b> : FSharpFunc<FSharpAsync<FSharpResult<a, b>>, FSharpAsync<FSharpResult<FSharpOption<a>, b>>> {
internal static readonly OptionBinder<a, b> Instance = new OptionBinder<a, b>();

internal OptionBinder()
{
}

public override FSharpAsync<FSharpResult<FSharpOption<a>, b>> Invoke(FSharpAsync<FSharpResult<a, b>> m)
{
// Runs m and wraps its Ok value in Some; an Error from m passes through.
return BindResultAsync<a, FSharpOption<a>, b>(SomeAsync<a, b>.Instance, m);
}
}

[Serializable]
internal sealed class OkAsync<a, b, c> : FSharpFunc<a, FSharpAsync<FSharpResult<FSharpResult<a, c>, b>>> {
internal static readonly OkAsync<a, b, c> Instance = new OkAsync<a, b, c>();

internal OkAsync()
{
}

/// <summary>
/// Nests an Ok value as Ok (Ok x) for insertR.
/// </summary>
public override FSharpAsync<FSharpResult<FSharpResult<a, c>, b>> Invoke(a x)
{
return rtn<FSharpResult<a, c>, b>(FSharpResult<a, c>.NewOk(x));
}
}

[Serializable]
internal sealed class IdentityResult<a, b> : FSharpFunc<FSharpResult<a, b>, FSharpResult<a, b>> {
internal static readonly IdentityResult<a, b> Instance = new IdentityResult<a, b>();

internal IdentityResult()
{
}

public override FSharpResult<a, b> Invoke(FSharpResult<a, b> x)
{
return x;
}
}

[Serializable]
internal sealed partial class ResultFlattenFunc<a, b> : FSharpFunc<FSharpResult<FSharpResult<a, b>, b>, FSharpResult<a, b>> {
/// <summary>
/// Applied to the inner Result when the outer one is Ok.
/// </summary>
public FSharpFunc<FSharpResult<a, b>, FSharpResult<a, b>> binder;

internal ResultFlattenFunc(FSharpFunc<FSharpResult<a, b>, FSharpResult<a, b>> binder)
{
this.binder = binder;
}

public override FSharpResult<a, b> Invoke(FSharpResult<FSharpResult<a, b>, b> vRR)
{
// Example: Ok (Error e) gives binder's result for Error e, and Error e gives Error e, the two
// layers sharing the error type b.
return vRR.IsOk ? binder.Invoke(vRR.ResultValue) : FSharpResult<a, b>.NewError(vRR.ErrorValue);
}
}

[Serializable]
internal sealed partial class ResultActivation<a, b> : FSharpFunc<AsyncActivation<FSharpResult<a, b>>, AsyncReturn> {
/// <summary>
/// The flattened Result handed back by ResultAsync.
/// </summary>
public FSharpResult<a, b> Result;

internal ResultActivation(FSharpResult<a, b> v)
{
this.Result = v;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpResult<a, b>> ctxt)
{
return AsyncActivation<FSharpResult<a, b>>.Success(ctxt, Result);
}
}

[Serializable]
internal sealed partial class ResultFlatten<a, b> : FSharpFunc<FSharpResult<FSharpResult<a, b>, b>, FSharpAsync<FSharpResult<a, b>>> {
/// <summary>
/// Flattens the nested Result before it is wrapped in an async.
/// </summary>
public FSharpFunc<FSharpResult<FSharpResult<a, b>, b>, FSharpResult<a, b>> Binder;

internal ResultFlatten(FSharpFunc<FSharpResult<FSharpResult<a, b>, b>, FSharpResult<a, b>> f)
{
this.Binder = f;
}

public override FSharpAsync<FSharpResult<a, b>> Invoke(FSharpResult<FSharpResult<a, b>, b> vRR)
{
return ResultAsync<a, b>(Binder.Invoke(vRR));
}
}

[Serializable]
internal sealed partial class ResultFlattenActivation<a, b> : FSharpFunc<AsyncActivation<FSharpResult<a, b>>, AsyncReturn> {
/// <summary>
/// Runs first, giving the nested Result that Binder flattens.
/// </summary>
public FSharpAsync<FSharpResult<FSharpResult<a, b>, b>> Source;

public FSharpFunc<FSharpResult<FSharpResult<a, b>, b>, FSharpAsync<FSharpResult<a, b>>> Binder;

internal ResultFlattenActivation(FSharpAsync<FSharpResult<FSharpResult<a, b>, b>> vRRA, FSharpFunc<FSharpResult<FSharpResult<a, b>, b>, FSharpAsync<FSharpResult<a, b>>> f)
{
this.Source = vRRA;
this.Binder = f;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpResult<a, b>> ctxt)
{
// Bind runs Source, then the flattening binder, whose async completes ctxt.
return AsyncPrimitives.Bind<FSharpResult<a, b>, FSharpResult<FSharpResult<a, b>, b>>(ctxt, Source, Binder);
}
}

[Serializable]
internal sealed partial class SwapActivation<a, b> : FSharpFunc<AsyncActivation<FSharpResult<b, a>>, AsyncReturn> {
/// <summary>
/// The Result handed back by SwapResultAsync.
/// </summary>
public FSharpResult<b, a> Result;

internal SwapActivation(FSharpResult<b, a> v)
{
this.Result = v;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpResult<b, a>> ctxt)
{
return AsyncActivation<FSharpResult<b, a>>.Success(ctxt, Result);
}
}

[Serializable]
internal sealed partial class ErrorProducer<a, b> : FSharpFunc<FSharpResult<FSharpOption<b>, a>, FSharpAsync<FSharpResult<b, a>>> {
/// <summary>
/// Called to make the Error value when the Result holds Ok None.
/// </summary>
public FSharpFunc<Unit, a> Producer;

internal ErrorProducer(FSharpFunc<Unit, a> f)
{
this.Producer = f;
}

public override FSharpAsync<FSharpResult<b, a>> Invoke(FSharpResult<FSharpOption<b>, a> vOR)
{
// Ok None becomes the Error that Producer makes; an Error passes through as it is.
return SwapResultAsync<a, b>(Result.absorbO<a, b>(Producer, vOR));
}
}

[Serializable]
internal sealed partial class OptionResultActivation<a, b> : FSharpFunc<AsyncActivation<FSharpResult<b, a>>, AsyncReturn> {
/// <summary>
/// Runs first, giving an Ok option or an Error for ErrorProducer.
/// </summary>
public FSharpAsync<FSharpResult<FSharpOption<b>, a>> Source;

public FSharpFunc<FSharpResult<FSharpOption<b>, a>, FSharpAsync<FSharpResult<b, a>>> Binder;

internal OptionResultActivation(FSharpAsync<FSharpResult<FSharpOption<b>, a>> vORA, FSharpFunc<FSharpResult<FSharpOption<b>, a>, FSharpAsync<FSharpResult<b, a>>> f)
{
this.Source = vORA;
this.Binder = f;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpResult<b, a>> ctxt)
{
// Bind runs Source and hands its Result to ErrorProducer, whose async completes ctxt.
return AsyncPrimitives.Bind<FSharpResult<b, a>, FSharpResult<FSharpOption<b>, a>>(ctxt, Source, Binder);
}
}
}
}
