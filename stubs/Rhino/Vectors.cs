// Stand-in for RhinoCommon outside Rhino: points, vectors, intervals, bounding boxes and
// transforms, as the plug-in uses them.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        public double DistanceTo(Point3d other) => (this - other).Length;
        public double DistanceToSquared(Point3d other) => (this - other).SquareLength;

        public void Transform(Transform xform) => this = xform * this;

        /// <summary>Keeps the first of every group of points closer than the tolerance, in order.</summary>
        public static Point3d[] CullDuplicates(IEnumerable<Point3d> points, double tolerance)
        {
            if (points == null) return null;
            var kept = new List<Point3d>();
            double tol2 = tolerance * tolerance;
            foreach (var p in points)
            {
                bool near = false;
                foreach (var k in kept)
                    if (p.DistanceToSquared(k) <= tol2) { near = true; break; }
                if (!near) kept.Add(p);
            }
            return kept.ToArray();
        }

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator *(double s, Point3d p) => p * s;
        public static Point3d operator /(Point3d p, double s) => new Point3d(p.X / s, p.Y / s, p.Z / s);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);

        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => (X, Y, Z).GetHashCode();
        public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(SquareLength);
        public double SquareLength => X * X + Y * Y + Z * Z;
        public bool IsZero => X == 0 && Y == 0 && Z == 0;

        /// <summary>Scales to length 1; a zero or invalid vector stays as it is and gives false.</summary>
        public bool Unitize()
        {
            double len = Length;
            if (!(len > 0) || double.IsInfinity(len)) return false;
            X /= len; Y /= len; Z /= len;
            return true;
        }

        public void Transform(Transform xform) => this = xform * this;

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
        /// <summary>Dot product.</summary>
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);
        /// <summary>Signed: T1 - T0.</summary>
        public double Length => T1 - T0;
        public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);

        public bool IncludesParameter(double t) => t >= Min && t <= Max;
        public double ParameterAt(double normalized) => T0 + normalized * (T1 - T0);
        public double NormalizedParameterAt(double t) => T1 == T0 ? 0 : (t - T0) / (T1 - T0);

        /// <summary>The overlap of two intervals; invalid (NaN ends) when they don't overlap.</summary>
        public static Interval FromIntersection(Interval a, Interval b)
        {
            double lo = Math.Max(a.Min, b.Min), hi = Math.Min(a.Max, b.Max);
            return lo <= hi ? new Interval(lo, hi) : new Interval(double.NaN, double.NaN);
        }

        public override string ToString() => FormattableString.Invariant($"{T0},{T1}");
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }

        public BoundingBox(IEnumerable<Point3d> points) : this(new Point3d(1, 0, 0), new Point3d(-1, 0, 0))
        {
            foreach (var p in points) Union(p);
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public void Union(Point3d p)
        {
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            Union(other.Min);
            Union(other.Max);
        }

        public static BoundingBox Union(BoundingBox a, BoundingBox b) { a.Union(b); return a; }

        public override string ToString() => $"{Min} - {Max}";
    }

    /// <summary>A 4x4 affine transform, row-major.</summary>
    public struct Transform
    {
        /// <summary>
        /// Null in a default Transform, and both multiplication operators then act as the identity,
        /// whereas RhinoCommon's default Transform is the all-zero matrix.
        /// </summary>
        private double[] m;

        public static Transform Identity => new Transform { m = new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 } };

        /// <summary>Maps coordinates in plane a's frame to the same coordinates in plane b's frame.</summary>
        public static Transform PlaneToPlane(Plane a, Plane b)
        {
            var x = Identity;
            Vector3d[] av = { a.XAxis, a.YAxis, a.ZAxis }, bv = { b.XAxis, b.YAxis, b.ZAxis };
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                {
                    double s = 0;
                    for (int k = 0; k < 3; k++) s += Get(bv[k], r) * Get(av[k], c);
                    x.m[r * 4 + c] = s;
                }
            var moved = x * (a.Origin - Point3d.Origin);
            for (int r = 0; r < 3; r++) x.m[r * 4 + 3] = Get(b.Origin - Point3d.Origin, r) - Get(moved, r);
            return x;
        }

        private static double Get(Vector3d v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;

        public static Point3d operator *(Transform t, Point3d p)
        {
            var x = t.m ?? Identity.m;
            double w = x[12] * p.X + x[13] * p.Y + x[14] * p.Z + x[15];
            if (w == 0) w = 1;
            return new Point3d((x[0] * p.X + x[1] * p.Y + x[2] * p.Z + x[3]) / w,
                               (x[4] * p.X + x[5] * p.Y + x[6] * p.Z + x[7]) / w,
                               (x[8] * p.X + x[9] * p.Y + x[10] * p.Z + x[11]) / w);
        }

        public static Vector3d operator *(Transform t, Vector3d v)
        {
            var x = t.m ?? Identity.m;
            return new Vector3d(x[0] * v.X + x[1] * v.Y + x[2] * v.Z,
                                x[4] * v.X + x[5] * v.Y + x[6] * v.Z,
                                x[8] * v.X + x[9] * v.Y + x[10] * v.Z);
        }
    }
}
