namespace ESObjects
{
    public enum ESObjectType
    {
        /// <summary>
        /// DB follows PublishedWithError so earlier values keep their positions.
        /// </summary>
        Private, TM1, ES, Common, Published, Scheduled, PublishedAndScheduled, PublishedWithError
         , DB
    }
}
