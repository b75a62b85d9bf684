namespace ServerConfiguration
{
    /// <summary>
    /// What a node of the server tree, or a new instance, is.
    /// </summary>
    public enum ItemType
    {
        None,
        Server,
        Sites,
        Site,
        Application,
        ES,
        TM1Connect,
        TM1ESApplication,
        TM1ConnectApplication,
        ApplicationPools,
        ApplicationPool,
        DataAgents,
        TM1ConnectServer,
        Temporary
    }
}
