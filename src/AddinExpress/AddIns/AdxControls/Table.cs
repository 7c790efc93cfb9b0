/*
 * Draws and drives an owner-drawn tree grid for Windows Forms. The Nodes tree is flattened into a
 * cached list of shown rows, where each node is followed by its children while it is expanded.
 * Rows() rebuilds that list lazily after RowsChanged marks it stale, and the rebuild also sizes
 * the scroll bars. All geometry starts in HeaderBounds, which lays the visible columns out left to
 * right, shifted by the horizontal scroll. CellRect and HitTest build on it, and the mouse
 * handlers use the Part that HitTest returns to decide what a press or release does. Selection,
 * focus, hover, press and the single in-place editor live in fields that NodesRemoved and
 * CloseEditor keep in step with the tree.
 */
namespace AddinExpress.AddIns.AdxControls
{
    using AddinExpress.AddIns.Styles;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Owner-drawn tree grid: a header of columns, rows with a +/- glyph, a check box and cells, and
    /// an in-place text editor for mkTextEdit cells. Changes made from code redraw it by themselves.
    /// </summary>
    public class Table : Control
    {
        /// <summary>
        /// Where a point falls, as HitTest classifies it. Resize is the 3-pixel band on either side
        /// of a header border, and Cell is any part of a row that is not the glyph, the check box
        /// or the measured text.
        /// </summary>
        private enum Part { None, Header, HeaderCheck, Resize, Glyph, Check, Text, Cell }

        /// <summary>
        /// Width in pixels of one indentation level, and also of the glyph slot and the check-box
        /// slot in the first column.
        /// </summary>
        private const int Indent = 16;
        private static readonly Color SelectedColor = Color.FromArgb(204, 232, 255);
        private static readonly Color CheckedColor = Color.FromArgb(255, 244, 204);
        /// <summary>
        /// Cached flat list of the shown rows in display order. Read it only through Rows(), so
        /// that a stale cache is rebuilt first.
        /// </summary>
        private readonly List<TableNode> rows = new List<TableNode>();
        private readonly VScrollBar vScroll = new VScrollBar();
        private readonly HScrollBar hScroll = new HScrollBar();
        private readonly EditorBox editor = new EditorBox();
        /// <summary>
        /// Starts true, so the first Rows() call builds the list and sizes the scroll bars.
        /// </summary>
        private bool rowsDirty = true;
        private TableNode focusedNode;
        /// <summary>
        /// Row that a Shift selection extends from. Plain and Control selections move it; Shift
        /// selections leave it where it is.
        /// </summary>
        private TableNode anchorNode;
        /// <summary>
        /// Non-null exactly while the editor is open. IsEditorActive and CloseEditor both rely on
        /// this.
        /// </summary>
        private TableNode editNode;
        private TableColumn editColumn;
        /// <summary>
        /// Cell under the mouse, used by DrawCell for the Hot state.
        /// </summary>
        private TableNode hotNode;
        private TableColumn hotColumn;
        /// <summary>
        /// Cell pressed on mouse down. OnMouseUp reports a click only when the release lands on
        /// this same cell.
        /// </summary>
        private TableNode pressedNode;
        private TableColumn pressedColumn;
        /// <summary>
        /// Header pressed on mouse down. It sorts only when the release lands on the same header.
        /// </summary>
        private TableColumn headerColumn;
        /// <summary>
        /// Column being dragged, with the mouse X and the column width taken at the press. The new
        /// width is computed from these in OnMouseMove.
        /// </summary>
        private TableColumn resizeColumn;
        private int resizeX;
        private int resizeWidth;
        /// <summary>
        /// Column last sorted, and its direction. Both are kept so that a second click on the same
        /// header reverses the order and the header can draw the arrow.
        /// </summary>
        private TableColumn sortColumn;
        private bool sortAscending;

        public Table()
        {
            // User painting into a double buffer avoids flicker. ResizeRedraw repaints the whole
            // control on any size change.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            this.BackColor = SystemColors.Window;
            this.Columns = new TableColumnCollection(this);
            this.Nodes = new TableNodeCollection(this, null);
            this.Selection = new TableSelection(this);
            this.vScroll.Visible = false;
            this.hScroll.Visible = false;
            this.editor.Visible = false;
            // Scrolling moves rows under the editor, so OnScroll commits and closes it before
            // repainting.
            this.vScroll.ValueChanged += (s, e) => this.OnScroll();
            this.hScroll.ValueChanged += (s, e) => this.OnScroll();
            this.editor.KeyDown += this.onEditorKeyDown;
            // Moving focus away from the editor commits its text, as Enter does.
            this.editor.LostFocus += (s, e) => this.CloseEditor(true);
            this.Controls.Add(this.vScroll);
            this.Controls.Add(this.hScroll);
            this.Controls.Add(this.editor);
        }

