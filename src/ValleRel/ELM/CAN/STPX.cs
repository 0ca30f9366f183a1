/*
 * Drives the adapter's STPX transfer in two steps over a caller-supplied send function cf. It
 * first sends "stpxl:N", where N is the byte count of the hex command, and requires the reply to
 * start with "DATA". After that, stpxSend sends the command itself and returns its reply, while
 * stpxSetup stops after the check and yields Ok unit. Each step is chained with
 * Tools.AsyncResult.Bind, and the small closure classes below are the continuations and async
 * bodies those chains use.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Microsoft.FSharp.Control;

namespace ValleRel.ELM.CAN
{
    [AutoOpen]
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class STPX
    {
        /// <summary>
        /// Runs lazily, so the check happens only when the returned async is started. A reply that
        /// is empty, or whose first line is not exactly "DATA", makes the async fail with
        /// InvalidOperationException rather than produce an Error result, so callers see a raised
        /// exception.
        /// </summary>
        internal static FSharpAsync<FSharpResult<FSharpList<string>, a>> testData<a>(
            FSharpList<string> stringlist) =>
            DefaultAsyncBuilder.Delay<FSharpResult<FSharpList<string>, a>>(
                new DataResponseCheck<a>(stringlist));

        /// <summary>
        /// cmd is a hex string, so half its length is the byte count: "0902" gives "stpxl:2", and
        /// an odd length rounds down, so "123" gives "stpxl:1". Here cmd is used only for that
        /// count; after the DATA check the lines are dropped and Ok unit is returned.
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1 })]
        public static FSharpAsync<FSharpResult<Unit, a>> stpxSetup<a>(
            FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, a>>> cf, string cmd) =>
            Tools.AsyncResult.Bind<FSharpList<string>, Unit, a>(
                DelayedOkUnit<a>.Sender,
                Tools.AsyncResult.Bind<FSharpList<string>, FSharpList<string>, a>(
                    TestDataReader<a>.Reader,
                    cf.Invoke(
                        PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(
                            new PrintfFormat<
                                FSharpFunc<int, string>,
                                Unit,
                                string,
                                string,
                                int>("stpxl:%d")).Invoke(
                                    Microsoft.FSharp.Core.StringModule.Length(cmd) / 2))));

        /// <summary>
        /// The inner call runs first: the length line is sent and its reply is checked by testData,
        /// and only then does CommandSender send cmd, whose reply becomes the result. The DATA
        /// reply lines themselves are discarded.
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1 })]
        public static FSharpAsync<FSharpResult<FSharpList<string>, a>> stpxSend<a>(
            FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, a>>> cf, string cmd) =>
            Tools.AsyncResult.Bind<FSharpList<string>, FSharpList<string>, a>(
                new CommandSender<a>(cf, cmd),
                Tools.AsyncResult.Bind<FSharpList<string>, FSharpList<string>, a>(
                    TestDataStep<a>.Step,
                    cf.Invoke(
                        PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(
                            new PrintfFormat<
                                FSharpFunc<int, string>,
                                Unit,
                                string,
                                string,
                                int>("stpxl:%d")).Invoke(
                                    Microsoft.FSharp.Core.StringModule.Length(cmd) / 2))));

        /// <summary>
        /// Async body that completes at once with a result computed before the async was built;
        /// MakeAsync wraps it into an FSharpAsync.
        /// </summary>
        [Serializable]
        internal sealed class ResultAsyncReturn<a> : FSharpFunc<
            AsyncActivation<FSharpResult<FSharpList<string>, a>>,
            AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpResult<FSharpList<string>, a> value;

            [DebuggerNonUserCode]
            internal ResultAsyncReturn(FSharpResult<FSharpList<string>, a> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<FSharpResult<FSharpList<string>, a>> ctxt) =>
                AsyncActivation<FSharpResult<FSharpList<string>, a>>.
                    Success(ctxt, this.value);
        }

        [Serializable]
        internal sealed class DataResponseCheck<a> : FSharpFunc<Unit,
            FSharpAsync<FSharpResult<FSharpList<string>, a>>>
        {
            public FSharpList<string> stringlist;

            [DebuggerNonUserCode]
            internal DataResponseCheck(FSharpList<string> stringlist)
            {
                this.stringlist = stringlist;
            }

            public override FSharpAsync<
                FSharpResult<FSharpList<string>, a>> Invoke(Unit unitVar)
            {
                FSharpResult<FSharpList<string>, a> result;
                // TailOrNull is null only for the empty list, so this confirms there is at least
                // one line before Head is read; the comparison is ordinal and case-sensitive.
                if (stringlist.TailOrNull != null && string.Equals(stringlist.Head, "DATA"))
                {
                    // The whole list, including the "DATA" line, is passed on.
                    result = FSharpResult<FSharpList<string>, a>.NewOk(stringlist);
                }
                else
                {
                    throw new InvalidOperationException("DATA not received");
                }
                return AsyncPrimitives.MakeAsync<FSharpResult<FSharpList<string>, a>>(
                    new ResultAsyncReturn<a>(result));
            }
        }

        /// <summary>
        /// Same role as ResultAsyncReturn, but for the Unit result of stpxSetup.
        /// </summary>
        [Serializable]
        internal sealed class UnitResultAsyncReturn<a> : FSharpFunc<
            AsyncActivation<FSharpResult<Unit, a>>,
            AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpResult<Unit, a> value;

            [DebuggerNonUserCode]
            internal UnitResultAsyncReturn(FSharpResult<Unit, a> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<FSharpResult<Unit, a>> ctxt) =>
                AsyncActivation<FSharpResult<Unit, a>>.
                    Success(ctxt, this.value);
        }

        [Serializable]
        internal sealed class OkUnitAsync<a> : FSharpFunc<Unit,
            FSharpAsync<FSharpResult<Unit, a>>>
        {
            [DebuggerNonUserCode]
            internal OkUnitAsync()
            {
            }

            /// <summary>
            /// Unit is represented by null, so NewOk(null) is Ok ().
            /// </summary>
            public override FSharpAsync<FSharpResult<Unit, a>> Invoke(Unit unitVar) =>
                AsyncPrimitives.MakeAsync<FSharpResult<Unit, a>>(
                    new UnitResultAsyncReturn<a>(FSharpResult<Unit, a>.NewOk(null)));

            /// <summary>
            /// One cached instance per type argument a, since the closure holds no state.
            /// </summary>
            internal static readonly OkUnitAsync<a> OkUnit = new OkUnitAsync<a>();
        }

        /// <summary>
        /// Ignores the lines it is given and returns a delayed Ok unit, which is how stpxSetup
        /// discards the DATA reply.
        /// </summary>
        [Serializable]
        internal sealed class DelayedOkUnit<a> : FSharpFunc<FSharpList<string>,
            FSharpAsync<FSharpResult<Unit, a>>>
        {
            [DebuggerNonUserCode]
            internal DelayedOkUnit()
            {
            }

            public override FSharpAsync<FSharpResult<Unit, a>> Invoke(
                FSharpList<string> lines) => 
                DefaultAsyncBuilder.Delay<FSharpResult<Unit, a>>(OkUnitAsync<a>.OkUnit);

            internal static readonly DelayedOkUnit<a> Sender = new DelayedOkUnit<a>();
        }

        /// <summary>
        /// Adapts testData to the continuation shape Bind expects; TestDataStep below does the same
        /// and is the one stpxSend uses.
        /// </summary>
        [Serializable]
        internal sealed class TestDataReader<a> : FSharpFunc<FSharpList<string>, 
            FSharpAsync<FSharpResult<FSharpList<string>, a>>>
        {
            [DebuggerNonUserCode]
            internal TestDataReader()
            {
            }

            public override FSharpAsync<FSharpResult<FSharpList<string>, a>> Invoke(
                FSharpList<string> stringlist) =>
                STPX.testData<a>(stringlist);

            internal static readonly TestDataReader<a> Reader = new TestDataReader<a>();
        }

        /// <summary>
        /// Captures cf and cmd so the second send can happen inside the Bind chain; the lines from
        /// the previous step are ignored.
        /// </summary>
        [Serializable]
        internal sealed class CommandSender<a> : FSharpFunc<
            FSharpList<string>, 
            FSharpAsync<FSharpResult<FSharpList<string>, a>>>
        {
            public FSharpFunc<string,
                FSharpAsync<FSharpResult<FSharpList<string>, a>>> cf;
            public string cmd;

            [DebuggerNonUserCode]
            internal CommandSender(FSharpFunc<string,
                FSharpAsync<FSharpResult<FSharpList<string>, a>>> cf, string cmd)
            {
                this.cf = cf;
                this.cmd = cmd;
            }

            public override FSharpAsync<
                FSharpResult<FSharpList<string>, a>> Invoke(FSharpList<string> lines) =>
                cf.Invoke(this.cmd);
        }

        [Serializable]
        internal sealed class TestDataStep<a> : FSharpFunc<FSharpList<string>,
            FSharpAsync<FSharpResult<FSharpList<string>, a>>>
        {
            [DebuggerNonUserCode]
            internal TestDataStep()
            {
            }

            public override FSharpAsync<FSharpResult<FSharpList<string>, a>> Invoke(
                FSharpList<string> stringlist) =>
                STPX.testData<a>(stringlist);

            /// <summary>
            /// Shared instance per type argument a, as with Reader and Sender.
            /// </summary>
            internal static readonly TestDataStep<a> Step = new TestDataStep<a>();
        }
    }
}
