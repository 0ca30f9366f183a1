namespace PELVALIN.Communications.CYREZA
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// An adapter reply read as a status by CYREZA.SendAndReceive (OK, "?" as BadCommand, a
    /// cancelled read as Timeout, no lines, other lines), or a failure the library finds itself
    /// (CommandError) or catches (Exception).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ELMStatus
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ELMStatus _unique_OK = new _OK();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ELMStatus _unique_BadCommand = new _BadCommand();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ELMStatus _unique_Timeout = new _Timeout();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ELMStatus _unique_EmptyResponse = new _EmptyResponse();
        internal ELMStatus() { }
        public static ELMStatus OK { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_OK; }
        public bool IsOK => this is _OK;
        public static ELMStatus BadCommand { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => _unique_BadCommand; }
        public static ELMStatus Timeout { [CompilationMapping(SourceConstructFlags.UnionCase, 2)] get => _unique_Timeout; }
        public static ELMStatus EmptyResponse { [CompilationMapping(SourceConstructFlags.UnionCase, 3)] get => _unique_EmptyResponse; }
        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static ELMStatus NewResponse(IEnumerable<string> item) => new Response(item);
        public bool IsResponse => this is Response;
        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        public static ELMStatus NewCommandError(string item) => new CommandError(item);
        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        public static ELMStatus NewException(System.Exception item) => new _Exception(item);
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        internal class _OK : ELMStatus { internal _OK() { } }
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        internal class _BadCommand : ELMStatus { internal _BadCommand() { } }
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        internal class _Timeout : ELMStatus { internal _Timeout() { } }
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        internal class _EmptyResponse : ELMStatus { internal _EmptyResponse() { } }
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        public class Response : ELMStatus
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly IEnumerable<string> item;
            internal Response(IEnumerable<string> item) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            public IEnumerable<string> Item => item;
        }
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        public class CommandError : ELMStatus
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;
            internal CommandError(string item) { this.item = item; }
        }
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        public class _Exception : ELMStatus
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly System.Exception item;
            internal _Exception(System.Exception item) { this.item = item; }
        }
    }

    /// <summary>
    /// A setting switched on or off; Commands.isCommandOkToggle sends "1" for On (ENABLED) and "0"
    /// for Off. Both are shared singletons, so two toggles are equal only when they are the same
    /// case, as CacheableProp.WithProp needs.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class Toggle
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Toggle _unique_ENABLED = new _ENABLED();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Toggle _unique_DISABLED = new _DISABLED();
        internal Toggle() { }
        public static Toggle On { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_ENABLED; }
        public static Toggle Off { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => _unique_DISABLED; }
        public bool IsENABLED => this is _ENABLED;
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        internal class _ENABLED : Toggle { internal _ENABLED() { } }
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        internal class _DISABLED : Toggle { internal _DISABLED() { } }
    }

    /// <summary>
    /// The ELM's adaptive timing. Commands.setAdaptiveTimingMode sends "atat" and the tag, so
    /// Disabled (tag 0) sends "atat0".
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class AdaptiveMode
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly AdaptiveMode _unique_Disabled = new _Disabled();
        internal AdaptiveMode() { }
        public static AdaptiveMode Disabled { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_Disabled; }
        public int Tag => 0;
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        internal class _Disabled : AdaptiveMode { internal _Disabled() { } }
    }

    /// <summary>
    /// The ELM's flow-control mode. Commands.setFCMode sends "atfcsm" and the tag, so FCMode1
    /// (tag 1: the header set with atfcsh, the data made by the ELM) sends "atfcsm1".
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class FlowControlMode
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FlowControlMode _unique_FCMode1 = new _FCMode1();
        internal FlowControlMode() { }
        public static FlowControlMode FCMode1 { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => _unique_FCMode1; }
        public int Tag => 1;
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        internal class _FCMode1 : FlowControlMode { internal _FCMode1() { } }
    }

    /// <summary>
    /// The bus protocol; Commands.setProtocol selects CAN_ISO15765_11bit (ISO 15765-4 CAN, 11-bit
    /// ids, 500 kbaud) as ELM protocol 6.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class OBDProtocol
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly OBDProtocol _unique_CAN_ISO15765_11bit = new _CAN_ISO15765_11bit();
        internal OBDProtocol() { }
        public static OBDProtocol CAN_ISO15765_11bit { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_CAN_ISO15765_11bit; }
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        internal class _CAN_ISO15765_11bit : OBDProtocol { internal _CAN_ISO15765_11bit() { } }
    }

    /// <summary>
    /// The longest frame the ELM sends and accepts; Commands.setMessageLength turns Long into
    /// "atal" (allow frames longer than 7 data bytes).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class MessageLength
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MessageLength _unique_Long = new _Long();
        internal MessageLength() { }
        public static MessageLength Long { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_Long; }
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        internal class _Long : MessageLength { internal _Long() { } }
    }
}
