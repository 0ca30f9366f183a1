using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Tools;

namespace ValleRel.ELM.CAN.GMLAN
{
    [AutoOpen]
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class SecurityAccess
    {
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class SecInfo : IEquatable<SecInfo>, IComparable<SecInfo>, System.IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
        {
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(Sec2ByteDebugTypeProxy))]
            public partial class Sec_2Byte : SecInfo
            {
                /// <summary>
                /// Tag 0 marks the two-byte seed case; comparison and equality follow the tag
                /// order, so Sec_2Byte sorts before Sec_5Byte.
                /// </summary>
                [DebuggerNonUserCode]
                internal Sec_2Byte(BigInteger item)
                    : base(0)
                {
                    this.item = item;
                }

                /// <summary>
                /// The field is BigInteger, so the type itself does not limit the value to two
                /// bytes.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public BigInteger Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }
            }
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(Sec5ByteDebugTypeProxy))]
            public partial class Sec_5Byte : SecInfo
            {
                /// <summary>
                /// Tag 1 marks the five-byte seed case.
                /// </summary>
                [DebuggerNonUserCode]
                internal Sec_5Byte(BigInteger item)
                    : base(1)
                {
                    this.item = item;
                }

                /// <summary>
                /// As with Sec_2Byte, the five-byte width is not enforced by this type.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public BigInteger Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }
            }
        }
    }
}
