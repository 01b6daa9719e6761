// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry: AutoCAD cannot run here. The points, vectors,
// matrices and curves that the plug-in uses, with their real math.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>
    /// Points, vectors, matrices and curves that hold their values and do the vector and transform
    /// math directly in managed code, with curves kept as plain records of their defining data.
    /// </summary>
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public override string ToString()
        {
            return "(" + X + "," + Y + ")";
        }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz[2])
        {
        }

        public static Point3d Origin => new Point3d();
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double DistanceTo(Point3d point)
        {
            return (point - this).Length;
        }

        public Point3d TransformBy(Matrix3d leftSide)
        {
            var v = leftSide.Apply(X, Y, Z, 1);
            return new Point3d(v[0], v[1], v[2]);
        }

        public double[] ToArray()
        {
            return new[] { X, Y, Z };
        }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public override string ToString()
        {
            return "(" + X + "," + Y + "," + Z + ")";
        }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length => Math.Sqrt(DotProduct(this));

        public Vector3d GetNormal()
        {
            return this * (1 / Length);
        }

        public double DotProduct(Vector3d v)
        {
            return X * v.X + Y * v.Y + Z * v.Z;
        }

        public Vector3d CrossProduct(Vector3d v)
        {
            return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        }

        public double GetAngleTo(Vector3d vector)
        {
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(vector) / (Length * vector.Length))));
        }

        /// <summary>The angle from this vector to vector, counterclockwise about referenceVector, in [0, 2π).</summary>
        public double GetAngleTo(Vector3d vector, Vector3d referenceVector)
        {
            var angle = GetAngleTo(vector);
            return referenceVector.CrossProduct(this).DotProduct(vector) >= 0 || angle == 0 ? angle : 2 * Math.PI - angle;
        }

        public Vector3d TransformBy(Matrix3d leftSide)
        {
            var v = leftSide.Apply(X, Y, Z, 0);
            return new Vector3d(v[0], v[1], v[2]);
        }

        public double[] ToArray()
        {
            return new[] { X, Y, Z };
        }

        public static Vector3d operator *(Vector3d v, double factor)
        {
            return new Vector3d(v.X * factor, v.Y * factor, v.Z * factor);
        }

        public override string ToString()
        {
            return "(" + X + "," + Y + "," + Z + ")";
        }
    }

    public struct Matrix3d
    {
        private readonly double[] m;

        private Matrix3d(double[] rowMajor)
        {
            m = rowMajor;
        }

        internal double[] Apply(double x, double y, double z, double w)
        {
            var r = new double[3];
            for (int i = 0; i < 3; i++)
            {
                r[i] = m[i * 4] * x + m[i * 4 + 1] * y + m[i * 4 + 2] * z + m[i * 4 + 3] * w;
            }
            return r;
        }

        /// <summary>The plane's axes by the arbitrary axis algorithm of DXF, as the matrix's columns.</summary>
        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            var n = normal.GetNormal();
            var ax = (Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? Vector3d.YAxis : Vector3d.ZAxis).CrossProduct(n).GetNormal();
            var ay = n.CrossProduct(ax).GetNormal();
            return new Matrix3d(new[]
            {
                ax.X, ay.X, n.X, 0,
                ax.Y, ay.Y, n.Y, 0,
                ax.Z, ay.Z, n.Z, 0,
                0, 0, 0, 1.0
            });
        }

        public static Matrix3d WorldToPlane(Vector3d normal)
        {
            var p = PlaneToWorld(normal).m;
            var t = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    t[i * 4 + j] = p[j * 4 + i];
                }
            }
            return new Matrix3d(t);
        }
    }

    public class Point3dCollection : List<Point3d>
    {
    }

    public class DoubleCollection : List<double>
    {
    }

    public class KnotCollection : List<double>
    {
        public double Tolerance { get; set; } = 1e-9;
    }

    public abstract class Entity3d
    {
    }

    public abstract class Curve3d : Entity3d
    {
    }

    /// <summary>A curve of the modeler, as a Brep edge gives it, that wraps the native curve.</summary>
    public class ExternalCurve3d : Curve3d
    {
        internal ExternalCurve3d(Curve3d nativeCurve)
        {
            NativeCurve = nativeCurve;
        }

        public Curve3d NativeCurve { get; }
    }

    public class LineSegment3d : Curve3d
    {
        public LineSegment3d(Point3d point1, Point3d point2)
        {
            StartPoint = point1;
            EndPoint = point2;
        }

        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
    }

    public class CircularArc3d : Curve3d
    {
        public CircularArc3d(Point3d center, Vector3d normal, Vector3d referenceVector, double radius, double startAngle, double endAngle)
        {
            Center = center;
            Normal = normal;
            ReferenceVector = referenceVector;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point3d Center { get; }
        public Vector3d Normal { get; }
        public Vector3d ReferenceVector { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }
    }

    public class EllipticalArc3d : Curve3d
    {
        public EllipticalArc3d(Point3d center, Vector3d majorAxis, Vector3d minorAxis, double majorRadius, double minorRadius, double startAngle, double endAngle)
        {
            Center = center;
            MajorAxis = majorAxis.GetNormal();
            MinorAxis = minorAxis.GetNormal();
            MajorRadius = majorRadius;
            MinorRadius = minorRadius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point3d Center { get; }
        public Vector3d MajorAxis { get; }
        public Vector3d MinorAxis { get; }
        public double MajorRadius { get; }
        public double MinorRadius { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }
        public Vector3d Normal => MajorAxis.CrossProduct(MinorAxis).GetNormal();
    }

    public class NurbCurve3dData
    {
        internal NurbCurve3dData(NurbCurve3d curve)
        {
            Degree = curve.Degree;
            Knots = curve.Knots;
            ControlPoints = curve.ControlPoints;
            Weights = curve.Weights;
        }

        public int Degree { get; }
        public KnotCollection Knots { get; }
        public Point3dCollection ControlPoints { get; }
        public DoubleCollection Weights { get; }
    }

    public class NurbCurve3d : Curve3d
    {
        public NurbCurve3d(int degree, KnotCollection knots, Point3dCollection controlPoints, DoubleCollection weights, bool isPeriodic)
        {
            // The isPeriodic argument is dropped in this stub, so every curve built here is stored
            // as non-periodic, unlike AutoCAD, which builds a periodic curve when it is true.
            Degree = degree;
            Knots = knots;
            ControlPoints = controlPoints;
            Weights = weights;
        }

        public int Degree { get; }
        internal KnotCollection Knots { get; }
        internal Point3dCollection ControlPoints { get; }
        internal DoubleCollection Weights { get; }
        public NurbCurve3dData DefinitionData => new NurbCurve3dData(this);
    }
}
