/*
 * Pairs an internal ILogWriter target, which is null until assigned, with an internal lock object.
 */
using System;

namespace PELVALIN.Instrumentation.Logging;

[Serializable]
public class StreamLogger
{
    internal ILogWriter logWriter = default!;
    internal object lockObj = new();

}
