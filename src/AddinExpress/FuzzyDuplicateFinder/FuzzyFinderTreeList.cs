/*
 * Shows the search results as a table of parent and child nodes and forwards its events to the
 * task pane. Focusing a child node selects the matching cell in Excel. Editing a Correct Value or
 * clicking the Action column runs mkSetAsRightValue, and key presses are matched against the
 * pane's ItemActions. Check and selection changes are passed on to the pane. Each node's Tag holds
 * the TreeListStore that links it to its SearchItem, and the two editable column widths are loaded
 * from and saved back to FuzzyParams.
 */
namespace AddinExpress.FuzzyDuplicateFinder
{
    using AddinExpress.AddIns;
    using AddinExpress.AddIns.AdxControls;
    using AddinExpress.AddIns.Common;
    using AddinExpress.AddIns.Styles;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [ComVisible(false)]
    [ToolboxItem(false)]
    public class FuzzyFinderTreeList : Table
    {
        /// <summary>
        /// Column indices; they must match the order in which the constructor adds the columns:
        /// Value, Correct Value, Action, Address.
        /// </summary>
        internal const int ciAction = 2;
        internal const int ciCurrentValue = 0;
        internal const int ciRightValue = 1;
        internal const int ciAddress = 3;
        /// <summary>
        /// Cleared while onNodeValueChanged runs DoAction, so a node click raised during that call
        /// is not dispatched a second time.
        /// </summary>
        private bool raiseNodeClick = true;
        private xlFinderTaskPane owner;

        /// <summary>
        /// The owner's FuzzyParams must already exist, because the first two column widths are read
        /// from it here.
        /// </summary>
        public FuzzyFinderTreeList(xlFinderTaskPane AOwner)
        {
            this.owner = AOwner;
            this.Dock = DockStyle.Fill;
            base.Name = "treeList";
            base.EditorBehavior = TableEditorBehavior.mkClickOnCellCharacter;
            base.MultiSelect = true;
            base.AutoCheckChildNodes = false;
            base.AutoUpdateHeaderCheckbox = false;
            base.CheckNodeOnClick = false;
            base.CheckNodeOnSpaceKey = false;
            base.HighlightCheckedNode = false;
            base.BeforeDrawNode += new TableDrawNodeEventHandler(this.onBeforeDrawNode);
            base.NodeClick += new TableNodeClickEventHandler(this.onNodeClick);
            base.NodeValueChanged += new TableValueChangedEventHandler(this.onNodeValueChanged);
            base.BeforeEditorShown += new TableEditorEventHandler(this.onBeforeEditorShown);
            base.FocusedNodeChanged += new TableFocusedNodeChangedEventHandler(this.onFocusedNodeChanged);
            this.KeyDown += new KeyEventHandler(this.onTreeListKeyDown);
            base.NodeCheckedChanged += new TableCheckedChangedEventHandler(this.onNodeCheckedChanged);
            base.SelectionChanged += new TableSelectionChangedEventHandler(this.onSelectionChanged);
            TableColumn valueColumn = new TableColumn();
            valueColumn.Caption = "Value";
            valueColumn.FieldName = "Value";
            valueColumn.Visible = true;
            valueColumn.AllowSort = true;
            valueColumn.Width = owner.FuzzyParams.ColValueWidth;
            base.Columns.Add(valueColumn);
            TableColumn correctValueColumn = new TableColumn();
            correctValueColumn.Caption = "Correct Value";
            correctValueColumn.FieldName = "CorrectValue";
            correctValueColumn.Visible = true;
            correctValueColumn.Width = owner.FuzzyParams.ColCorrectValueWidth;
            correctValueColumn.ColumnType = TableColumnType.mkTextEdit;
            base.Columns.Add(correctValueColumn);
            TableColumn actionColumn = new TableColumn();
            actionColumn.Caption = "Action";
            actionColumn.FieldName = "Action";
            actionColumn.Visible = true;
            // Scales 43 pixels to the current DPI; the column is Fixed and shows the check image.
            actionColumn.Width = DPIUtils.GetSizeFromDpiInt(43);
            actionColumn.Fixed = true;
            actionColumn.Image = DPIImages.fdf_check;
            actionColumn.ColumnType = TableColumnType.mkImage;
            base.Columns.Add(actionColumn);
            TableColumn addressColumn = new TableColumn();
            addressColumn.Caption = "Address";
            addressColumn.FieldName = "Address";
            addressColumn.Visible = true;
            base.Columns.Add(addressColumn);
        }

