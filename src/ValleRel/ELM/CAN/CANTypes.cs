/*
 * Defines the values that CAN request code passes around: an outcome union for a request
 * (CANStatus), request and target unions, an immutable service-request record, a response union
 * and two small result records for the reply parsers. Each union has a base class with one static
 * factory or shared instance per case, and a nested subclass that holds the payload for each case
 * that has one. A CANISORequest carries a handler that takes the request and the status of the
 * send and returns the next request, built through the With methods because every field is
 * readonly. Only CANStatus declares value equality; the other unions compare by reference, so
 * their payload-less cases match only because each is one shared instance. BigTransferResult
 * returns the remaining lines as a CANStatus, the same type removeBigTransfer takes, so that
 * status can be passed to it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace ValleRel.ELM.CAN;

/// <summary>
/// Outcome of a CAN request. Payload-less cases share one instance per tag; equality and hashing
/// are CanStatusOperators.AreEqualWithComparer / ComputeHashCode.
/// </summary>
[Serializable]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public class CANStatus : IEquatable<CANStatus>, IStructuralEquatable {
  /// <summary>
  /// Case number 0-11; each payload case passes its own number through base(n), and it must equal
  /// the UnionCase number on the matching factory or property, since Tag and the IsCAN_ tests read
  /// only this field.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal readonly int _tag;

  /// <summary>
  /// Shared instances for the seven payload-less cases (tags 0, 1 and 7-11); the static properties
  /// return these same objects, so two CAN_NoData values are one reference.
  /// </summary>
  internal static readonly CANStatus _unique_CAN_Unknown = new(0);
  internal static readonly CANStatus _unique_CAN_InvalidResponse = new(1);
  internal static readonly CANStatus _unique_CAN_BusTimeout = new(7);
  internal static readonly CANStatus _unique_CAN_NoCANResponse = new(8);
  internal static readonly CANStatus _unique_CAN_InvalidCommandRequest = new(9);
  internal static readonly CANStatus _unique_CAN_NoData = new(10);
  internal static readonly CANStatus _unique_CAN_Error = new(11);

  /// <summary>
  /// Internal, so code outside this assembly cannot make new cases; it must use the static
  /// factories and properties.
  /// </summary>
  [DebuggerNonUserCode]
  internal CANStatus(int _tag) => this._tag = _tag;

  /// <summary>
  /// Lets callers switch on the case without type tests; e.g. a value from NewCAN_ResponseOK
  /// reports 4.
  /// </summary>
  public int Tag => _tag;

  public static CANStatus CAN_Unknown { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_CAN_Unknown; }
  public static CANStatus CAN_InvalidResponse { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => _unique_CAN_InvalidResponse; }
  /// <summary>
  /// Unlike the payload-less cases, each call allocates a new object, so compare these with Equals,
  /// not by reference.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
  public static CANStatus NewCAN_Exception(Exception item) => new CAN_Exception(item);
  [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
  public static CANStatus NewCAN_ResponseRAWOK(IEnumerable<string> item) => new CAN_ResponseRAWOK(item);
  [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
  public static CANStatus NewCAN_ResponseOK(FSharpList<IEnumerable<byte>> item) => new CAN_ResponseOK(item);
  public static CANStatus CAN_BusTimeout { [CompilationMapping(SourceConstructFlags.UnionCase, 7)] get => _unique_CAN_BusTimeout; }
  public static CANStatus CAN_NoCANResponse { [CompilationMapping(SourceConstructFlags.UnionCase, 8)] get => _unique_CAN_NoCANResponse; }
  public static CANStatus CAN_InvalidCommandRequest { [CompilationMapping(SourceConstructFlags.UnionCase, 9)] get => _unique_CAN_InvalidCommandRequest; }
  /// <summary>"NO DATA": the request went out and no controller answered.</summary>
  public static CANStatus CAN_NoData { [CompilationMapping(SourceConstructFlags.UnionCase, 10)] get => _unique_CAN_NoData; }
  /// <summary>"CAN ERROR": the adapter could not put the frame on the bus.</summary>
  public static CANStatus CAN_Error { [CompilationMapping(SourceConstructFlags.UnionCase, 11)] get => _unique_CAN_Error; }

  /// <summary>
  /// Only tags 2 and 3 have Is tests here; other cases are told apart by Tag or by a type test such
  /// as status is CANStatus.CAN_ResponseOK ok.
  /// </summary>
  public bool IsCAN_Exception => _tag == 2;
  public bool IsCAN_ResponseRAWOK => _tag == 3;

  /// <summary>
  /// The debugger display and ToString both format the value with F#'s structured %A printing, so
  /// the text shows the case name followed by its payload.
  /// </summary>
  [SpecialName]
  internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CANStatus, string>>(new PrintfFormat<FSharpFunc<CANStatus, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

  public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CANStatus, string>>(new PrintfFormat<FSharpFunc<CANStatus, string>, Unit, string, string, CANStatus>("%+A")).Invoke(this);

  /// <summary>
  /// Hashing uses GenericEqualityComparer, while the typed Equals uses GenericEqualityERComparer;
  /// both pass through CanStatusOperators, whose rules decide which payloads count as equal.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) => CanStatusHelpers.CanStatusOperators.ComputeHashCode(comp, this, null);
  public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
  /// <summary>
  /// Returns false for null or for any object that is not a CANStatus, without calling the
  /// comparer.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) => obj is CANStatus that && CanStatusHelpers.CanStatusOperators.AreEqualWithComparer(this, that, comp, null);
  public bool Equals(CANStatus obj) => obj != null && CanStatusHelpers.CanStatusOperators.AreEqualWithComparer(this, obj, LanguagePrimitives.GenericEqualityERComparer, null);
  /// <summary>
  /// Sealed, like GetHashCode, so every case class inherits this one definition of equality.
  /// </summary>
  public sealed override bool Equals(object obj) => obj is CANStatus that && Equals(that);

  [Serializable]
  [SpecialName]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public class CAN_Exception : CANStatus {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly Exception item;
    /// <summary>
    /// Tag 2 matches IsCAN_Exception and the UnionCase number on NewCAN_Exception.
    /// </summary>
    internal CAN_Exception(Exception item) : base(2) => this.item = item;
    [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
    public Exception Item => item;
  }

  [Serializable]
  [SpecialName]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public class CAN_ResponseRAWOK : CANStatus {
    /// <summary>
    /// Reply lines that have not been parsed yet. removeBigTransfer reads them through
    /// Util.unwrapRawResponse and returns the lines left after a transfer as a new case of this
    /// kind.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly IEnumerable<string> item;
    /// <summary>
    /// The sequence is kept by reference, so a lazy sequence is enumerated again each time Item is
    /// read.
    /// </summary>
    internal CAN_ResponseRAWOK(IEnumerable<string> item) : base(3) => this.item = item;
    [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
    public IEnumerable<string> Item => item;
  }

  [Serializable]
  [SpecialName]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public class CAN_ResponseOK : CANStatus {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly FSharpList<IEnumerable<byte>> item;
    /// <summary>
    /// Tag 4; the list is immutable, but each inner byte sequence is stored as it was given.
    /// </summary>
    internal CAN_ResponseOK(FSharpList<IEnumerable<byte>> item) : base(4) => this.item = item;
    [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
    public FSharpList<IEnumerable<byte>> Item => item;
  }

  [Serializable]
  [SpecialName]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public class CAN_AffirmativeResponseOK : CANStatus {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly FSharpList<IEnumerable<byte>> item;
    /// <summary>
    /// Only this internal constructor makes tag 5, so only code in this assembly can create this
    /// case.
    /// </summary>
    internal CAN_AffirmativeResponseOK(FSharpList<IEnumerable<byte>> item) : base(5) => this.item = item;
    [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
    public FSharpList<IEnumerable<byte>> Item => item;
  }

  [Serializable]
  [SpecialName]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public class CAN_NotAffirmativeResponseOK : CANStatus {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly FSharpList<IEnumerable<byte>> item;
    /// <summary>
    /// Tag 6, built the same way as tag 5 and kept as a separate case so that callers can tell the
    /// two apart by Tag or by type.
    /// </summary>
    internal CAN_NotAffirmativeResponseOK(FSharpList<IEnumerable<byte>> item) : base(6) => this.item = item;
    [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
    public FSharpList<IEnumerable<byte>> Item => item;
  }
}

/// <summary>
/// Has no Tag, so callers tell the two cases apart by type test, e.g. req is CANRequest.CANR_ISO
/// iso.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
public abstract class CANRequest {
  /// <summary>
  /// The internal constructor closes the case set: outside code can make requests only through the
  /// two New factories.
  /// </summary>
  internal CANRequest() { }

  [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
  public static CANRequest NewCANR_String(string item) => new CANR_String(item);
  [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
  public static CANRequest NewCANR_ISO(CANISORequest item) => new CANR_ISO(item);

  [Serializable]
  [SpecialName]
  public class CANR_String : CANRequest {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly string item;
    internal CANR_String(string item) => this.item = item;
    [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
    public string Item => item;
  }

  [Serializable]
  [SpecialName]
  public class CANR_ISO : CANRequest {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly CANISORequest item;
    internal CANR_ISO(CANISORequest item) => this.item = item;
    [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
    public CANISORequest Item => item;
  }
}

/// <summary>
/// Where a request goes: one controller (the state's direct function moves the adapter to it), or
/// the GM broadcast (the state's broadcast function, raw CAN with the FE0n prefix).
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
public abstract class CANTarget {
  /// <summary>
  /// The one broadcast instance. _TGT_GM_Broadcast is internal, so outside code reaches it only
  /// through TGT_GM_Broadcast, and because CANTarget declares no Equals, tgt ==
  /// CANTarget.TGT_GM_Broadcast is a valid test.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly CANTarget _unique_TGT_GM_Broadcast = new _TGT_GM_Broadcast();

  internal CANTarget() { }

  /// <summary>
  /// Allocates a new object on each call, and equality is by reference, so two direct targets to
  /// the same ECUTarget are not equal.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
  public static CANTarget NewTGT_Direct(ECUTarget item) => new TGT_Direct(item);

  public static CANTarget TGT_GM_Broadcast { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => _unique_TGT_GM_Broadcast; }

  [Serializable]
  [SpecialName]
  public class TGT_Direct : CANTarget {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly ECUTarget item;
    internal TGT_Direct(ECUTarget item) => this.item = item;
    [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
    public ECUTarget Item => item;
  }

  [Serializable]
  [SpecialName]
  internal class _TGT_GM_Broadcast : CANTarget {
    internal _TGT_GM_Broadcast() { }
  }
}

/// <summary>
/// A service request: its target, service byte sid, data bytes, the responses, success flag, the
/// response handler (given the request and the send status) and the last status.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class CANISORequest {
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly CANTarget targetValue;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly byte sidValue;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly IEnumerable<byte> dataValue;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly IEnumerable<CANISOResponse> responsesValue;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly bool isSuccessValue;
  /// <summary>
  /// Curried: handler.Invoke(request).Invoke(status) gives the next request. The With methods below
  /// build that request from the one passed in and leave the original unchanged.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>> handlerValue;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly CANStatus statusValue;

  /// <summary>
  /// Stores every argument as given. The data and responses sequences are kept by reference, so a
  /// lazy or mutable sequence passed here is read each time its property is read.
  /// </summary>
  public CANISORequest(CANTarget target, byte sid, IEnumerable<byte> data, IEnumerable<CANISOResponse> responses, bool isSuccess, FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>> handler, CANStatus status) {
    targetValue = target;
    sidValue = sid;
    dataValue = data;
    responsesValue = responses;
    isSuccessValue = isSuccess;
    handlerValue = handler;
    statusValue = status;
  }

  /// <summary>
  /// The lowercase names follow the record fields, and the CompilationMapping numbers 0-6 give the
  /// order of the constructor parameters.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Field, 0)] public CANTarget target => targetValue;
  [CompilationMapping(SourceConstructFlags.Field, 1)] public byte sid => sidValue;
  [CompilationMapping(SourceConstructFlags.Field, 2)] public IEnumerable<byte> data => dataValue;
  [CompilationMapping(SourceConstructFlags.Field, 3)] public IEnumerable<CANISOResponse> responses => responsesValue;
  [CompilationMapping(SourceConstructFlags.Field, 4)] public bool isSuccess => isSuccessValue;
  [CompilationMapping(SourceConstructFlags.Field, 5)] public FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>> handler => handlerValue;
  [CompilationMapping(SourceConstructFlags.Field, 6)] public CANStatus status => statusValue;

  /// <summary>
  /// Each With method copies the other six fields into a new record and changes one; e.g.
  /// req.WithCANStatus(CANStatus.CAN_NoData) keeps the target, sid, data, responses, flag and
  /// handler.
  /// </summary>
  public CANISORequest WithCANStatus(CANStatus st) => new(targetValue, sidValue, dataValue, responsesValue, isSuccessValue, handlerValue, st);
  public CANISORequest WithResponses(IEnumerable<CANISOResponse> rs) => new(targetValue, sidValue, dataValue, rs, isSuccessValue, handlerValue, statusValue);
  public CANISORequest WithIsSuccess(bool ok) => new(targetValue, sidValue, dataValue, responsesValue, ok, handlerValue, statusValue);

  /// <summary>
  /// A fresh request to tgt: no responses yet, not successful, status CAN_Unknown.
  /// </summary>
  public static CANISORequest defaultTarget(CANTarget tgt, byte sid, FSharpList<byte> data, FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>> hdlr) =>
    new(tgt, sid, data, SeqModule.Empty<CANISOResponse>(), false, hdlr, CANStatus.CAN_Unknown);
}

/// <summary>
/// One answer to a service request, as ISOSender.mapResponseEntry reads it.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
public abstract class CANISOResponse {
  /// <summary>
  /// Shared instances for the three payload-less cases. The properties below return only these, so
  /// r == CANISOResponse.InProgress works as a reference test.
  /// </summary>
  internal static readonly CANISOResponse _unique_NoResponse = new _NoResponse();
  internal static readonly CANISOResponse _unique_InProgress = new _InProgress();
  internal static readonly CANISOResponse _unique_MisformedResponse = new _MisformedResponse();

  internal CANISOResponse() { }

  public static CANISOResponse NoResponse { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_NoResponse; }
  public static CANISOResponse InProgress { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => _unique_InProgress; }
  [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
  public static CANISOResponse NewNotAffirmative(CANNotAffirmativeResponse item) => new NotAffirmative(item);
  [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
  public static CANISOResponse NewAffirmative(IEnumerable<byte> item) => new Affirmative(item);
  public static CANISOResponse MisformedResponse { [CompilationMapping(SourceConstructFlags.UnionCase, 4)] get => _unique_MisformedResponse; }

  /// <summary>
  /// Computed by type test rather than from a stored field. _NoResponse is not listed and falls
  /// through to the default, giving 0. The order of the arms does not matter, because every case
  /// class derives directly from CANISOResponse.
  /// </summary>
  public int Tag => this switch { _InProgress => 1, NotAffirmative => 2, Affirmative => 3, _MisformedResponse => 4, _ => 0 };

  /// <summary>
  /// Internal, so the three payload-less cases can be had only through the shared properties.
  /// </summary>
  [Serializable] [SpecialName] internal class _NoResponse : CANISOResponse { }
  [Serializable] [SpecialName] internal class _InProgress : CANISOResponse { }
  [Serializable] [SpecialName] internal class _MisformedResponse : CANISOResponse { }

  [Serializable]
  [SpecialName]
  public class NotAffirmative : CANISOResponse {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly CANNotAffirmativeResponse item;
    /// <summary>
    /// No Equals is declared, so two NotAffirmative values with the same code are different
    /// objects; compare their Item.Item bytes instead.
    /// </summary>
    internal NotAffirmative(CANNotAffirmativeResponse item) => this.item = item;
    [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
    public CANNotAffirmativeResponse Item => item;
  }

  [Serializable]
  [SpecialName]
  public class Affirmative : CANISOResponse {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly IEnumerable<byte> item;
    /// <summary>
    /// Keeps the byte sequence as passed, with no copy and no length check.
    /// </summary>
    internal Affirmative(IEnumerable<byte> item) => this.item = item;
    [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
    public IEnumerable<byte> Item => item;
  }
}

/// <summary>
/// The code of a negative response (7F, service, code).
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
public class CANNotAffirmativeResponse {
  /// <summary>
  /// Stored without a range check, so any byte from 0x00 to 0xFF is accepted.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal readonly byte item;

  /// <summary>
  /// FromByte is the public way in and allocates on every call; with no Equals declared, compare
  /// Item rather than the objects.
  /// </summary>
  internal CANNotAffirmativeResponse(byte item) => this.item = item;

  [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
  public byte Item => item;

  /// <summary>
  /// The third byte of a negative response. 0x78 (pending) never gets here: mapResponseEntry
  /// reads it as InProgress.
  /// </summary>
  public static CANNotAffirmativeResponse FromByte(byte code) => new(code);
}

/// <summary>
/// What RegularTransfer.processRegularResponse gives back: the bytes of the first line, and the
/// lines left.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class RegularTransferResult<a, b> {
  /// <summary>
  /// In processRegularResponse, a holds the bytes of the first reply line and b holds the lines
  /// after it.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly a bytesValue;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly b responseValue;

  public RegularTransferResult(a bytes, b response) {
    bytesValue = bytes;
    responseValue = response;
  }

  [CompilationMapping(SourceConstructFlags.Field, 0)] public a bytes => bytesValue;
  [CompilationMapping(SourceConstructFlags.Field, 1)] public b response => responseValue;
}

/// <summary>
/// What BigTransfer.removeBigTransfer gives back: the payload of one multi-frame transfer, and the
/// status holding the lines left.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class BigTransferResult<a, b> {
  /// <summary>
  /// In removeBigTransfer, a is FSharpOption&lt;IEnumerable&lt;byte&gt;&gt; and b is CANStatus.
  /// When no complete transfer is found, a is null (None) and b is the input status unchanged;
  /// otherwise a is Some payload and b is CAN_ResponseRAWOK with the lines after the frames.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly a bigresponseValue;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly b responseValue;

  public BigTransferResult(a bigresponse, b response) {
    bigresponseValue = bigresponse;
    responseValue = response;
  }

  /// <summary>
  /// E.g. a header line "014" announces 0x14 = 20 bytes. Frame lines are read until 20 bytes are
  /// gathered, and any extra bytes in the last frame are cut off. If the frames stop at 18 bytes,
  /// this is None.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Field, 0)] public a bigresponse => bigresponseValue;
  [CompilationMapping(SourceConstructFlags.Field, 1)] public b response => responseValue;
}
