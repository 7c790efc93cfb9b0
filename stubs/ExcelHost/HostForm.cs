// Stand-in for Excel as the add-in's host program: a ribbon strip from the add-in's tabs, a grid of the active
// sheet, sheet tabs, and a right-hand area where task panes dock; not the real product.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.XL;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace ExcelHost
{
    /// <summary>
    /// Unlike Excel, the grid shows each stored value through Convert.ToString with no number
    /// formats. Switching to another workbook's sheet raises WindowDeactivate, WorkbookActivate and
    /// WindowActivate but no WorkbookDeactivate.
    /// </summary>
    class HostForm : Form
    {
        private readonly ApplicationClass app;
        private readonly FlowLayoutPanel tabStrip = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 26 };
        private readonly FlowLayoutPanel groupStrip = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 100 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, VirtualMode = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
        private readonly ToolStrip sheetTabs = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
        private readonly Panel paneHost = new Panel { Dock = DockStyle.Right, Width = 400, Visible = false };
        private ADXAddinModule module;
        private Array values;
        private bool redrawPending, syncing;

        public HostForm(ApplicationClass app)
        {
            this.app = app;
            Size = new Size(1200, 800);
            Controls.Add(grid);
            Controls.Add(paneHost);
            Controls.Add(sheetTabs);
            Controls.Add(groupStrip);
            Controls.Add(tabStrip);
            grid.CellValueNeeded += OnCellValueNeeded;
            grid.CellValuePushed += OnCellValuePushed;
            grid.SelectionChanged += OnGridSelectionChanged;
            grid.RowPostPaint += (s, e) => TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(), grid.Font,
                new Rectangle(e.RowBounds.X, e.RowBounds.Y, grid.RowHeadersWidth - 4, e.RowBounds.Height), grid.ForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
            ADXExcelTaskPanesManager.DockHost = paneHost;
            Redraw();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            app.Changed += (s, a) => { if (!redrawPending) { redrawPending = true; BeginInvoke(new Action(Redraw)); } };
            module = AddinLoader.Connect(app, Handle);
            BuildRibbon();
            AddinLoader.OpenWorkbooks(module, app);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (module != null)
                AddinLoader.Unload(module);
            module = null;
            base.OnFormClosing(e);
        }

        private void BuildRibbon()
        {
            foreach (ADXRibbonTab tab in module.RibbonTabs)
            {
                tabStrip.Controls.Add(Follow(tab, new Label { AutoSize = true, Font = new Font(Font, FontStyle.Bold) }));
                foreach (ADXRibbonGroup group in tab.Controls.OfType<ADXRibbonGroup>())
                {
                    GroupBox box = Follow(group, new GroupBox { Height = 92, Width = 20 });
                    FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill };
                    box.Controls.Add(buttons);
                    foreach (ADXRibbonButton button in group.Controls.OfType<ADXRibbonButton>())
                    {
                        Button b = Follow(button, new Button { Height = 66, AutoSize = true, TextImageRelation = TextImageRelation.ImageAboveText });
                        b.Click += (s, e) => button.Click();
                        buttons.Controls.Add(b);
                        box.Width += b.PreferredSize.Width + 10;
                    }
                    groupStrip.Controls.Add(box);
                }
            }
        }

        // Shows the ribbon control's caption, glyph and Enabled state on the control, and keeps them in step.
        private T Follow<T>(ADXRibbonComponent source, T control) where T : Control
        {
            Icon glyph = null;
            EventHandler update = (s, e) =>
            {
                control.Text = source.Caption;
                control.Enabled = source.Enabled;
                if (control is Button b && source.Glyph != glyph)
                    b.Image = (glyph = source.Glyph) != null ? new Bitmap(glyph.ToBitmap(), 32, 32) : null;
            };
            update(null, null);
            source.Changed += update;
            return control;
        }

        private void Redraw()
        {
            redrawPending = false;
            syncing = true;
            Workbook book = app.ActiveWorkbook;
            Text = "ExcelHost" + (book != null ? " - " + book.Name : "");
            Worksheet sheet = book != null ? (Worksheet)app.ActiveSheet : null;
            object used = sheet != null ? sheet.UsedRange.Value : null;
            values = used as Array ?? new object[,] { { used } };
            grid.ColumnCount = Math.Max(values.GetLength(1) + 3, 12);
            grid.RowCount = Math.Max(values.GetLength(0) + 10, 40);
            foreach (DataGridViewColumn column in grid.Columns)
                column.HeaderText = ColumnName(column.Index + 1);
            RedrawSheetTabs(sheet);
            if (sheet != null)
                SelectInGrid((Range)app.Selection);
            grid.Invalidate();
            syncing = false;
        }

        // A tab for every sheet of every open workbook; the active one is checked.
        private void RedrawSheetTabs(Worksheet active)
        {
            sheetTabs.Items.Clear();
            if (active == null)
                return;
            Workbooks books = app.Workbooks;
            for (int b = 1; b <= books.Count; b++)
            {
                Workbook book = books[b];
                string bookName = book.Name;
                Sheets sheets = book.Worksheets;
                for (int i = 1; i <= sheets.Count; i++)
                {
                    string name = ((Worksheet)sheets[i]).Name;
                    ToolStripButton tab = new ToolStripButton(name) { Checked = bookName == app.ActiveWorkbook.Name && name == active.Name };
                    tab.Click += (s, e) => ActivateSheet(bookName, name);
                    sheetTabs.Items.Add(tab);
                }
            }
        }

        // Raises what Excel raises: the window and workbook events when the workbook changes, the sheet events when the sheet does.
        private void ActivateSheet(string bookName, string sheetName)
        {
            Workbook oldBook = app.ActiveWorkbook;
            if (oldBook.Name != bookName)
            {
                object oldWindow = app.ActiveWindow;
                app.Workbooks[bookName].Activate();
                Workbook book = app.ActiveWorkbook;
                object window = app.ActiveWindow;
                foreach (ADXExcelAppEvents events in module.AppEvents)
                {
                    events.RaiseWindowDeactivate(oldBook, oldWindow);
                    events.RaiseWorkbookActivate(book);
                    events.RaiseWindowActivate(book, window);
                }
            }
            object old = app.ActiveSheet;
            if (((Worksheet)old).Name == sheetName)
                return;
            ((Worksheet)app.Worksheets[sheetName]).Activate();
            object now = app.ActiveSheet;
            foreach (ADXExcelAppEvents events in module.AppEvents)
                events.RaiseSheetDeactivate(old);
            foreach (ADXExcelAppEvents events in module.AppEvents)
                events.RaiseSheetActivate(now);
        }

        // Excel's selection shown in the grid, unless the grid already selects that rectangle.
        private void SelectInGrid(Range selection)
        {
            int row = selection.Row - 1, col = selection.Column - 1, rows = selection.Rows.Count, cols = selection.Columns.Count;
            if (SelectedRect(out int r1, out int c1, out int r2, out int c2) && r1 == row && c1 == col && r2 - r1 + 1 == rows && c2 - c1 + 1 == cols)
                return;
            grid.RowCount = Math.Max(grid.RowCount, row + rows);
            grid.ColumnCount = Math.Max(grid.ColumnCount, col + cols);
            grid.CurrentCell = grid[col, row];
            grid.ClearSelection();
            for (int r = row; r < row + rows; r++)
                for (int c = col; c < col + cols; c++)
                    grid[c, r].Selected = true;
        }

        private bool SelectedRect(out int r1, out int c1, out int r2, out int c2)
        {
            var cells = grid.SelectedCells.Cast<DataGridViewCell>().ToList();
            r1 = cells.Select(c => c.RowIndex).DefaultIfEmpty().Min();
            c1 = cells.Select(c => c.ColumnIndex).DefaultIfEmpty().Min();
            r2 = cells.Select(c => c.RowIndex).DefaultIfEmpty().Max();
            c2 = cells.Select(c => c.ColumnIndex).DefaultIfEmpty().Max();
            return cells.Count > 0;
        }

        private void OnGridSelectionChanged(object sender, EventArgs e)
        {
            if (syncing || !SelectedRect(out int r1, out int c1, out int r2, out int c2) || app.ActiveWorkbook == null)
                return;
            ((Worksheet)app.ActiveSheet).get_Range(ColumnName(c1 + 1) + (r1 + 1), ColumnName(c2 + 1) + (r2 + 1)).Select();
        }

        private void OnCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            int r = e.RowIndex + values.GetLowerBound(0), c = e.ColumnIndex + values.GetLowerBound(1);
            e.Value = r <= values.GetUpperBound(0) && c <= values.GetUpperBound(1) ? Convert.ToString(values.GetValue(r, c)) : null;
        }

        // Typed text becomes a number when it reads as one, otherwise text; empty clears the cell.
        private void OnCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            string text = e.Value as string;
            // Only text that double.TryParse reads in the current culture becomes a number. Excel
            // would also turn typed entries starting with = into formulas and recognise dates and
            // percentages, which here stay text.
            object value = string.IsNullOrEmpty(text) ? null : double.TryParse(text, out double d) ? d : (object)text;
            ((Worksheet)app.ActiveSheet).Cells[e.RowIndex + 1, e.ColumnIndex + 1].Value = value;
        }

        private static string ColumnName(int column)
        {
            string name = "";
            for (; column > 0; column = (column - 1) / 26)
                name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }
    }
}
