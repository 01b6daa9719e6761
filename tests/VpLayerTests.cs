using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using static Tests.Lisp;

namespace Tests
{
    /// <summary>A paper-space viewport on a locked layer, and the layers "Murs" and "Portes".</summary>
    public class VpLayerTests
    {
        private readonly Database db = NewDrawing();
        private readonly LayerTableRecord walls = new LayerTableRecord { Name = "Murs" };
        private readonly LayerTableRecord doors = new LayerTableRecord { Name = "Portes" };
        private readonly LayerTableRecord frames = new LayerTableRecord { Name = "Fenêtres" };
        private readonly Viewport viewport = new Viewport { Layer = "Fenêtres" };
        private readonly string vp;

        public VpLayerTests()
        {
            var layers = (LayerTable)db.LayerTableId.GetObject(OpenMode.ForRead);
            layers.Add(walls);
            layers.Add(doors);
            layers.Add(frames);
            ((LinetypeTable)db.LinetypeTableId.GetObject(OpenMode.ForRead)).Add(new LinetypeTableRecord { Name = "DASHED" });
            vp = Ename(AddEntity(db, viewport, BlockTableRecord.PaperSpace));
            frames.UpgradeOpen();
            frames.IsLocked = true;
            frames.DowngradeOpen();
        }

        private bool Frozen(LayerTableRecord layer)
        {
            return viewport.IsLayerFrozenInViewport(layer.ObjectId);
        }

        [Fact]
        public void FreezeAndThaw()
        {
            Assert.Equal("nil", Eval("(gc-VpFreeze " + vp + " \"Murs\")"));
            Assert.True(Frozen(walls) && !Frozen(doors));
            Assert.Equal("nil", Eval("(gc-VpFreeze " + vp + " '(\"Portes\" \"Absent\"))"));
            Assert.True(Frozen(walls) && Frozen(doors));
            Assert.Equal("nil", Eval("(gc-VpThaw " + vp + " \"Murs\")"));
            Assert.True(!Frozen(walls) && Frozen(doors));
            Assert.Equal("T", Eval("(gc-VpThawAll " + vp + ")"));
            Assert.False(Frozen(doors));
            Assert.Equal("nil", Eval("(gc-VpFreeze " + vp + " \"Murs,Portes\")"));
            Assert.True(Frozen(walls) && Frozen(doors));
            // The viewport's layer is put back locked.
            Assert.True(frames.IsLocked);
        }

        [Fact]
        public void LayerOverrideAndRemoveAll()
        {
            var overrides = walls.GetViewportOverrides(viewport.ObjectId);
            Assert.Equal("nil", Eval("(gc-VpLayerOverride " + vp + " \"Murs\" 1 \"DASHED\" 50)"));
            Assert.Equal(1, overrides.Color.ColorIndex);
            Assert.Equal(((LinetypeTable)db.LinetypeTableId.GetObject(OpenMode.ForRead))["DASHED"], overrides.LinetypeObjectId);
            Assert.Equal(LineWeight.LineWeight050, overrides.LineWeight);
            Assert.Equal("nil", Eval("(gc-VpLayerRemoveAll " + vp + " \"Murs\")"));
            Assert.False(overrides.IsColorOverridden || overrides.IsLinetypeOverridden || overrides.IsLineWeightOverridden);
        }

        [Fact]
        public void LayerOverrideColorFormsAndNilPlaces()
        {
            var overrides = doors.GetViewportOverrides(viewport.ObjectId);
            Eval("(gc-VpLayerOverride " + vp + " \"Portes\" '(255 128 0))");
            Assert.Equal(new[] { 255, 128, 0 }, new int[] { overrides.Color.Red, overrides.Color.Green, overrides.Color.Blue });
            Eval("(gc-VpLayerOverride " + vp + " \"Portes\" '(\"PANTONE+ Solid Coated\" \"PANTONE 123 C\"))");
            Assert.Equal("PANTONE+ Solid Coated", overrides.Color.BookName);
            Assert.Equal("PANTONE 123 C", overrides.Color.ColorName);

            overrides.RemoveOverrides();
            Assert.Equal("nil", Eval("(gc-VpLayerOverride " + vp + " \"Portes\" nil \"DASHED\")"));
            Assert.True(overrides.IsLinetypeOverridden && !overrides.IsColorOverridden);
            // A plot style is set with named plot styles (PSTYLEMODE 0) only.
            Assert.Equal("nil", Eval("(gc-VpLayerOverride " + vp + " \"Portes\" nil nil 30 \"Gris\")"));
            Assert.Equal(LineWeight.LineWeight030, overrides.LineWeight);
            Assert.False(overrides.IsPlotStyleOverridden);
            Application.SetSystemVariable("PSTYLEMODE", (short)0);
            Assert.Equal("nil", Eval("(gc-VpLayerOverride " + vp + " \"Portes\" nil nil nil \"Gris\")"));
            Assert.Equal("Gris", overrides.PlotStyleName);
            Assert.Equal("; erreur: Nombre d'arguments trop important", Eval("(gc-VpLayerOverride " + vp + " \"Portes\" nil nil nil \"Gris\" 1)"));
        }

        [Fact]
        public void Errors()
        {
            var line = Ename(AddEntity(db, new Line(Point3d.Origin, new Point3d(1, 0, 0))));
            Assert.Equal("; erreur: type d'entité incorrect", Eval("(gc-VpFreeze " + line + " \"Murs\")"));
            Assert.Equal("; erreur: type d'entité incorrect", Eval("(gc-VpThawAll " + line + ")"));
            Assert.Equal("; erreur: type d'entité incorrect", Eval("(gc-VpLayerOverride " + line + " \"Murs\" 1)"));
            Assert.Equal("; erreur: Type d'argument incorrect: listp 1", Eval("(gc-VpFreeze " + vp + " 1 2)"));
            Assert.Equal("; erreur: calque introuvable", Eval("(gc-VpLayerOverride " + vp + " \"Absent\" 1)"));
            Assert.Equal("; erreur: calque introuvable", Eval("(gc-VpLayerRemoveAll " + vp + " \"Absent\")"));
            Assert.Equal("; erreur: index de couleur incorrect", Eval("(gc-VpLayerOverride " + vp + " \"Murs\" 256)"));
            Assert.Equal("; erreur: Type d'argument incorrect: fixnump or consp 70000", Eval("(gc-VpLayerOverride " + vp + " \"Murs\" 70000)"));
            Assert.Equal("; erreur: type de ligne incorrect", Eval("(gc-VpLayerOverride " + vp + " \"Murs\" nil \"ABSENT\")"));
            Assert.Equal("; erreur: épaisseur de ligne incorrecte", Eval("(gc-VpLayerOverride " + vp + " \"Murs\" nil nil 7)"));
            Assert.Equal("; erreur: Nombre d'arguments insuffisant", Eval("(gc-VpThaw " + vp + ")"));
        }
    }
}
