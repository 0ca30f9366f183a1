/*
 * Runs the adapter command layer against a StandInAdapter over a serial port and checks both the
 * results and the exact command strings sent. Each test calls Open, which creates a Devbus on the
 * adapter's port, wraps it in a CommandFunction and returns a command function that records every
 * string it sends. The test then drives Config, Commands or CYREZA helpers through that function.
 * Every device opened this way is kept in a list so Dispose can close it, because xUnit makes a
 * new instance of the class for each test and disposes it afterwards. The last test checks
 * ECUIDInfo ordering and uses no adapter.
 */
using System.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PELVALIN.Communications.CYREZA;
using ValleRel;
using ValleRel.ELM;
using ValleRel.ELM.CAN;
using Xunit;
using CF = Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, System.Exception>>>;
using ECUIDInfo = PELVALIN.GM.GlobalB.ECUIDInfo;

namespace PELVALIN.Tests;

public class AdapterCommandsTests : IDisposable
{
    /// <summary>
    /// Devices opened by Open during one test. Open adds each device before any command runs, so a
    /// test that fails partway still has its port closed in Dispose.
    /// </summary>
    readonly List<Devbus_Serial_F.Devbus> opened = new();

    /// <summary>
    /// Close is read for its effect. The discard only makes the property read a legal C# statement.
    /// </summary>
    public void Dispose() { foreach (var d in opened) _ = d.Close; }

    /// <summary>
    /// Blocks until the async finishes. The two nulls pass no timeout and no cancellation token, so
    /// a hang is limited only by the command function's own limit.
    /// </summary>
    static T Run<T>(FSharpAsync<T> a) => FSharpAsync.RunSynchronously(a, null, null);

    // The command function over the stand-in, recording every command it is given.
    CF Open(StandInAdapter adapter, List<string> sent)
    {
        var io = Devbus_Serial_F.Devbus.Create(adapter.PortName);
        opened.Add(io.Dev);
        var cf = new CommandFunction(new DevInterface(io.Read, io.Write)).Std(3000);
        // The command is added to sent before it runs, so sent lists every command in call order,
        // including commands whose reply fails.
        return FuncConvert.FromFunc((string c) => { sent.Add(c); return cf.Invoke(c); });
    }

    /// <summary>
    /// Wraps an 11-bit id in a unit function, which is the form WithProp takes. The option from
    /// Make11bitID is passed through unchanged.
    /// </summary>
    static FSharpFunc<Unit, FSharpOption<CANID>> Id(int id) => FuncConvert.FromFunc((Unit _) => CANID.Make11bitID(id));

    [Fact]
    public void ElmConfigSendsItsSettings()
    {
        using var adapter = new StandInAdapter();
        var cf = Open(adapter, new List<string>());
        var r = Run(Config.ELM(cf));
        Assert.True(r.IsOk);
        var s = r.ResultValue;
        // Config.ELM returns a state for each setting, and each one must be marked as sent after a
        // successful configuration.
        Assert.All(new[] { s.header, s.fcHeader, s.filter, s.mask, s.ae, s.responseId }, p => Assert.True(p.IsSent));
        Assert.True(s.displayHeader.IsSent && s.autoFormat.IsSent);
        // Header 7E0 reaches the engine controller alone (7DF would reach every controller);
        // headers off and auto format on leave the bare reply.
        Assert.StartsWith("41 00", Assert.Single(Run(cf.Invoke("0100")).ResultValue));
    }

    [Fact]
    public void ResetWithoutBannerIsError()
    {
        using var adapter = new StandInAdapter("--no-banner");
        var e = Run(Config.ELM(Open(adapter, new List<string>()))).ErrorValue;
        // The cast throws if Config.ELM fails with an ELMStatus case other than CommandError, so
        // the test also checks which case the error is.
        Assert.Equal("No ELM response received", ((ELMStatus.CommandError)e).item);
    }

    [Fact]
    public void CachedSettingIsSentOnlyWhenChanged()
    {
        using var adapter = new StandInAdapter();
        var sent = new List<string>();
        var cf = Open(adapter, sent);
        // Worked trace: the first Send sends atsh7E0. Sending again with no change sends nothing.
        // Setting the same id 7E0 sends nothing. Setting 7E2 sends atsh7E2. That leaves exactly
        // two entries in sent.
        var h = Run(Commands.getNewHeaderCacheable(cf, CANID.Make11bitID(0x7E0)).Send);
        h = Run(h.Send);
        h = Run(h.WithProp(Id(0x7E0)).Send);
        h = Run(h.WithProp(Id(0x7E2)).Send);
        // A mask command given an id fails before anything is sent, and stays unsent.
        var m = Run(Commands.getNewCANMaskCacheable(cf, CANID.Make11bitID(0x7E0)).Send);
        Assert.Equal(new[] { "atsh7E0", "atsh7E2" }, sent);
        Assert.True(h.IsSent);
        Assert.False(m.IsSent);
        // Called directly with an 11-bit id, setCANMask returns CommandError with this text and
        // sends no command.
        var e = Run(Commands.setCANMask(cf, CANID.Make11bitID(0x7E0))).ErrorValue;
        Assert.Equal("Invalid Mask object", ((ELMStatus.CommandError)e).item);
    }

