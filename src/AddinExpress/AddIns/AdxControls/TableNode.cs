/*
 * Rows of a Table form a tree: a TableNode keeps its cell values by column and a collection of
 * child rows, and its Owner names the collection that holds it, from which ParentNode, Table and
 * Level follow. Inserting into a TableNodeCollection detaches the node from its previous
 * collection first. Inserts call the table's RowsChanged, while removals and clears call its
 * NodesRemoved. TableSelection keeps each node's Selected flag in step with membership and calls
 * OnSelectionChanged after a change, once for a whole Set.
 */
namespace AddinExpress.AddIns.AdxControls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A row of a Table: cell values by column index, a check box and child rows. Changes made from
    /// code redraw the table but raise no events.
    /// </summary>
    public class TableNode
    {
        private readonly List<object> values;
        private bool isChecked;
        private bool expanded;
        /// <summary>
        /// Set by a TableNodeCollection when the node is inserted and cleared on removal; null for
        /// a free node, which then has no ParentNode or Table and is at Level 0.
        /// </summary>
        internal TableNodeCollection Owner;
        /// <summary>
        /// Kept by TableSelection in step with membership; this flag is what stops a node from
        /// being selected twice.
        /// </summary>
        internal bool Selected;

        public TableNode(params object[] values)
        {
            // A null array gives an empty row; the values are copied into a list of their own.
            this.values = new List<object>(values ?? new object[0]);
            this.Nodes = new TableNodeCollection(null, this);
        }

        public TableNodeCollection Nodes { get; }

        public TableNode ParentNode => this.Owner?.ParentNode;

        public Table Table => this.Owner?.Table;

        public int Level => this.ParentNode == null ? 0 : this.ParentNode.Level + 1;

        public object Tag { get; set; }

        public bool Checked
        {
            get => this.isChecked;
            set
            {
                this.isChecked = value;
                this.Table?.Invalidate();
            }
        }

        public bool Expanded
        {
            get => this.expanded;
            set
            {
                this.expanded = value;
                this.Table?.RowsChanged();
            }
        }

        public object GetValue(int columnIndex)
        {
            // Columns past the stored values read as null: a row built with two values returns
            // null for column 5.
            return columnIndex < this.values.Count ? this.values[columnIndex] : null;
        }

        public void SetValue(int columnIndex, object value)
        {
            // Pads with nulls up to the index: setting column 4 on a two-value row adds nulls at
            // 2, 3 and 4, then stores at 4.
            while (this.values.Count <= columnIndex)
            {
                this.values.Add(null);
            }
            this.values[columnIndex] = value;
            this.Table?.Invalidate();
        }
    }

    public class TableNodeCollection : Collection<TableNode>
    {
        private readonly Table table;

        internal TableNodeCollection(Table table, TableNode parentNode)
        {
            this.table = table;
            this.ParentNode = parentNode;
        }

        internal TableNode ParentNode { get; }

        /// <summary>
        /// Only the top collection gets a table directly; a child collection reaches it through its
        /// parent node's Owner chain.
        /// </summary>
        internal Table Table => this.table ?? this.ParentNode?.Table;

        public TableNode Add(params object[] values)
        {
            TableNode node = new TableNode(values);
            base.Add(node);
            return node;
        }

        protected override void InsertItem(int index, TableNode item)
        {
            // Moving a node detaches it from its old collection first, which runs that
            // collection's RemoveItem and its NodesRemoved call.
            item.Owner?.Remove(item);
            item.Owner = this;
            base.InsertItem(index, item);
            this.Table?.RowsChanged();
        }

        protected override void RemoveItem(int index)
        {
            Table table = this.Table;
            this[index].Owner = null;
            base.RemoveItem(index);
            table?.NodesRemoved();
        }

        protected override void ClearItems()
        {
            Table table = this.Table;
            foreach (TableNode node in this)
            {
                node.Owner = null;
            }
            base.ClearItems();
            table?.NodesRemoved();
        }

        internal void Sort(Comparison<TableNode> comparison)
        {
            // Collection<T> built with its default constructor keeps a List<T> as Items, so the
            // cast holds; the sort reorders in place and calls no table method.
            List<TableNode> list = (List<TableNode>)this.Items;
            // List.Sort is not stable: the index breaks ties so that equal rows keep their order.
            Dictionary<TableNode, int> order = new Dictionary<TableNode, int>();
            for (int i = 0; i < list.Count; i++)
            {
                order[list[i]] = i;
            }
            list.Sort((a, b) =>
            {
                int result = comparison(a, b);
                return result != 0 ? result : order[a].CompareTo(order[b]);
            });
        }
    }

    /// <summary>
    /// The selected nodes of a Table; every change raises the table's SelectionChanged.
    /// </summary>
    public class TableSelection : Collection<TableNode>
    {
        private readonly Table table;
        private bool quiet;

        internal TableSelection(Table table)
        {
            this.table = table;
        }

        internal void Set(IEnumerable<TableNode> nodes)
        {
            // quiet holds back the notifications of Clear and of each Add, so replacing the whole
            // selection raises SelectionChanged once.
            this.quiet = true;
            this.Clear();
            foreach (TableNode node in nodes)
            {
                this.Add(node);
            }
            this.quiet = false;
            this.Changed();
        }

        protected override void InsertItem(int index, TableNode item)
        {
            // A node whose Selected flag is already set is skipped with no event, so the
            // collection holds no duplicates.
            if (item.Selected)
            {
                return;
            }
            item.Selected = true;
            base.InsertItem(index, item);
            this.Changed();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Selected = false;
            base.RemoveItem(index);
            this.Changed();
        }

        protected override void ClearItems()
        {
            foreach (TableNode node in this)
            {
                node.Selected = false;
            }
            base.ClearItems();
            this.Changed();
        }

        private void Changed()
        {
            if (!this.quiet)
            {
                this.table.OnSelectionChanged();
            }
        }
    }
}
