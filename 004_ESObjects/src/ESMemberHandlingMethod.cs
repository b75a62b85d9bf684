namespace ESObjects
{
    /// <summary>
    /// What to do when an incoming member conflicts or is missing.
    /// </summary>
    public enum ESMemberHandlingMethod
    {
        Ignore, Error, Add, Increment, Renumber, Manual,
        Replace,
        // Other names for the members above, as callers use them.
        Default = Ignore, DefaultBehavior = Ignore, DoNotCreate = Error, ModifyExisting = Add, AutoNum = Increment
    }
}
