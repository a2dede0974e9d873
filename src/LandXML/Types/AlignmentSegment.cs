/*
 * Base class for alignment pieces. Each subclass supplies a position and a curvature at a distance
 * measured from the piece's own start. The base class works out the end station, the radius and
 * evenly spaced samples from those.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Roadrunner.LandXML.Types
{
    public abstract class AlignmentSegment
    {
        protected AlignmentSegment() { }

        public abstract Point3d EvaluateAt(double d);
        public abstract double CurvatureAt(double d);
        public abstract string TypeName { get; }

        public double StartStation { get; set; }
        public double Length { get; set; }
        public double EndStation => StartStation + Length;

        public double RadiusAt(double d)
        {
            double curvature = Math.Abs(CurvatureAt(d));
            // A curvature below 1e-12 counts as straight, so the radius comes back as infinity and
            // there is no division by zero.
            return curvature < 1e-12 ? double.PositiveInfinity : 1.0 / curvature;
        }

        public virtual string RotationName => "N/A";

        public List<Point3d> Sample(int n)
        {
            if (n < 2) n = 2;

            var points = new List<Point3d>(n);
            for (int i = 0; i < n; i++)
            {
                // For n = 5 and Length 100 the distances are 0, 25, 50, 75 and 100, so both ends
                // are included. Raising n to at least 2 keeps n − 1 from being zero.
                points.Add(EvaluateAt(Length * i / (n - 1)));
            }
            return points;
        }
    }
}
