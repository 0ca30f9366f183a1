/*
 * Engine contract: Start takes unit and gives an async Result; Conclude is an async.
 */
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace ValleRel;


[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IUDSLoggerEngine
{
    FSharpFunc<Unit, FSharpAsync<FSharpResult<Unit, UDSLoggerResult>>> Start { get; }

    FSharpAsync<Unit> Conclude { get; }
}
