/*
 * Reads cell values from an Excel workbook sheet opened through the Excel COM object model, either
 * cell by cell, row by row, or as a whole block. The constructor and SetActiveSheet set a 1-based
 * row and column cursor and compute the sheet's last used row and column. Read and ReadLine then
 * walk the cursor left to right and top to bottom until StreamEnded is set. ReadToEnd, ReadRange
 * and RangeToDataTable fetch blocks in one call and leave the cursor untouched.
 */
using System;
using System.Data;
namespace Talraria.ExcelStream
{
    public class ExcelReader : ExcelStream
    {
        //コンストラクタ
        public ExcelReader(string fileName, string sheetName = null)
            : base(fileName, sheetName)
        {
            // The file is checked before Excel is asked to open it, so a missing path gives
            // FileNotFoundException instead of the generic open failure below.
            if (!System.IO.File.Exists(fileName))
                throw new System.IO.FileNotFoundException("Impossible de trouver le ficher.",fileName);

            try
            {
                Workbook = Application.Workbooks.Open(fileName);
            }
            catch
            {
                // Dispose runs before each constructor throw, because no caller will get an
                // instance to dispose.
                Dispose();
                throw new InvalidOperationException(string.Format("Impossible d'ouvrir le ficher '{0}'",fileName));
            }

            //WorkbookとWorksheetを取得
            if (string.IsNullOrEmpty(sheetName))
            {
                Worksheet = Workbook.ActiveSheet;
            }
            else
            {
                try
                {
                    Worksheet = Workbook.Worksheets[sheetName];
                }
                catch
                {
                    Dispose();
                    throw new ArgumentException(string.Format("La feuille '{0}' n'existe pas.", sheetName));
                }
            }

            //シートの容量を計算
            var xlRange = Worksheet.UsedRange;
            // These are absolute bounds counted from A1, not the size of the used range: a used
            // range of C2:E10 gives 3 + 3 - 1 = 5 columns and 2 + 9 - 1 = 10 rows. Reading
            // therefore always starts at A1.
            _numColumns = xlRange.Column + xlRange.Columns.Count - 1;
            _numRows = xlRange.Row + xlRange.Rows.Count - 1;

            //最初の値がnulの場合(または空白)、ストリーム終了フラグをつける
            if (_numRows == 1 && _numColumns == 1)
            {
                var xlCell = Worksheet.Cells[1, 1];
                object value = xlCell.Value2;
                if (value == null || value as string == string.Empty)
                    StreamEnded = true;
            }

        }

        /// <summary>
        /// Resets the cursor to A1 and recomputes the bounds the same way the constructor does.
        /// Unlike the constructor, a failure here does not dispose the workbook.
        /// </summary>
        public void SetActiveSheet(string sheetName)
        {
            try
            {
                Worksheet = Workbook.Worksheets[sheetName];
                StreamEnded = false;
                var xlRange = Worksheet.UsedRange;
                _numColumns = xlRange.Column + xlRange.Columns.Count - 1;
                _numRows = xlRange.Row + xlRange.Rows.Count - 1;
                _columnIndex = 1;
                _rowIndex = 1;
                if (_numRows == 1 && _numColumns == 1)
                {
                    var xlCell = Worksheet.Cells[1, 1];
                    object value = xlCell.Value2;
                    if (value == null || value as string == string.Empty)
                        StreamEnded = true;
                }
            }
            catch
            {
                throw new ArgumentException(string.Format("La feuille '{0}' n'existe pas.", sheetName));
            }
        }

        /// <summary>
        /// 現在のインデクスの値を読み込み、インデクスをインクリメンタル処理
        /// </summary>
        public object Read()
        {
            // Once the stream has ended, Read returns null. A null from an empty cell looks the
            // same, so callers must check StreamEnded to tell them apart.
            if (StreamEnded)
                return null;

            var xlCell = Worksheet.Cells[_rowIndex, _columnIndex];
            object value = xlCell.Value2;

            // With 3 columns and 2 rows, successive calls read A1, B1 and C1, then wrap to A2.
            // After C2 the stream ends.
            if (_columnIndex == _numColumns)
            {
                if(_rowIndex < _numRows)
                {
                    _rowIndex++;
                    _columnIndex = 1;
                    return value;
                }
                else
                {
                    StreamEnded = true;
                    return value;
                }
            }
            _columnIndex++;
            return value;

        }