        public event TableDrawNodeEventHandler BeforeDrawNode;
        public event TableNodeClickEventHandler NodeClick;
        public event TableValueChangedEventHandler NodeValueChanged;
        public event TableEditorEventHandler BeforeEditorShown;
        public event TableFocusedNodeChangedEventHandler FocusedNodeChanged;
        public event TableCheckedChangedEventHandler NodeCheckedChanged;
        public event TableSelectionChangedEventHandler SelectionChanged;

        public TableColumnCollection Columns { get; }

        public TableNodeCollection Nodes { get; }

        public TableSelection Selection { get; }

        public TableEditorBehavior EditorBehavior { get; set; }

        public bool MultiSelect { get; set; }

        /// <summary>
        /// A check box toggled by the user sets the node's descendants to the same state.
        /// </summary>
        public bool AutoCheckChildNodes { get; set; } = true;

        /// <summary>
        /// The first column's header shows a check box, checked while every top-level row is; a
        /// click on it checks or unchecks them all.
        /// </summary>
        public bool AutoUpdateHeaderCheckbox { get; set; } = true;

        public bool CheckNodeOnClick { get; set; } = true;

        public bool CheckNodeOnSpaceKey { get; set; } = true;

        public bool HighlightCheckedNode { get; set; } = true;

        public bool IsEditorActive => this.editNode != null;

        /// <summary>
        /// Setting it scrolls the row into view; a change raises FocusedNodeChanged.
        /// </summary>
        public TableNode FocusedNode
        {
            get => this.focusedNode;
            set
            {
                if (this.focusedNode == value)
                {
                    return;
                }
                this.focusedNode = value;
                this.ScrollTo(value);
                this.Invalidate();
                this.FocusedNodeChanged?.Invoke(this, new TableFocusedNodeChangedEventArgs(value));
            }
        }

        /// <summary>
        /// At least 18 pixels, otherwise the font height plus 4. For example, a 15-pixel font gives
        /// 19.
        /// </summary>
        private int RowHeight => Math.Max(this.Font.Height + 4, 18);

        private int HeaderHeight => this.RowHeight + 4;

        /// <summary>
        /// Client width minus the vertical bar when it is shown. Cells, the focus rectangle and the
        /// clip all stop here.
        /// </summary>
        private int DataWidth => this.ClientSize.Width - (this.vScroll.Visible ? this.vScroll.Width : 0);

        private int DataBottom => this.ClientSize.Height - (this.hScroll.Visible ? this.hScroll.Height : 0);

        /// <summary>
        /// Whole rows that fit below the header, never fewer than 1. With a 200-pixel data area, a
        /// 24-pixel header and 20-pixel rows, (200 - 24) / 20 = 8.
        /// </summary>
        private int PageRows => Math.Max(1, (this.DataBottom - this.HeaderHeight) / this.RowHeight);

        /// <summary>
        /// Index in the flat list of the first row shown. It is 0 whenever the vertical bar is
        /// hidden.
        /// </summary>
        private int TopRow => this.vScroll.Visible ? this.vScroll.Value : 0;

        private IEnumerable<TableColumn> VisibleColumns => this.Columns.Where(c => c.Visible);

        /// <summary>
        /// Selects every row that is shown (children of collapsed rows are not).
        /// </summary>
        public void SelectAll()
        {
            // Rows() holds only nodes whose ancestors are all expanded, which is why collapsed
            // children are left out.
            this.Selection.Set(this.Rows());
        }

        /// <summary>
        /// Only marks the list stale. The next Rows() call, from painting, hit testing or keys,
        /// rebuilds it and resizes the scroll bars.
        /// </summary>
        internal void RowsChanged()
        {
            this.rowsDirty = true;
            this.Invalidate();
        }

        /// <summary>
        /// Drops removed nodes from the selection, the focus and the editor.
        /// </summary>
        internal void NodesRemoved()
        {
            // A node no longer attached to this table is dropped from the editor without storing
            // its text.
            if (this.editNode != null && this.editNode.Table != this)
            {
                this.CloseEditor(false);
            }
            // Only rebuilds the selection when some selected node has left the table, so an
            // unaffected selection raises no change.
            if (this.Selection.Any(n => n.Table != this))
            {
                this.Selection.Set(this.Selection.Where(n => n.Table == this).ToList());
            }
            if (this.anchorNode?.Table != this)
            {
                this.anchorNode = null;
            }
            // Hover and press may refer to a removed row, so both are cleared outright.
            this.hotNode = this.pressedNode = null;
            this.RowsChanged();
            // Set through the property, so FocusedNodeChanged is raised with null.
            if (this.focusedNode != null && this.focusedNode.Table != this)
            {
                this.FocusedNode = null;
            }
        }

