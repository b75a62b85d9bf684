/*
 * Classifies an object's kind and publishing state; every name after DB is an alias.
 */
namespace ESObjects
{
    public enum ESObjectType
    {
        Private, TM1, ES, Common, Published, Scheduled, PublishedAndScheduled, PublishedWithError
         , DB,
        // Other names for the members above, as callers use them.
        Custom = ES, View = ES, PROCESS_REGULAR = ES, PublishedView = Published, PublishedStandardView = Published,
        /// <summary>
        /// Each alias has its target's value, so ChoreProlog == PublishedWithError is true and both
        /// names parse to the same member.
        /// </summary>
        PROCESS_POSTED = Published, ChoreProcedure = Published, Error = PublishedWithError,
        PROCESS_POSTED_ERRORED = PublishedWithError, ChoreProlog = PublishedWithError,
        PublishedConnectExtractView = PublishedAndScheduled, UnPublishedConnectExtractView = Scheduled,
        PrivateLocalView = Private, PublicLocalView = TM1, Public = TM1, SQLTable = DB
    }
}
