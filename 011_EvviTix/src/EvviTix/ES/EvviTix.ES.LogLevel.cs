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
        Debug,
        // Other names for the members above, as callers use them.
        ERROR = Error, Error_ = Error, Warn = Warning, Warn_ = Warning, Information = Info, INFO_NORMAL = Info,
        TRACE = Trace, Detail = Trace, DETAIL = Trace, INFO_DETAIL = Trace,
        DEBUG = Debug, SuperDetail = Debug, Verbose = Debug, DIAGNOSTIC = Debug
    }
}