        /// <summary>
        /// 指定したセルの値を読み込む。インデクスはインクリメンタル処理
        /// </summary>
        public object Read(int row, int column)
        {
            // Clears StreamEnded so a cell can be read again after the stream has ended. The
            // cursor then continues from the cell after it.
            _rowIndex = row;
            _columnIndex = column;
            StreamEnded = false;

            return Read();
        }

        /// <summary>
        /// 指定したセルの値を読み込む。インデクスはインクリメンタル処理
        /// </summary>
        public object Read(string cellName)
        {
            try
            {
                // The address is resolved by Excel. An invalid name, or any other failure during
                // the read, returns null instead of throwing.
                var xlRange = Worksheet.Cells.Range[cellName];
                _rowIndex = xlRange.Row;
                _columnIndex = xlRange.Column;
                StreamEnded = false;
                return Read();

            }catch
            {
                return null;
            }
        }

        /// <summary>
        /// 指定したセルの値を一行分(行の最後まで)読み込む
        /// </summary>
        public object[] ReadLine()
        {
            if (StreamEnded)
                return null;

            // The row is always read from column 1 up to the last used column, whatever the
            // current column index is.
            object[] values = new object[_numColumns];
            for (int i = 0; i < _numColumns; i++)
            {
                var xlCell = Worksheet.Cells[_rowIndex, i + 1];
                object value = xlCell.Value2;
                values[i] = value;
            }

            // Moves to the start of the next row, or ends the stream after the last used row.
            if (_rowIndex < _numRows)
            {
                _rowIndex++;
                _columnIndex = 1;
            }
            else
            {
                StreamEnded = true;
            }

            return values;
        }

        /// <summary>
        /// 指定したセルの値を一行分(行の最後まで)読み込む
        /// </summary>
        public object[] ReadLine(int row, int column)
        {
            // The column argument does not change which cells are returned, because ReadLine
            // always reads the whole row.
            _rowIndex = row;
            _columnIndex = column;
            StreamEnded = false;

            return ReadLine();
        }

        /// <summary>
        /// 指定したセルの値から終わりまで一括読み込み
        /// 戻り値はobject[,]なのでArray取り出す時はArray[i, j]で  
        /// </summary>
        public object[,] ReadToEnd()
        {
            // This covers only the used range, so element [0,0] is the used range's top-left cell,
            // which is not always A1.
            return Base0(AsArray(Worksheet.UsedRange.Value2));
        }

        /// <summary>
        /// 指定したセルの値から終わりまで一括読み込み
        /// 戻り値はobject[,]なのでArray取り出す時はArray[i, j]で  
        /// </summary>
        public object[,] ReadRange(int startRow, int startCol)
        {
            return ReadRange(startRow, startCol, _numRows, _numColumns);
        }

        /// <summary>
        /// 指定したセルの値から終わりまで一括読み込み
        /// 戻り値はobject[,]なのでArray取り出す時はArray[i, j]で  
        /// </summary>
        public object[,] ReadRange(int startRow, int startCol, int endRow, int endCol)
        {
            // Reversed bounds throw. A start beyond the used bounds returns null instead.
            if (endRow < startRow || endCol < startCol)
                throw new IndexOutOfRangeException();

            if (_numRows < startRow || _numColumns < startCol)
                return null;

            return Base0(AsArray(Worksheet.Range[Worksheet.Cells[startRow, startCol], Worksheet.Cells[endRow, endCol]].Value2));
        }

        /// <summary>
        /// 指定したセルの値から終わりまで一括読み込み
        /// </summary>
        public DataTable RangeToDataTable(int startRow, int startCol)
        {
            return RangeToDataTable(startRow, startCol, _numRows, _numColumns);
        }

        /// <summary>
        /// 指定したセルの値から終わりまで一括読み込み
        /// </summary>
        public DataTable RangeToDataTable(int startRow, int startCol, int endRow, int endCol)
        {
            if (endRow < startRow || endCol < startCol)
                throw new IndexOutOfRangeException();

            if (_numRows < startRow || _numColumns < startCol)
                return null;

            // Reads the same cell block as ReadRange, but converts the raw Value2 array without
            // Base0.
            return ((object[,])AsArray(Worksheet.Range[Worksheet.Cells[startRow, startCol], Worksheet.Cells[endRow, endCol]].Value2)).ToDataTable();
        }

        /// <summary>
        /// ワークシートをコピーしてクリップボードにコピーするメソッド
        /// </summary>
        public void CopyToClipBoard()
        {
            // Copies only the used range through Excel's own Copy, not the whole sheet.
            Worksheet.UsedRange.Copy();
        }

    }
}
