/*
 * Turns an ISO-style CAN request into a hex command string, sends it to the request's target
 * through Sender.sendCANTarget, and folds the reply back into the request as a list of classified
 * responses. sendCANISO accepts only the CANR_ISO case. sendCANISOi delays the work, so nothing is
 * sent until the returned async is run. When it runs, SendIsoCommandStep builds the command and
 * BindStatusComputation chains the send to ApplyStatusBinder. ApplyStatusBinder passes an OK
 * status to the request's own handler, such as responseGenericHdlr or responseBroadcastHdlr, which
 * classify each frame through mapResponseToReq and mapResponseEntry; the ELMCANState returned by
 * the send travels back beside the updated request.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using ValleRel.ELM.CAN;
using ValleRel.ELM.CAN.GMLAN.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using FSharpCollectionsModule = Microsoft.FSharp.Collections.SeqModule;
using FSharpListModule = Microsoft.FSharp.Collections.ListModule;
namespace CanStatusHelpers
{
    /// <summary>
    /// Holds two fixed requests to TGT_GM_Broadcast, built once by the static constructor; each
    /// starts with an empty response list and CAN_Unknown status.
    /// </summary>
    internal static class BroadcastRequests
    {
        internal static readonly CANISORequest BroadcastPayloadRequest;
        internal static readonly CANISORequest BroadcastEmptyRequest;
        /// <summary>
        /// Set to 0 by the static constructor and not changed by the code below.
        /// </summary>
        internal static int RequestCount;
        static BroadcastRequests()
        {
            // The data is a one-element sequence holding 176; ReadDataByIdentifier.responseHdlr is
            // called on the reply only when the send result is Ok.
            BroadcastPayloadRequest = new CANISORequest(CANTarget.TGT_GM_Broadcast, 26,
                Operators.CreateSequence<byte>(FSharpList<byte>.Cons(176, FSharpList<byte>.Empty)),
                FSharpCollectionsModule.Empty<CANISOResponse>(),
                false,
            ReadDataByIdentifier.responseHdlr, CANStatus.CAN_Unknown);

            // With no data bytes the command string is just the sid as two hex digits, "28";
            // DisableNormalCommunication.responseHdlr handles the reply.
            BroadcastEmptyRequest = new CANISORequest(CANTarget.TGT_GM_Broadcast, 40,
                FSharpCollectionsModule.Empty<byte>(),
                FSharpCollectionsModule.Empty<CANISOResponse>(),
                false,
            DisableNormalCommunication.responseHdlr, CANStatus.CAN_Unknown);
            RequestCount = 0;
        }
    }
}
namespace ValleRel.ELM.CAN
{
    /// <summary>
    /// AutoOpen lets F# code that opens ValleRel.ELM.CAN call these functions without the ISOSender
    /// prefix.
    /// </summary>
    [AutoOpen]
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ISOSender
    {
        /// <summary>
        /// Closure over the request, so every frame in one answer is judged against the same req.sid
        /// byte.
        /// </summary>
        [Serializable]
        internal sealed class ResponseMapper : FSharpFunc<IEnumerable<byte>, CANISOResponse>
        {
            public CANISORequest req;
            [DebuggerNonUserCode]
            internal ResponseMapper(CANISORequest req)
            {
                this.req = req;
            }
            public override CANISOResponse Invoke(IEnumerable<byte> r)
            {
                return mapResponseEntry(req, r);
            }
        }
        /// <summary>
        /// Predicate that mapResponseToReq uses to filter mapped responses; it looks only at the
        /// union Tag (2 or 4), never at payloads, and keeps no state, so one shared Instance serves
        /// every call.
        /// </summary>
        [Serializable]
        internal sealed class AffirmativeResponseTest : FSharpFunc<CANISOResponse, bool>
        {
            [DebuggerNonUserCode]
            internal AffirmativeResponseTest()
            {
            }
            public override bool Invoke(CANISOResponse response)
            {
                return response.Tag == 2 || response.Tag == 4;
            }
            internal static readonly AffirmativeResponseTest Instance = new AffirmativeResponseTest();
        }
        /// <summary>
        /// Strips the leading length byte from a raw frame before classification;
        /// responseBroadcastHdlr maps it over every frame.
        /// </summary>
        [Serializable]
        internal sealed class TakeDataPayload : FSharpFunc<IEnumerable<byte>, IEnumerable<byte>>
        {
            [DebuggerNonUserCode]
            internal TakeDataPayload()
            {
            }
            /// <summary>
            /// The first byte is a length prefix. Example: [3, A, B, C, D] yields [A, B, C]. A
            /// prefix of 8 or more, or 0, yields an empty payload, which mapResponseEntry reads as
            /// NoResponse. Head throws on an empty frame.
            /// </summary>
            public override IEnumerable<byte> Invoke(IEnumerable<byte> frame)
            {
                byte num = FSharpCollectionsModule.Head(frame);
                if (num <= 7)
                {
                    // Skip and Take are lazy, so the bytes are read only when mapResponseEntry
                    // enumerates the result through ToList; if fewer than num bytes follow the
                    // prefix, Seq.take throws during that enumeration.
                    return FSharpCollectionsModule.Take(num, FSharpCollectionsModule.Skip(1, frame));
                }
                return FSharpCollectionsModule.Empty<byte>();
            }
            internal static readonly TakeDataPayload Instance = new TakeDataPayload();
        }
        /// <summary>
        /// Async body that completes at once with a value already computed, letting
        /// ApplyStatusBinder return its result as an FSharpAsync without doing more work.
        /// </summary>
        [Serializable]
        internal sealed class AsyncResultReturn<a> : FSharpFunc<AsyncActivation<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpResult<Tuple<CANISORequest, ELMCANState>, a> value;
            [DebuggerNonUserCode]
            internal AsyncResultReturn(FSharpResult<Tuple<CANISORequest, ELMCANState>, a> value)
            {
                this.value = value;
            }
            public override AsyncReturn Invoke(AsyncActivation<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>> ctxt)
            {
                return AsyncActivation<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>>.Success(ctxt, value);
            }
        }
        /// <summary>
        /// Continuation run after the send finishes; it always produces Ok of the updated request
        /// paired with the returned state, so a failed send shows up as an error status stamped on
        /// the request, not as an Error result.
        /// </summary>
        [Serializable]
        internal sealed class ApplyStatusBinder<a> : FSharpFunc<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>, FSharpAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>>>
        {
            public CANISORequest req;
            [DebuggerNonUserCode]
            internal ApplyStatusBinder(CANISORequest req)
            {
                this.req = req;
            }
            public override FSharpAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>> Invoke(Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState> sent)
            {
                ELMCANState state = sent.Item2;
                FSharpResult<CANStatus, CANStatus> result = sent.Item1;
                CANISORequest updated;
                // On the error path req.handler is not called; only WithCANStatus is applied to
                // req.
                if (result.IsError)
                {
                    updated = req.WithCANStatus(result.ErrorValue);
                }
                else
                {
                    CANStatus status = result.ResultValue;
                    // req.handler gets the request and the status, and its result then also gets the
                    // status stamped on it.
                    CANISORequest handled = FSharpFunc<CANISORequest, CANStatus>.InvokeFast<CANISORequest>(req.handler, req, status);
                    updated = handled.WithCANStatus(status);
                }
                // The ELMCANState from the send is passed on unchanged, so the caller must carry
                // it into the next request.
                FSharpResult<Tuple<CANISORequest, ELMCANState>, a> value = FSharpResult<Tuple<CANISORequest, ELMCANState>, a>.NewOk(Tuple.Create(updated, state));

                return AsyncPrimitives.MakeAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>>(new AsyncResultReturn<a>(value));
            }
        }
        /// <summary>
        /// Async body that runs computation, hands its result to binder, and continues with the
        /// async that binder returns; this is how the send is chained to ApplyStatusBinder.
        /// </summary>
        [Serializable]
        internal sealed class BindStatusComputation<a> : FSharpFunc<AsyncActivation<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>, FSharpAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>>> binder;
            [DebuggerNonUserCode]
            internal BindStatusComputation(FSharpAsync<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>> computation, FSharpFunc<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>, FSharpAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }
            public override AsyncReturn Invoke(AsyncActivation<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>> ctxt)
            {
                return AsyncPrimitives.Bind<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>, Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>>(ctxt, computation, binder);
            }
        }
        /// <summary>
        /// Delayed body of sendCANISOi; it captures the send function, state and request, and
        /// builds the command and the send pipeline only when invoked.
        /// </summary>
        [Serializable]
        internal sealed class SendIsoCommandStep<a> : FSharpFunc<Unit, FSharpAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>>>
        {
            public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> SendFunc;
            public ELMCANState State;
            public CANISORequest req;
            [DebuggerNonUserCode]
            internal SendIsoCommandStep(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, ELMCANState cs, CANISORequest req)
            {
                this.SendFunc = cf;
                this.State = cs;
                this.req = req;
            }
            public override FSharpAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>> Invoke(Unit unitVar)
            {
                // Header req.sid followed by the req.data bytes, each as two uppercase hex digits.
                // Example: 0x1A then [0xB0] gives "1AB0".
                string cmd = FUtilLib.Parse.bytesToHexStringFmt(FSharpCollectionsModule.Append(Operators.CreateSequence<byte>(FSharpList<byte>.Cons(req.sid, FSharpList<byte>.Empty)), req.data), new PrintfFormat<FSharpFunc<byte, string>, Unit, string, string, byte>("%02X"));

                // The hex string goes out as a CANR_String to req.target; this only builds the
                // async, which runs when the MakeAsync result below is started.
                var pipeline = Sender.sendCANTarget(SendFunc, State, req.target, CANRequest.NewCANR_String(cmd));
                FSharpFunc<Tuple<FSharpResult<CANStatus, CANStatus>, ELMCANState>, FSharpAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>>> binder = new ApplyStatusBinder<a>(req);
                return AsyncPrimitives.MakeAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>>(new BindStatusComputation<a>(pipeline, binder));
            }
        }
        /// <summary>
        /// Same immediate-completion body as AsyncResultReturn, fixed to the concrete result type
        /// that sendCANISO returns.
        /// </summary>
        [Serializable]
        internal sealed class SuccessAsyncReturn : FSharpFunc<AsyncActivation<FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>> value;
            [DebuggerNonUserCode]
            internal SuccessAsyncReturn(FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>> value)
            {
                this.value = value;
            }
            public override AsyncReturn Invoke(AsyncActivation<FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>>> ctxt)
            {
                return AsyncActivation<FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>>>.Success(ctxt, value);
            }
        }
        /// <summary>
        /// Delayed body used for a CANRequest that is not CANR_ISO: it yields Error of
        /// CAN_InvalidCommandRequest with the unchanged state and never calls the send function.
        /// </summary>
        [Serializable]
        internal sealed class InvalidCommandAsync : FSharpFunc<Unit, FSharpAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>>>>
        {
            public ELMCANState State;
            [DebuggerNonUserCode]
            internal InvalidCommandAsync(ELMCANState cs)
            {
                this.State = cs;
            }
            public override FSharpAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>>> Invoke(Unit unitVar)
            {
                FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>> value = FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>>.NewError(Tuple.Create(CANStatus.CAN_InvalidCommandRequest, State));
                return AsyncPrimitives.MakeAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>>>(new SuccessAsyncReturn(value));
            }
        }
        /// <summary>
        /// Classifies one raw frame against req.sid. The positive id is sid with bit 0x40 set: for
        /// sid 0x1A it is 0x5A, so [0x5A, 0xB0, 0x01] becomes Affirmative [0xB0, 0x01].
        /// </summary>
        public static CANISOResponse mapResponseEntry(CANISORequest req, IEnumerable<byte> resp)
        {
            FSharpList<byte> frame = FSharpCollectionsModule.ToList(resp);
            byte positiveId = (byte)(req.sid | 64);
            if (frame.IsEmpty)
            {
                return CANISOResponse.NoResponse;
            }
            // A negative reply is exactly three bytes starting with 127 (0x7F); the third byte is
            // the code and the second is not checked. Example: [0x7F, 0x1A, 0x78] has code 120 and
            // gives InProgress, while any other code goes through
            // CANNotAffirmativeResponse.FromByte. A 0x7F frame of any other length falls through
            // to the checks below.
            if (frame.Length == 3 && frame.Head == 127)
            {
                byte code = frame.Tail.Tail.Head;
                if (code == 120)
                {
                    return CANISOResponse.InProgress;
                }
                return CANISOResponse.NewNotAffirmative(CANNotAffirmativeResponse.FromByte(code));
            }
            if (frame[0] == positiveId)
            {
                // Skip is applied to the original resp, not to frame, so the payload is a lazy
                // view that enumerates resp again each time it is read.
                return CANISOResponse.NewAffirmative(FSharpCollectionsModule.Skip(1, resp));
            }
            return CANISOResponse.MisformedResponse;
        }
        /// <summary>
        /// Stores the classification of every frame on the request and sets IsSuccess from those
        /// classifications.
        /// </summary>
        public static CANISORequest mapResponseToReq(CANISORequest req, FSharpList<IEnumerable<byte>> resp)
        {
            // TailOrNull is null only for the empty F# list: with no frames the responses become
            // empty and IsSuccess keeps whatever value req already had.
            if (resp.TailOrNull == null)
            {
                return req.WithResponses(FSharpCollectionsModule.Empty<CANISOResponse>());
            }
            FSharpList<CANISOResponse> list = FSharpListModule.Map<IEnumerable<byte>, CANISOResponse>(new ResponseMapper(req), resp);
            CANISORequest answered = req.WithResponses(list);
            // IsSuccess is true only when no mapped response has Tag 2 or 4; a single such
            // response among many makes it false. Example: three frames mapping to tags 1, 1 and 2
            // give false.
            if (FSharpListModule.Filter(AffirmativeResponseTest.Instance, list).TailOrNull == null)
            {
                return answered.WithIsSuccess(true);
            }
            return answered.WithIsSuccess(false);
        }
        /// <summary>
        /// Handler for replies used as received: a CAN_ResponseOK status passes its frame list to
        /// mapResponseToReq, and any other status sets IsSuccess false and leaves the responses
        /// untouched.
        /// </summary>
        public static CANISORequest responseGenericHdlr(CANISORequest req, CANStatus status)
        {
            if (status is CANStatus.CAN_ResponseOK ok)
            {
                return mapResponseToReq(req, ok.item);
            }
            return req.WithIsSuccess(false);
        }
        /// <summary>
        /// Works like responseGenericHdlr but first cuts each frame to the bytes its length byte
        /// announces. Example: [3, 0x5A, 0xB0, 0x01, 0x00] becomes [0x5A, 0xB0, 0x01] before
        /// classification.
        /// </summary>
        public static CANISORequest responseBroadcastHdlr(CANISORequest req, CANStatus status)
        {
            if (status is CANStatus.CAN_ResponseOK ok)
            {
                FSharpList<IEnumerable<byte>> item = ok.item;
                FSharpList<IEnumerable<byte>> payloads = FSharpListModule.Map<IEnumerable<byte>, IEnumerable<byte>>(TakeDataPayload.Instance, item);
                return mapResponseToReq(req, payloads);
            }
            return req.WithIsSuccess(false);
        }
        /// <summary>
        /// Wraps SendIsoCommandStep in Delay, so the command is built and sent each time the
        /// returned async is started, not when this is called. The error type a stays open because
        /// this path only ever returns Ok.
        /// </summary>
        internal static FSharpAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>> sendCANISOi<a>(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, ELMCANState cs, CANISORequest req)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<Tuple<CANISORequest, ELMCANState>, a>>(new SendIsoCommandStep<a>(cf, cs, req));
        }
        /// <summary>
        /// Public entry point: only the CANR_ISO case is sent, and any other CANRequest case yields
        /// Error of (CAN_InvalidCommandRequest, cs) without calling cf.
        /// </summary>
        public static FSharpAsync<FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>>> sendCANISO(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, ELMCANState cs, CANRequest cmdiso)
        {
            if (cmdiso is CANRequest.CANR_ISO iso)
            {
                return sendCANISOi<Tuple<CANStatus, ELMCANState>>(cf, cs, iso.item);
            }
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<Tuple<CANISORequest, ELMCANState>, Tuple<CANStatus, ELMCANState>>>(new InvalidCommandAsync(cs));
        }
    }
}
