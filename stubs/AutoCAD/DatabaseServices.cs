// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices: AutoCAD cannot run here. A plain drawing
// database in memory with the tables, dictionaries and entities that the plug-in reads, under
// AutoCAD's names and signatures. Changes apply at once: a transaction that is not committed
// does not undo them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct TypedValue
    {
        public TypedValue(int typeCode) : this(typeCode, null)
        {
        }

        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }

        public override string ToString()
        {
            return "(" + TypeCode + "," + Value + ")";
        }
    }

    public class ResultBuffer : IEnumerable, IDisposable
    {
        private readonly List<TypedValue> values = new List<TypedValue>();

        public ResultBuffer()
        {
        }

        public ResultBuffer(params TypedValue[] values)
        {
            this.values.AddRange(values);
        }

        public void Add(TypedValue value)
        {
            values.Add(value);
        }

        public TypedValue[] AsArray()
        {
            return values.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return values.GetEnumerator();
        }

        /// <summary>
        /// Does nothing in this stub; AutoCAD's ResultBuffer frees its native memory on Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString()
        {
            return Value.ToString("X");
        }
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        internal readonly DBObject Object;

        internal ObjectId(DBObject obj)
        {
            Object = obj;
        }

        public static ObjectId Null => new ObjectId();
        public bool IsNull => Object == null;
        public bool IsErased => Object != null && Object.IsErased;
        public Database Database => Object?.Database;
        public Handle Handle => Object == null ? new Handle() : Object.Handle;
        public RXClass ObjectClass => RXObject.GetClass(Object.GetType());

        /// <summary>
        /// The mode is ignored here, and the object is returned without any transaction; AutoCAD
        /// opens it in the given mode through the top transaction.
        /// </summary>
        public DBObject GetObject(OpenMode mode)
        {
            return Object;
        }

        public bool Equals(ObjectId other)
        {
            return ReferenceEquals(Object, other.Object);
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && Equals((ObjectId)obj);
        }

        public override int GetHashCode()
        {
            return Object == null ? 0 : Object.Handle.Value.GetHashCode();
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return "(" + Handle + ")";
        }
    }

    public class ObjectIdCollection : Collection<ObjectId>
    {
        public ObjectIdCollection()
        {
        }

        public ObjectIdCollection(ObjectId[] ids) : base(ids.ToList())
        {
        }
    }

    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2
    }

    public enum DxfCode
    {
        Start = 0,
        Text = 1,
        XCoordinate = 10,
        Real = 40,
        Angle = 50,
        Int16 = 70,
        SubclassMarker = 100,
        NormalX = 210
    }

    public enum LineWeight
    {
        ByLineWeightDefault = -3,
        ByBlock = -2,
        ByLayer = -1,
        LineWeight000 = 0,
        LineWeight005 = 5,
        LineWeight009 = 9,
        LineWeight013 = 13,
        LineWeight015 = 15,
        LineWeight018 = 18,
        LineWeight020 = 20,
        LineWeight025 = 25,
        LineWeight030 = 30,
        LineWeight035 = 35,
        LineWeight040 = 40,
        LineWeight050 = 50,
        LineWeight053 = 53,
        LineWeight060 = 60,
        LineWeight070 = 70,
        LineWeight080 = 80,
        LineWeight090 = 90,
        LineWeight100 = 100,
        LineWeight106 = 106,
        LineWeight120 = 120,
        LineWeight140 = 140,
        LineWeight158 = 158,
        LineWeight200 = 200,
        LineWeight211 = 211
    }

    public static class HostApplicationServices
    {
        private static Database working;

        /// <summary>The active document's drawing, a new one at start.</summary>
        public static Database WorkingDatabase
        {
            get { return working ?? ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database; }
            set { working = value; }
        }
    }

    public class Database
    {
        // What AutoCAD never purges, whatever references it.
        private static readonly string[] reserved =
        {
            "0", "Defpoints", "ByLayer", "ByBlock", "Continuous", "Standard", "ACAD", "Normal", "Global", "1:1"
        };

        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        private long nextHandle = 1;

        /// <summary>
        /// noDocument is ignored in this stub.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager();
            SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "PSTYLEMODE", (short)1 } };
            if (!buildDefaultDrawing)
            {
                return;
            }
            BlockTableId = Register(new BlockTable(), ObjectId.Null);
            LayerTableId = Register(new LayerTable(), ObjectId.Null);
            LinetypeTableId = Register(new LinetypeTable(), ObjectId.Null);
            TextStyleTableId = Register(new TextStyleTable(), ObjectId.Null);
            DimStyleTableId = Register(new DimStyleTable(), ObjectId.Null);
            RegAppTableId = Register(new RegAppTable(), ObjectId.Null);
            NamedObjectsDictionaryId = Register(new DBDictionary(), ObjectId.Null);

            var linetypes = (LinetypeTable)LinetypeTableId.Object;
            linetypes.Add(new LinetypeTableRecord { Name = "ByBlock" });
            linetypes.Add(new LinetypeTableRecord { Name = "ByLayer" });
            Celtype = linetypes["ByLayer"];
            var continuous = linetypes.Add(new LinetypeTableRecord { Name = "Continuous" });
            Clayer = ((LayerTable)LayerTableId.Object).Add(new LayerTableRecord { Name = "0", LinetypeObjectId = continuous });
            Textstyle = ((TextStyleTable)TextStyleTableId.Object).Add(new TextStyleTableRecord { Name = "Standard" });
            Dimstyle = ((DimStyleTable)DimStyleTableId.Object).Add(new DimStyleTableRecord { Name = "Standard" });
            ((RegAppTable)RegAppTableId.Object).Add(new RegAppTableRecord { Name = "ACAD" });
            var blocks = (BlockTable)BlockTableId.Object;
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });

            var nod = (DBDictionary)NamedObjectsDictionaryId.Object;
            nod.SetAt("ACAD_GROUP", new DBDictionary());
            nod.SetAt("ACAD_VISUALSTYLE", new DBDictionary());
            AddDictionary(nod, "ACAD_MLEADERSTYLE", "Standard", new MLeaderStyle());
            AddDictionary(nod, "ACAD_MLINESTYLE", "Standard", new MlineStyle());
            AddDictionary(nod, "ACAD_TABLESTYLE", "Standard", new TableStyle());
            AddDictionary(nod, "ACAD_PLOTSTYLENAME", "Normal", new PlaceHolder());
            AddDictionary(nod, "ACAD_SCALELIST", "1:1", new AnnotationScale());
            var materials = (DBDictionary)AddDictionary(nod, "ACAD_MATERIAL", "ByBlock", new Material()).Object;
            materials.SetAt("ByLayer", new Material());
            materials.SetAt("Global", new Material());
        }

        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId LinetypeTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public ObjectId DimStyleTableId { get; }
        public ObjectId RegAppTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public ObjectId Clayer { get; set; }
        public ObjectId Celtype { get; set; }
        public ObjectId Textstyle { get; set; }
        public ObjectId Dimstyle { get; set; }
        public TransactionManager TransactionManager { get; }
        internal Dictionary<string, object> SystemVariables { get; }

        private static ObjectId AddDictionary(DBDictionary nod, string key, string entry, DBObject value)
        {
            var dict = new DBDictionary();
            var id = nod.SetAt(key, dict);
            dict.SetAt(entry, value);
            return id;
        }

        internal ObjectId Register(DBObject obj, ObjectId ownerId)
        {
            obj.Database = this;
            obj.OwnerId = ownerId;
            obj.Handle = new Handle(nextHandle++);
            objects[obj.Handle.Value] = obj;
            return obj.ObjectId;
        }

        /// <summary>
        /// createIfNotFound and xRefId are ignored here, and only handles registered in this
        /// database are found.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int xRefId)
        {
            DBObject obj;
            if (!objects.TryGetValue(objHandle.Value, out obj))
            {
                throw new AcException(ErrorStatus.KeyNotFound);
            }
            return obj.ObjectId;
        }

        /// <summary>
        /// Takes out of ids what a live object references and what AutoCAD never purges (the
        /// reserved names, the current layer, linetype and styles, the layouts' blocks).
        /// </summary>
        public void Purge(ObjectIdCollection ids)
        {
            var used = new HashSet<ObjectId> { Clayer, Celtype, Textstyle, Dimstyle };
            foreach (var obj in objects.Values.Where(o => o.IsLive))
            {
                used.UnionWith(obj.References);
            }
            foreach (var id in ids.ToArray())
            {
                var btr = id.Object as BlockTableRecord;
                if (used.Contains(id) || reserved.Contains(id.Object.KeyName, StringComparer.OrdinalIgnoreCase) || btr != null && btr.IsLayout)
                {
                    ids.Remove(id);
                }
            }
        }

        public ObjectId AttachXref(string fileName, string blockName)
        {
            return ((BlockTable)BlockTableId.Object).Add(new BlockTableRecord { Name = blockName, PathName = fileName });
        }

        public void DetachXref(ObjectId xrefId)
        {
            xrefId.Object.IsWriteEnabled = true;
            xrefId.Object.Erase();
        }
    }

    public class TransactionManager
    {
        internal TransactionManager()
        {
        }

        public Transaction StartTransaction()
        {
            return new Transaction();
        }

        public Transaction StartOpenCloseTransaction()
        {
            return new Transaction();
        }
    }

    public class Transaction : IDisposable
    {
        private readonly List<DBObject> opened = new List<DBObject>();

        internal Transaction()
        {
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return GetObject(id, mode, false);
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.IsNull)
            {
                throw new AcException(ErrorStatus.NullObjectId);
            }
            if (id.IsErased && !openErased)
            {
                throw new AcException(ErrorStatus.WasErased);
            }
            var obj = id.Object;
            if (mode == OpenMode.ForWrite)
            {
                obj.UpgradeOpen();
            }
            opened.Add(obj);
            return obj;
        }

        /// <summary>
        /// The add argument is ignored here; the object is only tracked so that Dispose clears its
        /// write flag.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            opened.Add(obj);
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
            foreach (var obj in opened)
            {
                obj.IsWriteEnabled = false;
            }
        }
    }

    public abstract class DBObject : RXObject
    {
        public Database Database { get; internal set; }
        public ObjectId OwnerId { get; internal set; }
        public Handle Handle { get; internal set; }
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);
        public bool IsErased { get; private set; }
        public bool IsWriteEnabled { get; internal set; }

        internal bool IsLive => !IsErased && (OwnerId.IsNull || OwnerId.Object.IsLive);

        // The objects it points to, which Database.Purge keeps.
        internal virtual IEnumerable<ObjectId> References => Enumerable.Empty<ObjectId>();

        // The name it is kept under in its table or dictionary.
        internal virtual string KeyName => OwnerId.Object is DBDictionary
            ? ((DBDictionary)OwnerId.Object).Cast<DBDictionaryEntry>().FirstOrDefault(e => e.Value == ObjectId).Key
            : null;

        public virtual void UpgradeOpen()
        {
            IsWriteEnabled = true;
        }

        public void DowngradeOpen()
        {
            IsWriteEnabled = false;
        }

        public void Erase()
        {
            Erase(true);
        }

        public void Erase(bool erasing)
        {
            AssertWriteEnabled();
            IsErased = erasing;
        }

        protected void AssertWriteEnabled()
        {
            if (Database != null && !IsWriteEnabled)
            {
                throw new AcException(ErrorStatus.NotOpenForWrite);
            }
        }

        protected ObjectId Lookup(ObjectId tableId, string name)
        {
            var table = Database == null ? null : (SymbolTable)tableId.Object;
            return table != null && table.Has(name) ? table[name] : ObjectId.Null;
        }
    }

    public class DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public ObjectId Value { get; }
    }

    public class DBDictionary : DBObject, IEnumerable
    {
        private readonly Dictionary<string, DBObject> entries = new Dictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string entryName)
        {
            DBObject obj;
            return entries.TryGetValue(entryName, out obj) && !obj.IsErased;
        }

        public ObjectId GetAt(string entryName)
        {
            if (!Contains(entryName))
            {
                throw new AcException(ErrorStatus.KeyNotFound);
            }
            return entries[entryName].ObjectId;
        }

        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            entries[searchKey] = newValue;
            return Database.Register(newValue, ObjectId);
        }

        public IEnumerator GetEnumerator()
        {
            return entries.Where(e => !e.Value.IsErased).Select(e => new DBDictionaryEntry(e.Key, e.Value.ObjectId)).ToList().GetEnumerator();
        }
    }

    public class MLeaderStyle : DBObject
    {
    }

    public class MlineStyle : DBObject
    {
    }

    public class TableStyle : DBObject
    {
    }

    public class PlaceHolder : DBObject
    {
    }

    public class Material : DBObject
    {
    }

    public class AnnotationScale : DBObject
    {
    }

    public class Group : DBObject
    {
        private readonly List<ObjectId> entities = new List<ObjectId>();

        /// <summary>
        /// description and selectable are ignored here, while AutoCAD's Group keeps them.
        /// </summary>
        public Group(string description, bool selectable)
        {
        }

        public int NumEntities => entities.Count(id => id.Object.IsLive);

        public void Append(ObjectId id)
        {
            entities.Add(id);
        }
    }

    public abstract class SymbolTable : DBObject, IEnumerable
    {
        private readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();

        private SymbolTableRecord Find(string key)
        {
            return records.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
        }

        public bool Has(string key)
        {
            return Find(key) != null;
        }

        public ObjectId this[string key]
        {
            get
            {
                var record = Find(key);
                if (record == null)
                {
                    throw new AcException(ErrorStatus.KeyNotFound);
                }
                return record.ObjectId;
            }
        }

        public ObjectId Add(SymbolTableRecord value)
        {
            records.Add(value);
            return Database.Register(value, ObjectId);
        }

        public IEnumerator GetEnumerator()
        {
            return records.Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator();
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }

        internal override string KeyName => Name;
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
    }

    public class LinetypeTable : SymbolTable
    {
    }

    public class TextStyleTable : SymbolTable
    {
    }

    public class DimStyleTable : SymbolTable
    {
    }

    public class RegAppTable : SymbolTable
    {
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
    }

    public class DimStyleTableRecord : SymbolTableRecord
    {
    }

    public class RegAppTableRecord : SymbolTableRecord
    {
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public bool IsShapeFile { get; set; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        private readonly List<Entity> entities = new List<Entity>();

        public bool IsLayout => Name.StartsWith(ModelSpace, StringComparison.OrdinalIgnoreCase) || Name.StartsWith(PaperSpace, StringComparison.OrdinalIgnoreCase);
        public string PathName { get; set; } = "";
        /// <summary>
        /// Both are judged here only from PathName and from a "|" in the name, while AutoCAD reads
        /// them from the record's xref state.
        /// </summary>
        public bool IsFromExternalReference => PathName != "";
        public bool IsDependent => Name.Contains("|");

        public ObjectId AppendEntity(Entity entity)
        {
            entities.Add(entity);
            return Database.Register(entity, ObjectId);
        }

        public IEnumerator GetEnumerator()
        {
            return entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToList().GetEnumerator();
        }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        private readonly Dictionary<ObjectId, LayerViewportProperties> overrides = new Dictionary<ObjectId, LayerViewportProperties>();
        private bool isLocked;

        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                AssertWriteEnabled();
                isLocked = value;
            }
        }

        /// <summary>
        /// Unlike IsLocked, these setters don't check write access here; AutoCAD's throw when the
        /// record is open only for read.
        /// </summary>
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public ObjectId LinetypeObjectId { get; set; }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
        public string PlotStyleName { get; set; } = "Normal";

        internal override IEnumerable<ObjectId> References => new[] { LinetypeObjectId };

        /// <summary>The layer's properties in that viewport, kept by the layer.</summary>
        public LayerViewportProperties GetViewportOverrides(ObjectId viewportId)
        {
            LayerViewportProperties properties;
            if (!overrides.TryGetValue(viewportId, out properties))
            {
                properties = new LayerViewportProperties(this);
                overrides[viewportId] = properties;
            }
            return properties;
        }
    }

    public class LayerViewportProperties
    {
        private readonly LayerTableRecord layer;
        private Color color;
        private ObjectId? linetype;
        private LineWeight? lineWeight;
        private string plotStyleName;

        internal LayerViewportProperties(LayerTableRecord layer)
        {
            this.layer = layer;
        }

        public bool IsColorOverridden => color != null;
        public bool IsLinetypeOverridden => linetype != null;
        public bool IsLineWeightOverridden => lineWeight != null;
        public bool IsPlotStyleOverridden => plotStyleName != null;

        public Color Color
        {
            get { return color ?? layer.Color; }
            set { color = value; }
        }

        public ObjectId LinetypeObjectId
        {
            get { return linetype ?? layer.LinetypeObjectId; }
            set { linetype = value; }
        }

        public LineWeight LineWeight
        {
            get { return lineWeight ?? layer.LineWeight; }
            set
            {
                if (!Enum.IsDefined(typeof(LineWeight), value))
                {
                    throw new AcException(ErrorStatus.InvalidInput);
                }
                lineWeight = value;
            }
        }

        public string PlotStyleName
        {
            get { return plotStyleName ?? layer.PlotStyleName; }
            set { plotStyleName = value; }
        }

        public void RemoveOverrides()
        {
            color = null;
            linetype = null;
            lineWeight = null;
            plotStyleName = null;
        }
    }

    public abstract class Entity : DBObject
    {
        /// <summary>
        /// Any name is accepted here, existing or not; AutoCAD's setter throws for a name missing
        /// from the drawing's table.
        /// </summary>
        public string Layer { get; set; } = "0";
        public string Linetype { get; set; } = "ByLayer";
        public ObjectId LayerId => Lookup(Database.LayerTableId, Layer);

        internal override IEnumerable<ObjectId> References => new[] { LayerId, Lookup(Database.LinetypeTableId, Linetype) };

        /// <summary>An entity on a locked layer can't be opened for write.</summary>
        public override void UpgradeOpen()
        {
            var layer = LayerId.Object as LayerTableRecord;
            if (layer != null && layer.IsLocked)
            {
                throw new AcException(ErrorStatus.OnLockedLayer);
            }
            base.UpgradeOpen();
        }
    }

    public class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        public Point3d Position { get; set; }
        public ObjectId BlockTableRecord { get; }

        internal override IEnumerable<ObjectId> References => base.References.Concat(new[] { BlockTableRecord });
    }

    public class DBText : Entity
    {
        public string TextString { get; set; } = "";
        public ObjectId TextStyleId { get; set; }

        internal override IEnumerable<ObjectId> References => base.References.Concat(new[] { TextStyleId });
    }

    public class MText : Entity
    {
        public string Contents { get; set; } = "";
        public ObjectId TextStyleId { get; set; }

        internal override IEnumerable<ObjectId> References => base.References.Concat(new[] { TextStyleId });

        /// <summary>The contents without the formatting codes.</summary>
        public string Text
        {
            get
            {
                var text = new StringBuilder();
                var s = Contents;
                for (int i = 0; i < s.Length; i++)
                {
                    if (s[i] == '{' || s[i] == '}')
                    {
                        continue;
                    }
                    if (s[i] != '\\' || i + 1 == s.Length)
                    {
                        text.Append(s[i]);
                        continue;
                    }
                    char code = s[++i];
                    int end = s.IndexOf(';', i);
                    if ("fFHhCcAaQqWwTtpS".IndexOf(code) >= 0 && end > 0)
                    {
                        if (code == 'S')
                        {
                            text.Append(s, i + 1, end - i - 1);
                        }
                        i = end;
                    }
                    else if (code == 'P')
                    {
                        text.Append("\r\n");
                    }
                    else if ("LlOoKk".IndexOf(code) < 0)
                    {
                        text.Append(code);
                    }
                }
                return text.ToString();
            }
        }
    }

    public abstract class Curve : Entity
    {
        public virtual double StartParam => 0.0;

        /// <summary>
        /// Ellipse and Spline keep these members, so they throw here, while AutoCAD computes them
        /// for every curve.
        /// </summary>
        public virtual double EndParam
        {
            get { throw new NotSupportedException("not in the AutoCAD stand-in"); }
        }

        public virtual double GetDistanceAtParameter(double value)
        {
            throw new NotSupportedException("not in the AutoCAD stand-in");
        }
    }

    public class Line : Curve
    {
        public Line(Point3d pointer1, Point3d pointer2)
        {
            StartPoint = pointer1;
            EndPoint = pointer2;
        }

        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public double Length => StartPoint.DistanceTo(EndPoint);
        public override double EndParam => Length;

        public override double GetDistanceAtParameter(double value)
        {
            return value;
        }
    }

    public class Circle : Curve
    {
        public Circle(Point3d center, Vector3d normal, double radius)
        {
            Center = center;
            Normal = normal;
            Radius = radius;
        }

        public Point3d Center { get; set; }
        public Vector3d Normal { get; set; }
        public double Radius { get; set; }
        public override double EndParam => 2 * Math.PI;

        public override double GetDistanceAtParameter(double value)
        {
            return Radius * value;
        }
    }

    public class Arc : Curve
    {
        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            Center = center;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public override double StartParam => StartAngle;
        public override double EndParam => EndAngle > StartAngle ? EndAngle : EndAngle + 2 * Math.PI;

        public override double GetDistanceAtParameter(double value)
        {
            return Radius * (value - StartAngle);
        }
    }

    public class Ellipse : Curve
    {
    }

    public class Spline : Curve
    {
    }

    /// <summary>A paper-space viewport that keeps the layers frozen in it.</summary>
    public class Viewport : Entity
    {
        private readonly HashSet<ObjectId> frozen = new HashSet<ObjectId>();

        public bool IsLayerFrozenInViewport(ObjectId layerId)
        {
            return frozen.Contains(layerId);
        }

        public void FreezeLayersInViewport(IEnumerator layerIds)
        {
            AssertWriteEnabled();
            while (layerIds.MoveNext())
            {
                frozen.Add((ObjectId)layerIds.Current);
            }
        }

        public void ThawLayersInViewport(IEnumerator layerIds)
        {
            AssertWriteEnabled();
            while (layerIds.MoveNext())
            {
                frozen.Remove((ObjectId)layerIds.Current);
            }
        }

        public void ThawAllLayersInViewport()
        {
            AssertWriteEnabled();
            frozen.Clear();
        }
    }
}
