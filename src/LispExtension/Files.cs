/*
 * Exposes gc-getfiledlg, which shows a Windows open-file dialog configured from LISP arguments and
 * returns the chosen file names.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace LispExtension
{
    public class Files
    {
        [LispFunction("gc-getfiledlg")]
        public static ResultBuffer GetFileDialog(ResultBuffer resbuf)
        {
            return LispFunctionHelpers.CatchApply(resbuf, rb =>
            {
                // Arguments: title, initial directory and filter, plus an optional fourth argument
                // that turns on multiple selection unless it is nil.
                var tvArray = LispFunctionHelpers.GetAsArray(rb, 3, 4);

                string flt = LispFunctionHelpers.GetAsString(tvArray[2]);
                bool multiselect = tvArray.Length == 4 && tvArray[3].TypeCode != (int)LispDataType.Nil;

                using (var dlg = new OpenFileDialog())
                {
                    dlg.Title = LispFunctionHelpers.GetAsString(tvArray[0]);
                    dlg.InitialDirectory = LispFunctionHelpers.GetAsString(tvArray[1]);
                    // An empty filter string falls back to a single all-files filter.
                    dlg.Filter = flt == "" ? "Tous (*.*)|*.*" : flt;
                    dlg.FilterIndex = 1;
                    dlg.Multiselect = multiselect;
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // With multiple selection every chosen name is returned as text, otherwise
                        // a single name; cancelling returns null.
                        if (multiselect)
                        {
                            return new ResultBuffer(dlg.FileNames.Select(f => new TypedValue((int)LispDataType.Text, f)).ToArray());
                        }
                        return new ResultBuffer(new TypedValue((int)LispDataType.Text, dlg.FileName));
                    }
                    return null;
                }
            });
        }
    }
}
