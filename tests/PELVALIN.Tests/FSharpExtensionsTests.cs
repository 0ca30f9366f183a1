/*
 * Tests the FSharp.Extensions helpers from C#: Result and AsyncResult combinators, the Async
 * helpers, Timeout.functionOrTimeout, TryAsResult, Map and Array utilities, and UsingEvent. The
 * small helpers at the top turn C# lambdas and values into F# types. Counted logs only when its
 * async actually starts, which lets tests prove that later steps are skipped. The iterA tests wait
 * on a TaskCompletionSource for up to five seconds because the handler is not awaited by the call.
 */
namespace PELVALIN.Tests;

using System.Collections.Generic;
using FSharp.Extensions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PELVALIN.FlashService;
using Xunit;
using FArray = FSharp.Extensions.Array;
using Timeout = FSharp.Utility.Timeout;

public class FSharpExtensionsTests
{
    static T Run<T>(FSharpAsync<T> a) => FSharpAsync.RunSynchronously(a, null, null);
    /// <summary>
    /// Turns a C# Func into an FSharpFunc, the type the curried F# helpers take.
    /// </summary>
    static FSharpFunc<A, B> F<A, B>(Func<A, B> f) => FuncConvert.FromFunc(f);
    static FSharpResult<int, string> Ok(int v) => FSharpResult<int, string>.NewOk(v);
    static FSharpResult<int, string> Err(string e) => FSharpResult<int, string>.NewError(e);
    /// <summary>
    /// Delay defers the log entry until the async runs, so the log records execution rather than
    /// construction.
    /// </summary>
    static FSharpAsync<T> Counted<T>(List<T> log, T v) => ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(F<Unit, FSharpAsync<T>>(_ => { log.Add(v); return FSharp.Extensions.Async.Return(v); }));

    [Fact]
    public void Result_helpers_take_the_Ok_or_the_Error_branch()
    {
        Assert.Equal(3, Result.toOption(Ok(3)).Value);
        // F# None is null when seen from C#, so Assert.Null checks for None.
        Assert.Null(Result.toOption(Err("e")));
        Assert.Equal(2, Result.defaultWith(F<string, int>(e => e.Length), Err("ab")));
        // defaultWith on Ok never calls the function. If it did, the throwing lambda would fail
        // the test.
        Assert.Equal(5, Result.defaultWith(F<string, int>(e => throw new Exception()), Ok(5)));
        Assert.Equal(9, Result.defaultValue(9, Err("e")));
        Assert.Equal(4, Result.get(Ok(4)));
        // get on an Error throws a plain Exception whose message is the error string.
        Assert.Equal("bad", Assert.Throws<Exception>(() => Result.get(Err("bad"))).Message);
        // ofOption calls the unit function to make the error only for None.
        Assert.Equal(Err("none"), Result.ofOption(F<Unit, string>(_ => "none"), FSharpOption<int>.None));
        Assert.Equal(Ok(1), Result.ofOption(F<Unit, string>(_ => "none"), FSharpOption<int>.Some(1)));
        Assert.Throws<ArgumentException>(() => Result.getOrThrow(FSharpResult<int, ArgumentException>.NewError(new ArgumentException())));
        // getOrThrow rethrows the exception it holds. getOrThrowExn wraps a non-exception error in
        // InvalidOperationException whose message contains the value.
        Assert.Contains("42", Assert.Throws<InvalidOperationException>(() => Result.getOrThrowExn(FSharpResult<int, int>.NewError(42))).Message);
    }

    [Fact]
    public void absorbO_and_bindList_keep_the_first_error()
    {
        var f = F<Unit, string>(_ => "missing");
        // NewOk(null) is Ok None. absorbO turns Ok None into f's error, Ok Some into Ok, and
        // passes an Error through unchanged.
        Assert.Equal(Err("missing"), Result.absorbO(f, FSharpResult<FSharpOption<int>, string>.NewOk(null)));
        Assert.Equal(Ok(2), Result.absorbO(f, FSharpResult<FSharpOption<int>, string>.NewOk(2)));
        Assert.Equal(Err("x"), Result.absorbO(f, FSharpResult<FSharpOption<int>, string>.NewError("x")));
        var ok = FSharpResult<Unit, string>.NewOk(null);
        Assert.Equal(ok, Result.bindList(FSharpList<FSharpResult<Unit, string>>.Empty));
        // An empty list gives Ok. Otherwise the first error, "a", wins over the later "b".
        Assert.Equal(FSharpResult<Unit, string>.NewError("a"), Result.bindList(ListModule.OfArray(new[] { ok, FSharpResult<Unit, string>.NewError("a"), FSharpResult<Unit, string>.NewError("b") })));
    }

