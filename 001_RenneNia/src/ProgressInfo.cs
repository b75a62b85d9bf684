namespace RenneNia
{
    public delegate void ProgressCallbackDelegate(ProgressInfo progressInfo);

    /// <summary>
    /// One progress report: a status text and the kind of event it is.
    /// </summary>
    public class ProgressInfo
    {
        public enum ProgressEventType
        {
            Progress,
            Started,
            Completed,
            Error
        }

        public ProgressInfo(string status, ProgressEventType eventType)
        {
            Status = status;
            EventType = eventType;
        }

        public string Status { get; set; }
        public ProgressEventType EventType { get; set; }
    }
}
