/*
 * Represents a transition curve whose curvature runs from the start radius's reciprocal to the end
 * radius's along its length, following one of three laws chosen by the type string. Point
 * evaluation regenerates sampled points on each call and interpolates between them, while
 * curvature is computed in closed form; both throw NotSupportedException for an unknown type.
 */
using System;
using System.Collections.Generic;
using Roadrunner.Helpers.SpiralClothoidOS;
using Rhino.Geometry;

namespace Roadrunner.LandXML.Types
{
    /// <summary>
    /// A spiral (transitional) segment.
    /// Supported <see cref="SpiType"/> values (case-insensitive): "clothoid", "bloss", "biquadratic".
    /// </summary>
    public class SpiralSegment : AlignmentSegment
    {
        public Point3d StartPoint  { get; }
        public Point3d EndPoint    { get; }
        public Point3d PIPoint     { get; }
        public double  RadiusStart { get; }
        public double  RadiusEnd   { get; }
        public string  SpiType     { get; }
        public bool    IsCwRotation { get; }

        public SpiralSegment(
            Point3d startPoint, Point3d endPoint, Point3d piPoint,
            double radiusStart, double radiusEnd, string spiType,
            bool isCwRotation, double length, double startStation)
        {
            StartPoint   = startPoint;
            EndPoint     = endPoint;
            PIPoint      = piPoint;
            RadiusStart  = radiusStart;
            RadiusEnd    = radiusEnd;
            SpiType      = spiType;
            IsCwRotation = isCwRotation;
            Length       = length;
            StartStation = startStation;
        }

        public override Point3d EvaluateAt(double d)
        {
            // Generate points along the spiral, then interpolate linearly between neighbours.
            int n = Math.Max(21, (int)Math.Ceiling(Length / Math.Max(d, 1.0)) * 2 + 1);
            var pts = GeneratePoints(n);
            double step = Length / (pts.Count - 1);
            int idx = (int)(d / step);
            // Clamping keeps idx+1 in range; at d equal to Length t becomes 1, and beyond Length t
            // exceeds 1, so the point extends along the last interval.
            idx = Math.Min(idx, pts.Count - 2);
            double t = (d - idx * step) / step;
            var p0 = pts[idx];
            var p1 = pts[idx + 1];
            return new Point3d(p0.X + t * (p1.X - p0.X), p0.Y + t * (p1.Y - p0.Y), 0.0);
        }

        /// <summary>
        /// Generates the spiral arc points by dispatching to the matching generator
        /// based on <see cref="SpiType"/>.
        /// </summary>
        public List<Point3d> GeneratePoints(int n)
        {
            return SpiType.ToLower() switch
            {
                "clothoid"     => new ClothoidGenerator().GeneratePoints(StartPoint, PIPoint, Length, RadiusStart, RadiusEnd, n, IsCwRotation),
                "bloss"        => new BlossGenerator().GeneratePoints(StartPoint, PIPoint, Length, RadiusStart, RadiusEnd, n, IsCwRotation),
                "biquadratic"  => new BiquadraticGenerator().GeneratePoints(StartPoint, PIPoint, Length, RadiusStart, RadiusEnd, n, IsCwRotation),
                _              => throw new NotSupportedException($"Spiral type '{SpiType}' is not supported."),
            };
        }

        public override double CurvatureAt(double d)
        {
            // A zero radius maps to zero curvature, as for a straight end.
            double k0 = RadiusStart == 0.0 ? 0.0 : 1.0 / RadiusStart;
            double k1 = RadiusEnd   == 0.0 ? 0.0 : 1.0 / RadiusEnd;
            double dk = k1 - k0;
            if (Length <= 0.0) return k0;

            // The distance is clamped to [0, Length] and normalised; Length 50 and d 10 give x
            // 0.2, so a clothoid with k0 0 and k1 0.01 returns 0.002.
            double l  = Math.Max(0.0, Math.Min(d, Length));
            double x  = l / Length;

            switch (SpiType.ToLower())
            {
                case "clothoid":     // linear interpolation.
                    return k0 + dk * x;
                case "bloss":        // cubic interpolation.
                    // 3x²−2x³ has zero slope at both ends and covers half the change at x 0.5.
                    return k0 + dk * (3.0 * x * x - 2.0 * x * x * x);
                case "biquadratic":  // piecewise quadratic.
                    // The two quadratic halves meet at the midpoint: at x 0.5 both give k0 plus
                    // half of dk.
                    if (l <= Length / 2.0)
                        return k0 + dk * 2.0 * x * x;
                    double fromEnd = 1.0 - x;
                    return k1 - dk * 2.0 * fromEnd * fromEnd;
                default:
                    throw new NotSupportedException($"Spiral type '{SpiType}' is not supported.");
            }
        }

        public override string TypeName => $"Spiral ({SpiType})";

        /// <summary>
        /// The flag stores clockwise here, so the name is the inverse of ArcSegment's
        /// counter-clockwise test.
        /// </summary>
        public override string RotationName => IsCwRotation ? "cw" : "ccw";
    }
}
