/*
 * Generates plan points along a transition curve whose curvature follows the Bloss law, a cubic
 * blend from 1/radiusStart to 1/radiusEnd, starting at startPoint and heading towards
 * directionPoint. GeneratePoints integrates the cosine and sine of the heading from GetBlossAngle
 * with Simpson's rule over equal arc-length steps, keeping a running unmirrored X and Y. When
 * mirrorResult is set, each point is reflected across the start tangent by MirrorPoint as it is
 * added.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Roadrunner.Helpers.SpiralClothoidOS
{
    public class BlossGenerator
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
            if (length <= 0) return new List<Point3d> { startPoint };

            // A radius of 0 stands for zero curvature; e.g. radiusStart 0 and radiusEnd 200 give
            // deltaCurv 0.005.
            double curvStart = (radiusStart == 0.0) ? 0.0 : 1.0 / radiusStart;
            double curvEnd = (radiusEnd == 0.0) ? 0.0 : 1.0 / radiusEnd;
            double deltaCurv = curvEnd - curvStart;

            Vector3d directionVector = directionPoint - startPoint;

            double tangentAngle = Math.Atan2(directionVector.Y, directionVector.X);

            List<Point3d> points = new List<Point3d>(numPoints);

            double currentX = startPoint.X;
            double currentY = startPoint.Y;

            Point3d currentPoint = new Point3d(currentX, currentY, startPoint.Z);
            Point3d directionPointForMirroring = startPoint + directionVector;

            // The start point lies on the mirror line, so mirroring leaves it in place.
            if (mirrorResult)
            {
                currentPoint = MirrorPoint(currentPoint, startPoint, directionPointForMirroring);
            }
            points.Add(currentPoint);

            double h_outer = length / (numPoints - 1);

            for (int i = 1; i < numPoints; i++)
            {
                double s_start = (i - 1) * h_outer;
                double s_end = i * h_outer;
                int n = 10;

                double h = (s_end - s_start) / n;

                double sumX = Math.Cos(tangentAngle + GetBlossAngle(s_start, length, curvStart, deltaCurv)) +
                              Math.Cos(tangentAngle + GetBlossAngle(s_end, length, curvStart, deltaCurv));
                double sumY = Math.Sin(tangentAngle + GetBlossAngle(s_start, length, curvStart, deltaCurv)) +
                              Math.Sin(tangentAngle + GetBlossAngle(s_end, length, curvStart, deltaCurv));

                // Simpson weights in one loop: odd interior samples get 4, even ones 2; with n =
                // 10 that is five 4s and four 2s.
                for (int j = 1; j < n; j++)
                {
                    double s_j = s_start + j * h;
                    double angle_j = tangentAngle + GetBlossAngle(s_j, length, curvStart, deltaCurv);
                    double weight = (j % 2 == 0) ? 2 : 4;

                    sumX += weight * Math.Cos(angle_j);
                    sumY += weight * Math.Sin(angle_j);
                }

                // The running sums stay unmirrored; only the copy added to the list is reflected,
                // so mirroring never feeds back into the integration.
                currentX += (h / 3.0) * sumX;
                currentY += (h / 3.0) * sumY;

                currentPoint = new Point3d(currentX, currentY, startPoint.Z);

                if (mirrorResult)
                {
                    currentPoint = MirrorPoint(currentPoint, startPoint, directionPointForMirroring);
                }

                points.Add(currentPoint);
            }

            return points;
        }

        private double GetBlossAngle(double s, double L, double curvStart, double deltaCurv)
        {
            double s3 = s * s * s;
            double s4 = s3 * s;
            double L2 = L * L;
            double L3 = L2 * L;

            // Integral of the curvature curvStart + deltaCurv·(3s²/L² − 2s³/L³), which equals
            // curvStart at s = 0 and curvEnd at s = L, with zero slope at both ends.
            double angleChange = curvStart * s + deltaCurv * (s3 / L2 - s4 / (2.0 * L3));
            return angleChange;
        }

        private Point3d MirrorPoint(Point3d pointToMirror, Point3d lineStart, Point3d lineEnd)
        {
            Vector3d mirrorLineVector = lineEnd - lineStart;
            mirrorLineVector.Z = 0;
            mirrorLineVector.Unitize();
            Vector3d vectorToPoint = pointToMirror - lineStart;
            Vector3d projection = vectorToPoint * mirrorLineVector * mirrorLineVector;
            Vector3d perpendicular = vectorToPoint - projection;
            return pointToMirror - 2 * perpendicular;
        }
    }
}
