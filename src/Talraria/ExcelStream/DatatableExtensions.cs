/*
 * Converts between a DataTable and a two-dimensional object array whose first row holds column
 * titles and whose remaining rows hold cell values. ToArray2D writes that layout and ToDataTable
 * reads it back, with every column typed as object.
 */
using System;
using System.Data;

namespace Talraria.ExcelStream
{
    public static class DatatableExtensions
    {
        public static object[,] ToArray2D(this DataTable table)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            // One extra row holds the titles, so 3 rows by 2 columns gives a 4-by-2 array.
            object[,] arrayObject = new object[table.Rows.Count + 1, table.Columns.Count];
            for (int c = 0; c < table.Columns.Count; c++)
            {
                arrayObject[0, c] = table.Columns[c].ColumnName;
            }

            for (int r = 0; r < table.Rows.Count; r++)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    // Data row r lands at array row r + 1, below the title row.
                    arrayObject[r + 1, c] = table.Rows[r][c];
                }
            }

            return arrayObject;
        }

        public static DataTable ToDataTable(this object[,] array)
        {
            DataTable dataTable = new DataTable();
            if (array != null)
            {
                // Bounds are read rather than assumed zero, so arrays with nonzero lower bounds
                // also convert; row r0 is taken as the titles.
                int r0 = array.GetLowerBound(0);
                int r1 = array.GetUpperBound(0);
                int c0 = array.GetLowerBound(1);
                int c1 = array.GetUpperBound(1);

                int rj = 0;
                for (int c = c0; c <= c1; c++)
                {
                    string columnName = array[r0, c]?.ToString();
                    // A title already taken leaves the column its default name.
                    dataTable.Columns.Add(columnName != null && dataTable.Columns.Contains(columnName) ? null : columnName, typeof(object));
                }

                for (int r = r0 + 1; r <= r1; r++)
                {
                    // The empty row is added first and then filled; rj tracks its table index,
                    // starting at 0 while r starts at r0 + 1.
                    dataTable.Rows.Add(new object[] { });
                    for (int c = c0; c <= c1; c++)
                    {
                        // Subtracting c0 maps the array column to the zero-based table column.
                        dataTable.Rows[rj][c - c0] = array[r, c];
                    }
                    rj++;
                }
            }
            // A null array gives an empty table instead of an exception.
            return dataTable;
        }
    }
}
