/*
 * Defines the cache entries that ESCache stores: a base entry with naming, timing, storage and
 * scope settings plus a wait handle, a view entry, a dimension entry, and a plain container that
 * lists both kinds. Settings tagged DataMember take part in data-contract serialization and are
 * left out when they hold their default value. Runtime state is excluded from data-contract,
 * JavaScriptSerializer and XmlSerializer output; this covers the cache key, timers, file path,
 * status, scope and the cached data itself. A thread that finds a view still loading calls Wait on
 * its entry and is released by Set, which ESCache calls when the view is added or abandoned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using System.Timers;

namespace ESObjects
{
    [DataContract]
    public class CachedObject
    {
        /// <summary>
        /// Counts Wait calls that no Set has matched yet, floored at zero.
        /// </summary>
        private int _waitCount = 0;
        private System.Threading.EventWaitHandle _waitHandle = null;

        public CachedObject()
        {
            // An AutoResetEvent releases one waiter per Set, and a Set with nobody waiting leaves
            // it signaled, so the next Wait returns at once.
            _waitHandle = new System.Threading.AutoResetEvent(false);
        }

        /// <summary>
        /// Counts the caller in before blocking until the next Set.
        /// </summary>
        public void Wait()
        {
            _waitCount++;
            _waitHandle.WaitOne();
        }

        public void Set()
        {
            _waitCount--;
            if (_waitCount < 0) { _waitCount = 0; }
            _waitHandle.Set();
        }

        public int WaitCount
        {
            get
            {
                return _waitCount;
            }
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name { get; set; }

        [IgnoreDataMember]
        [ScriptIgnore]
        [XmlIgnore]
        public string CacheKey { get; set; }

        /// <summary>
        /// Seconds between refresh events; ESCache multiplies this by 1000 for the timer interval.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int RefreshFrequency { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public CacheRefresh CacheRefresh { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public CacheLoadMethod CacheLoadMethod { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public CacheStoreMethod CacheStoreMethod { get; set; }

        /// <summary>
        /// Seconds until ESCache removes the entry; 0 or less starts no expiry timer.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int TTL { get; set; }

        /// <summary>
        /// ESCache sets this to local time when a view is added.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime Added { get; set; }

        /// <summary>
        /// ESCache sets this when it removes the entry, and ViewGlobalAdd refuses an entry already
        /// marked.
        /// </summary>
        [IgnoreDataMember]
        [ScriptIgnore]
        [XmlIgnore]
        public bool IsExpired { get; set; }

        /// <summary>
        /// Read only for on-disk storage, where ESCache writes the serialized view and later reads
        /// or deletes it.
        /// </summary>
        [IgnoreDataMember]
        [ScriptIgnore]
        [XmlIgnore]
        public string FilePath { get; set; }

        [IgnoreDataMember]
        [ScriptIgnore]
        [XmlIgnore]
        public CachedObjectStatus Status { get; set; }

        [IgnoreDataMember]
        [ScriptIgnore]
        [XmlIgnore]
        public Timer TimerTTL { get; set; }

        [IgnoreDataMember]
        [ScriptIgnore]
        [XmlIgnore]
        public Timer TimerRefresh { get; set; }

        [IgnoreDataMember]
        [ScriptIgnore]
        [XmlIgnore]
        public CacheScope CacheScope { get; set; }        
    }

    public class CachedView : CachedObject
    {
        [ScriptIgnore]
        [XmlIgnore]
        [IgnoreDataMember]
        public ESView View { get; set; }

        [ScriptIgnore]
        [XmlIgnore]
        [IgnoreDataMember]
        public List<Parser.WhereClauseParam> Params { get; set; }

        /// <summary>
        /// ESCache.ViewGet compares this with Equals, and it supplies the cache key when CacheKey
        /// is empty.
        /// </summary>
        [ScriptIgnore]
        [XmlIgnore]
        [IgnoreDataMember]
        public ESViewDefn ViewDefn { get; set; }

        [ScriptIgnore]
        [XmlIgnore]
        [IgnoreDataMember]
        public string SQLTableName { get; set; }

        /// <summary>
        /// The layout a configured cache view serves: the cleaned, lower-case names of its title,
        /// row and column dimensions.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<string> TitleNames { get; set; } = new List<string>();

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<string> RowNames { get; set; } = new List<string>();

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<string> ColumnNames { get; set; } = new List<string>();
    }

    public class CachedDimension : CachedObject
    {
        public CachedDimension() : base()
        {
            // New dimension entries begin in Loading status.
            Status = CachedObjectStatus.Loading;
        }

        [ScriptIgnore]
        [XmlIgnore]
        [IgnoreDataMember]
        public ESSubset Dimension { get; set; }

        /// <summary>
        /// Keyed by member ID with ESMember values, which is how DimensionGlobalMemberGet reads it.
        /// </summary>
        [ScriptIgnore]
        [XmlIgnore]
        [IgnoreDataMember]
        public System.Collections.Hashtable Members { get; set; }

        [ScriptIgnore]
        [XmlIgnore]
        [IgnoreDataMember]
        public SubsetProcOptions SubsetProcessingOptions { get; set; }

        /// <summary>
        /// Treats the first member's attribute list as the layout for all members and returns, in
        /// definition order, the position of each named attribute, matched case-insensitively.
        /// Definitions that are unnamed, named parentid or memberdepth, or that match no attribute
        /// are skipped. With attributes [Name, Color, Size] and definitions [size, parentid,
        /// weight] the result is [2]. Any null input or an empty member list gives an empty list.
        /// </summary>
        public List<int> GetAttributeIndexes(List<ESAttributeDefn> attrDefns)
        {
            List<int> attrIndexes = new List<int>();
            if (attrDefns != null && Dimension != null && Dimension.Members != null)
            {
                ESMember firstMember = Dimension.Members.FirstOrDefault();
                if (firstMember == null) return attrIndexes;
                foreach (ESAttributeDefn attrDefn in attrDefns)
                {
                    if (string.IsNullOrEmpty(attrDefn.Name) || attrDefn.Name.ToLower() == "parentid" || attrDefn.Name.ToLower() == "memberdepth") continue;

                    ESAttribute attribute = firstMember.Attributes.FirstOrDefault(x => x.Name.ToLower() == attrDefn.Name.ToLower());
                    if (attribute != null) attrIndexes.Add(firstMember.Attributes.IndexOf(attribute));
                }
            }
            return attrIndexes;            
        }
    }

    /// <summary>
    /// Plain holder for lists of view and dimension entries, both starting empty.
    /// </summary>
    public class CachedObjects
    {
        public List<CachedView> Views = new List<CachedView>();
        public List<CachedDimension> Dimensions = new List<CachedDimension>();

        public CachedObjects() { }
    }
}
