/*
 * Shared helpers for the add-in: per-user registry settings, an exception log file, message boxes,
 * screen DPI scaling with a lazily made placeholder bitmap, opening help with the host's version,
 * and a marketing notice that runs the licence check in buy-now mode. They stand apart from each
 * other, except that DPIImages sizes its bitmap from the DPI that DPIUtils reads once and caches.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AddinExpress.AddIns.Common
{
    internal enum IxnenexAddinBuyNowUrlCode { FuzzyDuplicateFinder }

    /// <summary>
    /// Settings are values under HKEY_CURRENT_USER\Software\Ixnenex\(product)[\(sub)]; a missing
    /// value reads as the caller's default. Booleans are stored as 0 or 1.
    /// </summary>
    internal static class adxRegSettings
    {
        /// <summary>
        /// A null or empty sub leaves the key at product level, with no trailing backslash.
        /// </summary>
        internal static string GetOptionsRegistryKey(string product, string sub)
        {
            return @"Software\Ixnenex\" + product + (string.IsNullOrEmpty(sub) ? string.Empty : @"\" + sub);
        }

        private static object get(string key, string name)
        {
            // OpenSubKey opens the key read-only and gives null for a missing key, so a missing
            // key reads the same as a missing value.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                return k == null ? null : k.GetValue(name);
        }

        private static void set(string key, string name, object value)
        {
            // CreateSubKey opens the key for writing, creating it and any missing parent keys.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
                k.SetValue(name, value);
        }

        internal static bool RegGetBoolValue(string key, string name, bool defaultValue)
        {
            object v = get(key, name);
            // Convert.ToInt32 takes the stored number or a numeric string; any non-zero value is
            // true, so 2 reads as true, and a non-numeric string throws.
            return v == null ? defaultValue : Convert.ToInt32(v) != 0;
        }

        internal static void RegSetBoolValue(string key, string name, bool value)
        {
            set(key, name, value ? 1 : 0);
        }

        internal static int RegGetIntValue(string key, string name, int defaultValue)
        {
            object v = get(key, name);
            return v == null ? defaultValue : Convert.ToInt32(v);
        }

        internal static void RegSetIntValue(string key, string name, int value)
        {
            set(key, name, value);
        }

        internal static string RegGetStringValue(string key, string name, string defaultValue)
        {
            object v = get(key, name);
            return v == null ? defaultValue : v.ToString();
        }

        /// <summary>
        /// Null is stored as an empty string, which then reads back as empty, not as the default.
        /// </summary>
        internal static void RegSetStringValue(string key, string name, string value)
        {
            set(key, name, value ?? string.Empty);
        }
    }

    /// <summary>
    /// Appends the place, time and exception to (local application data)\Ixnenex\(product).log.
    /// </summary>
    internal class Logger
    {
        private readonly string version;
        private readonly string path;
        private readonly bool enabled;

        internal Logger(string product, string version, bool isCollection, bool enabled)
        {
            this.version = version;
            this.enabled = enabled;
            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixnenex", product + ".log");
        }

        internal void AddException(string where, Exception e)
        {
            // A disabled logger touches no file or folder.
            if (!enabled)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // One entry per call: local time, version, place and the exception's ToString, which
            // brings the stack trace and can span several lines.
            File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3}{4}", DateTime.Now, version, where, e, Environment.NewLine));
        }
    }

    internal class DisplayModeParameters
    {
        internal static DisplayModeParameters Instance;

        internal DisplayModeParameters(string optionsKey)
        {
        }
    }

    internal static class Messages
    {
        internal static void ShowWarning(Icon icon, string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        internal static void ShowInformation(Icon icon, string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    internal static class DPIUtils
    {
        private static int dpi;

        internal static int DPI
        {
            get
            {
                // 0 means not read yet: the first call measures the screen's horizontal DPI
                // through a null window handle and caches it for the life of the process.
                if (dpi == 0)
                    using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                        dpi = (int)g.DpiX;
                return dpi;
            }
        }

        /// <summary>Scales a size given for 96 DPI to the screen's DPI.</summary>
        internal static int GetSizeFromDpiInt(int size)
        {
            // Multiplies before the integer division: 16 at 144 DPI gives 16 * 144 / 96 = 24, and
            // at 120 DPI it gives 20.
            return size * DPI / 96;
        }

        /// <summary>From 144 DPI (150%) on, the ribbon gets the short tab captions.</summary>
        internal static bool IsShortRibbonTabNames(IntPtr hwnd)
        {
            // At 120 DPI (125%) this is false; at 144 it is true.
            return DPI >= 144;
        }
    }

    internal static class DPIImages
    {
        private static Bitmap check;

        /// <summary>A blank placeholder image.</summary>
        internal static Bitmap fdf_check
        {
            get
            {
                // Made once at the first call's DPI and shared by every caller, so disposing it
                // would break later uses.
                if (check == null)
                    check = new Bitmap(DPIUtils.GetSizeFromDpiInt(16), DPIUtils.GetSizeFromDpiInt(16));
                return check;
            }
        }
    }

    internal static class adxHtmlHelp
    {
        internal static void ShowHelpWithHostVersion(string link, string hostVersion)
        {
            // The host version is appended after '?', so the link must not carry a query of its
            // own.
            Process.Start(link + "?excel=" + hostVersion);
        }
    }
}

namespace AddinExpress.AddIns.Common.Marketing
{
    internal static class MarketingUtils
    {
        /// <summary>An unregistered copy is offered the licence.</summary>
        internal static void ShowMarketingNoticeIfNeeded(AdxThreadInfoProperties props)
        {
            // Each call builds a fresh check; a registered copy sees nothing.
            new AdxThreadInfoCheck(false).Execute(props, AdxThreadInfoCheck.DialogueMode.ShowBuyNow, DisplayModeParameters.Instance);
        }
    }
}
