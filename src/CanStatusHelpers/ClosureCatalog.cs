/*
 * Function objects that let CANBusInterface plug its adapter and configuration into the F# async
 * and retry helpers, and the async steps behind its target handling. Sending a request first sets
 * the adapter's header to the request's target, skipping the write when the cached targetID
 * already matches. It then hands the request and a bus-command sender to the settings issuer. A
 * broadcast sets the header to Broadcast, sends the command, and writes the cached target back to
 * the adapter afterwards. A step whose target write fails ends with an error or GeneralFailure and
 * sends nothing more, and targetID changes only after the adapter accepted a new header.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using PELVALIN.Communications;
using PELVALIN.Communications.CYREZA;
using ValleRel;

namespace CanStatusHelpers
{
  /// <summary>
  /// Groups the function objects. Each keeps what it needs in public fields set by its constructor,
  /// and those with no fields are shared through a static Instance.
  /// </summary>
  internal static class ClosureCatalog
  {
    /// <summary>
    /// Turns ready dependencies into a CANBusInterface wrapped as Ok. The constructor only reads
    /// the two configurations from dependencies, so this step adds no error of its own.
    /// </summary>
    [Serializable]
    internal sealed class CreateCanBusInterface : FSharpFunc<ICANBusDependencies, FSharpAsync<FSharpResult<CANBusInterface, Exception>>>
    {
      [DebuggerNonUserCode]
      internal CreateCanBusInterface()
      {
      }
      public override FSharpAsync<FSharpResult<CANBusInterface, Exception>> Invoke(ICANBusDependencies dependencies)
      {
        return FSharp.Extensions.AsyncResult.rtn<CANBusInterface, Exception>(new CANBusInterface(dependencies));
      }
      /// <summary>
      /// One shared instance, since Invoke keeps no state between calls.
      /// </summary>
      internal static readonly CanStatusHelpers.ClosureCatalog.CreateCanBusInterface Instance = new CanStatusHelpers.ClosureCatalog.CreateCanBusInterface();
    }
    /// <summary>
    /// Each try of sendBusCommandRetry starts with this. sendBusCommand passes a timeout of 8000 ms
    /// and 2 retries, so one command can write its prefix up to three times; on a plain ELM it
    /// completes with Ok and writes nothing.
    /// </summary>
    [Serializable]
    internal sealed class WriteCommandPrefixFunc : FSharpFunc<string, FSharpAsync<FSharpResult<Unit, Exception>>>
    {
      [DebuggerNonUserCode]
      internal WriteCommandPrefixFunc(IInterfaceConfiguration interfaceConfiguration)
      {
        this.interfaceConfiguration = interfaceConfiguration;
      }
      public override FSharpAsync<FSharpResult<Unit, Exception>> Invoke(string command)
      {
        return this.interfaceConfiguration.WriteCommandPrefix(command);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IInterfaceConfiguration interfaceConfiguration;
    }
    /// <summary>
    /// The three-argument form lets sendBusCommandRetry pass the line handler, the abort function
    /// and the command in one InvokeFast call. The handler it receives restarts the idle timer on
    /// every line before asking testStandardSingleResponse whether that line answers the command.
    /// </summary>
    [Serializable]
    internal sealed class WriteAbortableCommandFunc : OptimizedClosures.FSharpFunc<FSharpFunc<string, bool>, FSharpFunc<Unit, Unit>, string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>>
    {
      [DebuggerNonUserCode]
      internal WriteAbortableCommandFunc(IBaseInterface baseInterface)
      {
        this.baseInterface = baseInterface;
      }
      /// <summary>
      /// Returns whatever the base interface returns. sendBusCommandRetry treats a non-Ok result, a
      /// faulted task or an expired idle timer the same way: as a failed try that is aborted and
      /// retried.
      /// </summary>
      public override FSharpAsync<FSharpResult<FSharpList<string>, Exception>> Invoke(FSharpFunc<string, bool> predicate, FSharpFunc<Unit, Unit> abort, string command)
      {
        return this.baseInterface.WriteCommandAbortable(predicate, abort, command);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IBaseInterface baseInterface;
    }
    /// <summary>
    /// The abort function given to the abortable write. It calls AbortBusCommand, which on
    /// DevBusInterface writes the interrupt synchronously rather than returning an async to await.
    /// </summary>
    [Serializable]
    internal sealed class AbortBusCommandFunc : FSharpFunc<Unit, Unit>
    {
      [DebuggerNonUserCode]
      internal AbortBusCommandFunc(ICANBusConfiguration canBusConfiguration)
      {
        this.canBusConfiguration = canBusConfiguration;
      }
      public override Unit Invoke(Unit unitVar)
      {
        this.canBusConfiguration.AbortBusCommand();
        // null is the value F# uses for unit.
        return null;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ICANBusConfiguration canBusConfiguration;
    }
    /// <summary>
    /// Used after a try fails or times out. sendBusCommandRetry awaits it before returning
    /// RS_Retry, so the next try never starts before the interrupt has completed.
    /// </summary>
    [Serializable]
    internal sealed class AbortCommandFunc : FSharpFunc<Unit, FSharpAsync<FSharpResult<Unit, Exception>>>
    {
      [DebuggerNonUserCode]
      internal AbortCommandFunc(IBaseInterface baseInterface)
      {
        this.baseInterface = baseInterface;
      }
      public override FSharpAsync<FSharpResult<Unit, Exception>> Invoke(Unit unitVar)
      {
        return this.baseInterface.AbortCommand();
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IBaseInterface baseInterface;
    }
    /// <summary>
    /// Applied once, to the lines of the try that completed; lines from failed tries are dropped.
    /// On a plain ELM it returns the list unchanged.
    /// </summary>
    [Serializable]
    internal sealed class ResponseParserFunc : FSharpFunc<FSharpList<string>, FSharpList<string>>
    {
      [DebuggerNonUserCode]
      internal ResponseParserFunc(IInterfaceConfiguration interfaceConfiguration)
      {
        this.interfaceConfiguration = interfaceConfiguration;
      }
      public override FSharpList<string> Invoke(FSharpList<string> responses)
      {
        return this.interfaceConfiguration.ResponseParser(responses);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IInterfaceConfiguration interfaceConfiguration;
    }
    /// <summary>
    /// The curried responseHandler: sendBusCommandRetry applies the command first and each received
    /// line second.
    /// </summary>
    [Serializable]
    internal sealed class TestStandardSingleResponseFunc : OptimizedClosures.FSharpFunc<string, string, bool>
    {
      [DebuggerNonUserCode]
      internal TestStandardSingleResponseFunc()
      {
      }
      /// <summary>
      /// Example: with command "22 F1 90", the line "62 F1 90 41" gives true (all hex, more than
      /// one token, not the echo), while the echoed "22 F1 90" gives false.
      /// </summary>
      public override bool Invoke(string command, string responses)
      {
        return CANBusInterfaceInternal.testStandardSingleResponse(command, responses);
      }
      /// <summary>
      /// One shared instance, since Invoke keeps no state.
      /// </summary>
      internal static readonly CanStatusHelpers.ClosureCatalog.TestStandardSingleResponseFunc Instance = new CanStatusHelpers.ClosureCatalog.TestStandardSingleResponseFunc();
    }
    /// <summary>
    /// Completes an async with a fixed Ok result; ApplyTargetIdResult uses it once the adapter
    /// accepted the header.
    /// </summary>
    [Serializable]
    internal sealed class ReturnUnitOkResult : FSharpFunc<AsyncActivation<FSharpResult<Unit, Unit>>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal ReturnUnitOkResult(FSharpResult<Unit, Unit> value)
      {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<Unit, Unit>> ctxt)
      {
        return AsyncActivation<FSharpResult<Unit, Unit>>.Success(ctxt, this.value);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpResult<Unit, Unit> value;
    }
    /// <summary>
    /// Completes with the fixed Error result when the adapter rejected the header; apart from its
    /// name it matches ReturnUnitOkResult.
    /// </summary>
    [Serializable]
    internal sealed class ReturnUnitErrorResult : FSharpFunc<AsyncActivation<FSharpResult<Unit, Unit>>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal ReturnUnitErrorResult(FSharpResult<Unit, Unit> value)
      {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<Unit, Unit>> ctxt)
      {
        return AsyncActivation<FSharpResult<Unit, Unit>>.Success(ctxt, this.value);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpResult<Unit, Unit> value;
    }
    /// <summary>
    /// Second half of a changed-target write: it decides from the adapter's reply whether targetID
    /// may be updated.
    /// </summary>
    [Serializable]
    internal sealed class ApplyTargetIdResult : FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<FSharpResult<Unit, Unit>>>
    {
      internal ApplyTargetIdResult(CANBusInterface @this, CANTarget target)
      {
        this.@this = @this;
        this.target = target;
      }
      /// <summary>
      /// The ELMStatus carried in either case is dropped; callers of setTargetId only see Ok () or
      /// Error ().
      /// </summary>
      public override FSharpAsync<FSharpResult<Unit, Unit>> Invoke(FSharpResult<ELMStatus, ELMStatus> setIdResult)
      {
        // On failure targetID keeps the old target, so the next setTargetId for this target tries
        // the write again rather than assuming it is in place.
        if (setIdResult.IsError)
        {
          FSharpResult<Unit, Unit> value = FSharpResult<Unit, Unit>.NewError(null);
          return AsyncPrimitives.MakeAsync<FSharpResult<Unit, Unit>>(new ReturnUnitErrorResult(value));
        }
        else
        {
          // The cache is written only here, after the adapter confirmed the header. Writing it
          // earlier would let a failed write leave targetID naming a header the adapter does not
          // have.
          CANTarget canTarget = this.target;
          this.@this.targetID = canTarget;
          FSharpResult<Unit, Unit> value2 = FSharpResult<Unit, Unit>.NewOk(null);
          return AsyncPrimitives.MakeAsync<FSharpResult<Unit, Unit>>(new ReturnUnitOkResult(value2));
        }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CANBusInterface @this;
      public CANTarget target;
    }
    /// <summary>
    /// Runs computation and passes its result to binder, the pattern every Bind class here follows;
    /// nothing runs until the async is started.
    /// </summary>
    [Serializable]
    internal sealed class BindSetTargetId : FSharpFunc<AsyncActivation<FSharpResult<Unit, Unit>>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal BindSetTargetId(FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation, FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<FSharpResult<Unit, Unit>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }
      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<Unit, Unit>> ctxt)
      {
        return AsyncPrimitives.Bind<FSharpResult<Unit, Unit>, FSharpResult<ELMStatus, ELMStatus>>(ctxt, this.computation, this.binder);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<FSharpResult<Unit, Unit>>> binder;
    }
    /// <summary>
    /// The Ok result for an unchanged target, returned without any adapter traffic.
    /// </summary>
    [Serializable]
    internal sealed class ReturnUnitOkValue : FSharpFunc<AsyncActivation<FSharpResult<Unit, Unit>>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal ReturnUnitOkValue(FSharpResult<Unit, Unit> value)
      {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<Unit, Unit>> ctxt)
      {
        return AsyncActivation<FSharpResult<Unit, Unit>>.Success(ctxt, this.value);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpResult<Unit, Unit> value;
    }
    /// <summary>
    /// Body of setTargetId. Because setTargetId wraps it in Delay, targetID is read when the async
    /// runs, not when setTargetId is called.
    /// </summary>
    [Serializable]
    internal sealed class SetTargetIdIfChanged : FSharpFunc<Unit, FSharpAsync<FSharpResult<Unit, Unit>>>
    {
      internal SetTargetIdIfChanged(CANBusInterface @this, CANTarget target)
      {
        this.@this = @this;
        this.target = target;
      }
      public override FSharpAsync<FSharpResult<Unit, Unit>> Invoke(Unit unitVar)
      {
        CANTarget canTarget = this.@this.targetID;
        FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation;
        FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<FSharpResult<Unit, Unit>>> binder;
        // Structural comparison: two Direct targets with the same id are equal and send nothing,
        // while a different id or a different case writes the new header.
        if (!target.Equals((object)canTarget, LanguagePrimitives.GenericEqualityComparer))
        {
          // Calls the configuration's SetTargetId directly; the write itself never looks at the
          // cache, only this comparison does.
          computation = this.@this.interfaceConfiguration.SetTargetId(target);
          binder = new ApplyTargetIdResult(this.@this, target);
          return AsyncPrimitives.MakeAsync<FSharpResult<Unit, Unit>>(new BindSetTargetId(computation, binder));
        }
        FSharpResult<Unit, Unit> value = FSharpResult<Unit, Unit>.NewOk(null);
        return AsyncPrimitives.MakeAsync<FSharpResult<Unit, Unit>>(new ReturnUnitOkValue(value));
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CANBusInterface @this;
      public CANTarget target;
    }
    /// <summary>
    /// Completes with the bus command's own result, used once the cached target was restored after
    /// it.
    /// </summary>
    [Serializable]
    internal sealed class ReturnBusCommandResult : FSharpFunc<AsyncActivation<BusCommandResult>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal ReturnBusCommandResult(BusCommandResult busCmdResult)
      {
        this.busCmdResult = busCmdResult;
      }
      public override AsyncReturn Invoke(AsyncActivation<BusCommandResult> ctxt)
      {
        return AsyncActivation<BusCommandResult>.Success(ctxt, this.busCmdResult);
      }
      public BusCommandResult busCmdResult;
    }
    /// <summary>
    /// Completes with GeneralFailure when writing the cached target back failed.
    /// </summary>
    [Serializable]
    internal sealed class ReturnBusCommandOutcome : FSharpFunc<AsyncActivation<BusCommandResult>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal ReturnBusCommandOutcome(BusCommandResult value)
      {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<BusCommandResult> ctxt)
      {
        return AsyncActivation<BusCommandResult>.Success(ctxt, this.value);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public BusCommandResult value;
    }
    /// <summary>
    /// Last step of a broadcast; it receives the result of writing the cached header back.
    /// </summary>
    [Serializable]
    internal sealed class ResolveBusCommandResult : FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<BusCommandResult>>
    {
      [DebuggerNonUserCode]
      internal ResolveBusCommandResult(BusCommandResult busCmdResult)
      {
        this.busCmdResult = busCmdResult;
      }
      public override FSharpAsync<BusCommandResult> Invoke(FSharpResult<ELMStatus, ELMStatus> setIdResult)
      {
        // A failed restore turns even a command that got replies into GeneralFailure, so a
        // broadcast reports replies only when the adapter is back on its cached target.
        if (setIdResult.IsError)
        {
          BusCommandResult value = BusCommandResult.GeneralFailure;
          return AsyncPrimitives.MakeAsync<BusCommandResult>(new ReturnBusCommandOutcome(value));
        }
        else
        {
          // Otherwise the command's result passes through unchanged, whether Response or
          // GeneralFailure.
          return AsyncPrimitives.MakeAsync<BusCommandResult>(new ReturnBusCommandResult(this.busCmdResult));
        }
      }
      public BusCommandResult busCmdResult;
    }
    [Serializable]
    internal sealed class BindBusCommandResult : FSharpFunc<AsyncActivation<BusCommandResult>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal BindBusCommandResult(FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation, FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<BusCommandResult>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }
      public override AsyncReturn Invoke(AsyncActivation<BusCommandResult> ctxt)
      {
        return AsyncPrimitives.Bind<BusCommandResult, FSharpResult<ELMStatus, ELMStatus>>(ctxt, this.computation, this.binder);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<BusCommandResult>> binder;
    }
    /// <summary>
    /// After the broadcast command, writes the cached targetID back to the adapter whatever the
    /// command's outcome.
    /// </summary>
    [Serializable]
    internal sealed class RestoreTargetIdThenContinue : FSharpFunc<BusCommandResult, FSharpAsync<BusCommandResult>>
    {
      internal RestoreTargetIdThenContinue(CANBusInterface @this)
      {
        this.@this = @this;
      }
      public override FSharpAsync<BusCommandResult> Invoke(BusCommandResult busCmdResult)
      {
        // targetID is read now, after the command; the broadcast never changed it, so this writes
        // back the header setTargetId last confirmed. It bypasses setTargetId's comparison and
        // always writes. Without it the adapter would stay on Broadcast while the cache still
        // named the direct target, and the next setTargetId would skip its write.
        FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation = this.@this.interfaceConfiguration.SetTargetId(this.@this.targetID);
        FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<BusCommandResult>> binder = new ResolveBusCommandResult(busCmdResult);
        return AsyncPrimitives.MakeAsync<BusCommandResult>(new BindBusCommandResult(computation, binder));
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CANBusInterface @this;
    }
    [Serializable]
    internal sealed class BindBusCommandContinuation : FSharpFunc<AsyncActivation<BusCommandResult>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal BindBusCommandContinuation(FSharpAsync<BusCommandResult> computation, FSharpFunc<BusCommandResult, FSharpAsync<BusCommandResult>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }
      public override AsyncReturn Invoke(AsyncActivation<BusCommandResult> ctxt)
      {
        return AsyncPrimitives.Bind<BusCommandResult, BusCommandResult>(ctxt, this.computation, this.binder);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<BusCommandResult> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<BusCommandResult, FSharpAsync<BusCommandResult>> binder;
    }
    /// <summary>
    /// GeneralFailure for a broadcast whose Broadcast header write failed.
    /// </summary>
    [Serializable]
    internal sealed class ReturnBusCommandOutcomeAlt : FSharpFunc<AsyncActivation<BusCommandResult>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal ReturnBusCommandOutcomeAlt(BusCommandResult value)
      {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<BusCommandResult> ctxt)
      {
        return AsyncActivation<BusCommandResult>.Success(ctxt, this.value);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public BusCommandResult value;
    }
    /// <summary>
    /// Middle step of a broadcast, run on the result of setting the Broadcast header.
    /// </summary>
    [Serializable]
    internal sealed class SendCommandAfterTargetSet : FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<BusCommandResult>>
    {
      internal SendCommandAfterTargetSet(CANBusInterface @this, string command)
      {
        this.@this = @this;
        this.command = command;
      }
      public override FSharpAsync<BusCommandResult> Invoke(FSharpResult<ELMStatus, ELMStatus> setIdResult)
      {
        // Only after the adapter accepted the Broadcast header is the command sent, with
        // sendBusCommand's full retry, followed by the restore.
        if (!setIdResult.IsError)
        {
          FSharpAsync<BusCommandResult> computation = this.@this.sendBusCommand(this.command);
          FSharpFunc<BusCommandResult, FSharpAsync<BusCommandResult>> binder = new RestoreTargetIdThenContinue(this.@this);
          return AsyncPrimitives.MakeAsync<BusCommandResult>(new BindBusCommandContinuation(computation, binder));
        }
        // The header write failed, so neither the command nor the restore is sent.
        BusCommandResult value = BusCommandResult.GeneralFailure;
        return AsyncPrimitives.MakeAsync<BusCommandResult>(new ReturnBusCommandOutcomeAlt(value));
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CANBusInterface @this;
      public string command;
    }
    [Serializable]
    internal sealed class BindSendCommandResult : FSharpFunc<AsyncActivation<BusCommandResult>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal BindSendCommandResult(FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation, FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<BusCommandResult>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }
      public override AsyncReturn Invoke(AsyncActivation<BusCommandResult> ctxt)
      {
        return AsyncPrimitives.Bind<BusCommandResult, FSharpResult<ELMStatus, ELMStatus>>(ctxt, this.computation, this.binder);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<BusCommandResult>> binder;
    }
    /// <summary>
    /// Body of broadcastBusCommand: the header goes to Broadcast, then SendCommandAfterTargetSet
    /// takes over.
    /// </summary>
    [Serializable]
    internal sealed class BroadcastCommand : FSharpFunc<Unit, FSharpAsync<BusCommandResult>>
    {
      internal BroadcastCommand(CANBusInterface @this, string command)
      {
        this.@this = @this;
        this.command = command;
      }
      public override FSharpAsync<BusCommandResult> Invoke(Unit unitVar)
      {
        // Sets the header directly rather than through setTargetId, so targetID keeps naming the
        // direct target that the restore step writes back.
        FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation = this.@this.interfaceConfiguration.SetTargetId(PELVALIN.Communications.CANTarget.Broadcast);
        FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<BusCommandResult>> binder = new SendCommandAfterTargetSet(this.@this, this.command);
        return AsyncPrimitives.MakeAsync<BusCommandResult>(new BindSendCommandResult(computation, binder));
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CANBusInterface @this;
      public string command;
    }
    /// <summary>
    /// Wraps broadcastBusCommand as an F# string function, the same shape as SendBusCommandFunc.
    /// </summary>
    [Serializable]
    internal sealed class BroadcastBusCommandFunc : FSharpFunc<string, FSharpAsync<BusCommandResult>>
    {
      [DebuggerNonUserCode]
      internal BroadcastBusCommandFunc(CANBusInterface @this)
      {
        this.@this = @this;
      }
      public override FSharpAsync<BusCommandResult> Invoke(string command)
      {
        return this.@this.broadcastBusCommand(command);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CANBusInterface @this;
    }
    /// <summary>
    /// The sender handed to the issuer, so each bus command a request makes goes through
    /// sendBusCommand and its retries.
    /// </summary>
    [Serializable]
    internal sealed class SendBusCommandFunc : FSharpFunc<string, FSharpAsync<BusCommandResult>>
    {
      [DebuggerNonUserCode]
      internal SendBusCommandFunc(CANBusInterface @this)
      {
        this.@this = @this;
      }
      public override FSharpAsync<BusCommandResult> Invoke(string command)
      {
        // It sets no target; only the setTargetId that SetTargetThenIssue runs first does that.
        return this.@this.sendBusCommand(command);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CANBusInterface @this;
    }
    /// <summary>
    /// The Error answer for a request that got no reply: either its target could not be set, or
    /// sendBusCommandResult saw GeneralFailure.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class FailedCanResponse<TRequest, TResponse> : PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>
    {
      internal FailedCanResponse(PELVALIN.Communications.ICANRequest<TRequest> request)
      {
        this.request = request;
      }
      /// <summary>
      /// Builds a new CANRequest on every read, copying target, type, message and response from the
      /// original request and putting GeneralFailure in the status; the original is not changed.
      /// </summary>
      PELVALIN.Communications.CANRequest PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>.Request
      {
        get
        {
          PELVALIN.Communications.CANRequest request = this.request.Request;
          return new PELVALIN.Communications.CANRequest(request.Target, request.RequestType, request.CANMessage, request.CANResponse, PELVALIN.Communications.CANRequestStatus.GeneralFailure);
        }
      }
      FSharpOption<TResponse> PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>.Response
      {
        get
        {
          // null is None for an F# option, so a failed response carries no value.
          return null;
        }
      }
      public PELVALIN.Communications.ICANRequest<TRequest> request;
    }
    /// <summary>
    /// Completes with a fixed request outcome, here the Error for a failed target write.
    /// </summary>
    [Serializable]
    internal sealed class ReturnCanResponseResult<TResult, TResponse> : FSharpFunc<AsyncActivation<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal ReturnCanResponseResult(FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>> value)
      {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>> ctxt)
      {
        return AsyncActivation<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>.Success(ctxt, this.value);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>> value;
    }
    /// <summary>
    /// Runs on the result of setTargetId: Ok leads to issuing the request, while Error gives a
    /// failed response without sending anything.
    /// </summary>
    [Serializable]
    internal sealed class IssueCanRequestAfterSetTarget<TRequest, TResult, TResponse> : FSharpFunc<FSharpResult<Unit, Unit>, FSharpAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>>
    {
      internal IssueCanRequestAfterSetTarget(CANBusInterface @this, PELVALIN.Communications.ICANRequest<TRequest> request, FSharpFunc<PELVALIN.Communications.ICANRequest<TRequest>, FSharpFunc<FSharpFunc<string, FSharpAsync<BusCommandResult>>, FSharpAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>>> issuer)
      {
        this.@this = @this;
        this.request = request;
        this.issuer = issuer;
      }
      public override FSharpAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>> Invoke(FSharpResult<Unit, Unit> result)
      {
        if (!result.IsError)
        {
          // InvokeFast passes the request and the sender to the two-argument issuer in one call.
          return FSharpFunc<PELVALIN.Communications.ICANRequest<TRequest>, FSharpFunc<string, FSharpAsync<BusCommandResult>>>.InvokeFast(this.issuer, this.request, new SendBusCommandFunc(this.@this));
        }
        // The failure wraps the request itself, so a caller can still see which target and message
        // failed, with status GeneralFailure.
        FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>> value = FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>.NewError(new CanStatusHelpers.ClosureCatalog.FailedCanResponse<TRequest, TResponse>(this.request));
        return AsyncPrimitives.MakeAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>(new ReturnCanResponseResult<TResult, TResponse>(value));
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CANBusInterface @this;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public PELVALIN.Communications.ICANRequest<TRequest> request;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<PELVALIN.Communications.ICANRequest<TRequest>, FSharpFunc<FSharpFunc<string, FSharpAsync<BusCommandResult>>, FSharpAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>>> issuer;
    }
    /// <summary>
    /// Bind step that joins setTargetId with the issue step.
    /// </summary>
    [Serializable]
    internal sealed class BindCanRequestResult<TResult, TResponse> : FSharpFunc<AsyncActivation<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal BindCanRequestResult(FSharpAsync<FSharpResult<Unit, Unit>> computation, FSharpFunc<FSharpResult<Unit, Unit>, FSharpAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }
      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>> ctxt)
      {
        return AsyncPrimitives.Bind<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>, FSharpResult<Unit, Unit>>(ctxt, this.computation, this.binder);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<FSharpResult<Unit, Unit>> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<FSharpResult<Unit, Unit>, FSharpAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>> binder;
    }
    /// <summary>
    /// Body of sendRequest for a settings request. Target is copied from request.Request.Target
    /// when sendRequest builds this, and setTargetId skips a matching header, so consecutive
    /// requests to one controller write the header only once.
    /// </summary>
    [Serializable]
    internal sealed class SetTargetThenIssue<TRequest, TResult, TResponse> : FSharpFunc<Unit, FSharpAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>>
    {
      internal SetTargetThenIssue(CANBusInterface @this, PELVALIN.Communications.ICANRequest<TRequest> request, FSharpFunc<PELVALIN.Communications.ICANRequest<TRequest>, FSharpFunc<FSharpFunc<string, FSharpAsync<BusCommandResult>>, FSharpAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>>> issuer, PELVALIN.Communications.CANTarget target)
      {
        this.@this = @this;
        this.request = request;
        this.issuer = issuer;
        this.Target = target;
      }
      public override FSharpAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>> Invoke(Unit unitVar)
      {
        // Goes through setTargetId, not the configuration directly, so a successful write also
        // updates targetID.
        FSharpAsync<FSharpResult<Unit, Unit>> computation = this.@this.setTargetId(this.Target);
        FSharpFunc<FSharpResult<Unit, Unit>, FSharpAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>> binder = new IssueCanRequestAfterSetTarget<TRequest, TResult, TResponse>(this.@this, this.request, this.issuer);
        return AsyncPrimitives.MakeAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>(new BindCanRequestResult<TResult, TResponse>(computation, binder));
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CANBusInterface @this;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public PELVALIN.Communications.ICANRequest<TRequest> request;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<PELVALIN.Communications.ICANRequest<TRequest>, FSharpFunc<FSharpFunc<string, FSharpAsync<BusCommandResult>>, FSharpAsync<FSharpResult<TResult, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>>> issuer;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public PELVALIN.Communications.CANTarget Target;
    }
    /// <summary>
    /// The issuer for settings requests. Its Ok side carries an ICANResponse over TRequest and its
    /// Error side one over TResponse, matching sendRequest's result type.
    /// </summary>
    [Serializable]
    internal sealed class CanRequestSenderFunc<TRequest, TResponse> : OptimizedClosures.FSharpFunc<PELVALIN.Communications.ICANRequest<TRequest>, FSharpFunc<string, FSharpAsync<BusCommandResult>>, FSharpAsync<FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>>
    {
      [DebuggerNonUserCode]
      internal CanRequestSenderFunc()
      {
      }
      public override FSharpAsync<FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>> Invoke(PELVALIN.Communications.ICANRequest<TRequest> request, FSharpFunc<string, FSharpAsync<BusCommandResult>> sender)
      {
        // anyReply is false, so a reply is Ok only when a line's first token holds the positive
        // response. For message "2E F1 90 ..." that is 0x2E + 0x40 = 0x6E, so a line "6E F1 90" is
        // accepted, while "7F 2E 31" gives NegativeResponse. A GeneralFailure from the sender
        // comes back as Error with FailedCanResponse.
        return CANBusInterfaceInternal.settingsIssuer<TRequest, TResponse>(request, sender, false);
      }
      /// <summary>
      /// One instance for each TRequest and TResponse pair, as for any static field of a generic
      /// class.
      /// </summary>
      internal static readonly CanStatusHelpers.ClosureCatalog.CanRequestSenderFunc<TRequest, TResponse> Instance = new CanStatusHelpers.ClosureCatalog.CanRequestSenderFunc<TRequest, TResponse>();
    }
    /// <summary>
    /// The Error answer for a request type this interface does not send. Like FailedCanResponse it
    /// rebuilds the request on each read, here with status RequestTypeNotSupported, and has no
    /// response value.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class UnsupportedCanResponse<TRequest, TResponse> : PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>
    {
      internal UnsupportedCanResponse(PELVALIN.Communications.ICANRequest<TRequest> request)
      {
        this.request = request;
      }
      PELVALIN.Communications.CANRequest PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>.Request
      {
        get
        {
          PELVALIN.Communications.CANRequest request = this.request.Request;
          return new PELVALIN.Communications.CANRequest(request.Target, request.RequestType, request.CANMessage, request.CANResponse, PELVALIN.Communications.CANRequestStatus.RequestTypeNotSupported);
        }
      }
      FSharpOption<TResponse> PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>.Response
      {
        get
        {
          return null;
        }
      }
      public PELVALIN.Communications.ICANRequest<TRequest> request;
    }
    /// <summary>
    /// Completes with the fixed unsupported-request Error.
    /// </summary>
    [Serializable]
    internal sealed class ReturnCanResponseOutcome<TRequest, TResponse> : FSharpFunc<AsyncActivation<FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal ReturnCanResponseOutcome(FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>> value)
      {
        this.value = value;
      }
      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>> ctxt)
      {
        return AsyncActivation<FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>.Success(ctxt, this.value);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>> value;
    }
    /// <summary>
    /// Body of sendRequest for a request that is not a settings request: it answers at once,
    /// setting no target and sending nothing, so targetID and the adapter are untouched.
    /// </summary>
    [Serializable]
    internal sealed class ReturnUnsupportedCanResponse<TRequest, TResponse> : FSharpFunc<Unit, FSharpAsync<FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>>
    {
      [DebuggerNonUserCode]
      internal ReturnUnsupportedCanResponse(PELVALIN.Communications.ICANRequest<TRequest> request)
      {
        this.request = request;
      }
      public override FSharpAsync<FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>> Invoke(Unit unitVar)
      {
        FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>> value = FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>.NewError(new CanStatusHelpers.ClosureCatalog.UnsupportedCanResponse<TRequest, TResponse>(this.request));
        return AsyncPrimitives.MakeAsync<FSharpResult<PELVALIN.Communications.ICANResponse<FSharpOption<TRequest>>, PELVALIN.Communications.ICANResponse<FSharpOption<TResponse>>>>(new ReturnCanResponseOutcome<TRequest, TResponse>(value));
      }
      public PELVALIN.Communications.ICANRequest<TRequest> request;
    }
  }
}
