using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
namespace Talraria.ExcelStream
{
    public abstract class ExcelStream : IDisposable
    {
        //Members
        protected int _columnIndex;
        protected int _rowIndex;
        protected int _numRows;
        protected int _numColumns;
        protected string _fileName;
        public List<string> ActiveBooks { get; private set; }
        public dynamic Application { get; private set; }
        public bool StreamEnded { get; protected set; }
        public dynamic Workbook { get; protected set; }
        public dynamic Worksheet { get; protected set; }
        public ExcelStream(string fileName, string sheetName = null)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");
            fileName = Path.GetFullPath(fileName);
            Regex r = new Regex(@"(?i)^\.xl[st][mx]?$");
            if (!r.IsMatch(Path.GetExtension(fileName)))
                throw new ArgumentException("Extension du ficher non valide.");
            StreamEnded = false;
            _fileName = fileName;    
            _columnIndex = 1;
            _rowIndex = 1;
            // Application
            // get the active Excel application. If there is none, tries to create a new one.
            try
            {
                this.Application = Marshal.GetActiveObject("Excel.Application");
            }
            catch
            {
                try
                {
                    this.Application = Microsoft.VisualBasic.Interaction.CreateObject("Excel.Application");
                }
                catch
                {
                    throw new InvalidOperationException("Impossible de démarrer Excel.");
                }
            }
            this.ActiveBooks = new List<string>();
            foreach (dynamic book in this.Application.Workbooks)
                this.ActiveBooks.Add(book.Name);
            this.Application.DisplayAlerts = false; //This will suppress the Save dialog.
        }
        public void Close()
        {
            this.Dispose();
        }
        // Closes the workbook opened by the stream, quits Excel if the user does not control it,
        // and releases the COM object.
        public void Dispose()
        {
            if (this.Application != null)
            {
                if (!this.Application.UserControl)
                {
                    if (this.Workbook != null)
                    {
                        this.Workbook.Close(false);
                        this.Workbook = null;
                    }
                    this.Application.DisplayAlerts = true;//Retablish the display of Alerts.
                    this.Application.Quit();
                }
                else if (this.Workbook != null && !this.ActiveBooks.Contains(this.Workbook.Name))
                {
                    this.Workbook.Close(false);
                    this.Workbook = null;
                }
                if (Marshal.IsComObject(this.Application))
                    Marshal.ReleaseComObject(this.Application);
                this.Application = null;
            }
        }
        // Moves to the next row of the worksheet and resets the column index.
        public void NewLine()
        {
            if (this.StreamEnded)
                throw new EndOfStreamException();
            if (_rowIndex < _numRows)
            {
                _rowIndex++;
                _columnIndex = 1;
            }
            else
                this.StreamEnded = true;
        }
        //Base 0 method to transform 'Values' properties' returns.
        protected object[,] Base0(object[,] source)
        {
            int d1 = source.GetLength(0);
            int d2 = source.GetLength(1);
            object[,] output = new object[d1, d2];
            for (int i = 0; i < d1; i++)
            {
                for (int j = 0; j < d2; j++)
                {
                    output[i, j] = source[i + 1, j + 1];
                }
            }
            return output;
        }
        //'Value2' of a single cell is its value, not an array: a 1-based array of that one value.
        protected static object[,] AsArray(object value2)
        {
            if (value2 is object[,])
                return (object[,])value2;
            object[,] output = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
            output[1, 1] = value2;
            return output;
        }
    }
}
