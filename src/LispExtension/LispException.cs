/*
 * Defines the exceptions the LISP functions throw, each with a French message: a general one, too
 * few arguments, too many arguments and wrong argument type.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace LispExtension
{
    public class LispException : System.Exception
    {
        public LispException(string msg) : base(msg) { }
    }

    public class TooFewArgsException : LispException
    {
        public TooFewArgsException() : base("Nombre d'arguments insuffisant") { }
    }

    public class TooManyArgsException : LispException
    {
        public TooManyArgsException() : base("Nombre d'arguments trop important") { }
    }

    public class ArgumentTypeException : LispException
    {
        /// <summary>
        /// The message pairs the expected predicate name with the offending value, printing nil for
        /// a nil argument.
        /// </summary>
        public ArgumentTypeException(string s, TypedValue tv) :
            base(string.Format("Type d'argument incorrect: {0} {1}", s, tv.TypeCode == (int)LispDataType.Nil ? "nil" : tv.Value))
        { }
    }
}
