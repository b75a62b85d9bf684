namespace ESObjects
{
    /// <summary>
    /// Kinds of server object that can be listed.
    /// </summary>
    public enum ESListType
    {
        Applications, Chores, Dimensions, Subsets, Cubes, Views, Processes,
        Unknown,
        // Other names for the members above, as callers use them.
        Chore = Chores, Cube = Cubes, PROCESS = Processes, View = Views, ViewDimensions = Dimensions
    }
}
