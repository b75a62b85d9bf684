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
        StoredProcedures
    }
}
