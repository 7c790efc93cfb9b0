/*
 * Gives the rest of the add-in access to the host Excel. Initialize must run first: it builds the
 * one adxExcelUtils, which parses Excel's major version and UI culture once. The other helpers
 * here reach Excel through adxExcelUtils.Application. LaunchConditions tests, in the caller's
 * order, protected view, a known version, a protected active worksheet and an open worksheet,
 * releasing each COM object it reads.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Templates.Localization;

namespace AddinExpress.AddIns.XL
{
    /// <summary>Excel versions by the major number of Excel's Version ("16.0").</summary>
    internal enum ExcelVersion { v_unknown = 0, v2000 = 9, v2002 = 10, v2003 = 11, v2007 = 12, v2010 = 14, v2013 = 15, v2016 = 16 }

    /// <summary>
    /// The Excel that hosts the add-in, with its version and user interface culture, read once by
    /// Initialize.
    /// </summary>
    internal class adxExcelUtils
    {
        /// <summary>
        /// Null until Initialize runs; every helper here that reads it fails before then.
        /// </summary>
        internal static adxExcelUtils Application { get; private set; }

        internal readonly _Application excelApp;
        internal readonly CultureInfo excelCulture;
        internal readonly ExcelVersion appVersion;

        private adxExcelUtils(_Application app)
        {
            excelApp = app;
            int major;
            // Uses the text before the first dot: "16.0" gives 16. A failed parse leaves 0, which
            // maps to v_unknown.
            int.TryParse(app.Version.Split('.')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out major);
            // A major the enum does not name, such as 13 or 17, becomes v_unknown.
            appVersion = Enum.IsDefined(typeof(ExcelVersion), major) ? (ExcelVersion)major : ExcelVersion.v_unknown;
            // The UI language ID is a Windows LCID; CultureInfo throws for one the system does not
            // know.
            excelCulture = new CultureInfo(app.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI));
        }

        internal static void Initialize(_Application app)
        {
            // A second call replaces the instance and reads version and culture again.
            Application = new adxExcelUtils(app);
        }

        /// <summary>The version's year ("2016"), empty for an unknown version.</summary>
        internal string HelpUrlOfficeVersion
        {
            // Drops the leading 'v' of the enum name: v2007 gives "2007".
            get { return appVersion == ExcelVersion.v_unknown ? string.Empty : appVersion.ToString().Substring(1); }
        }

        internal object ActiveSheet
        {
            get { return excelApp.ActiveSheet; }
        }

        internal Workbook ActiveWorkbook
        {
            get { return excelApp.ActiveWorkbook; }
        }

        internal Workbooks Workbooks
        {
            get { return excelApp.Workbooks; }
        }
    }

    internal static class adxWorksheetUtils
    {
        internal static bool IsWorksheet(object sheet)
        {
            // Chart sheets and null give false.
            return sheet is _Worksheet;
        }
    }

    internal static class adxUtils
    {
        internal static void ReleaseComObject(object obj)
        {
            // Null and plain .NET objects are skipped; for a COM wrapper, the reference count
            // drops by one.
            if (obj != null && Marshal.IsComObject(obj))
                Marshal.ReleaseComObject(obj);
        }
    }

    internal static class adxRangeUtils
    {
        /// <summary>The range at an address on the active sheet.</summary>
        internal static Range RangeByAddressLocal(string address)
        {
            // Type.Missing leaves out the second corner, so the address alone names the range.
            return adxExcelUtils.Application.excelApp.get_Range(address, Type.Missing);
        }
    }

    /// <summary>
    /// Checks run before a command: each kind in order, the first that fails denies, with a
    /// warning unless the caption is empty.
    /// </summary>
    internal static class LaunchConditions
    {
        internal enum lcKind { lcProtectedView, lcInvalidVersion, lcSDI, lcThereAreMinimumOneWorksheet }

        internal enum CheckResult { Allow, Deny }

        internal static CheckResult Check(Icon icon, string caption, params lcKind[] kinds)
        {
            // Kinds are tried in the caller's order and the first failure wins, so that order
            // picks the warning. With no kinds the result is Allow.
            foreach (lcKind kind in kinds)
            {
                string warning = failure(kind);
                if (warning == null)
                    continue;
                // A null or empty caption makes the check silent.
                if (!string.IsNullOrEmpty(caption))
                    Messages.ShowWarning(icon, warning, caption);
                return CheckResult.Deny;
            }
            return CheckResult.Allow;
        }

        /// <summary>The warning for a failed condition, or null when it holds.</summary>
        private static string failure(lcKind kind)
        {
            _Application app = adxExcelUtils.Application.excelApp;
            switch (kind)
            {
                case lcKind.lcProtectedView:
                    // The window is only compared with null after the release; releasing does not
                    // clear the local reference.
                    object window = app.ActiveProtectedViewWindow;
                    adxUtils.ReleaseComObject(window);
                    return window == null ? null : "This command is not available in Protected View. Enable editing first.";
                case lcKind.lcInvalidVersion:
                    return adxExcelUtils.Application.appVersion != ExcelVersion.v_unknown ? null : "This version of Microsoft Excel is not supported.";
                // Fails only when the active sheet is a worksheet with protected contents; a chart
                // sheet or no active sheet passes.
                case lcKind.lcSDI:
                    object sheet = app.ActiveSheet;
                    bool isProtected = sheet is _Worksheet && ((_Worksheet)sheet).ProtectContents;
                    adxUtils.ReleaseComObject(sheet);
                    return isProtected ? messages.WarningProtectedRange : null;
                // Handles lcThereAreMinimumOneWorksheet and any other value.
                default:
                    Workbooks books = app.Workbooks;
                    bool found = false;
                    // Workbooks is 1-based. The loop stops at the first book that has a worksheet,
                    // so with three books where the second qualifies, the third is never read.
                    for (int i = 1; i <= books.Count && !found; i++)
                    {
                        Workbook book = books[i];
                        Sheets sheets = book.Worksheets;
                        found = sheets.Count > 0;
                        adxUtils.ReleaseComObject(sheets);
                        adxUtils.ReleaseComObject(book);
                    }
                    adxUtils.ReleaseComObject(books);
                    return found ? null : "Open a workbook with at least one worksheet first.";
            }
        }

        internal static bool IsUserControlWhenRibbonClick(string caption)
        {
            return adxExcelUtils.Application.excelApp.UserControl;
        }
    }
}
