/*
 * Writes values into an Excel worksheet through Excel automation objects, treating the sheet as a
 * stream with a row and column cursor. The constructor opens or creates the workbook, selects or
 * creates the sheet and caches the sheet's column and row counts. Write and WriteLine advance the
 * cursor within those cached limits, and the positioned overloads set the cursor and then delegate
 * to them. Once Write passes the last cell, StreamEnded is set; Write, WriteLine and WriteRange
 * then throw EndOfStreamException until SetActiveSheet clears it. Save and SaveAs pick a file
 * format from the Excel version and the file extension.
 */
using System;
using System.IO;
using System.Data;

namespace Talraria.ExcelStream
{
    public class ExcelWriter : ExcelStream
    {
        /// <summary>
        /// An existing file is opened; otherwise a new workbook is added. If opening fails, the
        /// instance is disposed and an InvalidOperationException is thrown in place of the original
        /// error.
        /// </summary>
        public ExcelWriter(string fileName, string sheetName = null) : base(fileName, sheetName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    Workbook = Application.Workbooks.Open(fileName);
                }
                catch
                {
                    Dispose();
                    throw new InvalidOperationException(
                        string.Format("Impossible d'ouvrir le ficher '{0}'", fileName));
                }
            }
            else
            {
                Workbook = Application.Workbooks.Add();
            }
            if (string.IsNullOrEmpty(sheetName))
            {
                Worksheet = Workbook.ActiveSheet;
            }
            else
            {
                try
                {
                    // Indexing by an unknown name throws, and the catch turns that into a new
                    // sheet with the requested name, so a missing sheet is created rather than
                    // reported.
                    Worksheet = Workbook.Worksheets[sheetName];
                }
                catch
                {
                    dynamic worksheet = Workbook.Worksheets.Add();
                    worksheet.Name = sheetName;
                    Worksheet = worksheet;
                }
            }
            // Every cursor move and range check below compares against these cached sheet
            // dimensions.
            _numColumns = Worksheet.Columns.Count;
            _numRows = Worksheet.Rows.Count;
        }

        public void AddHyperlink(int row, int column, string address)
        {
            var cell = Worksheet.Cells[row, column];
            Worksheet.Hyperlinks.Add(cell, address);
        }

        public void AddHyperlink(string cellName, string address)
        {
            // cellName is an A1-style reference resolved by Range.
            dynamic range = Worksheet.Range[cellName];
            Worksheet.Hyperlinks.Add(range, address);
        }

        public void Clear()
        {
            // Clears the whole sheet; the cursor and StreamEnded are left unchanged.
            Worksheet.Cells.Clear();
        }

        public void DeleteHyperlink(int row, int column)
        {
            try
            {
                // Only the cell's first hyperlink is deleted. When the cell has none, the
                // exception is swallowed and the call does nothing.
                Worksheet.Cells[row, column].Hyperlinks[1].Delete();
            }
            catch
            {
            }
        }

        public void DeleteHyperlink(string cellName)
        {
            try
            {
                Worksheet.Range[cellName].Hyperlinks[1].Delete();
            }
            catch
            {
            }
        }

        public void InsertRow()
        {
            Worksheet.Rows[_rowIndex].Insert();
            // The row is inserted at the cursor row, and the cached row count grows by one to stay
            // in step.
            _numRows++;
        }

        public void InsertRow(int rowIndex)
        {
            Worksheet.Rows[rowIndex].Insert();
            _numRows++;
            // The cursor moves to the inserted row and keeps its column.
            _rowIndex = rowIndex;
        }

        public void PasteFromClipboard()
        {
            // Pastes at the cursor cell; the cursor itself does not move.
            dynamic cell = Worksheet.Cells[_rowIndex, _columnIndex];
            Worksheet.Paste(cell, false);
        }

        public object Read(int row, int column)
        {
            try
            {
                // Value2 gives the raw cell value. Any failure, such as an invalid position,
                // yields null instead of an exception.
                return Worksheet.Cells[row, column].Value2;
            }
            catch
            {
                return null;
            }
        }

        public object Read(string cellName)
        {
            try
            {
                return Worksheet.Cells.Range[cellName].Value2;
            }
            catch
            {
                return null;
            }
        }

        public void Save()
        {
            // Whether the file exists is checked at save time, so a file created elsewhere after
            // construction is saved in place.
            if (File.Exists(_fileName))
            {
                Workbook.Save();
            }
            else
            {
                // Format 51 is used only when the Excel version string sorts after "11.0" and the
                // name ends in .xlsx, ignoring case. For example, version "12.0" with Report.xlsx
                // gives 51, while Report.xls gives -4143.
                int fileFormat = string.Compare("11.0", Application.Version) < 0 &&
                                 _fileName.EndsWith(".xlsx", StringComparison.CurrentCultureIgnoreCase)
                                 ? 51
                                 : -4143;
                Workbook.SaveAs(_fileName, fileFormat);
            }
        }

        public void SaveAs(string fileName)
        {
            // Applies the same format rule as Save to the new name.
            int fileFormat = string.Compare("11.0", Application.Version) < 0 &&
                             fileName.EndsWith(".xlsx", StringComparison.CurrentCultureIgnoreCase)
                             ? 51
                             : -4143;
            Workbook.SaveAs(fileName, fileFormat);
        }

        public void SetActiveSheet(string sheetName)
        {
            // Clearing StreamEnded lets writing resume on the new sheet. The cursor and cached
            // limits are reset below for that sheet.
            StreamEnded = false;
            try
            {
                Worksheet = Workbook.Worksheets[sheetName];
            }
            catch
            {
                dynamic worksheet = Workbook.Worksheets.Add();
                worksheet.Name = sheetName;
                Worksheet = worksheet;
            }
            _columnIndex = 1;
            _rowIndex = 1;
            _numColumns = Worksheet.Columns.Count;
            _numRows = Worksheet.Rows.Count;
        }
        public void Write(object value)
        {
            if (StreamEnded)
            {
                throw new EndOfStreamException();
            }
            var cell = Worksheet.Cells[_rowIndex, _columnIndex];
            if (value is string)
            {
                // Text is formatted as "@" before the value is stored so Excel keeps it as text;
                // for example, "007" keeps its leading zeros.
                cell.NumberFormat = "@";
            }
            cell.Value2 = value;
            // After the last column, the cursor wraps to column 1 of the next row. After the last
            // column of the last row, StreamEnded is set and the cursor stays put, so the next
            // Write throws.
            if (_columnIndex == _numColumns)
            {
                if (_rowIndex < _numRows)
                {
                    _rowIndex++;
                    _columnIndex = 1;
                }
                else
                {
                    StreamEnded = true;
                }
            }
            else
            {
                _columnIndex++;
            }
        }

        public void Write(object value, int row, int column)
        {
            // This only moves the cursor and reuses the streaming Write, so later writes continue
            // after this cell.
            _rowIndex = row;
            _columnIndex = column;
            Write(value);
        }

        public void Write(object value, string cellName)
        {
            // Any failure is caught, whether from an invalid name or an EndOfStreamException from
            // Write. This overload never throws, but it may write nothing.
            try
            {
                dynamic range = Worksheet.Range[cellName];
                _rowIndex = range.Row;
                _columnIndex = range.Column;
                Write(value);
            }
            catch
            {
            }
        }

        public void WriteLine(object[] values)
        {
            if (StreamEnded)
            {
                throw new EndOfStreamException();
            }
            // The start column is remembered so that successive WriteLine calls stack rows under
            // the same left edge.
            int startCol = _columnIndex;
            foreach (object value in values)
            {
                if (_columnIndex <= _numColumns)
                {
                    var cell = Worksheet.Cells[_rowIndex, _columnIndex];
                    if (value is string)
                    {
                        cell.NumberFormat = "@";
                    }
                    cell.Value2 = value;
                    // The column index stops at the last column, so any remaining values in the
                    // array are written into that last cell one after another.
                    if (_columnIndex < _numColumns)
                    {
                        _columnIndex++;
                    }
                }
            }
            // On the last row, the cursor stays where it stopped and StreamEnded is not set, so a
            // further WriteLine resumes on that same row.
            if (_rowIndex < _numRows)
            {
                _rowIndex++;
                _columnIndex = startCol;
            }
        }

        public void WriteLine(object[] values, int row, int column)
        {
            _rowIndex = row;
            _columnIndex = column;
            WriteLine(values);
        }

        public void WriteRange(object[,] values)
        {
            WriteRange(values, _rowIndex, _columnIndex);
        }

        public void WriteRange(object[,] values, int startRow, int startCol)
        {
            if (StreamEnded)
            {
                throw new EndOfStreamException();
            }
            // These are offsets to the last row and column, not counts. For example, a 3 by 2
            // array at (5,1) gives 2 and 1, filling rows 5 to 7 and columns 1 to 2.
            int numRows = values.GetLength(0) - 1;
            int numCols = values.GetLength(1) - 1;

            // A block that would pass the cached sheet limits is rejected before anything is
            // written.
            if (startRow + numRows > _numRows)
            {
                throw new EndOfStreamException();
            }
            if (startCol + numCols > _numColumns)
            {
                throw new EndOfStreamException();
            }
            var range = Worksheet.Range[Worksheet.Cells[startRow, startCol],
                                              Worksheet.Cells[startRow + numRows, startCol + numCols]];
            range.Value2 = values;
            // The cursor moves to column 1 of the row below the block, which is row 8 in the
            // example above.
            _rowIndex = startRow + numRows + 1;
            _columnIndex = 1;
        }

        public void WriteRange(DataTable table)
        {
            WriteRange(table, _rowIndex, _columnIndex);
        }

        public void WriteRange(DataTable table, int startRow, int startCol)
        {
            if (StreamEnded)
            {
                throw new EndOfStreamException();
            }
            // Unlike the array overload, numRows is a full count because the block has one extra
            // first row, formatted as text, above the data rows. For example, 10 rows at row 1
            // fill rows 1 to 11.
            int numRows = table.Rows.Count;
            int numCols = table.Columns.Count - 1;

            if (startRow + numRows > _numRows)
            {
                throw new EndOfStreamException();
            }
            if (startCol + numCols > _numColumns)
            {
                throw new EndOfStreamException();
            }
            var range = Worksheet.Range[Worksheet.Cells[startRow, startCol],
                                        Worksheet.Cells[startRow, startCol + numCols]];
            range.NumberFormat = "@";
            // In each column, the data rows below the first row get text format for string columns
            // and "0" for int or double columns. Other types keep the sheet's existing format.
            for (int c = 0; c < table.Columns.Count; c++)
            {
                Type type = table.Columns[c].DataType;
                string numberFormat = null;
                if (type == typeof(string))
                {
                    numberFormat = "@";
                }
                else if (type == typeof(int) || type == typeof(double))
                {
                    numberFormat = "0";
                }
                if (numberFormat != null)
                {
                    dynamic r = Worksheet.Range[Worksheet.Cells[startRow + 1, startCol + c],
                                                Worksheet.Cells[startRow + numRows,     startCol + c]];
                    r.NumberFormat = numberFormat;
                }
            }
            range = Worksheet.Range[Worksheet.Cells[startRow, startCol],
                                    Worksheet.Cells[startRow + numRows, startCol + numCols]];
            // The whole block of numRows + 1 rows and numCols + 1 columns is assigned in one call.
            range.Value2 = table.ToArray2D();
            // As with arrays, the cursor moves to column 1 of the row below the block.
            _rowIndex = startRow + numRows + 1;
            _columnIndex = 1;
        }
    }
}
