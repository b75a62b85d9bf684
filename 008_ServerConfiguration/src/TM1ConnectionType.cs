namespace ServerConfiguration
{
    /// <summary>
    /// How a TM1 connection signs in: TM1's own security or a CAM namespace, each integrated,
    /// with predefined credentials or with credentials the user is asked for.
    /// </summary>
    public enum TM1ConnectionType
    {
        Null,
        TM1Integrated,
        TM1Predefined,
        TM1UserPrompted,
        CAMNamespaceIntegrated,
        CAMNamespacePredefined,
        CAMNamespaceUserPrompted
    }
}
