/*
 * Wraps caller-supplied send, read and interrupt functions in F# async workflows for a device that
 * ends each reply with a '>' prompt, and turns the exceptions it catches into Error results.
 * writeLn sends one command, and readToReadyAbortable reads the reply one character at a time,
 * collecting lines and calling an abort action once when a line meets the ready predicate.
 * abortReadToReady interrupts the bus and drains output up to the prompt through ReadUntilPrompt.
 * The readers loop by returning a fresh workflow for each character, so their state (finished
 * lines, current line, abort flag) travels in the arguments.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace ValleRel
{
    public static partial class IO
    {
        /// <summary>
        /// The handlers of writeLn, readToReadyAbortable and ReadUntilPrompt: the exception comes
        /// back as Error, unchanged, so a time-out stays an OperationCanceledException.
        /// </summary>
        internal static FSharpAsync<FSharpResult<Unit, Exception>> WriteErrorResult(Exception exn) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpResult<Unit, Exception>.NewError(exn));

        internal static FSharpAsync<FSharpResult<FSharpList<string>, Exception>> ReadErrorResult(Exception exn) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpResult<FSharpList<string>, Exception>.NewError(exn));

        internal static FSharpAsync<FSharpResult<Unit, Exception>> PromptErrorResult(Exception exn) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpResult<Unit, Exception>.NewError(exn));

        /// <summary>
        /// Token and cmd go to the curried sendFunction in one InvokeFast call; if it succeeds the
        /// result is Ok, and any exception it throws, a cancellation included, is caught by TryWith
        /// and returned as Error.
        /// </summary>
        public static FSharpAsync<FSharpResult<Unit, Exception>> writeLn(FSharpFunc<CancellationToken, FSharpFunc<string, FSharpAsync<Unit>>> sendFunction, string cmd, CancellationToken token)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Delay defers the work, so nothing is sent until the returned workflow is started.
            return builder.Delay(FuncConvert.FromFunc((Unit unitVar) =>
                builder.TryWith(
                    builder.Delay(FuncConvert.FromFunc((Unit sendVar) =>
                        builder.Bind(
                            FSharpFunc<CancellationToken, string>.InvokeFast(sendFunction, token, cmd),
                            FuncConvert.FromFunc((Unit sent) => builder.Return(FSharpResult<Unit, Exception>.NewOk(null)))))),
                    FuncConvert.FromFunc((Exception exn) => WriteErrorResult(exn)))));
        }

        /// <summary>
        /// Walks the list node by node; the empty list is the node whose TailOrNull is null, so
        /// reaching it means no element matched. Elements are compared with F# generic equality.
        /// </summary>
        internal static bool Contains<T>(T e, FSharpList<T> xs)
        {
            while (true)
            {
                if (xs.TailOrNull != null)
                {
                    var head = xs.HeadOrDefault;
                    if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T>(e, head))
                        return true;
                    xs = xs.TailOrNull;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// resps holds finished lines, resp the line being built and isAbortCalled whether
        /// AbortAction has already run; callers start with an empty line and false.
        /// </summary>
        internal static FSharpAsync<FSharpResult<FSharpList<string>, Exception>> readToReadyAbortable(FSharpFunc<string, bool> ReadyPredicate, FSharpFunc<Unit, Unit> AbortAction, FSharpFunc<CancellationToken, FSharpAsync<char>> readCharFunction, CancellationToken token, FSharpList<string> resps, string resp, bool isAbortCalled)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FuncConvert.FromFunc((Unit unitVar) =>
                builder.TryWith(
                    builder.Delay(FuncConvert.FromFunc((Unit readVar) =>
                    {
                        // This is checked before every character read, so cancellation stops the
                        // loop between characters; the exception is caught by TryWith below and
                        // returned as Error.
                        if (token.IsCancellationRequested)
                        {
                            throw new OperationCanceledException();
                        }
                        return builder.Bind(readCharFunction.Invoke(token), FuncConvert.FromFunc((char cha) =>
                        {
                            switch (cha)
                            {
                                // Line feeds are dropped, so only a carriage return ends a line.
                                case '\n':
                                    return readToReadyAbortable(ReadyPredicate, AbortAction, readCharFunction, token, resps, resp, isAbortCalled);
                                // A carriage return passes resps and the current line to
                                // stripEmptyEntries and starts an empty line. If that line meets
                                // ReadyPredicate, AbortAction runs only on the first such line,
                                // because isAbortCalled stays true in every later call.
                                case '\r':
                                    if (ReadyPredicate.Invoke(resp))
                                    {
                                        if (isAbortCalled == false)
                                        {
                                            AbortAction.Invoke(null);
                                            return readToReadyAbortable(ReadyPredicate, AbortAction, readCharFunction, token, ValleRel.ELM.Util.stripEmptyEntries(resps, resp), "", true);
                                        }
                                        return readToReadyAbortable(ReadyPredicate, AbortAction, readCharFunction, token, ValleRel.ELM.Util.stripEmptyEntries(resps, resp), "", isAbortCalled);
                                    }
                                    return readToReadyAbortable(ReadyPredicate, AbortAction, readCharFunction, token, ValleRel.ELM.Util.stripEmptyEntries(resps, resp), "", isAbortCalled);
                                // The prompt ends reading, and the unfinished line is not added to
                                // resps. For example, 'O','K','\r','>' returns whatever
                                // stripEmptyEntries gave for "OK", while 'D','A','T','A','>'
                                // returns Ok ["DATA"] and drops any earlier lines.
                                case '>':
                                    if (string.Equals(resp, "DATA"))
                                    {
                                        return builder.Return(FSharpResult<FSharpList<string>, Exception>.NewOk(FSharpList<string>.Cons("DATA", FSharpList<string>.Empty)));
                                    }
                                    return builder.Return(FSharpResult<FSharpList<string>, Exception>.NewOk(resps));
                                default:
                                    // Characters outside validELMChars are skipped without ending
                                    // the line.
                                    if (Contains(cha, ELM.Util.validELMChars))
                                    {
                                        return readToReadyAbortable(ReadyPredicate, AbortAction, readCharFunction, token, resps, string.Concat(resp, cha.ToString()), isAbortCalled);
                                    }
                                    return readToReadyAbortable(ReadyPredicate, AbortAction, readCharFunction, token, resps, resp, isAbortCalled);
                            }
                        }));
                    })),
                    FuncConvert.FromFunc((Exception exn) => ReadErrorResult(exn)))));
        }

        /// <summary>
        /// Discards every character up to and including the first '&gt;'. It makes no cancellation
        /// check of its own, so a time-out must come from readBusFunction, and it is then returned
        /// as Error.
        /// </summary>
        public static FSharpAsync<FSharpResult<Unit, Exception>> ReadUntilPrompt(FSharpFunc<CancellationToken, FSharpAsync<char>> readBusFunction, CancellationToken token)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FuncConvert.FromFunc((Unit unitVar) =>
                builder.TryWith(
                    builder.Delay(FuncConvert.FromFunc((Unit readVar) =>
                        builder.Bind(readBusFunction.Invoke(token), FuncConvert.FromFunc((char ch) =>
                        {
                            switch (ch)
                            {
                                case '>':
                                    return builder.Return(FSharpResult<Unit, Exception>.NewOk(null));
                                default:
                                    return ReadUntilPrompt(readBusFunction, token);
                            }
                        })))),
                    FuncConvert.FromFunc((Exception exn) => PromptErrorResult(exn)))));
        }

        /// <summary>
        /// Only ReadUntilPrompt has a TryWith, so an exception from interruptBusFunction propagates
        /// out of this workflow instead of becoming an Error result.
        /// </summary>
        public static FSharpAsync<FSharpResult<Unit, Exception>> abortReadToReady(FSharpFunc<CancellationToken, FSharpAsync<char>> readBusFunction, FSharpFunc<CancellationToken, FSharpAsync<Unit>> interruptBusFunction)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // The source cancels its token after 1000 ms and is disposed by Using when the
            // workflow ends. The same token bounds both the interrupt and the drain, so together
            // they share that one second.
            return builder.Delay(FuncConvert.FromFunc((Unit unitVar) =>
                builder.Using(new CancellationTokenSource(1000), FuncConvert.FromFunc((CancellationTokenSource cancellationTokenSource) =>
                    builder.Bind(interruptBusFunction.Invoke(cancellationTokenSource.Token), FuncConvert.FromFunc((Unit interrupted) =>
                        ReadUntilPrompt(readBusFunction, cancellationTokenSource.Token)))))));
        }
    }
}
