/*
 * Creates one shared ResultBuilder and one AsyncResultBuilder in the static constructor, which
 * runs before either field is first read, and keeps an integer counter; the debugger attributes
 * hide all three fields from variable views.
 */
namespace Computations;
using System.Diagnostics;
using FSharp.Extensions.ResultComputations;

internal static class ComputationBuilders
{
    static ComputationBuilders() {
        ResultBuilderInstance = new ResultBuilder();
        AsyncResultBuilderInstance = new AsyncResultBuilder();
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly ResultBuilder ResultBuilderInstance;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly AsyncResultBuilder AsyncResultBuilderInstance;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int Counter;
}
