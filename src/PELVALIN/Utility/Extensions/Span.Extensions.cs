/*
 * Span helpers that join two spans and decode bytes as ASCII text. Each one copies its input into
 * a new array, so the result never shares memory with the spans passed in.
 */
using System.Text;

namespace PELVALIN.Utility.Extensions
{
    public static class SpanExtensions
    {
        public static Span<T> Concat<T>(this Span<T> span, Span<T> otherSpan)
        {
            var sArray = span.ToArray();
            var otherArray = otherSpan.ToArray();

            // For example, [1, 2] joined with [3] gives a new span [1, 2, 3].
            return new Span<T>(Enumerable.Concat(sArray, otherArray).ToArray());
        }

        public static ReadOnlySpan<T> Concat<T>(this ReadOnlySpan<T> span, ReadOnlySpan<T> otherSpan)
        {
            var sArray = span.ToArray();
            var otherArray = otherSpan.ToArray();

            return new ReadOnlySpan<T>(Enumerable.Concat(sArray, otherArray).ToArray());
        }

        public static string ToASCIIString(this Span<byte> span)
        {
            // Bytes above 0x7F cannot be ASCII and decode as '?'.
            return Encoding.ASCII.GetString(span.ToArray());
        }

        public static string ToASCIIString(this ReadOnlySpan<byte> span)
        {
            return Encoding.ASCII.GetString(span.ToArray());
        }
    }
}
