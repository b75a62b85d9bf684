/*
 * Sends progress reports to a callback supplied by the caller. The two shorter overloads build a
 * ProgressInfo, with the event type defaulting to Progress, and both end in the third, which does
 * nothing when the callback is null.
 */
using System.Security.Cryptography;

namespace RenneNia
{
    public class ProgressManager
    {
        public static void ReportProgress(string status, ProgressCallbackDelegate callback)
        {
            ReportProgress(status, ProgressInfo.ProgressEventType.Progress, callback);
        }

        public static void ReportProgress(string status, ProgressInfo.ProgressEventType progressEventType, ProgressCallbackDelegate callback)
        {
            ReportProgress(new ProgressInfo(status, progressEventType), callback);
        }

        public static void ReportProgress(ProgressInfo progressInfo, ProgressCallbackDelegate callback)
        {
            if (callback == null)
                return;
            callback(progressInfo);
        }
    }
}