        /// <summary>
        /// Collects the nodes in base.Nodes whose check box is set; the loop itself does not
        /// descend into child nodes.
        /// </summary>
        public List<TableNode> CheckedNodes
        {
            get
            {
                List<TableNode> list = new List<TableNode>();
                foreach (TableNode node in base.Nodes)
                {
                    if (node.Checked)
                    {
                        list.Add(node);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Saves the two resizable widths before base disposal, so the next tree list built from
        /// FuzzyParams opens with them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            owner.FuzzyParams.ColValueWidth = base.Columns[ciCurrentValue].Width;
            owner.FuzzyParams.ColCorrectValueWidth = base.Columns[ciRightValue].Width;
            base.Dispose(disposing);
        }

        private void onSelectionChanged(object sender, TableSelectionChangedEventArgs e)
        {
            if (this.owner == null)
            {
                return;
            }
            owner.DoUpdateButtons();
        }

        /// <summary>
        /// Moves Excel to the cell behind a focused result node. Only child nodes whose Tag is a
        /// TreeListStore with a SearchItem qualify. The item's sheet is activated, and only if that
        /// succeeds is its A1 address resolved to a range.
        /// </summary>
        private void onFocusedNodeChanged(object sender, TableFocusedNodeChangedEventArgs e)
        {
            if ((e.Node != null) && (e.Node.ParentNode != null) && (e.Node.Tag != null))
            {
                if (owner == null)
                {
                    return;
                }
                SearchItem searchItem = (e.Node.Tag as TreeListStore)?.Value;
                if (searchItem == null)
                {
                    return;
                }
                string address = searchItem.AddressA1;
                if (Utils.SheetActivate(owner.ExcelApp, searchItem.WorksheetName))
                {
                    Microsoft.Office.Interop.Excel.Range range = owner.ExcelApp.Range[address];

                    if (range != null)
                    {
                        try
                        {
                            // SHOW.DETAIL(1,row,TRUE) expands any outline group that holds the
                            // row, so the cell can be seen. Each step has its own catch, so a
                            // failed expand still lets the selection run, and errors are only
                            // logged.
                            try
                            {
                                owner.ExcelApp.ExecuteExcel4Macro("SHOW.DETAIL(1," + range.Row + ",TRUE)");
                            }
                            catch (Exception exception)
                            {
                                AddinManager.Logger.AddException("onFocusedNodeChanged(0)", exception);
                            }
                            try
                            {
                                range.Select();
                            }
                            catch (Exception exception)
                            {
                                AddinManager.Logger.AddException("onFocusedNodeChanged(1)", exception);
                            }
                        }
                        finally
                        {
                            // Releases the COM range whether or not the steps above failed.
                            Marshal.ReleaseComObject(range);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only top-level nodes may open an editor; the edit is cancelled on every deeper level.
        /// </summary>
        private void onBeforeEditorShown(object sender, TableEditorEventArgs e)
        {
            if (e.Node.Level != 0)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// A committed Correct Value edit is applied at once as mkSetAsRightValue, the same action
        /// as an Action column click.
        /// </summary>
        private void onNodeValueChanged(object sender, TableValueChangedEventArgs e)
        {
            this.raiseNodeClick = false;
            owner.DoAction(e.Node, BarItemKind.mkSetAsRightValue);
            this.raiseNodeClick = true;
        }

        private void onNodeClick(object sender, TableNodeClickEventArgs e)
        {
            if (!this.raiseNodeClick)
            {
                return;
            }
            // Clicks are ignored while an editor is open.
            if (base.IsEditorActive)
            {
                return;
            }
            // A click in the Action column does the same as committing a Correct Value
            // edit.
            if (e.Column.ColumnIndex == ciAction)
            {
                owner.DoAction(e.Node, BarItemKind.mkSetAsRightValue);
            }
        }

        /// <summary>
        /// Colours the Correct Value cell of child nodes. The cell gets the changed colour when its
        /// displayed text differs from the item's NewValue, and otherwise the applied colour when
        /// the item is applied. The changed test runs first, so an applied item with an edited cell
        /// shows as changed.
        /// </summary>
        private void onBeforeDrawNode(object sender, TableDrawNodeEventArgs e)
        {
            if ((e.Node.ParentNode != null) && (e.Column.ColumnIndex == ciRightValue))
            {
                SearchItem searchItem = null;
                {
                    if (e.Node.Tag != null)
                    {
                        searchItem = (e.Node.Tag as TreeListStore)?.Value;
                    }
                    if (searchItem != null)
                    {
                        if ((string)e.Node.GetValue(ciRightValue) != searchItem.NewValue)
                        {
                            e.Style.ChangeForeColor(Consts.colorOfChangedCell);
                        }
                        else if (searchItem.IsApply)
                        {
                            e.Style.ChangeForeColor(Consts.colorOfAppliedCell);
                        }
                    }
                }
            }
            if (e.Column.FieldName == "Action")
            {
                // The Action image is drawn only while the cell is hot or pressed, so it appears
                // as a hover button.
                e.DrawImage = (e.State == ControlState.Pressed) || (e.State == ControlState.Hot);
            }
        }

        /// <summary>
        /// Matches the keystroke against the owner's command list in order and runs the first
        /// match, passing null as the node.
        /// </summary>
        private void onTreeListKeyDown(object sender, KeyEventArgs e)
        {
            foreach (BarItemAction action in owner.ItemActions)
            {
                // Builds a value in the form of the Keys modifier flags so it can be compared with
                // Shortcut. For example, Ctrl+Q is Keys.Q + Keys.Control, which is Shortcut.CtrlQ.
                int keyValue = (int)e.KeyCode;
                if (e.Control)
                {
                    keyValue += (int)Keys.Control;
                }
                if (e.Alt)
                {
                    keyValue += (int)Keys.Alt;
                }
                if (e.Shift)
                {
                    keyValue += (int)Keys.Shift;
                }
                if (keyValue == (int)action.Shortcut)
                {
                    if (action.Kind == BarItemKind.mkSelectAll)
                    {
                        // Ctrl+A ends the search here without a dispatch.
                        break;
                    }
                    owner.DoAction(null, action.Kind);
                    break;
                }
            }
        }

        /// <summary>
        /// Forwards each check box change, with the node's new state, to the owner.
        /// </summary>
        private void onNodeCheckedChanged(object sender, TableCheckedChangedEventArgs e)
        {
            if (this.owner != null)
            {
                owner.DoCheckedNode(e.Node, e.Node.Checked);
            }
        }
    }
}
