using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace Roadrunner.Helpers
{
    /// <summary>
    /// Helpers that split curves into line and arc pieces and that offset vertical profiles.
    /// </summary>
    public static class RRGeometry
    {
        /// <summary>
        /// Tries to explode a curve as much as possible into LineCurve and ArcCurve segments.
        /// </summary>
        /// <param name="cList">The output curve list that receives at least Line or ArcCurve segments.</param>
        /// <param name="crv">Any type of curve.</param>
        /// <param name="recursive">
        /// If true, curve segments will be recursively exploded.
        /// If false, only the top level segments of the input curve will be exploded.
        /// </param>
        /// <returns>
        /// True if the curve could be exploded. This fails if you pass a point curve.
        /// </returns>
        public static bool MakeCurveSegments(ref List<Curve> cList, Curve crv, bool recursive)
        {
            if (crv is PolyCurve pCurve)
            {
                // RemoveNesting changes the caller's PolyCurve, not a copy.
                if (recursive) pCurve.RemoveNesting();

                Curve[] segments = pCurve.Explode();
                if (segments == null || segments.Length == 0) return false;

                if (recursive)
                {
                    foreach (Curve segment in segments)
                        MakeCurveSegments(ref cList, segment, recursive);
                }
                else
                {
                    // Non-recursive mode keeps each top-level segment as it is, including nested
                    // polycurves and polylines.
                    foreach (Curve segment in segments)
                        cList.Add(segment.DuplicateShallow() as Curve);
                }

                return true;
            }

            if (crv is PolylineCurve plCurve)
            {
                if (recursive)
                {
                    // A polyline with n points gives n-1 line segments.
                    for (int i = 0; i < plCurve.PointCount - 1; i++)
                        cList.Add(new LineCurve(plCurve.Point(i), plCurve.Point(i + 1)));
                }
                else
                {
                    cList.Add(plCurve.DuplicateCurve());
                }

                return true;
            }

            // Catches other curve types that are exactly polylines. Recursive mode splits them
            // into lines; otherwise they are kept whole as a PolylineCurve.
            if (crv.TryGetPolyline(out Polyline pl))
            {
                if (recursive)
                {
                    for (int i = 0; i < pl.Count - 1; i++)
                        cList.Add(new LineCurve(pl[i], pl[i + 1]));
                }
                else
                {
                    cList.Add(new PolylineCurve(pl));
                }

                return true;
            }

            if (crv is LineCurve lCurve)
            {
                cList.Add(lCurve.DuplicateCurve());
                return true;
            }

            if (crv is ArcCurve aCurve)
            {
                cList.Add(aCurve.DuplicateCurve());
                return true;
            }

            // Fallback for anything else: the NURBS form is cut at each C1 discontinuity, so kinks
            // become segment ends.
            NurbsCurve other = crv.ToNurbsCurve();
            if (other == null) return false;

            double t0 = other.Domain.Min;
            double t1 = other.Domain.Max;
            int count = cList.Count;

            while (other.GetNextDiscontinuity(Continuity.C1_locus_continuous, t0, t1, out double t))
            {
                Interval interval = new Interval(t0, t);

                // Spans shorter than 1E-10 in parameter space are skipped instead of being trimmed
                // into degenerate curves.
                if (interval.Length < 1E-10)
                {
                    t0 = t;
                }
                else
                {
                    Curve duplicate = other.DuplicateCurve();
                    duplicate = duplicate.Trim(interval);

                    if (duplicate.IsValid)
                        cList.Add(duplicate);

                    t0 = t;
                }
            }

            // If no piece was added, the whole NURBS curve is returned as one segment.
            if (cList.Count == count)
                cList.Add(other);

            return true;
        }

        /// <summary>
        /// Returns a copy of the input profile curve having been translated the input offset. Output profile curve will be trimmed to the min and max stationing.
        /// </summary>
        /// <param name="profileCurve">Profile curve to translate.</param>
        /// <param name="offset">Distance from the input curve to translate.</param>
        /// <param name="stationing">A number interval that the output curve will be trimmed to.</param>
        public static Curve GetOffsetProfile(Curve profileCurve, double offset, Interval stationing, out string errorMessage)
        {
            errorMessage = null;
            // Needs an open Rhino document, because the tolerance is read from it.
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // Offset the Alignment in an X-Z plane - this is the same as XY in railing section.
            // The profile is taken to lie in the world ZX plane, with X as station and Z as
            // elevation.
            Plane offsetPlane = Plane.WorldZX;
            // The sign of offset picks which side of the profile the copy lands on.
            Curve[] offsetProfile = profileCurve.Offset(offsetPlane, offset, tol, CurveOffsetCornerStyle.Sharp);
            if (offsetProfile == null || offsetProfile.Length == 0)
            {
                errorMessage = "Offset operation produced no result. Check profile geometry and document tolerance.";
                return null;
            }
            // A multi-piece result is rejected, because the trimming below works on a single
            // curve.
            if (offsetProfile.Length > 1)
            {
                errorMessage = $"Offset produced {offsetProfile.Length} separate curves instead of one. " +
                    "The profile may have gaps or sharp discontinuities. " +
                    "Inspect the profile curve and ensure it is a single joined curve.";
                return null;
            }
            // Both ends are extended by 100 model units so that the planes at the stationing
            // bounds still cut the curve if the offset shortened it.
            offsetProfile[0] = offsetProfile[0].Extend(CurveEnd.Both, 100, CurveExtensionStyle.Smooth);

            // Split at min and max stationing
            Plane minSplitPln = new Plane(new Point3d(stationing.Min, 0, 0), Vector3d.XAxis);
            Plane maxSplitPln = new Plane(new Point3d(stationing.Max, 0, 0), Vector3d.XAxis);

            Curve[] splitOffsetMin = offsetProfile[0].Split(minSplitPln, tol, 0);
            // If the min plane misses, the whole curve is kept. Otherwise the second piece, the
            // part beyond stationing.Min, is kept; this assumes the curve runs toward increasing
            // X.
            Curve curveAfterMin = splitOffsetMin.Length > 1 ? splitOffsetMin[1] : splitOffsetMin[0];

            Curve[] splitOffsetMax = curveAfterMin.Split(maxSplitPln, tol, 0);
            // The first piece is the part before stationing.Max.
            Curve outputCurve = splitOffsetMax[0];

            return outputCurve;
        }
    }
}
