// Stand-in for AutoCAD's boundary representation (Autodesk.AutoCAD.BoundaryRepresentation) and
// its modeler entities: AutoCAD cannot run here. A region, solid or surface keeps its faces as
// they are given, in lumps (the Brep's complexes), each face its boundary loops, each loop its
// edges' curves; Brep reads them back.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class BrepEntity : Entity
    {
        internal List<List<Curve3d[][]>> Lumps { get; } = new List<List<Curve3d[][]>> { new List<Curve3d[][]>() };

        /// <summary>Adds a face to the last lump: its exterior loop first, then its interior loops.</summary>
        public void AddFace(params Curve3d[][] loops)
        {
            Lumps[Lumps.Count - 1].Add(loops);
        }

        /// <summary>Starts a lump apart from the others (a complex of the Brep); later faces go into it.</summary>
        public void AddLump()
        {
            Lumps.Add(new List<Curve3d[][]>());
        }
    }

    public class Region : BrepEntity
    {
    }

    public class Solid3d : BrepEntity
    {
    }

    public class Surface : BrepEntity
    {
    }

    public class PlaneSurface : Surface
    {
    }
}

namespace Autodesk.AutoCAD.BoundaryRepresentation
{
    public enum ShellType
    {
        ShellUnclassified = 0,
        ShellExterior = 1,
        ShellInterior = 2
    }

    public enum LoopType
    {
        LoopUnclassified = 0,
        LoopExterior = 1,
        LoopInterior = 2,
        LoopWinding = 3
    }

    public class Brep : IDisposable
    {
        public Brep(Entity entity)
        {
            Complexes = ((BrepEntity)entity).Lumps.Select(l => new Complex(new[] { new Shell(l.Select(f => new Face(f)).ToArray()) })).ToArray();
        }

        public IEnumerable<Complex> Complexes { get; }

        public void Dispose()
        {
        }
    }

    public class Complex
    {
        internal Complex(Shell[] shells)
        {
            Shells = shells;
        }

        public IEnumerable<Shell> Shells { get; }
    }

    public class Shell
    {
        internal Shell(Face[] faces)
        {
            Faces = faces;
        }

        public ShellType ShellType => ShellType.ShellExterior;
        public IEnumerable<Face> Faces { get; }
    }

    public class Face
    {
        internal Face(Curve3d[][] loops)
        {
            Loops = loops.Select((l, i) => new BoundaryLoop(i == 0 ? LoopType.LoopExterior : LoopType.LoopInterior, l)).ToArray();
        }

        public IEnumerable<BoundaryLoop> Loops { get; }
    }

    public class BoundaryLoop
    {
        internal BoundaryLoop(LoopType loopType, Curve3d[] curves)
        {
            LoopType = loopType;
            Edges = curves.Select(c => new Edge(c)).ToArray();
        }

        public LoopType LoopType { get; }
        public IEnumerable<Edge> Edges { get; }
    }

    public class Edge
    {
        internal Edge(Curve3d curve)
        {
            Curve = new ExternalCurve3d(curve);
        }

        public Curve3d Curve { get; }
    }
}
