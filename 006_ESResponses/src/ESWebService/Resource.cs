namespace ESWebService
{
    /// <summary>
    /// Names of the files the web service looks for under ESWebData.
    /// </summary>
    internal static class Resource
    {
        /// <summary>The headless browser that signs on to CAM and reads the passport.</summary>
        public const string DefaultHeadlessBrowserName = "phantomjs.exe";

        /// <summary>The script the headless browser runs for that sign-on.</summary>
        public const string DefaultHeadlessBrowserScriptName = "campassport.js";
    }
}
