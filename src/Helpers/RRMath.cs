using Rhino;
using Rhino.Geometry;
using System;
using System.Globalization;
using System.Linq;

namespace Roadrunner.Helpers
{
    public static class RRMath
    {
        /// <summary>
        /// Converts millimetres to the active document's model units. For example, 5 mm in a metre
        /// document gives 0.005.
        /// </summary>
        public static double DocMillimeter(double value)
        {
            return RhinoMath.UnitScale(UnitSystem.Millimeters, RhinoDoc.ActiveDoc.ModelUnitSystem) * value;
        }

        /// <summary>
        /// Checks if inner Interval is contained within outer Interval in the includes ends with a tolerance. 
        /// </summary>
        public static bool IncludesIntervalEndsTolerance(Interval outer, Interval inner, double tolerance)
        {
            bool minWithin = Math.Abs(outer.Min - inner.Min) <= tolerance;
            bool maxWithin = Math.Abs(outer.Max - inner.Max) <= tolerance;

            return minWithin && maxWithin;
        }

        /// <summary>
        /// Parses a radius string and returns the corresponding double value. Strings containing a radius in meters in "INF" return 0.
        /// </summary>
        /// <param name="radiusString">The string representation of the radius. Expected to be "INF" or a valid double.</param>
        /// <returns>The radius value. Returns 0 for "INF".</returns>
        /// <exception cref="System.ArgumentException">Thrown when the input is null/empty or is not "INF" and not a valid double.</exception>
        public static double ParseRadius(string radiusString)
        {
            if (string.IsNullOrWhiteSpace(radiusString))
            {
                throw new System.ArgumentException("Radius string cannot be null or empty.");
            }

            // "INF" in any letter case means no finite radius. It maps to 0, which the spiral
            // generators read as zero curvature.
            if (radiusString.Equals("INF", System.StringComparison.OrdinalIgnoreCase))
            {
                return 0.0;
            }

            // Parsing uses the invariant number format, the one radii are written in.
            if (double.TryParse(radiusString, NumberStyles.Float, CultureInfo.InvariantCulture, out double radius))
            {
                return radius;
            }

            throw new System.ArgumentException($"Invalid radius format: '{radiusString}'. Expected 'INF' or a numeric value.");
        }
    }
}
