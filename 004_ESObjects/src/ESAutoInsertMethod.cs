namespace ESObjects
{
    /// <summary>
    /// How a new member's position is chosen.
    /// </summary>
    public enum ESAutoInsertMethod
    {
        ByParent, ByDimension
    }
}
