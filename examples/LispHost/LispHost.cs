// The host example: AutoCAD's part only. It loads LispExtension.dll as NETLOAD does, registers
// each [LispFunction] by its name, reads AutoLISP calls, turns their arguments into a
// ResultBuffer as AutoCAD does, calls the function and prints the result in AutoLISP notation.
// The drawing is the AutoCAD stand-in's working drawing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace LispHost
{
    public class LispHost
    {
        /// <summary>
        /// Keyed without regard to case, so (MyFunc 1) and (MYFUNC 1) reach the same delegate. A
        /// second attribute with the same global name overwrites the first entry rather than
        /// failing.
        /// </summary>
        private readonly Dictionary<string, Func<ResultBuffer, object>> functions =
            new Dictionary<string, Func<ResultBuffer, object>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Marks a bare name read by Read, so that it stays apart from a string with the same
        /// letters. Evaluate reads its Name to pick quote or handent, and AddValue accepts it only
        /// as T.
        /// </summary>
        private sealed class Symbol
        {
            public string Name;
        }

        /// <summary>Loads the plug-in and registers its LISP functions, one instance per class.</summary>
        public LispHost(string pluginPath)
        {
            // One object per class, made the first time one of its instance methods is registered
            // and then shared by all of them. State kept in fields by one function is therefore
            // seen by the others, and a class with only static functions is never constructed.
            var instances = new Dictionary<Type, object>();
            foreach (var type in Assembly.LoadFrom(pluginPath).GetTypes())
            {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                {
                    foreach (LispFunctionAttribute attribute in method.GetCustomAttributes(typeof(LispFunctionAttribute), false))
                    {
                        object target = null;
                        // For a static method target stays null, which Invoke ignores. On a miss
                        // TryGetValue leaves target null and the next line fills it.
                        if (!method.IsStatic && !instances.TryGetValue(type, out target))
                        {
                            // Needs a public parameterless constructor; otherwise the exception
                            // leaves this constructor and no host is made.
                            target = instances[type] = Activator.CreateInstance(type);
                        }
                        // The delegate keeps this pass's method and target, since both are fresh
                        // on each pass of the loops. A method carrying two attributes is
                        // registered under both names.
                        functions[attribute.GlobalName] = resbuf =>
                        {
                            try
                            {
                                return method.Invoke(target, new object[] { resbuf });
                            }
                            catch (TargetInvocationException e)
                            {
                                // Invoke wraps what the plug-in throws in a
                                // TargetInvocationException. Rethrowing the inner exception keeps
                                // its stack trace and lets Eval print the plug-in's own message
                                // instead of the wrapper's.
                                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                                // Throw never returns, but C# cannot tell, so this keeps the catch
                                // block ending in a throw.
                                throw;
                            }
                        };
                    }
                }
            }
        }

        /// <summary>Calls a function with a buffer made from the arguments, null when there are none.</summary>
        public object Call(string name, params object[] arguments)
        {
            Func<ResultBuffer, object> function;
            // The exception reaches Eval, which prints it as an error line.
            if (!functions.TryGetValue(name, out function))
            {
                throw new InvalidOperationException("fonction incorrecte: " + name);
            }
            var resbuf = new ResultBuffer();
            foreach (var argument in arguments)
            {
                AddValue(resbuf, argument);
            }
            // With no arguments the function gets null rather than an empty buffer, so a plug-in
            // function must test for null.
            return function(arguments.Length == 0 ? null : resbuf);
        }

        /// <summary>Evaluates one AutoLISP call and gives its result, or "; erreur: " and the message.</summary>
        public string Eval(string line)
        {
            try
            {
                int pos = 0;
                // Only the first datum is read and any text after it is ignored, so "(f 1) (g 2)"
                // calls only f.
                var call = Read(line, ref pos) as List<object>;
                if (call == null || call.Count == 0 || !(call[0] is Symbol))
                {
                    throw new InvalidOperationException("appel de fonction attendu");
                }
                // Arguments are evaluated left to right before the call; the plug-in sees only the
                // finished values.
                return Format(Call(((Symbol)call[0]).Name, call.Skip(1).Select(Evaluate).ToArray()));
            }
            catch (System.Exception e)
            {
                // Reader errors, unknown names and plug-in exceptions all become one output line,
                // so Main goes on with the next call.
                return "; erreur: " + e.Message;
            }
        }

        /// <summary>
        /// A recursive reader that gives a List&lt;object&gt; for a list, or a string, a long, a
        /// double, null for nil, or a Symbol. It leaves pos just past what it read.
        /// </summary>
        private static object Read(string text, ref int pos)
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
            // This is the one error the reader raises: "(f 1" ends inside the list loop, whose
            // next Read lands here.
            if (pos == text.Length)
            {
                throw new InvalidOperationException("parenthèse manquante");
            }
            char c = text[pos];
            if (c == '(')
            {
                pos++;
                var list = new List<object>();
                while (true)
                {
                    while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                    {
                        pos++;
                    }
                    if (pos < text.Length && text[pos] == ')')
                    {
                        pos++;
                        return list;
                    }
                    list.Add(Read(text, ref pos));
                }
            }
            if (c == '\'')
            {
                pos++;
                // 'x is read as (quote x), which Evaluate unwraps.
                return new List<object> { new Symbol { Name = "quote" }, Read(text, ref pos) };
            }
            if (c == '"')
            {
                var s = new StringBuilder();
                for (pos++; pos < text.Length && text[pos] != '"'; pos++)
                {
                    // A backslash takes the next character: n and t become newline and tab, and
                    // any other character is kept as is, so \" and \\ give " and \.
                    if (text[pos] == '\\' && ++pos < text.Length)
                    {
                        s.Append(text[pos] == 'n' ? '\n' : text[pos] == 't' ? '\t' : text[pos]);
                    }
                    else
                    {
                        s.Append(text[pos]);
                    }
                }
                // Steps over the closing quote.
                pos++;
                return s.ToString();
            }
            // Anything else is an atom running to whitespace or a parenthesis. A stray ")" gives
            // an empty atom, read as a Symbol with an empty name, which Eval then rejects.
            int start = pos;
            while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && text[pos] != '(' && text[pos] != ')')
            {
                pos++;
            }
            var atom = text.Substring(start, pos - start);
            long integer;
            double real;
            // Whole numbers are tried first, so "12" and "-5" are longs. "12.0", "1e3" and a whole
            // number too large for a long, such as 99999999999999999999, become doubles.
            if (long.TryParse(atom, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
            {
                return integer;
            }
            if (double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
            {
                return real;
            }
            // Only nil is special here; T is left as a Symbol for AddValue to recognize.
            return atom.Equals("nil", StringComparison.OrdinalIgnoreCase) ? null : new Symbol { Name = atom };
        }

        // An argument: an atom, a quoted datum or (handent "handle").
        private static object Evaluate(object expression)
        {
            // Only quote and handent are evaluated. Atoms, symbols included, pass through
            // unchanged, as does the empty list, since there are no variables to look up.
            var list = expression as List<object>;
            if (list == null || list.Count == 0)
            {
                return expression;
            }
            var name = (list[0] as Symbol)?.Name;
            if ("quote".Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return list[1];
            }
            if ("handent".Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                // The handle text is hexadecimal, so (handent "1A") looks up handle 26 in the
                // working drawing. The argument must evaluate to a string, or the cast throws.
                var handle = new Handle(Convert.ToInt64((string)Evaluate(list[1]), 16));
                return HostApplicationServices.WorkingDatabase.GetObjectId(false, handle, 0);
            }
            // Nested calls such as (+ 1 2) are not run; they end the whole call here with an
            // error.
            throw new InvalidOperationException("fonction non gérée par l'hôte: " + name);
        }

        // As AutoCAD: a whole number is an Int16 when it fits, a list of 2 or 3 numbers a point.
        private static void AddValue(ResultBuffer resbuf, object value)
        {
            // The order of tests matters: nil and the empty list come before other lists, and T
            // before other symbols. Lists of two or three numbers are taken as points before the
            // general list case.
            var list = value as List<object>;
            var symbol = value as Symbol;
            if (value == null || list != null && list.Count == 0)
            {
                resbuf.Add(new TypedValue((int)LispDataType.Nil));
            }
            else if (symbol != null && symbol.Name.Equals("T", StringComparison.OrdinalIgnoreCase))
            {
                resbuf.Add(new TypedValue((int)LispDataType.T_atom));
            }
            else if (value is string)
            {
                resbuf.Add(new TypedValue((int)LispDataType.Text, value));
            }
            else if (value is long || value is int || value is short)
            {
                // 32767 fits and goes in as Int16; 32768 goes in as Int32.
                long n = Convert.ToInt64(value);
                resbuf.Add(n >= short.MinValue && n <= short.MaxValue
                    ? new TypedValue((int)LispDataType.Int16, (short)n)
                    : new TypedValue((int)LispDataType.Int32, (int)n));
            }
            else if (value is double)
            {
                resbuf.Add(new TypedValue((int)LispDataType.Double, value));
            }
            else if (value is ObjectId)
            {
                resbuf.Add(new TypedValue((int)LispDataType.ObjectId, value));
            }
            else if (list != null && (list.Count == 2 || list.Count == 3) && list.All(v => v is long || v is double))
            {
                var xyz = list.Select(Convert.ToDouble).ToArray();
                resbuf.Add(xyz.Length == 2
                    ? new TypedValue((int)LispDataType.Point2d, new Point2d(xyz[0], xyz[1]))
                    : new TypedValue((int)LispDataType.Point3d, new Point3d(xyz)));
            }
            else if (list != null)
            {
                // A general list is flattened between ListBegin and ListEnd markers. The recursion
                // lets inner lists and points keep their own types.
                resbuf.Add(new TypedValue((int)LispDataType.ListBegin));
                foreach (var item in list)
                {
                    AddValue(resbuf, item);
                }
                resbuf.Add(new TypedValue((int)LispDataType.ListEnd));
            }
            else
            {
                // Reached by any symbol other than T and by values of any type not tested above.
                throw new InvalidOperationException("type d'argument non géré: " + (symbol != null ? symbol.Name : value));
            }
        }

        /// <summary>A result in AutoLISP notation: a buffer with one value as that value, with more as a list.</summary>
        public static string Format(object result)
        {
            // A buffer is walked with FormatValue, each call taking one value or a whole
            // ListBegin...ListEnd group. So [Int16 1, Int16 2] and [ListBegin, 1, 2, ListEnd] both
            // print as (1 2).
            var resbuf = result as ResultBuffer;
            if (resbuf != null)
            {
                var values = resbuf.AsArray();
                int pos = 0;
                var items = new List<string>();
                while (pos < values.Length)
                {
                    items.Add(FormatValue(values, ref pos));
                }
                // A buffer with no values prints nil, like an empty list.
                return items.Count == 0 ? "nil" : items.Count == 1 ? items[0] : "(" + string.Join(" ", items) + ")";
            }
            if (result is TypedValue)
            {
                int pos = 0;
                return FormatValue(new[] { (TypedValue)result }, ref pos);
            }
            if (result is string)
            {
                return Quote((string)result);
            }
            if (result is double)
            {
                return Real((double)result);
            }
            if (result is bool)
            {
                return (bool)result ? "T" : "nil";
            }
            // Whole numbers and other values print with the invariant culture.
            return result == null ? "nil" : Convert.ToString(result, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats the value at pos and moves pos past it, or past a whole nested group when the
        /// value is ListBegin.
        /// </summary>
        private static string FormatValue(TypedValue[] values, ref int pos)
        {
            var tv = values[pos++];
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.ListBegin:
                    var items = new List<string>();
                    while (pos < values.Length && values[pos].TypeCode != (short)LispDataType.ListEnd)
                    {
                        items.Add(FormatValue(values, ref pos));
                    }
                    // Steps over the ListEnd. If the buffer ends before one, pos goes one past its
                    // end, which still stops every caller's loop.
                    pos++;
                    return "(" + string.Join(" ", items) + ")";
                case LispDataType.Nil:
                case LispDataType.None:
                case LispDataType.Void:
                    return "nil";
                case LispDataType.T_atom:
                    return "T";
                case LispDataType.Text:
                    return Quote((string)tv.Value);
                case LispDataType.Double:
                case LispDataType.Angle:
                case LispDataType.Orientation:
                    return Real(Convert.ToDouble(tv.Value));
                case LispDataType.Int16:
                case LispDataType.Int32:
                    return Convert.ToString(tv.Value, CultureInfo.InvariantCulture);
                case LispDataType.Point2d:
                case LispDataType.Point3d:
                    return "(" + Coordinates(tv.Value) + ")";
                case LispDataType.ObjectId:
                    return "<Entity name: " + ((ObjectId)tv.Value).Handle + ">";
                default:
                    // A DXF group code, as entget gives it: (10 x y z) or (0 . "LINE").
                    var coordinates = Coordinates(tv.Value);
                    // Format is applied to the value, so a string prints quoted and a real with
                    // its decimal point, e.g. (40 . 2.5).
                    return "(" + tv.TypeCode + (coordinates != null ? " " + coordinates : " . " + Format(tv.Value)) + ")";
            }
        }

        private static string Coordinates(object value)
        {
            // A Point3d gives three coordinates and a Point2d two. Anything else gives null, which
            // makes FormatValue write a dotted pair.
            var xyz = value is Point3d ? ((Point3d)value).ToArray()
                : value is Point2d ? new[] { ((Point2d)value).X, ((Point2d)value).Y }
                : null;
            return xyz == null ? null : string.Join(" ", xyz.Select(Real));
        }

        private static string Real(double d)
        {
            // Uses six significant digits. 2.0 prints as "2" and gets ".0" added so it reads as a
            // real, while 1234567.0 prints as "1.23457E+06" and is kept as it is.
            var s = d.ToString("G6", CultureInfo.InvariantCulture);
            return s.Contains(".") || s.Contains("E") ? s : s + ".0";
        }

        private static string Quote(string s)
        {
            // Backslashes are doubled first, so the backslashes added for quotes and line breaks
            // are not doubled again; a"b prints as "a\"b".
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
        }

        /// <summary>Runs each argument, or else each line of standard input, as one AutoLISP call.</summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var host = new LispHost(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LispExtension.dll"));
            // Each command-line argument is one call. Without any, standard input is read lazily,
            // line by line, until it ends.
            var calls = args.Length > 0 ? args : ReadLines(Console.In);
            // Blank lines and lines starting with ; are skipped. A call cannot span lines, since
            // each line is evaluated on its own.
            foreach (var call in calls.Where(c => c.Trim() != "" && !c.TrimStart().StartsWith(";")))
            {
                Console.WriteLine(host.Eval(call));
            }
        }

        private static IEnumerable<string> ReadLines(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                yield return line;
            }
        }
    }
}
