/*
 * Stores one server application's settings as a data contract, and derives two cache switches from
 * them. The constructor fills every nested section and list and sets the numeric defaults, so a
 * newly built config has no null parts. A deserialized config can have null parts, because the
 * data contract serializer does not run constructors, which is why the cache checks and
 * EmailInfoGet test for null. Members marked EmitDefaultValue = false are left out of the
 * serialized form when null or default. The others are always written.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RenneNia;

namespace ESObjects
{
    /// <summary>
    /// The settings of a server application: its TM1 connection, language, logging and trace,
    /// caching, thresholds and limits, e-mail notification and the web methods' switches.
    /// </summary>
    [DataContract]
    public class ESConfig
    {
        /// <summary>
        /// Each reference-typed section gets an empty instance here, so code working on a new
        /// config can read TraceSettings, Features or Email without a null check.
        /// </summary>
        public ESConfig()
        {
            TM1Connection = new TM1Connection();
            CacheSettings = new CacheSettings();
            GlobalCacheViews = new List<CachedView>();
            GlobalCacheDimensions = new List<CachedDimension>();
            TraceSettings = new TraceFlags();
            Features = new Features();
            ESMethods = new List<ESMethod>();
            Email = new EmailInfo();
            SessionTimeout = 20;
            // Starts with no limit on web operations, since 0 counts as none.
            ConnectionTimeout = 0;
            LargeViewThreshold = 0;
            LargeSubsetThreshold = 0;
            // Unlike the two thresholds just above, these two start above 0, at 5000 and 50.
            ViewChunkSize = 5000;
            PreviewViewRowLimit = 50;
            UpdateCheckFrequency = Schedule.Epoch.None;
            // No scheduled update checks, and the last check at DateTime.MinValue, which is
            // earlier than any real check time.
            LastUpdateCheck = DateTime.MinValue;
        }

        [DataMember(EmitDefaultValue = false)] public string ConfigVersion { get; set; }
        [DataMember(EmitDefaultValue = false)] public TM1Connection TM1Connection { get; set; }
        [DataMember(EmitDefaultValue = false)] public string LanguagePath { get; set; }
        [DataMember(EmitDefaultValue = false)] public string TM1WebUrl { get; set; }
        [DataMember(EmitDefaultValue = false)] public string Proxy { get; set; }
        /// <summary>
        /// EmitDefaultValue = true makes this flag appear in the serialized form even when false,
        /// unlike the string members above, which are left out when null.
        /// </summary>
        [DataMember(EmitDefaultValue = true)] public bool UseTm1WebProxy { get; set; }

        [DataMember(EmitDefaultValue = true)] public bool EnableLogging { get; set; }
        [DataMember(EmitDefaultValue = false)] public string LogFile { get; set; }
        [DataMember(EmitDefaultValue = false)] public string LogFormat { get; set; }
        [DataMember(EmitDefaultValue = false)] public string TraceFile { get; set; }
        [DataMember(EmitDefaultValue = false)] public TraceFlags TraceSettings { get; set; }

        [DataMember(EmitDefaultValue = false)] public CacheSettings CacheSettings { get; set; }
        [DataMember(EmitDefaultValue = false)] public List<CachedView> GlobalCacheViews { get; set; }
        [DataMember(EmitDefaultValue = false)] public List<CachedDimension> GlobalCacheDimensions { get; set; }

        /// <summary>Minutes a session lives without a request.</summary>
        [DataMember(EmitDefaultValue = true)] public int SessionTimeout { get; set; }
        /// <summary>Seconds a web operation may take; 0 or less is no limit.</summary>
        [DataMember(EmitDefaultValue = true)] public int ConnectionTimeout { get; set; }
        [DataMember(EmitDefaultValue = true)] public int LargeViewThreshold { get; set; }
        [DataMember(EmitDefaultValue = true)] public int LargeSubsetThreshold { get; set; }
        [DataMember(EmitDefaultValue = true)] public int ViewChunkSize { get; set; }
        [DataMember(EmitDefaultValue = true)] public int PreviewViewRowLimit { get; set; }
        [DataMember(EmitDefaultValue = false)] public string AllowedUploadExtensions { get; set; }

        [DataMember(EmitDefaultValue = false)] public List<ESMethod> ESMethods { get; set; }
        [DataMember(EmitDefaultValue = false)] public Features Features { get; set; }
        [DataMember(EmitDefaultValue = false)] public EmailInfo Email { get; set; }

        [DataMember(EmitDefaultValue = true)] public Schedule.Epoch UpdateCheckFrequency { get; set; }
        [DataMember(EmitDefaultValue = true)] public DateTime LastUpdateCheck { get; set; }

        /// <summary>Set by the web service when it hands the config out.</summary>
        [DataMember(EmitDefaultValue = true)] public bool IsTrial { get; set; }
        [DataMember(EmitDefaultValue = true)] public int TrialDaysLeft { get; set; }
        [DataMember(EmitDefaultValue = true)] public int VersionMajor { get; set; }
        [DataMember(EmitDefaultValue = true)] public int VersionMinor { get; set; }
        [DataMember(EmitDefaultValue = true)] public int VersionBuild { get; set; }

        /// <summary>
        /// True when the cache settings turn on all caching or session caching. For example, All =
        /// false, Session = true, Global = false gives true here and false from
        /// IsGlobalCacheEnabled.
        /// </summary>
        public bool IsSessionCacheEnabled()
        {
            // A config read without a CacheSettings member has null here and counts as having no
            // cache.
            return CacheSettings != null && (CacheSettings.All || CacheSettings.Session);
        }

        public bool IsGlobalCacheEnabled()
        {
            return CacheSettings != null && (CacheSettings.All || CacheSettings.Global);
        }

        /// <summary>
        /// A copy of the notification settings, since callers fill the subject and body in.
        /// </summary>
        public EmailInfo EmailInfoGet()
        {
            // A missing Email section yields a copy of a new EmailInfo's values instead of a null
            // reference.
            EmailInfo email = Email ?? new EmailInfo();
            // Fields are assigned one by one, so setting the copy's subject or body leaves Email
            // unchanged for the next caller.
            return new EmailInfo
            {
                SmtpServer = email.SmtpServer,
                SmtpPort = email.SmtpPort,
                EnableSsl = email.EnableSsl,
                SmtpUserName = email.SmtpUserName,
                SmtpPassword = email.SmtpPassword,
                From = email.From,
                NotifyOnSuccess = email.NotifyOnSuccess,
                SuccessRecipients = email.SuccessRecipients,
                SuccessSubject = email.SuccessSubject,
                SuccessBody = email.SuccessBody,
                NotifyOnFailure = email.NotifyOnFailure,
                ErrorRecipients = email.ErrorRecipients,
                ErrorSubject = email.ErrorSubject,
                ErrorBody = email.ErrorBody
            };
        }
    }
}
