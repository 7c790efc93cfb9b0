/*
 * Holds the column settings for Table and keeps each column's ColumnIndex equal to its position in
 * the collection. Table reads cell values by ColumnIndex, so inserting or removing a column
 * renumbers every column and repaints the owning table.
 */
namespace AddinExpress.AddIns.AdxControls
{
    using System.Collections.ObjectModel;
    using System.Drawing;

    public enum TableColumnType
    {
        mkText,
        mkTextEdit,
        mkImage
    }

    /// <summary>
    /// A click on the text of an editable cell opens its editor (the only behaviour).
    /// </summary>
    public enum TableEditorBehavior
    {
        mkClickOnCellCharacter
    }

    public class TableColumn
    {
        private int width = 100;

        public string Caption { get; set; } = string.Empty;

        public string FieldName { get; set; } = string.Empty;

        public bool Visible { get; set; } = true;

        public bool AllowSort { get; set; }

        /// <summary>
        /// A fixed column cannot be resized by the user.
        /// </summary>
        public bool Fixed { get; set; }

        public TableColumnType ColumnType { get; set; }

        public Image Image { get; set; }

        /// <summary>
        /// Stays -1 until the column is added to a collection, where Renumber sets it to the
        /// position.
        /// </summary>
        public int ColumnIndex { get; internal set; } = -1;

        public int Width
        {
            get => this.width;
            // Clamped to at least 10 pixels, so a header drag cannot shrink a column below that.
            set => this.width = value < 10 ? 10 : value;
        }
    }

    public class TableColumnCollection : Collection<TableColumn>
    {
        private readonly Table table;

        internal TableColumnCollection(Table table)
        {
            this.table = table;
        }

        /// <summary>
        /// Add and Insert both go through InsertItem, so every addition renumbers all columns.
        /// </summary>
        protected override void InsertItem(int index, TableColumn item)
        {
            base.InsertItem(index, item);
            this.Renumber();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            this.Renumber();
        }

        private void Renumber()
        {
            for (int i = 0; i < this.Count; i++)
            {
                this[i].ColumnIndex = i;
            }
            this.table.Invalidate();
        }
    }
}
