// Stand-in for AutoCAD's managed API (Runtime, ApplicationServices, EditorInput, Colors): AutoCAD
// cannot run here. It holds only the names the plug-in and its host call, with AutoCAD's
// signatures and values, so the plug-in compiles unchanged against it and against AutoCAD.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// Mirrors the AutoCAD runtime, colour and application types, with system variables and the
    /// active drawing read from in-memory state instead of a running AutoCAD session.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    public enum LispDataType
    {
        None = 5000,
        Double = 5001,
        Point2d = 5002,
        Int16 = 5003,
        Angle = 5004,
        Text = 5005,
        ObjectId = 5006,
        SelectionSet = 5007,
        Orientation = 5008,
        Point3d = 5009,
        Int32 = 5010,
        Void = 5014,
        ListBegin = 5016,
        ListEnd = 5017,
        DottedPair = 5018,
        Nil = 5019,
        DxfGroup0 = 5020,
        T_atom = 5021
    }

    public enum ErrorStatus
    {
        OK = 0,
        InvalidInput = 5,
        NullObjectId = 15,
        KeyNotFound = 21,
        WasErased = 84,
        NotOpenForWrite = 82,
        OnLockedLayer = 111
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base("e" + errorStatus)
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; }
    }

    public abstract class RXObject : IDisposable
    {
        private static readonly Dictionary<Type, RXClass> classes = new Dictionary<Type, RXClass>();

        /// <summary>One RXClass per type, its parent that of the base type.</summary>
        public static RXClass GetClass(Type type)
        {
            lock (classes)
            {
                RXClass rx;
                if (!classes.TryGetValue(type, out rx))
                {
                    var parent = type.BaseType != null && typeof(RXObject).IsAssignableFrom(type.BaseType) ? GetClass(type.BaseType) : null;
                    rx = new RXClass(type, parent);
                    classes[type] = rx;
                }
                return rx;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas in AutoCAD it releases the native object that
        /// the managed wrapper holds.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    public class RXClass : RXObject
    {
        // Classes whose DXF and ObjectARX names are not the upper-cased and "AcDb"-prefixed type name.
        private static readonly Dictionary<string, string[]> names = new Dictionary<string, string[]>
        {
            { "Solid3d", new[] { "3DSOLID", "AcDb3dSolid" } },
            { "DBText", new[] { "TEXT", "AcDbText" } },
            { "BlockReference", new[] { "INSERT", "AcDbBlockReference" } }
        };

        internal RXClass(Type type, RXClass parent)
        {
            string[] known;
            names.TryGetValue(type.Name, out known);
            DxfName = known != null ? known[0] : type.Name.ToUpperInvariant();
            Name = known != null ? known[1] : "AcDb" + type.Name;
            MyParent = parent;
        }

        public string Name { get; }
        public string DxfName { get; }
        public RXClass MyParent { get; }

        public bool IsDerivedFrom(RXClass other)
        {
            for (var c = this; c != null; c = c.MyParent)
            {
                if (c == other)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public abstract class SelectionSet
    {
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByBlock = 193,
        ByLayer = 192,
        ByColor = 194,
        ByAci = 195,
        None = 200
    }

    public sealed class Color
    {
        private Color(ColorMethod method)
        {
            ColorMethod = method;
        }

        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; private set; }
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }
        public string ColorName { get; private set; }
        public string BookName { get; private set; }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            return new Color(colorMethod) { ColorIndex = colorIndex };
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color(ColorMethod.ByColor) { Red = red, Green = green, Blue = blue };
        }

        public static Color FromNames(string colorName, string bookName)
        {
            return new Color(ColorMethod.ByColor) { ColorName = colorName, BookName = bookName };
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>The version of a current AutoCAD (2025).</summary>
        public static Version Version { get; } = new Version(25, 0);

        /// <summary>Writes the message to the console instead of showing a modal alert.</summary>
        public static void ShowAlertDialog(string message)
        {
            Console.Error.WriteLine(message);
        }

        public static object GetSystemVariable(string name)
        {
            object value;
            if (!DocumentManager.MdiActiveDocument.Database.SystemVariables.TryGetValue(name, out value))
            {
                throw new ArgumentException("eInvalidInput", name);
            }
            return value;
        }

        public static void SetSystemVariable(string name, object value)
        {
            GetSystemVariable(name);
            // This stub stores any value of any type under any known name, while AutoCAD refuses
            // writes to read-only system variables and values of the wrong type or out of range.
            DocumentManager.MdiActiveDocument.Database.SystemVariables[name] = value;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static Version Version => Core.Application.Version;

        public static void ShowAlertDialog(string message)
        {
            Core.Application.ShowAlertDialog(message);
        }

        public static object GetSystemVariable(string name)
        {
            return Core.Application.GetSystemVariable(name);
        }

        public static void SetSystemVariable(string name, object value)
        {
            Core.Application.SetSystemVariable(name, value);
        }
    }

    public class Document
    {
        internal Document(Database database)
        {
            Database = database;
        }

        public Database Database { get; }
    }

    /// <summary>The open drawings; the active one is the working database.</summary>
    public class DocumentCollection
    {
        private Document active;

        internal DocumentCollection()
        {
            MdiActiveDocument = Add(null);
        }

        public Document MdiActiveDocument
        {
            get { return active; }
            set
            {
                active = value;
                HostApplicationServices.WorkingDatabase = value.Database;
            }
        }

        /// <summary>Opens a new drawing. There are no templates here: it is AutoCAD's default drawing.</summary>
        public Document Add(string templateFileName)
        {
            return new Document(new Database(true, false));
        }
    }
}
