/*
 * An Excel task pane that finds near-identical text values in the active sheet and lets the user
 * correct them. A search reads the chosen range into an array and makes a SearchItem per text cell
 * or per delimited piece. It then joins distinct values whose edit distance is within the limit,
 * using a union-find, and fills a two-level tree of group rows and item rows. Buttons and menu
 * items all go through DoAction, which picks its target rows and refreshes the buttons afterwards.
 * Applying writes each changed item's Correct Value to its cell and marks it applied, so Undo can
 * restore the original.
 */
namespace AddinExpress.FuzzyDuplicateFinder
{
    using AddinExpress.AddIns.AdxControls;
    using AddinExpress.AddIns.Common;
    using AddinExpress.FuzzyDuplicateFinder.Localization;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// The finder pane: search options on top, then the groups of similar values found in the
    /// searched range, with the buttons that set, apply, undo and export the corrections.
    /// </summary>
    [ComVisible(false)]
    public class xlFinderTaskPane : AddinExpress.XL.ADXExcelTaskPane
    {
        /// <summary>
        /// Got once in the constructor; ExcelApp reaches Excel through its Module's host
        /// application.
        /// </summary>
        internal AddinManager module;
        internal FinderParamStore FuzzyParams;
        internal BarItemActions ItemActions;
        internal NumericUpDown spinnerMaxNumberDiff;
        internal NumericUpDown spinnerMinLength;
        internal CheckBox checkBoxSplitCell;
        internal CheckBox checkBoxMatchCase;
        internal DelimitersPicker comboBoxDelimiters;
        internal FuzzyFinderTreeList treeList;
        private Label labelRange;
        private TableLayoutPanel panelOptions;
        private FlowLayoutPanel panelButtons;
        private Button buttonApply;
        private Button buttonUndo;
        private Button buttonExport;
        private ContextMenuStrip exportMenu;
        private ToolTip toolTip;
        /// <summary>
        /// The stores behind the shown results; null while there are no results, which is when
        /// InitControls refreshes the range label.
        /// </summary>
        private TreeListStore root;
        // The delimiters of the last search: the word numbers of partial items refer to them.
        private string searchDelimiters = string.Empty;

        public xlFinderTaskPane()
        {
            this.module = AddinManager.Getinstance();
            this.ItemActions = new BarItemActions();
            this.InitializeComponent();
            // Built after InitializeComponent and handed this pane, so the option controls already
            // exist when the store is created.
            this.FuzzyParams = new FinderParamStore(this);
            this.treeList = new FuzzyFinderTreeList(this);
            // Needs ItemActions, created above, because CreateContextMenu walks it.
            this.treeList.ContextMenuStrip = this.CreateContextMenu();
            base.Controls.Add(this.treeList);
            // Brought in front of the panels added during InitializeComponent.
            this.treeList.BringToFront();
            // Starts in search mode: options visible, with the tree and the result buttons hidden.
            this.ShowResults(false);
        }

        /// <summary>
        /// Null when the host is not an Excel Application.
        /// </summary>
        internal Excel.Application ExcelApp
        {
            get { return this.module.Module.HostApplication as Excel.Application; }
        }

        /// <summary>
        /// Controls added later to the same dock edge are laid out first, so panelRange, added
        /// last, sits above panelOptions at the top, while panelButtons takes the bottom. The
        /// delimiter picker is enabled only while Split cells is checked, through the
        /// CheckedChanged handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolTip = new ToolTip();
            this.Text = ui.FormName;
            this.MinimumSize = new Size(Consts.minWidthOfTaskPane, 0);
            this.ClientSize = new Size(Consts.minWidthOfTaskPane, 600);

            FlowLayoutPanel panelRange = new FlowLayoutPanel();
            panelRange.Dock = DockStyle.Top;
            panelRange.AutoSize = true;
            panelRange.Padding = new Padding(4);
            panelRange.Controls.Add(NewLabel(ui.lbUsedRangeText));
            this.labelRange = NewLabel(string.Empty);
            panelRange.Controls.Add(this.labelRange);

            this.spinnerMaxNumberDiff = new NumericUpDown();
            this.spinnerMaxNumberDiff.Minimum = 1;
            this.spinnerMaxNumberDiff.Maximum = 20;
            this.spinnerMaxNumberDiff.Width = 60;
            this.toolTip.SetToolTip(this.spinnerMaxNumberDiff, ui.spMaxNumberDiffToolTip);
            this.spinnerMinLength = new NumericUpDown();
            this.spinnerMinLength.Minimum = 1;
            this.spinnerMinLength.Maximum = 100;
            this.spinnerMinLength.Width = 60;
            this.toolTip.SetToolTip(this.spinnerMinLength, ui.spMinLengthToolTip);
            this.checkBoxMatchCase = NewCheckBox(ui.checkMatchCaseCaption, ui.checkMatchCaseToolTip);
            this.checkBoxSplitCell = NewCheckBox(ui.checkSplitCellCaption, ui.checkSplitCellToolTip);
            this.checkBoxSplitCell.CheckedChanged += delegate { this.comboBoxDelimiters.Enabled = this.checkBoxSplitCell.Checked; };
            this.comboBoxDelimiters = new DelimitersPicker();
            this.comboBoxDelimiters.Enabled = false;
            Button buttonSearch = this.NewButton(ui.btnSearchTyposText, null, BarItemKind.mkFindTypos);
            buttonSearch.Anchor = AnchorStyles.Right;

