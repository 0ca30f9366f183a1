/*
 * Wraps the adapter's text commands in F# async and result types. Each function takes a send
 * function that sends one command string and returns the response lines or an exception. It builds
 * the command text and turns the reply into an ELMStatus or a parsed pair. setAutoBroadcast chains
 * three commands, and the cacheable builders pair a captured starting value with the matching
 * setter command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Tools;
using static ValleRel.Types;
using PELVALIN.Communications.CYREZA;
using static PELVALIN.Communications.CYREZA.ELMStatus;
using static ValleRel.ELM.Commands;

namespace ValleRel.ELM.CYREZA
{
    [AutoOpen]
    public static class Commands
    {
        /// <summary>
        /// AsyncResult.Bind takes the continuation first and the source second, so the inner
        /// "STP31" check runs first, then the message, then "STP33". Each later step runs only when
        /// the earlier one returned Ok, and the earlier Ok value is ignored.
        /// </summary>
        public static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> setAutoBroadcast(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, string msg) =>
            AsyncResult.Bind<ELMStatus, ELMStatus, ELMStatus>(
                FuncConvert.FromFunc(new Func<ELMStatus, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>(a =>
                    isCommandOk(cf, "STP33")
                )),
                AsyncResult.Bind<ELMStatus, ELMStatus, ELMStatus>(
                    FuncConvert.FromFunc(new Func<ELMStatus, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>(a =>
                        sendBroadcastMessage(cf, msg)
                    )),
                    isCommandOk(cf, "STP31")
                )
            );

        /// <summary>
        /// Sends msg as-is, not through isCommandOk, because success here is a reply of exactly one
        /// line reading "1". A transport exception, an empty reply, several lines or any other text
        /// all become Error BadCommand, and the exception itself is dropped.
        /// </summary>
        private static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> sendBroadcastMessage(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, string msg) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FuncConvert.FromFunc(new Func<Unit, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>(u =>
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                        cf.Invoke(msg),
                        FuncConvert.FromFunc(new Func<FSharpResult<FSharpList<string>, Exception>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>(response =>
                            ExtraTopLevelOperators.DefaultAsyncBuilder.Return(
                                response.IsOk && response.ResultValue.Length == 1 && string.Equals(response.ResultValue.Head, "1") ?
                                    FSharpResult<ELMStatus, ELMStatus>.NewOk(ELMStatus.OK) :
                                    FSharpResult<ELMStatus, ELMStatus>.NewError(ELMStatus.BadCommand))
                        ))
                    )
                ))
            );

        /// <summary>
        /// Sets the adapter's protocol time-out, in milliseconds ("stpto250").
        /// </summary>
        public static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> SetCommandTimeOut(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, int timeout) =>
            isCommandOk(cf, "stpto" + timeout.ToString());

        /// <summary>
        /// Switches the adapter's automatic timing on or off ("stat1" / "stat0").
        /// </summary>
        public static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> setAutoTiming(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, Toggle tg) =>
            isCommandOkToggle(cf, "stat", tg);

        /// <summary>
        /// The first function always returns the timeout captured here. The second sends "stpto"
        /// with whatever value it is given, not the captured one.
        /// </summary>
        public static CacheableProp<int> getNewTimeOutCacheable(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, int timeout) =>
            new CacheableProp<int>(
                FuncConvert.FromFunc(new Func<Unit, int>(a =>
                    timeout
                )),
                FuncConvert.FromFunc(new Func<int, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>(a => SetCommandTimeOut(cf, a)))
            );

        /// <summary>
        /// Same pairing as the timeout builder: the getter returns the toggle captured at creation,
        /// and the setter sends stat1 or stat0 for the toggle it receives.
        /// </summary>
        public static CacheableProp<Toggle> getNewAutoTTPCacheable(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, Toggle tg) =>
            new CacheableProp<Toggle>(
                FuncConvert.FromFunc(new Func<Unit, Toggle>(a => tg)),
                FuncConvert.FromFunc(new Func<Toggle, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>(value => setAutoTiming(cf, value)))
            );
        

        /// <summary>
        /// Accepts only a single-line reply made of exactly two fields separated by one space, so
        /// "A B" gives Some("A","B"). A reply of "A  B" splits into three parts and gives None, as
        /// does a reply with zero or two lines. The null branches are F# None.
        /// </summary>
        public static FSharpOption<StringPair<string, string>> parseSTIResponse(IEnumerable<string> response) => 
            SeqModule.Length(response) == 1 ? (
                SeqModule.ExactlyOne(response).Split(' ') is string[] a ?
                    a.Length == 2 ?
                        FSharpOption<StringPair<string, string>>.Some(new StringPair<string, string>(a[0], a[1])) : null : null) : null;
        
        /// <summary>
        /// An Error result, or an Ok holding any status other than Response, yields None. Only
        /// Response lines reach the parser.
        /// </summary>
        public static FSharpOption<StringPair<string, string>> toSTIStatus<a>(FSharpResult<ELMStatus, a> result) =>
            result.IsError ? null : result.ResultValue switch
        {
            ELMStatus.Response response => parseSTIResponse(response.Item),
            _ => null
        };

        /// <summary>
        /// Generic over the command type so any value the send function accepts can be used. The
        /// raw reply goes through CYREZA.SendAndReceive to become an ELMStatus, which toSTIStatus
        /// then reduces to an optional pair.
        /// </summary>
        public static FSharpAsync<FSharpOption<StringPair<string, string>>> getVersionInfo<a>(
            a getVersionCmdString,
            Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpList<string>, System.Exception>>> cf) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FuncConvert.FromFunc(new Func<Unit, FSharpAsync<FSharpOption<StringPair<string, string>>>>(u =>
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                        PELVALIN.Communications.CYREZA.CYREZA.SendAndReceive(cf.Invoke(getVersionCmdString)),
                        FuncConvert.FromFunc(new Func<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<FSharpOption<StringPair<string, string>>>>(result =>
                            ExtraTopLevelOperators.DefaultAsyncBuilder.Return(toSTIStatus(result))
                        ))
                    )
                ))
            );
            

        /// <summary>
        /// Fixes the command to "sti", so the result is Some pair only for a one-line, two-field
        /// reply.
        /// </summary>
        public static FSharpAsync<FSharpOption<StringPair<string, string>>> getCYREZAVersion(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf) =>  
            getVersionInfo("sti", cf);
    }
}
