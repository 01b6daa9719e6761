/*
 * Exposes gc-getfolderdlg, which shows a folder browser rooted at the desktop and returns the
 * chosen path, or null when the dialog is not confirmed.
 */
using System;
using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace LispExtension
{
    public class Folder
    {
        [LispFunction("gc-getfolderdlg")]
        public static string GetFolder(ResultBuffer resbuf)
        {
            return LispFunctionHelpers.CatchApply(resbuf, rb =>
            {
                // Arguments: description text and initially selected path, plus an optional third
                // argument that shows the new-folder button unless it is nil.
                var tvArray = LispFunctionHelpers.GetAsArray(rb, 2, 3);

                bool newFolderButton =
                    tvArray.Length == 3 && tvArray[2].TypeCode != (int)LispDataType.Nil;

                string description = LispFunctionHelpers.GetAsString(tvArray[0]);
                string selectedPath = LispFunctionHelpers.GetAsString(tvArray[1]);

                using (var dlg = new FolderBrowserDialog())
                {
                    dlg.Description = description;
                    dlg.ShowNewFolderButton = newFolderButton;
                    // With the desktop as root, the whole desktop tree can be browsed.
                    dlg.RootFolder = Environment.SpecialFolder.Desktop;
                    dlg.SelectedPath = selectedPath;
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        return dlg.SelectedPath;
                    }
                    return null;
                }
            });
        }
    }
}