            this.panelOptions = new TableLayoutPanel();
            this.panelOptions.Dock = DockStyle.Top;
            this.panelOptions.AutoSize = true;
            this.panelOptions.Padding = new Padding(4);
            this.panelOptions.ColumnCount = 2;
            this.panelOptions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.panelOptions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.panelOptions.Controls.Add(NewLabel(ui.lbMaxNumberDiffText), 0, 0);
            this.panelOptions.Controls.Add(this.spinnerMaxNumberDiff, 1, 0);
            this.panelOptions.Controls.Add(NewLabel(ui.lbMinLengthText), 0, 1);
            this.panelOptions.Controls.Add(this.spinnerMinLength, 1, 1);
            this.panelOptions.Controls.Add(this.checkBoxMatchCase, 0, 2);
            this.panelOptions.SetColumnSpan(this.checkBoxMatchCase, 2);
            this.panelOptions.Controls.Add(this.checkBoxSplitCell, 0, 3);
            this.panelOptions.SetColumnSpan(this.checkBoxSplitCell, 2);
            Label labelDelimiters = NewLabel(ui.labelControl1Text);
            labelDelimiters.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.panelOptions.Controls.Add(labelDelimiters, 0, 4);
            this.panelOptions.Controls.Add(this.comboBoxDelimiters, 1, 4);
            this.panelOptions.Controls.Add(buttonSearch, 0, 5);
            this.panelOptions.SetColumnSpan(buttonSearch, 2);

            this.buttonApply = this.NewButton(ui.btnApplyChangesText, ui.btnApplyChangesToolTip, BarItemKind.mkApplyChanges);
            this.buttonUndo = this.NewButton(ui.btnUndoChangesText, ui.btnUndoChangesToolTip, BarItemKind.mkUndoChanges);
            this.buttonExport = this.NewButton(ui.btnExportAllText, ui.btnExportAllToolTip, BarItemKind.mkExportTo);
            this.panelButtons = new FlowLayoutPanel();
            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.AutoSize = true;
            this.panelButtons.Padding = new Padding(4);
            this.panelButtons.Controls.AddRange(new Control[] { this.buttonApply, this.buttonUndo, this.buttonExport, this.NewButton(ui.btnNewSearchText, null, BarItemKind.mkNewSearch) });

            this.exportMenu = new ContextMenuStrip();
            this.exportMenu.Items.Add(this.NewMenuItem(BarItemKind.mkExportToWorkSheet, Shortcut.None));
            this.exportMenu.Items.Add(this.NewMenuItem(BarItemKind.mkExportToFile, Shortcut.None));

            base.Controls.Add(this.panelButtons);
            base.Controls.Add(this.panelOptions);
            base.Controls.Add(panelRange);
        }

