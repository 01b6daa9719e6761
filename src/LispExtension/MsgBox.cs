/*
 * Exposes a Lisp function that shows a Windows Forms message box and returns the clicked button as
 * an integer DialogResult value.
 */
using System.Windows.Forms;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace LispExtension
{
    public class MsgBox
    {            
        [LispFunction("gc-msgbox")]
        public int ShowMessageBox(ResultBuffer resbuf)
        {
            return resbuf.CatchApply((rb) =>
            {
                // One to four arguments: text, then caption, then button set, then icon. The last
                // two are passed as integer enum values, for example buttons 4 for YesNo, and the
                // result is 6 for Yes or 7 for No.
                var args = rb.GetAsArray(1, 4);
                switch (args.Length)
                {
                    case 1:
                        return (int)MessageBox.Show(args[0].GetAsString());
                    case 2:
                        return (int)MessageBox.Show(args[0].GetAsString(), args[1].GetAsString());
                    case 3:
                        return (int)MessageBox.Show(args[0].GetAsString(), args[1].GetAsString(), (MessageBoxButtons)args[2].GetAsInteger());
                    default:
                        return (int)MessageBox.Show(args[0].GetAsString(), args[1].GetAsString(), (MessageBoxButtons)args[2].GetAsInteger(), (MessageBoxIcon)args[3].GetAsInteger());
                }
            }
            );
        }
    }
}
