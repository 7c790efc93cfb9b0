/*
 * Holds the search results as a tree that backs the result table. Each store wraps one SearchItem
 * with its display text, a parent link and a child list created on first use. It subscribes to the
 * item's change and apply notifications and copies those flags, and a flag turned on spreads up to
 * every ancestor. Setting TreeObject stores the store in the table node's Tag, which is how the
 * table's handlers find the item behind a node. The Count methods walk the subtree recursively.
 */
namespace AddinExpress.FuzzyDuplicateFinder
{
    using AddinExpress.AddIns.AdxControls;
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    internal class TreeListStore
    {
        private bool applied;
        private bool changed;
        private readonly SearchItem value;
        private ArrayList nodes;
        private TableNode treeObject;
        private string text = string.Empty;
        private TreeListStore parent;
        /// <summary>
        /// Scratch total reused by the Count methods; each call resets it before filling it.
        /// </summary>
        private int count;

        internal TreeListStore(SearchItem AValue, string AText, TreeListStore AParent)
        {
            this.parent = AParent;
            this.text = AText;
            this.value = AValue;
            this.changed = false;
            if (this.value != null)
            {
                // The handlers are assigned rather than added, so only the latest store wrapping
                // an item receives its notifications.
                this.value.OnChanged = new EventHandler(this.DoItemChanged);
                this.value.OnApply = new EventHandler(this.DoItemApply);
            }
        }

        /// <summary>
        /// Empties the subtree and unlinks this store from its parent's child list.
        /// </summary>
        internal void Dispose()
        {
            this.Clear();
            if (this.Parent != null)
            {
                this.Parent.Nodes.Remove(this);
            }
        }

        /// <summary>
        /// Counts all descendants but not this store itself. For example, a root with two children
        /// that have three children each gives 2 + 6 = 8.
        /// </summary>
        internal int Count()
        {
            this.count = 0;
            this.InternalCount(ref this.count);
            return this.count;
        }

        internal int CountChanged()
        {
            this.count = 0;
            this.InternalCountChanged(ref this.count);
            return this.count;
        }

        internal int CountApplied()
        {
            this.count = 0;
            this.InternalCountApplied(ref this.count);
            return this.count;
        }

        internal void DoItemChanged(object sender, EventArgs args)
        {
            if ((sender != null) && (sender is SearchItem))
            {
                this.Changed = (sender as SearchItem).Changed;
            }
        }

        internal void DoItemApply(object sender, EventArgs args)
        {
            if ((sender != null) && (sender is SearchItem))
            {
                this.Applied = (sender as SearchItem).IsApply;
            }
        }

        private void InternalCount(ref int count)
        {
            if ((this.nodes != null) && (this.nodes.Count > 0))
            {
                foreach (TreeListStore node in this.nodes)
                {
                    count++;
                    count += node.Count();
                }
            }
        }

        /// <summary>
        /// Counts only below a changed store. Every direct child is counted, but only changed
        /// children are descended into. For example, a changed root with two children, one of them
        /// changed with three children, gives 2 + 3 = 5, whatever the grandchildren's own flags.
        /// </summary>
        private void InternalCountChanged(ref int count)
        {
            if ((this.nodes != null) && this.changed && (this.nodes.Count > 0))
            {
                foreach (TreeListStore node in this.nodes)
                {
                    count++;
                    if (node.changed)
                    {
                        count += node.CountChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rule as InternalCountChanged, using the applied flag.
        /// </summary>
        private void InternalCountApplied(ref int count)
        {
            if ((this.nodes != null) && this.applied && (this.nodes.Count > 0))
            {
                foreach (TreeListStore node in this.nodes)
                {
                    count++;
                    if (node.applied)
                    {
                        count += node.CountApplied();
                    }
                }
            }
        }

        internal TreeListStore Add(SearchItem AValue, string AText)
        {
            TreeListStore store = new TreeListStore(AValue, AText, this);
            this.Nodes.Add(store);
            return store;
        }

        /// <summary>
        /// Each item becomes a child whose text is the item's Value.
        /// </summary>
        internal void Add(SearchItems AValues)
        {
            foreach (SearchItem item in AValues)
            {
                TreeListStore store = new TreeListStore(item, item.Value, this);
                this.Nodes.Add(store);
            }
        }

        /// <summary>
        /// Clears the grandchildren first, then empties and drops the list; the next Nodes access
        /// creates a new empty one.
        /// </summary>
        internal void Clear()
        {
            if (this.nodes != null)
            {
                if (this.nodes.Count > 0)
                {
                    foreach (TreeListStore node in this.nodes)
                    {
                        node.Clear();
                    }
                }
                while (this.nodes.Count > 0)
                {
                    this.nodes.RemoveAt(0);
                }
                this.nodes = null;
            }
        }

        internal TreeListStore Parent => this.parent;

        internal string Text => this.text;

        /// <summary>
        /// Setting true marks every ancestor as changed as well, but setting false touches only
        /// this store, so ancestors stay marked. For example, a leaf set true and then false leaves
        /// its parent and grandparent true.
        /// </summary>
        internal bool Changed
        {
            get => this.changed;
            set
            {
                this.changed = value;
                if (this.changed && (this.parent != null))
                {
                    this.parent.Changed = this.changed;
                }
            }
        }

        /// <summary>
        /// Spreads up to the root the same way as Changed.
        /// </summary>
        internal bool Applied
        {
            get => this.applied;
            set
            {
                this.applied = value;
                if (this.applied && (this.parent != null))
                {
                    this.parent.Applied = this.applied;
                }
            }
        }

        internal SearchItem Value => this.value;

        internal ArrayList Nodes
        {
            get
            {
                if (this.nodes == null)
                {
                    this.nodes = new ArrayList();
                }
                return this.nodes;
            }
        }

        /// <summary>
        /// Setting it writes this store into the table node's Tag; a null value only clears the
        /// link held here.
        /// </summary>
        internal TableNode TreeObject
        {
            get => this.treeObject;
            set
            {
                this.treeObject = value;
                if (this.treeObject != null)
                {
                    this.treeObject.Tag = this;
                }
            }
        }
    }
}
