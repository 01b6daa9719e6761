/*
 * Provides extension methods shared by the Lisp functions that unpack AutoLISP arguments.
 * GetAsArray checks how many values a ResultBuffer holds. The GetAs methods then turn each
 * TypedValue into a .NET value, raising ArgumentTypeException with a Lisp predicate name when the
 * type code does not match. GetListContent cuts a nested list out of the flat value array by depth
 * counting. CatchApply wraps a function body so that any exception is shown in an alert dialog
 * before it is rethrown to Lisp.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;

namespace LispExtension
{
    public static class LispFunctionHelpers
    {
        /// <summary>
        /// Accepts only a 16-bit Lisp integer; a 32-bit value is rejected rather than narrowed.
        /// </summary>
        public static short GetAsShort(this TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.Int16:
                   return (short)tv.Value;

                default:
                    throw new ArgumentTypeException("shortp", tv);
            }
        }

        public static int GetAsInteger(this TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.Int16:
                case LispDataType.Int32:
                    // Convert.ToInt32 unboxes either a boxed short or a boxed int, so both integer
                    // widths come back as int.
                    return Convert.ToInt32(tv.Value);

                default:
                    throw new ArgumentTypeException("fixnump", tv);
            }
        }

        /// <summary>
        /// Widens either integer width to double, so 3 becomes 3.0. The method accepts the same
        /// types as GetAsNumber.
        /// </summary>
        public static double GetAsDouble(this TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.Double:
                case LispDataType.Int16:
                case LispDataType.Int32:
                    return Convert.ToDouble(tv.Value);

                default:
                    throw new ArgumentTypeException("numberp", tv);
            }
        }

        public static double GetAsNumber(this TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.Double:
                case LispDataType.Int16:
                case LispDataType.Int32:
                    return Convert.ToDouble(tv.Value);

                default:
                    throw new ArgumentTypeException("numberp", tv);
            }
        }
        
        public static Point2d GetAsPoint2d(this TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.Point2d:
                    return (Point2d)tv.Value;
                default:
                    throw new ArgumentTypeException("point 2D", tv);
            }
        }

        public static Point3d GetAsPoint3d(this TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.Point3d:
                    return (Point3d)tv.Value;
                default:
                    throw new ArgumentTypeException("point 3D", tv);
            }
        }

        /// <summary>
        /// Accepts a 2D or a 3D point; a 2D point is lifted onto the XY plane with Z set to 0, so
        /// (1, 2) becomes (1, 2, 0).
        /// </summary>
        public static Point3d GetAsPoint(this TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.Point2d:
                    var p2d = (Point2d)tv.Value;
                    return new Point3d(p2d.X, p2d.Y, 0);
                case LispDataType.Point3d:
                    return (Point3d)tv.Value;
                default:
                    throw new ArgumentTypeException("point2D/3D", tv);
            }
        }

        public static string GetAsString(this TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.Text:
                    return (string)tv.Value;
                default:
                    throw new ArgumentTypeException("stringp", tv);
            }
        }

        public static ObjectId GetAsObjectId(this TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.ObjectId:
                    return (ObjectId)tv.Value;
                default:
                    throw new ArgumentTypeException("lentityp", tv);
            }
        }

        public static SelectionSet GetAsSelectionSet(this TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.SelectionSet:
                    return (SelectionSet)tv.Value;
                default:
                    throw new ArgumentTypeException("lselsetp", tv);
            }
        }

        /// <summary>
        /// Compares only the type code, so an empty list passed as nil also tests true here.
        /// </summary>
        public static bool IsNil(this TypedValue tv)
        {
            return tv.TypeCode == (short)LispDataType.Nil;
        }

        public static bool IsT(this TypedValue tv)
        {
            return tv.TypeCode == (short)LispDataType.T_atom;
        }

        /// <summary>
        /// Returns the items between the list opener at index and its matching closer, without the
        /// two markers. A nil argument gives an empty array.
        /// </summary>
        public static TypedValue[] GetListContent(this TypedValue[] args, int index)
        {
            if (args[index].IsNil())
            {
                return new TypedValue[0];
            }
            switch ((LispDataType)args[index].TypeCode)
            {
                case LispDataType.ListBegin:
                    // cnt is the open-list depth, and TakeWhile stops at the closer that brings it
                    // to zero. For example, [ListBegin, 1, ListBegin, 2, ListEnd, ListEnd, 3] at
                    // index 0 yields [1, ListBegin, 2, ListEnd]: the nested markers stay, and the
                    // trailing 3 is excluded.
                    int cnt = 1;
                    return args.Skip(index + 1).TakeWhile(tv =>
                    {
                        switch ((LispDataType)tv.TypeCode)
                        {
                            case LispDataType.ListBegin:
                                cnt++;
                                break;
                            case LispDataType.ListEnd:
                                cnt--;
                                break;
                        }
                        return cnt > 0;
                    }
                    ).ToArray();
                default:
                    throw new ArgumentTypeException("listp", args[index]);
            }
        }

        /// <summary>
        /// Accepts any number of arguments, including none, and returns an empty array for a null
        /// buffer.
        /// </summary>
        public static TypedValue[] GetAsArray(this ResultBuffer resbuf)
        {
            return GetAsArray(resbuf, 0, Int32.MaxValue);
        }

        /// <summary>
        /// Requires exactly length arguments.
        /// </summary>
        public static TypedValue[] GetAsArray(this ResultBuffer resbuf, int length)
        {
            return GetAsArray(resbuf, length, length);
        }

        public static TypedValue[] GetAsArray(this ResultBuffer resbuf, int minLength, int maxLength)
        {
            if (minLength < 0)
            {
                throw new ArgumentOutOfRangeException("minLength", "minLength must be greater than or equal to 0");
            }
            if (maxLength < minLength)
            {
                throw new ArgumentOutOfRangeException("maxLength", "maxLength must be greater than or equal to minLength");
            }
            // A null buffer means the Lisp call had no arguments, which is valid only when
            // minLength is 0.
            if (resbuf == null)
            {
                if (minLength != 0)
                {
                    throw new TooFewArgsException();
                }
                else
                {
                    return new TypedValue[0];
                }
            }
            var args = resbuf.AsArray();
            if (args.Length < minLength)
            {
                throw new TooFewArgsException();
            }
            else if (args.Length > maxLength)
            {
                throw new TooManyArgsException();
            }
            else
            {
                return args;
            }
        }

        /// <summary>
        /// Runs func and returns its result unchanged. On any exception it shows the message in an
        /// alert dialog and rethrows with the original stack, so callers need no try/catch of their
        /// own.
        /// </summary>
        public static T CatchApply<T>(this ResultBuffer resbuf, Func<ResultBuffer, T> func)
        {
            try
            {
                return func(resbuf);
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
