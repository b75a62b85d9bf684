namespace ESObjects
{
    /// <summary>
    /// How a new member's position is chosen.
    /// </summary>
    public enum ESAutoInsertMethod
    {
        ByParent, ByDimension,
        // Other names for the members above, as callers use them.
        Consecutive = ByParent, CreateAfterLastElementInHierarchy = ByParent, CreateAfterLastElementInDimension = ByDimension
    }
}
