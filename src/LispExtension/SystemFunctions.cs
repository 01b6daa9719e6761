/*
 * Exposes two Lisp functions over the Windows clipboard: one copies a string to the clipboard, and
 * one reads text back from it.
 */
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices.Core;


namespace LispExtension
{
    public class SystemFunctions
    {
        private TypedValue nil = new TypedValue((int)LispDataType.Nil);

        [LispFunction("gc-CopyToClipBoard")]
        public string CopyToClipBoard(ResultBuffer resbuf)
        {
            return resbuf.CatchApply((rb) =>
                {
                    // Requires exactly one string and returns it unchanged. Clipboard.SetText
                    // throws on an empty string, and CatchApply then shows that error.
                    var txt = resbuf.GetAsArray(1)[0].GetAsString();
                    Clipboard.SetText(txt);
                    return txt;
                }
            );
        }

        [LispFunction("gc-TextFromClipBoard")]
        public string GetClipboard(ResultBuffer resbuf)
        {
            return resbuf.CatchApply((rb) =>
                {
                    // A null buffer is the only way to call this with no arguments, so any
                    // non-null buffer means too many arguments.
                    if (resbuf != null)
                    {
                        throw new TooManyArgsException();
                    }
                    // When the clipboard holds no text, GetData returns null, so the function
                    // returns null rather than throwing.
                    return Clipboard.GetData(DataFormats.Text)?.ToString();
                }
            );
        }


    }
}
