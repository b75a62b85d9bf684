/*
 * Holds one application pool's values for the pools list, all as strings, with an item type that
 * is fixed rather than stored.
 */
namespace ServerConfiguration
{
    /// <summary>
    /// A row of the application pools list.
    /// </summary>
    public class ApplicationPoolItem
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public string Status { get; set; }
        public string ManagedRuntimeVersion { get; set; }
        public string PipelineMode { get; set; }
        public string IdentityName { get; set; }
        public string ApplicationCount { get; set; }

        /// <summary>
        /// Read-only, so every instance reports ApplicationPool whatever its other values.
        /// </summary>
        public ItemType ItemType
        {
            get { return ItemType.ApplicationPool; }
        }
    }
}
