// The library's short example, in the order a caller works: open the adapter's port, configure
// the adapter, ask the engine controller for a few values and its VIN, then log a few frames.
// usage: dotnet run --project example -- PORT      (example/run.sh starts the stand-in adapter)
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PELVALIN.Communications;
using PELVALIN.GM.PID;
using ValleRel;
using ValleRel.ELM.CAN;
using CANRequest = ValleRel.ELM.CAN.CANRequest;
using LoggerTarget = PELVALIN.Communications.CANTarget;

var io = Devbus_Serial_F.Devbus.Create(args[0]);
var dev = new DevInterface(io.Read, io.Write);
var cf = new CommandFunction(dev).Std(3000);

var config = Run(Config.ELM(cf));
if (config.IsError) { Console.WriteLine($"the adapter could not be configured: {config.ErrorValue}"); return 1; }

// Mode 01 values, converted by the PID classes: each reply is 41, the PID, then its data bytes.
foreach (var (pid, request) in new (PID, string)[] { (new SAE_RPM(), "010C"), (new SAE_ECT(), "0105"), (new SAE_VSS(), "010D") })
{
    var data = Reply(request).Skip(2).ToArray();
    pid.RawData = data.Aggregate(0u, (raw, b) => raw << 8 | b);
    Console.WriteLine($"{pid.FriendlyName}: {pid.MetricValue} {pid.MetricUnits} ({pid.EnglishValue} {pid.EnglishUnits})");
}

// The VIN comes in several frames: 49 02 01, then 17 characters.
Console.WriteLine($"VIN: {System.Text.Encoding.ASCII.GetString(Reply("0902").Skip(3).ToArray())}");

// Logging: data PID FE is defined as engine speed (PID 000C) and vehicle speed (000D), then the
// controller streams it until the engine concludes.
var frames = new List<UDSLoggerFrame>();
var engine = Run(UDSLogger.makeEngine(new DevBusInterface(dev, 3000),
    UDSLoggerConfigRequests<Unit>.NewUDSLoggerConfigRequests(ListModule.OfArray(new[] { Request("2CFE000C000D") })),
    new UDSStartStopRequests<Unit>(Request("3E"), Request("AA03FE"), Request("20")),
    FuncConvert.FromAction<UDSLoggerFrame>(f => { lock (frames) frames.Add(f); }),
    FuncConvert.FromAction(() => Console.WriteLine("logging failed"))));
if (engine.IsError) { Console.WriteLine($"the logger could not be configured: {engine.ErrorValue}"); return 1; }
Run(engine.ResultValue.Start.Invoke(null));
SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 5; }, 5000);
Run(engine.ResultValue.Conclude);
foreach (var frame in frames.Take(5).Select(f => ListModule.ToArray(f.Item)))
{
    // Data PID FE as defined above: engine speed (2 bytes), then vehicle speed (1 byte).
    var rpm = new SAE_RPM { RawData = (uint)(frame[1] << 8 | frame[2]) };
    var vss = new SAE_VSS { RawData = frame[3] };
    Console.WriteLine($"logged {Convert.ToHexString(frame)}: {rpm.MetricValue} {rpm.MetricUnits}, {vss.MetricValue} {vss.MetricUnits}");
}
_ = io.Dev.Close;
return frames.Count >= 5 ? 0 : 1;

static T Run<T>(FSharpAsync<T> a) => FSharpAsync.RunSynchronously(a, null, null);

// The first reply's bytes; the engine controller is the one target Config.ELM sets.
byte[] Reply(string request)
{
    var status = Run(Sender.sendCAN(cf, CANRequest.NewCANR_String(request)));
    if (status.IsError) throw new InvalidOperationException($"{request}: {status.ErrorValue}");
    return ((CANStatus.CAN_ResponseOK)status.ResultValue).Item.Head.ToArray();
}

static ICANRequest<Unit> Request(string message) =>
    new LoggerRequest(new PELVALIN.Communications.CANRequest(LoggerTarget.NewDirect(0x7E0), CANRequestType.Settings, message, FSharpList<string>.Empty, CANRequestStatus.NotSent));

// The caller's own request type: the logger takes any ICANRequest.
sealed record LoggerRequest(PELVALIN.Communications.CANRequest Request) : ICANRequest<Unit>;
