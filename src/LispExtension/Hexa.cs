/*
 * Exposes three AutoLISP functions: hexadecimal text to a 32-bit integer, an integer back to
 * uppercase hexadecimal, and the file system name of a drive. Each function checks its argument
 * count and Lisp type by hand and raises the Lisp exception types on a mismatch. Any exception is
 * first shown to the user in an alert dialog and then rethrown, so the calling Lisp expression
 * still fails instead of getting a value.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.IO;
using System.Globalization;

namespace LispExtension
{
    public class Hexa
    {
        private TypedValue nil = new TypedValue((int)LispDataType.Nil);

        /// <summary>
        /// Takes exactly one string argument, parsed as bare hex digits with no "0x" prefix. For
        /// example, "FF" gives 255, and "FFFFFFFF" gives -1 because the digits are read as a
        /// two's-complement int.
        /// </summary>
        [LispFunction("gc-HexToInt")]
        public TypedValue Hex2Int(ResultBuffer resbuf)
        {
            try
            {
                // With no arguments the runtime passes a null buffer, so the null check is the
                // too-few-arguments case.
                if (resbuf == null)
                {
                    throw new TooFewArgsException();
                }
                TypedValue[] args = resbuf.AsArray();
                if (args.Length > 1)
                {
                    throw new TooManyArgsException();
                }
                else
                {
                    if (args[0].TypeCode != (short)LispDataType.Text)
                    {
                        throw new ArgumentTypeException("stringp", args[0]);
                    }
                    else
                    {
                        int decValue;
                        // TryParse returns false for a prefix, a non-hex character, or more than
                        // eight significant digits. For example, "123456789" overflows an int and
                        // goes to the exception below.
                        if (int.TryParse((string)args[0].Value, NumberStyles.HexNumber, null, out decValue))
                        {
                            return new TypedValue((int)LispDataType.Int32, decValue);
                        }
                        else
                        {
                            throw new LispException("chaîne hexadécimale non valide");
                        }
                    }
                }
            }
            catch (LispException e)
            {
                // The message is shown here because the rethrow alone would not display it to the
                // user; the rethrow keeps the Lisp call failing.
                Application.ShowAlertDialog(e.Message);
                throw;
            }
            catch (System.Exception e)
            {
                Application.ShowAlertDialog(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Takes exactly one 32-bit integer; a 16-bit Lisp integer fails the type check below.
        /// </summary>
        [LispFunction("gc-IntToHex")]
        public TypedValue Int2Hex(ResultBuffer resbuf)
        {
            try
            {
                if (resbuf == null)
                {
                    throw new TooFewArgsException();
                }
                TypedValue[] args = resbuf.AsArray();
                if (args.Length > 1)
                {
                    throw new TooManyArgsException();
                }
                else
                {
                    if (args[0].TypeCode != (short)LispDataType.Int32)
                    {
                        throw new ArgumentTypeException("fixnump", args[0]);
                    }
                    else
                    {
                        int decValue = (int)args[0].Value;
                        // The "x" format writes the two's-complement bits without leading zeros.
                        // For example, 255 gives "ff" and then "FF", and -1 gives "FFFFFFFF",
                        // which gc-HexToInt turns back into -1.
                        string hexStr = string.Format("{0:x}", decValue).ToUpper();                        
                        return new TypedValue((int)LispDataType.Text, hexStr);
                    }
                }
            }
            catch (LispException e)
            {
                Application.ShowAlertDialog(e.Message);
                throw;
            }
            catch (System.Exception e)
            {
                Application.ShowAlertDialog(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Takes a drive letter or root path such as "C" or "C:\" and returns the file system name,
        /// for example "NTFS".
        /// </summary>
        [LispFunction("gc-DriveFormat")]
        public TypedValue GetDriveFormat(ResultBuffer resbuf)
        {
            try
            {
                if (resbuf == null)
                {
                    throw new TooFewArgsException();
                }
                TypedValue[] args = resbuf.AsArray();
                if (args.Length > 1)
                {
                    throw new TooManyArgsException();
                }
                else
                {
                    if (args[0].TypeCode != (short)LispDataType.Text)
                    {
                        throw new ArgumentTypeException("stringp", args[0]);
                    }
                    else
                    {
                        // An invalid drive name makes the DriveInfo constructor throw, and a drive
                        // that is not ready makes reading DriveFormat throw. Both end in the
                        // general catch below.
                        var drv = new System.IO.DriveInfo((string)args[0].Value);
                        return new TypedValue((int)LispDataType.Text, drv.DriveFormat);
                    }
                }
            }
            catch (LispException e)
            {
                Application.ShowAlertDialog(e.Message);
                throw;
            }
            catch (System.Exception e)
            {
                Application.ShowAlertDialog(e.Message);
                throw;
            }
        }

    }
}
