/*
 * Checks Query Alignment Station on alignments built by Query Alignment. Each input station
 * becomes a plan point, a profile point (internal station, 0, elevation), a 3D point and a report
 * row, in 'Displayed' or 'Internal' mode. Station wires the query's alignment and profile outputs
 * into inputs 0 and 1 and the stations into input 2. Later tests switch options from the context
 * menu, hide the profile input with minus and copy the component through a round trip, checking
 * that settings and output layout survive.
 */
using System.Globalization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Roadrunner.Components.Alignment;

namespace Roadrunner.Tests;

public class QueryStationTests
{
    // CL1's arc: centre and start (easting, northing), radius 200, ccw, from internal station 1150.
    internal static Point3d OnArc(double internalStation)
    {
        // Rotating the start vector about the fixed centre by (s - 1150) / 200 rad gives the point
        // at internal station s. For example, s = 1250 turns 0.5 rad and lands on the arc end
        // (242.006, 38.328).
        double cx = 124.986984817, cy = 200.520542786, dx = 149.921931494 - cx, dy = 2.081009340 - cy;
        double a = (internalStation - 1150) / 200, cos = Math.Cos(a), sin = Math.Sin(a);
        return new Point3d(cx + dx * cos - dy * sin, cy + dx * sin + dy * cos, 0);
    }

    private static QueryAlignment Sample() => new QueryAlignment().Set(0, Host.Data("sample.xml")).Solve();

    private static QueryAlignmentStation Station(QueryAlignment query, params object[] stations) =>
        new QueryAlignmentStation().Wire(0, query, 0).Wire(1, query, 2).Set(2, stations).Solve();

    /// <summary>
    /// Returns null when the item is not a point, which is how unresolved stations are read.
    /// </summary>
    private static Point3d? Pt(GH_Component c, int output, int i) => (c.Out(output)[i] as GH_Point)?.Value;

    /// <summary>
    /// Easting,northing to three decimals with a point separator, matching the report's last
    /// column.
    /// </summary>
    private static string En(Point3d p) =>
        p.X.ToString("F3", CultureInfo.InvariantCulture) + "," + p.Y.ToString("F3", CultureInfo.InvariantCulture);

    private static void Near(Point3d expected, Point3d? actual) => Assert.True(expected.DistanceTo(actual!.Value) < 1e-3, $"{expected} vs {actual}");

    [Fact]
    public void DisplayedChainageGivesPlanProfile3DAndReportAndFlagsGapAndRange()
    {
        Host.NewDocument();
        // 1050 and 1260 resolve, 1220 falls in the displayed gap, and 1500 lies beyond the end.
        var station = Station(Sample(), 1050.0, 1260.0, 1220.0, 1500.0);

        Assert.Equal("Displayed", station.Message);
        // Displayed 1260 is internal 1210, on the arc and on the out half of the unsymmetric curve:
        // tangent 49 + 0.03 * 30 plus e * (20 / 50)^2 with e = 0.06 * 30 * 50 / 160.
        double z1210 = 49.9 + 0.5625 * 0.16;
        Point3d arc = OnArc(1210);
        Near(new Point3d(50, 0, 0), Pt(station, 0, 0));
        Near(new Point3d(arc.X, arc.Y, 0), Pt(station, 0, 1));
        // Profile points take the internal station as X, hence 1210 for displayed 1260.
        Near(new Point3d(1050, 0, 51.25), Pt(station, 1, 0));
        Near(new Point3d(1210, 0, z1210), Pt(station, 1, 1));
        Near(new Point3d(50, 0, 51.25), Pt(station, 2, 0));
        Near(new Point3d(arc.X, arc.Y, z1210), Pt(station, 2, 1));
        // Unresolved stations keep their slots as nulls in all four outputs, so rows stay aligned
        // with the inputs.
        for (int o = 0; o < 4; o++)
            Assert.Equal(new object[] { null, null }, station.Out(o).Skip(2));

        // Rows print the displayed station first. A line shows INF radii and N/A rotation.
        Assert.Equal(new[] { "1050 | 1/4 | Line | INF | INF | INF | N/A | 50.000,0.000", $"1260 | 3/4 | Curve | 200 | 200 | 200 | ccw | {En(arc)}" },
            station.Out(3).Take(2).Select(o => o.ToString()));
        var warnings = station.Messages(GH_RuntimeMessageLevel.Warning);
        // There is one warning per failed station, followed by a summary warning.
        Assert.Equal(3, warnings.Count);
        Assert.Contains("Station 1220 falls within a station equation gap (1200 to 1250)", warnings[0]);
        Assert.Equal("Station 1500 is outside the alignment range.", warnings[1]);
        Assert.Contains("One or more stations could not be resolved", warnings[2]);
    }

