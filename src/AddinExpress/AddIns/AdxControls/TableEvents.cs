/*
 * Event plumbing for Table: one delegate per event and an argument class for each, where every
 * node event carries the node and every cell event adds the column as well. The constructors are
 * internal, so only code in this assembly raises these events. Handlers read the arguments and may
 * set the two writable members, DrawImage and Cancel.
 */
namespace AddinExpress.AddIns.AdxControls
{
    using AddinExpress.AddIns.Styles;
    using System;

    public delegate void TableDrawNodeEventHandler(object sender, TableDrawNodeEventArgs e);
    public delegate void TableNodeClickEventHandler(object sender, TableNodeClickEventArgs e);
    public delegate void TableValueChangedEventHandler(object sender, TableValueChangedEventArgs e);
    public delegate void TableEditorEventHandler(object sender, TableEditorEventArgs e);
    public delegate void TableFocusedNodeChangedEventHandler(object sender, TableFocusedNodeChangedEventArgs e);
    public delegate void TableCheckedChangedEventHandler(object sender, TableCheckedChangedEventArgs e);
    public delegate void TableSelectionChangedEventHandler(object sender, TableSelectionChangedEventArgs e);

    /// <summary>
    /// Base of every node event; Node is fixed at construction and never changes.
    /// </summary>
    public class TableNodeEventArgs : EventArgs
    {
        internal TableNodeEventArgs(TableNode node)
        {
            this.Node = node;
        }

        public TableNode Node { get; }
    }

    /// <summary>
    /// Adds the column of the cell involved; the node gives the row.
    /// </summary>
    public class TableCellEventArgs : TableNodeEventArgs
    {
        internal TableCellEventArgs(TableNode node, TableColumn column) : base(node)
        {
            this.Column = column;
        }

        public TableColumn Column { get; }
    }

    /// <summary>
    /// Raised before each cell is drawn. DrawImage starts true; an mkImage cell draws its image only
    /// while it stays true.
    /// </summary>
    public class TableDrawNodeEventArgs : TableCellEventArgs
    {
        internal TableDrawNodeEventArgs(TableNode node, TableColumn column, TableCellStyle style, ControlState state)
            : base(node, column)
        {
            // Style is the object the caller hands in, so ChangeForeColor on it changes that
            // object, not a copy.
            this.Style = style;
            this.State = state;
            this.DrawImage = true;
        }

        public TableCellStyle Style { get; }

        /// <summary>
        /// One of Normal, Hot or Pressed.
        /// </summary>
        public ControlState State { get; }

        public bool DrawImage { get; set; }
    }

    public class TableNodeClickEventArgs : TableCellEventArgs
    {
        internal TableNodeClickEventArgs(TableNode node, TableColumn column) : base(node, column)
        {
        }
    }

    public class TableValueChangedEventArgs : TableCellEventArgs
    {
        internal TableValueChangedEventArgs(TableNode node, TableColumn column) : base(node, column)
        {
        }
    }

    public class TableEditorEventArgs : TableCellEventArgs
    {
        internal TableEditorEventArgs(TableNode node, TableColumn column) : base(node, column)
        {
        }

        /// <summary>
        /// False unless a handler sets it.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class TableFocusedNodeChangedEventArgs : TableNodeEventArgs
    {
        internal TableFocusedNodeChangedEventArgs(TableNode node) : base(node)
        {
        }
    }

    public class TableCheckedChangedEventArgs : TableNodeEventArgs
    {
        internal TableCheckedChangedEventArgs(TableNode node) : base(node)
        {
        }
    }

    /// <summary>
    /// Has no members, so a handler learns only that the selection changed, not how.
    /// </summary>
    public class TableSelectionChangedEventArgs : EventArgs
    {
    }
}
