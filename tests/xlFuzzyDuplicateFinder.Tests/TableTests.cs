/*
 * Tests the Table control alone, with no add-in or workbook. UserTable builds four columns and one
 * expanded group with one child, then feeds synthetic mouse and key events straight into its
 * protected handlers and paints into a bitmap, so no window has to be shown. The tests find hit
 * points from CellBounds, CheckBoxBounds and HeaderBounds and check editing, checking, expanding,
 * sorting and custom drawing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.AddIns.AdxControls;
using AddinExpress.AddIns.Styles;
using Xunit;

namespace xlFuzzyDuplicateFinder.Tests
{
    public class TableTests
    {
        /// <summary>
        /// A Table set up as FuzzyFinderTreeList sets it up, driven through its own mouse and key handlers.
        /// </summary>
        private class UserTable : Table
        {
            public readonly TableNode Group;
            public readonly TableNode Child;

            public UserTable()
            {
                this.Size = new Size(500, 300);
                // Under this behaviour the editor opens only on a click on the cell's characters,
                // which is why TextOf aims at the text.
                this.EditorBehavior = TableEditorBehavior.mkClickOnCellCharacter;
                this.MultiSelect = true;
                // With auto-checking and the click and space checking turned off, only a click on
                // the check box changes a check, as the check box test shows.
                this.AutoCheckChildNodes = false;
                this.AutoUpdateHeaderCheckbox = false;
                this.CheckNodeOnClick = false;
                this.CheckNodeOnSpaceKey = false;
                this.HighlightCheckedNode = false;
                // A solid blue image, so the drawing test can find its pixels by colour.
                Bitmap image = new Bitmap(12, 12);
                using (Graphics g = Graphics.FromImage(image))
                    g.Clear(Color.Blue);
                this.Columns.Add(new TableColumn { Caption = "Value", FieldName = "Value", AllowSort = true });
                this.Columns.Add(new TableColumn { Caption = "Correct Value", FieldName = "CorrectValue", ColumnType = TableColumnType.mkTextEdit });
                this.Columns.Add(new TableColumn { Caption = "Action", FieldName = "Action", Width = 43, Fixed = true, Image = image, ColumnType = TableColumnType.mkImage });
                this.Columns.Add(new TableColumn { Caption = "Address", FieldName = "Address" });
                // Nodes.Add takes value, correct value, action and address; the group's address is
                // empty and the child's is $A$1.
                this.Group = this.Nodes.Add("Smith", "Smith", null, string.Empty);
                this.Child = this.Group.Nodes.Add("Smithe", "Smithe", null, "$A$1");
                this.Group.Expanded = true;
            }

            public Point TextOf(TableNode node, int column)
            {
                Rectangle cell = this.CellBounds(node, this.Columns[column]);
                // Five pixels in from the left at mid-height lands on the start of the cell's
                // text.
                return new Point(cell.X + 5, cell.Y + cell.Height / 2);
            }

            public void Click(Point p)
            {
                // A click needs both down and up, sent in that order at the same point.
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
                this.OnMouseDown(e);
                this.OnMouseUp(e);
            }

            public void Key(Keys key) => this.OnKeyDown(new KeyEventArgs(key));

            public void Hover(Point p) => this.OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));

            public Bitmap Draw()
            {
                // Paints through OnPaint into a bitmap the size of the control.
                Bitmap bitmap = new Bitmap(this.Width, this.Height);
                using (Graphics g = Graphics.FromImage(bitmap))
                    this.OnPaint(new PaintEventArgs(g, this.ClientRectangle));
                return bitmap;
            }
        }

        private static bool Drawn(Bitmap bitmap, Rectangle area, System.Func<Color, bool> test)
        {
            // Returns at the first matching pixel; an empty rectangle returns false.
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (test(bitmap.GetPixel(x, y)))
                        return true;
            return false;
        }

        [Fact]
        public void ClickOnGroupTextEditsItAndChildEditIsCancelled()
        {
            TestHost.Ui(() =>
            {
                using (UserTable table = new UserTable())
                {
                    List<TableNode> asked = new List<TableNode>(), changed = new List<TableNode>();
                    // Records every edit request and cancels it for child rows (Level above 0), so
                    // only group rows are edited.
                    table.BeforeEditorShown += (s, e) => { asked.Add(e.Node); e.Cancel = e.Node.Level != 0; };
                    table.NodeValueChanged += (s, e) => changed.Add(e.Node);
                    table.Click(table.TextOf(table.Child, 1));
                    Assert.False(table.IsEditorActive);
                    table.Click(table.TextOf(table.Group, 1));
                    Assert.True(table.IsEditorActive);
                    Assert.Equal(new[] { table.Child, table.Group }, asked);
                    table.Controls.OfType<TextBox>().Single().Text = "Smyth";
                    // A click on another cell closes the editor and commits the text, raising
                    // NodeValueChanged once, for the group only.
                    table.Click(table.TextOf(table.Child, 3));
                    Assert.False(table.IsEditorActive);
                    Assert.Equal("Smyth", table.Group.GetValue(1));
                    Assert.Equal(new[] { table.Group }, changed);
                }
            });
        }

        [Fact]
        public void OnlyClickOnCheckBoxChecksAndRaisesCheckedChanged()
        {
            TestHost.Ui(() =>
            {
                using (UserTable table = new UserTable())
                {
                    List<TableNode> changed = new List<TableNode>();
                    table.NodeCheckedChanged += (s, e) => changed.Add(e.Node);
                    // A click on a plain cell followed by Space checks nothing.
                    table.Click(table.TextOf(table.Group, 3));
                    table.Key(Keys.Space);
                    Assert.Empty(changed);
                    Rectangle box = table.CheckBoxBounds(table.Group);
                    // The middle of the group's box checks the group alone; the child stays
                    // unchecked because AutoCheckChildNodes is off.
                    table.Click(new Point(box.X + box.Width / 2, box.Y + box.Height / 2));
                    Assert.True(table.Group.Checked);
                    Assert.False(table.Child.Checked);
                    Assert.Equal(new[] { table.Group }, changed);
                }
            });
        }

        [Fact]
        public void GlyphCollapsesAndRightKeyExpands()
        {
            TestHost.Ui(() =>
            {
                using (UserTable table = new UserTable())
                {
                    Rectangle box = table.CheckBoxBounds(table.Group);
                    // Half a box width to the left of the check box falls on the expand glyph, so
                    // the click collapses the group.
                    table.Click(new Point(box.X - box.Width / 2, box.Y + box.Height / 2));
                    Assert.False(table.Group.Expanded);
                    // A hidden child has empty cell bounds; after Right on the focused group they
                    // are no longer empty.
                    Assert.True(table.CellBounds(table.Child, table.Columns[0]).IsEmpty);
                    table.FocusedNode = table.Group;
                    table.Key(Keys.Right);
                    Assert.False(table.CellBounds(table.Child, table.Columns[0]).IsEmpty);
                }
            });
        }

        [Fact]
        public void HeaderClickSortsTopLevelRowsOnlyWhereAllowed()
        {
            TestHost.Ui(() =>
            {
                using (UserTable table = new UserTable())
                {
                    table.Nodes.Add("Brown", "Jones");
                    table.Nodes.Add("Adams", "Adams");
                    System.Action<int> clickHeader = i =>
                    {
                        Rectangle r = table.HeaderBounds(table.Columns[i]);
                        table.Click(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
                    };
                    System.Func<string> order = () => string.Join(",", table.Nodes.Select(n => n.GetValue(0)));
                    // Correct Value lacks AllowSort, so a click on its header keeps the insertion
                    // order.
                    clickHeader(1);
                    Assert.Equal("Smith,Brown,Adams", order());
                    // The first click on Value sorts ascending and the second reverses it; for
                    // these names the reversed order matches the insertion order.
                    clickHeader(0);
                    Assert.Equal("Adams,Brown,Smith", order());
                    clickHeader(0);
                    Assert.Equal("Smith,Brown,Adams", order());
                    // Only top-level rows are sorted; the child stays under Smith.
                    Assert.Equal("Smithe", table.Nodes[0].Nodes[0].GetValue(0));
                }
            });
        }

        [Fact]
        public void ColourAndImageSetInBeforeDrawNodeAreDrawn()
        {
            TestHost.Ui(() =>
            {
                using (UserTable table = new UserTable())
                {
                    table.BeforeDrawNode += (s, e) =>
                    {
                        // Child rows draw Correct Value in red; the Action image is drawn only
                        // while the cell is hot or pressed.
                        if (e.Node.ParentNode != null && e.Column.ColumnIndex == 1)
                            e.Style.ChangeForeColor(Color.Red);
                        if (e.Column.FieldName == "Action")
                            e.DrawImage = e.State == ControlState.Hot || e.State == ControlState.Pressed;
                    };
                    // The colour tests use ranges rather than exact values, so antialiased text
                    // pixels still count.
                    System.Func<Color, bool> red = c => c.R > 180 && c.G < 80 && c.B < 80;
                    System.Func<Color, bool> blue = c => c.B > 200 && c.R < 40 && c.G < 40;
                    Rectangle action = table.CellBounds(table.Child, table.Columns[2]);
                    Bitmap before = table.Draw();
                    Assert.True(Drawn(before, table.CellBounds(table.Child, table.Columns[1]), red));
                    Assert.False(Drawn(before, table.CellBounds(table.Group, table.Columns[1]), red));
                    // Before the hover the Action cell shows no blue, because its image is only
                    // drawn while hot.
                    Assert.False(Drawn(before, action, blue));
                    // Hovering over the Action cell makes it hot, so the next paint draws the blue
                    // image.
                    table.Hover(new Point(action.X + action.Width / 2, action.Y + action.Height / 2));
                    Assert.True(Drawn(table.Draw(), action, blue));
                }
            });
        }
    }
}
