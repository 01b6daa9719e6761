/*
 * These tests check the Lisp functions gc-GetStrippedMtextString and gc-Brep. Each test adds an
 * entity to the drawing in db, passes its entity name into an evaluated Lisp expression, and
 * compares the printed result text, including the French error messages. xUnit creates a new
 * EntityTests instance for every test, so each test starts from its own fresh drawing.
 */
using System;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using static Tests.Lisp;

namespace Tests
{
    public class EntityTests
    {
        private readonly Database db = NewDrawing();

        [Fact]
        public void StrippedMtextString()
        {
            // The contents use MText codes: font \f, paragraph \P, height \H, colour \C, underline
            // \L…\l, stacking \S, an escaped backslash and escaped braces. All formatting codes
            // are removed, \P becomes CR LF, and the stack 1/2 stays as plain text. The lone
            // backslash and braces survive, and the backslash is doubled again when Lisp prints
            // the string.
            var mtext = Ename(AddEntity(db, new MText { Contents = "{\\fArial|b1;Titre}\\P\\H2.5;\\C1;Ligne \\Lsoulignée\\l \\S1/2; \\\\ \\{x\\}" }));
            Assert.Equal("\"Titre\\r\\nLigne soulignée 1/2 \\\\ {x}\"", Eval("(gc-GetStrippedMtextString " + mtext + ")"));
        }

        [Fact]
        public void StrippedMtextStringErrors()
        {
            var line = AddEntity(db, new Line(Point3d.Origin, new Point3d(1, 0, 0)));
            // The four wrong calls are a non-MText entity (the message names its handle), a string
            // where an entity name is expected, no argument at all, and one argument too many.
            Assert.Equal("; erreur: Type d'argument incorrect: L'objet n'est pas un mtext (" + line.Handle + ")", Eval("(gc-GetStrippedMtextString " + Ename(line) + ")"));
            Assert.Equal("; erreur: Type d'argument incorrect: lentityp a", Eval("(gc-GetStrippedMtextString \"a\")"));
            Assert.Equal("; erreur: Nombre d'arguments insuffisant", Eval("(gc-GetStrippedMtextString)"));
            Assert.Equal("; erreur: Nombre d'arguments trop important", Eval("(gc-GetStrippedMtextString " + Ename(line) + " 1)"));
        }

        /// <summary>
        /// Adds the entity to db first, so gc-Brep receives a real entity name, and returns the
        /// printed tree as text.
        /// </summary>
        private string Brep(BrepEntity entity)
        {
            return Eval("(gc-Brep " + Ename(AddEntity(db, entity)) + ")");
        }

        private static CircularArc3d Circle(Point3d center, double radius)
        {
            // A full circle is an arc from 0 to 2π about Z, measured from X.
            return new CircularArc3d(center, Vector3d.ZAxis, Vector3d.XAxis, radius, 0, 2 * Math.PI);
        }

        [Fact]
        public void BrepOfACircularRegion()
        {
            var region = new Region();
            region.AddFace(new Curve3d[] { Circle(new Point3d(1, 2, 0), 3) });
            // The nesting is complex, exterior shell, face, exterior loop, and then each edge as a
            // DXF-style list. The list gives the type (0), subclasses (100), centre (10), radius
            // (40) and normal (210).
            Assert.Equal("(\"COMPLEX\" (\"SHELLEXTERIOR\" (\"FACE\" (\"LOOPEXTERIOR\" ((0 . \"CIRCLE\") (100 . \"AcDbEntity\") (100 . \"AcDbCircle\") "
                + "(10 1.0 2.0 0.0) (40 . 3.0) (210 0.0 0.0 1.0))))))", Brep(region));
        }

        [Fact]
        public void BrepOfARegionWithAHoleAndOfABox()
        {
            var corners = new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 2, 0), new Point3d(0, 2, 0) };
            var outer = new Curve3d[4];
            // Edge i runs from corner i to corner i+1. The % 4 makes the fourth edge close the 4×2
            // rectangle back at the origin.
            for (int i = 0; i < 4; i++)
            {
                outer[i] = new LineSegment3d(corners[i], corners[(i + 1) % 4]);
            }
            var region = new Region();
            region.AddFace(outer, new Curve3d[] { Circle(new Point3d(2, 1, 0), 0.5) });
            var tree = Brep(region);
            Assert.Contains("(\"LOOPEXTERIOR\" ((0 . \"LINE\") (100 . \"AcDbEntity\") (100 . \"AcDbLine\") (10 0.0 0.0 0.0) (11 4.0 0.0 0.0)) ((0 . \"LINE\")", tree);
            // Only the four sides of the rectangle are lines, because the hole's circle is
            // reported in the interior loop.
            Assert.Equal(4, Regex.Matches(tree, "\"LINE\"").Count);
            Assert.Contains("(\"LOOPINTERIOR\" ((0 . \"CIRCLE\") (100 . \"AcDbEntity\") (100 . \"AcDbCircle\") (10 2.0 1.0 0.0) (40 . 0.5)", tree);

