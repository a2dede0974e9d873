/*
 * Generates plan points along a transition curve whose curvature moves from 1/radiusStart to
 * 1/radiusEnd by a biquadratic law, starting at startPoint and heading towards directionPoint.
 * GeneratePoints steps along equal arc lengths, takes the heading at each arc length from
 * GetBiquadraticAngle, and integrates its cosine and sine with Simpson's rule to advance X and Y.
 * With mirrorResult set, MirrorPoint reflects each finished point across the start tangent, which
 * flips the turning side.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Roadrunner.Helpers.SpiralClothoidOS
{
    public class BiquadraticGenerator
    {
        public List<Point3d> GeneratePoints(
            Point3d startPoint,
            Point3d directionPoint,
            double length,
            double radiusStart,
            double radiusEnd,
            int numPoints,
            bool mirrorResult)
        {
            if (numPoints < 2) throw new ArgumentException("Number of points must be at least 2.", nameof(numPoints));
            // A non-positive length returns only the start point, not numPoints points.
            if (length <= 0) return new List<Point3d> { startPoint };

            // A radius of 0 means zero curvature, a straight end; a negative radius gives negative
            // curvature and so a clockwise turn, since headings grow counterclockwise from the X
            // axis.
            double kStart = (radiusStart == 0.0) ? 0.0 : 1.0 / radiusStart;
            double kEnd = (radiusEnd == 0.0) ? 0.0 : 1.0 / radiusEnd;
            double deltaK = kEnd - kStart;

            Vector3d directionVector = directionPoint - startPoint;

            double tangentAngle = Math.Atan2(directionVector.Y, directionVector.X);

            double[] xCoords = new double[numPoints];
            double[] yCoords = new double[numPoints];

            xCoords[0] = startPoint.X;
            yCoords[0] = startPoint.Y;

            // Arc length between output points; e.g. length 100 and numPoints 11 give 10, so each
            // Simpson panel h below is 1.
            double h_outer = length / (numPoints - 1);

            for (int i = 1; i < numPoints; i++)
            {
                double s_start = (i - 1) * h_outer;
                double s_end = i * h_outer;
                int n = 10;

                double h = (s_end - s_start) / n;

                // Simpson's rule over n = 10 panels: end samples weigh 1, odd interior samples 4
                // and even ones 2, all scaled by h/3; n must stay even for these weights.
                double sumX = Math.Cos(tangentAngle + GetBiquadraticAngle(s_start, length, kStart, deltaK)) +
                              Math.Cos(tangentAngle + GetBiquadraticAngle(s_end, length, kStart, deltaK));
                double sumY = Math.Sin(tangentAngle + GetBiquadraticAngle(s_start, length, kStart, deltaK)) +
                              Math.Sin(tangentAngle + GetBiquadraticAngle(s_end, length, kStart, deltaK));

                for (int j = 1; j < n; j += 2)
                {
                    double s_j = s_start + j * h;
                    sumX += 4 * Math.Cos(tangentAngle + GetBiquadraticAngle(s_j, length, kStart, deltaK));
                    sumY += 4 * Math.Sin(tangentAngle + GetBiquadraticAngle(s_j, length, kStart, deltaK));
                }

                for (int j = 2; j < n - 1; j += 2)
                {
                    double s_j = s_start + j * h;
                    sumX += 2 * Math.Cos(tangentAngle + GetBiquadraticAngle(s_j, length, kStart, deltaK));
                    sumY += 2 * Math.Sin(tangentAngle + GetBiquadraticAngle(s_j, length, kStart, deltaK));
                }

                // Each point adds only its own step's integral to the previous point, so rounding
                // accumulates along the curve.
                xCoords[i] = xCoords[i - 1] + (h / 3.0) * sumX;
                yCoords[i] = yCoords[i - 1] + (h / 3.0) * sumY;
            }

            List<Point3d> resultPoints = new List<Point3d>(numPoints);
            Point3d directionPointForMirroring = startPoint + directionVector;

            for (int i = 0; i < numPoints; i++)
            {
                Point3d currentPoint = new Point3d(xCoords[i], yCoords[i], startPoint.Z);
                if (mirrorResult)
                {
                    currentPoint = MirrorPoint(currentPoint, startPoint, directionPointForMirroring);
                }
                resultPoints.Add(currentPoint);
            }

            return resultPoints;
        }

        private double GetBiquadraticAngle(double s, double L, double kStart, double deltaK)
        {
            // Heading change from the start; curvature here is kStart + deltaK·2s²/L², reaching
            // half of deltaK at mid-length, and both branches give deltaK·L/12 at s = L/2.
            if (s <= L / 2.0)
            {
                return kStart * s + deltaK * (2.0 * s * s * s / (3.0 * L * L));
            }
            else
            {
                // On the second half curvature is kStart + deltaK·(1 − 2(1 − s/L)²), which reaches
                // kEnd at s = L.
                double term = 1 - s / L;
                return kStart * s + deltaK * (s - L / 2.0 + 2.0 * L / 3.0 * (term * term * term));
            }
        }

        private Point3d MirrorPoint(Point3d pointToMirror, Point3d lineStart, Point3d lineEnd)
        {
            Vector3d mirrorLineVector = lineEnd - lineStart;
            mirrorLineVector.Z = 0;
            mirrorLineVector.Unitize();
            Vector3d vectorToPoint = pointToMirror - lineStart;
            // The first product is a dot product, giving the part of the offset along the unit
            // tangent.
            Vector3d projection = vectorToPoint * mirrorLineVector * mirrorLineVector;
            Vector3d perpendicular = vectorToPoint - projection;
            return pointToMirror - 2 * perpendicular;
        }
    }
}
