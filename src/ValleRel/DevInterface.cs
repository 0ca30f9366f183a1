using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace ValleRel
{
    /// <summary>
    /// The adapter seen through the two Devbus functions that read a character and write a line.
    /// </summary>
    [Serializable]
    public class DevInterface
    {
        internal FSharpFunc<CancellationToken, FSharpAsync<char>> readChar;

        internal FSharpFunc<CancellationToken, FSharpFunc<string, FSharpAsync<Unit>>> writeLine;

        public DevInterface(FSharpFunc<CancellationToken, FSharpAsync<char>> read, FSharpFunc<CancellationToken, FSharpFunc<string, FSharpAsync<Unit>>> write)
        {
            this.readChar = read;
            this.writeLine = write;
        }

        /// <summary>
        /// Writes cmd and reads the reply lines up to the prompt, all within timeout milliseconds;
        /// the echo and STOPPED lines are stripped.
        /// </summary>
        public FSharpAsync<FSharpResult<FSharpList<string>, Exception>> writeCmdReadToReady(int timeout, string cmd) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new CanStatusHelpers.CommandHelpers.TimedCommand(this, timeout, CanStatusHelpers.CommandHelpers.AlwaysFalse.Instance, CanStatusHelpers.CommandHelpers.DoNothing.Instance, cmd));
    }

    /// <summary>
    /// Gives the command function cf that the adapter commands take.
    /// </summary>
    [Serializable]
    public class CommandFunction
    {
        internal DevInterface dev;

        public CommandFunction(DevInterface dev)
        {
            this.dev = dev;
        }

        public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> Std(int timeout) =>
            new CanStatusHelpers.AsyncCommands.ReadReadyCommand(timeout, this.dev);
    }
}
