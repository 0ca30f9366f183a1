/*
 * Defines the contracts and data that the CAN bus layer exchanges with an adapter. A base
 * interface writes one command and gathers the reply lines, with a predicate that can abort a long
 * answer. A per-adapter configuration supplies the prefix, the reply parser and the header,
 * timeout and target settings, and a dependency bundle pairs it with the bus configuration.
 * Requests travel as CANRequest records holding target, kind, message text, reply lines and
 * status. CANRequestStatus, CANRequestType and CANTarget are shaped as F# unions: their cases are
 * shared instances compared by reference, except Direct, which carries an id and compares by
 * value.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace PELVALIN.Communications
{
    /// <summary>
    /// Writes one command line to the adapter and reads its reply lines up to the prompt. The
    /// predicate sees each line; the first line it accepts fires the abort callback once.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface IBaseInterface
    {
        /// <summary>
        /// The result is either the collected reply lines or the exception that stopped the
        /// exchange; the predicate and the abort callback let a caller end a long answer as soon as
        /// a matching line arrives.
        /// </summary>
        FSharpAsync<FSharpResult<FSharpList<string>, Exception>> WriteCommandAbortable(FSharpFunc<string, bool> predicate, FSharpFunc<Unit, Unit> abort, string command);

        FSharpAsync<FSharpResult<FSharpList<string>, Exception>> WriteCommandAbortableNoTimeout(FSharpFunc<string, bool> predicate, FSharpFunc<Unit, Unit> abort, string command);

        /// <summary>Interrupts the adapter and reads to its prompt.</summary>
        FSharpAsync<FSharpResult<Unit, Exception>> AbortCommand();
    }

    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ICANBusConfiguration
    {
        IBaseInterface BaseInterface { get; }

        /// <summary>Stops the adapter's current answer without waiting.</summary>
        void AbortBusCommand();
    }

    /// <summary>What differs between adapter kinds: the command prefix, the reply parser and the settings.</summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface IInterfaceConfiguration
    {
        /// <summary>
        /// Succeeds with Unit or fails with the exception; no reply lines come back from writing
        /// the prefix.
        /// </summary>
        FSharpAsync<FSharpResult<Unit, Exception>> WriteCommandPrefix(string command);

        /// <summary>
        /// Takes the raw reply lines and returns the lines that callers read, so any framing that
        /// differs between adapter kinds is handled here.
        /// </summary>
        FSharpList<string> ResponseParser(FSharpList<string> responses);

        /// <summary>
        /// Both the Ok and the Error side carry an ELMStatus, so a caller reads the adapter's
        /// status whichever way the setting went.
        /// </summary>
        FSharpAsync<FSharpResult<CYREZA.ELMStatus, CYREZA.ELMStatus>> SetHeaders(CYREZA.Toggle toggle);

        FSharpAsync<FSharpResult<CYREZA.ELMStatus, CYREZA.ELMStatus>> SetInterfaceRequestTimeout(int timeout);

        FSharpAsync<FSharpResult<CYREZA.ELMStatus, CYREZA.ELMStatus>> SetTargetId(CANTarget target);
    }

    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ICANBusDependencies
    {
        IInterfaceConfiguration InterfaceConfiguration { get; }

        ICANBusConfiguration CANBusConfiguration { get; }
    }

    /// <summary>A request whose answer is read as a T.</summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ICANRequest<T>
    {
        /// <summary>
        /// T appears in no member; it only marks the answer type a request expects, as the
        /// example's logger requests do with ICANRequest&lt;Unit&gt;.
        /// </summary>
        CANRequest Request { get; }
    }

    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ICANResponse<T>
    {
        CANRequest Request { get; }

        T Response { get; }
    }

    /// <summary>
    /// A request as sent and, once answered, with the reply lines in CANResponse and its status.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CANRequest
    {
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public CANTarget Target { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public CANRequestType RequestType { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string CANMessage { get; }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpList<string> CANResponse { get; }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public CANRequestStatus Status { get; }

        /// <summary>
        /// Stores each argument unchanged with no checks; a fresh request passes an empty reply
        /// list and NotSent, as the example's Request helper does.
        /// </summary>
        public CANRequest(CANTarget target, CANRequestType requestType, string canMessage, FSharpList<string> canResponse, CANRequestStatus status)
        {
            Target = target;
            RequestType = requestType;
            CANMessage = canMessage;
            CANResponse = canResponse;
            Status = status;
        }
    }

    /// <summary>
    /// Each case is one shared instance with no tag and no equality override, so cases match only
    /// by reference and must be taken from the static properties.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class CANRequestStatus
    {
        internal static readonly CANRequestStatus _unique_NotSent = new CANRequestStatus();
        internal static readonly CANRequestStatus _unique_Success = new CANRequestStatus();
        internal static readonly CANRequestStatus _unique_NegativeResponse = new CANRequestStatus();
        internal static readonly CANRequestStatus _unique_GeneralFailure = new CANRequestStatus();
        internal static readonly CANRequestStatus _unique_RequestTypeNotSupported = new CANRequestStatus();

        /// <summary>
        /// The internal constructor keeps outside code from making an instance that would equal no
        /// case.
        /// </summary>
        internal CANRequestStatus() { }

        public static CANRequestStatus NotSent { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_NotSent; }
        public static CANRequestStatus Success { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => _unique_Success; }
        public static CANRequestStatus NegativeResponse { [CompilationMapping(SourceConstructFlags.UnionCase, 2)] get => _unique_NegativeResponse; }
        public static CANRequestStatus GeneralFailure { [CompilationMapping(SourceConstructFlags.UnionCase, 3)] get => _unique_GeneralFailure; }
        public static CANRequestStatus RequestTypeNotSupported { [CompilationMapping(SourceConstructFlags.UnionCase, 4)] get => _unique_RequestTypeNotSupported; }
    }

    /// <summary>Settings requests are the kind the CAN bus interface sends; a transfer it does not.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class CANRequestType
    {
        /// <summary>
        /// Set to 0 for Settings and 1 for Transfer; IsSettings reads it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        internal static readonly CANRequestType _unique_Settings = new CANRequestType(0);
        internal static readonly CANRequestType _unique_Transfer = new CANRequestType(1);

        internal CANRequestType(int _tag) { this._tag = _tag; }

        public static CANRequestType Settings { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_Settings; }
        public static CANRequestType Transfer { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => _unique_Transfer; }

        /// <summary>
        /// Only Settings has a test; any other tag means Transfer.
        /// </summary>
        public bool IsSettings => _tag == 0;
    }

    /// <summary>Where a request goes: every controller, or the one at a request id.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class CANTarget : IStructuralEquatable
    {
        internal static readonly CANTarget _unique_Broadcast = new _Broadcast();

        internal CANTarget() { }

        public static CANTarget Broadcast { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_Broadcast; }

        /// <summary>
        /// Each call allocates a new Direct, so two targets with the same id are distinct objects;
        /// they are still equal through Equals.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static CANTarget NewDirect(uint item) => new Direct(item);

        /// <summary>
        /// Direct is 1 and Broadcast is 0, matching the union case numbers.
        /// </summary>
        public int Tag => this is Direct ? 1 : 0;

        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        internal sealed class _Broadcast : CANTarget { }

        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        public sealed class Direct : CANTarget
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly uint item;

            internal Direct(uint item) { this.item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public uint Item => item;
        }

        /// <summary>
        /// Equal tags are required first, so the cast to Direct only runs when both sides are
        /// Direct; NewDirect(0x7E0) equals another NewDirect(0x7E0), and Broadcast equals only
        /// Broadcast.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is CANTarget other && Tag == other.Tag && (!(this is Direct self) || self.item == ((Direct)other).item);

        /// <summary>
        /// Broadcast hashes to 0. For Direct 0x7E0 the id is 2016, plus 64 gives 2080, and adding
        /// -1640531527 gives -1640529447. Equal ids give equal hashes, which keeps this consistent
        /// with Equals.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => this is Direct self ? -1640531527 + ((int)self.item + (1 << 6)) : 0;

        /// <summary>
        /// Both object overrides go through the F# generic comparer and are sealed, so the cases
        /// share one definition of equality and hashing.
        /// </summary>
        public sealed override bool Equals(object obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
}
