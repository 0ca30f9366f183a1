namespace ValleRel.ELM.CAN
{
    using System;
    using System.Diagnostics;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    using PELVALIN.Communications.CYREZA;

    /// <summary>
    /// A CAN id as the ELM commands take it: an 11-bit id (atsh, atfcsh, atcf, atcra), a mask
    /// (atcm) or an address extension (atcea). Equal when case and value are equal, so
    /// CacheableProp.WithProp sees an unchanged id as unchanged.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class CANID : IEquatable<CANID>
    {
        internal CANID() { }
        public bool IsMask => this is Mask;
        public bool IsAE => this is AE;
        public int Tag => this switch { Mask _ => 1, AE _ => 2, _ => 0, };

        /// <summary>
        /// The id as the ELM takes it after a command, 3 upper-case hex digits ("7E0"). None when
        /// there is no id, or when it is a mask or an AE, which are no ids.
        /// </summary>
        public static FSharpOption<string> IdToStr(FSharpOption<CANID> id) =>
            id != null && id.Value is ID11bit canid ? FSharpOption<string>.Some(string.Format("{0:X3}", canid.item)) : null;

        /// <summary>
        /// None for a value that does not fit in 11 bits (above 0x7FF).
        /// </summary>
        public static FSharpOption<CANID> Make11bitID(int id) =>
            id >= 0 && id <= 0x7FF ? FSharpOption<CANID>.Some(new ID11bit((uint)id)) : null;

        /// <summary>
        /// Keeps the low 11 bits, the ones an 11-bit id has: 0xFF0 gives the mask 0x7F0.
        /// </summary>
        public static FSharpOption<CANID> Make11bitMask(int mask) => FSharpOption<CANID>.Some(new Mask((uint)mask & 0x7FF));

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static CANID NewAE(byte item) => new AE(item);

        public bool Equals(CANID obj) => obj != null && Tag == obj.Tag && Value == obj.Value;
        public sealed override bool Equals(object obj) => obj is CANID other && Equals(other);
        public sealed override int GetHashCode() => -1640531527 + ((int)Value + ((Tag << 6) + (Tag >> 2)));
        internal uint Value => this switch { Mask m => m.item, AE a => a.item, _ => ((ID11bit)this).item, };

        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        public class ID11bit : CANID
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly uint item;
            internal ID11bit(uint item) { this.item = item; }
        }
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        public class Mask : CANID
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly uint item;
            internal Mask(uint item) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public uint Item => item;
        }
        [Serializable] [System.Runtime.CompilerServices.SpecialName]
        public class AE : CANID
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly byte item;
            internal AE(byte item) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public byte Item => item;
        }
    }

    /// <summary>
    /// The ECU a request goes to, by its 11-bit request id.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ECUTarget
    {
        internal readonly CANID id;
        public ECUTarget(CANID id) { this.id = id; }
    }

    /// <summary>
    /// The ELM's CAN settings as last sent: header, flow-control header, filter, mask, AE, receive
    /// id, header display, auto format, and the two state changes Sender.sendCANTarget runs before a
    /// request: to one ECU (directState) and to the GM broadcast (gmBroadcastState).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ELMCANState
    {
        internal readonly Types.CacheableProp<FSharpOption<CANID>> header;
        internal readonly Types.CacheableProp<FSharpOption<CANID>> fcHeader;
        internal readonly Types.CacheableProp<FSharpOption<CANID>> filter;
        internal readonly Types.CacheableProp<FSharpOption<CANID>> mask;
        internal readonly Types.CacheableProp<FSharpOption<CANID>> ae;
        internal readonly Types.CacheableProp<FSharpOption<CANID>> responseId;
        internal readonly Types.CacheableProp<Toggle> displayHeader;
        internal readonly Types.CacheableProp<Toggle> autoFormat;
        internal readonly FSharpFunc<ELMCANState, FSharpFunc<ECUTarget, FSharpAsync<ELMCANState>>> directState;
        internal readonly FSharpFunc<ELMCANState, FSharpAsync<ELMCANState>> gmBroadcastState;

        public ELMCANState(Types.CacheableProp<FSharpOption<CANID>> header, Types.CacheableProp<FSharpOption<CANID>> fcHeader, Types.CacheableProp<FSharpOption<CANID>> filter, Types.CacheableProp<FSharpOption<CANID>> mask, Types.CacheableProp<FSharpOption<CANID>> ae, Types.CacheableProp<FSharpOption<CANID>> responseId, Types.CacheableProp<Toggle> displayHeader, Types.CacheableProp<Toggle> autoFormat, FSharpFunc<ELMCANState, FSharpFunc<ECUTarget, FSharpAsync<ELMCANState>>> directState, FSharpFunc<ELMCANState, FSharpAsync<ELMCANState>> gmBroadcastState)
        {
            this.header = header;
            this.fcHeader = fcHeader;
            this.filter = filter;
            this.mask = mask;
            this.ae = ae;
            this.responseId = responseId;
            this.displayHeader = displayHeader;
            this.autoFormat = autoFormat;
            this.directState = directState;
            this.gmBroadcastState = gmBroadcastState;
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ELMCANStates
    {
        /// <summary>
        /// Points the ELM at one ECU: header, flow-control header and filter take the ECU's id (as
        /// Config.ELM sets all three alike), and auto format goes back on. A setting whose value is
        /// unchanged and already sent is not sent again.
        /// </summary>
        public static FSharpAsync<ELMCANState> directState(ELMCANState state, ECUTarget ecu)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            var id = FSharpOption<CANID>.Some(ecu.id);
            return builder.Delay(FuncConvert.FromFunc((Unit unitVar) =>
                builder.Bind(state.header.WithProp(new Commands.CanIdGetterHeader(id)).Send, FuncConvert.FromFunc((Types.CacheableProp<FSharpOption<CANID>> hdr) =>
                    builder.Bind(state.fcHeader.WithProp(new Commands.CanIdGetterFCHeader(id)).Send, FuncConvert.FromFunc((Types.CacheableProp<FSharpOption<CANID>> fchdr) =>
                        builder.Bind(state.filter.WithProp(new Commands.CanIdGetterCANFilter(id)).Send, FuncConvert.FromFunc((Types.CacheableProp<FSharpOption<CANID>> filt) =>
                            builder.Bind(state.autoFormat.WithProp(new Commands.ToggleGetterAutoFormat(Toggle.On)).Send, FuncConvert.FromFunc((Types.CacheableProp<Toggle> autocf) =>
                                builder.Return(new ELMCANState(hdr, fchdr, filt, state.mask, state.ae, state.responseId, state.displayHeader, autocf, state.directState, state.gmBroadcastState))))))))))));
        }

        /// <summary>
        /// Readies the ELM for a GM broadcast: header 0x101 and auto format off, since
        /// Sender.treatAsRAWCAN writes the extended address and length into the data itself.
        /// </summary>
        public static FSharpAsync<ELMCANState> gmBroadcastState(ELMCANState state)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FuncConvert.FromFunc((Unit unitVar) =>
                builder.Bind(state.header.WithProp(new Commands.CanIdGetterHeader(CANID.Make11bitID(0x101))).Send, FuncConvert.FromFunc((Types.CacheableProp<FSharpOption<CANID>> hdr) =>
                    builder.Bind(state.autoFormat.WithProp(new Commands.ToggleGetterAutoFormat(Toggle.Off)).Send, FuncConvert.FromFunc((Types.CacheableProp<Toggle> autocf) =>
                        builder.Return(new ELMCANState(hdr, state.fcHeader, state.filter, state.mask, state.ae, state.responseId, state.displayHeader, autocf, state.directState, state.gmBroadcastState))))))));
        }
    }
}

namespace ValleRel.ELM.CAN.CYREZA
{
    using System;
    using Microsoft.FSharp.Core;
    using PELVALIN.Communications.CYREZA;

    /// <summary>
    /// The CYREZA adapter's settings as last sent by Config.CYREZA: automatic timing and the
    /// protocol time-out.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class STNCANState
    {
        internal readonly Types.CacheableProp<Toggle> autottp;
        internal readonly Types.CacheableProp<int> pto;

        public STNCANState(Types.CacheableProp<Toggle> autottp, Types.CacheableProp<int> pto)
        {
            this.autottp = autottp;
            this.pto = pto;
        }
    }
}
