/*
 * Builds a UDS logging engine on a CAN bus interface and turns logged bus responses into byte
 * frames for a reporter the caller supplies. makeEngine first creates the bus dependencies, sets
 * the interface request timeout and sends each configuration request in order, mapping any failure
 * to ConfigFailure. Every command then goes through one send function whose response handler reads
 * the shared isLogging flag: while it is false, responses get the standard single-response test;
 * while it is true, they go to ReportResponseFrame. The returned engine's Start sends the select
 * request, raises isLogging, turns headers on and fires the log start request in the background;
 * Conclude clears both flags, waits, turns headers off and sends the end request.
 */
using System;
using FSharp.Extensions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PELVALIN.Communications;
using PELVALIN.Communications.CYREZA;

namespace ValleRel
{
    public static partial class UDSLogger
    {
        /// <summary>
        /// Handles one response string while logging is on. The isReportingFrame flag makes the
        /// first call after it is cleared only arm reporting, so that response is dropped; each
        /// later call decodes and reports a frame. Both branches return false.
        /// </summary>
        internal static bool ReportResponseFrame<TCommand>(
            FSharpFunc<UDSLoggerFrame, Unit> frameReporter,
            FSharpRef<bool> isReportingFrame,
            TCommand command,
            string responses)
        {
            if (isReportingFrame.Value == true)
            {
                // Get rid of the frame's header: its CAN id, 3 hex digits for an 11-bit id, which
                // no byte decoding takes
                const int numberOfLeadingBytesToIgnore = 1;

                // The header token is skipped before decoding; every other space-separated token is
                // decoded on its own. A token with an odd number of characters or a non-hex
                // character makes Convert.FromHexString throw, and nothing here catches that.
                byte[][] responseBytes = System.Array.ConvertAll(ArrayModule.Skip(numberOfLeadingBytesToIgnore, responses.Split(' ')), Convert.FromHexString);

                // Joins the per-token byte arrays in order into one list; for example "123 01AB
                // 02" skips "123" and yields 0x01, 0xAB, 0x02. An empty string splits into one
                // token, which the skip removes, so an empty frame is reported.
                FSharpList<byte> frame =
                    ListModule.OfArray(
                        ArrayModule.Concat<byte>(responseBytes));

                frameReporter.Invoke(new UDSLoggerFrame(frame));
            }
            else
            {
                // Arming only: the response handled here is not reported. concludeLogger resets
                // this flag, so after each Conclude the next session drops its first response
                // again.
                isReportingFrame.Value = true;
            }

            return false;
        }

