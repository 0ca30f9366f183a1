/*
 * Sends one ELM command string through a caller-supplied async send function and turns the reply
 * lines into a CANStatus result. sendCAN and sendCANChain build a pipeline of async result binds.
 * The transport result becomes raw lines or a CAN_Exception, cancellation becomes a bus timeout,
 * SEARCHING... and STOPPED lines are dropped, CAN ERROR and NO DATA lines become errors, an empty
 * reply becomes CAN_NoCANResponse, and processResponses parses what is left into byte payloads.
 * sendCANTarget first awaits an adapter-state computation chosen by target, then sends and pairs
 * the result with that state. Each public entry point returns a delayed async, so nothing is sent
 * until it is run, and the nested classes are the function objects and async steps that carry each
 * stage's captured values.
 */
using Tools;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

using System;
using System.Collections.Generic;

using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.PrintfModule;

namespace ValleRel.ELM.CAN;

[AutoOpen]
public static partial class Sender {
  /// <summary>
  /// Delaying keeps the send inside the returned async. Each time it runs, SendCommandDelay calls
  /// cf with cmd afresh and binds the result to RawResultToStatus. At this stage the Ok side is
  /// always CAN_ResponseRAWOK and the Error side is always CAN_Exception, which is the shape
  /// checkBusExn looks for.
  /// </summary>
  public static FSharpAsync<FSharpResult<CANStatus, CANStatus>> sendCANi(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, string cmd) => DefaultAsyncBuilder.Delay<FSharpResult<CANStatus, CANStatus>>(new SendCommandDelay(cf, cmd));

  /// <summary>
  /// eft runs only when the async is executed, not when it is built. eft gets the raw line sequence
  /// and its Result is returned as is, so the filter alone decides both the error status and the
  /// lines passed on in its Ok value.
  /// </summary>
  public static FSharpAsync<FSharpResult<CANStatus, CANStatus>> checkErrorResponse(FSharpFunc<IEnumerable<string>, FSharpResult<CANStatus, CANStatus>> eft, CANStatus res) => DefaultAsyncBuilder.Delay<FSharpResult<CANStatus, CANStatus>>(new CheckResponseErrors(eft, res));

  /// <summary>
  /// rawres is not started here. It runs inside the returned async and its result goes through
  /// MapBusTimeout. For example, Error(CAN_Exception of a TaskCanceledException) comes out as
  /// Error(CAN_BusTimeout), while Error(CAN_Exception of an IOException) is returned unchanged.
  /// </summary>
  public static FSharpAsync<FSharpResult<CANStatus, CANStatus>> checkBusExn(FSharpAsync<FSharpResult<CANStatus, CANStatus>> rawres) => DefaultAsyncBuilder.Delay<FSharpResult<CANStatus, CANStatus>>(new ApplyTimeoutMapping(rawres));

  /// <summary>
  /// This is generic in the error type because the step never produces an error of its own. Only Ok
  /// values reach RawLinesSelector, and an Error from rawres is passed on by AsyncResult.Bind. For
  /// instance, Ok raw lines [SEARCHING..., 41 0D 00] become Ok raw lines [41 0D 00].
  /// </summary>
  public static FSharpAsync<FSharpResult<CANStatus, TError>> stripStoppedSearchingResponse<TError>(FSharpAsync<FSharpResult<CANStatus, TError>> rawres) => DefaultAsyncBuilder.Delay<FSharpResult<CANStatus, TError>>(new BindStrippedResponse<TError>(rawres));

  /// <summary>
  /// Ok keeps the given status object itself, so an accepted raw reply goes on with its lines
  /// untouched. The only Error this step makes is CAN_NoCANResponse.
  /// </summary>
  public static FSharpAsync<FSharpResult<CANStatus, CANStatus>> testEmptyResponse(CANStatus res) => DefaultAsyncBuilder.Delay<FSharpResult<CANStatus, CANStatus>>(new TestEmptyResponseStep(res));

  /// <summary>
  /// On a match the lines are dropped and only CAN_NoData is returned. Otherwise the same sequence
  /// is rewrapped as a new raw status. SeqModule.Exists stops at the first match, so a NO DATA line
  /// early in a long reply ends the scan there.
  /// </summary>
  public static FSharpResult<CANStatus, CANStatus> checkNoDataError(IEnumerable<string> inp) => SeqModule.Exists(new IsLine("NO DATA"), inp) ? FSharpResult<CANStatus, CANStatus>.NewError(CANStatus.CAN_NoData) : FSharpResult<CANStatus, CANStatus>.NewOk(CANStatus.NewCAN_ResponseRAWOK(inp));

  /// <summary>
  /// A match at any position counts. A single CAN ERROR line among data lines fails the whole reply
  /// and discards the data lines with it.
  /// </summary>
  public static FSharpResult<CANStatus, CANStatus> checkCANError(IEnumerable<string> inp) => SeqModule.Exists(new IsLine("CAN ERROR"), inp) ? FSharpResult<CANStatus, CANStatus>.NewError(CANStatus.CAN_Error) : FSharpResult<CANStatus, CANStatus>.NewOk(CANStatus.NewCAN_ResponseRAWOK(inp));

