namespace AddinExpress.AddIns.Styles
{
    using System.Drawing;

    public enum ControlState
    {
        Normal,
        Hot,
        Pressed
    }

    /// <summary>
    /// How one cell of a Table is drawn; BeforeDrawNode handlers change it.
    /// </summary>
    public class TableCellStyle
    {
        internal TableCellStyle(Color foreColor)
        {
            this.ForeColor = foreColor;
        }

        public Color ForeColor { get; private set; }

        public void ChangeForeColor(Color color)
        {
            this.ForeColor = color;
        }
    }
}
