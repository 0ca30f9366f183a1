namespace PELVALIN.GM
{
    using System;
    using System.Collections;
    using Microsoft.FSharp.Core;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class GlobalB
    {
        /// <summary>
        /// An ECU's identity record. It orders field by field through GlobalTypes.GM.GlobalB (bj,
        /// then bk, bl, bm and bn); a null record sorts before any other.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class ECUIDInfo : IComparable<ECUIDInfo>, IStructuralComparable
        {
            internal readonly uint bj;
            internal readonly uint[] bk;
            internal readonly string bl;
            internal readonly string bm;
            internal readonly byte[] bn;

            public ECUIDInfo(uint bj, uint[] bk, string bl, string bm, byte[] bn)
            {
                this.bj = bj;
                this.bk = bk;
                this.bl = bl;
                this.bm = bm;
                this.bn = bn;
            }

            public int CompareTo(ECUIDInfo obj) => obj == null ? 1 : global::GlobalTypes.GM.GlobalB.CompareEcuIdInfo(this, obj, null);

            public int CompareTo(object obj, IComparer comp) => obj == null ? 1 : global::GlobalTypes.GM.GlobalB.CompareEcuIdInfoWith(comp, this, (ECUIDInfo)obj, null);
        }
    }
}
