// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): an in-memory Excel; not the real product.
// The application is a plain object; every Excel object handed out is a COM wrapper (ComValue.Wrap).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class ApplicationClass : Application
    {
        internal readonly List<Book> books = new List<Book>();
        private readonly BookList bookList;
        private readonly Language language = new Language();
        internal Book active;
        internal int bookCount;

        /// <summary>Raised when a cell value, the selection or the active sheet or workbook changes.</summary>
        public event EventHandler Changed;
        public ApplicationClass() { bookList = new BookList(this); }
        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
        internal Sheet Sheet => active?.active ?? throw Error();

        public Workbooks Workbooks => ComValue.Wrap<Workbooks>(bookList);
        public Workbook ActiveWorkbook => ComValue.Wrap<Workbook>(active);
        public object ActiveSheet => active?.ActiveSheet;
        public Sheets Worksheets => active?.Worksheets;
        public object Selection => ComValue.Wrap<object>(active?.active?.selection);
        public Window ActiveWindow => ComValue.Wrap<Window>(active?.window);
        public object ActiveProtectedViewWindow => null;
        public bool UserControl { get; set; } = true;
        /// <summary>
        /// This is a fixed value, whereas Excel reports its installed version.
        /// </summary>
        public string Version => "16.0";
        /// <summary>
        /// Only stored; unlike Excel, turning it off never suspends redrawing.
        /// </summary>
        public bool ScreenUpdating { get; set; } = true;
        public LanguageSettings LanguageSettings => ComValue.Wrap<LanguageSettings>(language);
        public Range get_Range(object Cell1, object Cell2) => Sheet.get_Range(Cell1, Cell2);
        public RangeIndexer Range => new RangeIndexer(this);

        public object ConvertFormula(object Formula, XlReferenceStyle FromReferenceStyle, object ToReferenceStyle, object ToAbsolute, object RelativeTo)
        {
            // Only A1 source formulas convert here, and any other style throws; Excel also accepts
            // R1C1 input.
            if (FromReferenceStyle != XlReferenceStyle.xlA1)
                throw Error();
            bool toR1C1 = Given(ToReferenceStyle) && (XlReferenceStyle)Convert.ToInt32(ToReferenceStyle) == XlReferenceStyle.xlR1C1;
            int type = Given(ToAbsolute) ? Convert.ToInt32(ToAbsolute) : 0;
            Range b = RelativeTo as Range;
            return Rng.ConvertFormula((string)Formula, toR1C1, type, b?.Row ?? 1, b?.Column ?? 1);
        }

        public object ExecuteExcel4Macro(string String)
        {
            // No macro runs in this stub: a SHOW.DETAIL call returns true and anything else
            // throws, unlike Excel, which evaluates the XLM macro.
            if (!String.StartsWith("SHOW.DETAIL(", StringComparison.OrdinalIgnoreCase))
                throw Error();
            return true;
        }

        /// <summary>Opens a CSV file as a workbook with one worksheet named after the file and makes it active.</summary>
        public Workbook OpenCsv(string path)
        {
            Sheet sheet = AddBook(Path.GetFileName(path), Path.GetFileNameWithoutExtension(path)).active;
            string text = File.ReadAllText(path);
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            int row = 1, column = 1;
            for (int i = 0; i <= text.Length; i++)
            {
                char ch = i < text.Length ? text[i] : '\n';
                if (quoted && ch == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    field.Append(text[++i]);
                else if (ch == '"')
                    quoted = !quoted;
                else if (quoted || ch != ',' && ch != '\n')
                {
                    if (quoted || ch != '\r')
                        field.Append(ch);
                }
                else
                {
                    sheet.Set(row, column++, field.ToString());
                    field.Clear();
                    if (ch == '\n')
                    {
                        row++;
                        column = 1;
                    }
                }
            }
            OnChanged();
            return ComValue.Wrap<Workbook>(active);
        }

        internal Book AddBook(string name, string sheetName)
        {
            Book book = new Book(this, name);
            books.Add(book);
            active = book;
            book.AddSheet(sheetName);
            return book;
        }

        internal static bool Given(object value) => value != null && !(value is System.Reflection.Missing);
        internal static COMException Error() => new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));

        internal static T Item<T>(List<T> list, object index, Func<T, string> name)
        {
            int i = index is string s ? list.FindIndex(x => string.Equals(name(x), s, StringComparison.OrdinalIgnoreCase)) : Convert.ToInt32(index) - 1;
            if (i < 0 || i >= list.Count)
                throw new COMException("Invalid index.", unchecked((int)0x8002000B));
            return list[i];
        }
    }

    internal class Language : LanguageSettings
    {
        /// <summary>
        /// The same ID comes back for every Id argument, whereas Excel reports the language set for
        /// each setting.
        /// </summary>
        public int get_LanguageID(MsoAppLanguageID Id) => 1033;
    }

    internal class BookList : Workbooks
    {
        private readonly ApplicationClass app;
        internal BookList(ApplicationClass app) { this.app = app; }
        public int Count => app.books.Count;
        public Workbook this[object Index] => ComValue.Wrap<Workbook>(ApplicationClass.Item(app.books, Index, b => b.Name));
        /// <summary>
        /// Template is ignored; each new workbook gets one Sheet1, unlike Excel, which builds it
        /// from the template.
        /// </summary>
        public Workbook Add(object Template)
        {
            Book book = app.AddBook("Book" + ++app.bookCount, "Sheet1");
            app.OnChanged();
            return ComValue.Wrap<Workbook>(book);
        }
    }

    internal class Book : Workbook
    {
        internal readonly ApplicationClass app;
        internal readonly List<Sheet> sheets = new List<Sheet>();
        internal readonly Win window;
        private readonly SheetList list;
        internal Sheet active;

        internal Book(ApplicationClass app, string name)
        {
            this.app = app;
            Name = name;
            window = new Win { book = this };
            list = new SheetList(this);
        }

        public string Name { get; }
        public Sheets Worksheets => ComValue.Wrap<Sheets>(list);
        public object ActiveSheet => ComValue.Wrap<object>(active);

        public void Activate()
        {
            app.active = this;
            app.OnChanged();
        }

        internal Sheet AddSheet(string name)
        {
            Sheet sheet = new Sheet(this, name);
            sheets.Insert(active == null ? sheets.Count : sheets.IndexOf(active) + 1, sheet);
            active = sheet;
            return sheet;
        }
    }

    internal class SheetList : Sheets
    {
        private readonly Book book;
        internal SheetList(Book book) { this.book = book; }
        public int Count => book.sheets.Count;
        public object this[object Index] => ComValue.Wrap<object>(ApplicationClass.Item(book.sheets, Index, s => s.Name));

        /// <summary>
        /// Before, After, Count and Type are ignored. One sheet is always inserted after the active
        /// sheet, whereas Excel adds Count sheets before the active sheet when no position is
        /// given.
        /// </summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            int n = book.sheets.Count + 1;
            while (book.sheets.Exists(s => string.Equals(s.Name, "Sheet" + n, StringComparison.OrdinalIgnoreCase)))
                n++;
            Sheet sheet = book.AddSheet("Sheet" + n);
            book.app.active = book;
            book.app.OnChanged();
            return ComValue.Wrap<object>(sheet);
        }
    }

    internal class Win : Window
    {
        internal Book book;
        public object ActiveSheet => book.ActiveSheet;
        /// <summary>
        /// This is fixed here, whereas Excel reports minimized or maximized windows as such.
        /// </summary>
        public XlWindowState WindowState => XlWindowState.xlNormal;
    }

    internal class Sheet : Worksheet
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        internal readonly Book book;
        internal readonly Dictionary<(int, int), object> cells = new Dictionary<(int, int), object>();
        private readonly Dictionary<(int, int, int, int, int), Rng> ranges = new Dictionary<(int, int, int, int, int), Rng>();
        internal Rng selection;

        internal Sheet(Book book, string name)
        {
            this.book = book;
            Name = name;
            selection = Range(1, 1, 1, 1);
        }

        public string Name { get; }
        public bool FilterMode { get; set; }
        public bool ProtectContents { get; set; }
        public Range Cells => ComValue.Wrap<Range>(Range(1, 1, MaxRows, MaxColumns));
        public Range get_Range(object Cell1, object Cell2) => ComValue.Wrap<Range>(Rng.Parse(this, Cell1, Cell2));

        public void Activate()
        {
            book.active = this;
            book.app.active = book;
            book.app.OnChanged();
        }

        /// <summary>
        /// Always starts at A1 here, whereas Excel's used range starts at the first used cell.
        /// </summary>
        public Range UsedRange
        {
            get
            {
                int rows = 1, columns = 1;
                foreach ((int r, int c) in cells.Keys)
                {
                    rows = Math.Max(rows, r);
                    columns = Math.Max(columns, c);
                }
                return ComValue.Wrap<Range>(Range(1, 1, rows, columns));
            }
        }

        /// <summary>One object per range, so that Mono builds its COM callable wrapper (slow) only once.</summary>
        internal Rng Range(int r1, int c1, int r2, int c2, int kind = 0)
        {
            if (Math.Min(Math.Min(r1, r2), Math.Min(c1, c2)) < 1 || Math.Max(r1, r2) > MaxRows || Math.Max(c1, c2) > MaxColumns)
                throw ApplicationClass.Error();
            var key = (Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2), kind);
            if (!ranges.TryGetValue(key, out Rng range))
                ranges[key] = range = new Rng(this, key.Item1, key.Item2, key.Item3, key.Item4, kind);
            return range;
        }

        internal object Get(int row, int column) => cells.TryGetValue((row, column), out object value) ? value : null;

        /// <summary>Stores a value as Excel does: numeric text becomes a number, empty text clears the cell.</summary>
        internal void Set(int row, int column, object value)
        {
            if (value is string s)
                value = s.Length == 0 ? null : double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && Math.Abs(d) <= double.MaxValue ? d : (object)s;
            else if (value is int || value is long || value is short || value is float || value is decimal || value is byte)
                value = Convert.ToDouble(value);
            if (value == null)
                cells.Remove((row, column));
            else
                cells[(row, column)] = value;
        }
    }
}
