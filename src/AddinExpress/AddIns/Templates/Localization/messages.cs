/*
 * Fixed English message texts; NotSupportVersionFormat takes two format arguments, a name as {0}
 * and a version as {1}.
 */
namespace AddinExpress.AddIns.Templates.Localization
{
    internal static class messages
    {
        internal const string NotSupportVersionFormat = "{0} (version {1}) does not support this version of Microsoft Excel.";
        internal const string WarningProtectedRange = "The active worksheet is protected. Unprotect it and try again.";
    }
}
