using System;


namespace ESObjects
{
    /// <summary>
    /// How a process datasource column is used.
    /// </summary>
    public enum ESProcessColType
    {
      Other,
      Element,
      Consolidation,
      Attribute,
      Data,
      Ignore,
      Label,
      ColElements,
      RowElements,
      None,
      // Other names for the members above, as callers use them.
      Numeric = Label, String = ColElements, AutoSkip = RowElements, MDX = None, Hierarchy = Ignore,
      Skip = Attribute, Key = Other, Normal = Other
    }
}
