/*
 * Models a circular arc by center, radius, start angle and turn direction, and maps a distance
 * along it to a plane point whose Z is always zero.
 */
using System;
using Rhino.Geometry;

namespace Roadrunner.LandXML.Types
{
    /// <summary>
    /// A circular arc segment.
    /// </summary>
    public class ArcSegment : AlignmentSegment
    {
        public Point3d Center     { get; }
        public double  Radius     { get; }
        public double  StartAngle { get; }
        public bool    IsCcw      { get; }

        public ArcSegment(Point3d center, double radius, double startAngle, double arcLength, bool isCcw, double startStation)
        {
            Center       = center;
            Radius       = radius;
            StartAngle   = startAngle;
            IsCcw        = isCcw;
            Length       = arcLength;
            StartStation = startStation;
        }

        public override Point3d EvaluateAt(double d)
        {
            // Arc length over radius gives the swept angle in radians; for example, Radius 10 and
            // d 5 sweep 0.5 rad, which is added for counter-clockwise and subtracted for
            // clockwise.
            double ang = d / Radius;
            double cur = IsCcw ? StartAngle + ang : StartAngle - ang;
            return new Point3d(
                Center.X + Radius * Math.Cos(cur),
                Center.Y + Radius * Math.Sin(cur),
                0.0);
        }

        /// <summary>
        /// Curvature is constant along the arc, and a zero radius returns 0 instead of an infinite
        /// value.
        /// </summary>
        public override double CurvatureAt(double d)
            => Radius != 0.0 ? 1.0 / Radius : 0.0;

        public override string TypeName => "Curve";

        public override string RotationName => IsCcw ? "ccw" : "cw";
    }
}
