// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): an in-memory Excel; not the real product.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Parse accepts only A1 addresses, without the defined names or sheet prefixes that Excel's
    /// Range would also take. ConvertFormula rewrites only A1-style references.
    /// </summary>
    internal class Rng : Range
    {
        private static readonly Regex A1 = new Regex(@"(?<![\w$.])(\$?)([A-Za-z]{1,3})(\$?)(\d+)(?![\w(])");
        private static readonly Regex Address = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d+)(?::\$?([A-Za-z]{1,3})\$?(\d+))?$");

        private readonly Sheet sheet;
        private readonly int r1, c1, r2, c2;
        private readonly int kind; // 0 cells, 1 rows, 2 columns

        internal Rng(Sheet sheet, int r1, int c1, int r2, int c2, int kind)
        {
            this.sheet = sheet;
            this.r1 = r1;
            this.c1 = c1;
            this.r2 = r2;
            this.c2 = c2;
            this.kind = kind;
        }

        private int Height => r2 - r1 + 1;
        private int Width => c2 - c1 + 1;
        private ApplicationClass App => sheet.book.app;

        public int Row => r1;
        public int Column => c1;
        public int Count => kind == 1 ? Height : kind == 2 ? Width : Height * Width;
        public Range Rows => Kind(1);
        public Range Columns => Kind(2);

        public object Value
        {
            get
            {
                if (Height * Width == 1)
                    return sheet.Get(r1, c1);
                object[,] values = (object[,])Array.CreateInstance(typeof(object), new[] { Height, Width }, new[] { 1, 1 });
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                        values[r - r1 + 1, c - c1 + 1] = sheet.Get(r, c);
                return values;
            }
            set
            {
                Array values = value as Array;
                // Cells beyond a smaller array keep their old values, where Excel would write
                // #N/A. A one-dimensional array writes nothing, where Excel would spread it along
                // each row.
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                        if (values == null)
                            sheet.Set(r, c, value);
                        else if (values.Rank == 2 && r - r1 < values.GetLength(0) && c - c1 < values.GetLength(1))
                            sheet.Set(r, c, values.GetValue(values.GetLowerBound(0) + r - r1, values.GetLowerBound(1) + c - c1));
                App.OnChanged();
            }
        }

        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = r1 + Convert.ToInt32(RowIndex) - 1, column = c1 + Convert.ToInt32(ColumnIndex) - 1;
                return ComValue.Wrap<Range>(sheet.Range(row, column, row, column));
            }
        }

        /// <summary>
        /// External is never read, so the result has no workbook or sheet prefix even where Excel
        /// would add one.
        /// </summary>
        public string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo)
        {
            bool ra = !ApplicationClass.Given(RowAbsolute) || Convert.ToBoolean(RowAbsolute);
            bool ca = !ApplicationClass.Given(ColumnAbsolute) || Convert.ToBoolean(ColumnAbsolute);
            bool r1c1 = ReferenceStyle == XlReferenceStyle.xlR1C1;
            Range b = RelativeTo as Range;
            int br = b?.Row ?? 1, bc = b?.Column ?? 1;
            string address = Ref(r1, c1, ra, ca, r1c1, br, bc);
            if (Height * Width > 1)
                address += ":" + Ref(r2, c2, ra, ca, r1c1, br, bc);
            return address;
        }

        /// <summary>
        /// Excel's AddressLocal uses the user's language for R1C1 letters; here it is get_Address
        /// unchanged.
        /// </summary>
        public string get_AddressLocal(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo)
            => get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);

        public object Select()
        {
            if (App.active?.active != sheet)
                throw ApplicationClass.Error();
            sheet.selection = sheet.Range(r1, c1, r2, c2);
            App.OnChanged();
            return true;
        }

        private Range Kind(int kind) => ComValue.Wrap<Range>(sheet.Range(r1, c1, r2, c2, kind));

        /// <summary>The range an A1 address ("B2", "$A$1:$C$4") names; with Cell2, the range spanning both.</summary>
        internal static Rng Parse(Sheet sheet, object cell1, object cell2)
        {
            Match m = Address.Match(cell1 as string ?? "");
            if (!m.Success)
                throw ApplicationClass.Error();
            int last = m.Groups[3].Success ? 3 : 1;
            Rng range = sheet.Range(Number(m.Groups[2].Value), Letters(m.Groups[1].Value), Number(m.Groups[last + 1].Value), Letters(m.Groups[last].Value));
            if (!ApplicationClass.Given(cell2))
                return range;
            Rng other = Parse(sheet, cell2, null);
            return sheet.Range(Math.Min(range.r1, other.r1), Math.Min(range.c1, other.c1), Math.Max(range.r2, other.r2), Math.Max(range.c2, other.c2));
        }

        /// <summary>Rewrites each A1 cell reference of a formula in the given reference style; type 0 keeps each
        /// reference absolute or relative, otherwise it is an XlReferenceType code (1 absolute ... 4 relative).</summary>
        internal static string ConvertFormula(string formula, bool toR1C1, int type, int br, int bc)
        {
            return A1.Replace(formula, m =>
            {
                bool ca = m.Groups[1].Length > 0, ra = m.Groups[3].Length > 0;
                if (type != 0)
                {
                    ra = type == 1 || type == 2;
                    ca = type == 1 || type == 3;
                }
                return Ref(Number(m.Groups[4].Value), Letters(m.Groups[2].Value), ra, ca, toR1C1, br, bc);
            });
        }

        private static string Ref(int row, int column, bool ra, bool ca, bool r1c1, int br, int bc)
        {
            if (r1c1)
                return "R" + (ra ? row.ToString() : Offset(row - br)) + "C" + (ca ? column.ToString() : Offset(column - bc));
            string letters = "";
            for (int c = column; c > 0; c = (c - 1) / 26)
                letters = (char)('A' + (c - 1) % 26) + letters;
            return (ca ? "$" : "") + letters + (ra ? "$" : "") + row;
        }

        private static string Offset(int delta) => delta == 0 ? "" : "[" + delta + "]";
        private static int Number(string text) => int.Parse(text, CultureInfo.InvariantCulture);
        private static int Letters(string letters) => letters.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
    }
}
