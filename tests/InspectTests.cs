/*
 * Tests InspectAlignment and InspectProfile on alignments read by QueryAlignment or built by hand.
 * InspectAlignment outputs the name, plan curve, station interval, profiles and station equations,
 * plus a segment report on output 5. By default the report shows displayed stations through the
 * station equations. A menu switches it to internal stations and adds a header row, and both
 * settings survive a save and reload. InspectProfile outputs a name, curve and stations.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Roadrunner.Components.Alignment;
using Roadrunner.LandXML.Types;
using Roadrunner.Parameters;

namespace Roadrunner.Tests;

public class InspectTests
{
    private static List<string> Rows(GH_Component c) => c.Out(5).Select(o => o.ToString()).ToList();

    private static void Near(Point3d expected, Point3d actual) => Assert.True(expected.DistanceTo(actual) < 1e-3, $"{actual} is not {expected}");

    [Fact]
    public void InspectAlignmentUnpacksSampleWithDisplayedSegmentReport()
    {
        Host.NewDocument();
        var query = new QueryAlignment().Set(0, Host.Data("sample.xml")).Solve();
        var inspect = new InspectAlignment().Wire(0, query, 0).Solve();

        Assert.Equal("CL1", Assert.Single(inspect.Out(0)).ToString());
        Curve plan = ((GH_Curve)Assert.Single(inspect.Out(1))).Value;
        // The plan curve is parameterized by internal station, so PointAt takes a station.
        Assert.Equal(new Interval(1000, 1350), plan.Domain);
        Near(new Point3d(0, 0, 0), plan.PointAt(1000));
        // Station 1200 lies 50 m into the R200 arc: centre (124.987, 200.521), start angle -1.4458 rad, +0.25 rad ccw.
        Near(new Point3d(198.2415, 14.4190, 0), plan.PointAt(1200));
        Near(new Point3d(323.1028, 96.8376, 0), plan.PointAt(1350));
        Assert.Equal(new Interval(1000, 1350), ((GH_Interval)Assert.Single(inspect.Out(2))).Value);
        Assert.Equal(new[] { "FG", "EG" }, inspect.Out(3).Select(p => ((GooLXmlProfile)p).Value.Name));
        // Each equation prints its ahead, internal and back stations and its direction.
        Assert.Equal("StaAhead=1250 | StaInternal=1200 | StaBack=1200 | Direction=increasing", Assert.Single(inspect.Out(4)).ToString());
        // The component message shows the report mode, Displayed by default.
        Assert.Equal("Displayed", inspect.Message);
        Assert.Contains("This alignment contains 1 station equation(s).", Assert.Single(inspect.Messages(GH_RuntimeMessageLevel.Remark)));

        var rows = Rows(inspect);
        Assert.Equal(4, rows.Count);
        // Fields: index/count, type, start and end station, start and end point (E,N), length,
        // start and end radius, rotation; lines show INF radii and N/A rotation.
        Assert.Equal("1/4 | Line | 1000 | 1100 | 0.000,0.000 | 100.000,0.000 | 100 | INF | INF | N/A", rows[0]);
        // The spiral runs from INF to radius 200 and turns counter-clockwise.
        Assert.Equal("2/4 | Spiral (clothoid) | 1100 | 1150 | 100.000,0.000 | 149.922,2.081 | 50 | INF | 200 | ccw", rows[1]);
        // Internal 1250 is 50 past the equation (1200 -> 1250), so it displays as 1300.
        Assert.Equal("3/4 | Curve | 1150 | 1300 | 149.922,2.081 | 242.006,38.328 | 100 | 200 | 200 | ccw", rows[2]);
        // The last row is split so that end station and length are checked as numbers to 6
        // decimals and the other fields as text; 1300 + 100 gives the end of 1400.
        string[] last = rows[3].Split(new[] { " | " }, StringSplitOptions.None);
        Assert.Equal(new[] { "4/4", "Line", "1300" }, last.Take(3));
        Assert.Equal(1400, double.Parse(last[3]), 6);
        Assert.Equal(new[] { "242.006,38.328", "323.103,96.838" }, last.Skip(4).Take(2));
        Assert.Equal(100, double.Parse(last[6]), 6);
        Assert.Equal(new[] { "INF", "INF", "N/A" }, last.Skip(7));
    }

    [Fact]
    public void InspectAlignmentReportsStartOfRepeatedAndZeroLengthLegs()
    {
        Host.NewDocument();
        var query = new QueryAlignment().Set(0, Host.Data("aln_irregular.xml")).Solve();
        // The second alignment of the file is set directly.
        var inspect = new InspectAlignment().Set(0, query.Out(0)[1]).Solve();

        // The middle leg has zero length, so its start and end are both 10 and the next leg also
        // starts at 10.
        Assert.Equal(new[]
        {
            "1/3 | IrregularLine | 0 | 10 | 0.000,0.000 | 10.000,0.000 | 10 | INF | INF | N/A",
            "2/3 | Line | 10 | 10 | 10.000,0.000 | 10.000,0.000 | 0 | INF | INF | N/A",
            "3/3 | Line | 10 | 20 | 10.000,0.000 | 20.000,0.000 | 10 | INF | INF | N/A",
        }, Rows(inspect));
    }

    [Fact]
    public void InspectAlignmentMenuSwitchesStationingAndHeaderAndRoundTripKeepsThem()
    {
        Host.NewDocument();
        var query = new QueryAlignment().Set(0, Host.Data("station_equations.xml")).Solve();
        var inspect = new InspectAlignment().Wire(0, query, 0).Solve();

        // The incomplete third equation (no staAhead) is skipped by the reader; the second has no staBack.
        Assert.Equal(new[]
        {
            "StaAhead=1150 | StaInternal=1100 | StaBack=1100 | Direction=increasing",
            "StaAhead=1300 | StaInternal=1200 | StaBack=N/A | Direction=increasing",
        }, inspect.Out(4).Select(o => o.ToString()));
        // On an equation: 'back/ahead' with staBack, only staAhead without it.
        Assert.Equal(new[] { "1000 | 1100/1150", "1100/1150 | 1300", "1300 | 1400" }, Rows(inspect).Select(r => string.Join(" | ", r.Split('|').Skip(2).Take(2).Select(s => s.Trim()))));

        // Internal stationing ignores the equations: three contiguous 100 m legs from 1000 to
        // 1300.
        inspect.Click("Report Stationing: Internal");
        Assert.Equal("Internal", inspect.Message);
        string[] internalRows =
        {
            "1/3 | Line | 1000 | 1100 | 0.000,0.000 | 100.000,0.000 | 100 | INF | INF | N/A",
            "2/3 | Line | 1100 | 1200 | 100.000,0.000 | 200.000,0.000 | 100 | INF | INF | N/A",
            "3/3 | Line | 1200 | 1300 | 200.000,0.000 | 300.000,0.000 | 100 | INF | INF | N/A",
        };
        Assert.Equal(internalRows, Rows(inspect));

        // The header row goes before the data rows.
        inspect.Click("Include Header Row");
        string header = "Segment No. | Segment Type | Start Station | End Station | Start Point (E,N) | End Point (E,N) | Length | Start Radius | End Radius | Rotation";
        Assert.Equal(new[] { header }.Concat(internalRows), Rows(inspect));

        // RoundTrip writes the settings to a chunk and reads them into a new component; the copy
        // has no wires, so it is wired and solved again.
        var copy = inspect.RoundTrip();
        Assert.Equal("Internal", copy.Message);
        copy.Wire(0, query, 0).Solve();
        Assert.Equal(Rows(inspect), Rows(copy));

        // Each click toggles a setting: the header goes off, and displayed mode restores
        // 'back/ahead' at the first equation.
        copy.Click("Include Header Row");
        copy.Click("Report Stationing: Displayed (Chainage)");
        Assert.Equal("Displayed", copy.Message);
        Assert.Equal("1/3 | Line | 1000 | 1100/1150 | 0.000,0.000 | 100.000,0.000 | 100 | INF | INF | N/A", Rows(copy)[0]);
        Assert.Equal(3, Rows(copy).Count);
    }

    [Fact]
    public void InspectAlignmentWithoutSegmentDataOrEquationsLeavesReportEmptyWithRemark()
    {
        Host.NewDocument();
        // Only name, length, stations and plan curve are set, so profiles, equations and report
        // all come out empty, with a remark.
        var bare = new LXmlAlignment { Name = "Bare", Length = 10, StartEndStation = new Interval(0, 10), Curve2d = new LineCurve(Point3d.Origin, new Point3d(10, 0, 0)) };
        var inspect = new InspectAlignment().Set(0, new GooLXmlAlignment(bare)).Solve();

        Assert.Equal("Bare", Assert.Single(inspect.Out(0)).ToString());
        Assert.Empty(inspect.Out(3));
        Assert.Empty(inspect.Out(4));
        Assert.Empty(inspect.Out(5));
        Assert.Contains("Segment data is unavailable for this alignment", Assert.Single(inspect.Messages(GH_RuntimeMessageLevel.Remark)));
    }

    [Fact]
    public void InspectProfileGivesNameCurveAndStationingOfFinishedAndExistingGround()
    {
        Host.NewDocument();
        var query = new QueryAlignment().Set(0, Host.Data("sample.xml")).Solve();
        var fg = new InspectProfile().Wire(0, query, 2).Solve();
        // EG is the second profile of the sample, set directly rather than wired.
        var eg = new InspectProfile().Set(0, query.Out(2)[1]).Solve();

        // Each case gives the profile's name and its elevations at stations 1000 and 1350.
        foreach (var (inspect, name, z0, z1) in new[] { (fg, "FG", 50.0, 50.5), (eg, "EG", 49.2, 50.2) })
        {
            Assert.Equal(name, Assert.Single(inspect.Out(0)).ToString());
            Curve curve = ((GH_Curve)Assert.Single(inspect.Out(1))).Value;
            // Profiles lie in the XZ plane: station on X, elevation on Z.
            Near(new Point3d(1000, 0, z0), curve.PointAtStart);
            Near(new Point3d(1350, 0, z1), curve.PointAtEnd);
            Assert.Equal(new Interval(1000, 1350), ((GH_Interval)Assert.Single(inspect.Out(2))).Value);
        }
    }
}