        internal void OnSelectionChanged()
        {
            this.Invalidate();
            this.SelectionChanged?.Invoke(this, new TableSelectionChangedEventArgs());
        }

        internal Rectangle CellBounds(TableNode node, TableColumn column)
        {
            // IndexOf over the shown rows: -1, and so an empty rectangle, for a node under a
            // collapsed parent or not in the table. A node scrolled out of view still gets a
            // rectangle, lying outside the data area.
            int row = this.Rows().IndexOf(node);
            return row < 0 ? Rectangle.Empty : this.CellRect(row, column);
        }

        internal Rectangle CheckBoxBounds(TableNode node)
        {
            Rectangle cell = this.CellBounds(node, this.VisibleColumns.FirstOrDefault());
            // The check box sits after 2 pixels of padding, the level indent and the glyph slot.
            // For example, a level-1 node in a cell at X 0 gets a check box at X 2 + 16 + 16 = 34.
            return new Rectangle(cell.X + 2 + node.Level * Indent + Indent, cell.Y, Indent, cell.Height);
        }

        internal Rectangle HeaderBounds(TableColumn column)
        {
            // Starts at minus the horizontal scroll and adds each visible column's width. The last
            // column is stretched to fill the rest of the data width: with DataWidth 300 and
            // columns of 100 and 120, the second becomes 200 wide. A hidden column or one not in
            // the list gets an empty rectangle.
            int left = -(this.hScroll.Visible ? this.hScroll.Value : 0);
            foreach (TableColumn c in this.VisibleColumns)
            {
                int width = c.Width;
                if (c == this.VisibleColumns.Last())
                {
                    width = Math.Max(width, this.DataWidth - left);
                }
                if (c == column)
                {
                    return new Rectangle(left, 0, width, this.HeaderHeight);
                }
                left += width;
            }
            return Rectangle.Empty;
        }

        private Rectangle CellRect(int row, TableColumn column)
        {
            Rectangle header = this.HeaderBounds(column);
            // Y is the header height plus the row's offset from TopRow, so rows above the top get
            // a negative Y and rows past the page fall below DataBottom.
            return new Rectangle(header.X, this.HeaderHeight + (row - this.TopRow) * this.RowHeight, header.Width, this.RowHeight);
        }

        private int TextLeft(Rectangle cell, TableNode node, TableColumn column)
        {
            // In the first column, text starts after the padding, the indent, the glyph slot and
            // the check-box slot. A level-0 node starts at cell.X + 34 and a level-2 node at
            // cell.X + 66; other columns start at cell.X + 2.
            return column == this.VisibleColumns.First() ? cell.X + 2 + node.Level * Indent + 2 * Indent : cell.X + 2;
        }

        private List<TableNode> Rows()
        {
            if (this.rowsDirty)
            {
                // UpdateScrollBars reads rows.Count, so it must run after AddRows has refilled the
                // list.
                this.rowsDirty = false;
                this.rows.Clear();
                this.AddRows(this.Nodes);
                this.UpdateScrollBars();
            }
            return this.rows;
        }

        private void AddRows(TableNodeCollection nodes)
        {
            // Depth-first, parent before children. Children of a collapsed node are skipped along
            // with all their descendants.
            foreach (TableNode node in nodes)
            {
                this.rows.Add(node);
                if (node.Expanded)
                {
                    this.AddRows(node.Nodes);
                }
            }
        }

