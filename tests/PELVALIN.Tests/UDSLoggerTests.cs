using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PELVALIN.Communications;
using ValleRel;
using Xunit;

namespace PELVALIN.Tests;

public class UDSLoggerTests
{
    static T Run<T>(FSharpAsync<T> a) => FSharpAsync.RunSynchronously(a, null, null);

    sealed record Req(CANRequest Request) : ICANRequest<Unit>;

    static ICANRequest<Unit> R(string message, CANTarget target = null, CANRequestType type = null) =>
        new Req(new CANRequest(target ?? CANTarget.NewDirect(0x7E0), type ?? CANRequestType.Settings, message, FSharpList<string>.Empty, CANRequestStatus.NotSent));

    // The adapter side over the stand-in; every command written, and each abort, is recorded.
    // Writing the command failing fails at once, as a port that breaks does.
    sealed class Recording(DevBusInterface bus, List<string> sent, string failing = null) : IBaseInterface, ICANBusConfiguration
    {
        IBaseInterface Base => bus;
        public FSharpAsync<FSharpResult<FSharpList<string>, Exception>> WriteCommandAbortable(FSharpFunc<string, bool> p, FSharpFunc<Unit, Unit> a, string c)
        {
            lock (sent) sent.Add(c);
            return c == failing ? ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpResult<FSharpList<string>, Exception>.NewError(new IOException(c))) : Base.WriteCommandAbortable(p, a, c);
        }
        public FSharpAsync<FSharpResult<FSharpList<string>, Exception>> WriteCommandAbortableNoTimeout(FSharpFunc<string, bool> p, FSharpFunc<Unit, Unit> a, string c) { lock (sent) sent.Add(c); return Base.WriteCommandAbortableNoTimeout(p, a, c); }
        public FSharpAsync<FSharpResult<Unit, Exception>> AbortCommand() { lock (sent) sent.Add("abort"); return Base.AbortCommand(); }
        public IBaseInterface BaseInterface => this;
        public void AbortBusCommand() => ((ICANBusConfiguration)bus).AbortBusCommand();
    }

    static Recording Open(StandInAdapter adapter, List<string> sent, bool header7E0 = false, string failing = null)
    {
        var io = Devbus_Serial_F.Devbus.Create(adapter.PortName);
        var dev = new DevInterface(io.Read, io.Write);
        if (header7E0) Assert.True(Run(new CommandFunction(dev).Std(3000).Invoke("atsh7e0")).IsOk);
        return new Recording(new DevBusInterface(dev, 3000), sent, failing);
    }

    static FSharpAsync<FSharpResult<IUDSLoggerEngine, UDSLoggerResult>> Engine(ICANBusConfiguration bus, string config, List<UDSLoggerFrame> frames, List<int> failures) =>
        UDSLogger.makeEngine(bus,
            UDSLoggerConfigRequests<Unit>.NewUDSLoggerConfigRequests(ListModule.OfArray(new[] { R(config) })),
            new UDSStartStopRequests<Unit>(R("3E"), R("AA03FE"), R("20")),
            FuncConvert.FromAction<UDSLoggerFrame>(f => { lock (frames) frames.Add(f); }),
            FuncConvert.FromAction(() => { lock (failures) failures.Add(1); }));

    // The ST kind (stpx prefix, its reply parser) and a plain ELM (commands as they are).
    [Theory]
    [InlineData("")]
    [InlineData("--plain-elm")]
    public void EngineLogsFramesUntilConcludedAndStartsAgain(string kind)
    {
        using var adapter = new StandInAdapter(kind);
        var sent = new List<string>();
        var frames = new List<UDSLoggerFrame>();
        var failures = new List<int>();
        // DPID FE: engine speed (PID 000C, 2 bytes) and vehicle speed (000D).
        var engine = Run(Engine(Open(adapter, sent, true), "2CFE000C000D", frames, failures));
        Assert.True(engine.IsOk);
        for (int round = 0; round < 2; round++)
        {
            lock (frames) frames.Clear();
            Assert.True(Run(engine.ResultValue.Start.Invoke(null)).IsOk);
            SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 2; }, 5000);
            Run(engine.ResultValue.Conclude);
            lock (frames)
            {
                Assert.True(frames.Count >= 2, string.Join("|", sent));
                // Each frame is the DPID, then engine speed (x 4) and vehicle speed.
                foreach (var f in frames.Select(f => ListModule.ToArray(f.Item)))
                    Assert.True(f.Length == 4 && f[0] == 0xFE && (f[1] << 8 | f[2]) / 4 is >= 750 and <= 3000, Convert.ToHexString(f));
            }
        }
        Assert.Empty(failures);
    }

    [Fact]
    public void RefusedConfigRequestOrUnreachableAdapterIsConfigFailure()
    {
        Recording gone;
        using (var adapter = new StandInAdapter())
        {
            // PID 1234 is not the engine controller's: it answers 7F 2C 31.
            var refused = Run(Engine(Open(adapter, new List<string>(), true), "2CFE1234", new List<UDSLoggerFrame>(), new List<int>()));
            Assert.Same(UDSLoggerResult.ConfigFailure, refused.ErrorValue);
            gone = Open(adapter, new List<string>());
        }
        Assert.Same(UDSLoggerResult.ConfigFailure, Run(Engine(gone, "2CFE000C000D", new List<UDSLoggerFrame>(), new List<int>())).ErrorValue);
    }

    [Fact]
    public void BusInterfaceSetsTargetOnlyWhenItChangesAndAnswersWhatItCannotSend()
    {
        using var adapter = new StandInAdapter();
        var sent = new List<string>();
        var bus = Run(CANBusInterfaceInternal.makeCANBusInterface(Open(adapter, sent))).ResultValue;
        int Headers() { lock (sent) return sent.Count(c => c.StartsWith("atsh")); }
        var speed = Run(bus.sendRequest<Unit, Unit>(R("010D")));
        Assert.Contains(speed.ResultValue.Request.CANResponse, l => l.StartsWith("41 0D"));
        Assert.Same(CANRequestStatus.Success, speed.ResultValue.Request.Status);
        Assert.True(Run(bus.sendRequest<Unit, Unit>(R("010C"))).IsOk);
        Assert.Equal(1, Headers());
        // The transmission controller answers at its own id; the header is sent again.
        Assert.True(Run(bus.sendRequest<Unit, Unit>(R("010D", CANTarget.NewDirect(0x7E2)))).IsOk);
        Assert.Equal(2, Headers());
        // A broadcast, then the adapter goes back to 7E2: engine speed, which only the engine
        // controller has, gets no answer there.
        Assert.IsType<BusCommandResult.Response>(Run(bus.broadcastBusCommand("0100")));
        Assert.Equal(4, Headers());
        Assert.Same(CANRequestStatus.NegativeResponse, Run(bus.sendRequest<Unit, Unit>(R("010C", CANTarget.NewDirect(0x7E2)))).ErrorValue.Request.Status);
        Assert.Equal(4, Headers());
        // A target the adapter cannot take is a general failure; another request type is not sent.
        Assert.Same(CANRequestStatus.GeneralFailure, Run(bus.sendRequest<Unit, Unit>(R("010D", CANTarget.NewDirect(0x800)))).ErrorValue.Request.Status);
        int count = sent.Count;
        var unsupported = Run(bus.sendRequest<Unit, Unit>(R("010D", CANTarget.NewDirect(0x7E0), CANRequestType.Transfer)));
        Assert.Same(CANRequestStatus.RequestTypeNotSupported, unsupported.ErrorValue.Request.Status);
        Assert.Equal(count, sent.Count);
    }

    [Fact]
    public void BusCommandWhoseTriesFailIsGeneralFailureAfterAnAbortEach()
    {
        using var adapter = new StandInAdapter();
        var sent = new List<string>();
        var bus = Run(CANBusInterfaceInternal.makeCANBusInterface(Open(adapter, sent, failing: "010D"))).ResultValue;
        Assert.Same(BusCommandResult.GeneralFailure, Run(bus.sendBusCommand("010D")));
        // Each of the three tries (maxRetries 2) announces the command, fails and interrupts the adapter.
        Assert.Equal(new[] { "sti", "stpxl:2", "010D", "abort", "stpxl:2", "010D", "abort", "stpxl:2", "010D", "abort" }, sent);
        // The adapter is at its prompt again: the next command is answered.
        Assert.IsType<BusCommandResult.Response>(Run(bus.sendBusCommand("010C")));
    }
}
