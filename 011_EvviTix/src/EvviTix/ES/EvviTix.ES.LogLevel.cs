#nullable enable

namespace EvviTix.ES
{
    /// <summary>
    /// None is zero, so default(LogLevel) is None.
    /// </summary>
    public enum LogLevel
    {
        None,
        Log,
        Error,
        Warning,
        Info,
        Trace,
        Debug
    }
}
