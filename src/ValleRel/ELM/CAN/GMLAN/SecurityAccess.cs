/*
 * Holds a security-access seed as one of two cases, a 2-byte seed or a 5-byte seed, each carrying
 * a BigInteger and created from outside only through the NewSec_2Byte and NewSec_5Byte factories.
 * The base class stores an integer tag that the subclass constructors set to 0 or 1, and SeedValue
 * reads the payload from whichever case the instance is. Equality, hashing and ordering all
 * combine the tag with the seed, so two cases holding the same number stay different values. The
 * debugger proxies and display method only present the same data for inspection.
 */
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
            /// <summary>
            /// Set once by the subclass constructors: 0 means Sec_2Byte and 1 means Sec_5Byte.
            /// Every comparison and hash reads it before the seed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            [DebuggerNonUserCode]
            internal SecInfo(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag => _tag;

            /// <summary>
            /// Relies on each instance being one of the two subclasses, because anything that is
            /// not Sec_2Byte is cast to Sec_5Byte, and that cast throws for any other type.
            /// </summary>
            internal BigInteger SeedValue => this is Sec_2Byte s2 ? s2.item : ((Sec_5Byte)this).item;

            /// <summary>
            /// Renders the value through the F# structured "%A" formatter with the given flags, so
            /// the debugger shows the case and its seed.
            /// </summary>
            [SpecialName]
            internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SecInfo, string>>(new PrintfFormat<FSharpFunc<SecInfo, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

            /// <summary>
            /// The constructors are internal, so these factories are the only way to build a value
            /// from outside. They do not check the seed's width.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static SecInfo NewSec_2Byte(BigInteger item) => new Sec_2Byte(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static SecInfo NewSec_5Byte(BigInteger item) => new Sec_5Byte(item);

            /// <summary>
            /// Cases order by tag, so every 2-byte seed sorts before every 5-byte seed; equal tags
            /// order by the seed value.
            /// </summary>
            public int CompareTo(SecInfo obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

            /// <summary>
            /// Casts before comparing, so an argument that is not a SecInfo throws
            /// InvalidCastException instead of returning a result.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((SecInfo)obj);

            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                SecInfo other = (SecInfo)obj;
                // A null argument sorts below any instance, so the result is 1.
                if (other == null) return 1;
                // The tag decides first. Comparing Sec_2Byte(65535) with Sec_5Byte(1) returns -1
                // because tag 0 is below tag 1, whatever the seeds are.
                if (_tag != other._tag) return _tag < other._tag ? -1 : 1;
                // Only reached when the tags are equal, so both seeds come from the same case and
                // are compared through the supplied comparer.
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, SeedValue, other.SeedValue);
            }

            /// <summary>
            /// The tag term is (tag &lt;&lt; 6) + (tag &gt;&gt; 2), which gives 0 for Sec_2Byte and
            /// 64 + 0 = 64 for Sec_5Byte. Equal seeds in different cases therefore get different
            /// tag terms, and the fixed constant is added on top.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp) =>
                -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, SeedValue) + ((_tag << 6) + (_tag >> 2)));

            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Returns false for null or any other type. Otherwise the tags must match before the
            /// comparer checks the seeds.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp) =>
                obj is SecInfo other && _tag == other._tag && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, SeedValue, other.SeedValue);

            /// <summary>
            /// Gives false for null, then requires matching tags before comparing the seeds with
            /// BigInteger.Equals.
            /// </summary>
            public bool Equals(SecInfo obj) => obj != null && _tag == obj._tag && SeedValue.Equals(obj.SeedValue);

            public sealed override bool Equals(object obj) => obj is SecInfo other && Equals(other);

            /// <summary>
            /// A view used only by the debugger. It exposes the seed as Item while the backing
            /// field stays hidden, and it does not change the value.
            /// </summary>
            [SpecialName]
            internal class Sec2ByteDebugTypeProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Sec_2Byte _obj;

                [DebuggerNonUserCode]
                public Sec2ByteDebugTypeProxy(Sec_2Byte obj) => _obj = obj;

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public BigInteger Item => _obj.item;
            }

            [SpecialName]
            internal class Sec5ByteDebugTypeProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Sec_5Byte _obj;

                [DebuggerNonUserCode]
                public Sec5ByteDebugTypeProxy(Sec_5Byte obj) => _obj = obj;

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public BigInteger Item => _obj.item;
            }

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(Sec2ByteDebugTypeProxy))]
            public partial class Sec_2Byte : SecInfo
            {
                /// <summary>
                /// Readonly, so the seed is fixed at construction. SeedValue, Item and the proxy
                /// all read this one field.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly BigInteger item;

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
                /// Plays the same role as in Sec_2Byte. The tag passed to the base constructor, not
                /// this field, tells the two cases apart.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly BigInteger item;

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
