using Rhino.Geometry;

namespace Roadrunner.LandXML.Types
{
    /// <summary>
    /// A straight-line segment: two points, constant curvature zero.
    /// </summary>
    public class LineSegment : AlignmentSegment
    {
        /// <summary>
        /// Unit vector from Start to End; EvaluateAt scales it by the distance, so d = 0 gives
        /// Start and d = Length gives End.
        /// </summary>
        private readonly Vector3d _unitDir;

        public Point3d Start { get; }
        public Point3d End   { get; }

        public LineSegment(Point3d start, Point3d end, double startStation)
        {
            Start        = start;
            End          = end;
            StartStation = startStation;
            Length       = start.DistanceTo(end);
            // Coincident start and end give Length zero and a zero direction, so every
            // distance evaluates to Start.
            _unitDir     = Length > 0 ? (end - start) / Length : Vector3d.Zero;
        }

        public override Point3d EvaluateAt(double d) => Start + d * _unitDir;

        public override double CurvatureAt(double d) => 0.0;

        public override string TypeName => "Line";
    }
}