    [Fact]
    public void tryFailWithExnAsync_turns_a_throw_into_Error()
    {
        Assert.Equal(1, Result.tryFailWithExn(1).ResultValue);
        // The throw happens only when the async starts inside Delay. tryFailWithExnAsync catches
        // it as an Error holding the exception.
        var boom = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(F<Unit, FSharpAsync<int>>(_ => throw new InvalidOperationException("boom")));
        Assert.Equal("boom", Run(Result.tryFailWithExnAsync(boom)).ErrorValue.Message);
        Assert.Equal(5, Run(Result.tryFailWithExnAsync(FSharp.Extensions.Async.Return(5))).ResultValue);
    }

    [Fact]
    public void Async_bind_runs_the_binder_and_iterA_hands_on_the_value()
    {
        Assert.Equal(3, Run(FSharp.Extensions.Async.bind(F<int, FSharpAsync<int>>(x => FSharp.Extensions.Async.Return(x + 1)), FSharp.Extensions.Async.Return(2))));
        var got = new TaskCompletionSource<int>();
        // iterA starts the async without waiting for it, so the test blocks on the task instead.
        FSharp.Extensions.Async.iterA(FuncConvert.FromAction<int>(got.SetResult)).Invoke(FSharp.Extensions.Async.Return(7));
        Assert.True(got.Task.Wait(5000));
        Assert.Equal(7, got.Task.Result);
    }

    [Fact]
    public void AsyncResult_bind_skips_the_binder_on_Error_and_mapError_maps_only_errors()
    {
        var calls = 0;
        var inc = F<int, FSharpAsync<FSharpResult<int, string>>>(x => { calls++; return AsyncResult.rtn<int, string>(x + 1); });
        Assert.Equal(Ok(2), Run(AsyncResult.bind(inc, AsyncResult.rtn<int, string>(1))));
        // The binder is skipped on Error, so calls counts only the Ok(1) bind that gave 2.
        Assert.Equal(Err("e"), Run(AsyncResult.BindResultAsync(inc, AsyncResult.Return(Err("e")))));
        Assert.Equal(1, calls);
        Assert.Equal(Ok(20), Run(AsyncResult.MapResultAsync(F<int, int>(x => x * 10), AsyncResult.rtn<int, string>(2))));
        var len = F<string, int>(e => e.Length);
        // "abc" maps to Error 3. An Ok passes through unchanged, but its error type becomes int.
        Assert.Equal(FSharpResult<int, int>.NewError(3), Run(AsyncResult.mapError(len, AsyncResult.Return(Err("abc")))));
        Assert.Equal(FSharpResult<int, int>.NewOk(8), Run(AsyncResult.mapError(len, AsyncResult.Return(Ok(8)))));
    }

    [Fact]
    public void sequenceSeq_keeps_order_and_stops_at_the_first_error()
    {
        var log = new List<FSharpResult<int, string>>();
        var all = Run(AsyncResult.sequenceSeq(new[] { Counted(log, Ok(1)), Counted(log, Ok(2)) }));
        Assert.Equal(new[] { 1, 2 }, all.ResultValue);
        log.Clear();
        // Worked trace: Ok 1 runs and the Error runs, then the sequence stops. The third async
        // never starts, so the log holds 2 entries.
        Assert.Equal("e", Run(AsyncResult.sequenceSeq(new[] { Counted(log, Ok(1)), Counted(log, Err("e")), Counted(log, Ok(3)) })).ErrorValue);
        Assert.Equal(2, log.Count);
    }

    [Fact]
    public void insertO_and_insertR_move_the_async_outward()
    {
        // A None option becomes Ok None.
        Assert.Null(Run(AsyncResult.insertO<int, string>(null)).ResultValue);
        Assert.Equal(4, Run(AsyncResult.insertO(FSharpOption<FSharpAsync<FSharpResult<int, string>>>.Some(AsyncResult.rtn<int, string>(4)))).ResultValue.Value);
        var outerError = FSharpResult<FSharpAsync<FSharpResult<int, string>>, bool>.NewError(true);
        // The outer error ends up as the inner value, Ok(Error true). An error from the inner
        // async becomes the outer Error "in", and an inner Ok 6 becomes Ok(Ok 6).
        Assert.Equal(FSharpResult<int, bool>.NewError(true), Run(AsyncResult.insertR(outerError)).ResultValue);
        var innerError = FSharpResult<FSharpAsync<FSharpResult<int, string>>, bool>.NewOk(AsyncResult.Return(Err("in")));
        Assert.Equal("in", Run(AsyncResult.insertR(innerError)).ErrorValue);
        var inner = FSharpResult<FSharpAsync<FSharpResult<int, string>>, bool>.NewOk(AsyncResult.rtn<int, string>(6));
        Assert.Equal(FSharpResult<int, bool>.NewOk(6), Run(AsyncResult.insertR(inner)).ResultValue);
    }

