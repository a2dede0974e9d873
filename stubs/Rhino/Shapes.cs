// Stand-in for RhinoCommon outside Rhino: planes, lines, circles, arcs and polylines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Plane
    {
        /// <summary>X along xDirection, Y the part of yDirection perpendicular to it, normal X x Y.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            var x = xDirection; x.Unitize();
            var z = Vector3d.CrossProduct(x, yDirection); z.Unitize();
            XAxis = x; ZAxis = z; YAxis = Vector3d.CrossProduct(z, x);
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            var z = normal; z.Unitize();
            var helper = Math.Abs(z.X) < 0.5 ? Vector3d.XAxis : Math.Abs(z.Y) < 0.5 ? Vector3d.YAxis : Vector3d.ZAxis;
            var y = Vector3d.CrossProduct(z, helper); y.Unitize();
            XAxis = Vector3d.CrossProduct(y, z); YAxis = y; ZAxis = z;
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public Vector3d Normal => ZAxis;
        /// <summary>
        /// Checks only the lengths of the X and Z axes, not the Y axis or that the axes are
        /// perpendicular, whereas RhinoCommon also requires an orthonormal frame.
        /// </summary>
        public bool IsValid => Origin.IsValid && Math.Abs(ZAxis.Length - 1) < 1e-9 && Math.Abs(XAxis.Length - 1) < 1e-9;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        /// <summary>X axis world Z, Y axis world X, normal world Y.</summary>
        public static Plane WorldZX => new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis);

        public Point3d PointAt(double u, double v) => Origin + u * XAxis + v * YAxis;
        /// <summary>Signed distance along the normal.</summary>
        public double DistanceTo(Point3d p) => (p - Origin) * ZAxis;

        public bool Transform(Transform xform)
        {
            this = new Plane(xform * Origin, xform * XAxis, xform * YAxis);
            return IsValid;
        }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }

        public Line(Point3d start, Vector3d direction, double length)
        {
            var d = direction; d.Unitize();
            From = start; To = start + d * length;
        }

        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public Vector3d Direction => To - From;
        public double Length => From.DistanceTo(To);
        public Vector3d UnitTangent { get { var d = Direction; d.Unitize(); return d; } }
    }

    public struct Circle
    {
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }

        public Plane Plane { get; set; }
        public double Radius { get; set; }
        public Point3d PointAt(double angle) => Plane.PointAt(Radius * Math.Cos(angle), Radius * Math.Sin(angle));
    }

    /// <summary>
    /// A circular arc sweeping from AngleDomain.T0 to AngleDomain.T1 about the plane normal; it is
    /// valid only for an increasing angle domain of at most 2*pi.
    /// </summary>
    public struct Arc
    {
        public Arc(Circle circle, Interval angleIntervalRadians)
        {
            Plane = circle.Plane; Radius = circle.Radius; AngleDomain = angleIntervalRadians;
        }

        /// <summary>The arc from start through interior to end.</summary>
        public Arc(Point3d start, Point3d interior, Point3d end)
        {
            Vector3d a = start - end, b = interior - end, axb = Vector3d.CrossProduct(a, b);
            var center = end + Vector3d.CrossProduct(a.SquareLength * b - b.SquareLength * a, axb) / (2 * axb.SquareLength);
            var normal = Vector3d.CrossProduct(interior - start, end - interior);
            var x = start - center;
            Plane = new Plane(center, x, Vector3d.CrossProduct(normal, x));
            Radius = x.Length;
            var e = end - center;
            double sweep = Math.Atan2(e * Plane.YAxis, e * Plane.XAxis);
            if (sweep <= 0) sweep += 2 * Math.PI;
            AngleDomain = new Interval(0, sweep);
        }

        public Plane Plane { get; set; }
        public double Radius { get; set; }
        public Interval AngleDomain { get; set; }
        public Point3d Center => Plane.Origin;
        public double Length => Radius * AngleDomain.Length;
        public static Arc Unset => default;

        public bool IsValid => RhinoMath.IsValidDouble(Radius) && Radius > 0 && Plane.IsValid && AngleDomain.IsValid
            && AngleDomain.Length > 0 && AngleDomain.Length <= 2 * Math.PI * (1 + 1e-12);

        public Point3d PointAt(double angle) => new Circle(Plane, Radius).PointAt(angle);
    }

    /// <summary>An ordered list of points.</summary>
    public class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }

        /// <summary>A degree-1 NURBS curve with vertex i at parameter i.</summary>
        public NurbsCurve ToNurbsCurve() =>
            Count < 2 ? null : NurbsCurve.CreateDegree1(ToArray(), Enumerable.Range(0, Count).Select(i => (double)i).ToArray());
    }
}
