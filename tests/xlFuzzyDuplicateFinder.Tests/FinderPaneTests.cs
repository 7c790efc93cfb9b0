/*
 * Drives the finder task pane end to end against an Excel instance that TestHost.Excel fills with
 * the given rows. WithPane loads the add-in, shows the pane, initialises its controls and can
 * reset the search options, then runs the test body and unloads the module in a finally block.
 * Every read or write of the pane or the workbook goes through TestHost.Ui, and Do wraps DoAction
 * in TestHost.Dialogs, which answers the dialogs with a given result and returns their texts for
 * the message assertions. Each test then selects cells, searches, and checks the tree's groups and
 * children, the cells that apply and undo write, and which buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.AddIns.AdxControls;
using AddinExpress.AddIns.Common;
using AddinExpress.FuzzyDuplicateFinder;
using AddinExpress.FuzzyDuplicateFinder.Localization;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;
using Xunit;
using Button = System.Windows.Forms.Button;

namespace xlFuzzyDuplicateFinder.Tests
{
    /// <summary>The finder pane's jobs, with the pane shown as ShowFinder shows it after the licence check.</summary>
    public class FinderPaneTests
    {
        /// <summary>
        /// Column A holds Smith, Smith, Smyth and column B holds London, Londn, London. With a
        /// maximum difference of 1, each column forms one group: Smith with Smyth, and London with
        /// Londn.
        /// </summary>
        private static readonly object[][] Names = { new object[] { "Smith", "London" }, new object[] { "Smith", "Londn" }, new object[] { "Smyth", "London" } };

        /// <summary>
        /// With defaults set, every test starts from the same options (difference 1, minimum length
        /// 1, no match case, no split, space delimiter) whatever the saved settings are. The
        /// restart test passes false so that it sees what was saved. The finally block unloads the
        /// module even when an assertion fails.
        /// </summary>
        private static void WithPane(object[][] rows, Action<xlFinderTaskPane, ApplicationClass> body, bool defaults = true)
        {
            ApplicationClass app = TestHost.Excel(rows);
            ADXAddinModule module = TestHost.Load(app);
            try
            {
                xlFinderTaskPane pane = null;
                TestHost.Ui(() =>
                {
                    // The pane is shown first and then read back from the task pane item;
                    // InitControls runs before Options so that the option values set there are not
                    // overwritten by the initialisation.
                    XlTaskPanesManager.ShowTaskPane(AddinManager.Getinstance().TaskPaneItem, true);
                    pane = (xlFinderTaskPane)AddinManager.Getinstance().TaskPaneItem.TaskPaneInstance;
                    pane.InitControls();
                    if (defaults)
                        Options(pane, 1, 1, false, false, Consts.Space);
                });
                body(pane, app);
            }
            finally { TestHost.Unload(module); }
        }

        /// <summary>
        /// Sets all five search options straight on the pane's controls; the delimiter list
        /// replaces the combo box's current symbols.
        /// </summary>
        private static void Options(xlFinderTaskPane pane, int maxDiff, int minLength, bool matchCase, bool split, params string[] delimiters)
        {
            pane.spinnerMaxNumberDiff.Value = maxDiff;
            pane.spinnerMinLength.Value = minLength;
            pane.checkBoxMatchCase.Checked = matchCase;
            pane.checkBoxSplitCell.Checked = split;
            pane.comboBoxDelimiters.Symbols = delimiters.ToList();
        }

        /// <summary>
        /// The returned list holds the texts of the dialogs the action showed, so an empty list
        /// means no message was raised. A null node leaves the action to the tree's selection or
        /// checked nodes, as the tests below rely on.
        /// </summary>
        private static List<string> Do(xlFinderTaskPane pane, BarItemKind kind, TableNode node = null, DialogResult answer = DialogResult.Yes)
        {
            return TestHost.Dialogs(answer, () => pane.DoAction(node, kind));
        }

        /// <summary>
        /// Passing Type.Missing as cell2 selects the single cell cell1. A search that finds groups
        /// shows no dialog and returns an empty list.
        /// </summary>
        private static List<string> Search(xlFinderTaskPane pane, ApplicationClass app, string cell1, object cell2)
        {
            TestHost.Ui(() => app.get_Range(cell1, cell2).Select());
            return Do(pane, BarItemKind.mkFindTypos);
        }

        private static string Cell(ApplicationClass app, string address)
        {
            string value = null;
            // The as cast gives null both for an empty cell and for a cell that is not text.
            TestHost.Ui(() => value = app.get_Range(address, Type.Missing).Value as string);
            return value;
        }

        /// <summary>
        /// Each child node's Tag holds a TreeListStore whose Value is the SearchItem carrying the
        /// address, word number, Changed and IsApply flags, and the new value.
        /// </summary>
        private static SearchItem Item(TableNode child) => ((TreeListStore)child.Tag).Value;

        /// <summary>
        /// Reads columns 0, 1 and 3 (value, correct value, address) and skips column 2. For the
        /// Smith group row this gives Smith, Smith and an empty address.
        /// </summary>
        private static string[] Row(TableNode node) => new[] { 0, 1, 3 }.Select(i => node.GetValue(i) as string).ToArray();

        private static bool Enabled(xlFinderTaskPane pane, string button)
        {
            // The name must match a private Button field exactly; otherwise GetField returns null
            // and the test fails with a NullReferenceException.
            return ((Button)typeof(xlFinderTaskPane).GetField(button, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(pane)).Enabled;
        }

        [Fact]
        public void SearchGroupsSimilarValuesOfTheSelectionOrOfTheUsedRange()
        {
            WithPane(Names, (pane, app) =>
            {
                // A1:A3 gives one group whose children are ordered by address; the group row
                // itself carries no address.
                Assert.Empty(Search(pane, app, "A1", "A3"));
                TestHost.Ui(() =>
                {
                    TableNode group = Assert.Single(pane.treeList.Nodes);
                    Assert.Equal(new[] { "Smith", "Smith", "" }, Row(group));
                    Assert.Equal(new[] { "Smith|Smith|$A$1", "Smith|Smith|$A$2", "Smyth|Smyth|$A$3" }, group.Nodes.Select(n => string.Join("|", Row(n))));
                    Assert.Equal("Sheet1", Item(group.Nodes[2]).WorksheetName);
                    // Focusing a child row selects its cell.
                    pane.treeList.FocusedNode = group.Nodes[2];
                    Assert.Equal("$A$3", ((Range)app.Selection).get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing));
                });
                // One cell selected: the used range is searched.
                Assert.Empty(Search(pane, app, "B2", Type.Missing));
                TestHost.Ui(() => Assert.Equal(new[] { "Smith", "London" }, pane.treeList.Nodes.Select(n => (string)n.GetValue(FuzzyFinderTreeList.ciCurrentValue))));
            });
        }

        [Fact]
        public void SearchExplainsWhyNothingIsShown()
        {
            WithPane(new[] { new object[] { "Smith", 1.0 }, new object[] { "Jones", 2.0 } }, (pane, app) =>
            {
                // While the sheet is in filter mode the search refuses and shows msgFilterExists
                // instead of searching.
                TestHost.Ui(() => ((Worksheet)app.ActiveSheet).FilterMode = true);
                Assert.Contains(messages.msgFilterExists, Assert.Single(Search(pane, app, "A1", "A2")));
                TestHost.Ui(() => ((Worksheet)app.ActiveSheet).FilterMode = false);
                // B1:B2 holds only numbers, so there is nothing to compare and msgNoString is
                // shown.
                Assert.Contains(messages.msgNoString, Assert.Single(Search(pane, app, "B1", "B2")));
                // Smith and Jones differ by more than 1, so no group forms, msgNoDuplicates is
                // shown and the tree stays empty.
                Assert.Contains(messages.msgNoDuplicates, Assert.Single(Search(pane, app, "A1", "A2")));
                TestHost.Ui(() => Assert.Empty(pane.treeList.Nodes));
            });
        }

        [Fact]
        public void CancelStopsTheSearchAndTheNextSearchRunsInFull()
        {
            // Repeating Names 100 times gives 300 rows, so the search lasts long enough for the
            // timer to cancel it.
            WithPane(Enumerable.Repeat(Names, 100).SelectMany(r => r).ToArray(), (pane, app) =>
            {
                TestHost.Ui(() => app.get_Range("A1", "B300").Select());
                // The assertion requires that a cancelled search shows no message at all.
                Assert.Empty(TestHost.Dialogs(DialogResult.OK, () =>
                {
                    using (Timer cancel = new Timer { Interval = 1 })
                    {
                        // Ticks fire on the UI thread while the progress form runs;
                        // SingleOrDefault with ?. makes ticks that come before the form opens do
                        // nothing, and once it is open the form's only button is clicked.
                        cancel.Tick += (s, e) => System.Windows.Forms.Application.OpenForms.OfType<ProgressForm>().SingleOrDefault()?.Controls.OfType<Button>().Single().PerformClick();
                        cancel.Start();
                        pane.DoAction(null, BarItemKind.mkFindTypos);
                    }
                }));
                // A cancelled search leaves the tree empty.
                TestHost.Ui(() => Assert.Empty(pane.treeList.Nodes));
                // A search after the cancel finds both groups, so the cancellation does not carry
                // over to the next run.
                Assert.Empty(Search(pane, app, "A1", "B3"));
                TestHost.Ui(() => Assert.Equal(2, pane.treeList.Nodes.Count));
                // A cancelled run reports Cancel to DialogExecute's caller.
                TestHost.Ui(() => Assert.Equal(DialogResult.Cancel, ProgressForm.DialogExecute(e =>
                    System.Windows.Forms.Application.OpenForms.OfType<ProgressForm>().Single().Controls.OfType<Button>().Single().PerformClick(), true)));
            });
        }

        [Fact]
        public void CaseAndMinimumLengthDecideWhatIsCompared()
        {
            WithPane(new[] { new object[] { "Apple", "ab" }, new object[] { "apple", "ac" } }, (pane, app) =>
            {
                // Without Match case the two are one value, so no group has two different values.
                Assert.Contains(messages.msgNoDuplicates, Assert.Single(Search(pane, app, "A1", "A2")));
                // With Match case on, Apple and apple differ by one character and form a group
                // with two children.
                TestHost.Ui(() => pane.checkBoxMatchCase.Checked = true);
                Assert.Empty(Search(pane, app, "A1", "A2"));
                TestHost.Ui(() => Assert.Equal(2, pane.treeList.Nodes[0].Nodes.Count));
                // The minimum length is inclusive: 3 drops "ab" and "ac", which have two
                // characters each, so msgNoString is shown; 2 keeps them and they group.
                TestHost.Ui(() => pane.spinnerMinLength.Value = 3);
                Assert.Contains(messages.msgNoString, Assert.Single(Search(pane, app, "B1", "B2")));
                TestHost.Ui(() => pane.spinnerMinLength.Value = 2);
                Assert.Empty(Search(pane, app, "B1", "B2"));
            });
        }

        [Fact]
        public void SplitCellsCompareWordsAndCorrectOnlyTheWordInItsCell()
        {
            WithPane(new[] { new object[] { "red apple" }, new object[] { "red apple" }, new object[] { "apple aple" }, new object[] { "green,aple" } }, (pane, app) =>
            {
                // With split on, each cell is cut at spaces and commas. "red" reaches the minimum
                // length of 3 but appears only as one value, so it forms no group.
                TestHost.Ui(() => Options(pane, 1, 3, false, true, Consts.Space, Consts.Comma));
                Assert.Empty(Search(pane, app, "A1", "A4"));
                TestHost.Ui(() =>
                {
                    TableNode group = Assert.Single(pane.treeList.Nodes);
                    Assert.Equal("apple", group.GetValue(FuzzyFinderTreeList.ciRightValue));
                    // WordNumber is the word's zero-based index in its cell: A3 "apple aple"
                    // yields apple at 0 and aple at 1, and A4 "green,aple" yields aple at 1.
                    Assert.Equal(new[] { "aple|$A$3|1", "aple|$A$4|1", "apple|$A$1|1", "apple|$A$2|1", "apple|$A$3|0" },
                        group.Nodes.Select(n => Item(n).Value + "|" + Item(n).Address + "|" + Item(n).WordNumber));
                    pane.DoAction(group, BarItemKind.mkSetAsRightValue);
                });
                // Only the word at its index is replaced, so A3 becomes "apple apple" and A4 keeps
                // its comma as "green,apple". Undo then restores both cells in full.
                Do(pane, BarItemKind.mkApplyChangesAll);
                Assert.Equal("apple apple", Cell(app, "A3"));
                Assert.Equal("green,apple", Cell(app, "A4"));
                Do(pane, BarItemKind.mkUndoChanges);
                Assert.Equal("apple aple", Cell(app, "A3"));
                Assert.Equal("green,aple", Cell(app, "A4"));
            });
        }

        [Fact]
        public void SetTheRightValueFromAGroupOrAChildAndSetTheOriginalBack()
        {
            WithPane(Names, (pane, app) =>
            {
                Search(pane, app, "A1", "A3");
                TestHost.Ui(() =>
                {
                    TableNode group = pane.treeList.Nodes[0];
                    // A child's value becomes the group's Correct Value and goes to every child.
                    pane.DoAction(group.Nodes[2], BarItemKind.mkSetAsRightValue);
                    Assert.Equal("Smyth", group.GetValue(FuzzyFinderTreeList.ciRightValue));
                    Assert.All(group.Nodes, n => Assert.Equal("Smyth", n.GetValue(FuzzyFinderTreeList.ciRightValue)));
                    // Changed is true only where the child's own value differs from the new
                    // correct value; the Smyth child already equals Smyth.
                    Assert.Equal(new[] { true, true, false }, group.Nodes.Select(n => Item(n).Changed));
                    // An edit of the group's Correct Value goes to every child, as the tree's edit commits it.
                    group.SetValue(FuzzyFinderTreeList.ciRightValue, "Smeth");
                    pane.DoAction(group, BarItemKind.mkSetAsRightValue);
                    Assert.All(group.Nodes, n => Assert.Equal("Smeth", n.GetValue(FuzzyFinderTreeList.ciRightValue)));
                    Assert.True(Enabled(pane, "buttonApply"));
                    // SetOriginalValue acts on the selected group: every child gets its own value
                    // back, Changed is cleared, and Apply is disabled because nothing is left to
                    // write.
                    pane.treeList.Selection.Add(group);
                    pane.DoAction(null, BarItemKind.mkSetOriginalValue);
                    Assert.Equal(new[] { "Smith", "Smith", "Smyth" }, group.Nodes.Select(n => (string)n.GetValue(FuzzyFinderTreeList.ciRightValue)));
                    Assert.All(group.Nodes, n => Assert.False(Item(n).Changed));
                    Assert.False(Enabled(pane, "buttonApply"));
                });
            });
        }

        [Fact]
        public void ApplyWritesTheCheckedOrSelectedGroupsAndUndoPutsTheOriginalsBack()
        {
            WithPane(Names, (pane, app) =>
            {
                Search(pane, app, "A1", "B3");
                TestHost.Ui(() =>
                {
                    // Each group takes its own value as the correct value, so the Smith group
                    // writes Smith and the London group writes London.
                    foreach (TableNode group in pane.treeList.Nodes)
                        pane.DoAction(group, BarItemKind.mkSetAsRightValue);
                });
                // Nothing is checked or selected yet, so ApplyChanges asks the user to pick values
                // and writes nothing.
                Assert.Contains(messages.msgSelectValues, Assert.Single(Do(pane, BarItemKind.mkApplyChanges)));
                TestHost.Ui(() =>
                {
                    TableNode smith = pane.treeList.Nodes[0];
                    smith.Checked = true;
                    // The pane itself propagates checks: checking the group checks all its
                    // children, and unchecking one child unchecks the group.
                    pane.DoCheckedNode(smith, true);
                    Assert.All(smith.Nodes, n => Assert.True(n.Checked));
                    smith.Nodes[0].Checked = false;
                    pane.DoCheckedNode(smith.Nodes[0], false);
                    Assert.False(smith.Checked);
                    Assert.False(Enabled(pane, "buttonUndo"));
                    // The Smyth child at A3 is still checked, so it is written. It becomes applied
                    // with NewValue Smith and is no longer Changed, and Undo becomes enabled.
                    pane.DoAction(null, BarItemKind.mkApplyChanges);
                    Assert.True(Item(smith.Nodes[2]).IsApply);
                    Assert.False(Item(smith.Nodes[2]).Changed);
                    Assert.Equal("Smith", Item(smith.Nodes[2]).NewValue);
                    Assert.True(Enabled(pane, "buttonUndo"));
                });
                Assert.Equal("Smith", Cell(app, "A3"));
                // The London group is neither checked nor selected, so B2 keeps Londn.
                Assert.Equal("Londn", Cell(app, "B2"));
                TestHost.Ui(() =>
                {
                    pane.treeList.Nodes[0].Checked = false;
                    pane.DoCheckedNode(pane.treeList.Nodes[0], false);
                    // With no checks left, apply falls back to the selection, so the selected
                    // London group is written and B2 becomes London.
                    pane.treeList.Selection.Add(pane.treeList.Nodes[1]);
                });
                Assert.Empty(Do(pane, BarItemKind.mkApplyChanges));
                Assert.Equal("London", Cell(app, "B2"));
                // A No answer to the undo confirmation leaves every written cell as it is.
                Assert.Contains(messages.txtUndoConfirmation, Assert.Single(Do(pane, BarItemKind.mkUndoChanges, null, DialogResult.No)));
                Assert.Equal("London", Cell(app, "B2"));
                // Undo restores every applied cell (A3 Smyth, B2 Londn) and clears IsApply. A3's
                // child is Changed again because its correct value still differs from its value.
                Do(pane, BarItemKind.mkUndoChanges);
                Assert.Equal("Smyth", Cell(app, "A3"));
                Assert.Equal("Londn", Cell(app, "B2"));
                TestHost.Ui(() =>
                {
                    Assert.All(pane.treeList.Nodes.SelectMany(g => g.Nodes), n => Assert.False(Item(n).IsApply));
                    Assert.True(Item(pane.treeList.Nodes[0].Nodes[2]).Changed);
                    Assert.False(Enabled(pane, "buttonUndo"));
                });
                // ApplyChangesAll writes every group regardless of checks or selection.
                Do(pane, BarItemKind.mkApplyChangesAll);
                Assert.Equal("Smith", Cell(app, "A3"));
                Assert.Equal("London", Cell(app, "B2"));
            });
        }

        [Fact]
        public void AValueThatCannotBeWrittenIsReportedAndStaysUnapplied()
        {
            WithPane(Names, (pane, app) =>
            {
                Search(pane, app, "A1", "A3");
                TestHost.Ui(() =>
                {
                    pane.DoAction(pane.treeList.Nodes[0], BarItemKind.mkSetAsRightValue);
                    // A3 is emptied after the search, so its cell no longer holds the value the
                    // search found.
                    app.get_Range("A3", Type.Missing).Value = null;
                });
                // The failed write is reported once, the cell stays empty and the child is not
                // marked as applied.
                Assert.Contains(messages.msgSomeValuesNotCorrected, Assert.Single(Do(pane, BarItemKind.mkApplyChangesAll)));
                Assert.Null(Cell(app, "A3"));
                TestHost.Ui(() => Assert.False(Item(pane.treeList.Nodes[0].Nodes[2]).IsApply));
            });
        }

        [Fact]
        public void DeleteRemovesTheSelectedRowsAfterAsking()
        {
            WithPane(Names, (pane, app) =>
            {
                Search(pane, app, "A1", "B3");
                TableNode smith = null, london = null;
                TestHost.Ui(() =>
                {
                    smith = pane.treeList.Nodes[0];
                    london = pane.treeList.Nodes[1];
                    pane.treeList.Selection.Add(smith.Nodes[0]);
                });
                // Answering No to msgDeleteItem keeps all three children.
                Assert.Contains(messages.msgDeleteItem, Assert.Single(Do(pane, BarItemKind.mkDeleteItem, null, DialogResult.No)));
                TestHost.Ui(() => Assert.Equal(3, smith.Nodes.Count));
                Do(pane, BarItemKind.mkDeleteItem);
                TestHost.Ui(() =>
                {
                    Assert.Equal(2, smith.Nodes.Count);
                    pane.treeList.Selection.Clear();
                    // Selects all three London children, which is several rows, so the plural
                    // msgDeleteItems is asked.
                    foreach (TableNode child in london.Nodes.ToList())
                        pane.treeList.Selection.Add(child);
                });
                // The last children of a group take the group with them.
                Assert.Contains(messages.msgDeleteItems, Assert.Single(Do(pane, BarItemKind.mkDeleteItem)));
                TestHost.Ui(() => Assert.Equal(new[] { smith }, pane.treeList.Nodes));
            });
        }

        [Fact]
        public void ExportListsEveryRowOnANewWorksheetAndInACsvFile()
        {
            WithPane(Names, (pane, app) =>
            {
                Search(pane, app, "A1", "A3");
                TestHost.Ui(() => pane.DoAction(pane.treeList.Nodes[0], BarItemKind.mkSetAsRightValue));
                // The header comes first, then the group row with an empty address, then each
                // child with its own value, the group's correct value and its address.
                string[] expected = { "Value|Correct Value|Address", "Smith|Smith|", "Smith|Smith|$A$1", "Smith|Smith|$A$2", "Smyth|Smith|$A$3" };
                Do(pane, BarItemKind.mkExportToWorkSheet);
                TestHost.Ui(() =>
                {
                    Worksheet sheet = (Worksheet)app.ActiveSheet;
                    // The export adds a new sheet after Sheet1 and activates it. UsedRange.Value
                    // is a 1-based array, so rows 1 to 5 are read.
                    Assert.Equal("Sheet2", sheet.Name);
                    object[,] values = (object[,])sheet.UsedRange.Value;
                    Assert.Equal(expected, Enumerable.Range(1, 5).Select(r => values[r, 1] + "|" + values[r, 2] + "|" + values[r, 3]));
                });
                string file = Path.GetTempFileName();
                TestHost.Ui(() => pane.ExportToFile(file));
                // The file holds the same five rows, with commas in place of the pipes used here.
                Assert.Equal(expected.Select(l => l.Replace('|', ',')), File.ReadAllLines(file));
                File.Delete(file);
            });
        }

        [Fact]
        public void MenuCommandsCollapseExpandSelectStartOverAndClose()
        {
            WithPane(Names, (pane, app) =>
            {
                Search(pane, app, "A1", "B3");
                TestHost.Ui(() =>
                {
                    ContextMenuStrip menu = pane.treeList.ContextMenuStrip;
                    // Flattens the top-level menu items and their drop-down items, one level deep.
                    ToolStripMenuItem[] items = menu.Items.Cast<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(i.DropDownItems.Cast<ToolStripMenuItem>())).ToArray();
                    // Compares the sorted kinds so that each action in ItemActions has one menu
                    // item and no menu item lacks an action.
                    Assert.Equal(pane.ItemActions.Cast<BarItemAction>().Select(a => a.Kind).OrderBy(k => k), items.Select(i => (BarItemKind)i.Tag).OrderBy(k => k));
                    ToolStripMenuItem setRight = items.Single(i => (BarItemKind)i.Tag == BarItemKind.mkSetAsRightValue);
                    Assert.Equal(ui.btnSetAsRightValue, setRight.Text);
                    Assert.Equal("Ctrl+Q", setRight.ShortcutKeyDisplayString);
                    items.Single(i => (BarItemKind)i.Tag == BarItemKind.mkExpandNode).PerformClick();
                    Assert.All(pane.treeList.Nodes, n => Assert.True(n.Expanded));
                    // Collapse acts on the group of the selected child, so only the London group
                    // closes.
                    pane.treeList.Selection.Add(pane.treeList.Nodes[1].Nodes[0]);
                    pane.DoAction(null, BarItemKind.mkCollapseNode);
                    Assert.Equal(new[] { true, false }, pane.treeList.Nodes.Select(n => n.Expanded));
                    pane.DoAction(null, BarItemKind.mkSelectAll);
                    // Smith's group and its 3 children plus the collapsed London group give 5
                    // selected rows; London's hidden children are not selected.
                    Assert.Equal(5, pane.treeList.Selection.Count);
                    // NewSearch clears and hides the tree and disables Export.
                    pane.DoAction(null, BarItemKind.mkNewSearch);
                    Assert.Empty(pane.treeList.Nodes);
                    Assert.False(pane.treeList.Visible);
                    Assert.False(Enabled(pane, "buttonExport"));
                });
                // The unregistered action shows a single dialog, answered with OK.
                Assert.Contains("buy now", Assert.Single(Do(pane, BarItemKind.mkNotRegister, null, DialogResult.OK)));
                TestHost.Ui(() =>
                {
                    // Close hides the pane and clears the pressed flag in the add-in's settings.
                    pane.DoAction(null, BarItemKind.mkCloseFinder);
                    Assert.False(pane.Visible);
                    Assert.False(AddinManager.Getinstance().Settings.btnFinderPressed);
                });
            });
        }

        [Fact]
        public void OptionsAndColumnWidthsSurviveARestart()
        {
            // The first run sets the options and a column width; the second run keeps the defaults
            // off so that it reads back what was saved across the module's unload and reload.
            WithPane(Names, (pane, app) => TestHost.Ui(() =>
            {
                Options(pane, 3, 4, true, true, Consts.Comma, Consts.Linebreak, "-");
                pane.treeList.Columns[FuzzyFinderTreeList.ciCurrentValue].Width = 123;
            }));
            WithPane(Names, (pane, app) => TestHost.Ui(() =>
            {
                Assert.Equal(new[] { 3, 4 }, new[] { pane.spinnerMaxNumberDiff.Value, pane.spinnerMinLength.Value }.Select(v => (int)v));
                Assert.True(pane.checkBoxMatchCase.Checked && pane.checkBoxSplitCell.Checked);
                // The saved delimiters come back with the line break first, not in the order given
                // to Options, and Space is no longer checked because the set list replaced it.
                Assert.Equal("\n,-", pane.FuzzyParams.Delimiters);
                Assert.Equal(new[] { Consts.Linebreak, Consts.Comma, "-" }, pane.GetListDelimiters());
                Assert.True(pane.GetDelimiterCheckedState(Consts.Linebreak));
                Assert.False(pane.GetDelimiterCheckedState(Consts.Space));
                Assert.Equal(123, pane.treeList.Columns[FuzzyFinderTreeList.ciCurrentValue].Width);
            }), false);
        }
    }
}