    [Fact]
    public void AddressExtensionSendsItsByteAndRejectsOtherIds()
    {
        using var adapter = new StandInAdapter();
        var sent = new List<string>();
        var cf = Open(adapter, sent);
        // An AE id sends "atcea" followed by its byte in hex. The 11-bit id fails without sending
        // anything, so sent holds only the first command.
        Assert.True(Run(Commands.setCANAEAddress(cf, CANID.NewAE(0xF1))).ResultValue.IsOK);
        var e = Run(Commands.setCANAEAddress(cf, CANID.Make11bitID(0x7E0))).ErrorValue;
        Assert.Equal("Invalid AE object", ((ELMStatus.CommandError)e).item);
        Assert.Equal(new[] { "atceaF1" }, sent);
    }

    [Fact]
    public void TargetStatesSendOnlyWhatChanges()
    {
        using var adapter = new StandInAdapter();
        var sent = new List<string>();
        var cf = Open(adapter, sent);
        var s = Run(Config.ELM(cf)).ResultValue;
        // Clears the commands sent by Config.ELM, so only the commands caused by switching targets
        // are counted.
        sent.Clear();
        s = Run(s.gmBroadcastState.Invoke(s));
        // InvokeFast passes both curried arguments of directState, the current state and the
        // target, in one call.
        s = Run(FSharpFunc<ELMCANState, ECUTarget>.InvokeFast(s.directState, s, new ECUTarget(CANID.Make11bitID(0x7E0).Value)));
        // Going to broadcast sets header 101 and turns CAN auto formatting off. Going back to
        // direct 7E0 sets that header and turns it on again. Nothing else is resent.
        Assert.Equal(new[] { "atsh101", "atcaf0", "atsh7E0", "atcaf1" }, sent);
    }

    [Fact]
    public void CyrezaConfigAndVersion()
    {
        using var adapter = new StandInAdapter();
        var cf = Open(adapter, new List<string>());
        // Config.CYREZA is generic over the status type. Here it returns the pto and autottp
        // setting states, and both must be sent.
        var r = Run(Config.CYREZA<ELMStatus>(cf));
        Assert.True(r.IsOk && r.ResultValue.pto.IsSent && r.ResultValue.autottp.IsSent);
        // Value throws if the version query returns None. The two tuple items are compared with
        // what the adapter reports.
        var v = Run(ValleRel.ELM.CYREZA.Commands.getCYREZAVersion(cf)).Value;
        Assert.Equal(("STANDIN", "v1.0"), (v.item1, v.item2));
    }

    [Fact]
    public void ReplyReadAsStatus()
    {
        using var adapter = new StandInAdapter();
        var cf = Open(adapter, new List<string>());
        // Read passes a raw reply through CYREZA.SendAndReceive, which sorts it into an Ok or
        // Error ELMStatus.
        FSharpResult<ELMStatus, ELMStatus> Read(FSharpAsync<FSharpResult<FSharpList<string>, Exception>> a) => Run(CYREZA.SendAndReceive(a));
        // Give wraps a prepared result in an async, so the status mapping can be tested without
        // the adapter.
        FSharpAsync<FSharpResult<FSharpList<string>, Exception>> Give(FSharpResult<FSharpList<string>, Exception> r) => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(r);
        Assert.True(Read(cf.Invoke("ate0")).ResultValue.IsOK);
        // An unknown command maps to the BadCommand error. Assert.Same works because these
        // ELMStatus cases without data are single shared instances.
        Assert.Same(ELMStatus.BadCommand, Read(cf.Invoke("atzz")).ErrorValue);
        Assert.All(((ELMStatus.Response)Read(cf.Invoke("0100")).ResultValue).Item, l => Assert.StartsWith("41 00", l));
        // An empty Ok list counts as success (EmptyResponse). OperationCanceledException becomes
        // Timeout, and any other exception becomes the _Exception case.
        Assert.Same(ELMStatus.EmptyResponse, Read(Give(FSharpResult<FSharpList<string>, Exception>.NewOk(FSharpList<string>.Empty))).ResultValue);
        Assert.Same(ELMStatus.Timeout, Read(Give(FSharpResult<FSharpList<string>, Exception>.NewError(new OperationCanceledException()))).ErrorValue);
        Assert.IsType<ELMStatus._Exception>(Read(Give(FSharpResult<FSharpList<string>, Exception>.NewError(new IOException()))).ErrorValue);
    }

    [Fact]
    public void EcuIdInfoOrdersFieldByField()
    {
        // Varies only the first and third fields. The arrays are new instances on each call, so
        // the equal comparison below depends on comparing their contents.
        static ECUIDInfo E(uint bj, string bl) => new(bj, new uint[] { 1 }, bl, "m", new byte[] { 1 });
        // The first field decides the order and is compared as unsigned, so 1 is less than
        // 0xFFFFFFFF.
        Assert.True(E(1, "a").CompareTo(E(0xFFFFFFFF, "a")) < 0);
        // When the first fields are equal, the third field decides: "b" comes after "a".
        Assert.True(E(1, "b").CompareTo(E(1, "a")) > 0);
        Assert.Equal(0, ((IStructuralComparable)E(1, "a")).CompareTo(E(1, "a"), LanguagePrimitives.GenericComparer));
    }
}
