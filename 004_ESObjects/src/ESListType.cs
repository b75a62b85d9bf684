namespace ESObjects
{
    /// <summary>
    /// Kinds of server object that can be listed.
    /// </summary>
    public enum ESListType
    {
        Applications, Chores, Dimensions, Subsets, Cubes, Views, Processes
    }
}
