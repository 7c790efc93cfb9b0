/*
 * Defines the fixed table that pairs each command kind with its keyboard shortcut. BarItemActions
 * fills itself once in its constructor. The tree list's key handler walks the table in insertion
 * order and passes the first entry whose shortcut equals the pressed key combination to the task
 * pane's DoAction.
 */
namespace AddinExpress.FuzzyDuplicateFinder
{
    using AddinExpress.FuzzyDuplicateFinder.Localization;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// Immutable pair of a command kind and its shortcut; both values are fixed at construction.
    /// </summary>
    [ComVisible(false)]
    internal class BarItemAction
    {
        private readonly BarItemKind kind;
        private readonly Shortcut shortcut;

        internal BarItemAction(BarItemKind AKind, Shortcut AShortcut, string AText)
        {
            this.kind = AKind;
            this.shortcut = AShortcut;
        }

        internal BarItemKind Kind
        {
            get => this.kind;
        }

        internal Shortcut Shortcut
        {
            get => this.shortcut;
        }
    }

    /// <summary>
    /// List of all command bindings, filled once in the constructor; the order decides which entry
    /// wins when two entries share a shortcut.
    /// </summary>
    [ComVisible(false)]
    internal class BarItemActions : ArrayList
    {
        internal BarItemActions()
        {
            base.Add(new BarItemAction(BarItemKind.mkSetAsRightValue, Shortcut.CtrlQ, ui.btnSetAsRightValue));
            // Ctrl+Z is bound here and again on the next line. The key handler stops at the first
            // match, so Ctrl+Z always reaches mkSetOriginalValue.
            base.Add(new BarItemAction(BarItemKind.mkSetOriginalValue, Shortcut.CtrlZ, ui.btnSetOriginalValue));
            base.Add(new BarItemAction(BarItemKind.mkUndoChanges, Shortcut.CtrlZ, ui.btnUndoChanges));
            base.Add(new BarItemAction(BarItemKind.mkDeleteItem, Shortcut.Del, ui.btnDeleteNode));
            base.Add(new BarItemAction(BarItemKind.mkExportTo, Shortcut.None, ui.btnExportTo));
            base.Add(new BarItemAction(BarItemKind.mkExportToWorkSheet, Shortcut.None, ui.btnExportToWorkSheet));
            base.Add(new BarItemAction(BarItemKind.mkExportToFile, Shortcut.None, ui.btnExportToFile));
            base.Add(new BarItemAction(BarItemKind.mkApplyChanges, Shortcut.F5, ui.btnApplyChanges));
            base.Add(new BarItemAction(BarItemKind.mkApplyChangesAll, Shortcut.CtrlF5, ui.btnApplyChangesAll));
            base.Add(new BarItemAction(BarItemKind.mkFindTypos, Shortcut.None, ui.btnFindTypos));
            base.Add(new BarItemAction(BarItemKind.mkNewSearch, Shortcut.None, ui.btnNewSearch));
            base.Add(new BarItemAction(BarItemKind.mkCollapseNode, Shortcut.None, ui.btnCollapseNode));
            base.Add(new BarItemAction(BarItemKind.mkExpandNode, Shortcut.None, ui.btnExpandNode));
            // The key handler matches Ctrl+A to this entry but stops without calling DoAction.
            base.Add(new BarItemAction(BarItemKind.mkSelectAll, Shortcut.CtrlA, ui.btnSelectAll));
            base.Add(new BarItemAction(BarItemKind.mkNotRegister, Shortcut.None, ui.btnNotRegister));
        }

        /// <summary>
        /// Empties the list; the entries hold only value fields, so nothing else needs releasing.
        /// </summary>
        internal void Dispose()
        {
            this.Clear();
        }
    }
}
