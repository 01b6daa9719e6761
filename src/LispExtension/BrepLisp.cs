/*
 * Exposes the LISP function gc-Brep, which walks the boundary representation of a region, 3D solid
 * or surface and returns it to LISP as nested lists. LispBrep checks the host version and the
 * entity's DXF class, then hands the object id to GetBrepTree. GetBrepTree opens the entity in its
 * own transaction and emits a complex, shell, face, loop, edge hierarchy of list markers. Each
 * edge is written as a DXF-style group list (line, circle, arc, ellipse or spline) built from its
 * native geometric curve, and GetAsPoint turns vectors into points where a group code expects one.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.BoundaryRepresentation;
using Autodesk.AutoCAD.Runtime;

namespace LispExtension
{
    public class BrepLisp
    {
        /// <summary>
        /// Takes one entity argument and returns the nested BREP list; the work runs inside
        /// CatchApply on the raw result buffer.
        /// </summary>
        [LispFunction("gc-Brep")]
        public ResultBuffer LispBrep(ResultBuffer resbuf)
        {
            return LispFunctionHelpers.CatchApply(resbuf, rb =>
            {
                // Rejects host versions below 18.1: for example 17.2 and 18.0 throw, while 18.1
                // and 19.0 pass.
                if (Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Major < 18 ||
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Major == 18
                    && Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Minor < 1)
                {
                    throw new LispException("Fonction uniquement accessible à partir de AutoCAD 2011");
                }

                // The first argument is converted to an ObjectId, and the DXF name of its class
                // then decides whether a Brep can be built.
                var id = LispFunctionHelpers.GetAsObjectId(LispFunctionHelpers.GetAsArray(rb, 1)[0]);

                string clas = id.ObjectClass.DxfName;
                // Only REGION, 3DSOLID and any class whose DXF name contains SURFACE are accepted;
                // any other entity raises a LispException before a transaction is opened.
                if (clas != "REGION" && clas != "3DSOLID" && !(clas.Contains("SURFACE")))
                {
                    throw new LispException("Type d'argument incorrect: nécessite une région, un solide 3d ou une surface");
                }

                return GetBrepTree(id);
            });
        }

        /// <summary>
        /// Builds a flat ResultBuffer in which ListBegin/ListEnd markers encode nesting, one
        /// top-level list per complex: ("COMPLEX" (SHELLTYPE ("FACE" (LOOPTYPE edge ...) ...) ...)
        /// ...). Every ListBegin added here needs exactly one matching ListEnd, on the error paths
        /// too, or the list LISP reads back is malformed.
        /// </summary>
        private ResultBuffer GetBrepTree(ObjectId id)
        {
            var res = new ResultBuffer();

            // The entity is only read, and the Brep is disposed by its using block before the
            // transaction ends, so the entity stays open while the topology is traversed.
            using (var trans = id.Database.TransactionManager.StartTransaction())
            using (var brep = new Brep((Entity)trans.GetObject(id, OpenMode.ForRead)))//3DSOLID, SURFACE ou REGION
            {
                foreach (var complex in brep.Complexes)
                {
                    res.Add(new TypedValue((int)LispDataType.ListBegin));
                    res.Add(new TypedValue((int)LispDataType.Text, "COMPLEX"));
                    foreach (var shell in complex.Shells)
                    {
                        res.Add(new TypedValue((int)LispDataType.ListBegin));
                        // Shell and loop headers are the enum member names upper-cased, so the
                        // emitted tags follow those enum names.
                        res.Add(new TypedValue((int)LispDataType.Text, shell.ShellType.ToString().ToUpper()));
                        foreach (var face in shell.Faces)
                        {
                            res.Add(new TypedValue((int)LispDataType.ListBegin));
                            res.Add(new TypedValue((int)LispDataType.Text, "FACE"));
                            BoundaryLoop[] loops = null;
                            // Enumerating a face's loops can throw; the face then gets a single
                            // ("LOOPUNBOUNDED") list, and loops stays null so the loop pass below
                            // is skipped.
                            try
                            {
                                loops = face.Loops.ToArray();
                            }
                            catch
                            {
                                res.Add(new TypedValue((int)LispDataType.ListBegin));
                                res.Add(new TypedValue((int)LispDataType.Text, "LOOPUNBOUNDED"));
                                res.Add(new TypedValue((int)LispDataType.ListEnd));
                            }
                            if (loops != null)
                            {
                                foreach (var boundaryLoop in loops)
                                {
                                    res.Add(new TypedValue((int)LispDataType.ListBegin));
                                    res.Add(new TypedValue((int)LispDataType.Text, boundaryLoop.LoopType.ToString().ToUpper()));

                                    Edge[] edges = null;
                                    // If a loop's edges cannot be enumerated, the catch writes the
                                    // ListEnd that closes the loop list opened above, because the
                                    // ListEnd after the edge pass only runs when edges is not
                                    // null.
                                    try
                                    {
                                        edges = boundaryLoop.Edges.ToArray();
                                    }
                                    catch
                                    {
                                        res.Add(new TypedValue((int)LispDataType.ListEnd));
                                    }
                                    if (edges != null)
                                    {
                                        foreach (var edge in boundaryLoop.Edges)
                                        {
                                            res.Add(new TypedValue((int)LispDataType.ListBegin));
                                            // Edge curves are cast to ExternalCurve3d, and the
                                            // runtime type name of the native curve selects the
                                            // DXF layout. Every edge gets its own list, so an edge
                                            // whose curve type matches no case yields an empty
                                            // list.
                                            var extCurve = (ExternalCurve3d)edge.Curve;
                                            var nat = extCurve.NativeCurve;
                                            var typ = nat.GetType().Name;
                                            switch (typ)
                                            {
                                                case "LineSegment3d":
                                                    var ls = (LineSegment3d)nat;
                                                    // Line layout: group 0 holds the entity name, two
                                                    // group 100 subclass markers come from the runtime
                                                    // class names of Entity and Line, then group 10
                                                    // holds the start point and group 11 the end point.
                                                    res.Add(new TypedValue((int)DxfCode.Start, "LINE"));
                                                    res.Add(new TypedValue((int)DxfCode.SubclassMarker, RXClass.GetClass(typeof(Entity)).Name));
                                                    res.Add(new TypedValue((int)DxfCode.SubclassMarker, RXClass.GetClass(typeof(Line)).Name));
                                                    res.Add(new TypedValue((int)DxfCode.XCoordinate, ls.StartPoint));
                                                    res.Add(new TypedValue((int)DxfCode.XCoordinate + 1, ls.EndPoint));
                                                    break;
                                                case "CircularArc3d"://circle or arc
                                                    var ca = (CircularArc3d)nat;
                                                    // The arc is written as a CIRCLE only when its
                                                    // angular span equals 2π exactly; any other span is
                                                    // written as an ARC.
                                                    if (ca.EndAngle - ca.StartAngle == Math.PI * 2)
                                                    {
                                                        res.Add(new TypedValue((int)DxfCode.Start, "CIRCLE"));
                                                        res.Add(new TypedValue((int)DxfCode.SubclassMarker, RXClass.GetClass(typeof(Entity)).Name));
                                                        res.Add(new TypedValue((int)DxfCode.SubclassMarker, RXClass.GetClass(typeof(Circle)).Name));
                                                        // Circle and arc centres are expressed in the
                                                        // coordinate system of the plane whose normal is the
                                                        // curve's normal (group 10), with the radius in
                                                        // group 40 and that normal in group 210.
                                                        res.Add(new TypedValue((int)DxfCode.XCoordinate, ca.Center.TransformBy(Matrix3d.WorldToPlane(ca.Normal))));
                                                        res.Add(new TypedValue((int)DxfCode.Real, ca.Radius));
                                                        res.Add(new TypedValue((int)DxfCode.NormalX, GetAsPoint(ca.Normal)));
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        res.Add(new TypedValue((int)DxfCode.Start, "ARC"));
                                                        res.Add(new TypedValue((int)DxfCode.SubclassMarker, RXClass.GetClass(typeof(Entity)).Name));
                                                        res.Add(new TypedValue((int)DxfCode.SubclassMarker, RXClass.GetClass(typeof(Arc)).Name));
                                                        res.Add(new TypedValue((int)DxfCode.XCoordinate, ca.Center.TransformBy(Matrix3d.WorldToPlane(ca.Normal))));
                                                        res.Add(new TypedValue((int)DxfCode.Real, ca.Radius));
                                                        // The curve's angles are measured from its
                                                        // ReferenceVector, whereas a DXF arc measures from
                                                        // the plane's own X axis (world X mapped through
                                                        // PlaneToWorld of the normal). offset is the angle
                                                        // from that axis to the reference vector, measured
                                                        // about the normal. For example, a reference vector
                                                        // 90° from the plane's X axis with start 0 and end
                                                        // π/2 gives groups 50 and 51 of π/2 and π.
                                                        var vect = new Vector3d(1, 0, 0);
                                                        vect = vect.TransformBy(Matrix3d.PlaneToWorld(ca.Normal));
                                                        var offset = vect.GetAngleTo(ca.ReferenceVector, ca.Normal);
                                                        res.Add(new TypedValue((int)DxfCode.Angle, ca.StartAngle + offset));
                                                        res.Add(new TypedValue((int)DxfCode.Angle + 1, ca.EndAngle + offset));
                                                        res.Add(new TypedValue((int)DxfCode.NormalX, GetAsPoint(ca.Normal)));
                                                        break;
                                                    }
                                                case "EllipticalArc3d":
                                                    var ell = (EllipticalArc3d)nat;
                                                    res.Add(new TypedValue((int)DxfCode.Start, "ELLIPSE"));
                                                    res.Add(new TypedValue((int)DxfCode.SubclassMarker, RXClass.GetClass(typeof(Entity)).Name));
                                                    res.Add(new TypedValue((int)DxfCode.SubclassMarker, RXClass.GetClass(typeof(Ellipse)).Name));
                                                    res.Add(new TypedValue((int)DxfCode.XCoordinate, ell.Center));
                                                    // The ellipse centre stays in world coordinates;
                                                    // group 11 is the major axis scaled by the major
                                                    // radius, the axis end point relative to the centre,
                                                    // so axis (1,0,0) with radius 4 gives (4,0,0).
                                                    res.Add(new TypedValue((int)DxfCode.XCoordinate + 1, GetAsPoint(ell.MajorAxis * ell.MajorRadius)));
                                                    // Group 40 is the minor/major ratio, so radii 2 and
                                                    // 4 give 0.5; groups 41 and 42 carry the start and
                                                    // end angles as the curve stores them.
                                                    res.Add(new TypedValue((int)DxfCode.Real, ell.MinorRadius / ell.MajorRadius));
                                                    res.Add(new TypedValue((int)DxfCode.Real + 1, ell.StartAngle));
                                                    res.Add(new TypedValue((int)DxfCode.Real + 2, ell.EndAngle));
                                                    res.Add(new TypedValue((int)DxfCode.NormalX, GetAsPoint(ell.Normal)));
                                                    break;
                                                case "NurbCurve3d":
                                                    // Spline layout: groups 71, 72 and 73 hold degree,
                                                    // knot count and control point count, and group 42
                                                    // holds the knot tolerance. Then come one group 40
                                                    // per knot, one 41 per weight and one 10 per control
                                                    // point, each run in the curve's own order.
                                                    var spl = ((NurbCurve3d)nat).DefinitionData;
                                                    res.Add(new TypedValue((int)DxfCode.Start, "SPLINE"));
                                                    res.Add(new TypedValue((int)DxfCode.SubclassMarker, RXClass.GetClass(typeof(Entity)).Name));
                                                    res.Add(new TypedValue((int)DxfCode.SubclassMarker, RXClass.GetClass(typeof(Spline)).Name));
                                                    res.Add(new TypedValue((int)DxfCode.Int16 + 1, spl.Degree));
                                                    res.Add(new TypedValue((int)DxfCode.Int16 + 2, spl.Knots.Count));
                                                    res.Add(new TypedValue((int)DxfCode.Int16 + 3, spl.ControlPoints.Count));
                                                    res.Add(new TypedValue((int)DxfCode.Real + 2, spl.Knots.Tolerance));
                                                    foreach (var knot in spl.Knots)
                                                    {
                                                        res.Add(new TypedValue((int)DxfCode.Real, knot));
                                                    }
                                                    foreach (var weight in spl.Weights)
                                                    {
                                                        res.Add(new TypedValue((int)DxfCode.Real + 1, weight));
                                                    }
                                                    foreach (Point3d cp in spl.ControlPoints)
                                                    {
                                                        res.Add(new TypedValue((int)DxfCode.XCoordinate, cp));
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                            res.Add(new TypedValue((int)LispDataType.ListEnd));
                                        }
                                        res.Add(new TypedValue((int)LispDataType.ListEnd));
                                    }
                                }
                            }
                            res.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        res.Add(new TypedValue((int)LispDataType.ListEnd));
                    }
                    res.Add(new TypedValue((int)LispDataType.ListEnd));
                }

                // Commit closes the transaction; nothing was modified.
                trans.Commit();
            }

            return res;
        }

        /// <summary>
        /// Copies a vector's three components into a point, because the group 11 and 210 values
        /// above are written as points.
        /// </summary>
        private Point3d GetAsPoint(Vector3d vec)
        {
            return new Point3d(vec.ToArray());
        }
    }
}
