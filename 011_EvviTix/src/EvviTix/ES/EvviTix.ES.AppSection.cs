#nullable enable

namespace EvviTix.ES
{
    /// <summary>
    /// Members take implicit values in declared order, so inserting or reordering entries changes
    /// every later numeric value.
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
        Process = Processes, ESProcesses = Processes, View = Views, ESViews = Views, Subset = Subsets, ESSubsets = Subsets,
        Application = Applications, CLIENT_REQUESTS = ClientRequests, CacheGlobal = Cache, TM1 = TM1Server,
        // Sections of their own that callers name; the configuration lists none of them.
        GENERAL = StoredProcedures + 1, API, Utility, Server, ENTERPRISE_VENDOR, tm1views_mgr, Import, DATA, TM1API, BusinessRule, CORE_RUNTIME,
        ESAMNGR_CONNECTION, ESManager, ESWEBSERVICE, ESWebService, Global, Initialization, Login, Methods, ODBC, SYSTEM,
        SectionN, ServiceResults, Services, WS
    }
}
