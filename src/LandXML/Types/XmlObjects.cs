/*
 * Holds LandXML alignment, profile and surface data and builds 3D alignment curves from them. The
 * plan position at each station comes from the alignment, and the elevation comes from a profile
 * curve whose X is the station and whose Z is the elevation. There are two ways to build the
 * curve. Create3dCurve_Eval samples the plan curve itself. Create3dCurve_Math evaluates the
 * analytic Segments and falls back to Create3dCurve_Eval when there are none. Station equations
 * let displayed stations and internal stations differ, and two methods convert between them. The
 * checker classes pair a result with an error message, and XmlUnits maps the active Rhino
 * document's unit system to LandXML unit names.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Rhino.Geometry.Collections;
using Roadrunner.Helpers;
using Grasshopper.Kernel;

namespace Roadrunner.LandXML.Types
{
    /// <summary>
    /// A horizontal alignment: its plan curve, its internal station range, the profiles defined on
    /// it, and optional station equations and analytic segments.
    /// </summary>
    public class LXmlAlignment
    {
        public string Name { get; set; }
        public double Length { get; set; }
        /// <summary>
        /// The internal station range. Create3dCurve_Eval sets the plan curve's domain to this
        /// interval, so curve parameters are treated as stations.
        /// </summary>
        public Interval StartEndStation { get; set; }
        public List<LXmlProfileChecker> ProfilesChecker { get; set; }
        public Curve Curve2d { get; set; }

        public List<StaEquation> StaEquations { get; set; }
        /// <summary>
        /// Both station conversion methods treat displayed and internal stations as identical
        /// unless this is true, which needs a non-null list with at least one equation.
        /// </summary>
        public bool HasStaEquations => StaEquations != null && StaEquations.Count > 0;

        /// <summary>
        /// Create3dCurve_Math binary-searches these by StartStation and EndStation, so they must be
        /// ordered by station and must not overlap.
        /// </summary>
        public List<AlignmentSegment> Segments { get; set; }

        /// <summary>
        /// Builds an alignment with exactly one profile, named after both. Curve2d, StaEquations
        /// and Segments are assigned by reference, so the clone shares them with this alignment.
        /// </summary>
        public LXmlAlignment CloneWithProfile(LXmlProfile newProfile)
        {
            return new LXmlAlignment
            {
                Name = this.Name + "_" + newProfile.Name,
                Length = this.Length,
                StartEndStation = this.StartEndStation,
                Curve2d = this.Curve2d,
                StaEquations = this.StaEquations,
                Segments = this.Segments,
                ProfilesChecker = new List<LXmlProfileChecker> {
                    new LXmlProfileChecker(newProfile, null)
                }
            };
        }

        /// <summary>
        /// Same as CloneWithProfile but with one checker per profile, each with a null error. An
        /// empty sequence leaves ProfilesChecker empty, which makes both Create3dCurve methods fail
        /// with "does not contain any profiles".
        /// </summary>
        public LXmlAlignment CloneWithProfiles(IEnumerable<LXmlProfile> newProfiles)
        {
            return new LXmlAlignment
            {
                Name = this.Name + "_ProfileOffsets",
                Length = this.Length,
                StartEndStation = this.StartEndStation,
                Curve2d = this.Curve2d,
                StaEquations = this.StaEquations,
                Segments = this.Segments,
                ProfilesChecker = newProfiles.Select(p => new LXmlProfileChecker(p, null)).ToList()
            };
        }

        /// <summary>
        /// A profile matches when it is the same object, or when it has the same name and both
        /// station bounds lie within 1e-6 of a stored profile's bounds. For example, a rebuilt "P1"
        /// on [0, 500] matches a stored "P1" on [0, 500.0000004]. Checkers whose Profile is null
        /// are skipped.
        /// </summary>
        public bool ContainsProfile(LXmlProfile profile)
        {
            if (this.ProfilesChecker == null || profile == null)
                return false;

            // Loosened check: verify Name and exact boundary bounds match. 
            foreach (var checker in this.ProfilesChecker)
            {
                if (checker.Profile != null)
                {
                    if (object.ReferenceEquals(checker.Profile, profile))
                        return true;

                    if (checker.Profile.Name == profile.Name &&
                        Math.Abs(checker.Profile.StartEndStation.T0 - profile.StartEndStation.T0) < 1e-6 &&
                        Math.Abs(checker.Profile.StartEndStation.T1 - profile.StartEndStation.T1) < 1e-6)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps a displayed station to an internal station by rebuilding the displayed ranges
        /// between equations. It returns false and sets errorMessage when the station lies inside
        /// an equation gap or outside every range. With no equations it only checks the inclusive
        /// bounds, with no tolerance.
        /// </summary>
        public bool ToInternalStation(double displayedStation, out double internalStation, out string errorMessage)
        {
            internalStation = 0;
            errorMessage = null;

            if (!HasStaEquations)
            {
                if (displayedStation < StartEndStation.Min || displayedStation > StartEndStation.Max)
                {
                    errorMessage = $"Station {displayedStation} is outside the alignment range [{StartEndStation.Min}, {StartEndStation.Max}].";
                    return false;
                }
                internalStation = displayedStation;
                return true;
            }

            // Internal positions below are kept as offsets from internalStart. Each range stores
            // its displayed start, its displayed end and the internal offset at which it begins.
            double internalStart = StartEndStation.Min;
            List<(double displayedGapStart, double displayedRangeEnd, double internalAccStart)> ranges = new List<(double, double, double)>();
            List<(double gapStart, double gapEnd)> gapBoundaries = new List<(double, double)>();

            double currentDisplayed = internalStart;
            double currentInternalAccumulated = 0.0;

            // Equations are walked in list order, so they must be sorted by increasing StaInternal
            // for the accumulated offsets to grow correctly.
            foreach (var eq in StaEquations)
            {
                double step = eq.StaInternal - internalStart;
                // Without StaBack, the back station is the displayed start plus the internal
                // distance covered since the previous equation. Example: start 0 and StaInternal
                // 400 give back station 400.
                double displayedBack = eq.StaBack.HasValue ? eq.StaBack.Value : currentDisplayed + (step - currentInternalAccumulated);
                double displayedAhead = eq.StaAhead;

                ranges.Add((currentDisplayed, displayedBack, currentInternalAccumulated));
                // The region between the back station and the ahead station exists only in
                // displayed numbering. For example, back 400 and ahead 1000 give a gap of (400,
                // 1000).
                gapBoundaries.Add((displayedBack, displayedAhead));

                currentDisplayed = displayedAhead;
                currentInternalAccumulated = step;
            }

            // The last range runs to the alignment's Length. Example: Length 1000, one equation at
            // internal offset 400 with ahead 1000 gives a last range of [1000, 1600].
            double displayedFinalEnd = currentDisplayed + (this.Length - currentInternalAccumulated);
            ranges.Add((currentDisplayed, displayedFinalEnd, currentInternalAccumulated));

            // The gap test uses strict comparisons, so the back and ahead stations themselves fall
            // through to the range test. With the example above, 700 fails here and 400 does not.
            foreach (var gap in gapBoundaries)
            {
                if (displayedStation > gap.gapStart && displayedStation < gap.gapEnd)
                {
                    errorMessage = $"Station {displayedStation} falls within a station equation gap ({gap.gapStart} to {gap.gapEnd}) and does not physically exist on the alignment.";
                    return false;
                }
            }

            // The first matching range wins. Example: 1200 falls in range [1000, 1600] with offset
            // 400, so the internal station is 0 + 400 + (1200 − 1000) = 600.
            foreach (var r in ranges)
            {
                if (displayedStation >= r.displayedGapStart && displayedStation <= r.displayedRangeEnd)
                {
                    internalStation = internalStart + r.internalAccStart + (displayedStation - r.displayedGapStart);
                    return true;
                }
            }

            errorMessage = $"Station {displayedStation} is outside the alignment range.";
            return false;
        }
        /// <summary>
        /// The inverse of ToInternalStation. It uses a 1e-6 tolerance on every bound and returns as
        /// soon as a range contains the internal station, so a station on an equation boundary maps
        /// to the back-side displayed value.
        /// </summary>
        public bool ToDisplayedStation(double internalStation, out double displayedStation, out string errorMessage)
        {
            displayedStation = 0;
            errorMessage = null;

            if (!HasStaEquations)
            {
                if (internalStation < StartEndStation.Min - 1e-6 || internalStation > StartEndStation.Max + 1e-6)
                {
                    errorMessage = $"Internal station {internalStation} is outside the alignment range [{StartEndStation.Min}, {StartEndStation.Max}].";
                    return false;
                }
                displayedStation = internalStation;
                return true;
            }

            double internalStart = StartEndStation.Min;
            double currentDisplayed = internalStart;
            double currentInternalAccumulated = 0.0;

            foreach (var eq in StaEquations)
            {
                double step = eq.StaInternal - internalStart;
                double displayedBack = eq.StaBack.HasValue ? eq.StaBack.Value : currentDisplayed + (step - currentInternalAccumulated);

                double rangeInternalStart = internalStart + currentInternalAccumulated;
                // Inside a range, displayed and internal stations advance one for one, so the
                // range's internal length equals its displayed span.
                double rangeInternalEnd = rangeInternalStart + (displayedBack - currentDisplayed);

                if (internalStation >= rangeInternalStart - 1e-6 && internalStation <= rangeInternalEnd + 1e-6)
                {
                    displayedStation = currentDisplayed + (internalStation - rangeInternalStart);
                    return true;
                }

                currentDisplayed = eq.StaAhead;
                currentInternalAccumulated = step;
            }

            // Final Range
            double finalInternalStart = internalStart + currentInternalAccumulated;
            // The last range ends at the start plus Length. Example: internal 600 with offset 400
            // and ahead 1000 gives a displayed station of 1000 + (600 − 400) = 1200.
            double finalInternalEnd = internalStart + this.Length;

            if (internalStation >= finalInternalStart - 1e-6 && internalStation <= finalInternalEnd + 1e-6)
            {
                displayedStation = currentDisplayed + (internalStation - finalInternalStart);
                return true;
            }

            errorMessage = $"Internal station {internalStation} is outside the alignment range.";
            return false;
        }

        /// <summary>
        /// Finds the curve parameter where the profile's X equals the station. A station within
        /// model tolerance of either end X returns the exact domain end. Otherwise the method needs
        /// exactly one point intersection with a vertical line, and it returns false for none,
        /// several, or an overlap.
        /// </summary>
        public bool TryGetParameterAtStation(Curve profileCurve, double station, out double parameter)
        {
            parameter = 0.0;
            // Reads the active Rhino document, so this method needs one to be open.
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Rhino.Geometry.Point3d pStart = profileCurve.PointAtStart;
            Rhino.Geometry.Point3d pEnd = profileCurve.PointAtEnd;

            // Handle endpoints
            if (Math.Abs(station - pStart.X) < tol)
            {
                parameter = profileCurve.Domain.Min;
                return true;
            }
            if (Math.Abs(station - pEnd.X) < tol)
            {
                parameter = profileCurve.Domain.Max;
                return true;
            }

            // Create a vertical line at the station coordinate
            var vertLine = new Line(new Rhino.Geometry.Point3d(station, 0.0, 0.0), Rhino.Geometry.Vector3d.ZAxis, 10000.0);
            var intersections = Intersection.CurveLine(profileCurve, vertLine, tol, tol);

            if (intersections.Count == 1 && intersections[0].IsPoint)
            {
                parameter = intersections[0].ParameterA;
                return true;
            }

            // If we cannot get a robust single point, fail rather than guess.
            return false;
        }

        /// <summary>
        /// Builds the 3D curve by sampling the plan curve geometry. It validates the profile,
        /// limits the work to the shared station range, collects sample stations, looks up an
        /// elevation for each one in parallel, and joins the points into a polyline and a cubic
        /// spline. Any exception becomes a checker with null curves, the exception message and
        /// Error level.
        /// </summary>
        public Alignment3dChecker Create3dCurve_Eval(LXmlProfile profile, double evaluationDistance, Interval? stationWindow = null)
        {
            try
            {
                if (this.ProfilesChecker == null || !this.ProfilesChecker.Any())
                    throw new Exception("RRA: " + this.Name + " does not contain any profiles.");

                if (!this.ContainsProfile(profile))
                    throw new Exception("RRA: " + this.Name + " does not contain a definition for RRP: " + profile.Name);

                // Example: alignment [0, 1000] and profile [200, 1200] give [200, 1000]. A result
                // shorter than 1e-9 counts as no overlap.
                Interval commonInterval = Interval.FromIntersection(this.StartEndStation, profile.StartEndStation);
                if (!commonInterval.IsValid || commonInterval.Length < 1e-9)
                    throw new Exception($"RRA: {this.Name}, RRP: {profile.Name}. Stationing does not overlap.");

                if(stationWindow != null)
                {
                    // The window's ends are put in order first, so a window of (900, 500) works
                    // the same as [500, 900].
                    commonInterval = Interval.FromIntersection(commonInterval, new Interval(Math.Min(stationWindow.Value.T0, stationWindow.Value.T1), Math.Max(stationWindow.Value.T0, stationWindow.Value.T1)));
                    if (!commonInterval.IsValid || commonInterval.Length < 1e-9)
                        throw new Exception($"RRA: {this.Name}, RRP: {profile.Name}. Station window does not overlap the alignment/profile range.");
                }

                // Create internal clones to avoid mutating original models
                Curve planCurve = this.Curve2d.DuplicateCurve();
                // After this reparameterization, Trim takes station values directly.
                planCurve.Domain = this.StartEndStation;
                planCurve = planCurve.Trim(commonInterval);
                if (planCurve == null)
                    throw new Exception("Failed to trim the 2D plan alignment curve.");

                // Trim vertical profile by common station using robust line-intersection lookup
                if (!TryGetParameterAtStation(profile.Curve2d, commonInterval.Min, out double tMin) ||
                    !TryGetParameterAtStation(profile.Curve2d, commonInterval.Max, out double tMax))
                {
                    throw new Exception("Failed to find start/end station on the profile curve.");
                }

                // Trimming by parameters from TryGetParameterAtStation requires both window
                // stations to hit the profile exactly once, or the build fails above.
                Curve profileCurve = profile.Curve2d.Trim(new Interval(tMin, tMax));
                if (profileCurve == null)
                    throw new Exception("Failed to trim the profile curve for evaluation.");

                // The set removes only exactly equal values. Near-equal stations remain and are
                // merged later when duplicate points are culled.
                HashSet<double> allStations = new HashSet<double>();

                // With includeEnds set to true, the division includes both curve ends. The
                // returned parameters are used as stations because of the domain set above. A null
                // result adds nothing here.
                double[] planDivisionParams = planCurve.DivideByLength(evaluationDistance, true);
                if (planDivisionParams != null)
                    foreach (double d in planDivisionParams) allStations.Add(d);

                List<Curve> segments = new List<Curve>();
                RRGeometry.MakeCurveSegments(ref segments, planCurve, true);
                foreach (var seg in segments)
                {
                    allStations.Add(seg.Domain.Min);
                    allStations.Add(seg.Domain.Max);
                    // Arc midpoints are added so that the polyline keeps some of the curvature of
                    // short arcs.
                    if (seg.IsArc())
                    {
                        allStations.Add(seg.Domain.Mid);
                    }
                }

                // Add profile breaks mapped back to start-station
                List<Curve> profileSegments = new List<Curve>();
                RRGeometry.MakeCurveSegments(ref profileSegments, profileCurve, true);
                foreach (var seg in profileSegments)
                {
                    // Profile segments are keyed by their X values, which are stations, so grade
                    // breaks and vertical curve ends become sample points.
                    allStations.Add(seg.PointAtStart.X);
                    allStations.Add(seg.PointAtEnd.X);
                }

                List<double> sortedStations = allStations.Where(s => commonInterval.IncludesParameter(s)).OrderBy(s => s).ToList();

                int n = sortedStations.Count;
                Rhino.Geometry.Point3d[] parallelPoints = new Rhino.Geometry.Point3d[n];
                bool[] validFlags = new bool[n];

                // Each iteration writes only its own index, so no locking is needed. validFlags
                // marks filled slots, because an unfilled Point3d still holds the origin and would
                // otherwise enter the curve.
                System.Threading.Tasks.Parallel.For(0, n, i =>
                {
                    double station = sortedStations[i];
                    // Stations where the profile lookup fails are skipped, not guessed.
                    if (!TryGetParameterAtStation(profileCurve, station, out double profileT))
                        return;

                    Rhino.Geometry.Point3d pt2d = planCurve.PointAt(station);
                    double z = profileCurve.PointAt(profileT).Z;
                    parallelPoints[i] = new Rhino.Geometry.Point3d(pt2d.X, pt2d.Y, z);
                    validFlags[i] = true;
                });

                List<Rhino.Geometry.Point3d> points3D = new List<Rhino.Geometry.Point3d>(n);
                for (int i = 0; i < n; i++)
                {
                    if (validFlags[i])
                        points3D.Add(parallelPoints[i]);
                }

                // Removes points closer together than model tolerance, such as a division point
                // that falls on a segment end.
                List<Rhino.Geometry.Point3d> cleanedPoints = Rhino.Geometry.Point3d.CullDuplicates(points3D, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance).ToList();

                // Both the polyline and the interpolated curve need at least two distinct points.
                if (cleanedPoints.Count < 2)
                    throw new Exception("Not enough valid points were generated to create a 3D alignment.");

                Curve polylineCrv = new Rhino.Geometry.Polyline(cleanedPoints).ToNurbsCurve();
                // A degree-3 curve through the points, with chord-length knots so that uneven
                // station spacing is reflected in the parameterization.
                Curve splineCrv = Curve.CreateInterpolatedCurve(cleanedPoints, 3, CurveKnotStyle.Chord);

                if (polylineCrv == null || !polylineCrv.IsValid)
                    throw new Exception("Failed to create a valid polyline curve from the generated 3D points.");
                if (splineCrv == null || !splineCrv.IsValid)
                    throw new Exception("Failed to create a valid interpolated curve from the generated 3D points.");

                // Normalize curve domains to [0,1] to preserve the existing xml-parser contract
                polylineCrv.Domain = new Interval(0.0, 1.0);
                splineCrv.Domain = new Interval(0.0, 1.0);

                return new Alignment3dChecker(
                    splineCrv,
                    polylineCrv,
                    null,
                    GH_RuntimeMessageLevel.Blank
                );
            }
            catch (Exception e)
            {
                // The failure result carries no curves. Callers tell it apart by MessageLevel
                // Error and ErrorMessage.
                return new Alignment3dChecker(
                    null,
                    null,
                    e.Message,
                    GH_RuntimeMessageLevel.Error
                );
            }
        }

        /// <summary>
        /// Builds the 3D curve from the analytic plan segments instead of the plan curve, and falls
        /// back to Create3dCurve_Eval when there are none. The validation and output are the same
        /// as in the sampled version. Plan positions come from AlignmentSegment.EvaluateAt, and
        /// elevations come from the profile segment found for each station.
        /// </summary>
        public Alignment3dChecker Create3dCurve_Math(LXmlProfile profile, double evaluationDistance, Interval? stationWindow = null)
        {
            if (this.Segments == null || this.Segments.Count == 0)
                return Create3dCurve_Eval(profile, evaluationDistance, stationWindow);
            try
            {
                if (this.ProfilesChecker == null || !this.ProfilesChecker.Any())
                    throw new Exception("RRA: " + this.Name + " does not contain any profiles.");

                if (!this.ContainsProfile(profile))
                    throw new Exception("RRA: " + this.Name + " does not contain a definition for RRP: " + profile.Name);

                // Find overlapping station range
                Interval commonInterval = Interval.FromIntersection(this.StartEndStation, profile.StartEndStation);
                if (!commonInterval.IsValid || commonInterval.Length < 1e-9)
                    throw new Exception($"RRA: {this.Name}, RRP: {profile.Name}. Stationing does not overlap.");

                if (stationWindow != null)
                {
                    commonInterval = Interval.FromIntersection(commonInterval, new Interval(Math.Min(stationWindow.Value.T0, stationWindow.Value.T1), Math.Max(stationWindow.Value.T0, stationWindow.Value.T1)));
                    if (!commonInterval.IsValid || commonInterval.Length < 1e-9)
                        throw new Exception($"RRA: {this.Name}, RRP: {profile.Name}. Station window does not overlap the alignment/profile range.");
                }

                double staMin = commonInterval.Min;
                double staMax = commonInterval.Max;

                // Collect 2D station breaks (segment boundaries)
                HashSet<double> staBreaks2D = new HashSet<double>();
                // The ends of the shared range are always kept as stations, even when no segment
                // boundary falls on them.
                staBreaks2D.Add(staMin);
                staBreaks2D.Add(staMax);
                foreach (var seg in this.Segments)
                {
                    if (seg.StartStation >= staMin && seg.StartStation <= staMax) staBreaks2D.Add(seg.StartStation);
                    if (seg.EndStation >= staMin && seg.EndStation <= staMax) staBreaks2D.Add(seg.EndStation);
                }

                // Collect 2D station breaks from profile curve
                List<Curve> profileSegments = new List<Curve>();
                // The whole profile is split here, not a trimmed copy. Only break X values inside
                // the shared range are kept below.
                RRGeometry.MakeCurveSegments(ref profileSegments, profile.Curve2d, true);
                foreach (var pSeg in profileSegments)
                {
                    double pStart = pSeg.PointAtStart.X;
                    double pEnd = pSeg.PointAtEnd.X;
                    if (pStart >= staMin && pStart <= staMax) staBreaks2D.Add(pStart);
                    if (pEnd >= staMin && pEnd <= staMax) staBreaks2D.Add(pEnd);
                }

                // The SortedSet orders the stations and removes exact repeats as subdivisions are
                // added.
                var sortedBreaks = new SortedSet<double>(staBreaks2D);

                // Add internal 2D segment divisions
                foreach (var seg in this.Segments)
                {
                    double subStart = Math.Max(seg.StartStation, staMin);
                    double subEnd = Math.Min(seg.EndStation, staMax);
                    if (subStart >= subEnd) continue;

                    double internalLength = subEnd - subStart;
                    // Each segment's overlap is split into equal parts no longer than
                    // evaluationDistance. Example: overlap 100–350 with distance 100 gives
                    // ceil(2.5) = 3 parts, which adds 183.33 and 266.67.
                    int numSubDiv = Math.Max(1, (int)Math.Ceiling(internalLength / evaluationDistance));
                    for (int i = 1; i < numSubDiv; i++)
                    {
                        sortedBreaks.Add(subStart + internalLength * i / numSubDiv);
                    }
                }

                List<double> sortedStations = sortedBreaks.Where(s => s >= staMin && s <= staMax).ToList();

                if (sortedStations.Count < 2)
                    throw new Exception("Not enough stations to evaluate. Check alignment range and evaluation distance.");

                List<AlignmentSegment> segs = this.Segments;
                double[] segStarts = new double[segs.Count];
                // The start stations are cached in an array for the binary search inside the
                // parallel loop.
                for (int i = 0; i < segs.Count; i++)
                    segStarts[i] = segs[i].StartStation;

                double profileTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

                // Index profile segments by their station range, sorted by start station
                (double minX, double maxX, Curve curve)[] profileIndex = new (double, double, Curve)[profileSegments.Count];
                for (int i = 0; i < profileSegments.Count; i++)
                {
                    double x0 = profileSegments[i].PointAtStart.X;
                    double x1 = profileSegments[i].PointAtEnd.X;
                    profileIndex[i] = (Math.Min(x0, x1), Math.Max(x0, x1), profileSegments[i]);
                }
                Array.Sort(profileIndex, (a, b) => a.minX.CompareTo(b.minX));

                int numStations = sortedStations.Count;

                // Pre-allocate and compute in parallel
                Rhino.Geometry.Point3d[] points3D = new Rhino.Geometry.Point3d[numStations];
                bool[] validFlags = new bool[numStations];

                System.Threading.Tasks.Parallel.For(0, numStations, i =>
                {
                    double s = sortedStations[i];

                    // Binary search for 2D segment containing this station
                    int lo = 0, hi = segs.Count - 1, foundSeg = -1;
                    while (lo <= hi)
                    {
                        int mid = (lo + hi) / 2;
                        if (s < segStarts[mid] - 1e-9) hi = mid - 1;
                        else if (s > segs[mid].EndStation + 1e-9) lo = mid + 1;
                        else { foundSeg = mid; break; }
                    }
                    // A station not covered by any plan segment is left unfilled and dropped
                    // later.
                    if (foundSeg < 0) return;

                    AlignmentSegment seg2D = segs[foundSeg];
                    // The local distance is clamped to [0, Length], so a station up to 1e-9 past a
                    // segment end evaluates at that end, not beyond it.
                    double localDist = Math.Max(0, Math.Min(s - seg2D.StartStation, seg2D.Length));
                    Rhino.Geometry.Point3d pt2D = seg2D.EvaluateAt(localDist);

                    // Binary search for profile segment
                    int lo2 = 0, hi2 = profileIndex.Length - 1, foundProf = -1;
                    while (lo2 <= hi2)
                    {
                        int mid = (lo2 + hi2) / 2;
                        if (s < profileIndex[mid].minX - 1e-9) hi2 = mid - 1;
                        else if (s > profileIndex[mid].maxX + 1e-9) lo2 = mid + 1;
                        else { foundProf = mid; break; }
                    }
                    if (foundProf < 0) return;

                    Rhino.Geometry.Curve vertSeg = profileIndex[foundProf].curve;
                    Rhino.Geometry.Point3d p0 = vertSeg.PointAtStart;
                    Rhino.Geometry.Point3d p1 = vertSeg.PointAtEnd;

                    // Find the profile parameter at station s
                    double t;
                    // Stations within model tolerance of a segment end use the exact domain end,
                    // so no intersection is needed at breaks.
                    if (Math.Abs(s - p0.X) < profileTol) t = vertSeg.Domain.Min;
                    else if (Math.Abs(s - p1.X) < profileTol) t = vertSeg.Domain.Max;
                    else
                    {
                        var intLine = new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(s, 0, 0), Rhino.Geometry.Vector3d.ZAxis, 10000.0);
                        var iInt = Rhino.Geometry.Intersect.Intersection.CurveLine(vertSeg, intLine, profileTol, profileTol);
                        if (iInt == null || iInt.Count == 0) return;
                        // Unlike TryGetParameterAtStation, this takes the first intersection even
                        // when there are several.
                        t = iInt[0].ParameterA;
                    }
                    double z = vertSeg.PointAt(t).Z;

                    points3D[i] = new Rhino.Geometry.Point3d(pt2D.X, pt2D.Y, z);
                    validFlags[i] = true;
                });

                // Build final list (skip invalid entries)
                List<Rhino.Geometry.Point3d> finalPoints = new List<Rhino.Geometry.Point3d>(numStations);
                for (int i = 0; i < numStations; i++)
                {
                    if (validFlags[i])
                        finalPoints.Add(points3D[i]);
                }

                List<Point3d> cleanedPoints = Rhino.Geometry.Point3d.CullDuplicates(finalPoints, profileTol).ToList();

                if (cleanedPoints.Count < 2)
                    throw new Exception("Not enough valid points were generated to create a 3D alignment.");

                Curve polylineCrv = new Rhino.Geometry.Polyline(cleanedPoints).ToNurbsCurve();
                Curve splineCrv = Curve.CreateInterpolatedCurve(cleanedPoints, 3, CurveKnotStyle.Chord);

                if (polylineCrv == null || !polylineCrv.IsValid)
                    throw new Exception("Failed to create a valid polyline curve from the generated 3D points.");
                if (splineCrv == null || !splineCrv.IsValid)
                    throw new Exception("Failed to create a valid interpolated curve from the generated 3D points.");

                // Normalize curve domains to [0,1] to preserve the existing xml-parser contract
                polylineCrv.Domain = new Interval(0.0, 1.0);
                splineCrv.Domain = new Interval(0.0, 1.0);

                return new Alignment3dChecker(
                    splineCrv,
                    polylineCrv,
                    null,
                    GH_RuntimeMessageLevel.Blank
                );
            }
            catch(Exception e)
            {
                return new Alignment3dChecker(
                    null,
                    null,
                    e.Message,
                    GH_RuntimeMessageLevel.Error
                );
            }
        }
    }

    /// <summary>
    /// Pairs a parsed alignment with the error message produced while reading it.
    /// </summary>
    public class LXmlAlignmentChecker
    {
        public LXmlAlignment Alignment { get; private set; }
        public string ErrorMessage { get; private set; }

        public LXmlAlignmentChecker(LXmlAlignment lXmlAlignment, string errorMessage)
        {
            Alignment = lXmlAlignment;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// The result of building a 3D alignment. On success it holds both curves, a null message and
    /// Blank level. On failure it holds null curves, the exception text and Error level.
    /// </summary>
    public class Alignment3dChecker
    {
        public Curve Curve3d { get; private set; }
        public Curve PolylineCurve { get; private set; }
        public string ErrorMessage { get; private set; }
        public GH_RuntimeMessageLevel MessageLevel { get; private set; }

        public Alignment3dChecker(Curve curve3d, Curve polylineCurve, string errorMessage, GH_RuntimeMessageLevel messageLevel)
        {
            Curve3d = curve3d;
            PolylineCurve = polylineCurve;
            ErrorMessage = errorMessage;
            MessageLevel = messageLevel;
        }
    }

    /// <summary>
    /// A break in displayed stationing. Both station conversion methods read StaInternal as an
    /// internal station measured on the same scale as the alignment's StartEndStation.
    /// </summary>
    public class StaEquation
    {
        public double StaAhead { get; set; }     // Displayed station after the break
        public double StaInternal { get; set; }  // Internal starting station of the new displayed segment
        public double? StaBack { get; set; }     // Optional: Ending displayed station of the preceding segment
        public bool IsIncreasing { get; set; } = true;

        public StaEquation(double staAhead, double staInternal, double? staBack = null, bool isIncreasing = true)
        {
            StaAhead = staAhead;
            StaInternal = staInternal;
            StaBack = staBack;
            IsIncreasing = isIncreasing;
        }
    }

    /// <summary>
    /// A vertical profile. The 3D builders read Curve2d with X as the station and Z as the
    /// elevation. StartEndStation is used in ContainsProfile and intersected with the alignment's
    /// range.
    /// </summary>
    public class LXmlProfile
    {
        public string Name { get; set; }
        public Curve Curve2d { get; set; }
        public Interval StartEndStation { get; set; }
    }

    /// <summary>
    /// Pairs a profile with an error message. The alignment clone methods create these with a null
    /// message.
    /// </summary>
    public class LXmlProfileChecker
    {
        public LXmlProfile Profile { get; private set; }
        public string ErrorMessage { get; private set; }

        public LXmlProfileChecker(LXmlProfile lXmlProfile, string errorMessage)
        {
            Profile = lXmlProfile;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// A named terrain surface held as a Rhino mesh.
    /// </summary>
    public class LXmlSurface
    {
        public string Name { get; set; }
        public Mesh RhinoMesh { get; set; }
    }

    /// <summary>
    /// Pairs a surface with the error message produced while reading it.
    /// </summary>
    public class LXmlSurfaceChecker
    {
        public LXmlSurface Surface { get; private set; }
        public string ErrorMessage { get; private set; }

        public LXmlSurfaceChecker(LXmlSurface lXmlSurface, string errorMessage)
        {
            Surface = lXmlSurface;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// LandXML units
    /// </summary>
    public static class XmlUnits
    {
        /// <summary>
        /// Determine the unit system from the <see cref="Rhino.UnitSystem"/>.
        /// In Landxml only metric and imperial units are accapted.
        /// </summary>
        /// <value>Metric or Imperial.</value>
        public static string UnitSystem
        {
            get
            {
                // The lists are rebuilt on each read, and the result follows the active document's
                // current model units.
                List<Rhino.UnitSystem> metric = new List<Rhino.UnitSystem>()
                {
                   Rhino.UnitSystem.Millimeters, Rhino.UnitSystem.Centimeters, Rhino.UnitSystem.Meters, Rhino.UnitSystem.Kilometers
                };
                List<Rhino.UnitSystem> imperial = new List<Rhino.UnitSystem>()
                {
                   Rhino.UnitSystem.Inches, Rhino.UnitSystem.Feet, Rhino.UnitSystem.Miles
                };
                var rhinoUnits = RhinoDoc.ActiveDoc.ModelUnitSystem;
                if (metric.Contains(rhinoUnits))
                {
                    return "Metric";
                }
                else if (imperial.Contains(rhinoUnits))
                {
                    return "Imperial";
                }
                else
                {
                    string metricString = string.Join(", ", metric);
                    string imperialString = string.Join(", ", imperial);
                    // Any other unit system throws, and the message lists the seven accepted
                    // units.
                    throw new ArgumentException("Rhino units should be one of the following: " + metricString + ", " + imperialString);
                }


            }
        }
        /// <summary>
        /// Get the Rhino unit and convert it to schema's unit type value.
        /// </summary>
        /// <value>Schema's linear unit.</value>
        public static string LinearUnit
        {
            get
            {
                // Reading UnitSystem first makes an unsupported unit throw here as well, before
                // the switch runs.
                if (UnitSystem is not null)
                {
                    switch (RhinoDoc.ActiveDoc.ModelUnitSystem)
                    {
                        case Rhino.UnitSystem.Millimeters:
                            return "millimeter";
                        case Rhino.UnitSystem.Centimeters:
                            return "centimeter";
                        case Rhino.UnitSystem.Meters:
                            return "meter";
                        case Rhino.UnitSystem.Kilometers:
                            return "kilometer";
                        case Rhino.UnitSystem.Inches:
                            return "inch";
                        case Rhino.UnitSystem.Feet:
                            return "foot";
                        case Rhino.UnitSystem.Miles:
                            return "mile";
                        default:
                            return "";
                    }
                }

                return "";


            }
        }
        /// <summary>
        /// Convert Rhino unit to it's area.
        /// </summary>
        /// <value>Schema's area unit.</value>
        public static string AreaUnit
        {
            get
            {
                // Depends only on the system, not the exact unit, so a document in millimeters
                // still reports squareMeter. Unsupported units throw through UnitSystem.
                if (UnitSystem == "Metric") { return "squareMeter"; }
                else { return "squareFoot"; }
            }
        }
        /// <summary>
        /// Convert Rhino unit to it's Volume.
        /// </summary>
        /// <value>Schema's Volume unit.</value>
        public static string VolumeUnit
        {
            get
            {
                // As with AreaUnit, Metric maps to cubicMeter and Imperial maps to cubicFeet,
                // whatever the exact unit is.
                if (UnitSystem == "Metric") { return "cubicMeter"; }
                else { return "cubicFeet"; }
            }
        }
        /// <summary>
        /// Convert Rhino unit to it's Temperatur.
        /// </summary>
        /// <value>Schema's Temperatur unit.</value>
        public static string TemperatureUnit
        {
            get
            {
                // Follows the unit system only: Metric maps to celsius and Imperial maps to
                // fahrenheit.
                if (UnitSystem == "Metric") { return "celsius"; }
                else { return "fahrenheit"; }
            }
        }

        /// <summary>
        /// Convert Rhino unit to it's Pressure.
        /// </summary>
        /// <value>Schema's Pressure unit.</value>
        public static string PressureUnit
        {
            get
            {
                // Follows the unit system only: Metric maps to milliBars and Imperial maps to
                // inchHG.
                if (UnitSystem == "Metric") { return "milliBars"; }
                else { return "inchHG"; }
            }
        }
    }
}
