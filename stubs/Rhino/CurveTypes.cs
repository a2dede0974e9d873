// Stand-in for RhinoCommon outside Rhino: the curve kinds the plug-in builds (line, arc,
// polyline, NURBS and polycurve).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A straight segment; natural parameter 0..1 from start to end, domain [0, length].</summary>
    public class LineCurve : Curve
    {
        private Point3d from, to;

        public LineCurve(Point3d from, Point3d to) : base(new Interval(0, 1), new Interval(0, from == to ? 1 : from.DistanceTo(to)))
        {
            this.from = from;
            this.to = to;
        }

        public LineCurve(Line line) : this(line.From, line.To) { }

        public Line Line => new Line(Eval(Nat.T0), Eval(Nat.T1));

        internal override Point3d Eval(double s) => from + s * (to - from);
        internal override Vector3d Deriv(double s, bool fromBelow) => to - from;
        internal override bool ShapeIsValid => from.IsValid && to.IsValid && from != to;
        internal override bool IsPolylineLike => true;
        protected override Curve Copy() => (Curve)MemberwiseClone();
        protected override void Xform(Transform xform) { from = xform * from; to = xform * to; }

        public override Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            var v = distance * OffsetDirection(plane, to - from);
            var line = Line;
            return new Curve[] { new LineCurve(line.From + v, line.To + v) { Domain = Dom } };
        }
    }

    /// <summary>A circular arc; the natural parameter is the angle, domain [0, length].</summary>
    public class ArcCurve : Curve
    {
        private Arc arc;

        public ArcCurve(Arc arc) : base(arc.AngleDomain, new Interval(0, arc.Length > 0 ? arc.Length : 1)) { this.arc = arc; }

        public Arc Arc => new Arc(new Circle(arc.Plane, arc.Radius), Nat);
        public double Radius => arc.Radius;

        internal override Point3d Eval(double s) => arc.PointAt(s);
        internal override Vector3d Deriv(double s, bool fromBelow) =>
            arc.Radius * (-Math.Sin(s) * arc.Plane.XAxis + Math.Cos(s) * arc.Plane.YAxis);
        internal override bool ShapeIsValid => Arc.IsValid;
        internal override int Subdivisions => Math.Max(2, (int)Math.Ceiling(Math.Abs(Nat.Length) / (Math.PI / 16)));
        protected override Curve Copy() => (Curve)MemberwiseClone();

        protected override void Xform(Transform xform)
        {
            var plane = arc.Plane;
            double scale = (xform * plane.XAxis).Length;
            plane.Transform(xform);
            arc.Plane = plane;
            arc.Radius *= scale;
        }

        public override bool IsArc(double tolerance) => IsValid;

        /// <summary>Mirrors the plane's Y axis, so the reversed arc keeps an increasing angle domain.</summary>
        public override bool Reverse()
        {
            arc.Plane = new Plane(arc.Plane.Origin, arc.Plane.XAxis, -arc.Plane.YAxis);
            Nat = new Interval(-Nat.T1, -Nat.T0);
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = base.GetBoundingBox(accurate);
            var axes = new[] { Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis };
            foreach (var e in axes)
            {
                double extreme = Math.Atan2(arc.Plane.YAxis * e, arc.Plane.XAxis * e);
                for (int k = -4; k <= 4; k++)
                {
                    double a = extreme + k * Math.PI;
                    if (a > Nat.Min && a < Nat.Max) box.Union(Eval(a));
                }
            }
            return box;
        }

        /// <summary>In its own plane an arc offsets to a concentric arc.</summary>
        public override Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            var a = Arc;
            if (Math.Abs(Math.Abs(a.Plane.ZAxis * plane.ZAxis) - 1) > 1e-9) return base.Offset(plane, distance, tolerance, cornerStyle);
            var radial = PointAtStart - a.Center;
            radial.Unitize();
            double r = a.Radius + distance * (OffsetDirection(plane, DerivativeAt(Dom.T0)) * radial);
            if (!(r > 0)) return null;
            return new Curve[] { new ArcCurve(new Arc(new Circle(a.Plane, r), a.AngleDomain)) { Domain = Dom } };
        }
    }

    /// <summary>Straight segments through points; vertex i at natural parameter i.</summary>
    public class PolylineCurve : Curve
    {
        private Point3d[] pts;

        public PolylineCurve(IEnumerable<Point3d> points) : this(points.ToArray()) { }

        private PolylineCurve(Point3d[] points) : base(new Interval(0, points.Length - 1), new Interval(0, points.Length - 1)) { pts = points; }

        public int PointCount => Active().Length;
        public Point3d Point(int index) => Active()[index];

        private Point3d[] Active() => Nat.T0 == 0 && Nat.T1 == pts.Length - 1 ? pts : SampleParams().Select(PointAt).ToArray();

        private int Segment(double s, bool fromBelow) =>
            Math.Max(0, Math.Min(pts.Length - 2, fromBelow ? (int)Math.Ceiling(s) - 1 : (int)Math.Floor(s)));

        internal override Point3d Eval(double s)
        {
            int i = Segment(s, false);
            return pts[i] + (s - i) * (pts[i + 1] - pts[i]);
        }

        internal override Vector3d Deriv(double s, bool fromBelow)
        {
            int i = Segment(s, fromBelow);
            return pts[i + 1] - pts[i];
        }

        internal override IEnumerable<double> NatBreaks() => Enumerable.Range(0, pts.Length).Select(i => (double)i);
        internal override bool ShapeIsValid => pts.Length >= 2 && pts.All(p => p.IsValid) && pts.Any(p => p != pts[0]);
        internal override bool IsPolylineLike => true;
        protected override Curve Copy() { var c = (PolylineCurve)MemberwiseClone(); c.pts = (Point3d[])pts.Clone(); return c; }
        protected override void Xform(Transform xform) { for (int i = 0; i < pts.Length; i++) pts[i] = xform * pts[i]; }
    }

    /// <summary>A non-rational clamped B-spline evaluated with de Boor's algorithm.</summary>
    public class NurbsCurve : Curve
    {
        private readonly int degree;
        private readonly double[] knots;  // full clamped knot vector, points + degree + 1 long
        private Point3d[] points;
        private Point3d[] hodograph;      // control points of the derivative (degree - 1, knots without the end ones)

        internal NurbsCurve(int degree, double[] knots, Point3d[] points)
            : base(new Interval(knots[degree], knots[points.Length]), new Interval(knots[degree], knots[points.Length]))
        {
            this.degree = degree;
            this.knots = knots;
            this.points = points;
            MakeHodograph();
        }

        public int Degree => degree;

        private void MakeHodograph()
        {
            hodograph = new Point3d[Math.Max(points.Length - 1, 0)];
            for (int i = 0; i < hodograph.Length; i++)
            {
                double den = knots[i + degree + 1] - knots[i + 1];
                hodograph[i] = Point3d.Origin + (den > 0 ? degree / den * (points[i + 1] - points[i]) : Vector3d.Zero);
            }
        }

        private static Point3d DeBoor(int p, double[] u, int offset, Point3d[] c, double s, bool fromBelow)
        {
            int lo = p, hi = c.Length;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (fromBelow ? s <= u[mid + offset] : s < u[mid + offset]) hi = mid; else lo = mid;
            }
            var d = new Point3d[p + 1];
            for (int j = 0; j <= p; j++) d[j] = c[j + lo - p];
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    int i = j + lo - p;
                    double den = u[i + p - r + 1 + offset] - u[i + offset];
                    d[j] = d[j - 1] + (den == 0 ? 0 : (s - u[i + offset]) / den) * (d[j] - d[j - 1]);
                }
            return d[p];
        }

        internal override Point3d Eval(double s) => DeBoor(degree, knots, 0, points, s, false);
        internal override Vector3d Deriv(double s, bool fromBelow) =>
            degree == 0 ? Vector3d.Zero : DeBoor(degree - 1, knots, 1, hodograph, s, fromBelow) - Point3d.Origin;
        internal override IEnumerable<double> NatBreaks() => knots.Skip(degree).Take(points.Length - degree + 1).Distinct();
        internal override int Subdivisions => degree == 1 ? 1 : 8;
        internal override bool IsPolylineLike => degree == 1;
        internal override bool ShapeIsValid => degree >= 1 && points.Length > degree && knots.Length == points.Length + degree + 1
            && knots[degree] < knots[points.Length] && knots.Zip(knots.Skip(1), (a, b) => a <= b).All(x => x) && points.All(p => p.IsValid);

        protected override Curve Copy() { var c = (NurbsCurve)MemberwiseClone(); c.points = (Point3d[])points.Clone(); return c; }
        protected override void Xform(Transform xform) { points = points.Select(p => xform * p).ToArray(); MakeHodograph(); }
        public override NurbsCurve ToNurbsCurve() => (NurbsCurve)Copy();

        /// <summary>Degree 1 through the points, point i at parameter t[i].</summary>
        internal static NurbsCurve CreateDegree1(IList<Point3d> pts, IList<double> t)
        {
            var k = new double[pts.Count + 2];
            for (int i = 0; i < pts.Count; i++) k[i + 1] = t[i];
            k[0] = t[0];
            k[k.Length - 1] = t[t.Count - 1];
            return new NurbsCurve(1, k, pts.ToArray());
        }

        /// <summary>
        /// The cubic spline through q[i] at parameter u[i] with the given end derivatives. With
        /// directionsOnly, or when zero, the speed (and then the direction) comes from the parabola
        /// through the three end points.
        /// </summary>
        internal static NurbsCurve Interpolate(IList<Point3d> q, IList<double> u, Vector3d d0, Vector3d d1, bool directionsOnly)
        {
            int n = q.Count;
            d0 = EndDerivative(q, u, true, d0, directionsOnly);
            d1 = EndDerivative(q, u, false, d1, directionsOnly);
            var k = new double[n + 6];
            for (int i = 0; i < 4; i++) { k[i] = u[0]; k[n + 2 + i] = u[n - 1]; }
            for (int i = 1; i < n - 1; i++) k[i + 3] = u[i];
            var p = new Point3d[n + 2];
            p[0] = q[0];
            p[1] = q[0] + (u[1] - u[0]) / 3 * d0;
            p[n] = q[n - 1] - (u[n - 1] - u[n - 2]) / 3 * d1;
            p[n + 1] = q[n - 1];
            // Row k (point q[k], k = 1..n-2): N0 p[k] + N1 p[k+1] + N2 p[k+2] = q[k]; tridiagonal in p[2..n-1].
            int m = n - 2;
            var sub = new double[m]; var diag = new double[m]; var sup = new double[m]; var rhs = new Vector3d[m];
            for (int r = 0; r < m; r++)
            {
                var b = Basis(r + 4, u[r + 1], k);
                sub[r] = b[0]; diag[r] = b[1]; sup[r] = b[2];
                rhs[r] = q[r + 1] - Point3d.Origin;
                if (r == 0) rhs[r] -= b[0] * (p[1] - Point3d.Origin);
                if (r == m - 1) rhs[r] -= b[2] * (p[n] - Point3d.Origin);
            }
            for (int r = 1; r < m; r++)
            {
                double f = sub[r] / diag[r - 1];
                diag[r] -= f * sup[r - 1];
                rhs[r] -= f * rhs[r - 1];
            }
            for (int r = m - 1; r >= 0; r--)
                p[r + 2] = Point3d.Origin + (rhs[r] - (r + 1 < m ? sup[r] * (p[r + 3] - Point3d.Origin) : Vector3d.Zero)) / diag[r];
            return new NurbsCurve(3, k, p);
        }

        private static Vector3d EndDerivative(IList<Point3d> q, IList<double> u, bool atStart, Vector3d given, bool directionsOnly)
        {
            if (!given.IsZero && !directionsOnly) return given;
            int n = q.Count;
            Vector3d d;
            if (n == 2) d = (q[1] - q[0]) / (u[1] - u[0]);
            else
            {
                // derivative of the parabola through the three end points
                int i0 = atStart ? 0 : n - 1, i1 = atStart ? 1 : n - 2, i2 = atStart ? 2 : n - 3;
                double h1 = u[i1] - u[i0], h2 = u[i2] - u[i1];
                d = (q[i1] - q[i0]) / h1 * ((2 * h1 + h2) / (h1 + h2)) - (q[i2] - q[i1]) / h2 * (h1 / (h1 + h2));
            }
            return given.Unitize() ? given * d.Length : d;
        }

        /// <summary>The four cubic B-spline basis values at t in span i.</summary>
        private static double[] Basis(int i, double t, double[] k)
        {
            var n = new double[4]; var left = new double[4]; var right = new double[4];
            n[0] = 1;
            for (int j = 1; j <= 3; j++)
            {
                left[j] = t - k[i + 1 - j];
                right[j] = k[i + j] - t;
                double saved = 0;
                for (int r = 0; r < j; r++)
                {
                    double tmp = n[r] / (right[r + 1] + left[j - r]);
                    n[r] = saved + right[r + 1] * tmp;
                    saved = left[j - r] * tmp;
                }
                n[j] = saved;
            }
            return n;
        }

        /// <summary>Clamped cubics over consecutive domains joined into one, with a triple knot at each joint.</summary>
        internal static NurbsCurve JoinCubics(List<NurbsCurve> parts)
        {
            if (parts.Count == 1) return parts[0];
            var k = new List<double>();
            var p = new List<Point3d>();
            for (int i = 0; i < parts.Count; i++)
            {
                var c = parts[i];
                bool last = i == parts.Count - 1;
                k.AddRange(c.knots.Skip(i == 0 ? 0 : 4).Take(c.knots.Length - (i == 0 ? 0 : 4) - (last ? 0 : 1)));
                p.AddRange(c.points.Skip(i == 0 ? 0 : 1));
            }
            return new NurbsCurve(3, k.ToArray(), p.ToArray());
        }
    }

    /// <summary>
    /// Segments run one after another, each over a span as long as its own domain; the polycurve's
    /// domain maps linearly onto the running total.
    /// </summary>
    public class PolyCurve : Curve
    {
        private List<Curve> segments = new List<Curve>();
        private double[] starts = { 0 };  // running total of segment domain lengths

        public PolyCurve() : base(new Interval(0, 0), new Interval(0, 0)) { }

        /// <summary>Takes the curves as they are (no copies).</summary>
        internal PolyCurve(IEnumerable<Curve> curves) : this()
        {
            foreach (var c in curves) Add(c);
        }

        public int SegmentCount => segments.Count;
        public Curve SegmentCurve(int index) => segments[index];

        public bool Append(Curve curve)
        {
            // Unlike RhinoCommon, which fails when the polycurve is closed and moves the new
            // segment's start onto the current end, this stub only rejects null or invalid curves
            // and appends a copy wherever it lies.
            if (curve == null || !curve.IsValid) return false;
            Add(curve.DuplicateCurve());
            return true;
        }

        public bool Append(Line line) => Append(new LineCurve(line));
        public bool Append(Arc arc) => Append(new ArcCurve(arc));

        private void Add(Curve c)
        {
            double scale = Nat.Length > 0 ? Dom.Length / Nat.Length : 1, t0 = segments.Count == 0 ? c.Dom.T0 : Dom.T0;
            segments.Add(c);
            Rebuild();
            Dom = new Interval(t0, t0 + Nat.Length * scale);
        }

        private void Rebuild()
        {
            starts = new double[segments.Count + 1];
            for (int i = 0; i < segments.Count; i++) starts[i + 1] = starts[i] + segments[i].Dom.Length;
            Nat = new Interval(0, starts[segments.Count]);
        }

        private int SegmentAt(double s, bool fromBelow)
        {
            int lo = 0, hi = segments.Count;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (fromBelow ? s <= starts[mid] : s < starts[mid]) hi = mid; else lo = mid;
            }
            return lo;
        }

        internal override Point3d Eval(double s)
        {
            int i = SegmentAt(s, false);
            return segments[i].PointAt(segments[i].Dom.T0 + s - starts[i]);
        }

        internal override Vector3d Deriv(double s, bool fromBelow)
        {
            int i = SegmentAt(s, fromBelow);
            return segments[i].DerivativeAt(segments[i].Dom.T0 + s - starts[i], fromBelow);
        }

        internal override IEnumerable<double> NatBreaks() => starts;
        internal override bool IsPolylineLike => segments.All(c => c.IsPolylineLike);
        internal override bool ShapeIsValid => segments.Count > 0 && segments.All(c => c.IsValid);

        protected override Curve Copy()
        {
            var c = (PolyCurve)MemberwiseClone();
            c.segments = segments.Select(s => s.DuplicateCurve()).ToList();
            return c;
        }

        protected override void Xform(Transform xform) => segments.ForEach(s => s.Transform(xform));

        internal override List<double> SampleParams()
        {
            var all = new List<double>();
            for (int i = 0; i < segments.Count; i++)
                foreach (var t in segments[i].SampleParams()) all.Add(ToDomain(starts[i] + t - segments[i].Dom.T0));
            all.Sort();
            double eps = 1e-12 * Math.Max(1, Math.Abs(Dom.T0) + Math.Abs(Dom.T1));
            var result = new List<double> { Dom.T0 };
            foreach (var t in all)
                if (t > result[result.Count - 1] + eps && t < Dom.T1 - eps) result.Add(t);
            result.Add(Dom.T1);
            return result;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = BoundingBox.Empty;
            foreach (var s in segments) box.Union(s.GetBoundingBox(accurate));
            return box;
        }

        /// <summary>Copies of the segments, each with its sub-range of this curve's domain.</summary>
        public Curve[] Explode()
        {
            var pieces = new Curve[segments.Count];
            for (int i = 0; i < pieces.Length; i++)
            {
                pieces[i] = segments[i].DuplicateCurve();
                pieces[i].Dom = new Interval(ToDomain(starts[i]), ToDomain(starts[i + 1]));
            }
            return pieces;
        }

        /// <summary>Replaces nested polycurves by their segments.</summary>
        public bool RemoveNesting()
        {
            if (!segments.Any(s => s is PolyCurve)) return false;
            var flat = new List<Curve>();
            foreach (var s in segments)
            {
                if (s is PolyCurve pc) { pc.RemoveNesting(); flat.AddRange(pc.Explode()); }
                else flat.Add(s);
            }
            segments = flat;
            Rebuild();
            return true;
        }

        /// <summary>A polycurve of the trimmed segments, keeping the parameter values.</summary>
        public override Curve Trim(Interval domain)
        {
            if (!TrimRange(domain, out double a, out double b)) return null;
            double sa = ToNat(a), sb = ToNat(b), eps = 1e-12 * Math.Max(1, Nat.Length);
            var pieces = new List<Curve>();
            var bounds = new List<double> { a };
            for (int i = 0; i < segments.Count; i++)
            {
                double lo = Math.Max(sa, starts[i]), hi = Math.Min(sb, starts[i + 1]);
                if (hi - lo <= eps) continue;
                double shift = segments[i].Dom.T0 - starts[i];
                var piece = segments[i].Trim(new Interval(lo + shift, hi + shift));
                if (piece == null) continue;
                if (pieces.Count > 0) bounds.Add(ToDomain(lo));
                pieces.Add(piece);
            }
            if (pieces.Count == 0) return null;
            bounds.Add(b);
            for (int i = 0; i < pieces.Count; i++) pieces[i].Dom = new Interval(bounds[i], bounds[i + 1]);
            return new PolyCurve(pieces) { Dom = new Interval(a, b) };
        }

        /// <summary>Segments offset one by one; line-to-line corners meet sharp, other gaps are bridged by lines.</summary>
        public override Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            // The cornerStyle argument is ignored here: adjoining line offsets always meet in a
            // miter and every other gap wider than tolerance gets a straight bridging line,
            // whereas RhinoCommon shapes offset corners by the requested style.
            var parts = new List<Curve>();
            foreach (var seg in Explode())
            {
                var o = seg.Offset(plane, distance, tolerance, cornerStyle);
                if (o == null || o.Length != 1) return null;
                var next = o[0];
                var prev = parts.Count > 0 ? parts[parts.Count - 1] : null;
                if (prev != null && prev.PointAtEnd.DistanceTo(next.PointAtStart) > tolerance)
                {
                    if (prev is LineCurve && next is LineCurve)
                    {
                        var m = seg.PointAtStart + distance * Miter(OffsetDirection(plane, prev.TangentAtEnd), OffsetDirection(plane, next.TangentAtStart));
                        parts[parts.Count - 1] = new LineCurve(prev.PointAtStart, m) { Domain = prev.Dom };
                        next = new LineCurve(m, next.PointAtEnd) { Domain = next.Dom };
                    }
                    else parts.Add(new LineCurve(prev.PointAtEnd, next.PointAtStart));
                }
                parts.Add(next);
            }
            return new Curve[] { new PolyCurve(parts) };
        }
    }
}
