using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace ValleRel.ELM.CAN.GMLAN.Base
{
    /// <summary>
    /// Response handler of the broadcast $1A B0 request (CanStatusHelpers.BroadcastRequests).
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ReadDataByIdentifier
    {
        public static FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>> responseHdlr => BroadcastHandler.Instance;
    }

    /// <summary>
    /// Response handler of the broadcast $28 request (CanStatusHelpers.BroadcastRequests).
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class DisableNormalCommunication
    {
        public static FSharpFunc<CANISORequest, FSharpFunc<CANStatus, CANISORequest>> responseHdlr => BroadcastHandler.Instance;
    }

    /// <summary>
    /// Every controller answers a broadcast in one raw frame, so each frame is cut to its
    /// length-prefixed payload before it is judged (ISOSender.responseBroadcastHdlr).
    /// </summary>
    [Serializable]
    internal sealed class BroadcastHandler : OptimizedClosures.FSharpFunc<CANISORequest, CANStatus, CANISORequest>
    {
        [DebuggerNonUserCode]
        internal BroadcastHandler()
        {
        }

        public override CANISORequest Invoke(CANISORequest req, CANStatus status) => ISOSender.responseBroadcastHdlr(req, status);

        internal static readonly BroadcastHandler Instance = new BroadcastHandler();
    }
}