    [Fact]
    public void iterS_and_iterA_call_the_matching_handler()
    {
        var seen = new List<string>();
        var onErr = FuncConvert.FromAction<string>(e => seen.Add("E" + e));
        var onOk = FuncConvert.FromAction<int>(v => seen.Add("O" + v));
        AsyncResult.iterS(onErr, onOk, AsyncResult.Return(Ok(1)));
        AsyncResult.iterS(onErr, onOk, AsyncResult.Return(Err("x")));
        // iterS runs its handlers before returning, so seen is checked straight away and shows the
        // call order.
        Assert.Equal(new[] { "O1", "Ex" }, seen);
        var got = new TaskCompletionSource<string>();
        // With an Error, only the first handler runs, so the result is "late" and never "ok".
        AsyncResult.iterA(FuncConvert.FromAction<string>(got.SetResult), FuncConvert.FromAction<int>(_ => got.SetResult("ok")), AsyncResult.Return(Err("late")));
        Assert.True(got.Task.Wait(5000));
        Assert.Equal("late", got.Task.Result);
    }

    [Fact]
    public void functionOrTimeout_gives_Ok_Timeout_or_OtherException()
    {
        Assert.Equal(1, Run(Timeout.functionOrTimeout(FSharp.Extensions.Async.Return(1), 1000)).ResultValue);
        // Sleeps 5000 before returning 2. With a 50 limit, functionOrTimeout returns Timeout.
        var slow = FSharp.Extensions.Async.bind(F<Unit, FSharpAsync<int>>(_ => FSharp.Extensions.Async.Return(2)), FSharpAsync.Sleep(5000));
        Assert.True(Run(Timeout.functionOrTimeout(slow, 50)).ErrorValue.IsTimeout);
        var bad = new InvalidOperationException();
        var failing = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(F<Unit, FSharpAsync<int>>(_ => throw bad));
        var error = Run(Timeout.functionOrTimeout(failing, 1000)).ErrorValue;
        // An exception inside the async becomes OtherException holding the same instance.
        Assert.Same(bad, Assert.IsType<Timeout.TimeoutErrorResult.OtherException>(error).Item);
    }

    [Fact]
    public void tryAsResult_catches_with_the_context()
    {
        Assert.Equal(3, Run(TryAsResult.tryAsResult(F<Unit, int>(_ => 3), "ctx")).ResultValue);
        var failed = Run(TryAsResult.tryAsResult(F<Unit, int>(_ => throw new FormatException()), "ctx")).ErrorValue;
        Assert.Equal("ctx", failed.Context);
        Assert.IsType<FormatException>(failed.Exception);
        var inAsync = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(F<Unit, FSharpAsync<int>>(_ => throw new TimeoutException()));
        var asyncFailed = Run(TryAsResult.tryAsAsyncResult(F<Unit, FSharpAsync<int>>(_ => inAsync), 7)).ErrorValue;
        // The context is returned unchanged with the exception and can be of any type, here an
        // int.
        Assert.Equal(7, asyncFailed.Context);
        Assert.IsType<TimeoutException>(asyncFailed.Exception);
        Assert.Equal(4, Run(TryAsResult.tryAsAsyncResult(F<Unit, FSharpAsync<int>>(_ => FSharp.Extensions.Async.Return(4)), 7)).ResultValue);
    }

    [Fact]
    public void Map_ofIDictionary_lets_the_last_duplicate_win()
    {
        var map = Map.ofIDictionary(new[] { KeyValuePair.Create("a", 1), KeyValuePair.Create("b", 2), KeyValuePair.Create("a", 3) });
        // The later "a" pair replaces the first, so two keys remain and "a" maps to 3.
        Assert.Equal(2, map.Count);
        Assert.Equal(3, map["a"]);
    }

    [Fact]
    public void Array_reads_big_endian_and_isSame_compares_whole_arrays()
    {
        // Reads big-endian from the start of the array and ignores extra bytes: 0x12, 0x34 give
        // 0x1234.
        Assert.Equal((ushort)0x1234, FArray.toUInt16(new byte[] { 0x12, 0x34, 0xFF }));
        Assert.Equal(0x01020304u, FArray.toUInt32(new byte[] { 1, 2, 3, 4, 5, 6 }));
        Assert.Equal(0x0102030405060708ul, FArray.toUInt64(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }));
        Assert.True(FArray.isSame(new[] { 1, 2 }, new[] { 1, 2 }));
        Assert.False(FArray.isSame(new[] { 1, 2 }, new[] { 1, 2, 3 }));
        Assert.False(FArray.isSame(new[] { 1, 2 }, new[] { 1, 3 }));
        // A null array compares as not the same instead of throwing.
        Assert.False(FArray.isSame(null, new[] { 1 }));
    }

    [Fact]
    public void UsingEvent_subscribes_until_Dispose()
    {
        var ev = new FSharpEvent<EventHandler<int>, int>();
        var seen = new List<int>();
        // The factory's object argument is ignored here. The handler it returns adds each value to
        // seen.
        var sub = new UsingEvent<int>(ev.Publish, F<object, FSharpFunc<int, Unit>>(_ => FuncConvert.FromAction<int>(seen.Add)));
        ev.Trigger(this, 1);
        sub.Dispose();
        ev.Trigger(this, 2);
        // The value triggered after Dispose does not arrive, so only 1 is recorded.
        Assert.Equal(new[] { 1 }, seen);
    }
}
