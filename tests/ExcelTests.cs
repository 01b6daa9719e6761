/*
 * These tests exercise ExcelReader, ExcelWriter and the Lisp functions gc-XlWrite and gc-XlRead
 * against .xlsx and .xls files in the temporary folder. Almost every test writes under a fresh
 * name, so tests don't see each other's files. WriteSample builds the shared sheet "Données": a
 * header row, then the row a, 1, 2.5, then the row b, 3 with an empty third cell. Numbers always
 * come back as doubles, which is why the written integers are expected as 1.0 or 3.0.
 */
using System;
using System.Data;
using System.IO;
using Talraria.ExcelStream;
using Xunit;
using static Tests.Lisp;

namespace Tests
{
    public class ExcelTests
    {
        private static string NewFile(string extension)
        {
            // The "N" format gives the GUID as 32 hex digits without hyphens.
            var path = Path.Combine(Path.GetTempPath(), "gc-" + Guid.NewGuid().ToString("N") + extension);
            return path;
        }

        private static string WriteSample(string extension)
        {
            var path = NewFile(extension);
            using (var xlw = new ExcelWriter(path, "Données"))
            {
                xlw.WriteLine(new object[] { "nom", "x", "y" });
                xlw.WriteLine(new object[] { "a", 1, 2.5 });
                xlw.WriteLine(new object[] { "b", 3, null });
                xlw.Save();
            }
            return path;
        }

        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".xls")]
        public void XlWriteThenXlRead(string extension)
        {
            var path = NewFile(extension);
            Assert.Equal("T", Eval("(gc-XlWrite \"" + path + "\" \"Feuil1\" '((\"nom\" 1 2.5) (\"b\" 3 4.5)))"));
            Assert.Equal("((\"nom\" 1.0 2.5) (\"b\" 3.0 4.5))", Eval("(gc-XlRead \"" + path + "\" \"Feuil1\")"));
            // Into the existing workbook: a new sheet, the first one left as it was.
            Assert.Equal("T", Eval("(gc-XlWrite \"" + path + "\" \"Autre\" '((\"x\" nil \"z\") (70000 \"w\")))"));
            // Rows come back as wide as the widest one, so the second row is padded with nil to
            // three cells.
            Assert.Equal("((\"x\" nil \"z\") (70000.0 \"w\" nil))", Eval("(gc-XlRead \"" + path + "\" \"Autre\")"));
            Assert.Equal("((\"nom\" 1.0 2.5) (\"b\" 3.0 4.5))", Eval("(gc-XlRead \"" + path + "\" \"Feuil1\")"));
        }

        [Fact]
        public void XlReadAndXlWriteErrors()
        {
            var path = WriteSample(".xlsx");
            // Expected messages: a non-Excel extension is refused, a missing file is not found, an
            // unknown sheet reuses the message thrown by the Worksheets indexer, and a non-list
            // payload is a Lisp type error.
            Assert.Equal("; erreur: le fichier /tmp/a.txt n'est pas un fichier Excel valide\n", Eval("(gc-XlRead \"/tmp/a.txt\")"));
            Assert.Equal("; erreur: le fichier '/tmp/a.csv' n'est pas un fichier Excel valide\n", Eval("(gc-XlWrite \"/tmp/a.csv\" nil '((1)))"));
            Assert.Equal("; erreur: le fichier /tmp/absent.xlsx est introuvable\n", Eval("(gc-XlRead \"/tmp/absent.xlsx\")"));
            Assert.Equal("; erreur: La feuille 'Nulle' n'existe pas.", Eval("(gc-XlRead \"" + path + "\" \"Nulle\")"));
            Assert.Equal("; erreur: Type d'argument incorrect: listp 1", Eval("(gc-XlWrite \"" + path + "\" nil 1)"));
        }

        [Fact]
        public void StreamReading()
        {
            using (var xlr = new ExcelReader(WriteSample(".xlsx"), "Données"))
            {
                Assert.Equal("nom", xlr.Read());
                Assert.Equal("x", xlr.Read());
                Assert.Equal("y", xlr.Read());
                Assert.Equal("a", xlr.Read());
                // Read with coordinates also moves the position. After (2, 3), the last cell of
                // row 2, ReadLine continues with row 3.
                Assert.Equal(2.5, xlr.Read(2, 3));
                Assert.Equal(new object[] { "b", 3.0, null }, xlr.ReadLine());
                Assert.True(xlr.StreamEnded);
                Assert.Null(xlr.ReadLine());
                // Reading back at an earlier cell clears StreamEnded, as the next assertion shows.
                Assert.Equal("x", xlr.Read(1, 2));
                Assert.Equal(1.0, xlr.Read("B2"));
                Assert.False(xlr.StreamEnded);
                Assert.Equal(new object[] { "nom", "x", "y" }, xlr.ReadLine(1, 1));
            }
        }

        [Fact]
        public void BlockReading()
        {
            using (var xlr = new ExcelReader(WriteSample(".xls"), "Données"))
            {
                // ReadToEnd returns a 0-based array, unlike Value2's 1-based one, so "nom" sits at
                // [0, 0].
                var all = xlr.ReadToEnd();
                Assert.Equal(new[] { 3, 3 }, new[] { all.GetLength(0), all.GetLength(1) });
                Assert.Equal("nom", all[0, 0]);
                Assert.Null(all[2, 2]);
                // With only a start cell, ReadRange runs from B2 to the end of the data, which
                // gives a 2×2 block.
                var block = xlr.ReadRange(2, 2);
                Assert.Equal(new object[,] { { 1.0, 2.5 }, { 3.0, null } }, block);
                // A block that lies wholly below the data gives null, while a block whose last row
                // comes before its first row throws.
                Assert.Null(xlr.ReadRange(4, 1, 5, 3));
                Assert.Throws<IndexOutOfRangeException>(() => xlr.ReadRange(2, 2, 1, 3));
                Assert.Equal(new object[,] { { 2.5 } }, xlr.ReadRange(2, 3, 2, 3));
                // RangeToDataTable takes its first row as column names. A one-cell range still
                // yields a column, and the full table keeps two data rows.
                Assert.Equal("nom", xlr.RangeToDataTable(1, 1, 1, 1).Columns[0].ColumnName);
                var table = xlr.RangeToDataTable(1, 1);
                Assert.Equal("y", table.Columns[2].ColumnName);
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("b", table.Rows[1]["nom"]);
            }
        }

        [Fact]
        public void SheetSwitching()
        {
            var path = WriteSample(".xlsx");
            using (var xlw = new ExcelWriter(path))
            {
                // Naming a sheet the file doesn't have yet creates it, since the reader below
                // finds "Nouvelle".
                xlw.SetActiveSheet("Nouvelle");
                xlw.Write("n", 2, 2);
                xlw.Save();
            }
            using (var xlr = new ExcelReader(path, "Données"))
            {
                xlr.SetActiveSheet("Nouvelle");
                Assert.Equal("n", xlr.Read("B2"));
                Assert.Equal(new object[] { null, "n" }, xlr.ReadLine(2, 1));
                Assert.Equal(new object[,] { { "n" } }, xlr.ReadToEnd());
                Assert.Throws<ArgumentException>(() => xlr.SetActiveSheet("Nulle"));
            }
            // gc-XlRead starts from A1, so the empty first row and column come back as nil.
            Assert.Equal("((nil nil) (nil \"n\"))", Eval("(gc-XlRead \"" + path + "\" \"Nouvelle\")"));
            // An empty sheet ends the stream at once.
            using (var xlr = new ExcelReader(path, "Feuil1"))
            {
                Assert.True(xlr.StreamEnded);
            }
        }

        [Fact]
        public void Hyperlinks()
        {
            var path = NewFile(".xlsx");
            using (var xlw = new ExcelWriter(path, "Liens"))
            {
                // Links are added by coordinates and by address. Deleting at 5, 5, where no link
                // exists, must not throw.
                xlw.AddHyperlink(1, 1, "https://example.org/a");
                xlw.AddHyperlink("B1", "https://example.org/b");
                xlw.DeleteHyperlink("B1");
                xlw.DeleteHyperlink(5, 5);
                xlw.Save();
            }
            using (var xlr = new ExcelReader(path, "Liens"))
            {
                // Both Hyperlinks and its indexer count from 1.
                Assert.Equal("https://example.org/a", xlr.Worksheet.Cells[1, 1].Hyperlinks[1].Address);
                Assert.Equal(0, xlr.Worksheet.Range["B1"].Hyperlinks.Count);
            }
        }

        [Fact]
        public void InsertRowAndClear()
        {
            var path = WriteSample(".xlsx");
            using (var xlw = new ExcelWriter(path, "Données"))
            {
                // The row is inserted at 2, and the next WriteLine fills it. The old row a, 1, 2.5
                // moves down to row 3.
                xlw.InsertRow(2);
                xlw.WriteLine(new object[] { "inséré" });
                xlw.Save();
            }
            using (var xlr = new ExcelReader(path, "Données"))
            {
                // The inserted row is padded to the sheet's width of three columns.
                Assert.Equal(new object[] { "inséré", null, null }, xlr.ReadLine(2, 1));
                Assert.Equal(new object[] { "a", 1.0, 2.5 }, xlr.ReadLine());
            }
            using (var xlw = new ExcelWriter(path, "Données"))
            {
                xlw.Clear();
                Assert.Null(xlw.Read(1, 1));
            }
        }

        [Fact]
        public void CopyAndPaste()
        {
            var path = WriteSample(".xlsx");
            using (var xlr = new ExcelReader(path, "Données"))
            {
                // The clipboard outlives the reader, so the copy is still there when the writer
                // opens another sheet.
                xlr.CopyToClipBoard();
            }
            using (var xlw = new ExcelWriter(path, "Copie"))
            {
                xlw.Write("titre");
                xlw.NewLine();
                // "titre" fills A1 and NewLine moves to row 2, so the paste starts at A2. The
                // sample's C2 value 2.5 therefore lands at C3.
                xlw.PasteFromClipboard();
                Assert.Equal("nom", xlw.Read("A2"));
                Assert.Equal(2.5, xlw.Read(3, 3));
            }
        }

        [Fact]
        public void WriteRangeAndDatatableExtensions()
        {
            var table = new DataTable();
            table.Columns.Add("nom", typeof(string));
            table.Columns.Add("n", typeof(int));
            table.Rows.Add("a", 1);
            table.Rows.Add("b", 2);
            // ToArray2D puts the column names in the first row and keeps the ints as ints.
            var array = table.ToArray2D();
            Assert.Equal(new object[,] { { "nom", "n" }, { "a", 1 }, { "b", 2 } }, array);
            Assert.Equal("b", array.ToDataTable().Rows[1]["nom"]);
            // Even with a repeated header "a" and a null one, the second column of the first row
            // still holds 2.
            Assert.Equal(2, new object[,] { { "a", "a", null }, { 1, 2, 3 } }.ToDataTable().Rows[0][1]);

            var path = NewFile(".xlsx");
            using (var xlw = new ExcelWriter(path, "T"))
            {
                xlw.WriteRange(table);
                // The second WriteRange continues below the table. The read-back has four rows,
                // with the numbers now as doubles.
                xlw.WriteRange(new object[,] { { "x", 9 } });
                xlw.Save();
            }
            using (var xlr = new ExcelReader(path, "T"))
            {
                Assert.Equal(new object[,] { { "nom", "n" }, { "a", 1.0 }, { "b", 2.0 }, { "x", 9.0 } }, xlr.ReadToEnd());
            }
        }
    }
}
