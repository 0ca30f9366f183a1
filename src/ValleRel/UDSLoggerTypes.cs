/*
 * Immutable data types for a UDS logger: the bytes of one logged frame, a result whose only case
 * is ConfigFailure, a list of configuration requests, and a record of three requests. Each type
 * takes its values in its constructor and exposes them through read-only members.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using PELVALIN.Communications;

namespace ValleRel
{
    /// <summary>The data bytes of one logged frame.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class UDSLoggerFrame
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpList<byte> item;

        /// <summary>
        /// The list is stored as given, with no check for null or empty.
        /// </summary>
        internal UDSLoggerFrame(FSharpList<byte> item) { this.item = item; }

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public FSharpList<byte> Item => item;
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class UDSLoggerResult
    {
        /// <summary>
        /// ConfigFailure carries no data, so the ConfigFailure property returns this one shared
        /// instance on every read.
        /// </summary>
        internal static readonly UDSLoggerResult _unique_ConfigFailure = new UDSLoggerResult();

        internal UDSLoggerResult() { }

        public static UDSLoggerResult ConfigFailure { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => _unique_ConfigFailure; }
    }

    /// <summary>The requests makeEngine sends, in order, before it gives an engine.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class UDSLoggerConfigRequests<T>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpList<ICANRequest<T>> item;

        internal UDSLoggerConfigRequests(FSharpList<ICANRequest<T>> item) { this.item = item; }

        /// <summary>
        /// This is the public way to build the value; the list is kept as given, order included,
        /// and is not checked for null or empty.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static UDSLoggerConfigRequests<T> NewUDSLoggerConfigRequests(FSharpList<ICANRequest<T>> item) => new UDSLoggerConfigRequests<T>(item);

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public FSharpList<ICANRequest<T>> Item => item;
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class UDSStartStopRequests<T>
    {
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public ICANRequest<T> LogSelectRequest { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public ICANRequest<T> LogStartRequest { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public ICANRequest<T> LogEndRequest { get; }

        /// <summary>
        /// Each request is stored as passed, with no null check; the three properties are get-only,
        /// so the record cannot change after construction.
        /// </summary>
        public UDSStartStopRequests(ICANRequest<T> logSelectRequest, ICANRequest<T> logStartRequest, ICANRequest<T> logEndRequest)
        {
            LogSelectRequest = logSelectRequest;
            LogStartRequest = logStartRequest;
            LogEndRequest = logEndRequest;
        }
    }
}
