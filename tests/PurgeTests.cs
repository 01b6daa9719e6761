using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using static Tests.Lisp;

namespace Tests
{
    public class PurgeTests
    {
        private readonly Database db = NewDrawing();

        private ObjectId Add(ObjectId tableId, SymbolTableRecord record)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var id = ((SymbolTable)tr.GetObject(tableId, OpenMode.ForWrite)).Add(record);
                tr.AddNewlyCreatedDBObject(record, true);
                tr.Commit();
                return id;
            }
        }

        private DBDictionary Dictionary(string name)
        {
            var nod = (DBDictionary)db.NamedObjectsDictionaryId.GetObject(OpenMode.ForRead);
            return (DBDictionary)nod.GetAt(name).GetObject(OpenMode.ForRead);
        }

        private bool Has(ObjectId tableId, string name)
        {
            return ((SymbolTable)tableId.GetObject(OpenMode.ForRead)).Has(name);
        }

        /// <summary>A block whose only line lies on the layer "Bloc".</summary>
        private ObjectId AddBlock(string name)
        {
            var block = new BlockTableRecord { Name = name };
            var id = Add(db.BlockTableId, block);
            block.AppendEntity(new Line(Point3d.Origin, new Point3d(1, 0, 0)) { Layer = "Bloc" });
            return id;
        }

        [Fact]
        public void PurgeCountsAndLeavesWhatIsUsed()
        {
            Add(db.LayerTableId, new LayerTableRecord { Name = "Murs" });
            Add(db.LayerTableId, new LayerTableRecord { Name = "Vide" });
            Add(db.LayerTableId, new LayerTableRecord { Name = "Bloc" });
            Add(db.LinetypeTableId, new LinetypeTableRecord { Name = "DASHED" });
            Add(db.TextStyleTableId, new TextStyleTableRecord { Name = "Titres" });
            AddBlock("Porte");
            AddEntity(db, new Line(new Point3d(1, 1, 0), new Point3d(1, 1, 0)) { Layer = "Murs" });
            AddEntity(db, new Line(Point3d.Origin, new Point3d(2, 0, 0)) { Layer = "Murs" });
            AddEntity(db, new DBText { TextString = " " });

            // Block, Layer, TextStyle, LineType, EmptyText, ZeroLength: the block, then "Vide" and
            // "Bloc", the style, the linetype, the text and the zero-length line.
            Assert.Equal("7", Eval("(gc-purge " + (0x1 | 0x2 | 0x100 | 0x800 | 0x8000 | 0x10000) + ")"));
            Assert.False(Has(db.BlockTableId, "Porte"));
            Assert.False(Has(db.LayerTableId, "Bloc"));
            Assert.False(Has(db.LayerTableId, "Vide"));
            Assert.True(Has(db.LayerTableId, "Murs"));
            Assert.False(Has(db.LinetypeTableId, "DASHED"));
            Assert.False(Has(db.TextStyleTableId, "Titres"));
            Assert.Equal(1, ((BlockTableRecord)((BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead)).Cast<ObjectId>().Count());
            Assert.Equal("0", Eval("(gc-purge 3)"));
            Assert.Equal("; erreur: Type d'argument incorrect: fixnump 1.5", Eval("(gc-purge 1.5)"));
        }

        [Fact]
        public void PurgeGoesRoundAgain()
        {
            Add(db.LayerTableId, new LayerTableRecord { Name = "Bloc" });
            var handle = AddBlock("Poignée");
            var door = new BlockTableRecord { Name = "Porte" };
            Add(db.BlockTableId, door);
            door.AppendEntity(new BlockReference(Point3d.Origin, handle));
            // Layer alone: the inner block's line still uses "Bloc".
            Assert.Equal("0", Eval("(gc-purge 2)"));
            // "Porte", then in a second round the block it inserted.
            Assert.Equal("2", Eval("(gc-purge 1)"));
            Assert.Equal("1", Eval("(gc-purge 2)"));
        }

        [Fact]
        public void PurgeKeepsWhatIsReferencedOrReserved()
        {
            var dashed = Add(db.LinetypeTableId, new LinetypeTableRecord { Name = "DASHED" });
            var current = Add(db.LayerTableId, new LayerTableRecord { Name = "Courant" });
            Add(db.LayerTableId, new LayerTableRecord { Name = "Defpoints", LinetypeObjectId = dashed });
            var style = Add(db.TextStyleTableId, new TextStyleTableRecord { Name = "Titres" });
            Add(db.TextStyleTableId, new TextStyleTableRecord { Name = "Formes", IsShapeFile = true });
            AddEntity(db, new MText { Contents = "a", TextStyleId = style });
            db.Clayer = current;
            // Layer, LineType, TextStyle, DimStyle, RegApp: nothing to purge.
            Assert.Equal("0", Eval("(gc-purge " + (0x2 | 0x800 | 0x100 | 0x10 | 0x1000) + ")"));
            Assert.True(Has(db.LayerTableId, "0") && Has(db.LinetypeTableId, "Continuous") && Has(db.LinetypeTableId, "ByBlock"));
            Assert.True(Has(db.TextStyleTableId, "Formes"));
            // Form purges the shape file style alone.
            Assert.Equal("1", Eval("(gc-purge 4)"));
            Assert.False(Has(db.TextStyleTableId, "Formes"));
            Assert.True(Has(db.TextStyleTableId, "Titres"));
        }

        [Fact]
        public void EmptyTextAndZeroLength()
        {
            var text = AddEntity(db, new DBText { TextString = "texte" });
            AddEntity(db, new MText { Contents = "{\\fArial|b0;\\P}" });
            var mtext = AddEntity(db, new MText { Contents = "{\\H2;a}" });
            AddEntity(db, new Arc(Point3d.Origin, 0, 0, 1));
            var arc = AddEntity(db, new Arc(Point3d.Origin, 1, 0, 1));
            Assert.Equal("1", Eval("(gc-purge " + 0x8000 + ")"));
            Assert.Equal("1", Eval("(gc-purge " + 0x10000 + ")"));
            Assert.False(text.IsErased || mtext.IsErased || arc.IsErased);
        }

        [Fact]
        public void DictionaryKinds()
        {
            var materials = Dictionary("ACAD_MATERIAL");
            materials.SetAt("Bois", new Material());
            Dictionary("ACAD_PLOTSTYLENAME").SetAt("Gris", new PlaceHolder());
            Dictionary("ACAD_SCALELIST").SetAt("1:2", new AnnotationScale());
            Dictionary("ACAD_MLINESTYLE").SetAt("Double", new MlineStyle());
            // Material, PlotStyle, Scale; MlineStyle not asked.
            Assert.Equal("3", Eval("(gc-purge " + (0x8 | 0x200 | 0x4000) + ")"));
            Assert.False(materials.Contains("Bois"));
            Assert.True(materials.Contains("Global") && Dictionary("ACAD_PLOTSTYLENAME").Contains("Normal") && Dictionary("ACAD_SCALELIST").Contains("1:1"));
            Assert.True(Dictionary("ACAD_MLINESTYLE").Contains("Double"));
        }

        [Fact]
        public void GroupsWithoutEntities()
        {
            var line = AddEntity(db, new Line(Point3d.Origin, new Point3d(1, 0, 0)));
            var groups = Dictionary("ACAD_GROUP");
            var kept = new Group("", true);
            groups.SetAt("Gardé", kept);
            kept.Append(line);
            var emptied = new Group("", true);
            groups.SetAt("Vidé", emptied);
            var erased = AddEntity(db, new Line(Point3d.Origin, new Point3d(2, 0, 0)));
            emptied.Append(erased);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                tr.GetObject(erased, OpenMode.ForWrite).Erase();
                tr.Commit();
            }
            groups.SetAt("Vide", new Group("", true));
            Assert.Equal("2", Eval("(gc-purge " + 0x2000 + ")"));
            Assert.True(groups.Contains("Gardé"));
        }

        [Fact]
        public void XrefsThatNothingInserts()
        {
            db.AttachXref("/tmp/plan.dwg", "Plan");
            var inserted = db.AttachXref("/tmp/fond.dwg", "Fond");
            AddEntity(db, new BlockReference(Point3d.Origin, inserted));
            // Block does not take xrefs; Xref detaches the one that nothing inserts.
            Assert.Equal("0", Eval("(gc-purge 1)"));
            Assert.Equal("1", Eval("(gc-purge " + 0x20000 + ")"));
            Assert.False(Has(db.BlockTableId, "Plan"));
            Assert.True(Has(db.BlockTableId, "Fond"));
        }
    }
}
