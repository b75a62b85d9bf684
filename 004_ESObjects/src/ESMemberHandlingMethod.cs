namespace ESObjects
{
    /// <summary>
    /// What to do when an incoming member conflicts or is missing.
    /// </summary>
    public enum ESMemberHandlingMethod
    {
        Ignore, Error, Add, Increment, Renumber, Manual
    }
}
