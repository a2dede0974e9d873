// Stand-in for RhinoCommon outside Rhino: curve/plane and curve/line intersections, found by
// sampling the curve and refining each sign change by bisection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public bool IsPoint => !IsOverlap;
        public bool IsOverlap { get; internal set; }
        public double ParameterA { get; internal set; }
        public Point3d PointA { get; internal set; }
        public Point3d PointB { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;

        internal CurveIntersections(IEnumerable<IntersectionEvent> events) { this.events = events.ToList(); }

        public int Count => events.Count;
        public IntersectionEvent this[int index] => events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Intersection
    {
        /// <summary>
        /// IsOverlap stays false, so a stretch of curve lying in the plane gives point events where
        /// RhinoCommon gives one overlap event.
        /// </summary>
        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance) =>
            new CurveIntersections(Roots(curve, p => plane.DistanceTo(p), tolerance).Select(t =>
            {
                var p = curve.PointAt(t);
                return new IntersectionEvent { ParameterA = t, PointA = p, PointB = p - plane.DistanceTo(p) * plane.ZAxis };
            }));

        /// <summary>Hits of the curve on the infinite line through the given one.</summary>
        public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance)
        {
            // overlapTolerance is ignored and no overlaps are reported, unlike RhinoCommon, which
            // uses it to find overlap events.
            var u = line.UnitTangent;
            Vector3d Off(Point3d p) { var v = p - line.From; return v - (v * u) * u; }
            // Signed distance across the line, measured the way the curve strays furthest from it.
            var w = Vector3d.Zero;
            foreach (var t in curve.SampleParams())
            {
                var e = Off(curve.PointAt(t));
                if (e.Length > w.Length) w = e;
            }
            if (!w.Unitize()) return new CurveIntersections(Enumerable.Empty<IntersectionEvent>());
            double reach = Math.Max(tolerance, 1e-10);
            return new CurveIntersections(Roots(curve, p => Off(p) * w, tolerance)
                .Select(t =>
                {
                    var p = curve.PointAt(t);
                    return new IntersectionEvent { ParameterA = t, PointA = p, PointB = p - Off(p) };
                })
                .Where(e => e.PointA.DistanceTo(e.PointB) <= reach));
        }

        /// <summary>Ascending parameters where f(point) is zero; hits within tolerance of each other count once.</summary>
        internal static List<double> Roots(Curve curve, Func<Point3d, double> f, double tolerance)
        {
            // A curve that touches zero without crossing it is missed unless a sample lands
            // exactly on the touch, whereas RhinoCommon finds such tangent hits.
            var t = curve.SampleParams();
            var v = t.Select(x => f(curve.PointAt(x))).ToArray();
            var roots = new List<double>();
            for (int i = 0; i < t.Count; i++)
            {
                if (v[i] == 0) roots.Add(t[i]);
                else if (i + 1 < t.Count && v[i + 1] != 0 && (v[i] < 0) != (v[i + 1] < 0))
                {
                    double a = t[i], b = t[i + 1], fa = v[i];
                    while (true)
                    {
                        double m = 0.5 * (a + b);
                        if (m <= a || m >= b) break;
                        double fm = f(curve.PointAt(m));
                        if (fm == 0) { a = b = m; break; }
                        if ((fm < 0) == (fa < 0)) { a = m; fa = fm; } else b = m;
                    }
                    roots.Add(Math.Abs(fa) <= Math.Abs(f(curve.PointAt(b))) ? a : b);
                }
            }
            double merge = Math.Max(tolerance, 1e-10);
            var result = new List<double>();
            foreach (var r in roots)
                if (result.Count == 0 || curve.PointAt(r).DistanceTo(curve.PointAt(result[result.Count - 1])) > merge) result.Add(r);
            return result;
        }
    }
}
