// Stand-in for RhinoCommon outside Rhino: the curve base class. Each curve evaluates itself on
// its own natural parameter (Nat, the part in use) and maps Domain linearly onto it; measuring,
// dividing, splitting, offsetting and intersecting work on samples of the curve, refined
// numerically.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry
{
    /// <summary>
    /// Boxes, NURBS forms, offsets and fillets in this stub are built from samples or straight
    /// chords, so they only approximate the curves. RhinoCommon works on the exact curve.
    /// </summary>
    public enum CurveKnotStyle { Uniform, Chord, ChordSquareRoot }
    public enum Continuity
    {
        None, C0_continuous, C1_continuous, C2_continuous, G1_continuous, G2_continuous,
        C0_locus_continuous, C1_locus_continuous, C2_locus_continuous, G1_locus_continuous, G2_locus_continuous
    }
    public enum CurveOffsetCornerStyle { None, Sharp, Round, Smooth, Chamfer }
    public enum CurveEnd { None, Start, End, Both }
    public enum CurveExtensionStyle { Line, Arc, Smooth }

    public abstract class GeometryBase
    {
        public abstract bool IsValid { get; }
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public abstract bool Transform(Transform xform);
        public abstract GeometryBase Duplicate();
        public GeometryBase DuplicateShallow() => Duplicate();
    }

    public abstract class Curve : GeometryBase
    {
        internal Interval Dom;
        /// <summary>The part of the curve's natural parameter range in use; Dom maps linearly onto it.</summary>
        internal Interval Nat;

        internal Curve(Interval natural, Interval domain) { Nat = natural; Dom = domain; }

        public Interval Domain { get => Dom; set { if (value.T0 < value.T1) Dom = value; } }

        internal abstract Point3d Eval(double s);
        /// <summary>Derivative by the natural parameter; fromBelow picks the span that ends at s.</summary>
        internal abstract Vector3d Deriv(double s, bool fromBelow);
        internal abstract bool ShapeIsValid { get; }
        internal virtual IEnumerable<double> NatBreaks() => Enumerable.Empty<double>();
        internal virtual int Subdivisions => 1;
        internal virtual bool IsPolylineLike => false;
        protected abstract Curve Copy();
        protected abstract void Xform(Transform xform);

        internal double ToNat(double t) => t == Dom.T1 ? Nat.T1 : Nat.ParameterAt(Dom.NormalizedParameterAt(t));
        internal double ToDomain(double s) => s == Nat.T1 ? Dom.T1 : Dom.ParameterAt(Nat.NormalizedParameterAt(s));

        public override bool IsValid => Dom.IsValid && Dom.T0 < Dom.T1 && Nat.IsValid && Nat.Length != 0 && ShapeIsValid;
        public Point3d PointAt(double t) => Eval(ToNat(t));
        public Point3d PointAtStart => PointAt(Dom.T0);
        public Point3d PointAtEnd => PointAt(Dom.T1);
        internal Vector3d DerivativeAt(double t, bool fromBelow = false) => Deriv(ToNat(t), fromBelow) * (Nat.Length / Dom.Length);
        public Vector3d TangentAt(double t) { var d = DerivativeAt(t); d.Unitize(); return d; }
        public Vector3d TangentAtStart => TangentAt(Dom.T0);
        public Vector3d TangentAtEnd => TangentAt(Dom.T1);

        public Curve DuplicateCurve() => Copy();
        /// <summary>Turns the curve around within the same domain.</summary>
        public virtual bool Reverse() { Nat = new Interval(Nat.T1, Nat.T0); return true; }
        public override GeometryBase Duplicate() => Copy();
        public override bool Transform(Transform xform) { Xform(xform); return true; }
        /// <summary>
        /// This base version fits a cubic through samples. RhinoCommon returns an exact NURBS form
        /// for lines, arcs and other curves.
        /// </summary>
        public virtual NurbsCurve ToNurbsCurve() => IsValid ? SmoothNurbs() : null;

        /// <summary>Ascending domain parameters: the ends, the breaks, and each span subdivided.</summary>
        internal virtual List<double> SampleParams() =>
            Refined(InteriorBreaks().Prepend(Dom.T0).Append(Dom.T1).ToList(), Subdivisions);

        internal IEnumerable<double> InteriorBreaks() =>
            NatBreaks().Select(ToDomain).Where(t => t > Dom.T0 && t < Dom.T1).Distinct().OrderBy(t => t);

        private static readonly double[] GaussX = { 0, -0.5384693101056831, 0.5384693101056831, -0.9061798459386640, 0.9061798459386640 };
        private static readonly double[] GaussW = { 0.5688888888888889, 0.4786286704993665, 0.4786286704993665, 0.2369268850561891, 0.2369268850561891 };

        /// <summary>Arc length between two parameters of one smooth span (5-point Gauss-Legendre).</summary>
        internal double SpanLength(double a, double b)
        {
            double h = 0.5 * (b - a), m = 0.5 * (a + b), sum = 0;
            for (int i = 0; i < 5; i++) sum += GaussW[i] * DerivativeAt(m + h * GaussX[i]).Length;
            return sum * h;
        }

        private double[] LengthTable(List<double> t)
        {
            var cum = new double[t.Count];
            for (int i = 1; i < t.Count; i++) cum[i] = cum[i - 1] + SpanLength(t[i - 1], t[i]);
            return cum;
        }

        public double GetLength()
        {
            var t = SampleParams();
            return LengthTable(t)[t.Count - 1];
        }

        /// <summary>Parameters at every multiple of segmentLength along the curve (the start too when includeEnds).</summary>
        public double[] DivideByLength(double segmentLength, bool includeEnds)
        {
            if (!(segmentLength > 0) || !IsValid) return null;
            var t = SampleParams();
            var cum = LengthTable(t);
            double total = cum[cum.Length - 1], eps = 1e-9 * Math.Max(1, total);
            var result = new List<double>();
            if (includeEnds) result.Add(Dom.T0);
            int k = 0;
            for (int n = 1; n * segmentLength <= total + eps; n++)
            {
                double target = n * segmentLength;
                if (target >= total - eps)
                {
                    if (includeEnds) result.Add(Dom.T1);
                    break;
                }
                while (cum[k + 1] < target) k++;
                result.Add(ParameterAtLength(t[k], t[k + 1], target - cum[k]));
            }
            return result.ToArray();
        }

        /// <summary>The parameter in [a, b] at arc length len from a (safeguarded Newton).</summary>
        private double ParameterAtLength(double a, double b, double len)
        {
            double lo = a, hi = b, x = a + (b - a) * len / SpanLength(a, b);
            for (int i = 0; i < 60; i++)
            {
                double f = SpanLength(a, x) - len;
                if (Math.Abs(f) <= 1e-12 * (1 + len)) break;
                if (f > 0) hi = x; else lo = x;
                double next = x - f / DerivativeAt(x).Length;
                x = next > lo && next < hi ? next : 0.5 * (lo + hi);
            }
            return x;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var t = SampleParams();
            // Only sampled points are enclosed, so the box can fall short of the curve between
            // samples. RhinoCommon's accurate box encloses the whole curve.
            int sub = accurate ? 16 : 4;
            var box = BoundingBox.Empty;
            for (int i = 0; i + 1 < t.Count; i++)
                for (int k = 0; k < sub; k++) box.Union(PointAt(t[i] + (t[i + 1] - t[i]) * k / sub));
            box.Union(PointAtEnd);
            return box;
        }

        /// <summary>A copy over the sub-domain, keeping its parameter values; null if the interval misses.</summary>
        public virtual Curve Trim(Interval domain)
        {
            if (!TrimRange(domain, out double a, out double b)) return null;
            var c = Copy();
            c.Nat = new Interval(ToNat(a), ToNat(b));
            c.Dom = new Interval(a, b);
            return c;
        }

        public Curve Trim(double t0, double t1) => Trim(new Interval(t0, t1));

        internal bool TrimRange(Interval iv, out double a, out double b)
        {
            a = Math.Max(iv.T0, Dom.T0);
            b = Math.Min(iv.T1, Dom.T1);
            // A reversed interval gives null here. RhinoCommon trims a closed curve across its
            // seam when t0 is greater than t1.
            return iv.T0 < iv.T1 && a < b;
        }

        /// <summary>Pieces between the places where the curve crosses the plane, in order.</summary>
        public Curve[] Split(Plane plane, double tolerance, double angleToleranceRadians)
        {
            double eps = 1e-9 * Dom.Length;
            var cuts = Intersection.Roots(this, p => plane.DistanceTo(p), tolerance)
                .Where(t => t > Dom.T0 + eps && t < Dom.T1 - eps
                    && PointAt(t).DistanceTo(PointAtStart) > tolerance && PointAt(t).DistanceTo(PointAtEnd) > tolerance)
                .ToList();
            if (cuts.Count == 0) return new[] { DuplicateCurve() };
            cuts.Insert(0, Dom.T0);
            cuts.Add(Dom.T1);
            return Enumerable.Range(0, cuts.Count - 1).Select(i => Trim(cuts[i], cuts[i + 1])).Where(c => c != null).ToArray();
        }

        internal static Vector3d OffsetDirection(Plane plane, Vector3d tangent)
        {
            var d = Vector3d.CrossProduct(tangent, plane.ZAxis);
            d.Unitize();
            return d;
        }

        /// <summary>Polyline vertices moved by distance, meeting at sharp corners.</summary>
        internal static Point3d[] OffsetPolyline(IList<Point3d> p, Plane plane, double distance)
        {
            var n = Enumerable.Range(0, p.Count - 1).Select(i => OffsetDirection(plane, p[i + 1] - p[i])).ToArray();
            return p.Select((v, i) => v + distance * Miter(n[Math.Max(i - 1, 0)], n[Math.Min(i, n.Length - 1)])).ToArray();
        }

        /// <summary>The corner offset for unit side normals a and b (a itself when they agree).</summary>
        internal static Vector3d Miter(Vector3d a, Vector3d b)
        {
            double c = 1 + a * b;
            return c > 1e-9 ? (a + b) / c : a;
        }

        /// <summary>One curve whose points are moved by distance along tangent x plane normal.</summary>
        public virtual Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            // The cornerStyle and tolerance arguments are ignored: polyline corners always meet as
            // sharp miters, and the result is always a single curve. RhinoCommon rounds, smooths
            // or chamfers corners as cornerStyle asks, and it can return several curves.
            if (!IsValid) return null;
            if (TryGetPolyline(out Polyline pl))
                return new Curve[] { new PolylineCurve(OffsetPolyline(pl, plane, distance)) { Domain = Dom } };
            var t = Refined(SampleParams(), 4);
            var pts = t.Select(x => PointAt(x) + distance * OffsetDirection(plane, DerivativeAt(x))).ToList();
            return new Curve[] { NurbsCurve.Interpolate(pts, t, DerivativeAt(Dom.T0), DerivativeAt(Dom.T1, true), true) };
        }

        private static List<double> Refined(List<double> t, int n)
        {
            var r = new List<double>();
            for (int i = 0; i + 1 < t.Count; i++)
                for (int k = 0; k < n; k++) r.Add(t[i] + (t[i + 1] - t[i]) * k / n);
            r.Add(t[t.Count - 1]);
            return r;
        }

        /// <summary>The curve with straight tangent extensions of the given length at the chosen end(s).</summary>
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            // The style argument is ignored, so each end always gets a straight line and the
            // result is a PolyCurve. RhinoCommon extends the curve with an arc or a smooth
            // continuation when style is Arc or Smooth.
            if (!IsValid || side == CurveEnd.None || !(length > 0)) return null;
            double perLength = Dom.Length / GetLength();
            var parts = new List<Curve>();
            if (side != CurveEnd.End)
            {
                var p = PointAtStart;
                parts.Add(new LineCurve(p - TangentAt(Dom.T0) * length, p) { Domain = new Interval(Dom.T0 - length * perLength, Dom.T0) });
            }
            parts.Add(DuplicateCurve());
            if (side != CurveEnd.Start)
            {
                var p = PointAtEnd;
                var d = DerivativeAt(Dom.T1, true);
                d.Unitize();
                parts.Add(new LineCurve(p, p + d * length) { Domain = new Interval(Dom.T1, Dom.T1 + length * perLength) });
            }
            var pc = new PolyCurve(parts);
            pc.RemoveNesting();
            return pc;
        }

        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            if (!IsPolylineLike || !IsValid) return false;
            polyline = new Polyline();
            foreach (var t in SampleParams())
            {
                var p = PointAt(t);
                if (polyline.Count == 0 || p != polyline[polyline.Count - 1]) polyline.Add(p);
            }
            return true;
        }

        public bool IsArc() => IsArc(RhinoMath.ZeroTolerance);

        public virtual bool IsArc(double tolerance)
        {
            if (!IsValid) return false;
            var arc = new Arc(PointAtStart, PointAt(Dom.Mid), PointAtEnd);
            return arc.IsValid && Refined(SampleParams(), 4).Select(PointAt).All(p =>
                Math.Abs(p.DistanceTo(arc.Center) - arc.Radius) <= tolerance && Math.Abs(arc.Plane.DistanceTo(p)) <= tolerance);
        }

        /// <summary>
        /// The next parameter in (t0, t1] where the curve breaks the given continuity; the locus
        /// styles also report the end of the curve.
        /// </summary>
        public bool GetNextDiscontinuity(Continuity continuityType, double t0, double t1, out double t)
        {
            t = RhinoMath.UnsetValue;
            double eps = 1e-12 * Math.Max(1, Math.Abs(Dom.T0) + Math.Abs(Dom.T1));
            foreach (var b in InteriorBreaks())
                if (b > t0 + eps && b <= t1 && Breaks(b, continuityType)) { t = b; return true; }
            if (continuityType >= Continuity.C0_locus_continuous && Dom.T1 > t0 + eps && Dom.T1 <= t1 + eps)
            {
                t = Dom.T1;
                return true;
            }
            return false;
        }

        private bool Breaks(double t, Continuity c)
        {
            if (c == Continuity.None || c == Continuity.C0_continuous || c == Continuity.C0_locus_continuous) return false;
            Vector3d l = DerivativeAt(t, true), r = DerivativeAt(t, false);
            if (c == Continuity.G1_continuous || c == Continuity.G2_continuous || c >= Continuity.G1_locus_continuous)
            {
                l.Unitize();
                r.Unitize();
            }
            return (l - r).Length > 1e-8 * Math.Max(l.Length, r.Length);
        }

        /// <summary>
        /// A cubic NURBS through dense samples at the same parameters, one piece per smooth span,
        /// for curves that have no exact NURBS form here.
        /// </summary>
        private NurbsCurve SmoothNurbs()
        {
            var cuts = new List<double> { Dom.T0 };
            cuts.AddRange(InteriorBreaks());
            cuts.Add(Dom.T1);
            var all = SampleParams();
            var parts = new List<NurbsCurve>();
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                var t = all.Where(x => x > cuts[i] && x < cuts[i + 1]).ToList();
                t.Insert(0, cuts[i]);
                t.Add(cuts[i + 1]);
                t = Refined(t, 8);
                parts.Add(NurbsCurve.Interpolate(t.Select(PointAt).ToList(), t, DerivativeAt(cuts[i]), DerivativeAt(cuts[i + 1], true), false));
            }
            return NurbsCurve.JoinCubics(parts);
        }

        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots) =>
            CreateInterpolatedCurve(points, degree, knots, Vector3d.Zero, Vector3d.Zero);

        /// <summary>
        /// A cubic spline through every point (degree 1: the polyline); end tangents are used when
        /// given, otherwise taken from the parabola through the three end points.
        /// </summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots, Vector3d startTangent, Vector3d endTangent)
        {
            var q = new List<Point3d>();
            foreach (var p in points)
                if (q.Count == 0 || p != q[q.Count - 1]) q.Add(p);
            if (q.Count < 2) return null;
            var u = new double[q.Count];
            for (int i = 1; i < q.Count; i++)
            {
                double chord = q[i].DistanceTo(q[i - 1]);
                u[i] = u[i - 1] + (knots == CurveKnotStyle.Uniform ? 1 : knots == CurveKnotStyle.Chord ? chord : Math.Sqrt(chord));
            }
            // Any degree above 1 gives a cubic here, whereas RhinoCommon builds the odd degree it
            // is asked for, such as 5.
            return degree <= 1 ? NurbsCurve.CreateDegree1(q, u) : NurbsCurve.Interpolate(q, u, startTangent, endTangent, true);
        }

        public static Curve CreateControlPointCurve(IEnumerable<Point3d> points) => CreateControlPointCurve(points, 3);

        /// <summary>A clamped uniform B-spline; the degree is capped at the point count - 1.</summary>
        public static Curve CreateControlPointCurve(IEnumerable<Point3d> points, int degree)
        {
            var p = points.ToArray();
            int d = Math.Min(degree, p.Length - 1);
            if (d < 1) return null;
            var knots = new double[p.Length + d + 1];
            for (int i = 0; i < knots.Length; i++) knots[i] = Math.Min(Math.Max(i - d, 0), p.Length - d);
            return new NurbsCurve(d, knots, p);
        }

        /// <summary>The arc of the given radius tangent to two straight curves, from curve0 to curve1.</summary>
        public static Arc CreateFillet(Curve curve0, Curve curve1, double radius, double t0, double t1)
        {
            // Each curve is taken as the straight line through its two end points, so a curved
            // input is filleted as its chord. RhinoCommon fillets the curves themselves.
            Point3d a0 = curve0.PointAtStart, a1 = curve1.PointAtStart;
            Vector3d d0 = curve0.PointAtEnd - a0, d1 = curve1.PointAtEnd - a1, w = a0 - a1;
            double a = d0 * d0, b = d0 * d1, c = d1 * d1, den = a * c - b * b;
            if (!(radius > 0) || Math.Abs(den) <= 1e-12 * a * c) return Arc.Unset;
            double s = (b * (d1 * w) - c * (d0 * w)) / den, u = (a * (d1 * w) - b * (d0 * w)) / den;
            var corner = 0.5 * ((a0 + s * d0) + (a1 + u * d1));
            Vector3d Side(Curve crv, double pick, out double reach)
            {
                var p = crv.PointAt(pick);
                var far = crv.PointAtStart.DistanceTo(corner) > crv.PointAtEnd.DistanceTo(corner) ? crv.PointAtStart : crv.PointAtEnd;
                reach = far.DistanceTo(corner);
                var v = (p.DistanceTo(corner) > RhinoMath.SqrtEpsilon * (1 + reach) ? p : far) - corner;
                v.Unitize();
                return v;
            }
            Vector3d va = Side(curve0, t0, out double reach0), vb = Side(curve1, t1, out double reach1);
            double half = 0.5 * Math.Acos(Math.Max(-1, Math.Min(1, va * vb)));
            double along = radius / Math.Tan(half);
            if (half < 1e-10 || Math.PI / 2 - half < 1e-10 || along > reach0 || along > reach1) return Arc.Unset;
            var bisector = va + vb;
            bisector.Unitize();
            var center = corner + bisector * (radius / Math.Sin(half));
            return new Arc(corner + va * along, center - bisector * radius, corner + vb * along);
        }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) =>
            JoinCurves(inputCurves, RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001);

        /// <summary>Chains curves end to start within the tolerance; each chain becomes one PolyCurve.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            var pool = inputCurves.Where(c => c != null && c.IsValid).Select(c => c.DuplicateCurve()).ToList();
            var result = new List<Curve>();
            while (pool.Count > 0)
            {
                var chain = new List<Curve> { pool[0] };
                pool.RemoveAt(0);
                for (bool grew = true; grew;)
                {
                    // Only end-to-start links are tried, and no curve is ever reversed.
                    // RhinoCommon's JoinCurves overloads shown here may reverse curves in order to
                    // join them.
                    int i = pool.FindIndex(c => c.PointAtStart.DistanceTo(chain[chain.Count - 1].PointAtEnd) <= joinTolerance);
                    if (i >= 0) chain.Add(pool[i]);
                    else if ((i = pool.FindIndex(c => c.PointAtEnd.DistanceTo(chain[0].PointAtStart) <= joinTolerance)) >= 0) chain.Insert(0, pool[i]);
                    grew = i >= 0;
                    if (grew) pool.RemoveAt(i);
                }
                if (chain.Count == 1) { result.Add(chain[0]); continue; }
                var pc = new PolyCurve(chain);
                pc.RemoveNesting();
                result.Add(pc);
            }
            return result.ToArray();
        }
    }
}
