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
      Ignore
    }
}