        private void UpdateScrollBars()
        {
            int width = this.ClientSize.Width;
            // Both bars are decided together because each takes space from the other. A vertical
            // bar narrows the width the columns must fit in, and a horizontal bar shortens the
            // height the rows must fit in.
            int height = this.ClientSize.Height - this.HeaderHeight;
            int total = this.VisibleColumns.Sum(c => c.Width);
            bool needV = this.rows.Count * this.RowHeight > height;
            bool needH = total > width - (needV ? this.vScroll.Width : 0);
            // A second check of the vertical bar, made only when the horizontal bar is needed and
            // the vertical bar was not, using the height left above the horizontal bar.
            if (needH && !needV)
            {
                needV = this.rows.Count * this.RowHeight > height - this.hScroll.Height;
            }
            this.vScroll.Visible = needV;
            this.hScroll.Visible = needH;
            this.vScroll.SetBounds(width - this.vScroll.Width, 0, this.vScroll.Width, this.DataBottom);
            this.hScroll.SetBounds(0, this.ClientSize.Height - this.hScroll.Height, this.DataWidth, this.hScroll.Height);
            // Maximum is the last row index and LargeChange is one page, so the highest reachable
            // top row is Count - PageRows. With 50 rows and 8 per page, Value stays within 0..42.
            this.vScroll.Maximum = Math.Max(0, this.rows.Count - 1);
            this.vScroll.LargeChange = this.PageRows;
            this.vScroll.Value = Math.Max(0, Math.Min(this.vScroll.Value, this.rows.Count - this.PageRows));
            // The horizontal bar works in pixels. Maximum is the total column width, one page is
            // the visible width, and Value is clamped so the scroll never passes the hidden part.
            this.hScroll.Maximum = total;
            this.hScroll.LargeChange = Math.Max(1, this.DataWidth);
            this.hScroll.Value = Math.Max(0, Math.Min(this.hScroll.Value, total - this.DataWidth));
        }

        private void ScrollTo(TableNode node)
        {
            // Scrolls as little as needed: a row above the top becomes the top, and a row below
            // the page becomes the last shown. With TopRow 10, PageRows 8 and row 20, Value
            // becomes 20 - 8 + 1 = 13.
            int row = this.Rows().IndexOf(node);
            if (row < 0 || !this.vScroll.Visible)
            {
                return;
            }
            if (row < this.TopRow)
            {
                this.vScroll.Value = row;
            }
            else if (row >= this.TopRow + this.PageRows)
            {
                this.vScroll.Value = Math.Min(row - this.PageRows + 1, this.vScroll.Maximum);
            }
        }

        private void OnScroll()
        {
            this.CloseEditor(true);
            this.Invalidate();
        }

        private Part HitTest(Point p, out TableNode node, out TableColumn column)
        {
            List<TableNode> list = this.Rows();
            node = null;
            // The column is found by X alone, since Contains is tested at Y 0. Past the last
            // column nothing is hit, and node stays null for header hits.
            column = this.VisibleColumns.FirstOrDefault(c => this.HeaderBounds(c).Contains(p.X, 0));
            if (column == null)
            {
                return Part.None;
            }
            Rectangle header = this.HeaderBounds(column);
            if (p.Y < this.HeaderHeight)
            {
                // The left neighbour is the last visible column ending at or before this header's
                // left edge. A press within 3 pixels right of a border resizes that neighbour,
                // unless it is Fixed.
                TableColumn left = this.VisibleColumns.LastOrDefault(c => this.HeaderBounds(c).Right <= header.X);
                // The last column fills the remaining width, so it has no draggable right edge.
                if (!column.Fixed && p.X >= header.Right - 3 && column != this.VisibleColumns.Last())
                {
                    return Part.Resize;
                }
                if (left != null && !left.Fixed && p.X < header.X + 3)
                {
                    column = left;
                    return Part.Resize;
                }
                // The header check box occupies the first Indent pixels after the 2-pixel padding,
                // and only in the first column.
                bool onCheck = this.AutoUpdateHeaderCheckbox && column == this.VisibleColumns.First() && p.X < header.X + 2 + Indent;
                return onCheck ? Part.HeaderCheck : Part.Header;
            }
            // Row index from Y: with a 24-pixel header and 20-pixel rows, Y 70 gives TopRow + 2.
            int row = this.TopRow + (p.Y - this.HeaderHeight) / this.RowHeight;
            // Below the last row, or over the horizontal bar, nothing is hit.
            if (row >= list.Count || p.Y >= this.DataBottom)
            {
                return Part.None;
            }
            node = list[row];
            Rectangle cell = this.CellRect(row, column);
            int textLeft = this.TextLeft(cell, node, column);
            // Left of the text in the first column, the nearest Indent is the check box and the
            // one before it is the glyph. The glyph only counts when the node has children; the
            // indent area counts as Cell.
            if (column == this.VisibleColumns.First() && p.X < textLeft)
            {
                if (p.X >= textLeft - Indent)
                {
                    return Part.Check;
                }
                return p.X >= textLeft - 2 * Indent && node.Nodes.Count > 0 ? Part.Glyph : Part.Cell;
            }
            int textWidth = TextRenderer.MeasureText(this.CellText(node, column), this.Font).Width;
            // Text covers only the measured text width, with at least 8 pixels so that an empty
            // cell still has a target that can open the editor.
            return p.X >= textLeft && p.X < textLeft + Math.Max(textWidth, 8) ? Part.Text : Part.Cell;
        }

