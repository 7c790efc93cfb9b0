/*
 * Name constants plus a ResourceManager property that hands out ui.ResourceManager, so callers
 * look up resource texts through this class.
 */
using System.Resources;

namespace AddinExpress.FuzzyDuplicateFinder.Localization
{
    internal static class strings
    {
        internal const string ProductName = "Ixnenex Fuzzy Duplicate Finder for Microsoft Excel";
        internal const string ProductNameShort = "Fuzzy Duplicate Finder";
        internal const string ProductHelpLink = "https://www.ixnenex.com/help/fuzzy-duplicate-finder/";

        internal static ResourceManager ResourceManager
        {
            get { return ui.ResourceManager; }
        }
    }
}
