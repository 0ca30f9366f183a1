/*
 * Exercises the F# FUtilLib helpers from C#: hex and big-integer parsing in Parse, bounded retry
 * in Retry, and async-result bind, composition with the >=> operator and error conversion in
 * AsyncResult, Tools.AsyncResult and ResultConverter. The static helpers adapt C# values to F#
 * types. Run blocks on an FSharpAsync, F wraps a lambda as an FSharpFunc, AR lifts a finished
 * result into an async, and Ok/Err build int/string results. Call counters in the retry and bind
 * tests show how often the wrapped function actually ran.
 */
namespace PELVALIN.Tests;

using System.Numerics;
using FUtilLib;
using static FUtilLib.Retry;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Xunit;

public class FUtilLibTests
{
    /// <summary>
    /// Passing null for the optional timeout and cancellation token takes the F# defaults, so the
    /// call blocks until the async finishes.
    /// </summary>
    static T Run<T>(FSharpAsync<T> a) => FSharpAsync.RunSynchronously(a, null, null);
    static FSharpFunc<A, B> F<A, B>(Func<A, B> f) => FuncConvert.FromFunc(f);
    static FSharpAsync<FSharpResult<int, string>> AR(FSharpResult<int, string> r) => FSharp.Extensions.AsyncResult.Return(r);
    static FSharpResult<int, string> Ok(int v) => FSharpResult<int, string>.NewOk(v);
    static FSharpResult<int, string> Err(string e) => FSharpResult<int, string>.NewError(e);

    /// <summary>
    /// Lower-case "1f" is accepted, spaces around " 0A " are trimmed, and the "0x" prefix gives
    /// None.
    /// </summary>
    [Theory]
    [InlineData("1f", 0x1F)]
    [InlineData(" 0A ", 0x0A)]
    [InlineData("0x1", null)]
    public void tryParseHexToByte_gives_None_on_failure(string s, int? expected)
    {
        var parsed = Parse.tryParseHexToByte(s);
        // An F# None option reaches C# as null, so a failed parse compares as null and a success
        // unwraps Value.
        Assert.Equal(expected, parsed == null ? null : parsed.Value);
    }

    [Fact]
    public void Parse_converts_hex_text_and_big_integers()
    {
        Assert.Equal(0xDEADBEEFu, Parse.tryParseHexToUInt32("DEADBEEF").Value);
        Assert.Null(Parse.tryParseHexToUInt32("G1"));
        // Space-separated pairs each become one byte in either case, and the trailing space is
        // ignored.
        Assert.Equal(new byte[] { 0x0A, 0x1F }, Parse.hexStringtoBytes("0A 1f "));
        Assert.Throws<NullReferenceException>(() => Parse.hexStringtoBytes("0A  1f"));
        // The format is applied to each byte and the pieces are joined: 1 gives "01", 0xAB gives
        // "AB".
        Assert.Equal("01AB", Parse.bytesToHexStringFmt(new byte[] { 1, 0xAB }, new PrintfFormat<FSharpFunc<byte, string>, Unit, string, string>("%02X")));
        // 258 is 0x0102; the result is a fixed 16 bytes, most significant first and zero-padded on
        // the left, so the last two bytes are 1 then 2.
        var bytes = Parse.bigintToBytes(new BigInteger(258));
        Assert.Equal(16, bytes.Length);
        Assert.Equal(new byte[] { 1, 2 }, bytes.Skip(14));
        Assert.All(bytes.Take(14), b => Assert.Equal(0, b));
    }

    [Theory]
    [InlineData(3, 2, 3, 7)]
    [InlineData(2, 5, 2, null)]
    [InlineData(0, 0, 0, null)]
    public void retryGeneric_counts_only_retries(int ct, int retries, int expectedCalls, int? expected)
    {
        int calls = 0;
        // Worked traces: with ct 3 and retries 2, calls 0 and 1 retry and call 2 completes with 7,
        // so three calls; ct 2 with retries 5 stops after two calls with no result; ct 0 makes no
        // call, though the first would have completed.
        RetryState<int> Attempt() => calls++ < retries ? RetryState<int>.RS_Retry : RetryState<int>.NewRS_Complete(7);
        void Check(RetryResult<int> r)
        {
            Assert.Equal(expectedCalls, calls);
            Assert.Equal(expected, r is RetryResult<int>.RetryComplete c ? (int?)c.Item : null);
            // Reset so the async run is counted from zero.
            calls = 0;
        }
        Check(Retry.retryGeneric(F<Unit, RetryState<int>>(_ => Attempt()), ct));
        var retried = Retry.retryGenericAsync(F<Unit, FSharpAsync<RetryState<int>>>(_ => FSharp.Extensions.Async.Return(Attempt())), ct);
        // Building the async runs nothing; attempts happen only inside Run.
        Assert.Equal(0, calls);
        Check(Run(retried));
    }

    [Fact]
    public void bind_and_compose_stop_at_the_first_error_in_both_modules()
    {
        // gCalls counts only runs of g, which shows that g is skipped after an error.
        var gCalls = 0;
        var f = F<int, FSharpAsync<FSharpResult<int, string>>>(x => AR(x < 0 ? Err("neg") : Ok(x + 1)));
        var g = F<int, FSharpAsync<FSharpResult<int, string>>>(y => { gCalls++; return AR(Ok(y * 2)); });
        Assert.Equal(Ok(6), Run(FUtilLib.AsyncResult.bind(g, AR(Ok(3)))));
        Assert.Equal(Err("e"), Run(FUtilLib.AsyncResult.bind(g, AR(Err("e")))));
        Assert.Equal(Ok(6), Run(Tools.AsyncResult.Bind(g, AR(Ok(3)))));
        Assert.Equal(Err("e"), Run(Tools.AsyncResult.Bind(g, AR(Err("e")))));
        // Two, from the two Ok inputs; the Err inputs never reach g.
        Assert.Equal(2, gCalls);
        // The F# >=> operator compiles to op_GreaterEqualsGreater: f(2) gives Ok 3, then g gives
        // Ok 6.
        Assert.Equal(Ok(6), Run(FUtilLib.AsyncResult.op_GreaterEqualsGreater(f, g).Invoke(2)));
        Assert.Equal(Ok(6), Run(Tools.AsyncResult.op_GreaterEqualsGreater(f, g).Invoke(2)));
        Assert.Equal(Err("neg"), Run(FUtilLib.AsyncResult.op_GreaterEqualsGreater(f, g).Invoke(-1)));
        Assert.Equal(Err("neg"), Run(Tools.AsyncResult.op_GreaterEqualsGreater(f, g).Invoke(-1)));
        // f(-1) yields Err "neg" and g is not called, so only the two successful compositions add
        // to the count.
        Assert.Equal(4, gCalls);
    }

    [Fact]
    public void badResultExnToUnit_drops_the_error_value()
    {
        Assert.Equal(FSharpResult<int, Unit>.NewOk(1), Run(ResultConverter.badResultExnToUnit(AR(Ok(1)))));
        // Only the error case is checked, since a unit error carries nothing.
        Assert.True(Run(ResultConverter.badResultExnToUnit(AR(Err("x")))).IsError);
    }
}
