/*
 * Exposes gc-XlRead and gc-XlWrite, which move tabular data between Excel workbooks and LISP lists
 * through the ExcelStream reader and writer. Reading returns one list per row, and writing takes
 * nested lists and turns each closing list marker into a new row. Both check the path's extension,
 * case-insensitively, before touching the file, and pass a null sheet name when none is given.
 */
using System;
using System.IO;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Talraria.ExcelStream;

namespace LispExtension
{
    public class ExcelFunctions
    {
        /// <summary>
        /// Arguments: a path ending in .xls or .xlsx and an optional sheet name; a missing file
        /// raises a LispException before the reader is created.
        /// </summary>
        [LispFunction("gc-XlRead")]
        public ResultBuffer ExcelRead(ResultBuffer resbuf)
        {
            return LispFunctionHelpers.CatchApply(resbuf, rb =>
            {
                var args = LispFunctionHelpers.GetAsArray(rb, 1, 2);
                string path = LispFunctionHelpers.GetAsString(args[0]);
                if (!path.EndsWith(".xls", StringComparison.CurrentCultureIgnoreCase)
                    && !path.EndsWith(".xlsx", StringComparison.CurrentCultureIgnoreCase))
                {
                    throw new LispException(string.Format("le fichier {0} n'est pas un fichier Excel valide\n",
                        path));
                }
                if (!File.Exists(path))
                {
                    throw new LispException(string.Format("le fichier {0} est introuvable\n", path));
                }
                string sheet = null;
                if (args.Length == 2)
                {
                    sheet = LispFunctionHelpers.GetAsString(args[1]);
                }

                var resu = new ResultBuffer();
                using (var xlr = new ExcelReader(path, sheet))
                {
                    // Rows are read until the reader reports the end of the stream, and each row
                    // becomes its own list.
                    while (!xlr.StreamEnded)
                    {
                        resu.Add(new TypedValue((int)LispDataType.ListBegin));
                        foreach (var x in xlr.ReadLine())
                        {
                            // Cell mapping: null becomes nil, a Double stays a real, and any other
                            // value is written as its ToString text.
                            if (x == null)
                            {
                                resu.Add(new TypedValue((int)LispDataType.Nil));
                            }
                            else
                            {
                                if (x is Double)
                                {
                                    resu.Add(new TypedValue((int)LispDataType.Double, x));
                                }
                                else
                                {
                                    resu.Add(new TypedValue((int)LispDataType.Text, x.ToString()));
                                }
                            }
                        }
                        resu.Add(new TypedValue((int)LispDataType.ListEnd));
                    }
                }
                return resu;
            });
        }

        /// <summary>
        /// Arguments: a path, a sheet name or nil, then at least one list of rows; returns T after
        /// the workbook is saved.
        /// </summary>
        [LispFunction("gc-XlWrite")]
        public TypedValue ExcelWrite(ResultBuffer resbuf)
        {
            return LispFunctionHelpers.CatchApply(resbuf, rb =>
            {
                var args = LispFunctionHelpers.GetAsArray(rb, 3, Int32.MaxValue);

                if (args[0].TypeCode != (int)LispDataType.Text)
                {
                    throw new ArgumentTypeException("stringp", args[0]);
                }

                string path = LispFunctionHelpers.GetAsString(args[0]);
                if (!path.EndsWith(".xls", StringComparison.CurrentCultureIgnoreCase)
                    && !path.EndsWith(".xlsx", StringComparison.CurrentCultureIgnoreCase))
                {
                    throw new LispException(string.Format("le fichier '{0}' n'est pas un fichier Excel valide\n",
                        path));
                }

                string sheet = null;
                if (args[1].TypeCode == (int)LispDataType.Text)
                {
                    sheet = (string)args[1].Value;
                }
                else
                {
                    if (args[1].TypeCode != (int)LispDataType.Nil)
                    {
                        throw new ArgumentTypeException("stringp", args[1]);
                    }
                }

                // An empty sheet name is handled the same as nil.
                if (sheet == string.Empty)
                {
                    sheet = null;
                }

                if (args[2].TypeCode != (int)LispDataType.ListBegin)
                {
                    throw new ArgumentTypeException("listp", args[2]);
                }

                // The argument buffer is flat, so nesting is read from markers: ListBegin is
                // skipped and each ListEnd starts a new row, while the loop bound excludes the
                // last element, the ListEnd closing the outer list. For ("f.xlsx" nil ((1 2) (3
                // 4))), the markers at indexes 6 and 10 end the rows 1 2 and 3 4, and index 11 is
                // never visited.
                using (var xlw = new ExcelWriter(path, sheet))
                {
                    for (int i = 2; i < args.Length - 1; i++)
                    {
                        if (args[i].TypeCode != (int)LispDataType.ListBegin)
                        {
                            if (args[i].TypeCode == (int)LispDataType.ListEnd)
                            {
                                xlw.NewLine();
                            }
                            else if (args[i].TypeCode == (int)LispDataType.Point2d)
                            {
                                var pt2d = (Point2d)(args[i].Value);
                                xlw.Write(pt2d.X);
                                xlw.Write(pt2d.Y);
                            }
                            else if (args[i].TypeCode == (int)LispDataType.Point3d)
                            {
                                var pt = (Point3d)(args[i].Value);
                                xlw.Write(pt.X);
                                xlw.Write(pt.Y);
                                xlw.Write(pt.Z);
                            }
                            else
                            {
                                // Any other atom is passed to Write as its raw value.
                                xlw.Write(args[i].Value);
                            }
                        }
                    }
                    xlw.Save();
                    return new TypedValue((int)LispDataType.T_atom);
                }
            });
        }
    }
}
