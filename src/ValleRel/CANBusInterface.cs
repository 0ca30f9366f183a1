using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CanStatusHelpers;
using FUtilLib;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PELVALIN.Communications;
using PELVALIN.Communications.CYREZA;

namespace ValleRel
{
    /// <summary>A bus command's outcome: the reply lines, or GeneralFailure once every try has failed.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class BusCommandResult
    {
        internal static readonly BusCommandResult _unique_GeneralFailure = new _GeneralFailure();

        internal BusCommandResult() { }

        public static BusCommandResult GeneralFailure { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_GeneralFailure; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static BusCommandResult NewResponse(FSharpList<string> item) => new Response(item);

        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        internal sealed class _GeneralFailure : BusCommandResult { }

        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        public sealed class Response : BusCommandResult
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpList<string> item;

            internal Response(FSharpList<string> item) { this.item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public FSharpList<string> Item => item;
        }
    }

    /// <summary>
    /// Talks to controllers through one adapter. targetID caches the target last set on the
    /// adapter; null until the first one is set, so the first setTargetId is always sent.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class CANBusInterface
    {
        internal IInterfaceConfiguration interfaceConfiguration;
        internal ICANBusConfiguration canBusConfiguration;
        internal CANTarget targetID;

        public CANBusInterface(ICANBusDependencies dependencies)
        {
            this.interfaceConfiguration = dependencies.InterfaceConfiguration;
            this.canBusConfiguration = dependencies.CANBusConfiguration;
        }

        public FSharpAsync<FSharpResult<Unit, Unit>> setTargetId(CANTarget target) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ClosureCatalog.SetTargetIdIfChanged(this, target));

        public FSharpAsync<BusCommandResult> sendBusCommand(string command) =>
            CANBusInterfaceInternal.sendBusCommandRetry<FSharpResult<Unit, Exception>, FSharpFunc<Unit, Unit>, FSharpResult<Unit, Exception>>(
                new ClosureCatalog.WriteCommandPrefixFunc(this.interfaceConfiguration),
                new ClosureCatalog.WriteAbortableCommandFunc(this.canBusConfiguration.BaseInterface),
                new ClosureCatalog.AbortBusCommandFunc(this.canBusConfiguration),
                new ClosureCatalog.AbortCommandFunc(this.canBusConfiguration.BaseInterface),
                new ClosureCatalog.ResponseParserFunc(this.interfaceConfiguration),
                ClosureCatalog.TestStandardSingleResponseFunc.Instance,
                8000.0, command, 2);

        public FSharpAsync<BusCommandResult> broadcastBusCommand(string command) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ClosureCatalog.BroadcastCommand(this, command));