  /// <summary>
  /// On every pass Util.unwrapRawResponse unwraps res to lines, and resp holds the payloads
  /// gathered so far. The result is either Ok(CAN_ResponseOK) carrying one byte sequence per
  /// transfer, or Error(CAN_InvalidResponse); no other status leaves this method. For example, two
  /// transfers that each parse give a two-element list, with the first transfer first.
  /// </summary>
  public static FSharpResult<CANStatus, CANStatus> processResponses(FSharpList<IEnumerable<byte>> resp, CANStatus res) {
    // Each pass takes one transfer off the front of res and appends its bytes to resp, so payloads
    // stay in reply order. The loop ends only through one of the returns below.
    while (true)
      {
        // If the status cannot be unwrapped into text lines, the whole reply is rejected, even
        // when earlier passes already collected payloads.
        FSharpOption<IEnumerable<string>> option = Util.unwrapRawResponse(res);
        if (option == null)
          {
            return FSharpResult<CANStatus, CANStatus>.NewError(CANStatus.CAN_InvalidResponse);
          }
        IEnumerable<string> value = option.Value;
        // No lines left means every transfer was consumed. An empty reply on the first pass gives
        // Ok with an empty list, because the empty-reply check runs earlier in sendCANChain.
        if (SeqModule.Length(value) == 0)
          {
            return FSharpResult<CANStatus, CANStatus>.NewOk(CANStatus.NewCAN_ResponseOK(resp));
          }
        // A multi-frame transfer is tried before the single-frame parser. Reversing the order
        // could let the first frame line of a multi-frame reply be read as a complete single-frame
        // payload.
        BigTransferResult<FSharpOption<IEnumerable<byte>>, CANStatus> big = BigTransfer.removeBigTransfer(res);
        // bigresponse is None when the front of the reply is not a multi-frame transfer. In that
        // case big.response is ignored and the current lines in value are parsed instead.
        if (big.bigresponse != null)
          {
            // op_Append copies resp on every pass, so the cost grows with the square of the
            // transfer count. This only matters for very long replies.
            FSharpList<IEnumerable<byte>> resp2 = Operators.op_Append(resp, FSharpList<IEnumerable<byte>>.Cons(big.bigresponse.Value, FSharpList<IEnumerable<byte>>.Empty));
            // The remaining lines come back as the new status. The next pass unwraps them again
            // through Util.unwrapRawResponse.
            res = big.response;
            resp = resp2;
          }
        else
          {
            // This is only reached when the lines are not a multi-frame transfer. The parser hands
            // back the unconsumed lines, so the loop always moves forward or stops.
            RegularTransferResult<FSharpOption<IEnumerable<byte>>, IEnumerable<string>> regular = RegularTransfer.processRegularResponse(value);
            FSharpOption<IEnumerable<byte>> bytes = regular.bytes;
            if (bytes == null)
              {
                // A line that neither parser can use fails the whole reply through the final
                // return. Payloads already gathered are dropped, not returned partially.
                break;
              }
            IEnumerable<byte> value2 = bytes.Value;
            // This is the same append as in the multi-frame branch, so both kinds of transfer keep
            // their position in the output list.
            FSharpList<IEnumerable<byte>> resp3 = Operators.op_Append(resp, FSharpList<IEnumerable<byte>>.Cons(value2, FSharpList<IEnumerable<byte>>.Empty));
            // The leftover lines are wrapped as raw OK so that unwrapRawResponse accepts them on
            // the next pass.
            res = CANStatus.NewCAN_ResponseRAWOK(regular.response);
            resp = resp3;
          }
      }
    return FSharpResult<CANStatus, CANStatus>.NewError(CANStatus.CAN_InvalidResponse);
  }

  /// <summary>
  /// Read the nested binds from the inside out to get the run order: send, map cancellation to
  /// CAN_BusTimeout, drop status lines, check CAN ERROR, check NO DATA, test for an empty reply,
  /// parse payloads. Each binder receives only the Ok value of the step before it, so the first
  /// Error ends the chain and becomes the result. A reply holding both CAN ERROR and NO DATA
  /// therefore yields CAN_Error.
  /// </summary>
  public static FSharpAsync<FSharpResult<CANStatus, CANStatus>> sendCANChain(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, string cmd) => AsyncResult.Bind<CANStatus, CANStatus, CANStatus>(ProcessResponseAsync.Instance, AsyncResult.Bind<CANStatus, CANStatus, CANStatus>(EmptyResponseCheck.Instance, AsyncResult.Bind<CANStatus, CANStatus, CANStatus>(new CheckErrorResponseFunc(CheckNoDataErrorFunc.Instance), AsyncResult.Bind<CANStatus, CANStatus, CANStatus>(new CheckErrorResponseWith(CheckCanErrorFunc.Instance), stripStoppedSearchingResponse<CANStatus>(checkBusExn(sendCANi(cf, cmd)))))));

  /// <summary>
  /// Wrapping in Delay means the request kind is checked in SendCanRequestDelay on each run of the
  /// returned async, and the sendCANChain pipeline is built afresh after that check.
  /// </summary>
  public static FSharpAsync<FSharpResult<CANStatus, CANStatus>> sendCAN(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, CANRequest cmd) => DefaultAsyncBuilder.Delay<FSharpResult<CANStatus, CANStatus>>(new SendCanRequestDelay(cf, cmd));

  /// <summary>
  /// The state in the returned tuple is the value statetype produced, not any state the caller held
  /// before. cmd is sent exactly as given, so any rewriting must happen before this call, as
  /// sendCANTarget does for broadcasts.
  /// </summary>
  internal static FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>> sendCANTargeti(FSharpAsync<ELMCANState> statetype, FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, CANRequest cmd) => DefaultAsyncBuilder.Delay<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>(new SendCanTargetDelay(statetype, cf, cmd));

