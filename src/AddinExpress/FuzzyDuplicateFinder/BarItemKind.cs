/*
 * Lists the kinds of bar items used by the fuzzy duplicate finder. Its 17 members take the values
 * 0 to 16 in declaration order, so inserting or reordering members shifts every later value.
 */
using System.Runtime.ConstrainedExecution;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;

using AddinExpress.MSO;
using AddinExpress.XL;

using AddinExpress.AddIns.Common;



namespace AddinExpress.FuzzyDuplicateFinder
{
    #region BarEnum
    [ComVisible(false)]
    internal enum BarItemKind
    {
        /// <summary>
        /// Value 0, so it is also the default of an unset field.
        /// </summary>
        mkNone,
        mkSetAsRightValue,
        mkSetOriginalValue,
        mkUndoChanges,
        mkDeleteItem,
        mkExportTo,
        mkExportToWorkSheet,
        mkExportToFile,
        mkApplyChanges,
        mkFindTypos,
        mkApplyChangesAll,
        mkCollapseNode,
        mkExpandNode,
        mkSelectAll,
        mkNotRegister,
        mkCloseFinder,
        mkNewSearch
    }
    #endregion BarEnum
}
