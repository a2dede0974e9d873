/*
 * Drives the Query Alignment component over LandXML test files and checks what it builds: plan
 * curves parameterised by internal station, segment lists, profiles whose elevations follow the
 * vertical-curve formulas, units, and the messages for faulty files and alignments. Query puts
 * file paths on input 0 and solves, and Alignment and Elevation read the outputs by index. Outputs
 * 0 to 3 carry alignments, station ranges, profiles and units. Output paths read
 * {0;file;alignment}, so a fault leaves a null at its own index instead of shifting later items.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Roadrunner.Components.Alignment;
using Roadrunner.LandXML.Types;
using Roadrunner.Parameters;

namespace Roadrunner.Tests;

public class QueryAlignmentTests
{
    private static QueryAlignment Query(params object[] paths) => new QueryAlignment().Set(0, paths).Solve();

    private static LXmlAlignment Alignment(GH_Component c, int i) => ((GooLXmlAlignment)c.Out(0)[i]).Value;

    private static void Near(Point3d expected, Point3d actual, double tol = 1e-3) =>
        Assert.True(expected.DistanceTo(actual) < tol, $"expected {expected}, got {actual}");

    /// <summary>
    /// Turns the station into a parameter of the profile's Curve2d through the alignment, then
    /// takes that point's Z as the elevation. The assert fails the test if the station cannot be
    /// placed on the profile curve.
    /// </summary>
    private static double Elevation(LXmlAlignment a, LXmlProfile p, double station)
    {
        Assert.True(a.TryGetParameterAtStation(p.Curve2d, station, out double t));
        return p.Curve2d.PointAt(t).Z;
    }

    [Fact]
    public void SampleGivesCl1WithPlanGeometryProfilesUnitsAndStationEquationRemark()
    {
        Host.NewDocument();
        var query = Query(Host.Data("sample.xml"));

        // One file holding one alignment gives the single branch {0;0;0}.
        Assert.Equal("{0;0;0}", query.Params.Output[0].VolatileData.Paths.Single().ToString());
        LXmlAlignment cl1 = Alignment(query, 0);
        Assert.Equal("CL1", cl1.Name);
        // Output 1 holds the internal range, 1000 to 1350, not the displayed range that the
        // station equation shifts.
        Assert.Equal(new Interval(1000, 1350), ((GH_Interval)Assert.Single(query.Out(1))).Value);
        Assert.Equal("meter", Assert.Single(query.Out(3)).ToString());
        Assert.Equal(new[] { "Line", "Spiral (clothoid)", "Curve", "Line" }, cl1.Segments.Select(s => s.TypeName));
        Assert.Equal(new[] { 1000.0, 1100, 1150, 1250 }, cl1.Segments.Select(s => s.StartStation));

        // "northing easting": the first line runs east along +X; the arc (R200, centre E125 N200.5) sweeps 0.5 rad.
        Near(new Point3d(0, 0, 0), cl1.Curve2d.PointAt(1000));
        // The curve's parameter is the internal station, so PointAt(1100) lies 100 m along the
        // east-running first line.
        Near(new Point3d(100, 0, 0), cl1.Curve2d.PointAt(1100));
        // The 50 m clothoid from infinite radius to R200 ends at the same offset (49.92, 2.08) as
        // the lone clothoid in aln_curves, shifted 100 along X.
        Near(new Point3d(149.921931494, 2.081009340, 0), cl1.Curve2d.PointAt(1150));
        Near(new Point3d(198.241490634, 14.419018403, 0), cl1.Curve2d.PointAt(1200));
        Near(new Point3d(242.006439405, 38.327918885, 0), cl1.Curve2d.PointAt(1250));
        // Station 1350 is the end of the final line, 100 past the arc end at 1250.
        Near(new Point3d(323.102751355, 96.837646179, 0), cl1.Curve2d.PointAt(1350));

        // The profiles come out in the order FG, then EG.
        var profiles = query.Out(2).Cast<GooLXmlProfile>().Select(g => g.Value).ToList();
        Assert.Equal(new[] { "FG", "EG" }, profiles.Select(p => p.Name));
        Assert.Equal(new Interval(1000, 1350), profiles[0].StartEndStation);
        // FG runs from 50 at 1000 to 50.5 at 1350, and 1040 still lies on the entry grade.
        Assert.Equal(50.0, Elevation(cl1, profiles[0], 1000), 6);
        Assert.Equal(51.0, Elevation(cl1, profiles[0], 1040), 6); // grade (52-50)/80 before the curve at 1050
        Assert.Equal(50.5, Elevation(cl1, profiles[0], 1350), 6);
        Assert.Equal(49.65, Elevation(cl1, profiles[1], 1050), 6);

        // The station equation does not stop the query. It only adds this remark pointing to the
        // displayed-station mode.
        Assert.Equal("Alignment 'CL1' contains 1 station equation(s). Use the Query Alignment Station component with 'Displayed' mode to query by chainage.",
            Assert.Single(query.Messages(GH_RuntimeMessageLevel.Remark)));
        Assert.Empty(query.Messages(GH_RuntimeMessageLevel.Warning));
        Assert.Empty(query.Messages(GH_RuntimeMessageLevel.Error));
    }

    [Fact]
    public void SampleVerticalCurvesFollowTheirFormulas()
    {
        Host.NewDocument();
        var query = Query(Host.Data("sample.xml"));
        LXmlAlignment cl1 = Alignment(query, 0);
        LXmlProfile fg = ((GooLXmlProfile)query.Out(2)[0]).Value;

        // ParaCurve at 1080/52, L60, g1 = 0.025, g2 = -0.03: midpoint 52 + (g2 - g1) * 60 / 8.
        Assert.Equal(51.25, Elevation(cl1, fg, 1050), 6);
        Assert.Equal(51.5875, Elevation(cl1, fg, 1080), 6);
        // 1120 lies past the curve's end at 1110, so it sits on the exit grade from the PVI.
        Assert.Equal(52 - 0.03 * 40, Elevation(cl1, fg, 1120), 6);
        // UnsymParaCurve at 1180/49, in 30, out 50, g1 = -0.03, g2 = 0.03: offset 0.06 * 30 * 50 / 160,
        // common slope (g1 * 30 + g2 * 50) / 80 = 0.0075; first half at 1165: 49.9 - 0.45 + (0.0375 / 60) * 15^2.
        Assert.Equal(49.5625, Elevation(cl1, fg, 1180), 6);
        Assert.Equal(49.590625, Elevation(cl1, fg, 1165), 6);
        Assert.Equal(49.890625, Elevation(cl1, fg, 1205), 6); // second half: 49.5625 + 0.0075 * 25 + (0.0225 / 100) * 25^2
        // CircCurve at 1260/51.4, R1000, g1 = 0.03, g2 = -0.01: on the grades at PVI -/+ 20 and on the
        // circle (centre E1269.99750 N-948.74997) between.
        Assert.Equal(50.8, Elevation(cl1, fg, 1240), 6);
        // On the exit grade: 51.4 - 0.01 * 20 = 51.2.
        Assert.Equal(51.2, Elevation(cl1, fg, 1280), 6);
        // 1260 lies 9.9975 before the centre's station, so Z = -948.74997 + sqrt(1000^2 -
        // 9.9975^2) ≈ 51.20005, well below the 51.4 where the grades meet.
        Assert.Equal(51.200049975, Elevation(cl1, fg, 1260), 6);
        Assert.Equal(51.050056219, Elevation(cl1, fg, 1250), 6);
    }

    [Fact]
    public void FileFaultsWarnOnceEachAndKeepBranches()
    {
        // Metric files opened in a feet document trigger the unit-mismatch warning.
        Host.NewDocument().ModelUnitSystem = UnitSystem.Feet;
        string missing = Host.Data("missing.xml"), noUnits = Host.Data("aln_nounits.xml"),
            broken = Host.Data("aln_broken.xml"), noAlignments = Host.Data("srf_grid.xml");
        // Six inputs: empty, nonexistent, without <Units>, malformed XML, and the same
        // alignment-free file twice.
        var query = Query("", missing, noUnits, broken, noAlignments, noAlignments);

        var warnings = query.Messages(GH_RuntimeMessageLevel.Warning);
        // Five warnings for six paths: four come from the four faulty files and one is a single
        // unit warning shared by both metric files.
        Assert.Equal(5, warnings.Count);
        Assert.Contains("A file path is null or empty.", warnings);
        Assert.Contains("LandXML file does not exist.", warnings);
        Assert.Contains($"Error parsing required blocks from '{noUnits}'. LandXML file '{noUnits}' is missing the required <Units> block.", warnings);
        Assert.Contains(warnings, w => w.StartsWith($"Error loading '{broken}'. Invalid XML format."));
        Assert.Contains("One or more LandXML file is using a different unit format (e.g., 'meter') from the Rhino document ('foot').", warnings);
        // Both alignment-free inputs raise the same remark, which Distinct collapses to one text.
        Assert.Equal($"'{noAlignments}' does not contain any Alignments.", query.Messages(GH_RuntimeMessageLevel.Remark).Distinct().Single());

        // Units are reported only for files that parse. The alignment-free files still give
        // 'meter'.
        Assert.Equal(new[] { null, null, null, null, "meter", "meter" }, query.Out(3).Select(o => o?.ToString()));
        // The empty path at index 0 leaves no branch, while each later input keeps its {0;i;0}
        // branch.
        Assert.Equal(new[] { "{0;1;0}", "{0;2;0}", "{0;3;0}", "{0;4;0}", "{0;5;0}" },
            query.Params.Output[0].VolatileData.Paths.Select(p => p.ToString()));
        // None of these branches holds an alignment.
        Assert.All(query.Out(0), Assert.Null);
    }

    [Fact]
    public void AlignmentFaultsGiveErrorsAndNullsAtTheirIndex()
    {
        Host.NewDocument();
        string path = Host.Data("aln_faults.xml");
        var query = Query(path);

        // Alignments defined by PIs or lacking CoordGeom are errors and yield null. A bad profile
        // element is also an error, yet 'Odd' itself still loads.
        Assert.Equal(new[]
        {
            $"AlignPIs Geometry is currently not supported. Alignment: 'PIs' in file: '{path}'",
            $"CoordGeom definition not available for Alignment: 'Bare' in file: '{path}'",
            $"Invalid profile geometry definition 'ProfFoo' encountered for Alignment: 'Odd' in file: '{path}'",
        }, query.Messages(GH_RuntimeMessageLevel.Error));
        // Unknown child elements are skipped with a warning rather than an error.
        Assert.Equal(new[]
        {
            "CoordGeom element 'Chain' is not supported and was skipped.",
            "ProfAlign element 'Note' is not supported and was skipped.",
        }, query.Messages(GH_RuntimeMessageLevel.Warning));

        Assert.Equal(new[] { "{0;0;0}", "{0;0;1}", "{0;0;2}" }, query.Params.Output[0].VolatileData.Paths.Select(p => p.ToString()));
        Assert.Null(query.Out(0)[0]);
        Assert.Null(query.Out(0)[1]);
        LXmlAlignment odd = Alignment(query, 2);
        Near(new Point3d(10, 0, 0), odd.Curve2d.PointAtEnd);
        // Odd's station range 0 to 10 matches its plan end at (10, 0).
        Assert.Equal(new Interval?[] { null, null, new Interval(0, 10) }, query.Out(1).Select(o => (o as GH_Interval)?.Value));
        var profiles = query.Out(2);
        Assert.Equal(4, profiles.Count); // null, null, then FG and the failed ProfFoo on {0;0;2}
        Assert.Equal("FG", ((GooLXmlProfile)profiles[2]).Value.Name);
        Assert.Null(profiles[3]);
    }

    [Fact]
    public void SpiralsFollowTheirCurvatureLawToTheFileEnd()
    {
        Host.NewDocument();
        var query = Query(Host.Data("aln_curves.xml"));

        // L50, INF -> R200 from (0,0) heading east; every law turns L/(2R) = 0.125 rad in total.
        // The compound clothoid R300 -> R299 has Fresnel arguments near 4, past the power series.
        // Ends and mid-length points come from integrating each curvature law independently.
        var cases = new (string Type, Point3d End, Point3d Mid, double Turn)[]
        {
            ("clothoid", new(49.921931494, 2.081009340, 0), new(24.997559, 0.260399, 0), 0.125),
            ("bloss", new(49.928748253, 1.872849920, 0), new(24.998934, 0.156244, 0), 0.125),
            ("biquadratic", new(49.930142821, -1.820795780, 0), new(24.999225, -0.130205, 0), -0.125),
            ("clothoid", new(49.768260575, 4.161636945, 0), new(24.971039, 1.041643, 0), 0.166945373),
        };
        // Case i is alignment i of aln_curves.
        for (int i = 0; i < cases.Length; i++)
        {
            LXmlAlignment a = Alignment(query, i);
            SpiralSegment spiral = Assert.IsType<SpiralSegment>(Assert.Single(a.Segments));
            Assert.Equal($"Spiral ({cases[i].Type})", spiral.TypeName);
            // The segment's own evaluation is held to 1e-4, which is looser than the 1e-6 allowed
            // for the joined curve's end.
            Near(cases[i].End, spiral.EvaluateAt(50), 1e-4);
            Near(cases[i].End, a.Curve2d.PointAtEnd, 1e-6);
            Near(cases[i].Mid, a.Curve2d.PointAt(25));
            // Each law keeps the length at 50 to two decimals.
            Assert.Equal(50, a.Curve2d.GetLength(), 2);
            Vector3d tangent = a.Curve2d.TangentAtEnd;
            // Each spiral starts heading east, so the end heading equals the total turn. The
            // compound case gives 25 * (1/300 + 1/299) = 0.166945, and a negative turn bends
            // clockwise.
            Assert.Equal(cases[i].Turn, Math.Atan2(tangent.Y, tangent.X), 6);
        }
    }

    [Theory]
    [InlineData(4, -1)]
    [InlineData(5, 1)]
    public void ArcFromDueNorthOfCentreSweepsThreeQuartersEitherWay(int index, double side)
    {
        Host.NewDocument();
        var query = Query(Host.Data("aln_curves.xml"));
        LXmlAlignment arc = Alignment(query, index);

        // Centre (10,20), R10, from due north ccw (side -1) through west and south to due east, or
        // cw (side 1) through east and south to due west.
        Assert.Equal(1.5 * Math.PI * 10, arc.Curve2d.GetLength(), 6);
        // h is the 45-degree offset. Mid-sweep lies 135 degrees round from north, on the
        // south-west diagonal for ccw or the south-east one for cw.
        double h = 10 / Math.Sqrt(2);
        Near(new Point3d(10, 30, 0), arc.Curve2d.PointAtStart, 1e-6);
        Near(new Point3d(10 + side * h, 20 - h, 0), arc.Curve2d.PointAt(arc.Curve2d.Domain.Mid), 1e-6);
        // The end is due east (x 20) for side -1 and due west (x 0) for side 1.
        Near(new Point3d(10 - side * 10, 20, 0), arc.Curve2d.PointAtEnd, 1e-6);
        Assert.Empty(query.Messages(GH_RuntimeMessageLevel.Error));
    }

    [Fact]
    public void FileNumbersReadAlikeUnderCommaDecimalCulture()
    {
        Host.NewDocument();
        Host.UnderCommaDecimalCulture(() =>
        {
            // Alignment 3 is the compound clothoid. Its end and radius must match the values in
            // the spiral test.
            LXmlAlignment compound = Alignment(Query(Host.Data("aln_curves.xml")), 3);
            Near(new Point3d(49.768260575, 4.161636945, 0), compound.Curve2d.PointAtEnd, 1e-6);
            Assert.Equal(299, ((SpiralSegment)compound.Segments[0]).RadiusEnd);
        });
    }
}
