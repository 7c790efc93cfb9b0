using AddinExpress.AddIns.Common;

namespace AddIns.Templates.Statistic
{
    internal enum Addin { FuzzyDuplicateFinder }

    internal enum IncreaseType { Launch }

    /// <summary>
    /// Counts how often each add-in does each kind of thing, in the registry under
    /// Software\Ixnenex\Statistic\(add-in).
    /// </summary>
    internal class Statistic
    {
        private static Statistic instance;

        internal static Statistic GetInstance()
        {
            if (instance == null)
                instance = new Statistic();
            return instance;
        }

        internal static void Increase(Addin addin, IncreaseType kind)
        {
            string key = adxRegSettings.GetOptionsRegistryKey("Statistic", addin.ToString());
            adxRegSettings.RegSetIntValue(key, kind.ToString(), adxRegSettings.RegGetIntValue(key, kind.ToString(), 0) + 1);
        }
    }
}
