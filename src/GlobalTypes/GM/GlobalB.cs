/*
 * Orders two ECUIDInfo values field by field: the unsigned bj, then the uint array bk, then
 * strings bl and bm, then the byte array bn. Each stage returns as soon as it finds a difference,
 * so a later field only breaks ties among earlier ones. The first method compares arrays with the
 * F# generic comparer. The second uses a caller-supplied IComparer for both array stages.
 */
namespace GlobalTypes.GM
{
    using System.Collections;
    using System.Diagnostics;
    using Microsoft.FSharp.Core;

    internal static class GlobalB
    {
        [DebuggerNonUserCode]
        internal static int CompareEcuIdInfo(PELVALIN.GM.GlobalB.ECUIDInfo @this, PELVALIN.GM.GlobalB.ECUIDInfo obj, Unit unitVar) {
            uint leftId = @this.bj;
            uint rightId = obj.bj;
            int idResult;
            // Testing with < and > yields -1, 0 or 1 directly; subtracting uints would wrap, for
            // example 0 - 1 becomes 4294967295.
            if (leftId < rightId) {
                idResult = -1;
            } else {
                idResult = leftId > rightId ? 1 : 0;
            }

            if (idResult < 0) {
                return idResult;
            }

            if (idResult > 0) {
                return idResult;
            }

            // The uint arrays are compared structurally by the generic comparer, not by reference.
            int valuesResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<uint[]>(
                LanguagePrimitives.GenericComparer, @this.bk, obj.bk);
            if (valuesResult < 0) {
                return valuesResult;
            }

            if (valuesResult > 0) {
                return valuesResult;
            }

            // Ordinal comparison uses UTF-16 code unit values with no culture rules, and a null
            // string sorts before any non-null one.
            int firstTextResult = string.CompareOrdinal(@this.bl, obj.bl);
            if (firstTextResult < 0) {
                return firstTextResult;
            }

            if (firstTextResult > 0) {
                return firstTextResult;
            }

            int secondTextResult = string.CompareOrdinal(@this.bm, obj.bm);
            if (secondTextResult < 0) {
                return secondTextResult;
            }

            if (secondTextResult > 0) {
                return secondTextResult;
            }

            // This result is returned unchanged, so the whole comparison gives 0 only when all
            // five fields match.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(LanguagePrimitives.GenericComparer, @this.bn, obj.bn);
        }

        [DebuggerNonUserCode]
        internal static int CompareEcuIdInfoWith(
            IComparer comp, PELVALIN.GM.GlobalB.ECUIDInfo @this, PELVALIN.GM.GlobalB.ECUIDInfo obj, Unit unitVar) {
            uint leftId = @this.bj;
            uint rightId = obj.bj;
            int idResult;
            if (leftId < rightId) {
                idResult = -1;
            } else {
                idResult = leftId > rightId ? 1 : 0;
            }

            if (idResult < 0) {
                return idResult;
            }

            if (idResult > 0) {
                return idResult;
            }

            // Only the two array stages use comp.
            int valuesResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<uint[]>(comp, @this.bk,
                obj.bk);
            if (valuesResult < 0) {
                return valuesResult;
            }

            if (valuesResult > 0) {
                return valuesResult;
            }

            // The strings stay ordinal whatever comparer is passed.
            int firstTextResult = string.CompareOrdinal(@this.bl, obj.bl);
            if (firstTextResult < 0) {
                return firstTextResult;
            }

            if (firstTextResult > 0) {
                return firstTextResult;
            }

            int secondTextResult = string.CompareOrdinal(@this.bm, obj.bm);
            if (secondTextResult < 0) {
                return secondTextResult;
            }

            if (secondTextResult > 0) {
                return secondTextResult;
            }

            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(comp, @this.bn,
                obj.bn);
        }
    }
}
