namespace EvviTix.ES
{
    /// <summary>
    /// Who a request's log lines belong to: its session, connection, client and TM1 user, host
    /// and thread.
    /// </summary>
    public class LogInfo
    {
        public string SessionID { get; set; }
        public string ConnectionName { get; set; }
        public string ClientUserName { get; set; }
        public string HostAddress { get; set; }
        public string TM1UserName { get; set; }
        public int ThreadID { get; set; }
    }
}
