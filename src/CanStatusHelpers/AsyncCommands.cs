/*
 * Builds asynchronous command senders for a device. Each takes a command string and yields an
 * async FSharpResult holding either a list of response lines or an exception. ReadReadyCommand
 * binds a timeout and a device for a plain write-and-read. StpxSendFunction routes each command
 * through stpxSend over a send function it is given. DelayedCommand is the STPX path with
 * conversion: when its async runs, DelayedSend gets a send function from Command.Std(timeout) and
 * sends through stpxSend, and BindComputation feeds the outcome to ConvertResponseBinder. That
 * binder rewrites Ok lines with convertSTPXResponse and passes errors through.
 */
using System;

namespace CanStatusHelpers
{
    /// <summary>
    /// Holds the function objects. Each one stores its captured values in public fields that its
    /// constructor sets once, and reads them again on every Invoke.
    /// </summary>
    internal static class AsyncCommands
    {
        /// <summary>
        /// Binds a device and a timeout so callers supply only the command text. Each Invoke builds
        /// a separate write-and-read on dev.
        /// </summary>
        [Serializable]
        internal sealed class ReadReadyCommand : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>>
        {
            /// <summary>
            /// Forwarded unchanged to writeCmdReadToReady on every Invoke, so all commands sent
            /// through one instance share the same limit.
            /// </summary>
            public int timeout;

            /// <summary>
            /// The device every command goes to; the attribute only hides it from the debugger's
            /// variable view.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public ValleRel.DevInterface dev;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReadReadyCommand(int timeout, ValleRel.DevInterface dev)
            {
                this.timeout = timeout;
                this.dev = dev;

            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpResult<global::Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> Invoke(string command)
            {
                // No echo stripping or STPX conversion happens here; the result of
                // writeCmdReadToReady is returned exactly as that method builds it.
                return this.dev.writeCmdReadToReady(this.timeout, command);
            }
        }

        /// <summary>
        /// Adapts any string-to-async send function so that each command passes through stpxSend
        /// first. Unlike DelayedSend, it returns the response lines without applying
        /// convertSTPXResponse.
        /// </summary>
        [Serializable]
        internal sealed class StpxSendFunction : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>>
        {
            [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>> SendFunction;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal StpxSendFunction(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>> sendFunction)
            {
                this.SendFunction = sendFunction;

            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> Invoke(string cmd)
            {
                // The error type argument is Exception, matching the Result type of SendFunction.
                // The wrapper therefore has the same signature as the function it wraps and can
                // stand in for it.
                return ValleRel.ELM.CAN.STPX.stpxSend<global::System.Exception>(this.SendFunction, cmd);
            }
        }

        /// <summary>
        /// Completes an async at once with a stored Result by calling Success on the continuation
        /// context; ConvertResponseBinder uses it for the Ok branch.
        /// </summary>
        [Serializable]
        internal sealed class ReturnSuccess : Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception> value;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnSuccess(Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception> value)
            {
                this.value = value;

            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> ctxt)
            {
                return global::Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>.Success(ctxt, this.value);
            }
        }

        /// <summary>
        /// Works exactly like ReturnSuccess, completing through Success even when the stored value
        /// is an Error. ConvertResponseBinder uses it for the Error branch, so a failed send
        /// reaches the caller as a completed async carrying Error, not as a raised exception.
        /// </summary>
        [Serializable]
        internal sealed class ReturnResult : Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception> value;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnResult(Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception> value)
            {
                this.value = value;

            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> ctxt)
            {
                return global::Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>.Success(ctxt, this.value);
            }
        }

        /// <summary>
        /// Continuation run after an STPX send. It reformats only successful responses and leaves
        /// failures as they are.
        /// </summary>
        [Serializable]
        internal sealed class ConvertResponseBinder : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ConvertResponseBinder()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> Invoke(Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception> response)
            {
                Microsoft.FSharp.Collections.FSharpList<string> lines;
                Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception> result;
                // In FSharpResult, Tag 1 is the Error case and 0 is Ok. The empty branch falls
                // through to the error handling below the if.
                if (response.Tag == 1)
                {
                }
                else
                {
                    // For Ok, the raw lines go through convertSTPXResponse, and the converted list
                    // becomes the new Ok value returned by the async.
                    lines = response.ResultValue;
                    result = Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>.NewOk(ValleRel.ELM.CAN.CanFrameFormatter.convertSTPXResponse(lines));
                    return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>(new global::CanStatusHelpers.AsyncCommands.ReturnSuccess(result));
                }
                // The exception is moved unchanged into a fresh Error, so the caller sees the same
                // exception object the send produced.
                global::System.Exception error = response.ErrorValue;
                result = Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>.NewError(error);
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>(new global::CanStatusHelpers.AsyncCommands.ReturnResult(result));
            }

            /// <summary>
            /// Shared single instance. The binder holds no state, so DelayedSend reuses it for
            /// every send.
            /// </summary>
            internal static readonly global::CanStatusHelpers.AsyncCommands.ConvertResponseBinder Instance;

            static ConvertResponseBinder()
            {
                Instance = new global::CanStatusHelpers.AsyncCommands.ConvertResponseBinder();
            }
        }

        /// <summary>
        /// Body of an async that first runs computation, then hands its Result to binder and
        /// continues with the async that binder returns, all within the continuation context ctxt.
        /// </summary>
        [Serializable]
        internal sealed class BindComputation : Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> computation;

            [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindComputation(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>> binder)
            {
                this.computation = computation;
                this.binder = binder;

            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> ctxt)
            {
                // Passing ctxt lets AsyncPrimitives.Bind carry on with the caller's continuations,
                // so the converted result or any failure flows back to whoever ran the async.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>, Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Builds the send-then-convert async on demand. Its Unit argument comes from Delay, so a
        /// new send function and a new computation are created each time the delayed async runs.
        /// </summary>
        [Serializable]
        internal sealed class DelayedSend : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>>
        {
            public ValleRel.CommandFunction Command;

            public int timeout;

            public string Request;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayedSend(ValleRel.CommandFunction command, int timeout, string request)
            {
                this.Command = command;
                this.timeout = timeout;
                this.Request = request;

            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> Invoke(Microsoft.FSharp.Core.Unit unit)
            {
                // Command.Std(timeout) yields the send function, and stpxSend wraps it for this
                // one Request.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> computation = ValleRel.ELM.CAN.STPX.stpxSend<global::System.Exception>(this.Command.Std(this.timeout), this.Request);
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>> binder = global::CanStatusHelpers.AsyncCommands.ConvertResponseBinder.Instance;
                // MakeAsync turns the BindComputation body into an async; sending and conversion
                // take place only when that async is run.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>(new global::CanStatusHelpers.AsyncCommands.BindComputation(computation, binder));
            }
        }

        /// <summary>
        /// Entry point for STPX requests whose responses are converted. Given a request string r,
        /// it returns an async that sends and converts when it runs.
        /// </summary>
        [Serializable]
        internal sealed class DelayedCommand : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>>
        {
            public ValleRel.CommandFunction Command;

            public int timeout;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal DelayedCommand(ValleRel.CommandFunction command, int timeout)
            {
                this.Command = command;
                this.timeout = timeout;

            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>> Invoke(string r)
            {
                // Delay defers building the computation until the async starts, so calling Invoke
                // alone sends nothing. Each run of the returned async calls DelayedSend again and
                // builds a fresh send.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, global::System.Exception>>(new global::CanStatusHelpers.AsyncCommands.DelayedSend(this.Command, this.timeout, r));
            }
        }
    }
}
