using System;
using System.Globalization;
using Rhino;
using Rhino.Geometry;

namespace Roadrunner.Helpers
{
    /// <summary>
    /// Fixed-notation report strings with fewer fractional digits for segment attributes and endpoints.
    /// </summary>
    public static class SegmentReportFormat
    {
        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the machine locale.
        /// </summary>
        public static string FormatNum(double v) =>
            v.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Infinite radii print as "INF", the same token ParseRadius accepts.
        /// </summary>
        public static string FormatRadius(double r) =>
            double.IsInfinity(r) ? "INF" : FormatNum(r);

        /// <summary>Decimal places derived from document absolute tolerance (same units as Rhino).</summary>
        public static int CoordinateDecimals()
        {
            // No document, or a non-positive or NaN tolerance, falls back to 3 decimals.
            double abs = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0;
            if (abs <= 0 || double.IsNaN(abs))
                return 3;
            // For example, tolerance 0.001 gives 3, 0.005 gives ceil(2.30) = 3, and 0.01 gives 2.
            // A tolerance of 10 gives -1, which is clamped to 0. The result is always 0 to 12.
            int d = (int)Math.Ceiling(-Math.Log10(abs));
            return Math.Max(0, Math.Min(d, 12));
        }

        public static string FormatCoord(double v, int decimals) =>
            v.ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

        /// <summary>
        /// Only X and Y are written; Z is dropped.
        /// </summary>
        public static string FormatPoint(Point3d p, int decimals) =>
            FormatCoord(p.X, decimals) + "," + FormatCoord(p.Y, decimals);
    }
}
