/*
 * Holds per-session state: the constructor stamps LastAccessed with local time, alongside a busy
 * flag, a worker Thread, an ESWeb manager and a TM1ConnType, while UserNameData pairs a user name
 * with its own access time.
 */
using System;
using System.Threading;

namespace ESWebService.Utils
{
    public class UserNameData
    {
        public string UserName { get; set; }
        public DateTime LastAccessed { get; set; }
    }

    public class ESSession
    {
        public ESSession()
        {
            this.LastAccessed = System.DateTime.Now;
        }
        public bool ThreadBusy { get; set; }
        public Thread Thread { get; set; }
        public ESWeb ESManager { get; set; }
        public DateTime LastAccessed { get; set; }
        public TM1ConnType TM1ConnectionType { get; set; }
    }
}