  internal static CANRequest treatAsRAWCAN(CANRequest cmd) {
    // Only string requests get the prefix. Any other request kind goes through unchanged.
    if (cmd is CANRequest.CANR_String)
      {
        CANRequest.CANR_String request = (CANRequest.CANR_String)cmd;
        string item = request.item;
        // This prefixes "FE0" and the number of payload bytes, counting two hex characters per
        // byte. For example, "0110" has 4 characters, so it becomes 2 bytes and the result is
        // "FE020110". An odd length rounds down, so "011" gives "FE01011". The count is written
        // with no padding, so 10 or more bytes puts more than one digit after "FE0".
        return CANRequest.NewCANR_String(PrintFormatToStringThen<FSharpFunc<int, string>>(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>("FE0%d")).Invoke(item.Length / 2) + item);
      }
    return cmd;
  }

  /// <summary>
  /// The returned tuple carries the state produced by the chosen state function rather than the
  /// state passed in. directState is called with both the state and the target unit, while
  /// gmBroadcastState gets only the state.
  /// </summary>
  public static FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>> sendCANTarget(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, ELMCANState state, CANTarget tgt, CANRequest cmd) {
    // The broadcast case falls through to the final return. Only that path goes through
    // treatAsRAWCAN; direct requests are sent as given.
    if (tgt is CANTarget._TGT_GM_Broadcast)
      {
      }
    else
      {
        // Precondition: every target that is not the broadcast case must be TGT_Direct, since this
        // cast throws InvalidCastException otherwise.
        CANTarget.TGT_Direct direct = (CANTarget.TGT_Direct)tgt;
        ECUTarget item = direct.item;
        // The state transition for one control unit comes from the state's own directState function. Its
        // result is awaited before anything is sent.
        return sendCANTargeti(FSharpFunc<ELMCANState, ECUTarget>.InvokeFast(state.directState, state, item), cf, cmd);
      }
    // The broadcast state comes from the state's gmBroadcastState function, and the request is rewritten as raw
    // CAN first.
    return sendCANTargeti(state.gmBroadcastState.Invoke(state), cf, treatAsRAWCAN(cmd));
  }

  /// <summary>
  /// This is the final step for RawResultToStatus. It completes the async at once with the
  /// converted transport result, with no further waiting.
  /// </summary>
  [Serializable]
  internal sealed class SuccessResultStep : FSharpFunc<AsyncActivation<FSharpResult<CANStatus, CANStatus>>, AsyncReturn>
  {
    public FSharpResult<CANStatus, CANStatus> Result;

    [System.Diagnostics.DebuggerNonUserCode]
    internal SuccessResultStep(FSharpResult<CANStatus, CANStatus> result) => this.Result = result;

    public override AsyncReturn Invoke(AsyncActivation<FSharpResult<CANStatus, CANStatus>> ctxt) => AsyncActivation<FSharpResult<CANStatus, CANStatus>>.Success(ctxt, Result);
  }

  /// <summary>
  /// This binder is what sendCANi places after the send function's async. It holds no state, so one
  /// shared Instance serves every call.
  /// </summary>
  [Serializable]
  internal sealed class RawResultToStatus : FSharpFunc<FSharpResult<FSharpList<string>, Exception>, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    [System.Diagnostics.DebuggerNonUserCode]
    internal RawResultToStatus() { }

    /// <summary>
    /// A transport exception is kept as CAN_Exception so that checkBusExn can still inspect its
    /// type. A transport success keeps all reply lines unfiltered as raw OK.
    /// </summary>
    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(FSharpResult<FSharpList<string>, Exception> r) => AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, CANStatus>>(new SuccessResultStep(r.IsOk ? FSharpResult<CANStatus, CANStatus>.NewOk(CANStatus.NewCAN_ResponseRAWOK(r.ResultValue)) : FSharpResult<CANStatus, CANStatus>.NewError(CANStatus.NewCAN_Exception(r.ErrorValue))));