        private string CellText(TableNode node, TableColumn column)
        {
            // Values are looked up by the column's position index. Convert.ToString turns a null
            // value into an empty string.
            return Convert.ToString(node.GetValue(column.ColumnIndex));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Any press first commits an open editor and takes focus back to the grid.
            this.CloseEditor(true);
            this.Focus();
            Part part = this.HitTest(e.Location, out TableNode node, out TableColumn column);
            // A right press on an unselected row makes it the only selection. A right press on a
            // row already in the selection keeps the whole selection.
            if (e.Button == MouseButtons.Right && node != null && !node.Selected)
            {
                this.Select(node, Keys.None);
            }
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            switch (part)
            {
                case Part.Resize:
                    this.resizeColumn = column;
                    this.resizeX = e.X;
                    this.resizeWidth = column.Width;
                    break;
                case Part.Header:
                    this.headerColumn = column;
                    break;
                case Part.HeaderCheck:
                    // If any top-level row is unchecked, all of them become checked; otherwise all
                    // become unchecked. Only rows that differ are toggled, and each toggle may
                    // cascade to children and raises NodeCheckedChanged. ToList is needed because
                    // toggling changes the very property the filter tests.
                    bool check = !this.Nodes.All(n => n.Checked);
                    foreach (TableNode n in this.Nodes.Where(n => n.Checked != check).ToList())
                    {
                        this.ToggleCheck(n);
                    }
                    break;
                case Part.Glyph:
                    node.Expanded = !node.Expanded;
                    break;
                case Part.Check:
                    this.ToggleCheck(node);
                    break;
                case Part.Text:
                case Part.Cell:
                    this.pressedNode = node;
                    this.pressedColumn = column;
                    // Modifier keys are read at the moment of the press, so Shift and Control
                    // extend or toggle the selection.
                    this.Select(node, Control.ModifierKeys);
                    // With CheckNodeOnClick set, any left press on a row's text or cell also
                    // toggles its check box.
                    if (this.CheckNodeOnClick)
                    {
                        this.ToggleCheck(node);
                    }
                    this.Invalidate();
                    break;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Part part = this.HitTest(e.Location, out TableNode node, out TableColumn column);
            // Sorting needs the press and the release on the same sortable header, so dragging off
            // a header cancels it.
            if (this.headerColumn != null && part == Part.Header && column == this.headerColumn && column.AllowSort)
            {
                this.Sort(column);
            }
            // A click counts only when released on the cell that was pressed. A plain click on
            // text opens the editor before NodeClick is raised.
            if (this.pressedNode != null && node == this.pressedNode && column == this.pressedColumn)
            {
                if (part == Part.Text && Control.ModifierKeys == Keys.None)
                {
                    this.ShowEditor(node, column);
                }
                this.NodeClick?.Invoke(this, new TableNodeClickEventArgs(node, column));
            }
            // All press state is cleared wherever the release lands, which also ends any column
            // drag.
            this.headerColumn = this.resizeColumn = null;
            this.pressedNode = null;
            this.Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.resizeColumn != null)
            {
                // The width follows the mouse offset from the press point, and the Width setter
                // clamps it to at least 10. RowsChanged refreshes the scroll bars for the new
                // total width.
                this.resizeColumn.Width = this.resizeWidth + e.X - this.resizeX;
                this.RowsChanged();
                return;
            }
            Part part = this.HitTest(e.Location, out TableNode node, out TableColumn column);
            this.Cursor = part == Part.Resize ? Cursors.VSplit : Cursors.Default;
            // Repaints only when the hovered cell actually changes, not on every mouse move.
            if (node != this.hotNode || column != this.hotColumn)
            {
                this.hotNode = node;
                this.hotColumn = column;
                this.Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.hotNode = null;
            this.Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (this.vScroll.Visible)
            {
                // The highest top row the bar allows. Each wheel event scrolls 3 rows in the
                // direction of Delta, whatever its size.
                int max = this.vScroll.Maximum - this.vScroll.LargeChange + 1;
                this.vScroll.Value = Math.Max(0, Math.Min(max, this.vScroll.Value - Math.Sign(e.Delta) * 3));
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Arrow keys return true so they reach OnKeyDown; without this they would move focus
            // between controls.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }
            List<TableNode> list = this.Rows();
            // row is -1 when nothing is focused or the focused node is hidden.
            int row = list.IndexOf(this.focusedNode);
            TableNode node = this.focusedNode;
            switch (e.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Home:
                case Keys.End:
                    // The step is 1 for the arrows, a whole page for PageUp and PageDown, and the
                    // whole list length for Home and End, which the clamp then pins to the first
                    // or last row. With no focus, Down gives row 0.
                    int step = e.KeyCode == Keys.Up || e.KeyCode == Keys.Down ? 1 : e.KeyCode == Keys.Home || e.KeyCode == Keys.End ? list.Count : this.PageRows;
                    bool down = e.KeyCode == Keys.Down || e.KeyCode == Keys.PageDown || e.KeyCode == Keys.End;
                    row = Math.Max(0, Math.Min(list.Count - 1, row + (down ? step : -step)));
                    if (row >= 0)
                    {
                        // Shift extends the range from the anchor. Control is never passed here,
                        // so the keyboard does not toggle rows.
                        this.Select(list[row], e.Shift ? Keys.Shift : Keys.None);
                    }
                    break;
                case Keys.Left:
                    // Left collapses an expanded node that has children; otherwise it moves the
                    // selection to the parent.
                    if (node != null && node.Expanded && node.Nodes.Count > 0)
                    {
                        node.Expanded = false;
                    }
                    else if (node?.ParentNode != null)
                    {
                        this.Select(node.ParentNode, Keys.None);
                    }
                    break;
                case Keys.Right:
                    if (node != null)
                    {
                        node.Expanded = true;
                    }
                    break;
                case Keys.Space:
                    if (node != null && this.CheckNodeOnSpaceKey)
                    {
                        this.ToggleCheck(node);
                    }
                    break;
                case Keys.F2:
                    if (node != null)
                    {
                        // Edits the first visible mkTextEdit column. If there is none, the column
                        // is null and ShowEditor does nothing.
                        this.ShowEditor(node, this.VisibleColumns.FirstOrDefault(c => c.ColumnType == TableColumnType.mkTextEdit));
                    }
                    break;
                case Keys.A:
                    if (e.Control && this.MultiSelect)
                    {
                        this.SelectAll();
                    }
                    break;
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            this.Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The editor's bounds no longer match after a resize, and RowsChanged recomputes the
            // scroll bars and the page size.
            this.CloseEditor(true);
            this.RowsChanged();
        }

        /// <summary>
        /// Focuses the node and selects it alone, or with Shift the rows from the anchor to it, or
        /// with Control toggles it in the selection (Shift and Control only with MultiSelect).
        /// </summary>
        private void Select(TableNode node, Keys modifiers)
        {
            List<TableNode> list = this.Rows();
            int anchor = list.IndexOf(this.anchorNode);
            int row = list.IndexOf(node);
            if (this.MultiSelect && (modifiers & Keys.Shift) != 0 && anchor >= 0)
            {
                // The range runs from the anchor to the node inclusive, in either direction:
                // anchor 3 and row 7 give GetRange(3, 5). The anchor stays put, so further Shift
                // clicks re-span from it. Without a shown anchor, Shift falls through to the other
                // branches.
                this.Selection.Set(list.GetRange(Math.Min(anchor, row), Math.Abs(anchor - row) + 1));
            }
            else if (this.MultiSelect && (modifiers & Keys.Control) != 0)
            {
                if (node.Selected)
                {
                    this.Selection.Remove(node);
                }
                else
                {
                    this.Selection.Add(node);
                }
                this.anchorNode = node;
            }
            else
            {
                this.Selection.Set(new[] { node });
                this.anchorNode = node;
            }
            // Focus is set last. The property raises FocusedNodeChanged only when the node
            // differs.
            this.FocusedNode = node;
        }

        private void ToggleCheck(TableNode node)
        {
            // NodeCheckedChanged is raised once, for this node only, even when the cascade changes
            // its descendants.
            node.Checked = !node.Checked;
            if (this.AutoCheckChildNodes)
            {
                this.CheckChildren(node);
            }
            this.NodeCheckedChanged?.Invoke(this, new TableCheckedChangedEventArgs(node));
        }

        private void CheckChildren(TableNode node)
        {
            // Recurses through every descendant, including those under collapsed nodes, and copies
            // the parent's state rather than toggling.
            foreach (TableNode child in node.Nodes)
            {
                child.Checked = node.Checked;
                this.CheckChildren(child);
            }
        }

        /// <summary>
        /// Sorts the top-level rows by the column, ascending first, descending on the next click.
        /// </summary>
        private void Sort(TableColumn column)
        {
            // A new column starts ascending; the same column flips direction.
            this.sortAscending = this.sortColumn != column || !this.sortAscending;
            this.sortColumn = column;
            int sign = this.sortAscending ? 1 : -1;
            this.Nodes.Sort((a, b) =>
            {
                object x = a.GetValue(column.ColumnIndex);
                object y = b.GetValue(column.ColumnIndex);
                // Values of the same IComparable type compare natively, so 9 sorts before 10.
                // Anything else compares as text, ignoring case, with null as empty; as text, "10"
                // would come before "9".
                if (x is IComparable cx && y != null && x.GetType() == y.GetType())
                {
                    return sign * cx.CompareTo(y);
                }
                return sign * string.Compare(Convert.ToString(x), Convert.ToString(y), StringComparison.CurrentCultureIgnoreCase);
            });
            // The cached rows must be rebuilt to follow the new order.
            this.RowsChanged();
        }

        private void ShowEditor(TableNode node, TableColumn column)
        {
            if (column == null || column.ColumnType != TableColumnType.mkTextEdit)
            {
                return;
            }
            TableEditorEventArgs args = new TableEditorEventArgs(node, column);
            // A handler can cancel the editor before anything changes.
            this.BeforeEditorShown?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            // Focusing first scrolls the row into view, so the bounds taken next match where the
            // row is drawn. The bounds are empty when a collapsed parent hides the row.
            this.FocusedNode = node;
            Rectangle cell = this.CellBounds(node, column);
            if (cell.IsEmpty)
            {
                return;
            }
            int left = this.TextLeft(cell, node, column);
            this.editNode = node;
            this.editColumn = column;
            this.editor.Font = this.Font;
            // The editor covers from the text start to the cell's right edge, so its text lines up
            // with the drawn cell text.
            this.editor.SetBounds(left, cell.Y, cell.Right - left, cell.Height);
            this.editor.Text = this.CellText(node, column);
            this.editor.Visible = true;
            this.editor.Focus();
            this.editor.SelectAll();
        }

        /// <summary>
        /// Closes the editor; a commit of a changed text stores it and raises NodeValueChanged.
        /// </summary>
        private void CloseEditor(bool commit)
        {
            TableNode node = this.editNode;
            if (node == null)
            {
                return;
            }
            // Cleared before hiding because hiding a focused editor raises its LostFocus, which
            // calls CloseEditor(true) again. That second call then returns at the null check.
            this.editNode = null;
            bool hadFocus = this.editor.Focused;
            this.editor.Visible = false;
            // Focus returns to the grid only if the editor held it, so focus that has already gone
            // to another control stays there.
            if (hadFocus)
            {
                this.Focus();
            }
            // The text is stored as a string, and only when it differs from the cell's current
            // text, so an unchanged commit raises no event.
            if (commit && this.editor.Text != this.CellText(node, this.editColumn))
            {
                node.SetValue(this.editColumn.ColumnIndex, this.editor.Text);
                this.NodeValueChanged?.Invoke(this, new TableValueChangedEventArgs(node, this.editColumn));
            }
        }

        private void onEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                // Enter commits and Escape discards. SuppressKeyPress stops the key from also
                // reaching the text box as a character.
                e.SuppressKeyPress = true;
                this.CloseEditor(e.KeyCode == Keys.Enter);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            List<TableNode> list = this.Rows();
            TableColumn first = this.VisibleColumns.FirstOrDefault();
            // Headers are drawn first without a clip. The rows that follow are clipped to the data
            // area so they cannot paint over the header or the scroll bars.
            foreach (TableColumn column in this.VisibleColumns)
            {
                Rectangle r = this.HeaderBounds(column);
                g.FillRectangle(SystemBrushes.Control, r);
                g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                int left = r.X + 2;
                if (column == first && this.AutoUpdateHeaderCheckbox)
                {
                    // Checked only when there is at least one top-level row and every top-level
                    // row is checked.
                    DrawCheckBox(g, new Rectangle(left, r.Y, Indent, r.Height), this.Nodes.Count > 0 && this.Nodes.All(n => n.Checked));
                    left += Indent;
                }
                if (column == this.sortColumn)
                {
                    // An 8-pixel triangle 12 pixels from the right edge. Ascending puts the apex
                    // below the base and descending puts it above.
                    int x = r.Right - 12;
                    int y = r.Y + r.Height / 2;
                    int d = this.sortAscending ? -1 : 1;
                    g.FillPolygon(SystemBrushes.ControlDarkDark, new[] { new Point(x, y + 2 * d), new Point(x + 8, y + 2 * d), new Point(x + 4, y - 2 * d) });
                }
                TextRenderer.DrawText(g, column.Caption, this.Font, new Rectangle(left, r.Y, r.Right - left - (column == this.sortColumn ? 12 : 2), r.Height), SystemColors.ControlText, TextFlags);
            }
            g.SetClip(new Rectangle(0, this.HeaderHeight, this.DataWidth, this.DataBottom - this.HeaderHeight));
            // Draws PageRows + 1 rows so that a partly visible last row is painted too.
            for (int row = this.TopRow; row < list.Count && row < this.TopRow + this.PageRows + 1; row++)
            {
                TableNode node = list[row];
                // Selection colour wins over the checked highlight, which wins over BackColor.
                Color back = node.Selected ? SelectedColor : this.HighlightCheckedNode && node.Checked ? CheckedColor : this.BackColor;
                foreach (TableColumn column in this.VisibleColumns)
                {
                    this.DrawCell(g, node, column, this.CellRect(row, column), back);
                }
                // The focus rectangle spans the whole data width of the focused row and is drawn
                // only while the grid has focus.
                if (node == this.focusedNode && this.Focused)
                {
                    ControlPaint.DrawFocusRectangle(g, new Rectangle(0, this.CellRect(row, first).Y, this.DataWidth, this.RowHeight));
                }
            }
        }

        /// <summary>
        /// Single line, vertically centred, with an ellipsis when the text is too wide; &amp; is
        /// shown as is rather than taken as a mnemonic.
        /// </summary>
        private const TextFormatFlags TextFlags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;

        private void DrawCell(Graphics g, TableNode node, TableColumn column, Rectangle cell, Color back)
        {
            using (Brush brush = new SolidBrush(back))
            {
                g.FillRectangle(brush, cell);
            }
            // Pressed wins over Hot for the cell under both.
            ControlState state = node == this.pressedNode && column == this.pressedColumn ? ControlState.Pressed
                : node == this.hotNode && column == this.hotColumn ? ControlState.Hot : ControlState.Normal;
            TableDrawNodeEventArgs args = new TableDrawNodeEventArgs(node, column, new TableCellStyle(this.ForeColor), state);
            // Handlers can change the text colour and hide the image before the cell contents are
            // drawn.
            this.BeforeDrawNode?.Invoke(this, args);
            int left = this.TextLeft(cell, node, column);
            if (column == this.VisibleColumns.First())
            {
                if (node.Nodes.Count > 0)
                {
                    // A 9-pixel box in the glyph slot, centred vertically. The minus line is
                    // always drawn, and the vertical line added to it for a collapsed node makes a
                    // plus.
                    Rectangle box = new Rectangle(left - 2 * Indent + 3, cell.Y + (cell.Height - 9) / 2, 8, 8);
                    g.FillRectangle(SystemBrushes.Window, box);
                    g.DrawRectangle(SystemPens.ControlDark, box);
                    g.DrawLine(SystemPens.ControlText, box.X + 2, box.Y + 4, box.X + 6, box.Y + 4);
                    if (!node.Expanded)
                    {
                        g.DrawLine(SystemPens.ControlText, box.X + 4, box.Y + 2, box.X + 4, box.Y + 6);
                    }
                }
                DrawCheckBox(g, new Rectangle(left - Indent, cell.Y, Indent, cell.Height), node.Checked);
            }
            // Image cells draw the column's image centred, skip the text, and draw nothing when a
            // handler clears DrawImage.
            if (column.ColumnType == TableColumnType.mkImage)
            {
                if (args.DrawImage && column.Image != null)
                {
                    g.DrawImage(column.Image, cell.X + (cell.Width - column.Image.Width) / 2, cell.Y + (cell.Height - column.Image.Height) / 2, column.Image.Width, column.Image.Height);
                }
                return;
            }
            TextRenderer.DrawText(g, this.CellText(node, column), this.Font, new Rectangle(left, cell.Y, cell.Right - left - 2, cell.Height), args.Style.ForeColor, TextFlags);
        }

        private static void DrawCheckBox(Graphics g, Rectangle area, bool isChecked)
        {
            // A flat 13-pixel check box, centred vertically and inset 1 pixel from the slot.
            ControlPaint.DrawCheckBox(g, area.X + 1, area.Y + (area.Height - 13) / 2, 13, 13, isChecked ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat);
        }

        /// <summary>
        /// Takes Enter and Escape itself, so that a form's accept or cancel button does not.
        /// </summary>
        private class EditorBox : TextBox
        {
            protected override bool IsInputKey(Keys keyData)
            {
                return keyData == Keys.Enter || keyData == Keys.Escape || base.IsInputKey(keyData);
            }
        }
    }
}