    [Fact]
    public void IrregularLineStationFollowsItsLegsByLength()
    {
        Host.NewDocument();
        var query = new QueryAlignment().Set(0, Host.Data("aln_irregular.xml")).Solve();
        // Legs of 1 m then 100 m: station 61 is 50 m into the long leg.
        Near(new Point3d(11, 50, 0), Pt(Station(query, 61.0), 0, 0));
    }

    [Fact]
    public void InternalMethodAndHeaderRowFromRightClick()
    {
        Host.NewDocument();
        var station = Station(Sample(), 1210.0, 1125.0, 1360.0);
        // Internal mode takes inputs as internal stations, so 1210 needs no conversion and the
        // range check uses [1000, 1350].
        station.Click("Query Method: Internal");
        station.Click("Include Header Row");

        Assert.Equal("Internal", station.Message);
        Assert.Contains(station.Messages(GH_RuntimeMessageLevel.Remark), m => m.StartsWith("Query mode is 'Internal'"));
        Point3d arc = OnArc(1210);
        Near(new Point3d(arc.X, arc.Y, 0), Pt(station, 0, 0));
        var report = station.Out(3).Select(o => o?.ToString()).ToList();
        // A header plus one row per station, with the out-of-range 1360 giving a null row.
        Assert.Equal(4, report.Count);
        Assert.Equal("Station | Segment No. | Segment Type | Instantaneous Radius | Start Radius | End Radius | Rotation | Queried Point (E,N)", report[0]);
        Assert.Equal($"1210 | 3/4 | Curve | 200 | 200 | 200 | ccw | {En(arc)}", report[1]);
        // Halfway along the clothoid INF -> 200 the radius is 200 * 50 / 25.
        Assert.StartsWith("1125 | 2/4 | Spiral (clothoid) | 400 | INF | 200 | ccw | ", report[2]);
        Assert.Null(report[3]);
        Assert.Contains("Station 1360 is outside the alignment internal range [1000, 1350].", station.Messages(GH_RuntimeMessageLevel.Warning));
    }

    [Fact]
    public void MinusHidesProfileInputAndItsOutputsAndPlusBringsThemBack()
    {
        Host.NewDocument();
        var query = Sample();
        var station = Station(query, 1050.0);

        // Input 1 is the profile. Removing it also drops both profile-based outputs, which moves
        // the report to output 1.
        station.PressMinus(1);
        Assert.Equal(new[] { "RRA", "S" }, station.Params.Input.Select(p => p.NickName));
        Assert.Equal(new[] { "P2d", "SR" }, station.Params.Output.Select(p => p.NickName));
        // The component has to be solved again after the layout change.
        station.Solve();
        Near(new Point3d(50, 0, 0), Pt(station, 0, 0));
        Assert.StartsWith("1050 | 1/4 | Line", Assert.Single(station.Out(1)).ToString());

        station.PressPlus(1);
        Assert.Equal(new[] { "RRA", "RRP", "S" }, station.Params.Input.Select(p => p.NickName));
        Assert.Equal(new[] { "P2d", "Prof2d", "P3d", "SR" }, station.Params.Output.Select(p => p.NickName));
        // The restored input is new, so it must be wired again before the 3D point comes back.
        station.Wire(1, query, 2).Solve();
        Near(new Point3d(50, 0, 51.25), Pt(station, 2, 0));
        Assert.StartsWith("1050 | 1/4 | Line", Assert.Single(station.Out(3)).ToString());
    }

    [Fact]
    public void RoundTripKeepsMethodHeaderAndHiddenProfile()
    {
        Host.NewDocument();
        var query = Sample();
        var station = Station(query, 1210.0);
        station.Click("Query Method: Internal");
        station.Click("Include Header Row");
        station.PressMinus(1);

        // The copy keeps the mode, the header setting and the reduced layout but not the wires. It
        // needs the alignment again, and the stations now go to input 1.
        var copy = station.RoundTrip();
        Assert.Equal("Internal", copy.Message);
        Assert.Equal(new[] { "P2d", "SR" }, copy.Params.Output.Select(p => p.NickName));
        copy.Wire(0, query, 0).Set(1, 1210.0).Solve();
        var report = copy.Out(1).Select(o => o.ToString()).ToList();
        Assert.StartsWith("Station | ", report[0]);
        Assert.StartsWith("1210 | 3/4 | Curve", report[1]);
    }
}
