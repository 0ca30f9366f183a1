/*
 * Supplies the steps of a timed write-then-read exchange with a device, plus some constant helper
 * functions. TimedCommand creates a CancellationTokenSource that cancels after timeout
 * milliseconds and hands it to WriteAndReadWithCancel. That class writes cmd, reads until ready
 * through ReadUntilReadyAbortable, strips the command echo with StripCommandEcho and then strips
 * stopped markers with StripStoppedResponse. Using disposes the shared token source when the
 * exchange ends. AlwaysFalse and NeverMatches return false for any string, DoNothing and NoOp
 * return Unit with no effect, and WriteInterrupt writes an empty string under a given token.
 */
using System;

namespace CanStatusHelpers
{
    /// <summary>
    /// Each class is a function object. The stateless ones expose a shared Instance, created in
    /// their static constructor.
    /// </summary>
    internal static class CommandHelpers
    {
        /// <summary>
        /// Returns false for every string, null included. Its string-to-bool type fits the
        /// Predicate slot of the reading classes below.
        /// </summary>
        [Serializable]
        internal sealed class AlwaysFalse : Microsoft.FSharp.Core.FSharpFunc<string, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AlwaysFalse()
            {
            }

            public override bool Invoke(string s)
            {
                return false;
            }

            internal static readonly AlwaysFalse Instance;

            static AlwaysFalse()
            {
                Instance = new AlwaysFalse();
            }
        }

        /// <summary>
        /// Callback that returns null, the runtime form of Unit, and has no side effect. Its type
        /// matches the Callback fields below.
        /// </summary>
        [Serializable]
        internal sealed class DoNothing : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DoNothing()
            {
            }

