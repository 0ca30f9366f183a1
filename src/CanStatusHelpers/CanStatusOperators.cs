/*
 * Implements tag-based hashing and equality for CANStatus values, plus small function objects used
 * with CAN ISO requests: a predicate over CANISOResponse and four factories that each bind a
 * CANTarget. Both hashing and equality switch on the case tag and cast each operand to the
 * matching case class before reading its item. The two must cover the same tags so that equal
 * values hash alike. The comparer passed in is handed down to each item's own hashing or equality.
 */
namespace CanStatusHelpers {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Collections;
  using ValleRel.ELM.CAN;

  internal static class CanStatusOperators {
    /// <summary>
    /// Tags 2 to 6 hash in the same way. Start from the tag number and mix it as (tag &lt;&lt; 6) +
    /// (tag &gt;&gt; 2). Add the item's hash under comp, then add the fixed constant. For tag 2 the
    /// mix is 128 + 0, so the result is -1640531527 + itemHash + 128. Tags 5 and 6 give 320 + 1 and
    /// 384 + 1.
    /// </summary>
    internal static int ComputeHashCode(IEqualityComparer comp, CANStatus @this, Unit unitVar) {
      int num = 0;
      switch (@this.Tag) {
        case 2: {
          CANStatus.CAN_Exception cAN_Exception = (CANStatus.CAN_Exception)@this;
          num = 2;
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Exception>(comp, cAN_Exception.item) + ((num << 6) + (num >> 2)));
          return num;
        }
        case 3: {
          CANStatus.CAN_ResponseRAWOK cAN_ResponseRAWOK = (CANStatus.CAN_ResponseRAWOK)@this;
          num = 3;
          // The string sequence is hashed through the F# generic hash with comp rather than
          // through the sequence's own GetHashCode.
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<string>>(comp, cAN_ResponseRAWOK.item) + ((num << 6) + (num >> 2)));
          return num;
        }
        case 4: {
          CANStatus.CAN_ResponseOK cAN_ResponseOK = (CANStatus.CAN_ResponseOK)@this;
          num = 4;
          // FSharpList hashes itself with the supplied comparer, so its elements are hashed under
          // comp as well.
          num = -1640531527 + (cAN_ResponseOK.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          return num;
        }
        case 5: {
          CANStatus.CAN_AffirmativeResponseOK cAN_AffirmativeResponseOK = (CANStatus.CAN_AffirmativeResponseOK)@this;
          num = 5;
          num = -1640531527 + (cAN_AffirmativeResponseOK.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          return num;
        }
        case 6: {
          CANStatus.CAN_NotAffirmativeResponseOK cAN_NotAffirmativeResponseOK = (CANStatus.CAN_NotAffirmativeResponseOK)@this;
          num = 6;
          num = -1640531527 + (cAN_NotAffirmativeResponseOK.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          return num;
        }
        // Any tag not listed, such as 0 or 1, hashes to its tag value alone. This matches
        // AreEqualWithComparer, which treats same-tag values outside 2 to 6 as equal.
        default:
          return @this._tag;
      }
    }

    /// <summary>
    /// Differing tags return false at once, so the casts below are reached only when both operands
    /// are the same case. Cases 2 and 3 compare items through F# generic equality with comp. Cases
    /// 4 to 6 compare their lists of byte sequences with the list's comparer-taking Equals.
    /// </summary>
    internal static bool AreEqualWithComparer(CANStatus @this, CANStatus that, IEqualityComparer comp, Unit unitVar) {
      int tag = @this._tag;
      int tag2 = that._tag;
      if (tag == tag2) {
        switch (@this.Tag) {
          case 2: {
            CANStatus.CAN_Exception cAN_Exception = (CANStatus.CAN_Exception)@this;
            CANStatus.CAN_Exception cAN_Exception2 = (CANStatus.CAN_Exception)that;
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Exception>(comp, cAN_Exception.item, cAN_Exception2.item);
          }
          case 3: {
            CANStatus.CAN_ResponseRAWOK cAN_ResponseRAWOK = (CANStatus.CAN_ResponseRAWOK)@this;
            CANStatus.CAN_ResponseRAWOK cAN_ResponseRAWOK2 = (CANStatus.CAN_ResponseRAWOK)that;
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<string>>(comp, cAN_ResponseRAWOK.item, cAN_ResponseRAWOK2.item);
          }
          case 4: {
            CANStatus.CAN_ResponseOK cAN_ResponseOK = (CANStatus.CAN_ResponseOK)@this;
            CANStatus.CAN_ResponseOK cAN_ResponseOK2 = (CANStatus.CAN_ResponseOK)that;
            FSharpList<IEnumerable<byte>> item = cAN_ResponseOK.item;
            FSharpList<IEnumerable<byte>> that2 = cAN_ResponseOK2.item;
            return item.Equals(that2, comp);
          }
          case 5: {
            CANStatus.CAN_AffirmativeResponseOK cAN_AffirmativeResponseOK = (CANStatus.CAN_AffirmativeResponseOK)@this;
            CANStatus.CAN_AffirmativeResponseOK cAN_AffirmativeResponseOK2 = (CANStatus.CAN_AffirmativeResponseOK)that;
            FSharpList<IEnumerable<byte>> item2 = cAN_AffirmativeResponseOK.item;
            FSharpList<IEnumerable<byte>> that3 = cAN_AffirmativeResponseOK2.item;
            return item2.Equals(that3, comp);
          }
          case 6: {
            CANStatus.CAN_NotAffirmativeResponseOK cAN_NotAffirmativeResponseOK = (CANStatus.CAN_NotAffirmativeResponseOK)@this;
            CANStatus.CAN_NotAffirmativeResponseOK cAN_NotAffirmativeResponseOK2 = (CANStatus.CAN_NotAffirmativeResponseOK)that;
            FSharpList<IEnumerable<byte>> item3 = cAN_NotAffirmativeResponseOK.item;
            FSharpList<IEnumerable<byte>> that4 = cAN_NotAffirmativeResponseOK2.item;
            return item3.Equals(that4, comp);
          }
          // Same-tag values outside 2 to 6 are equal without further checks, which agrees with the
          // hash that uses only the tag.
          default:
            return true;
        }
      }
      return false;
    }

    [Serializable]
    internal sealed class IsOkResponsePredicate : FSharpFunc<CANISOResponse, bool> {
      internal IsOkResponsePredicate() { }
      /// <summary>
      /// Only tag 1 yields false; every other tag yields true.
      /// </summary>
      public override bool Invoke(CANISOResponse f) { if (f.Tag == 1) { return false; } return true; }
      /// <summary>
      /// The predicate holds no state, so this one shared instance can serve every caller.
      /// </summary>
      internal static readonly IsOkResponsePredicate Default = new IsOkResponsePredicate();
    }

    /// <summary>
    /// Binds a CANTarget so that later calls supply only the service byte, the payload and the
    /// handler. Invoke passes tgt first and then its three arguments, in order, to
    /// CANISORequest.defaultTarget. Factories B, C and D below have the same body.
    /// </summary>
    [Serializable]
    internal sealed class IsoRequestFactoryA : OptimizedClosures.FSharpFunc<byte, FSharpList<byte>, FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>>, CANISORequest> {
      /// <summary>
      /// This field is public and mutable, and Invoke reads it at call time. Assigning a new target
      /// therefore changes every later request built by this instance; the same holds for the other
      /// three factories.
      /// </summary>
      public CANTarget tgt;
      internal IsoRequestFactoryA(CANTarget tgt) { this.tgt = tgt; }
      public override CANISORequest Invoke(byte sid, FSharpList<byte> data, FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>> hdlr) { return CANISORequest.defaultTarget(this.tgt, sid, data, hdlr); }
    }

    [Serializable]
    internal sealed class IsoRequestFactoryB : OptimizedClosures.FSharpFunc<byte, FSharpList<byte>, FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>>, CANISORequest> {
      public CANTarget tgt;
      internal IsoRequestFactoryB(CANTarget tgt) { this.tgt = tgt; }
      public override CANISORequest Invoke(byte sid, FSharpList<byte> data, FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>> hdlr) { return CANISORequest.defaultTarget(this.tgt, sid, data, hdlr); }
    }

    [Serializable]
    internal sealed class IsoRequestFactoryC : OptimizedClosures.FSharpFunc<byte, FSharpList<byte>, FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>>, CANISORequest> {
      public CANTarget tgt;
      internal IsoRequestFactoryC(CANTarget tgt) { this.tgt = tgt; }
      public override CANISORequest Invoke(byte sid, FSharpList<byte> data, FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>> hdlr) { return CANISORequest.defaultTarget(this.tgt, sid, data, hdlr); }
    }

    [Serializable]
    internal sealed class IsoRequestFactoryD : OptimizedClosures.FSharpFunc<byte, FSharpList<byte>, FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>>, CANISORequest> {
      public CANTarget tgt;
      internal IsoRequestFactoryD(CANTarget tgt) { this.tgt = tgt; }
      public override CANISORequest Invoke(byte sid, FSharpList<byte> data, FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>> hdlr) { return CANISORequest.defaultTarget(this.tgt, sid, data, hdlr); }
    }
  }
}