        /// <summary>
        /// The async result is Ok with an engine only after dependency creation, the timeout
        /// setting and all configuration requests succeed; each of those failures becomes
        /// ConfigFailure. frameReporter receives frames while logging, and reportLoggingFailure is
        /// invoked when the background log start request fails.
        /// </summary>
        public static FSharpAsync<FSharpResult<IUDSLoggerEngine, UDSLoggerResult>> makeEngine<TConfig, TRequest>(
            ICANBusConfiguration busConfiguration,
            UDSLoggerConfigRequests<TConfig> loggerConfigRequests,
            UDSStartStopRequests<TRequest> startStopRequests,
            FSharpFunc<UDSLoggerFrame, Unit> frameReporter,
            FSharpFunc<Unit, Unit> reportLoggingFailure)
        {
            FSharpList<ICANRequest<TConfig>> configRequests = loggerConfigRequests.item;

            // Runs once per successful dependency creation; the two flags below are created here,
            // so they are shared by this engine's start, conclude and response handler and by
            // nothing else.
            FSharpAsync<FSharpResult<IUDSLoggerEngine, UDSLoggerResult>> makeLoggerEngine(ICANBusDependencies dependencies)
            {
                FSharpAsyncBuilder asyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;

                IInterfaceConfiguration interfaceConfiguration = dependencies.InterfaceConfiguration;
                ICANBusConfiguration canBusConfiguration = dependencies.CANBusConfiguration;

                FSharpRef<bool> isLogging = new FSharpRef<bool>(false);
                FSharpRef<bool> isReportingFrame = new FSharpRef<bool>(false);

                // isLogging is read on every response, so flipping it in startLogger or
                // concludeLogger switches how responses are treated without rebuilding
                // sendBusCommand.
                FSharpFunc<string, FSharpFunc<string, bool>> responseHandler =
                    FuncConvert.FromFunc<string, string, bool>((command, responses) =>
                        isLogging.Value
                            ? ReportResponseFrame(frameReporter, isReportingFrame, command, responses)
                            : CANBusInterfaceInternal.testStandardSingleResponse(command, responses));

                FSharpFunc<string, FSharpAsync<BusCommandResult>> sendBusCommand =
                    FuncConvert.FromFunc<string, FSharpAsync<BusCommandResult>>(command =>
                    {
                        // Read on each command send rather than once when the engine is built.
                        IBaseInterface baseInterface = canBusConfiguration.BaseInterface;

                        var sendCommand =
                            FuncConvert.FromFunc<string, FSharpAsync<FSharpResult<Unit, Exception>>>(
                                interfaceConfiguration.WriteCommandPrefix);

                        var writeCommandAbortable =
                            FuncConvert.FromFunc<FSharpFunc<string, bool>, FSharpFunc<Unit, Unit>, string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>>(
                                baseInterface.WriteCommandAbortableNoTimeout);

                        var commandAbortFn =
                            FuncConvert.FromAction(() => canBusConfiguration.AbortBusCommand());

                        var abortCommand =
                            FuncConvert.FromFunc<Unit, FSharpAsync<FSharpResult<Unit, Exception>>>(unit =>
                                baseInterface.AbortCommand());

                        var responseFilter =
                            FuncConvert.FromFunc<FSharpList<string>, FSharpList<string>>(
                                interfaceConfiguration.ResponseParser);

                        // These two values go unchanged to sendBusCommandRetry for every command
                        // this engine sends: configuration, select, start and end requests alike.
                        const double timeout = 8000.0;

                        const int maxRetries = 2;

                        return CANBusInterfaceInternal.sendBusCommandRetry<FSharpResult<Unit, Exception>, FSharpFunc<Unit, Unit>, FSharpResult<Unit, Exception>>(
                            sendCommand,
                            writeCommandAbortable,
                            commandAbortFn,
                            abortCommand,
                            responseFilter,
                            responseHandler,
                            timeout,
                            command,
                            maxRetries);
                    });

                // Only the error case has an effect; an Ok response is ignored. The callback
                // receives F# unit, which is null in C#.
                var reportLoggingFailureOnFailure =
                    FuncConvert.FromFunc<FSharpResult<ICANResponse<FSharpOption<TRequest>>, ICANResponse<FSharpOption<object>>>, FSharpAsync<Unit>>(result =>
                    {
                        if (result.IsError)
                        {
                            reportLoggingFailure.Invoke(null);
                        }

                        return asyncBuilder.Zero();
                    });

                // A local function, so each call builds a new send of LogStartRequest; its failure
                // goes to reportLoggingFailure, not to the result of Start.
                FSharpAsync<Unit> sendLogStartRequest() =>
                    asyncBuilder.Bind(
                        CANBusInterfaceInternal.sendBusCommandResult<TRequest, object>(startStopRequests.LogStartRequest, sendBusCommand, true),
                        reportLoggingFailureOnFailure);

                // Order: LogSelectRequest, then isLogging, then headers on, then the background
                // log start. A failed select or header step yields ConfigFailure and skips the
                // steps after it; when the select fails, isLogging stays false.
                var startLogger =
                    FuncConvert.FromFunc<Unit, FSharpAsync<FSharpResult<Unit, UDSLoggerResult>>>(unit =>
                        AsyncResult.bind(
                            FuncConvert.FromFunc<ICANResponse<FSharpOption<TRequest>>, FSharpAsync<FSharpResult<Unit, UDSLoggerResult>>>(selectResponse =>
                            {
                                // From here on, responses to commands sent through sendBusCommand,
                                // including LogStartRequest, go through ReportResponseFrame.
                                isLogging.Value = true;

                                return AsyncResult.bind(
                                    FuncConvert.FromFunc<ELMStatus, FSharpAsync<FSharpResult<Unit, UDSLoggerResult>>>(headerStatus =>
                                    {
                                        // Fire-and-forget with the default cancellation token
                                        // (null is an empty option); Start returns Ok just below
                                        // without waiting for the start request to finish.
                                        FSharpAsync.Start(
                                            asyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(startUnit => sendLogStartRequest())),
                                            null);

                                        return AsyncResult.rtn<Unit, UDSLoggerResult>(null);
                                    }),
                                    AsyncResult.mapError(
                                        FuncConvert.FromFunc<ELMStatus, UDSLoggerResult>(status => UDSLoggerResult.ConfigFailure),
                                        dependencies.InterfaceConfiguration.SetHeaders(Toggle.On)));
                            }),
                            AsyncResult.mapError(
                                FuncConvert.FromFunc<ICANResponse<FSharpOption<object>>, UDSLoggerResult>(error => UDSLoggerResult.ConfigFailure),
                                CANBusInterfaceInternal.sendBusCommandResult<TRequest, object>(startStopRequests.LogSelectRequest, sendBusCommand, true))));

                // Wrapped in Delay so the flag resets and the pause happen on each run of Conclude
                // rather than once when this value is built.
                FSharpAsync<Unit> concludeLogger =
                    asyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(unit =>
                    {
                        // Cleared before the pause, so responses arriving during the two-second
                        // sleep (Sleep takes milliseconds) go back to the standard single-response
                        // test, and the next Start again drops its first response.
                        isReportingFrame.Value = false;
                        isLogging.Value = false;

                        // The header and end-request results are both discarded, so Conclude
                        // finishes with unit whatever they return.
                        return asyncBuilder.Bind(
                            FSharpAsync.Sleep(2000),
                            FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(afterSleep =>
                                asyncBuilder.Bind(
                                    dependencies.InterfaceConfiguration.SetHeaders(Toggle.Off),
                                    FuncConvert.FromFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<Unit>>(headersResult =>
                                        asyncBuilder.Bind(
                                            CANBusInterfaceInternal.sendBusCommandResult<TRequest, object>(startStopRequests.LogEndRequest, sendBusCommand, true),
                                            FuncConvert.FromFunc<FSharpResult<ICANResponse<FSharpOption<TRequest>>, ICANResponse<FSharpOption<object>>>, FSharpAsync<Unit>>(endResult =>
                                                asyncBuilder.Return<Unit>(null)))))));
                    }));

