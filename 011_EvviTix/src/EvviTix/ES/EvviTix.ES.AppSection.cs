#nullable enable

namespace EvviTix.ES
{
    /// <summary>
    /// Members take implicit values zero through twenty-one in declared order, so inserting or
    /// reordering entries changes every later numeric value.
    /// </summary>
    public enum AppSection
    {
        Startup,
        Config,
        Connections,
        ClientRequests,
        ClientResponses,
        ServerRequests,
        ServerResponses,
        SQL,
        Cache,
        Protocol,
        TM1Server,
        Cubes,
        Views,
        Dimensions,
        Subsets,
        Members,
        Attributes,
        Processes,
        Chores,
        Applications,
        Extracts,
        StoredProcedures,
        // Other names for the members above, as callers use them.
        GENERAL = Startup, API = Startup, Utility = Config, Process = Processes, Server = Connections, ENTERPRISE_VENDOR = Connections,
        View = Views, tm1views_mgr = Views, Import = Views, DATA = Views, TM1API = Processes, Subset = Subsets, BusinessRule = Subsets,
        Application = Applications, CLIENT_REQUESTS = ClientRequests, CORE_RUNTIME = Startup, CacheGlobal = Cache,
        ESAMNGR_CONNECTION = Connections, ESManager = Views, ESProcesses = Processes, ESSubsets = Subsets, ESViews = Views,
        ESWEBSERVICE = ClientRequests, ESWebService = ClientRequests, Global = Startup, Initialization = Startup,
        Login = Connections, Methods = ClientRequests, ODBC = SQL, SYSTEM = Startup, SectionN = Startup,
        ServiceResults = ClientResponses, Services = ClientRequests, TM1 = TM1Server, WS = ClientRequests
    }
}