            var box = new Solid3d();
            for (int i = 0; i < 6; i++)
            {
                box.AddFace(outer);
            }
            Assert.Equal(6, Regex.Matches(Brep(box), "\\(\"FACE\"").Count);

            // Two boxes apart: each is a complex of its own.
            box = new Solid3d();
            box.AddFace(outer);
            box.AddLump();
            box.AddFace(outer);
            tree = Brep(box);
            Assert.Equal(2, Regex.Matches(tree, "\\(\"COMPLEX\"").Count);
            Assert.Equal(2, Regex.Matches(tree, "\\(\"FACE\"").Count);
        }

        [Fact]
        public void BrepEdgeKinds()
        {
            // An arc on the plane whose normal is X: its plane's X axis is the world's Y, so the
            // arc starting at the world's Z starts at 90°.
            var surface = new PlaneSurface();
            surface.AddFace(
                new Curve3d[] { new CircularArc3d(new Point3d(0, 2, 3), Vector3d.XAxis, Vector3d.ZAxis, 1, 0, Math.PI / 2) },
                new Curve3d[] { new EllipticalArc3d(new Point3d(1, 1, 0), new Vector3d(2, 0, 0), Vector3d.YAxis, 4, 2, 0, Math.PI) },
                new Curve3d[]
                {
                    new NurbCurve3d(3, new KnotCollection { 0, 0, 0, 0, 1, 1, 1, 1 },
                        new Point3dCollection { new Point3d(0, 0, 0), new Point3d(1, 2, 0), new Point3d(3, 2, 0), new Point3d(4, 0, 0) },
                        new DoubleCollection { 1, 0.5, 0.5, 1 }, false)
                });
            var tree = Brep(surface);
            // The centre prints in the arc's own plane. With normal X, that plane's axes are world
            // Y and Z, so (0, 2, 3) becomes (2, 3, 0). Both angles are shifted by 90°: 0 becomes
            // 1.5708 and π/2 becomes 3.14159.
            Assert.Contains("((0 . \"ARC\") (100 . \"AcDbEntity\") (100 . \"AcDbArc\") (10 2.0 3.0 0.0) (40 . 1.0) (50 . 1.5708) (51 . 3.14159) (210 1.0 0.0 0.0))", tree);
            // The major axis is the unit direction of (2, 0, 0) times the major radius 4, giving
            // (4, 0, 0). The ratio is 2 / 4 = 0.5, and the parameters run from 0 to π.
            Assert.Contains("((0 . \"ELLIPSE\") (100 . \"AcDbEntity\") (100 . \"AcDbEllipse\") (10 1.0 1.0 0.0) (11 4.0 0.0 0.0) (40 . 0.5) (41 . 0.0) (42 . 3.14159) (210 0.0 0.0 1.0))", tree);
            // In order, the list gives degree 3, then 8 knots, then 4 control points, and a 1E-09
            // tolerance. Next come the knots (40), then the weights (41), since the curve is
            // rational, and finally the control points (10).
            Assert.Contains("((0 . \"SPLINE\") (100 . \"AcDbEntity\") (100 . \"AcDbSpline\") (71 . 3) (72 . 8) (73 . 4) (42 . 1E-09) "
                + "(40 . 0.0) (40 . 0.0) (40 . 0.0) (40 . 0.0) (40 . 1.0) (40 . 1.0) (40 . 1.0) (40 . 1.0) (41 . 1.0) (41 . 0.5) (41 . 0.5) (41 . 1.0) "
                + "(10 0.0 0.0 0.0) (10 1.0 2.0 0.0) (10 3.0 2.0 0.0) (10 4.0 0.0 0.0))", tree);
        }

        [Fact]
        public void BrepErrors()
        {
            var line = Ename(AddEntity(db, new Line(Point3d.Origin, new Point3d(1, 0, 0))));
            // Only regions, 3D solids and surfaces are accepted. A number in place of an entity
            // name fails the lentityp check instead.
            Assert.Equal("; erreur: Type d'argument incorrect: nécessite une région, un solide 3d ou une surface", Eval("(gc-Brep " + line + ")"));
            Assert.Equal("; erreur: Type d'argument incorrect: lentityp 1", Eval("(gc-Brep 1)"));
            Assert.Equal("; erreur: Nombre d'arguments trop important", Eval("(gc-Brep " + line + " 1)"));
        }
    }
}
