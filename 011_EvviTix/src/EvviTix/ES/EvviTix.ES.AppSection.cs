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
        GENERAL = Startup, API = Startup, Server = Connections, ENTERPRISE_VENDOR = Connections,
        View = Views, tm1views_mgr = Views, Import = Views, DATA = Views, TM1API = Processes, Subset = Subsets, BusinessRule = Subsets
    }
}
