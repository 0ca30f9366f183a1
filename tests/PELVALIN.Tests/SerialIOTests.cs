using Devbus_Serial_F;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using ValleRel;
using Xunit;
using static CanStatusHelpers.CommandHelpers;

namespace PELVALIN.Tests;

// Serial I/O and the command function, against the stand-in adapter on a pty pair.
public class SerialIOTests : IClassFixture<StandInAdapter>
{
    readonly StandInAdapter adapter;
    public SerialIOTests(StandInAdapter adapter) => this.adapter = adapter;

    static T Run<T>(FSharpAsync<T> a) => FSharpAsync.RunSynchronously(a, null, null);

    // Opens the port as a caller does, joins the two Devbus functions as a DevInterface, closes.
    void WithDevice(Action<DevInterface> use)
    {
        var io = Devbus.Create(adapter.PortName);
        try { use(new DevInterface(io.Read, io.Write)); }
        finally { _ = io.Dev.Close; }
    }

    [Fact]
    public void CommandFunctionGivesRepliesWithoutEchoOrBlankLines()
    {
        WithDevice(dev =>
        {
            var cf = new CommandFunction(dev).Std(2000);
            // ATZ turns echo on: the echoed "atz" and the empty lines around the banner go.
            Assert.Equal(["ELM327 v1.5"], Run(cf.Invoke("atz")).ResultValue);
            Assert.Equal(["OK"], Run(cf.Invoke("ath1")).ResultValue);
            Assert.Equal(["?"], Run(cf.Invoke("atqq")).ResultValue);
        });
    }

    [Fact]
    public void DeviceIOBusWritesALineAndReadsTheReply()
    {
        using IDeviceIOBus bus = new DeviceIOBus(Init.portOpen(adapter.PortName));
        using var limit = new CancellationTokenSource(5000);
        Run(bus.WriteLine(limit.Token, "ati"));
        var reply = "";
        for (char c; (c = Run(bus.ReadChar(limit.Token))) != '>';) reply += c;
        Assert.Contains("ELM327 v1.5\r", reply);
    }

    [Fact]
    public void TimeOutGivesCancellationAndAbortReadsToThePrompt()
    {
        WithDevice(dev =>
        {
            var cf = new CommandFunction(dev).Std(2000);
            Run(cf.Invoke("atz"));
            Run(cf.Invoke("2C FE 00 0C"));
            // The periodic stream never ends at a prompt by itself.
            var r = Run(new CommandFunction(dev).Std(300).Invoke("AA 04 FE"));
            Assert.IsAssignableFrom<OperationCanceledException>(r.ErrorValue);
            Assert.True(Run(ValleRel.IO.abortReadToReady(dev.readChar, new WriteInterrupt(dev))).IsOk);
            // Read to the prompt: the next command gets its own reply.
            Assert.Equal(["OK"], Run(cf.Invoke("ath0")).ResultValue);
        });
    }

    [Fact]
    public void MatchingLineAbortsOnceAndStoppedIsStripped()
    {
        WithDevice(dev =>
        {
            var cf = new CommandFunction(dev).Std(2000);
            Run(cf.Invoke("atz"));
            Run(cf.Invoke("2C FE 00 0C"));
            int aborts = 0;
            var abort = FuncConvert.FromAction(() => { aborts++; Run(new WriteInterrupt(dev).Invoke(CancellationToken.None)); });
            var read = new TimedCommand(dev, 3000, FuncConvert.FromFunc((string l) => l.StartsWith("FE")), abort, "AA 04 FE");
            var lines = Run(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(read)).ResultValue;
            Assert.Equal(1, aborts);
            Assert.NotEmpty(lines);
            Assert.DoesNotContain("STOPPED", lines);
        });
    }
}
