using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Roadrunner.Helpers.SpiralClothoidOS
{
    /// <summary>
    /// Clothoid points from the closed Fresnel form in EulerSpiral, not numerical integration.
    /// </summary>
    public class ClothoidGenerator
    {
        /// <summary>
        /// Samples are evenly spaced in arc length; for example, length 100 with 5 points gives 0,
        /// 25, 50, 75, 100. Only the XY heading of startTangent is used, but it also defines the
        /// mirror line, so it must be non-zero when mirroring.
        /// </summary>
        public List<Point3d> GeneratePoints(
            Point3d startPoint,
            Vector3d startTangent,
            double length,
            double radiusStart,
            double radiusEnd,
            int numPoints,
            bool mirrorResult)
        {
            if (numPoints < 2) throw new ArgumentException("Number of points must be at least 2.", nameof(numPoints));
            if (length <= 0) return new List<Point3d> { startPoint };

            double curvStart = (radiusStart == 0.0) ? 0.0 : 1.0 / radiusStart;
            double curvEnd = (radiusEnd == 0.0) ? 0.0 : 1.0 / radiusEnd;
            double theta0 = Math.Atan2(startTangent.Y, startTangent.X);            

            double[] sample = new double[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                sample[i] = i * length / (numPoints - 1);
            }

            var spiral = EulerSpiral.CreateFromLengthAndCurvature(length, curvStart, curvEnd);
            // kappa0 must be the same curvStart used to build the spiral, so that curvature runs
            // from curvStart to curvEnd over the length.
            var (xCoords, yCoords, _) = spiral.Calc(sample, startPoint.X, startPoint.Y, curvStart, theta0);

            List<Point3d> resultPoints = new List<Point3d>(numPoints);

            Point3d directionPoint = startPoint + startTangent;

            for (int i = 0; i < xCoords.Length; i++)
            {
                Point3d currentPoint = new Point3d(xCoords[i], yCoords[i], startPoint.Z);
                if(mirrorResult)
                {
                    currentPoint = MirrorPoint(currentPoint, startPoint, directionPoint);
                }						
                resultPoints.Add(currentPoint);
            }

            return resultPoints;
        }

        /// <summary>
        /// Same as the tangent overload, with the tangent taken from startPoint toward
        /// directionPoint.
        /// </summary>
        public List<Point3d> GeneratePoints(
            Point3d startPoint,
            Point3d directionPoint,
            double length,
            double radiusStart,
            double radiusEnd,
            int numPoints,
            bool mirrorResult)
        {
            Vector3d directionVector = directionPoint - startPoint;

            return GeneratePoints(startPoint, directionVector, length, radiusStart, radiusEnd, numPoints, mirrorResult);
        }

        /// <summary>
        /// Reflects the point across the line through lineStart and lineEnd in plan; only the
        /// line's XY direction is used.
        /// </summary>
        private Point3d MirrorPoint(Point3d pointToMirror, Point3d lineStart, Point3d lineEnd)
        {
            // Calculate the direction vector of the mirror line
            Vector3d mirrorLineVector = lineEnd - lineStart;
            mirrorLineVector.Z = 0;
            mirrorLineVector.Unitize();

            // Calculate the vector from the line start to the point to mirror
            Vector3d vectorToPoint = pointToMirror - lineStart;

            // Calculate the projection of the vector onto the mirror line
            double projectionLength = vectorToPoint * mirrorLineVector;
            Vector3d projection = projectionLength * mirrorLineVector;

            // Calculate the perpendicular vector from the mirror line to the point
            Vector3d perpendicular = vectorToPoint - projection;

            // Mirror the point by subtracting twice the perpendicular vector
            Point3d mirroredPoint = pointToMirror - 2 * perpendicular;

            return mirroredPoint;
        }
    }
}
