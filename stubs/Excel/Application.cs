// Stand-in for Excel's automation object model (class Excel.Application), which ExcelStream drives
// late-bound: Excel cannot run here. Only the members that ExcelStream, ExcelReader and
// ExcelWriter call, doing the file work through NPOI, .xlsx and .xls both, with Excel's 1-based
// cells and Value2 values (a double for numbers, a string, a bool, or null for an empty cell).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Excel
{
    public class Application
    {
        // One clipboard for the whole process, as Excel's copy and paste share the system's.
        internal static object[,] Clipboard;

        public Application()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; }
        public bool DisplayAlerts { get; set; } = true;
        public bool UserControl => false;
        public string Version => "16.0";

        /// <summary>
        /// Quit does nothing in this stub, unlike Excel's Quit, which closes the Excel application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks : IEnumerable
    {
        private readonly List<Workbook> open = new List<Workbook>();

        public Workbook Open(string fileName)
        {
            using (var file = File.OpenRead(fileName))
            {
                return Track(new Workbook(WorkbookFactory.Create(file), fileName));
            }
        }

        public Workbook Add()
        {
            var book = new XSSFWorkbook();
            book.CreateSheet("Feuil1");
            return Track(new Workbook(book, null) { Name = "Classeur" + (open.Count + 1) });
        }

        private Workbook Track(Workbook workbook)
        {
            open.Add(workbook);
            workbook.Closed = () => open.Remove(workbook);
            return workbook;
        }

        public IEnumerator GetEnumerator()
        {
            return open.ToList().GetEnumerator();
        }
    }

    public class Workbook
    {
        private string path;

        internal Workbook(IWorkbook book, string path)
        {
            Book = book;
            this.path = path;
            Name = path == null ? null : Path.GetFileName(path);
            Worksheets = new Worksheets(this);
        }

        internal IWorkbook Book { get; private set; }
        internal Action Closed { get; set; }
        internal Dictionary<string, ICellStyle> Styles { get; } = new Dictionary<string, ICellStyle>();
        public string Name { get; internal set; }
        public Worksheets Worksheets { get; }
        public Worksheet ActiveSheet => new Worksheet(this, Book.GetSheetAt(Book.ActiveSheetIndex));

        public void Save()
        {
            using (var file = File.Create(path))
            {
                Book.Write(file, false);
            }
        }

        /// <summary>Writes .xlsx for the format 51 and .xls for -4143.</summary>
        public void SaveAs(string fileName, int fileFormat)
        {
            // Any format other than 51 writes .xls here, while Excel's SaveAs supports many more
            // file formats through this argument, such as CSV and text.
            bool xlsx = fileFormat == 51;
            if (xlsx != Book is XSSFWorkbook)
            {
                Book = Convert(Book, xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook());
                Styles.Clear();
            }
            path = fileName;
            Name = Path.GetFileName(fileName);
            Save();
        }

        // Copies the sheets, values and number formats into a workbook of the other kind.
        private static IWorkbook Convert(IWorkbook from, IWorkbook to)
        {
            for (int i = 0; i < from.NumberOfSheets; i++)
            {
                var source = from.GetSheetAt(i);
                var target = to.CreateSheet(source.SheetName);
                foreach (IRow row in source)
                {
                    var copy = target.CreateRow(row.RowNum);
                    foreach (var cell in row.Cells)
                    {
                        var c = copy.CreateCell(cell.ColumnIndex);
                        Range.SetValue(c, Range.GetValue(cell));
                        // Only values and number formats carry over. Fonts, fills, column widths,
                        // merged cells and hyperlinks are lost, and formulas become their cached
                        // results. Excel's SaveAs keeps all of these.
                        var format = cell.CellStyle.GetDataFormatString();
                        if (format != "General")
                        {
                            var style = to.CreateCellStyle();
                            style.DataFormat = to.CreateDataFormat().GetFormat(format);
                            c.CellStyle = style;
                        }
                    }
                }
            }
            to.SetActiveSheet(from.ActiveSheetIndex);
            return to;
        }

        public void Close(bool saveChanges)
        {
            if (saveChanges)
            {
                Save();
            }
            Closed?.Invoke();
        }
    }

    public class Worksheets
    {
        private readonly Workbook workbook;

        internal Worksheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>The sheet of that name; a missing one throws, as in Excel.</summary>
        public Worksheet this[string name]
        {
            get
            {
                var sheet = workbook.Book.GetSheet(name);
                if (sheet == null)
                {
                    throw new ArgumentException("La feuille '" + name + "' n'existe pas.");
                }
                return new Worksheet(workbook, sheet);
            }
        }

        /// <summary>Adds a sheet and makes it the active one.</summary>
        public Worksheet Add()
        {
            var book = workbook.Book;
            int n = book.NumberOfSheets + 1;
            while (book.GetSheet("Feuil" + n) != null)
            {
                n++;
            }
            // The new sheet goes after the last one, whereas Excel's Add with no Before or After
            // argument puts it before the active sheet.
            var sheet = book.CreateSheet("Feuil" + n);
            book.SetActiveSheet(book.GetSheetIndex(sheet));
            return new Worksheet(workbook, sheet);
        }
    }

    public class Worksheet
    {
        internal Worksheet(Workbook workbook, ISheet sheet)
        {
            Workbook = workbook;
            Sheet = sheet;
            var version = sheet is XSSFSheet ? SpreadsheetVersion.EXCEL2007 : SpreadsheetVersion.EXCEL97;
            Cells = new AllCells(this, version.MaxRows, version.MaxColumns);
        }

        internal Workbook Workbook { get; }
        internal ISheet Sheet { get; }

        public string Name
        {
            get { return Sheet.SheetName; }
            set { Workbook.Book.SetSheetName(Workbook.Book.GetSheetIndex(Sheet), value); }
        }

        public AllCells Cells { get; }
        public Range Range => Cells;
        public Range Rows => Cells.Rows;
        public Range Columns => Cells.Columns;
        public Hyperlinks Hyperlinks => Cells.Hyperlinks;

        /// <summary>From the first to the last cell that holds something; A1 alone on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                var rows = Sheet.Cast<IRow>().Where(r => r.Cells.Count > 0).ToList();
                if (rows.Count == 0)
                {
                    return new Range(this, 1, 1, 1, 1);
                }
                return new Range(this, rows.Min(r => r.RowNum) + 1, rows.Min(r => (int)r.FirstCellNum) + 1,
                    rows.Max(r => r.RowNum) + 1, rows.Max(r => (int)r.LastCellNum));
            }
        }

        /// <summary>Pastes what the last Copy took, from the destination's first cell.</summary>
        public void Paste(Range destination, bool link)
        {
            // The link argument is ignored and only values are pasted. With link true, Excel
            // pastes links to the source, and it pastes the copied formats as well.
            var values = Application.Clipboard;
            new Range(this, destination.Row, destination.Column,
                destination.Row + values.GetLength(0) - 1, destination.Column + values.GetLength(1) - 1).Value2 = values;
        }
    }

    /// <summary>A block of cells; through Rows or Columns, the same block taken row by row or column by column.</summary>
    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int lastRow;
        private readonly int lastColumn;
        private readonly Taken by;

        internal enum Taken
        {
            Cells,
            Rows,
            Columns
        }

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn, Taken by = Taken.Cells)
        {
            this.sheet = sheet;
            Row = row;
            Column = column;
            this.lastRow = lastRow;
            this.lastColumn = lastColumn;
            this.by = by;
        }

        public int Row { get; }
        public int Column { get; }
        public Range Rows => new Range(sheet, Row, Column, lastRow, lastColumn, Taken.Rows);
        public Range Columns => new Range(sheet, Row, Column, lastRow, lastColumn, Taken.Columns);
        public int Count => by == Taken.Rows ? lastRow - Row + 1 : by == Taken.Columns ? lastColumn - Column + 1 : (lastRow - Row + 1) * (lastColumn - Column + 1);

        public Range this[int row, int column] => new Range(sheet, Row + row - 1, Column + column - 1, Row + row - 1, Column + column - 1);

        /// <summary>The i-th row (through Rows) or column (through Columns).</summary>
        public Range this[int index] => by == Taken.Columns
            ? new Range(sheet, Row, Column + index - 1, lastRow, Column + index - 1)
            : new Range(sheet, Row + index - 1, Column, Row + index - 1, lastColumn);

        public Range this[string address]
        {
            get
            {
                var area = CellRangeAddress.ValueOf(address);
                return new Range(sheet, Row + area.FirstRow, Column + area.FirstColumn, Row + area.LastRow, Column + area.LastColumn);
            }
        }

        public Range this[Range cell1, Range cell2] => new Range(sheet, cell1.Row, cell1.Column, cell2.lastRow, cell2.lastColumn);

        private IEnumerable<ICell> Existing => sheet.Sheet.Cast<IRow>()
            .Where(r => r.RowNum + 1 >= Row && r.RowNum + 1 <= lastRow)
            .SelectMany(r => r.Cells.Where(c => c.ColumnIndex + 1 >= Column && c.ColumnIndex + 1 <= lastColumn)).ToList();

        internal ICell Cell(int row, int column)
        {
            var r = sheet.Sheet.GetRow(row - 1) ?? sheet.Sheet.CreateRow(row - 1);
            return r.GetCell(column - 1) ?? r.CreateCell(column - 1);
        }

        /// <summary>A cell's value, or a 1-based object[,] for a block.</summary>
        public object Value2
        {
            get
            {
                if (Row == lastRow && Column == lastColumn)
                {
                    return GetValue(sheet.Sheet.GetRow(Row - 1)?.GetCell(Column - 1));
                }
                var values = (object[,])Array.CreateInstance(typeof(object), new[] { lastRow - Row + 1, lastColumn - Column + 1 }, new[] { 1, 1 });
                foreach (var cell in Existing)
                {
                    values[cell.RowIndex + 2 - Row, cell.ColumnIndex + 2 - Column] = GetValue(cell);
                }
                return values;
            }
            set
            {
                var values = value as object[,];
                for (int r = Row; r <= lastRow; r++)
                {
                    for (int c = Column; c <= lastColumn; c++)
                    {
                        SetValue(Cell(r, c), values == null ? value
                            : values[values.GetLowerBound(0) + r - Row, values.GetLowerBound(1) + c - Column]);
                    }
                }
            }
        }

        public string NumberFormat
        {
            set
            {
                ICellStyle style;
                if (!sheet.Workbook.Styles.TryGetValue(value, out style))
                {
                    style = sheet.Workbook.Book.CreateCellStyle();
                    style.DataFormat = sheet.Workbook.Book.CreateDataFormat().GetFormat(value);
                    sheet.Workbook.Styles[value] = style;
                }
                for (int r = Row; r <= lastRow; r++)
                {
                    for (int c = Column; c <= lastColumn; c++)
                    {
                        Cell(r, c).CellStyle = style;
                    }
                }
            }
        }

        public Hyperlinks Hyperlinks => new Hyperlinks(sheet, Existing.Where(c => c.Hyperlink != null).ToList());

        internal static object GetValue(ICell cell)
        {
            var type = cell == null ? CellType.Blank : cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    return cell.NumericCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                case CellType.String:
                    return cell.StringCellValue == "" ? null : cell.StringCellValue;
                default:
                    return null;
            }
        }

        internal static void SetValue(ICell cell, object value)
        {
            if (value == null || value is DBNull)
            {
                cell.SetBlank();
            }
            else if (value is bool)
            {
                cell.SetCellValue((bool)value);
            }
            else if (value is string)
            {
                cell.SetCellValue((string)value);
            }
            else if (value is DateTime)
            {
                cell.SetCellValue(((DateTime)value).ToOADate());
            }
            else if (value is IConvertible && !(value is char))
            {
                cell.SetCellValue(System.Convert.ToDouble(value));
            }
            else
            {
                cell.SetCellValue(value.ToString());
            }
        }

        public void Clear()
        {
            foreach (var cell in Existing)
            {
                cell.Row.RemoveCell(cell);
            }
        }

        public void Copy()
        {
            var values = Value2 as object[,];
            Application.Clipboard = values ?? new object[,] { { Value2 } };
        }

        /// <summary>Inserts as many rows above this one, moving the rows below down.</summary>
        public void Insert()
        {
            // Whole rows always move, even for a range narrower than the sheet. Excel's Insert on
            // such a range shifts only that range's cells, down or to the right.
            if (Row - 1 <= sheet.Sheet.LastRowNum)
            {
                sheet.Sheet.ShiftRows(Row - 1, sheet.Sheet.LastRowNum, lastRow - Row + 1);
            }
        }
    }

    /// <summary>A sheet's Cells, whose Range takes an address from A1.</summary>
    public class AllCells : Range
    {
        internal AllCells(Worksheet sheet, int rows, int columns) : base(sheet, 1, 1, rows, columns)
        {
        }

        public Range Range => this;
    }

    public class Hyperlinks
    {
        private readonly Worksheet sheet;
        private readonly List<ICell> cells;

        internal Hyperlinks(Worksheet sheet, List<ICell> cells)
        {
            this.sheet = sheet;
            this.cells = cells;
        }

        public int Count => cells.Count;

        /// <summary>The i-th link of the range (from 1); a missing one throws, as in Excel.</summary>
        public Hyperlink this[int index] => new Hyperlink(cells[index - 1]);

        /// <summary>Links the anchor's first cell to the address; an empty cell shows the address.</summary>
        public Hyperlink Add(Range anchor, string address)
        {
            var cell = anchor.Cell(anchor.Row, anchor.Column);
            if (Range.GetValue(cell) == null)
            {
                cell.SetCellValue(address);
            }
            var link = sheet.Workbook.Book.GetCreationHelper().CreateHyperlink(HyperlinkType.Url);
            link.Address = address;
            cell.Hyperlink = link;
            return new Hyperlink(cell);
        }
    }

    public class Hyperlink
    {
        private readonly ICell cell;

        internal Hyperlink(ICell cell)
        {
            this.cell = cell;
        }

        public string Address => cell.Hyperlink.Address;

        public void Delete()
        {
            cell.RemoveHyperlink();
        }
    }
}
