using System.Collections.Generic;

namespace EvviTix.ES.Managed
{
    /// <summary>
    /// What one request carries into the cache and the TM1 layer: its database file, its
    /// session, and the published views it may read.
    /// </summary>
    public class RequestContextNet
    {
        public string UserId { get; set; }
        public string SessionId { get; set; }
        public string DatabaseFilePath { get; set; }
        public List<ESObjects.ESViewDefn> PublishedViews { get; set; }
        public ESObjects.ESDataTable DataTable { get; set; }
        public bool EnableViewExtracts { get; set; }
    }
}