        /// <summary>
        /// The request entry: a settings request goes to its target and is sent there; any other
        /// request type is answered with RequestTypeNotSupported and sends nothing.
        /// </summary>
        public FSharpAsync<FSharpResult<ICANResponse<FSharpOption<TRequest>>, ICANResponse<FSharpOption<TResponse>>>> sendRequest<TRequest, TResponse>(ICANRequest<TRequest> request) =>
            request.Request.RequestType.IsSettings
                ? ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ClosureCatalog.SetTargetThenIssue<TRequest, ICANResponse<FSharpOption<TRequest>>, TResponse>(this, request, ClosureCatalog.CanRequestSenderFunc<TRequest, TResponse>.Instance, request.Request.Target))
                : ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ClosureCatalog.ReturnUnsupportedCanResponse<TRequest, TResponse>(request));
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class CANBusInterfaceInternal
    {
        /// <summary>
        /// True for a line that answers command on its own: hex bytes, not the command's echo. A
        /// length line, an "n:" line of a long answer and adapter text are not.
        /// </summary>
        public static bool testStandardSingleResponse(string command, string responses)
        {
            string[] tokens = responses.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return tokens.Length > 1 && Array.TrueForAll(tokens, t => Array.TrueForAll(t.ToCharArray(), Uri.IsHexDigit))
                && !string.Equals(responses.Replace(" ", ""), command.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// One try is the prefix, then the command, until its prompt or timeout milliseconds with no
        /// line. A try that fails or runs out of time interrupts the adapter before the next; after
        /// maxRetries more tries the result is GeneralFailure. The reply lines go through responseFilter.
        /// </summary>
        public static FSharpAsync<BusCommandResult> sendBusCommandRetry<a, b, c>(
            FSharpFunc<string, FSharpAsync<a>> sendCommand,
            FSharpFunc<FSharpFunc<string, bool>, FSharpFunc<b, FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>>>> writeCommandAbortable,
            b commandAbortFn,
            FSharpFunc<Unit, FSharpAsync<c>> abortCommand,
            FSharpFunc<FSharpList<string>, FSharpList<string>> responseFilter,
            FSharpFunc<string, FSharpFunc<string, bool>> responseHandler,
            double timeout, string command, int maxRetries)
        {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            var attempt = FuncConvert.FromFunc<Unit, FSharpAsync<Retry.RetryState<FSharpList<string>>>>(unit =>
                builder.Bind(sendCommand.Invoke(command), FuncConvert.FromFunc<a, FSharpAsync<Retry.RetryState<FSharpList<string>>>>(prefixed =>
                {
                    // Every line received starts the time limit again, so a stream of frames runs
                    // on until something stops it.
                    var idle = new CancellationTokenSource((int)timeout);
                    var handler = FuncConvert.FromFunc<string, bool>(line => { idle.CancelAfter((int)timeout); return responseHandler.Invoke(command).Invoke(line); });
                    var write = FSharpAsync.StartAsTask(FSharpFunc<FSharpFunc<string, bool>, b>.InvokeFast(writeCommandAbortable, handler, commandAbortFn, command), null, idle.Token);
                    return builder.Bind(FSharpAsync.AwaitTask(Task.WhenAny(write, Task.Delay(-1, idle.Token))), FuncConvert.FromFunc<Task, FSharpAsync<Retry.RetryState<FSharpList<string>>>>(first =>
                        write.IsCompletedSuccessfully && write.Result.IsOk
                            ? builder.Return(Retry.RetryState<FSharpList<string>>.NewRS_Complete(write.Result.ResultValue))
                            : builder.Bind(abortCommand.Invoke(null), FuncConvert.FromFunc<c, FSharpAsync<Retry.RetryState<FSharpList<string>>>>(aborted =>
                                builder.Return(Retry.RetryState<FSharpList<string>>.RS_Retry)))));
                })));
            return builder.Bind(Retry.retryGenericAsync(attempt, maxRetries + 1), FuncConvert.FromFunc<Retry.RetryResult<FSharpList<string>>, FSharpAsync<BusCommandResult>>(retried =>
                builder.Return(retried is Retry.RetryResult<FSharpList<string>>.RetryComplete done
                    ? BusCommandResult.NewResponse(responseFilter.Invoke(done.Item))
                    : BusCommandResult.GeneralFailure)));
        }

        /// <summary>
        /// Sends the request's message. GeneralFailure gives Error with that status. Unless
        /// anyReply, the reply must hold the positive response to the service (its first byte plus
        /// 0x40), else Error with NegativeResponse. Ok and Error carry the reply lines.
        /// </summary>
        public static FSharpAsync<FSharpResult<ICANResponse<FSharpOption<T>>, ICANResponse<FSharpOption<TError>>>> sendBusCommandResult<T, TError>(
            ICANRequest<T> request, FSharpFunc<string, FSharpAsync<BusCommandResult>> sendBusCommand, bool anyReply)
        {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<FSharpResult<ICANResponse<FSharpOption<T>>, ICANResponse<FSharpOption<TError>>>>>(unit =>
            {
                CANRequest sent = request.Request;
                return builder.Bind(sendBusCommand.Invoke(sent.CANMessage), FuncConvert.FromFunc<BusCommandResult, FSharpAsync<FSharpResult<ICANResponse<FSharpOption<T>>, ICANResponse<FSharpOption<TError>>>>>(busResult =>
                {
                    if (!(busResult is BusCommandResult.Response reply))
                        return builder.Return(FSharpResult<ICANResponse<FSharpOption<T>>, ICANResponse<FSharpOption<TError>>>.NewError(new ClosureCatalog.FailedCanResponse<T, TError>(request)));
                    string positive = (Convert.ToByte(sent.CANMessage.Replace(" ", "").Substring(0, 2), 16) + 0x40).ToString("X2");
                    bool accepted = anyReply || ListModule.Exists(FuncConvert.FromFunc<string, bool>(line =>
                        string.Equals(ArrayModule.TryFind(FuncConvert.FromFunc<string, bool>(t => !t.EndsWith(':')), line.Split(' ', StringSplitOptions.RemoveEmptyEntries))?.Value, positive, StringComparison.OrdinalIgnoreCase)), reply.item);
                    return builder.Return(accepted
                        ? FSharpResult<ICANResponse<FSharpOption<T>>, ICANResponse<FSharpOption<TError>>>.NewOk(new AnsweredCanResponse<T>(new CANRequest(sent.Target, sent.RequestType, sent.CANMessage, reply.item, CANRequestStatus.Success)))
                        : FSharpResult<ICANResponse<FSharpOption<T>>, ICANResponse<FSharpOption<TError>>>.NewError(new AnsweredCanResponse<TError>(new CANRequest(sent.Target, sent.RequestType, sent.CANMessage, reply.item, CANRequestStatus.NegativeResponse))));
                }));
            }));
        }

        /// <summary>Issues a settings request through sender.</summary>
        public static FSharpAsync<FSharpResult<ICANResponse<FSharpOption<TRequest>>, ICANResponse<FSharpOption<TResponse>>>> settingsIssuer<TRequest, TResponse>(
            ICANRequest<TRequest> request, FSharpFunc<string, FSharpAsync<BusCommandResult>> sender, bool anyReply) =>
            sendBusCommandResult<TRequest, TResponse>(request, sender, anyReply);

        /// <summary>
        /// Asks the adapter which kind it is (the ST kind answers the version query) and gives the
        /// interface configuration for that kind over busConfiguration.
        /// </summary>
        public static FSharpAsync<FSharpResult<ICANBusDependencies, Exception>> makeCANBusInterfaceDependencies(ICANBusConfiguration busConfiguration)
        {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            var cf = FuncConvert.FromFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>>(cmd =>
                busConfiguration.BaseInterface.WriteCommandAbortable(CommandHelpers.NeverMatches.Instance, CommandHelpers.NoOp.Instance, cmd));
            // The version query itself, so that an adapter that cannot be reached gives Error.
            return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<FSharpResult<ICANBusDependencies, Exception>>>(unit =>
                builder.Bind(cf.Invoke("sti"), FuncConvert.FromFunc<FSharpResult<FSharpList<string>, Exception>, FSharpAsync<FSharpResult<ICANBusDependencies, Exception>>>(version =>
                    builder.Return(version.IsError
                        ? FSharpResult<ICANBusDependencies, Exception>.NewError(version.ErrorValue)
                        : FSharpResult<ICANBusDependencies, Exception>.NewOk(new BusDependencies(new AdapterInterfaceConfiguration(cf, ELM.CYREZA.Commands.parseSTIResponse(version.ResultValue) != null), busConfiguration)))))));
        }

        /// <summary>The factory: the dependencies for busConfiguration, then the interface over them.</summary>
        public static FSharpAsync<FSharpResult<CANBusInterface, Exception>> makeCANBusInterface(ICANBusConfiguration busConfiguration) =>
            FSharp.Extensions.AsyncResult.bind(ClosureCatalog.CreateCanBusInterface.Instance, makeCANBusInterfaceDependencies(busConfiguration));

        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class AnsweredCanResponse<T> : ICANResponse<FSharpOption<T>>
        {
            internal CANRequest request;

            internal AnsweredCanResponse(CANRequest request) { this.request = request; }

            CANRequest ICANResponse<FSharpOption<T>>.Request => this.request;

            FSharpOption<T> ICANResponse<FSharpOption<T>>.Response => null;
        }

        [Serializable]
        internal sealed class BusDependencies : ICANBusDependencies
        {
            internal IInterfaceConfiguration interfaceConfiguration;
            internal ICANBusConfiguration canBusConfiguration;

            internal BusDependencies(IInterfaceConfiguration interfaceConfiguration, ICANBusConfiguration canBusConfiguration)
            {
                this.interfaceConfiguration = interfaceConfiguration;
                this.canBusConfiguration = canBusConfiguration;
            }

            IInterfaceConfiguration ICANBusDependencies.InterfaceConfiguration => this.interfaceConfiguration;

            ICANBusConfiguration ICANBusDependencies.CANBusConfiguration => this.canBusConfiguration;
        }

        /// <summary>
        /// The ST kind announces each bus command with "stpxl:n" and its replies go through
        /// convertSTPXResponse; a plain ELM takes commands as they are and its lines stay as they are.
        /// </summary>
        [Serializable]
        internal sealed class AdapterInterfaceConfiguration : IInterfaceConfiguration
        {
            internal FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;
            internal bool isCyreza;

            internal AdapterInterfaceConfiguration(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, bool isCyreza)
            {
                this.cf = cf;
                this.isCyreza = isCyreza;
            }

            FSharpAsync<FSharpResult<Unit, Exception>> IInterfaceConfiguration.WriteCommandPrefix(string command) =>
                this.isCyreza ? ELM.CAN.STPX.stpxSetup(this.cf, command) : FSharp.Extensions.AsyncResult.rtn<Unit, Exception>(null);

            FSharpList<string> IInterfaceConfiguration.ResponseParser(FSharpList<string> responses) =>
                this.isCyreza ? ELM.CAN.CanFrameFormatter.convertSTPXResponse(responses) : responses;

            FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> IInterfaceConfiguration.SetHeaders(Toggle toggle) =>
                ELM.Commands.isCommandOkToggle(this.cf, "ath", toggle);

            /// <summary>Microseconds (the logger's 6000000 is 6 s): the ST kind takes milliseconds, a plain ELM 4 ms steps up to FF.</summary>
            FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> IInterfaceConfiguration.SetInterfaceRequestTimeout(int timeout) =>
                this.isCyreza ? ELM.CYREZA.Commands.SetCommandTimeOut(this.cf, timeout / 1000) : ELM.Commands.isCommandOk(this.cf, "atst" + Math.Min(timeout / 4000, 0xFF).ToString("X2"));

            /// <summary>A direct target is its request id as the header; Broadcast is the functional id 7DF.</summary>
            FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> IInterfaceConfiguration.SetTargetId(CANTarget target) =>
                ELM.Commands.setIdCommand(this.cf, ELM.CAN.CANID.Make11bitID(target is CANTarget.Direct direct ? (int)direct.item : 0x7DF), "atsh");
        }
    }

    /// <summary>
    /// The adapter side of a CAN bus over a DevInterface: commands are written and read to the
    /// prompt within timeout milliseconds (or with no limit), and an abort interrupts the adapter.
    /// </summary>
    [Serializable]
    public class DevBusInterface : IBaseInterface, ICANBusConfiguration
    {
        internal DevInterface dev;
        internal int timeout;

        public DevBusInterface(DevInterface dev, int timeout)
        {
            this.dev = dev;
            this.timeout = timeout;
        }

        FSharpAsync<FSharpResult<FSharpList<string>, Exception>> IBaseInterface.WriteCommandAbortable(FSharpFunc<string, bool> predicate, FSharpFunc<Unit, Unit> abort, string command) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new CommandHelpers.TimedCommand(this.dev, this.timeout, predicate, abort, command));

        FSharpAsync<FSharpResult<FSharpList<string>, Exception>> IBaseInterface.WriteCommandAbortableNoTimeout(FSharpFunc<string, bool> predicate, FSharpFunc<Unit, Unit> abort, string command) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new CommandHelpers.TimedCommand(this.dev, -1, predicate, abort, command));

        FSharpAsync<FSharpResult<Unit, Exception>> IBaseInterface.AbortCommand() =>
            IO.abortReadToReady(this.dev.readChar, new CommandHelpers.WriteInterrupt(this.dev));

        IBaseInterface ICANBusConfiguration.BaseInterface => this;

        /// <summary>
        /// Writes the interrupt at once, on the reading thread, so that it reaches the adapter while
        /// it still answers; the running read then sees STOPPED and the prompt.
        /// </summary>
        void ICANBusConfiguration.AbortBusCommand() =>
            FSharpAsync.RunSynchronously(new CommandHelpers.WriteInterrupt(this.dev).Invoke(CancellationToken.None), null, null);
    }
}
