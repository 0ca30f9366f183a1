/*
 * Tests the CAN send chain in two classes. CANSendLineTests feeds prepared reply lines through a
 * command function that returns the same result for every command. This lets it check sendCAN
 * parsing and error cases, ISO response mapping, STPX line conversion and SecInfo equality without
 * an adapter. CANSendAdapterTests runs the same paths over a serial link to one StandInAdapter
 * shared by all its tests through the class fixture. Its WithAdapter helper opens a port, runs
 * Config.ELM, passes the command function and the resulting state to the test, and closes the port
 * afterwards. Most assertions compare payloads turned into hex strings by Payloads.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using ValleRel.ELM.CAN;
using ValleRel.ELM.CAN.GMLAN;
using Xunit;
using CF = Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, System.Exception>>>;

namespace PELVALIN.Tests;

// Issue 6 on given reply lines: the send chain's error paths, reply parsing, ISO response mapping,
// STPX reply conversion and security-access seeds.
public class CANSendLineTests
{
    internal static T Run<T>(FSharpAsync<T> a) => FSharpAsync.RunSynchronously(a, null, null);

    /// <summary>
    /// Splits on spaces and drops empty entries, so "" gives an empty array. Each token is parsed
    /// as base 16, so "7F 1A" gives 0x7F, 0x1A.
    /// </summary>
    internal static byte[] Hex(string s) => s.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(t => Convert.ToByte(t, 16)).ToArray();

    /// <summary>
    /// The cast throws unless the result is Ok with CAN_ResponseOK. Each payload is joined as
    /// upper-case two-digit hex separated by spaces.
    /// </summary>
    internal static string[] Payloads(FSharpResult<CANStatus, CANStatus> r) => ((CANStatus.CAN_ResponseOK)r.ResultValue).Item.Select(p => string.Join(" ", p.Select(b => b.ToString("X2")))).ToArray();

    /// <summary>
    /// Records each command only when a list is given. Every call returns the same prepared result
    /// whatever the command.
    /// </summary>
    static CF Replies(FSharpResult<FSharpList<string>, Exception> r, List<string> sent = null) =>
        FuncConvert.FromFunc((string cmd) => { sent?.Add(cmd); return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(r); });

    static CF Lines(params string[] lines) => Replies(FSharpResult<FSharpList<string>, Exception>.NewOk(ListModule.OfArray(lines)));

    /// <summary>
    /// Always sends the string request "0902". Only the prepared reply changes between tests.
    /// </summary>
    static FSharpResult<CANStatus, CANStatus> Send(CF cf) => Run(Sender.sendCAN(cf, CANRequest.NewCANR_String("0902")));

    [Fact]
    public void SendCAN_GivesEveryTransferInReplyOrder()
    {
        // Worked trace: "SEARCHING..." is dropped. "014" opens a multi-frame transfer of 0x14 = 20
        // bytes. The numbered lines carry 6 + 7 + 7 = 20 bytes, joined in order into one payload.
        // The last line is a second, single-frame payload.
        var r = Send(Lines("SEARCHING...", "014", "0: 49 02 01 31 44 34", "1: 47 50 30 30 52 35 35", "2: 42 31 32 33 34 35 36", "49 02 01 00"));
        Assert.Equal(new[] { "49 02 01 31 44 34 47 50 30 30 52 35 35 42 31 32 33 34 35 36", "49 02 01 00" }, Payloads(r));
    }

    // Tags: 11 CAN_Error, 8 CAN_NoCANResponse, 1 CAN_InvalidResponse.
    [Theory]
    [InlineData("41 0C 1A F8|CAN ERROR", 11)]
    [InlineData("SEARCHING...|STOPPED", 8)]
    [InlineData("41 0C 1A F8|7E8 ZZ", 1)]
    public void SendCAN_ErrorLines(string lines, int tag)
    {
        // Each InlineData string is split on '|' into reply lines. The tag of the error case is
        // compared as a number.
        var r = Send(Lines(lines.Split('|', StringSplitOptions.RemoveEmptyEntries)));
        Assert.Equal(tag, r.ErrorValue.Tag);
    }

    [Fact]
    public void SendCAN_OtherFailures()
    {
        var io = new IOException("port gone");
        // A failed read becomes CAN_Exception holding the same exception instance.
        Assert.Same(io, ((CANStatus.CAN_Exception)Send(Replies(FSharpResult<FSharpList<string>, Exception>.NewError(io))).ErrorValue).Item);
        var sent = new List<string>();
        var req = CANRequest.NewCANR_ISO(CanStatusHelpers.BroadcastRequests.BroadcastEmptyRequest);
        // An ISO request given to sendCAN fails as CAN_InvalidCommandRequest. The empty sent list
        // shows the command function is never called.
        Assert.Same(CANStatus.CAN_InvalidCommandRequest, Run(Sender.sendCAN(Replies(default, sent), req)).ErrorValue);
        Assert.Empty(sent);
    }

    [Fact]
    public void StripStoppedSearching_RunsTheRequestOnce()
    {
        int runs = 0;
        // Delay runs its body each time the async is started, so runs counts starts. Running the
        // async twice would leave 2.
        var src = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc((Unit _) =>
        {
            runs++;
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpResult<CANStatus, CANStatus>.NewOk(CANStatus.CAN_Unknown));
        }));
        Assert.Same(CANStatus.CAN_Unknown, Run(Sender.stripStoppedSearchingResponse(src)).ResultValue);
        Assert.Equal(1, runs);
    }

    /// <summary>
    /// An ISO request to the GM broadcast target with the given service id and no data bytes,
    /// handled by the ReadDataByIdentifier response handler.
    /// </summary>
    static CANISORequest Req(byte sid) => CANISORequest.defaultTarget(CANTarget.TGT_GM_Broadcast, sid, FSharpList<byte>.Empty, ValleRel.ELM.CAN.GMLAN.Base.ReadDataByIdentifier.responseHdlr);

    [Theory]
    [InlineData("5A B0 01 02", 3, "B0 01 02")]
    [InlineData("7F 1A 11", 2, "11")]
    [InlineData("7F 1A 78", 1, "")]
    [InlineData("7F 1A", 4, "")]
    [InlineData("", 0, "")]
    public void MapResponseEntry(string frame, int tag, string detail)
    {
        // With service 0x1A: 5A (0x1A + 0x40) gives Affirmative with the bytes after it (tag 3).
        // "7F 1A 11" gives NotAffirmative with code 0x11 (tag 2). "7F 1A 78" gives tag 1. The
        // short "7F 1A" gives tag 4, and an empty frame gives tag 0.
        var r = ISOSender.mapResponseEntry(Req(0x1A), Hex(frame));
        Assert.Equal(tag, r.Tag);
        if (r is CANISOResponse.Affirmative a) Assert.Equal(Hex(detail), a.Item.ToArray());
        // Only these two cases carry data. Single takes the one code byte, so it would throw if
        // detail held more than one.
        if (r is CANISOResponse.NotAffirmative n) Assert.Equal(Hex(detail).Single(), n.Item.Item);
    }

    [Fact]
    public void MapResponseToReq_FailsOnNegativeOrMisformed()
    {
        FSharpList<IEnumerable<byte>> Frames(params string[] fs) => ListModule.OfSeq(fs.Select(f => (IEnumerable<byte>)Hex(f)));
        // With service 0x28, 68 is the positive reply. A second frame "7F 28 78" still leaves the
        // request successful, while "7F 28 22" or the misformed "99" fails it.
        Assert.True(ISOSender.mapResponseToReq(Req(0x28), Frames("68", "7F 28 78")).isSuccess);
        Assert.False(ISOSender.mapResponseToReq(Req(0x28), Frames("68", "7F 28 22")).isSuccess);
        Assert.False(ISOSender.mapResponseToReq(Req(0x28), Frames("68", "99")).isSuccess);
        // A broadcast answer is one raw frame with its length first; a full single frame holds 7.
        var full = ISOSender.responseBroadcastHdlr(Req(0x1A), CANStatus.NewCAN_ResponseOK(Frames("07 5A B0 01 02 03 04 05")));
        Assert.Equal(Hex("B0 01 02 03 04 05"), ((CANISOResponse.Affirmative)full.responses.Single()).Item.ToArray());
        // isSuccess is set true first, so the false result comes from the handler reacting to
        // CAN_NoData.
        Assert.False(ISOSender.responseBroadcastHdlr(Req(0x1A).WithIsSuccess(true), CANStatus.CAN_NoData).isSuccess);
    }

    [Fact]
    public void ConvertSTPXResponse_SplitsLongLinesIntoFrames()
    {
        const string vin = "49 02 01 31 44 34 47 50 30 30 52 35 35 42 31 32 33 34 35 36";
        var lines = CanFrameFormatter.convertSTPXResponse(ListModule.OfArray(new[] { vin, "41 0C 1A F8", "NO DATA" }));
        // The 20-byte line becomes a "014" length line and frames of 6, 7 and 7 bytes, each
        // labelled "0:" with a trailing space. Shorter lines and "NO DATA" pass through unchanged.
        Assert.Equal(new[] { "014", "0: 49 02 01 31 44 34 ", "0: 47 50 30 30 52 35 35 ", "0: 42 31 32 33 34 35 36 ", "41 0C 1A F8", "NO DATA" }, lines);
        // Take(5) drops "NO DATA". processResponses rebuilds the 20-byte payload and the single
        // frame, so the conversion round-trips.
        var r = Sender.processResponses(FSharpList<IEnumerable<byte>>.Empty, CANStatus.NewCAN_ResponseRAWOK(lines.Take(5)));
        Assert.Equal(new[] { vin, "41 0C 1A F8" }, Payloads(r));
    }

    [Fact]
    public void SecInfo_EqualityAndOrder()
    {
        var a = SecurityAccess.SecInfo.NewSec_2Byte(0x1234);
        Assert.Equal(a, SecurityAccess.SecInfo.NewSec_2Byte(0x1234));
        Assert.Equal(a.GetHashCode(), SecurityAccess.SecInfo.NewSec_2Byte(0x1234).GetHashCode());
        // Equality includes the case, so Sec_2Byte and Sec_5Byte differ even when they hold the
        // same value.
        Assert.NotEqual(a, SecurityAccess.SecInfo.NewSec_5Byte(0x1234));
        // Sorting goes by case before value, so Sec_5Byte 1 sorts after Sec_2Byte 0xFFFF.
        var sorted = new[] { SecurityAccess.SecInfo.NewSec_5Byte(1), SecurityAccess.SecInfo.NewSec_2Byte(0xFFFF), a }.OrderBy(s => s).ToArray();
        Assert.Equal(new[] { a, SecurityAccess.SecInfo.NewSec_2Byte(0xFFFF), SecurityAccess.SecInfo.NewSec_5Byte(1) }, sorted);
    }
}

// Issue 6 through CommandFunction.Std against the stand-in adapter, after Config.ELM (header 7E0).
public class CANSendAdapterTests : IClassFixture<StandInAdapter>
{
    /// <summary>
    /// One adapter is shared by every test in this class. Commands such as ATSH7E5 and ATR0 change
    /// its state for whatever runs on it next.
    /// </summary>
    readonly StandInAdapter adapter;
    public CANSendAdapterTests(StandInAdapter adapter) => this.adapter = adapter;

    static T Run<T>(FSharpAsync<T> a) => CANSendLineTests.Run(a);

    /// <summary>
    /// Opens a fresh port per call. The finally block closes it even when an assertion throws.
    /// ResultValue throws if Config.ELM fails.
    /// </summary>
    static void WithAdapter(StandInAdapter adapter, Action<ValleRel.CommandFunction, CF, ELMCANState> use)
    {
        var io = Devbus_Serial_F.Devbus.Create(adapter.PortName);
        try
        {
            var cmd = new ValleRel.CommandFunction(new ValleRel.DevInterface(io.Read, io.Write));
            var cf = cmd.Std(3000);
            use(cmd, cf, Run(ValleRel.Config.ELM(cf)).ResultValue);
        }
        finally { _ = io.Dev.Close; }
    }

    static CANRequest Str(string s) => CANRequest.NewCANR_String(s);
    /// <summary>
    /// Value throws if Make11bitID returns None for the id.
    /// </summary>
    static CANTarget Ecu(int id) => CANTarget.NewTGT_Direct(new ECUTarget(CANID.Make11bitID(id).Value));
    const string Vin = "49 02 01 31 47 31 5A 54 35 33 38 32 36 46 31 30 39 31 34 39";

    [Fact]
    public void SendCAN_SingleFrameMultiFrameNoDataAndEmpty() => WithAdapter(adapter, (_, cf, _) =>
    {
        Assert.Matches("^41 0C [0-9A-F]{2} [0-9A-F]{2}$", Assert.Single(CANSendLineTests.Payloads(Run(Sender.sendCAN(cf, Str("010C"))))));
        Assert.Equal(new[] { Vin }, CANSendLineTests.Payloads(Run(Sender.sendCAN(cf, Str("0902")))));
        Run(cf.Invoke("ATSH7E5"));
        // No controller answers at header 7E5, so the reply maps to CAN_NoData. With ATR0 the
        // adapter reports no replies, which maps to CAN_NoCANResponse.
        Assert.Same(CANStatus.CAN_NoData, Run(Sender.sendCAN(cf, Str("010C"))).ErrorValue);
        Run(cf.Invoke("ATR0"));
        Assert.Same(CANStatus.CAN_NoCANResponse, Run(Sender.sendCAN(cf, Str("010C"))).ErrorValue);
    });

    [Fact]
    public void SendCAN_TimeOut()
    {
        // Uses its own adapter, so the ATSTFF and ATSH7E5 settings stay off the shared fixture.
        using var own = new StandInAdapter();
        WithAdapter(own, (cmd, cf, _) =>
        {
            // No controller at 7E5: the adapter waits its own time-out (ATSTFF, about a second).
            Run(cf.Invoke("ATSTFF"));
            Run(cf.Invoke("ATSH7E5"));
            // A command function with a 300 limit stops waiting before the adapter's own time-out
            // ends, which gives CAN_BusTimeout.
            Assert.Same(CANStatus.CAN_BusTimeout, Run(Sender.sendCAN(cmd.Std(300), Str("010C"))).ErrorValue);
        });
    }

    [Fact]
    public void SendCANTarget_MovesTheAdapterAndGivesTheNewState() => WithAdapter(adapter, (_, cf, state) =>
    {
        var (tcm, s1) = Run(Sender.sendCANTarget(cf, state, Ecu(0x7E2), Str("0105")));
        Assert.StartsWith("41 05 ", Assert.Single(CANSendLineTests.Payloads(tcm)));
        // sendCANTarget returns both the reply and a new state object. The next call must use that
        // new state.
        Assert.NotSame(state, s1);
        // The broadcast goes out raw ("FE021AB0" with header 101); every controller answers one frame.
        var (all, s2) = Run(Sender.sendCANTarget(cf, s1, CANTarget.TGT_GM_Broadcast, Str("1AB0")));
        // Sorted before comparing, because the order of replies from different controllers is not
        // fixed.
        Assert.Equal(new[] { "03 5A B0 11", "03 5A B0 18" }, CANSendLineTests.Payloads(all).Order());
        var (ecm, _) = Run(Sender.sendCANTarget(cf, s2, Ecu(0x7E0), Str("0902")));
        Assert.Equal(new[] { Vin }, CANSendLineTests.Payloads(ecm));
    });

    /// <summary>
    /// The cast throws on any reply that is not affirmative. The results are sorted so the
    /// broadcast reply order does not matter.
    /// </summary>
    static string[] Affirmatives(CANISORequest r) => r.responses.Select(x => string.Join(" ", ((CANISOResponse.Affirmative)x).Item.Select(b => b.ToString("X2")))).Order().ToArray();

    [Fact]
    public void SendCANISO_BroadcastsAndNegativeResponse() => WithAdapter(adapter, (_, cf, state) =>
    {
        var (b0, s1) = Run(ISOSender.sendCANISO(cf, state, CANRequest.NewCANR_ISO(CanStatusHelpers.BroadcastRequests.BroadcastPayloadRequest))).ResultValue;
        Assert.True(b0.isSuccess);
        Assert.Equal(new[] { "B0 11", "B0 18" }, Affirmatives(b0));
        var (c28, s2) = Run(ISOSender.sendCANISO(cf, s1, CANRequest.NewCANR_ISO(CanStatusHelpers.BroadcastRequests.BroadcastEmptyRequest))).ResultValue;
        Assert.True(c28.isSuccess);
        // The empty broadcast request gets one affirmative reply with no data from each of the two
        // controllers.
        Assert.Equal(new[] { "", "" }, Affirmatives(c28));
        // Wraps the two-argument handler as a curried F# function, the form defaultTarget takes.
        var generic = FuncConvert.FromFunc<CANISORequest, CANStatus, CANISORequest>(ISOSender.responseGenericHdlr);
        var (neg, _) = Run(ISOSender.sendCANISO(cf, s2, CANRequest.NewCANR_ISO(CANISORequest.defaultTarget(Ecu(0x7E0), 0x3B, ListModule.OfArray(new byte[] { 0x01 }), generic)))).ResultValue;
        Assert.False(neg.isSuccess);
        // Service 0x3B with one data byte to 7E0 gets a single negative reply with code 0x11, so
        // isSuccess is false.
        Assert.Equal(0x11, ((CANISOResponse.NotAffirmative)Assert.Single(neg.responses)).Item.Item);
    });

    [Fact]
    public void Stpx_SetupThenPayloadAndSendWithConversion() => WithAdapter(adapter, (cmd, cf, _) =>
    {
        Assert.True(Run(STPX.stpxSetup(cf, "010C")).IsOk);
        Assert.StartsWith("41 0C ", Assert.Single(Run(cf.Invoke("010C")).ResultValue));
        // DelayedCommand over the same CommandFunction with 3000. After stpxSetup, its raw reply
        // for "0902" starts with the "014" length line, and sendCAN over it rebuilds the whole
        // payload.
        var st = new CanStatusHelpers.AsyncCommands.DelayedCommand(cmd, 3000);
        Assert.Equal("014", Run(st.Invoke("0902")).ResultValue.Head);
        Assert.Equal(new[] { Vin }, CANSendLineTests.Payloads(Run(Sender.sendCAN(st, Str("0902")))));
    });
}
