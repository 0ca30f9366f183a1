namespace PELVALIN.Instrumentation.Logging;

/// <summary>
/// This interface provides an extensible output mechanism for Logging
/// </summary>
public interface ILogWriter
{
    /// <summary>
    ///     Writes text to the output
    /// </summary>
    /// <param name="text"></param>
    void Log(string text);
}
