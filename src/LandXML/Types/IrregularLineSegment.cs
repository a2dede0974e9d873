/*
 * Builds a polyline segment from an ordered point list by chaining LineSegment pieces whose start
 * stations accumulate, so the segment length is the sum of the piece lengths. Evaluation walks the
 * pieces in order and delegates to the piece containing the distance.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace Roadrunner.LandXML.Types
{
    /// <summary>
    /// A multi-point polyline segment, internally decomposed into
    /// consecutive <see cref="LineSegment"/> pieces so that point lookup is O(n).
    /// </summary>
    public class IrregularLineSegment : AlignmentSegment
    {
        private readonly List<LineSegment> _subSegments;

        public IReadOnlyList<Point3d> Points { get; }

        public IrregularLineSegment(List<Point3d> points, double startStation)
        {
            StartStation = startStation;
            Points       = new List<Point3d>(points);

            _subSegments = new List<LineSegment>();
            double sStart = startStation;
            // n points give n-1 pieces, and a single point gives none and Length 0.
            for (int i = 0; i < points.Count - 1; i++)
            {
                var sub = new LineSegment(points[i], points[i + 1], sStart);
                _subSegments.Add(sub);
                sStart += sub.Length;
            }

            Length = sStart - startStation;
        }

        public override Point3d EvaluateAt(double d)
        {
            double acc = 0.0;
            foreach (var seg in _subSegments)
            {
                // The 1e-10 tolerance lets a distance on a piece boundary resolve to the earlier
                // piece; with pieces of 3 and 4 and d 5, the first is skipped (3 < 5) and the
                // second is evaluated at 2.
                if (acc + seg.Length >= d - 1e-10)
                    return seg.EvaluateAt(d - acc);
                acc += seg.Length;
            }
            // Distances past the total fall through to the last piece's end; with no pieces this
            // index throws.
            return _subSegments[^1].End;
        }

        public override double CurvatureAt(double d) => 0.0;

        public override string TypeName => "IrregularLine";
    }
}
