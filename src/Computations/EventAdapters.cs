/*
 * Lets a curried F# function, taking a sender and then event arguments, be called as an ordinary
 * two-argument handler through HandlerAdapter.Invoke.
 */
namespace Computations;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using FSharp.Extensions;

internal static class EventAdapters
{
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName()]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class HandlerAdapter<a>
    {
        internal void Invoke(object sender, a args) {
            // InvokeFast applies both arguments in one call when the stored closure supports it,
            // and the Unit result is discarded.
            FSharpFunc<object, a>.InvokeFast<Unit>(
        handler,
        sender,
        args);
        }

        public HandlerAdapter(FSharpFunc<object,FSharpFunc<a,Unit>> handler) {
            this.handler = handler;
        }

        public FSharpFunc<object,FSharpFunc<a,Unit>> handler;
    }
}