        private static Label NewLabel(string text)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            // Left-anchored, so in a TableLayoutPanel cell the label keeps to the left edge.
            label.Anchor = AnchorStyles.Left;
            label.Margin = new Padding(3, 6, 3, 3);
            return label;
        }

        private CheckBox NewCheckBox(string text, string toolTipText)
        {
            CheckBox box = new CheckBox();
            box.Text = text;
            box.AutoSize = true;
            this.toolTip.SetToolTip(box, toolTipText);
            return box;
        }

        private Button NewButton(string text, string toolTipText, BarItemKind kind)
        {
            Button button = new Button();
            button.Text = text;
            button.AutoSize = true;
            // The click passes no row, so DoAction works on the selected rows, or else the focused
            // row.
            button.Click += delegate { this.DoAction(null, kind); };
            if (toolTipText != null)
            {
                this.toolTip.SetToolTip(button, toolTipText);
            }
            return button;
        }

        private ToolStripMenuItem NewMenuItem(BarItemKind kind, Shortcut shortcut)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(ActionCaption(kind));
            item.Tag = kind;
            if (shortcut != Shortcut.None)
            {
                // Shown only: the keys reach DoAction through the tree's own key handler.
                item.ShortcutKeyDisplayString = TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString((Keys)shortcut);
            }
            // The Export item only opens its submenu, so it gets no Click handler of its own.
            if (kind != BarItemKind.mkExportTo)
            {
                item.Click += delegate { this.DoAction(null, kind); };
            }
            return item;
        }

        private ContextMenuStrip CreateContextMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripMenuItem exportItem = null;
            foreach (BarItemAction action in this.ItemActions)
            {
                ToolStripMenuItem item = this.NewMenuItem(action.Kind, action.Shortcut);
                // Export-to-sheet and export-to-file actions that come after the Export action in
                // ItemActions go into its submenu; any that come before it stay top-level.
                if ((exportItem != null) && ((action.Kind == BarItemKind.mkExportToWorkSheet) || (action.Kind == BarItemKind.mkExportToFile)))
                {
                    exportItem.DropDownItems.Add(item);
                    continue;
                }
                if (action.Kind == BarItemKind.mkExportTo)
                {
                    exportItem = item;
                }
                menu.Items.Add(item);
            }
            // States are recomputed each time the menu opens. Only top-level items are visited, so
            // the items in the export submenu keep their initial state.
            menu.Opening += delegate
            {
                bool results = this.treeList.Nodes.Count > 0;
                foreach (ToolStripItem item in menu.Items)
                {
                    switch ((BarItemKind)item.Tag)
                    {
                        case BarItemKind.mkApplyChanges:
                        case BarItemKind.mkApplyChangesAll:
                            // Follows the Apply and Undo buttons, which DoUpdateButtons keeps
                            // current.
                            item.Enabled = this.buttonApply.Enabled;
                            break;
                        case BarItemKind.mkUndoChanges:
                            item.Enabled = this.buttonUndo.Enabled;
                            break;
                        case BarItemKind.mkFindTypos:
                        // These kinds are never disabled here.
                        case BarItemKind.mkNewSearch:
                        case BarItemKind.mkNotRegister:
                            break;
                        default:
                            // Every other item needs at least one result row.
                            item.Enabled = results;
                            break;
                    }
                }
            };
            return menu;
        }

        private static string ActionCaption(BarItemKind kind)
        {
            switch (kind)
            {
                case BarItemKind.mkSetAsRightValue: return ui.btnSetAsRightValue;
                case BarItemKind.mkSetOriginalValue: return ui.btnSetOriginalValue;
                case BarItemKind.mkUndoChanges: return ui.btnUndoChanges;
                case BarItemKind.mkDeleteItem: return ui.btnDeleteNode;
                case BarItemKind.mkExportTo: return ui.btnExportTo;
                case BarItemKind.mkExportToWorkSheet: return ui.btnExportToWorkSheet;
                case BarItemKind.mkExportToFile: return ui.btnExportToFile;
                case BarItemKind.mkApplyChanges: return ui.btnApplyChanges;
                case BarItemKind.mkApplyChangesAll: return ui.btnApplyChangesAll;
                case BarItemKind.mkFindTypos: return ui.btnFindTypos;
                case BarItemKind.mkNewSearch: return ui.btnNewSearch;
                case BarItemKind.mkCollapseNode: return ui.btnCollapseNode;
                case BarItemKind.mkExpandNode: return ui.btnExpandNode;
                case BarItemKind.mkSelectAll: return ui.btnSelectAll;
                case BarItemKind.mkNotRegister: return ui.btnNotRegister;
            }
            // Kinds with no case, such as mkCloseFinder, show their enum name.
            return kind.ToString();
        }

        /// <summary>
        /// The tree is disposed first so that it writes its column widths into FuzzyParams, which
        /// then saves every option.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // FuzzyParams is set to null below, so a second Dispose skips this block.
            if (disposing && (this.FuzzyParams != null))
            {
                this.treeList.Dispose();
                this.FuzzyParams.Dispose();
                this.FuzzyParams = null;
                this.ItemActions.Dispose();
                this.exportMenu.Dispose();
                this.toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        internal List<string> GetListDelimiters()
        {
            // A new list on each call, holding only the checked symbols.
            return this.comboBoxDelimiters.Symbols;
        }

        internal bool GetDelimiterCheckedState(string symbol)
        {
            // Tests the checked state: a listed but unchecked symbol gives false.
            return this.comboBoxDelimiters.Symbols.Contains(symbol);
        }

        internal void AddDelimiter(string symbol)
        {
            // An unknown symbol is added to the picker and then checked.
            this.comboBoxDelimiters.Check(symbol, true);
        }

        internal void RemoveDelimiter(string symbol)
        {
            // Unchecking an unknown symbol does nothing.
            this.comboBoxDelimiters.Check(symbol, false);
        }

        internal void InitControls()
        {
            // With results shown, the label keeps the range that was searched; otherwise it shows
            // the range the next search would use.
            if (this.root == null)
            {
                Excel.Worksheet sheet = this.ExcelApp.ActiveSheet as Excel.Worksheet;
                this.labelRange.Text = string.Empty;
                if (sheet != null)
                {
                    Excel.Range range = this.GetSearchRange(sheet);
                    if (range != null)
                    {
                        this.labelRange.Text = RangeText(sheet, range);
                        Marshal.ReleaseComObject(range);
                    }
                    Marshal.ReleaseComObject(sheet);
                }
            }
            this.DoUpdateButtons();
        }

        internal void DoUpdateButtons()
        {
            bool changed = false;
            bool applied = false;
            // Apply needs a child whose Correct Value differs from what was last written, Undo
            // needs a child already applied, and Export needs any row at all.
            foreach (TableNode child in this.Children(this.treeList.Nodes))
            {
                // Every child row's Tag must hold its TreeListStore; a row without one throws
                // here.
                SearchItem item = (child.Tag as TreeListStore).Value;
                changed |= IsChanged(child);
                applied |= item.IsApply;
            }
            this.buttonApply.Enabled = changed;
            this.buttonUndo.Enabled = applied;
            this.buttonExport.Enabled = this.treeList.Nodes.Count > 0;
        }

        /// <summary>
        /// Checking a group checks its children; a group is checked while all its children are.
        /// </summary>
        internal void DoCheckedNode(TableNode node, bool @checked)
        {
            if (node.Level == 0)
            {
                foreach (TableNode child in node.Nodes)
                {
                    child.Checked = @checked;
                }
                return;
            }
            bool all = true;
            foreach (TableNode child in node.ParentNode.Nodes)
            {
                all &= child.Checked;
            }
            // With three children, unchecking one unchecks the group, and checking the last
            // unchecked one checks the group again.
            node.ParentNode.Checked = all;
        }

        /// <summary>
        /// node is the row clicked or edited; without it the action works on the selected rows.
        /// </summary>
        internal void DoAction(TableNode node, BarItemKind kind)
        {
            // An exception is logged and swallowed, and the buttons are refreshed afterwards in
            // every case.
            try
            {
                switch (kind)
                {
                    case BarItemKind.mkFindTypos:
                        this.FindTypos();
                        break;
                    case BarItemKind.mkSetAsRightValue:
                        foreach (TableNode target in this.Targets(node))
                        {
                            this.SetAsRightValue(target);
                        }
                        break;
                    case BarItemKind.mkSetOriginalValue:
                        foreach (TableNode child in this.Children(this.Targets(node)))
                        {
                            // Resets the Correct Value to the original. On an applied child this
                            // differs from NewValue, so the child counts as changed and Apply
                            // would write the original back.
                            child.SetValue(FuzzyFinderTreeList.ciRightValue, (child.Tag as TreeListStore).Value.Value);
                            UpdateChanged(child);
                        }
                        break;
                    case BarItemKind.mkApplyChanges:
                        this.ApplyChanges(this.CheckedOrSelectedChildren());
                        break;
                    case BarItemKind.mkApplyChangesAll:
                        this.ApplyChanges(this.Children(this.treeList.Nodes));
                        break;
                    case BarItemKind.mkUndoChanges:
                        this.UndoChanges();
                        break;
                    case BarItemKind.mkDeleteItem:
                        this.DeleteItems(this.Targets(node));
                        break;
                    case BarItemKind.mkExportTo:
                        // Opens the export menu just below the button.
                        this.exportMenu.Show(this.buttonExport, 0, this.buttonExport.Height);
                        break;
                    case BarItemKind.mkExportToWorkSheet:
                        this.ExportToWorkSheet();
                        break;
                    case BarItemKind.mkExportToFile:
                        using (SaveFileDialog dialog = new SaveFileDialog())
                        {
                            dialog.Title = ui.btnExportToFile;
                            dialog.Filter = "CSV (*.csv)|*.csv";
                            // Cancelling the dialog exports nothing.
                            if (dialog.ShowDialog(this) == DialogResult.OK)
                            {
                                this.ExportToFile(dialog.FileName);
                            }
                        }
                        break;
                    case BarItemKind.mkCollapseNode:
                    case BarItemKind.mkExpandNode:
                        foreach (TableNode group in this.Groups(this.Targets(node)))
                        {
                            // One case serves both kinds: the value is true only for mkExpandNode.
                            group.Expanded = kind == BarItemKind.mkExpandNode;
                        }
                        break;
                    case BarItemKind.mkSelectAll:
                        this.treeList.SelectAll();
                        break;
                    case BarItemKind.mkNewSearch:
                        this.ClearResults();
                        break;
                    case BarItemKind.mkCloseFinder:
                        this.module.HideFinder(false);
                        break;
                    case BarItemKind.mkNotRegister:
                        new AdxThreadInfoCheck(true).Execute(Consts.GetThreadInfoProperties(), AdxThreadInfoCheck.DialogueMode.ShowBuyNow, DisplayModeParameters.Instance);
                        break;
                }
            }
            catch (Exception e)
            {
                // The logged place includes the kind's name, e.g. DoAction(mkApplyChanges).
                AddinManager.Logger.AddException("DoAction(" + kind + ")", e);
            }
            this.DoUpdateButtons();
        }

        private List<TableNode> Targets(TableNode node)
        {
            // Order of choice: the given row, else every selected row, else the focused row, else
            // an empty list.
            List<TableNode> list = new List<TableNode>();
            if (node != null)
            {
                list.Add(node);
            }
            else if (this.treeList.Selection.Count > 0)
            {
                list.AddRange(this.treeList.Selection);
            }
            else if (this.treeList.FocusedNode != null)
            {
                list.Add(this.treeList.FocusedNode);
            }
            return list;
        }

        /// <summary>
        /// The child rows of the given rows: all children of a group, a child row itself.
        /// </summary>
        private List<TableNode> Children(IEnumerable<TableNode> nodes)
        {
            List<TableNode> list = new List<TableNode>();
            foreach (TableNode node in nodes)
            {
                // Level 0 is a group and yields its children; a deeper row yields itself.
                // Duplicates are dropped, so a selected group plus one of its children lists that
                // child once.
                foreach (TableNode child in (node.Level == 0) ? (IEnumerable<TableNode>)node.Nodes : new TableNode[] { node })
                {
                    if (!list.Contains(child))
                    {
                        list.Add(child);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The groups of the given rows, or every group when there are none.
        /// </summary>
        private List<TableNode> Groups(IEnumerable<TableNode> nodes)
        {
            List<TableNode> list = new List<TableNode>();
            foreach (TableNode node in nodes)
            {
                // A child maps to its group, and a group to itself.
                TableNode group = node.ParentNode ?? node;
                if (!list.Contains(group))
                {
                    list.Add(group);
                }
            }
            // With no target rows at all every group is used, so Expand with nothing selected or
            // focused opens them all.
            if (list.Count == 0)
            {
                list.AddRange(this.treeList.Nodes);
            }
            return list;
        }

        private List<TableNode> CheckedOrSelectedChildren()
        {
            List<TableNode> list = new List<TableNode>();
            foreach (TableNode child in this.Children(this.treeList.Nodes))
            {
                if (child.Checked)
                {
                    list.Add(child);
                }
            }
            // Checked children take precedence; with none checked, the children of the selected
            // rows are used.
            return (list.Count > 0) ? list : this.Children(this.treeList.Selection);
        }

        private static bool IsChanged(TableNode child)
        {
            // A Correct Value that is not a string compares as null, so it counts as changed
            // unless NewValue is null too.
            return (child.GetValue(FuzzyFinderTreeList.ciRightValue) as string) != (child.Tag as TreeListStore).Value.NewValue;
        }

        /// <summary>
        /// Stores the result of IsChanged in the item's Changed flag.
        /// </summary>
        private static void UpdateChanged(TableNode child)
        {
            (child.Tag as TreeListStore).Value.Changed = IsChanged(child);
        }

        /// <summary>
        /// On a group its Correct Value goes to every child; on a child its value becomes the
        /// group's Correct Value first.
        /// </summary>
        private void SetAsRightValue(TableNode node)
        {
            TableNode group = node.ParentNode ?? node;
            if (node != group)
            {
                // Copies the clicked child's current value into the group's Correct Value, which
                // the loop then gives to every child, this one included: clicking "London" among
                // "Londn" and "Lodnon" makes all three Correct Values "London".
                group.SetValue(FuzzyFinderTreeList.ciRightValue, node.GetValue(FuzzyFinderTreeList.ciCurrentValue));
            }
            object value = group.GetValue(FuzzyFinderTreeList.ciRightValue);
            foreach (TableNode child in group.Nodes)
            {
                child.SetValue(FuzzyFinderTreeList.ciRightValue, value);
                UpdateChanged(child);
            }
        }

        private void ShowMessage(string text)
        {
            MessageBox.Show(this, text, ui.FormName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private bool Confirm(string text)
        {
            return MessageBox.Show(this, text, ui.FormName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private static string RangeText(Excel.Worksheet sheet, Excel.Range range)
        {
            // AddressLocal with both absolute flags gives a form like Sheet1!$A$1:$C$20, in the
            // user's own notation.
            return sheet.Name + "!" + range.get_AddressLocal(true, true, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
        }

        /// <summary>
        /// The selection, or the sheet's used range when a single cell is selected; null when the
        /// selection is not a range.
        /// </summary>
        private Excel.Range GetSearchRange(Excel.Worksheet sheet)
        {
            // A chart, a shape or any other selection that is not a range gives null.
            Excel.Range range = this.ExcelApp.Selection as Excel.Range;
            // A single selected cell means the whole used range: selecting B3 on a sheet whose
            // used range is A1:F200 searches A1:F200.
            if ((range != null) && (range.Count == 1))
            {
                // The selection wrapper is released before it is replaced.
                Marshal.ReleaseComObject(range);
                range = sheet.UsedRange;
            }
            return range;
        }

        /// <summary>
        /// Runs work under the progress dialog, with Excel's screen updating off meanwhile.
        /// </summary>
        private void Execute(string text, int max, Action<ProgressValueArgs> work)
        {
            // An exception inside work is logged, not rethrown, so the caller carries on with
            // whatever work had set before it; screen updating is turned back on in finally.
            ProgressForm.DialogExecute(delegate (ProgressValueArgs e)
            {
                this.ExcelApp.ScreenUpdating = false;
                try
                {
                    e.Text = text;
                    e.MaxValue = max;
                    work(e);
                }
                catch (Exception exception)
                {
                    AddinManager.Logger.AddException("Execute(" + text + ")", exception);
                }
                finally
                {
                    this.ExcelApp.ScreenUpdating = true;
                }
            }, true);
        }

        private void FindTypos()
        {
            Excel.Worksheet sheet = this.ExcelApp.ActiveSheet as Excel.Worksheet;
            if (sheet == null)
            {
                this.ShowMessage(messages.msgWrongSheet);
                return;
            }
            try
            {
                // A filtered sheet is refused before anything is read.
                if (sheet.FilterMode)
                {
                    this.ShowMessage(messages.msgFilterExists);
                    return;
                }
                Excel.Range range = this.GetSearchRange(sheet);
                if (range == null)
                {
                    this.ShowMessage(messages.msgWrongRange);
                    return;
                }
                // Earlier results are cleared only once a usable range is known.
                this.ClearResults();
                this.labelRange.Text = RangeText(sheet, range);
                object value = range.Value;
                // Several cells give a 2-D array based at 1; a single cell gives the bare value,
                // which is wrapped here into a 1-by-1 array based at 0.
                object[,] values = value as object[,] ?? new object[,] { { value } };
                // The row and column of the top-left cell anchor the addresses worked out from
                // array indexes.
                int row = range.Row;
                int column = range.Column;
                string sheetName = sheet.Name;
                // The values are already in the array, so the range is released before the long
                // work starts.
                Marshal.ReleaseComObject(range);

                SearchItems items = new SearchItems(true);
                List<SearchItems> groups = null;
                this.Execute(ui.processCollectData, values.Length, delegate (ProgressValueArgs e)
                {
                    this.CollectItems(values, row, column, sheetName, items, e);
                    e.Text = ui.processSearchItems;
                    // Grouping is skipped once collection is cancelled, and FindGroups itself
                    // returns null when cancelled.
                    groups = e.Cancel ? null : this.FindGroups(items, e);
                });
                // groups is also null when the work threw, since Execute logs the exception and
                // returns.
                if (groups == null)
                {
                    // Cancelled: nothing to show.
                }
                else if (items.Count == 0)
                {
                    // No text cell was found, or none long enough.
                    this.ShowMessage(messages.msgNoString);
                }
                else if (groups.Count == 0)
                {
                    // Text was found, but no two values were close enough.
                    this.ShowMessage(messages.msgNoDuplicates);
                }
                else
                {
                    // The tree is filled under its own progress run, then the pane switches to
                    // results.
                    this.Execute(ui.processUpdateTree, groups.Count, delegate (ProgressValueArgs e) { this.FillTree(groups, e); });
                    this.ShowResults(true);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(sheet);
            }
        }

        /// <summary>
        /// One item per text cell, or with Split cells on one per piece of it; an item's word
        /// number is its piece's index in the split, as SearchItem.ReplaceWord counts them.
        /// </summary>
        private void CollectItems(object[,] values, int row, int column, string sheetName, SearchItems items, ProgressValueArgs e)
        {
            // An empty string means no splitting. The value is kept so that later writes back to
            // Excel use the same delimiters as this search.
            this.searchDelimiters = this.FuzzyParams.SplitCell ? this.FuzzyParams.Delimiters : string.Empty;
            int minLength = this.FuzzyParams.MinLengthCmpWords;
            // Bounds are read, not assumed, because Excel's arrays start at 1 and the wrapped
            // single value at 0.
            int r0 = values.GetLowerBound(0);
            int c0 = values.GetLowerBound(1);
            for (int r = r0; r <= values.GetUpperBound(0); r++)
            {
                for (int c = c0; c <= values.GetUpperBound(1); c++)
                {
                    e.UpdatePosition();
                    // A cancel stops collection at once; the items gathered so far stay in the
                    // list.
                    if (e.Cancel)
                    {
                        return;
                    }
                    // Only strings count: numbers, dates, errors and empty cells are skipped.
                    string text = values[r, c] as string;
                    if (string.IsNullOrEmpty(text))
                    {
                        continue;
                    }
                    // Turns array indexes into a sheet position: with the range starting at row 5
                    // and r0 = 1, r = 1 is row 5 and r = 2 is row 6.
                    string address = Utils.A1(row + r - r0, column + c - c0);
                    // Splits on every delimiter character: with space and comma as delimiters,
                    // "red, blue" gives "red", "" and "blue", so "blue" is word 2.
                    string[] pieces = (this.searchDelimiters.Length > 0) ? text.Split(this.searchDelimiters.ToCharArray()) : new string[] { text };
                    for (int i = 0; i < pieces.Length; i++)
                    {
                        string piece = pieces[i].TrimEnd();
                        // Only trailing blanks are trimmed, so leading spaces stay and count
                        // towards the minimum length. Blank pieces are dropped but still take up
                        // their index.
                        if ((piece.Trim().Length > 0) && (piece.Length >= minLength))
                        {
                            // The third argument is true when the cell was split into more than
                            // one piece.
                            items.AddObject(new SearchItem(piece, address, pieces.Length > 1, sheetName, address, i));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Values are similar when they differ (ignoring case unless Match case is on) by at most
        /// the maximum number of characters; a group is a connected set of similar values with all
        /// their items, and holds at least two different values. Null when cancelled.
        /// </summary>
        private List<SearchItems> FindGroups(SearchItems items, ProgressValueArgs e)
        {
            bool matchCase = this.FuzzyParams.CaseSensitive;
            int maxDiff = this.FuzzyParams.MaxNumberDiffChars;
            List<string> keys = new List<string>();
            Dictionary<string, SearchItems> byKey = new Dictionary<string, SearchItems>();
            foreach (SearchItem item in items)
            {
                // Without Match case, "Red" and "RED" share a key and count as one value.
                string key = matchCase ? item.Value : item.Value.ToLower();
                // keys keeps the order in which values were first seen, and that order later fixes
                // the order of the groups.
                if (!byKey.ContainsKey(key))
                {
                    byKey[key] = new SearchItems(true);
                    keys.Add(key);
                }
                byKey[key].AddObject(item);
            }
            // Union-find over key indexes: each key starts as its own set.
            int[] parent = new int[keys.Count];
            for (int i = 0; i < parent.Length; i++)
            {
                parent[i] = i;
            }
            // The progress bar now counts keys instead of cells.
            e.MaxValue = keys.Count;
            for (int i = 0; i < keys.Count; i++)
            {
                e.UpdatePosition();
                if (e.Cancel)
                {
                    return null;
                }
                // Each pair is compared once: 1,000 distinct values mean 499,500 comparisons.
                for (int j = i + 1; j < keys.Count; j++)
                {
                    // The length difference is a lower bound of the edit distance, so pairs that
                    // fail it skip the Levenshtein call: with a maximum of 2, "cat" and "catalog"
                    // differ by 4 in length and are never measured.
                    if ((Math.Abs(keys[i].Length - keys[j].Length) <= maxDiff) && (Utils.LevenshteinDistance(keys[i], keys[j]) <= maxDiff))
                    {
                        // Joins the two sets by pointing j's root at i's. Links chain: with a
                        // maximum of 1, "cat"–"cot" and "cot"–"cog" put "cat" and "cog" in one
                        // group, although they differ by 2.
                        parent[Find(parent, j)] = Find(parent, i);
                    }
                }
            }
            // Sets are listed in the order of their first key, so groups follow the order in which
            // values first appear.
            Dictionary<int, List<string>> sets = new Dictionary<int, List<string>>();
            List<int> order = new List<int>();
            for (int i = 0; i < keys.Count; i++)
            {
                int set = Find(parent, i);
                if (!sets.ContainsKey(set))
                {
                    sets[set] = new List<string>();
                    order.Add(set);
                }
                sets[set].Add(keys[i]);
            }
            List<SearchItems> groups = new List<SearchItems>();
            foreach (int set in order)
            {
                // A set with one distinct value has nothing to correct, however often that value
                // repeats.
                if (sets[set].Count < 2)
                {
                    continue;
                }
                SearchItems group = new SearchItems(true);
                foreach (string key in sets[set])
                {
                    // A group holds every item of each of its values, e.g. all the cells reading
                    // "cot" and all the cells reading "cat".
                    group.AddRange(byKey[key]);
                }
                group.Sort();
                groups.Add(group);
            }
            return groups;
        }

        /// <summary>
        /// Path halving: each step points a node at its grandparent, which shortens later lookups;
        /// the root is the index that is its own parent.
        /// </summary>
        private static int Find(int[] parent, int i)
        {
            while (parent[i] != i)
            {
                i = parent[i] = parent[parent[i]];
            }
            return i;
        }

        private void FillTree(List<SearchItems> groups, ProgressValueArgs e)
        {
            // A fresh store tree: one store per group under root and one per item under its group,
            // each tied to its row through TreeObject.
            this.root = new TreeListStore(null, string.Empty, null);
            foreach (SearchItems group in groups)
            {
                e.UpdatePosition();
                string value = group.GetOftenUsedValue();
                TreeListStore groupStore = this.root.Add(null, value);
                groupStore.TreeObject = this.treeList.Nodes.Add(value, value, null, string.Empty);
                foreach (SearchItem item in group)
                {
                    TreeListStore store = groupStore.Add(item, item.Value);
                    store.TreeObject = groupStore.TreeObject.Nodes.Add(item.Value, item.Value, null, item.Address);
                }
            }
        }

        private void ShowResults(bool results)
        {
            // Options and results are never shown together.
            this.panelOptions.Visible = !results;
            this.treeList.Visible = results;
            this.panelButtons.Visible = results;
        }

        private void ClearResults()
        {
            // Rows go first, then their stores. root is reset so that InitControls shows the range
            // for the next search.
            this.treeList.Nodes.Clear();
            if (this.root != null)
            {
                this.root.Dispose();
                this.root = null;
            }
            this.ShowResults(false);
            this.InitControls();
        }

        /// <summary>
        /// Writes the Correct Value of each changed child into its cell; a written one is applied.
        /// </summary>
        private void ApplyChanges(List<TableNode> children)
        {
            // With nothing targeted the user is told. Targeted children that are unchanged are
            // filtered out below and left alone.
            if (children.Count == 0)
            {
                this.ShowMessage(messages.msgSelectValues);
                return;
            }
            this.WriteCells(children.FindAll(IsChanged), delegate (TableNode child, SearchItem item)
            {
                string value = child.GetValue(FuzzyFinderTreeList.ciRightValue) as string;
                // A false result counts the child as failed and leaves its flags as they were.
                if (!item.SetExcelValue(this.ExcelApp, value, this.searchDelimiters))
                {
                    return false;
                }
                // NewValue now equals the Correct Value, so IsChanged turns false and Undo becomes
                // available.
                item.NewValue = value;
                item.IsApply = true;
                item.Changed = false;
                return true;
            });
        }

        private void UndoChanges()
        {
            // Only applied children can be undone; with none, no confirmation is asked.
            List<TableNode> children = this.Children(this.treeList.Nodes).FindAll(child => (child.Tag as TreeListStore).Value.IsApply);
            if ((children.Count == 0) || !this.Confirm(messages.txtUndoConfirmation))
            {
                return;
            }
            this.WriteCells(children, delegate (TableNode child, SearchItem item)
            {
                // Writes the item's original Value back to its cell.
                if (!item.ResetExcelValue(this.ExcelApp, item.Value, this.searchDelimiters))
                {
                    return false;
                }
                item.NewValue = item.Value;
                item.IsApply = false;
                // Recomputed because the Correct Value may still hold the corrected text, which
                // now differs from NewValue, so Apply can write it again.
                UpdateChanged(child);
                return true;
            });
        }

        /// <summary>
        /// Runs write on each child under the progress dialog and reports the ones it could not write.
        /// </summary>
        private void WriteCells(List<TableNode> children, Func<TableNode, SearchItem, bool> write)
        {
            // Counted inside the progress run and read after it returns; if write throws midway,
            // the count covers only the rows reached.
            int failed = 0;
            this.Execute(ui.processApplyChanges, children.Count, delegate (ProgressValueArgs e)
            {
                foreach (TableNode child in children)
                {
                    e.UpdatePosition();
                    if (!write(child, (child.Tag as TreeListStore).Value))
                    {
                        failed++;
                    }
                }
            });
            if (failed > 0)
            {
                this.ShowMessage(messages.msgSomeValuesNotCorrected);
            }
        }

        /// <summary>
        /// Removes the rows after a confirmation; a group left without children goes too.
        /// </summary>
        private void DeleteItems(List<TableNode> nodes)
        {
            // One row gets the singular confirmation, several rows the plural one.
            if ((nodes.Count == 0) || !this.Confirm((nodes.Count == 1) ? messages.msgDeleteItem : messages.msgDeleteItems))
            {
                return;
            }
            foreach (TableNode node in nodes)
            {
                // A row already removed with its group earlier in this loop has no table and is
                // skipped, as happens when a group and one of its children are both selected.
                if (node.Table == null)
                {
                    continue;
                }
                // Read before removal, since a removed row has no parent.
                TableNode group = node.ParentNode;
                (node.Tag as TreeListStore).Dispose();
                if (group == null)
                {
                    this.treeList.Nodes.Remove(node);
                    continue;
                }
                group.Nodes.Remove(node);
                // A group emptied by this removal is removed too, along with its store.
                if (group.Nodes.Count == 0)
                {
                    (group.Tag as TreeListStore).Dispose();
                    this.treeList.Nodes.Remove(group);
                }
            }
        }

        /// <summary>
        /// Every row as Value, Correct Value, Address under a header of the column captions.
        /// </summary>
        private List<string[]> ExportRows()
        {
            IList<TableColumn> columns = this.treeList.Columns;
            // Columns are read by fixed index, so the export order does not depend on how the tree
            // shows them.
            int[] indexes = new int[] { FuzzyFinderTreeList.ciCurrentValue, FuzzyFinderTreeList.ciRightValue, FuzzyFinderTreeList.ciAddress };
            List<string[]> rows = new List<string[]>();
            // The first row holds the captions of those three columns.
            rows.Add(Array.ConvertAll(indexes, i => columns[i].Caption));
            foreach (TableNode group in this.treeList.Nodes)
            {
                // Each group row comes first, followed by its children, in tree order.
                rows.Add(Array.ConvertAll(indexes, i => Convert.ToString(group.GetValue(i))));
                foreach (TableNode child in group.Nodes)
                {
                    rows.Add(Array.ConvertAll(indexes, i => Convert.ToString(child.GetValue(i))));
                }
            }
            return rows;
        }

        private void ExportToWorkSheet()
        {
            List<string[]> rows = this.ExportRows();
            // Copied into a 2-D array so that the sheet is filled by one Range.Value assignment
            // instead of cell by cell.
            object[,] data = new object[rows.Count, 3];
            for (int r = 0; r < rows.Count; r++)
            {
                for (int c = 0; c < 3; c++)
                {
                    data[r, c] = rows[r][c];
                }
            }
            this.Execute(ui.processExportToWorkSheet, 1, delegate (ProgressValueArgs e)
            {
                Excel.Workbook book = this.ExcelApp.ActiveWorkbook;
                Excel.Sheets sheets = book.Worksheets;
                // With all arguments missing, Excel adds one new worksheet before the active sheet
                // of the active workbook.
                Excel.Worksheet sheet = sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing) as Excel.Worksheet;
                // The corners are row 1, column 1 and row rows.Count, column 3, matching the size
                // of data.
                Excel.Range range = sheet.get_Range(Utils.A1(1, 1), Utils.A1(rows.Count, 3));
                range.Value = data;
                e.UpdatePosition();
                Marshal.ReleaseComObject(range);
                Marshal.ReleaseComObject(sheet);
                Marshal.ReleaseComObject(sheets);
                Marshal.ReleaseComObject(book);
            });
        }

        internal void ExportToFile(string fileName)
        {
            List<string[]> rows = this.ExportRows();
            this.Execute(ui.processExportToFile, rows.Count, delegate (ProgressValueArgs e)
            {
                StringBuilder text = new StringBuilder();
                foreach (string[] row in rows)
                {
                    e.UpdatePosition();
                    // Fields are joined with commas after CsvField quoting, one line per row.
                    text.AppendLine(string.Join(",", Array.ConvertAll(row, CsvField)));
                }
                // Encoding.UTF8 writes a byte-order mark before the text.
                File.WriteAllText(fileName, text.ToString(), Encoding.UTF8);
            });
        }

        private static string CsvField(string value)
        {
            // Fields with no comma, quote or line break are written bare.
            if (value.IndexOfAny(new char[] { ',', '"', '\n', '\r' }) < 0)
            {
                return value;
            }
            // Inner quotes are doubled: He said "hi" becomes "He said ""hi""" in the file.
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }

    /// <summary>
    /// A list of checkable delimiters: the four defaults, then the symbols typed into its text box
    /// (Enter adds each typed character checked). Symbols is the checked set.
    /// </summary>
    [ComVisible(false)]
    internal class DelimitersPicker : UserControl
    {
        private readonly CheckedListBox list = new CheckedListBox();
        private readonly TextBox input = new TextBox();
        /// <summary>
        /// symbols[i] is the delimiter behind list item i; captions may differ from it, as they do
        /// for the four defaults.
        /// </summary>
        private readonly List<string> symbols = new List<string>();

        public DelimitersPicker()
        {
            this.list.CheckOnClick = true;
            this.list.IntegralHeight = false;
            this.list.Dock = DockStyle.Fill;
            this.input.Dock = DockStyle.Bottom;
            // At most five characters can be typed at once.
            this.input.MaxLength = 5;
            base.Controls.Add(this.list);
            base.Controls.Add(this.input);
            this.Height = 100;
            this.Dock = DockStyle.Fill;
            this.AddItem(Consts.Space, ui.chDelimiterDefault1Caption);
            this.AddItem(Consts.Linebreak, ui.chDelimiterDefault2Caption);
            this.AddItem(Consts.Comma, ui.chDelimiterDefault3Caption);
            this.AddItem(Consts.Semicolon, ui.chDelimiterDefault4Caption);
            this.input.KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter)
                {
                    // Each character becomes its own symbol: typing |/ and pressing Enter adds and
                    // checks | and /.
                    foreach (char c in this.input.Text)
                    {
                        this.Check(c.ToString(), true);
                    }
                    this.input.Text = string.Empty;
                    // Keeps the Enter key from reaching the text box.
                    e.SuppressKeyPress = true;
                }
            };
        }

        public List<string> Symbols
        {
            get
            {
                // A symbol counts as checked when the list item at its index is checked.
                return this.symbols.FindAll(symbol => this.list.GetItemChecked(this.symbols.IndexOf(symbol)));
            }
            set
            {
                // Unchecks everything, then checks each given symbol, adding any unknown ones; no
                // symbol is ever removed.
                for (int i = 0; i < this.symbols.Count; i++)
                {
                    this.list.SetItemChecked(i, false);
                }
                foreach (string symbol in value)
                {
                    this.Check(symbol, true);
                }
            }
        }

        internal void Check(string symbol, bool value)
        {
            int index = this.symbols.IndexOf(symbol);
            // Checking an unknown symbol appends it with itself as caption; unchecking an unknown
            // one does nothing.
            if ((index < 0) && value)
            {
                index = this.AddItem(symbol, symbol);
            }
            if (index >= 0)
            {
                this.list.SetItemChecked(index, value);
            }
        }

        private int AddItem(string symbol, string caption)
        {
            this.symbols.Add(symbol);
            // Items.Add returns the new index, which matches the position in symbols because both
            // lists grow together.
            return this.list.Items.Add(caption);
        }
    }
}
