/*
 * Converts any sequence of key-value pairs, such as a Dictionary, into an immutable F# map by
 * turning each pair into a tuple with one cached, stateless converter.
 */
namespace FSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

[CompilationMapping(SourceConstructFlags.Module)]
public static class Map
{
    public static FSharpMap<a, b> ofIDictionary<a, b> (IEnumerable<KeyValuePair<a, b>> dictionary) {
        // OfSeq adds the tuples in sequence order, so for a repeated key the last pair wins.
        return MapModule.OfSeq<a, b>(
        SeqModule.Map<KeyValuePair<a, b>,Tuple<a, b>>(
        Map.KeyValueToTuple<a,b>.Instance,
        dictionary));
    }

    [Serializable]
    internal sealed class KeyValueToTuple<a,b>: FSharpFunc<KeyValuePair<a,b>,Tuple<a,b>>
    {
        public override Tuple<a, b> Invoke(KeyValuePair<a, b> keyValuePair) {
            return Operators.KeyValuePattern<a, b>
               (keyValuePair);
        }

        [DebuggerNonUserCode()]
        internal KeyValueToTuple() {
        }

        internal static readonly Map.KeyValueToTuple<a,b> Instance = new Map.KeyValueToTuple<a,b>();
    }
}
