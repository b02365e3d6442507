/*
 * Compile-time constants for the plugin: a license module id, a user PIN, error-reporting and log
 * endpoints, and release, project and source labels.
 */
namespace Plugin.Extension
{
    public static class Consts
    {
        public const int PluginLicenseModuleId = 21016318;
        public const string IikoUserPin = "<iiko-user-pin>";

        public const string SentryDsn = "https://<sentry-public-key>@sentry.example/57";
        public const string ElkUrl = "https://logs.example";

        /// <summary>
        /// Consts are inlined into code that uses them, so callers must be rebuilt after a change.
        /// </summary>
        public const string ReleaseVersion = "0.2.8";
        public const string ReleaseType = "dev";
        public const string ProjectName = "iiko-quademex";
        public const string SourceName = "plugin";

        public const string PluginName = "QuademexPlugin";
    }
}
