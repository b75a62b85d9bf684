/*
 * Pairs a status string with a message; both stay null until set.
 */
namespace ServerConfiguration
{
    public class TestStatus
    {
        public string Status { get; set; }
        public string Message { get; set; }
    }
}