                // Folder for the configuration list: each step binds on the accumulated result, so
                // a request is sent only after every earlier one succeeded. With requests A, B, C,
                // if B fails, C is never sent and the whole result is ConfigFailure; the content
                // of successful responses is discarded.
                var sendConfigRequest =
                    FuncConvert.FromFunc<FSharpAsync<FSharpResult<Unit, UDSLoggerResult>>, ICANRequest<TConfig>, FSharpAsync<FSharpResult<Unit, UDSLoggerResult>>>((acc, elem) =>
                        AsyncResult.bind(
                            FuncConvert.FromFunc<Unit, FSharpAsync<FSharpResult<Unit, UDSLoggerResult>>>(previous =>
                                AsyncResult.mapError(
                                    FuncConvert.FromFunc<ICANResponse<FSharpOption<object>>, UDSLoggerResult>(error => UDSLoggerResult.ConfigFailure),
                                    AsyncResult.bind(
                                        FuncConvert.FromFunc<ICANResponse<FSharpOption<TConfig>>, FSharpAsync<FSharpResult<Unit, ICANResponse<FSharpOption<object>>>>>(response =>
                                            AsyncResult.rtn<Unit, ICANResponse<FSharpOption<object>>>(null)),
                                        CANBusInterfaceInternal.sendBusCommandResult<TConfig, object>(elem, sendBusCommand, false)))),
                            acc));

                // The interface request timeout is set before any configuration request; with an
                // empty configRequests list the fold yields its Ok seed, so the engine is built
                // after the timeout step alone.
                return AsyncResult.bind(
                    FuncConvert.FromFunc<ELMStatus, FSharpAsync<FSharpResult<IUDSLoggerEngine, UDSLoggerResult>>>(timeoutStatus =>
                        AsyncResult.bind(
                            FuncConvert.FromFunc<Unit, FSharpAsync<FSharpResult<IUDSLoggerEngine, UDSLoggerResult>>>(configured =>
                                AsyncResult.rtn<IUDSLoggerEngine, UDSLoggerResult>(new LoggerEngine(startLogger, concludeLogger))),
                            ListModule.Fold(
                                sendConfigRequest,
                                AsyncResult.rtn<Unit, UDSLoggerResult>(null),
                                configRequests))),
                    AsyncResult.mapError(
                        FuncConvert.FromFunc<ELMStatus, UDSLoggerResult>(status => UDSLoggerResult.ConfigFailure),
                        dependencies.InterfaceConfiguration.SetInterfaceRequestTimeout(6000000)));
            }

            // An Exception from creating the dependencies becomes ConfigFailure, and
            // makeLoggerEngine runs only on success.
            return AsyncResult.bind(
                FuncConvert.FromFunc<ICANBusDependencies, FSharpAsync<FSharpResult<IUDSLoggerEngine, UDSLoggerResult>>>(makeLoggerEngine),
                AsyncResult.mapError(
                    FuncConvert.FromFunc<Exception, UDSLoggerResult>(error => UDSLoggerResult.ConfigFailure),
                    CANBusInterfaceInternal.makeCANBusInterfaceDependencies(busConfiguration)));
        }

        internal sealed partial class LoggerEngine : IUDSLoggerEngine
        {
            /// <summary>
            /// Set once by the constructor; the interface members below return these fields
            /// unchanged.
            /// </summary>
            public FSharpFunc<Unit, FSharpAsync<FSharpResult<Unit, UDSLoggerResult>>> startLogger;
            public FSharpAsync<Unit> concludeLogger;

            internal LoggerEngine(FSharpFunc<Unit, FSharpAsync<FSharpResult<Unit, UDSLoggerResult>>> startLogger, FSharpAsync<Unit> concludeLogger)
            {
                this.startLogger = startLogger;
                this.concludeLogger = concludeLogger;
            }

            /// <summary>
            /// Each call of this function builds a new start sequence, so Start can be invoked
            /// again after Conclude.
            /// </summary>
            FSharpFunc<Unit, FSharpAsync<FSharpResult<Unit, UDSLoggerResult>>> IUDSLoggerEngine.Start => startLogger;

            FSharpAsync<Unit> IUDSLoggerEngine.Conclude => concludeLogger;
        }
    }
}