    internal static readonly RawResultToStatus Instance = new();
  }

  /// <summary>
  /// Runs the send function's async and hands its Result to the binder within the same activation,
  /// so the caller's cancellation and continuations carry through.
  /// </summary>
  [Serializable]
  internal sealed class BindRawResponse : FSharpFunc<AsyncActivation<FSharpResult<CANStatus, CANStatus>>, AsyncReturn>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpAsync<FSharpResult<FSharpList<string>, Exception>> computation;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpFunc<FSharpResult<FSharpList<string>, Exception>, FSharpAsync<FSharpResult<CANStatus, CANStatus>>> binder;

    [System.Diagnostics.DebuggerNonUserCode]
    internal BindRawResponse(FSharpAsync<FSharpResult<FSharpList<string>, Exception>> computation, FSharpFunc<FSharpResult<FSharpList<string>, Exception>, FSharpAsync<FSharpResult<CANStatus, CANStatus>>> binder) {
      this.computation = computation;
      this.binder = binder;
    }

    public override AsyncReturn Invoke(AsyncActivation<FSharpResult<CANStatus, CANStatus>> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
  }

  /// <summary>
  /// Carries cf and the command string from sendCANi to the moment the delayed async is started.
  /// </summary>
  [Serializable]
  internal sealed class SendCommandDelay : FSharpFunc<Unit, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> SendFunction;

    public string cmd;

    [System.Diagnostics.DebuggerNonUserCode]
    internal SendCommandDelay(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> sendFunction, string cmd) {
      this.SendFunction = sendFunction;
      this.cmd = cmd;
    }

    /// <summary>
    /// The send function is called only when the delayed computation runs, not when sendCANi is
    /// called. A computation that is built but never started sends nothing.
    /// </summary>
    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(Unit unitVar) => AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, CANStatus>>(new BindRawResponse(SendFunction.Invoke(cmd), RawResultToStatus.Instance));
  }

  /// <summary>
  /// Completes CheckResponseErrors with either the filter's verdict or the passed-through status.
  /// </summary>
  [Serializable]
  internal sealed class ReturnStoredResult : FSharpFunc<AsyncActivation<FSharpResult<CANStatus, CANStatus>>, AsyncReturn>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpResult<CANStatus, CANStatus> value;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ReturnStoredResult(FSharpResult<CANStatus, CANStatus> value) => this.value = value;

    public override AsyncReturn Invoke(AsyncActivation<FSharpResult<CANStatus, CANStatus>> ctxt) => AsyncActivation<FSharpResult<CANStatus, CANStatus>>.Success(ctxt, value);
  }

  /// <summary>
  /// This is the body of checkErrorResponse. It is delayed so that the filter runs when the async
  /// runs.
  /// </summary>
  [Serializable]
  internal sealed class CheckResponseErrors : FSharpFunc<Unit, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    /// <summary>
    /// The filter must return Error to reject the reply, or Ok with the status that the next chain
    /// step should receive.
    /// </summary>
    public FSharpFunc<IEnumerable<string>, FSharpResult<CANStatus, CANStatus>> ErrorFilter;

    public CANStatus res;

    [System.Diagnostics.DebuggerNonUserCode]
    internal CheckResponseErrors(FSharpFunc<IEnumerable<string>, FSharpResult<CANStatus, CANStatus>> errorFilter, CANStatus res) {
      this.ErrorFilter = errorFilter;
      this.res = res;
    }

    /// <summary>
    /// The error filter only sees raw OK line lists. Any other status is wrapped as Ok without
    /// being looked at, so a filter can never reject a status that has already been processed.
    /// </summary>
    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(Unit unitVar) => AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, CANStatus>>(new ReturnStoredResult(res.IsCAN_ResponseRAWOK ? ErrorFilter.Invoke(((CANStatus.CAN_ResponseRAWOK)res).item) : FSharpResult<CANStatus, CANStatus>.NewOk(res)));
  }

  /// <summary>
  /// Completes MapBusTimeout with the mapped or unchanged result.
  /// </summary>
  [Serializable]
  internal sealed class ReturnResult : FSharpFunc<AsyncActivation<FSharpResult<CANStatus, CANStatus>>, AsyncReturn>
  {
    public FSharpResult<CANStatus, CANStatus> Result;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ReturnResult(FSharpResult<CANStatus, CANStatus> result) => this.Result = result;

    public override AsyncReturn Invoke(AsyncActivation<FSharpResult<CANStatus, CANStatus>> ctxt) => AsyncActivation<FSharpResult<CANStatus, CANStatus>>.Success(ctxt, Result);
  }

  /// <summary>
  /// This is the binder used by checkBusExn. It is stateless, hence the single shared Instance.
  /// </summary>
  [Serializable]
  internal sealed class MapBusTimeout : FSharpFunc<FSharpResult<CANStatus, CANStatus>, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    [System.Diagnostics.DebuggerNonUserCode]
    internal MapBusTimeout() { }

    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(FSharpResult<CANStatus, CANStatus> res) {
      // Only an OperationCanceledException, including subclasses such as TaskCanceledException,
      // becomes CAN_BusTimeout. Every other exception and every success result stays exactly as it
      // was.
      return AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, CANStatus>>(new ReturnResult(!res.IsError ? res : res.ErrorValue.IsCAN_Exception ? ((CANStatus.CAN_Exception)res.ErrorValue).item is OperationCanceledException ? FSharpResult<CANStatus, CANStatus>.NewError(CANStatus.CAN_BusTimeout) : res : res));
    }

    internal static readonly MapBusTimeout Instance = new();
  }

  /// <summary>
  /// Runs rawres and passes its result to MapBusTimeout in the current activation.
  /// </summary>
  [Serializable]
  internal sealed class BindResult : FSharpFunc<AsyncActivation<FSharpResult<CANStatus, CANStatus>>, AsyncReturn>
  {
    /// <summary>
    /// This is started only when the step is invoked, never when checkBusExn is called.
    /// </summary>
    public FSharpAsync<FSharpResult<CANStatus, CANStatus>> rawres;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpFunc<FSharpResult<CANStatus, CANStatus>, FSharpAsync<FSharpResult<CANStatus, CANStatus>>> binder;

    [System.Diagnostics.DebuggerNonUserCode]
    internal BindResult(FSharpAsync<FSharpResult<CANStatus, CANStatus>> rawres, FSharpFunc<FSharpResult<CANStatus, CANStatus>, FSharpAsync<FSharpResult<CANStatus, CANStatus>>> binder) {
      this.rawres = rawres;
      this.binder = binder;
    }

    public override AsyncReturn Invoke(AsyncActivation<FSharpResult<CANStatus, CANStatus>> ctxt) => AsyncPrimitives.Bind(ctxt, rawres, binder);
  }

  /// <summary>
  /// This is the body of checkBusExn. Each run builds a new BindResult around the same rawres, so
  /// rawres runs once for each run of the outer async.
  /// </summary>
  [Serializable]
  internal sealed class ApplyTimeoutMapping : FSharpFunc<Unit, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    public FSharpAsync<FSharpResult<CANStatus, CANStatus>> rawres;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ApplyTimeoutMapping(FSharpAsync<FSharpResult<CANStatus, CANStatus>> rawres) => this.rawres = rawres;

    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(Unit unitVar) => AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, CANStatus>>(new BindResult(rawres, MapBusTimeout.Instance));
  }

  /// <summary>
  /// Predicate used by FilterDataLines: it is true for a line to keep and false for the two adapter
  /// status lines.
  /// </summary>
  [Serializable]
  internal sealed class IsDataLine : FSharpFunc<string, bool>
  {
    [System.Diagnostics.DebuggerNonUserCode]
    internal IsDataLine() { }

    /// <summary>
    /// These are exact, case-sensitive matches with no trimming. A status line carrying extra
    /// spaces or different case is kept as data and reaches the error checks.
    /// </summary>
    public override bool Invoke(string s) => !string.Equals(s, "SEARCHING...") && !string.Equals(s, "STOPPED");

    internal static readonly IsDataLine Instance = new();
  }

  /// <summary>
  /// Equality predicate for SeqModule.Exists. checkNoDataError and checkCANError each create a
  /// fresh one per call, holding the line they look for.
  /// </summary>
  [Serializable]
  internal sealed class IsLine : FSharpFunc<string, bool>
  {
    public string Line;

    [System.Diagnostics.DebuggerNonUserCode]
    internal IsLine(string line) => this.Line = line;

    /// <summary>
    /// An exact match, as IsDataLine does for the status lines.
    /// </summary>
    public override bool Invoke(string s) => string.Equals(s, Line);
  }

  /// <summary>
  /// This is the generic counterpart of the other return steps. It is needed because the stripping
  /// step keeps the caller's error type.
  /// </summary>
  [Serializable]
  internal sealed class ReturnGenericResult<TError> : FSharpFunc<AsyncActivation<FSharpResult<CANStatus, TError>>, AsyncReturn>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpResult<CANStatus, TError> value;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ReturnGenericResult(FSharpResult<CANStatus, TError> value) => this.value = value;

    public override AsyncReturn Invoke(AsyncActivation<FSharpResult<CANStatus, TError>> ctxt) => AsyncActivation<FSharpResult<CANStatus, TError>>.Success(ctxt, value);
  }

  /// <summary>
  /// Delayed body that drops status lines from an Ok raw reply.
  /// </summary>
  [Serializable]
  internal sealed class FilterDataLines<TError> : FSharpFunc<Unit, FSharpAsync<FSharpResult<CANStatus, TError>>>
  {
    /// <summary>
    /// These are the unfiltered reply lines. The filter output refers back to this sequence each
    /// time it is enumerated.
    /// </summary>
    public IEnumerable<string> Lines;

    [System.Diagnostics.DebuggerNonUserCode]
    internal FilterDataLines(IEnumerable<string> lines) => this.Lines = lines;

    public override FSharpAsync<FSharpResult<CANStatus, TError>> Invoke(Unit unitVar) {
      // The filter is lazy: it runs each time the line sequence is enumerated, not once here.
      FSharpResult<CANStatus, TError> fSharpResult = FSharpResult<CANStatus, TError>.NewOk(CANStatus.NewCAN_ResponseRAWOK(SeqModule.Filter(IsDataLine.Instance, Lines)));
      return AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, TError>>(new ReturnGenericResult<TError>(fSharpResult));
    }
  }

  /// <summary>
  /// This binder is given only Ok statuses. A raw reply is filtered, and any other status is
  /// returned as Ok with no change.
  /// </summary>
  [Serializable]
  internal sealed class RawLinesSelector<TError> : FSharpFunc<CANStatus, FSharpAsync<FSharpResult<CANStatus, TError>>>
  {
    public FSharpAsync<FSharpResult<CANStatus, TError>> rawres;

    [System.Diagnostics.DebuggerNonUserCode]
    internal RawLinesSelector(FSharpAsync<FSharpResult<CANStatus, TError>> rawres) => this.rawres = rawres;

    public override FSharpAsync<FSharpResult<CANStatus, TError>> Invoke(CANStatus cs) => cs is CANStatus.CAN_ResponseRAWOK
      ? DefaultAsyncBuilder.Delay<FSharpResult<CANStatus, TError>>(new FilterDataLines<TError>(((CANStatus.CAN_ResponseRAWOK)cs).item))
      : AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, TError>>(new ReturnGenericResult<TError>(FSharpResult<CANStatus, TError>.NewOk(cs)));
  }

  /// <summary>
  /// This is the body of stripStoppedSearchingResponse. It is delayed so that rawres starts only
  /// when the outer async runs.
  /// </summary>
  [Serializable]
  internal sealed class BindStrippedResponse<TError> : FSharpFunc<Unit, FSharpAsync<FSharpResult<CANStatus, TError>>>
  {
    public FSharpAsync<FSharpResult<CANStatus, TError>> rawres;

    [System.Diagnostics.DebuggerNonUserCode]
    internal BindStrippedResponse(FSharpAsync<FSharpResult<CANStatus, TError>> rawres) => this.rawres = rawres;

    public override FSharpAsync<FSharpResult<CANStatus, TError>> Invoke(Unit unitVar) => AsyncResult.Bind<CANStatus, CANStatus, TError>(new RawLinesSelector<TError>(rawres), rawres);
  }

  /// <summary>
  /// Completes TestEmptyResponseStep with the CAN_NoCANResponse error.
  /// </summary>
  [Serializable]
  internal sealed class ReturnNoCanResponse : FSharpFunc<AsyncActivation<FSharpResult<CANStatus, CANStatus>>, AsyncReturn>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpResult<CANStatus, CANStatus> value;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ReturnNoCanResponse(FSharpResult<CANStatus, CANStatus> value) => this.value = value;

    public override AsyncReturn Invoke(AsyncActivation<FSharpResult<CANStatus, CANStatus>> ctxt) => AsyncActivation<FSharpResult<CANStatus, CANStatus>>.Success(ctxt, value);
  }

  /// <summary>
  /// Completes TestEmptyResponseStep with a non-empty raw reply.
  /// </summary>
  [Serializable]
  internal sealed class ReturnValidResponse : FSharpFunc<AsyncActivation<FSharpResult<CANStatus, CANStatus>>, AsyncReturn>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpResult<CANStatus, CANStatus> value;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ReturnValidResponse(FSharpResult<CANStatus, CANStatus> value) => this.value = value;

    public override AsyncReturn Invoke(AsyncActivation<FSharpResult<CANStatus, CANStatus>> ctxt) => AsyncActivation<FSharpResult<CANStatus, CANStatus>>.Success(ctxt, value);
  }

  /// <summary>
  /// Completes TestEmptyResponseStep with a status that is not a raw line list.
  /// </summary>
  [Serializable]
  internal sealed class ReturnPassthroughResponse : FSharpFunc<AsyncActivation<FSharpResult<CANStatus, CANStatus>>, AsyncReturn>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpResult<CANStatus, CANStatus> value;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ReturnPassthroughResponse(FSharpResult<CANStatus, CANStatus> value) => this.value = value;

    public override AsyncReturn Invoke(AsyncActivation<FSharpResult<CANStatus, CANStatus>> ctxt) => AsyncActivation<FSharpResult<CANStatus, CANStatus>>.Success(ctxt, value);
  }

  /// <summary>
  /// This is the body of testEmptyResponse. Only a raw line list can be judged empty.
  /// </summary>
  [Serializable]
  internal sealed class TestEmptyResponseStep : FSharpFunc<Unit, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    public CANStatus res;

    [System.Diagnostics.DebuggerNonUserCode]
    internal TestEmptyResponseStep(CANStatus res) => this.res = res;

    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(Unit unitVar) {
      if (res.IsCAN_ResponseRAWOK)
        {
          CANStatus.CAN_ResponseRAWOK rawOk = (CANStatus.CAN_ResponseRAWOK)res;
          IEnumerable<string> item = rawOk.item;
          // SeqModule.IsEmpty stops at the first element. On the lazily filtered lines it skips
          // status lines until it meets one data line or reaches the end.
          if (SeqModule.IsEmpty(item))
            {
              // An empty reply counts as no answer from the bus. In sendCANChain this runs after
              // status lines are stripped, so a reply made only of "SEARCHING..." or "STOPPED"
              // also ends here.
              return AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, CANStatus>>(new ReturnNoCanResponse(FSharpResult<CANStatus, CANStatus>.NewError(CANStatus.CAN_NoCANResponse)));
            }
          // The status object itself is returned, so its line sequence reaches processResponses
          // unchanged.
          return AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, CANStatus>>(new ReturnValidResponse(FSharpResult<CANStatus, CANStatus>.NewOk(res)));
        }
      // Non-raw statuses are passed on as Ok so that the processing step decides what they mean.
      return AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, CANStatus>>(new ReturnPassthroughResponse(FSharpResult<CANStatus, CANStatus>.NewOk(res)));
    }
  }

  /// <summary>
  /// Adapts Util.formatCANResponse to an F# function value. It is stateless, so one shared Instance
  /// is used.
  /// </summary>
  [Serializable]
  internal sealed class FormatResponseLines : FSharpFunc<string, FSharpList<string>>
  {
    [System.Diagnostics.DebuggerNonUserCode]
    internal FormatResponseLines() { }

    public override FSharpList<string> Invoke(string s) => Util.formatCANResponse(s);

    internal static readonly FormatResponseLines Instance = new();
  }

  /// <summary>
  /// Completes ProcessResponsesDeferred with the parse result.
  /// </summary>
  [Serializable]
  internal sealed class ReturnProcessedResponse : FSharpFunc<AsyncActivation<FSharpResult<CANStatus, CANStatus>>, AsyncReturn>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpResult<CANStatus, CANStatus> value;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ReturnProcessedResponse(FSharpResult<CANStatus, CANStatus> value) => this.value = value;

    public override AsyncReturn Invoke(AsyncActivation<FSharpResult<CANStatus, CANStatus>> ctxt) => AsyncActivation<FSharpResult<CANStatus, CANStatus>>.Success(ctxt, value);
  }

  /// <summary>
  /// Delayed body that runs processResponses on the status that passed the earlier checks.
  /// </summary>
  [Serializable]
  internal sealed class ProcessResponsesDeferred : FSharpFunc<Unit, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    public CANStatus Status;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ProcessResponsesDeferred(CANStatus status) => this.Status = status;

    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(Unit unitVar) {
      // Response processing always starts with an empty payload list. processResponses adds to it
      // one transfer at a time.
      FSharpResult<CANStatus, CANStatus> value = Sender.processResponses(FSharpList<IEnumerable<byte>>.Empty, Status);
      return AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, CANStatus>>(new ReturnProcessedResponse(value));
    }
  }

  /// <summary>
  /// This is the last binder in sendCANChain. It receives the Ok status from the empty-reply test.
  /// </summary>
  [Serializable]
  internal sealed class ProcessResponseAsync : FSharpFunc<CANStatus, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    [System.Diagnostics.DebuggerNonUserCode]
    internal ProcessResponseAsync() { }

    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(CANStatus status) => DefaultAsyncBuilder.Delay<FSharpResult<CANStatus, CANStatus>>(new ProcessResponsesDeferred(status));

    internal static readonly ProcessResponseAsync Instance = new();
  }

  /// <summary>
  /// This binder runs the empty-reply test in sendCANChain, between the NO DATA check and parsing.
  /// </summary>
  [Serializable]
  internal sealed class EmptyResponseCheck : FSharpFunc<CANStatus, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    [System.Diagnostics.DebuggerNonUserCode]
    internal EmptyResponseCheck() { }

    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(CANStatus res) => Sender.testEmptyResponse(res);

    internal static readonly EmptyResponseCheck Instance = new();
  }

  /// <summary>
  /// Wraps checkNoDataError as a filter value for checkErrorResponse.
  /// </summary>
  [Serializable]
  internal sealed class CheckNoDataErrorFunc : FSharpFunc<IEnumerable<string>, FSharpResult<CANStatus, CANStatus>>
  {
    [System.Diagnostics.DebuggerNonUserCode]
    internal CheckNoDataErrorFunc() { }

    public override FSharpResult<CANStatus, CANStatus> Invoke(IEnumerable<string> inp) => Sender.checkNoDataError(inp);

    internal static readonly CheckNoDataErrorFunc Instance = new();
  }

  /// <summary>
  /// This binder applies its filter through checkErrorResponse, and in sendCANChain it carries the
  /// NO DATA filter. It behaves the same as CheckErrorResponseWith; only the filter differs.
  /// </summary>
  [Serializable]
  internal sealed class CheckErrorResponseFunc : FSharpFunc<CANStatus, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpFunc<IEnumerable<string>, FSharpResult<CANStatus, CANStatus>> ErrorFilter;

    [System.Diagnostics.DebuggerNonUserCode]
    internal CheckErrorResponseFunc(FSharpFunc<IEnumerable<string>, FSharpResult<CANStatus, CANStatus>> errorFilter) => this.ErrorFilter = errorFilter;

    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(CANStatus res) => Sender.checkErrorResponse(ErrorFilter, res);
  }

  /// <summary>
  /// Wraps checkCANError as a filter value for checkErrorResponse.
  /// </summary>
  [Serializable]
  internal sealed class CheckCanErrorFunc : FSharpFunc<IEnumerable<string>, FSharpResult<CANStatus, CANStatus>>
  {
    [System.Diagnostics.DebuggerNonUserCode]
    internal CheckCanErrorFunc() { }

    public override FSharpResult<CANStatus, CANStatus> Invoke(IEnumerable<string> inp) => Sender.checkCANError(inp);

    internal static readonly CheckCanErrorFunc Instance = new();
  }

  /// <summary>
  /// This binder applies its filter through checkErrorResponse. In sendCANChain it carries the CAN
  /// ERROR filter, so it runs before the NO DATA check.
  /// </summary>
  [Serializable]
  internal sealed class CheckErrorResponseWith : FSharpFunc<CANStatus, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpFunc<IEnumerable<string>, FSharpResult<CANStatus, CANStatus>> ErrorFilter;

    [System.Diagnostics.DebuggerNonUserCode]
    internal CheckErrorResponseWith(FSharpFunc<IEnumerable<string>, FSharpResult<CANStatus, CANStatus>> errorFilter) => this.ErrorFilter = errorFilter;

    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(CANStatus res) => Sender.checkErrorResponse(ErrorFilter, res);
  }

  /// <summary>
  /// Completes InvalidCommandDelay with its fixed error.
  /// </summary>
  [Serializable]
  internal sealed class ReturnErrorStatus : FSharpFunc<AsyncActivation<FSharpResult<CANStatus, CANStatus>>, AsyncReturn>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpResult<CANStatus, CANStatus> value;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ReturnErrorStatus(FSharpResult<CANStatus, CANStatus> value) => this.value = value;

    public override AsyncReturn Invoke(AsyncActivation<FSharpResult<CANStatus, CANStatus>> ctxt) => AsyncActivation<FSharpResult<CANStatus, CANStatus>>.Success(ctxt, value);
  }

  /// <summary>
  /// This is the result for a request kind that cannot be sent. No send function is involved, so
  /// one shared Instance serves all calls.
  /// </summary>
  [Serializable]
  internal sealed class InvalidCommandDelay : FSharpFunc<Unit, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    [System.Diagnostics.DebuggerNonUserCode]
    internal InvalidCommandDelay() { }

    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(Unit unitVar) {
      FSharpResult<CANStatus, CANStatus> value = FSharpResult<CANStatus, CANStatus>.NewError(CANStatus.CAN_InvalidCommandRequest);
      return AsyncPrimitives.MakeAsync<FSharpResult<CANStatus, CANStatus>>(new ReturnErrorStatus(value));
    }

    internal static readonly InvalidCommandDelay Instance = new();
  }

  [Serializable]
  internal sealed class SendCanRequestDelay : FSharpFunc<Unit, FSharpAsync<FSharpResult<CANStatus, CANStatus>>>
  {
    public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> SendFunction;

    public CANRequest cmd;

    [System.Diagnostics.DebuggerNonUserCode]
    internal SendCanRequestDelay(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> sendFunction, CANRequest cmd) {
      this.SendFunction = sendFunction;
      this.cmd = cmd;
    }

    public override FSharpAsync<FSharpResult<CANStatus, CANStatus>> Invoke(Unit unitVar) {
      // Only string requests can be sent. Every other request kind yields
      // CAN_InvalidCommandRequest, and the send function is never called.
      FSharpOption<string> option = cmd is CANRequest.CANR_String ? FSharpOption<string>.Some(((CANRequest.CANR_String)cmd).item) : null;
      if (option == null)
        {
          return DefaultAsyncBuilder.Delay<FSharpResult<CANStatus, CANStatus>>(InvalidCommandDelay.Instance);
        }
      string value = option.Value;
      // The whole response pipeline is built here, on each run, from the current send function and
      // command text.
      return Sender.sendCANChain(SendFunction, value);
    }
  }

  /// <summary>
  /// Completes PairResultWithState with the tuple of result and state.
  /// </summary>
  [Serializable]
  internal sealed class ReturnStateResponse : FSharpFunc<AsyncActivation<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>, AsyncReturn>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState> value;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ReturnStateResponse(Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState> value) => this.value = value;

    public override AsyncReturn Invoke(AsyncActivation<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>> ctxt) => AsyncActivation<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>.Success(ctxt, value);
  }

  /// <summary>
  /// This binder comes after sendCAN and attaches the state that was in force when the request was
  /// sent.
  /// </summary>
  [Serializable]
  internal sealed class PairResultWithState : FSharpFunc<FSharpResult<CANStatus, CANStatus>, FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>>
  {
    /// <summary>
    /// This is the state produced by the state computation, and it is returned together with the
    /// result.
    /// </summary>
    public ELMCANState state;

    [System.Diagnostics.DebuggerNonUserCode]
    internal PairResultWithState(ELMCANState state) => this.state = state;

    public override FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>> Invoke(FSharpResult<CANStatus, CANStatus> r) {
      // The state is paired with both Ok and Error results, so callers get the updated state even
      // when the request fails.
      Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState> value = new(r, state);
      return AsyncPrimitives.MakeAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>(new ReturnStateResponse(value));
    }
  }

  /// <summary>
  /// Runs the sendCAN async and passes its result to PairResultWithState within the current
  /// activation.
  /// </summary>
  [Serializable]
  internal sealed class BindSendAndState : FSharpFunc<AsyncActivation<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>, AsyncReturn>
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpAsync<FSharpResult<CANStatus, CANStatus>> computation;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpFunc<FSharpResult<CANStatus, CANStatus>, FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>> binder;

    [System.Diagnostics.DebuggerNonUserCode]
    internal BindSendAndState(FSharpAsync<FSharpResult<CANStatus, CANStatus>> computation, FSharpFunc<FSharpResult<CANStatus, CANStatus>, FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>> binder) {
      this.computation = computation;
      this.binder = binder;
    }

    public override AsyncReturn Invoke(AsyncActivation<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>> ctxt) => AsyncPrimitives.Bind(ctxt, computation, binder);
  }

  /// <summary>
  /// This binder comes after the state computation. It receives the state value and starts the
  /// send, keeping the state for the reply tuple.
  /// </summary>
  [Serializable]
  internal sealed class SendWithState : FSharpFunc<ELMCANState, FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>>
  {
    public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> SendFunction;

    public CANRequest cmd;

    [System.Diagnostics.DebuggerNonUserCode]
    internal SendWithState(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> sendFunction, CANRequest cmd) {
      this.SendFunction = sendFunction;
      this.cmd = cmd;
    }

    public override FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>> Invoke(ELMCANState state) {
      // The request goes out only after the state computation has finished, because this runs as
      // the binder of that computation.
      FSharpAsync<FSharpResult<CANStatus, CANStatus>> computation = Sender.sendCAN(SendFunction, cmd);
      FSharpFunc<FSharpResult<CANStatus, CANStatus>, FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>> binder = new PairResultWithState(state);
      return AsyncPrimitives.MakeAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>(new BindSendAndState(computation, binder));
    }
  }

  /// <summary>
  /// Runs the state computation and feeds its value to SendWithState.
  /// </summary>
  [Serializable]
  internal sealed class BindStateContinuation : FSharpFunc<AsyncActivation<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>, AsyncReturn>
  {
    /// <summary>
    /// This is awaited afresh on each run of the outer async, so a state computation with side
    /// effects repeats them on every run.
    /// </summary>
    public FSharpAsync<ELMCANState> statetype;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpFunc<ELMCANState, FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>> binder;

    [System.Diagnostics.DebuggerNonUserCode]
    internal BindStateContinuation(FSharpAsync<ELMCANState> statetype, FSharpFunc<ELMCANState, FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>> binder) {
      this.statetype = statetype;
      this.binder = binder;
    }

    public override AsyncReturn Invoke(AsyncActivation<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>> ctxt) => AsyncPrimitives.Bind(ctxt, statetype, binder);
  }

  /// <summary>
  /// This is the body of sendCANTargeti. It is delayed so that neither the state computation nor
  /// the send starts until the returned async runs.
  /// </summary>
  [Serializable]
  internal sealed class SendCanTargetDelay : FSharpFunc<Unit, FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>>
  {
    public FSharpAsync<ELMCANState> statetype;

    public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> SendFunction;

    public CANRequest cmd;

    [System.Diagnostics.DebuggerNonUserCode]
    internal SendCanTargetDelay(FSharpAsync<ELMCANState> statetype, FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> sendFunction, CANRequest cmd) {
      this.statetype = statetype;
      this.SendFunction = sendFunction;
      this.cmd = cmd;
    }

    public override FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>> Invoke(Unit unitVar) {
      // The binder captures cf and the request, and the state computation supplies the state
      // later.
      FSharpFunc<ELMCANState, FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>> binder = new SendWithState(SendFunction, cmd);
      // The state computation runs first and its value is passed to SendWithState. A failure there
      // stops the send.
      return AsyncPrimitives.MakeAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>(new BindStateContinuation(statetype, binder));
    }
  }
}