            public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit unit)
            {
                return null;
            }

            internal static readonly DoNothing Instance;

            static DoNothing()
            {
                Instance = new DoNothing();
            }
        }

        /// <summary>
        /// Same behaviour as AlwaysFalse: it returns false for any input.
        /// </summary>
        [Serializable]
        internal sealed class NeverMatches : Microsoft.FSharp.Core.FSharpFunc<string, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NeverMatches()
            {
            }

            public override bool Invoke(string s)
            {
                return false;
            }

            internal static readonly NeverMatches Instance;

            static NeverMatches()
            {
                Instance = new NeverMatches();
            }
        }

        /// <summary>
        /// Same behaviour as DoNothing: it returns null as Unit and does nothing else.
        /// </summary>
        [Serializable]
        internal sealed class NoOp : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NoOp()
            {
            }

            public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit unit)
            {
                return null;
            }

            internal static readonly NoOp Instance;

            static NoOp()
            {
                Instance = new NoOp();
            }
        }

        /// <summary>
        /// Passes the response list to stripStopped. It is the last step in WriteAndReadWithCancel
        /// and keeps no state, so one Instance serves every command.
        /// </summary>
        [Serializable]
        internal sealed class StripStoppedResponse : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<string>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal StripStoppedResponse()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> Invoke(Microsoft.FSharp.Collections.FSharpList<string> resplist)
            {
                return ValleRel.ELM.Util.stripStopped(resplist);
            }

            internal static readonly StripStoppedResponse Instance;

            static StripStoppedResponse()
            {
                Instance = new StripStoppedResponse();
            }
        }

        /// <summary>
        /// Carries the command text so that stripCmd can remove its echo from the response lines. A
        /// new one is made for each command, because cmd differs from call to call.
        /// </summary>
        [Serializable]
        internal sealed class StripCommandEcho : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<string>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>>
        {
            public string cmd;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal StripCommandEcho(string cmd)
            {
                this.cmd = cmd;

            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> Invoke(Microsoft.FSharp.Collections.FSharpList<string> resplist)
            {
                return ValleRel.ELM.Util.stripCmd(this.cmd, resplist);
            }
        }

        /// <summary>
        /// Reads from readChar under the token of Cancellation, so the time limit that governs the write
        /// also ends the read.
        /// </summary>
        [Serializable]
        internal sealed class ReadUntilReadyAbortable : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>>
        {
            /// <summary>
            /// The device whose readChar supplies the characters that are read.
            /// </summary>
            public ValleRel.DevInterface @this;

            /// <summary>
            /// Passed unchanged to readToReadyAbortable, as Callback is.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpFunc<string, bool> Predicate;

            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> Callback;

            /// <summary>
            /// Only its Token is read here. The source itself belongs to TimedCommand's Using
            /// block, which disposes of it.
            /// </summary>
            public global::System.Threading.CancellationTokenSource Cancellation;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReadUntilReadyAbortable(ValleRel.DevInterface @this, Microsoft.FSharp.Core.FSharpFunc<string, bool> predicate, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> callback, global::System.Threading.CancellationTokenSource cancellation)
            {
                this.@this = @this;
                this.Predicate = predicate;
                this.Callback = callback;
                this.Cancellation = cancellation;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> Invoke(Microsoft.FSharp.Core.Unit unit)
            {
                // Reading starts from an empty accumulated list; the last three arguments are the
                // starting state passed to readToReadyAbortable.
                return ValleRel.IO.readToReadyAbortable(this.Predicate, this.Callback, this.@this.readChar, this.Cancellation.Token, Microsoft.FSharp.Collections.FSharpList<string>.Empty, "", false);
            }
        }

        /// <summary>
        /// Body of the Using block. It receives the timed token source and assembles the write,
        /// read and cleanup chain for a single cmd.
        /// </summary>
        [Serializable]
        internal sealed class WriteAndReadWithCancel : Microsoft.FSharp.Core.FSharpFunc<global::System.Threading.CancellationTokenSource, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>>
        {
            public ValleRel.DevInterface @this;

            public Microsoft.FSharp.Core.FSharpFunc<string, bool> Predicate;

            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> Callback;

            public string cmd;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal WriteAndReadWithCancel(ValleRel.DevInterface @this, Microsoft.FSharp.Core.FSharpFunc<string, bool> predicate, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> callback, string cmd)
            {
                this.@this = @this;
                this.Predicate = predicate;
                this.Callback = callback;
                this.cmd = cmd;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> Invoke(global::System.Threading.CancellationTokenSource t)
            {
                // The nested binds run innermost first: writeLn through writeLine, then the read, then
                // stripCmd, then stripStopped. The echo is removed before the stopped markers. The
                // write and the read share t, so one time limit covers both.
                return Tools.AsyncResult.Bind<Microsoft.FSharp.Collections.FSharpList<string>, Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>(CommandHelpers.StripStoppedResponse.Instance, Tools.AsyncResult.Bind<Microsoft.FSharp.Collections.FSharpList<string>, Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>(new CommandHelpers.StripCommandEcho(this.cmd), Tools.AsyncResult.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>(new CommandHelpers.ReadUntilReadyAbortable(this.@this, this.Predicate, this.Callback, t), ValleRel.IO.writeLn(this.@this.writeLine, this.cmd, t.Token))));
            }
        }

        /// <summary>
        /// Runs one command under a time limit. The timeout field is in milliseconds, as passed to
        /// the CancellationTokenSource constructor.
        /// </summary>
        [Serializable]
        internal sealed class TimedCommand : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>>
        {
            public ValleRel.DevInterface @this;

            public int timeout;

            public Microsoft.FSharp.Core.FSharpFunc<string, bool> Predicate;

            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> Callback;

            public string cmd;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal TimedCommand(ValleRel.DevInterface @this, int timeout, Microsoft.FSharp.Core.FSharpFunc<string, bool> predicate, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> callback, string cmd)
            {
                this.@this = @this;
                this.timeout = timeout;
                this.Predicate = predicate;
                this.Callback = callback;
                this.cmd = cmd;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> Invoke(Microsoft.FSharp.Core.Unit unit)
            {
                // A new source is made each time Invoke is called, so the countdown starts then;
                // for example, a timeout of 2000 cancels the token 2 seconds later. A value of -1
                // means no limit, and any value below -1 makes the constructor throw
                // ArgumentOutOfRangeException. Using disposes of the source once the chain ends,
                // whether it succeeded or failed.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Using<global::System.Threading.CancellationTokenSource, Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>(new global::System.Threading.CancellationTokenSource(this.timeout), new CommandHelpers.WriteAndReadWithCancel(this.@this, this.Predicate, this.Callback, this.cmd));
            }
        }

        /// <summary>
        /// Calls writeLine with the given token.
        /// </summary>
        [Serializable]
        internal sealed class WriteInterrupt : Microsoft.FSharp.Core.FSharpFunc<global::System.Threading.CancellationToken, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// The device whose writeLine receives the empty string.
            /// </summary>
            public ValleRel.DevInterface @this;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal WriteInterrupt(ValleRel.DevInterface @this)
            {
                this.@this = @this;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(global::System.Threading.CancellationToken token)
            {
                // InvokeFast applies both curried arguments to writeLine in a single call.
                return Microsoft.FSharp.Core.FSharpFunc<global::System.Threading.CancellationToken, string>.InvokeFast<Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>(this.@this.writeLine, token, "");
            }
        }
    }
}
