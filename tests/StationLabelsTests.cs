/*
 * Checks Alignment Station Labels on CL1 and on the equation file. Major and minor stations are
 * labelled in displayed chainage, with points on the plan or, when a profile is wired, at profile
 * elevation. Labels wires Query Alignment's alignment and profile outputs, sets major 100, minor
 * 25 and an optional format, then solves. Outputs 0 to 3 are major points, major texts, minor
 * points and minor texts. Further tests vary the format, the intervals, and the inputs kept after
 * minus and a round trip.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Roadrunner.Components.Alignment;

namespace Roadrunner.Tests;

public class StationLabelsTests
{
    private static (QueryAlignment, AlignmentStationLabels) Labels(params object[] format)
    {
        var query = new QueryAlignment().Set(0, Host.Data("sample.xml")).Solve();
        var labels = new AlignmentStationLabels().Wire(0, query, 0).Wire(1, query, 2).Set(2, 100.0).Set(3, 25.0).Set(4, format);
        return (query, labels.Solve());
    }

    private static List<string> Text(GH_Component c, int output) => c.Out(output).Select(o => o.ToString()).ToList();

    private static List<Point3d> Points(GH_Component c, int output) => c.Out(output).Select(o => ((GH_Point)o).Value).ToList();

    private static void Near(Point3d expected, Point3d actual) => Assert.True(expected.DistanceTo(actual) < 1e-3, $"{expected} vs {actual}");

    [Fact]
    public void MajorAndMinorLabelsRunAcrossTheEquationWithProfileElevations()
    {
        Host.NewDocument();
        var (_, labels) = Labels();

        // Nothing inside the displayed gap 1200-1250; counting restarts at the ahead station.
        Assert.Equal(new[] { "1000", "1100", "1200/1250", "1350", "1400" }, Text(labels, 1));
        // Minor labels skip major stations, the gap and the equation itself, so 1275 is the first
        // one after ahead 1250.
        Assert.Equal(new[] { "1025", "1050", "1075", "1125", "1150", "1175", "1275", "1300", "1325", "1375" }, Text(labels, 3));
        Assert.Empty(labels.Messages(GH_RuntimeMessageLevel.Warning));

        var major = Points(labels, 0);
        // Major 1200/1250 sits at internal 1200, 50 into the arc, because the equation only
        // changes displayed values.
        Point3d arc = QueryStationTests.OnArc(1200), lineEnd = new(323.102751355, 96.837646179, 0), arcEnd = new(242.006439405, 38.327918885, 0);
        Near(new Point3d(0, 0, 50), major[0]);
        // ParaCurve 1050-1110 from grade 0.025 to -0.03, 50 in.
        Near(new Point3d(100, 0, 51.25 + 0.025 * 50 - 0.055 / 120 * 2500), major[1]);
        // Internal 1200, on the unsymmetric curve 30 before its end: 49.6 + 0.5625 * (30 / 50)^2.
        Near(new Point3d(arc.X, arc.Y, 49.6 + 0.5625 * 0.36), major[2]);
        // Internal 1300, on the last grade -0.01 from PVI 1260/51.4.
        Near(new Point3d((arcEnd.X + lineEnd.X) / 2, (arcEnd.Y + lineEnd.Y) / 2, 51.0), major[3]);
        // The last label, 1400, is the end at internal 1350: 51.4 - 0.01 * 90 = 50.5.
        Near(new Point3d(lineEnd.X, lineEnd.Y, 50.5), major[4]);

        var minor = Points(labels, 2);
        // minor[1] is displayed 1050: 50 along the first line, at the vertical curve's start
        // elevation of 51.25.
        Near(new Point3d(50, 0, 51.25), minor[1]);
        // minor[7], displayed 1300, is internal 1250, the arc's end. Only the plan position is
        // compared here.
        Assert.True(new Point3d(minor[7].X, minor[7].Y, 0).DistanceTo(arcEnd) < 1e-3);
    }

    [Fact]
    public void EquationAheadBelowBackKeepsLabelsOfBothSidesWhereTheyLie()
    {
        Host.NewDocument();
        var query = new QueryAlignment().Set(0, Host.Data("station_equations.xml")).Solve();
        // Alignment 2 of the equation file, with no profile wired, major 100 and minor 50.
        var labels = new AlignmentStationLabels().Set(0, query.Out(0)[2]).Set(2, 100.0).Set(3, 50.0).Solve();

        // Back 200, ahead 150 at internal 200: displayed 150 to 200 occurs on both sides.
        Assert.Equal(new[] { "0", "100", "200/150", "250" }, Text(labels, 1));
        // The X values show internal stations, and the end at internal 300 is labelled 250.
        Assert.Equal(new[] { 0.0, 100, 200, 300 }, Points(labels, 0).Select(p => Math.Round(p.X, 6)));
        Assert.Equal(new[] { "50", "150", "200" }, Text(labels, 3));
        // Displayed 150 is read on the back side at X 150. Displayed 200 is read on the ahead side
        // at X 200 - 150 + 200 = 250.
        Assert.Equal(new[] { 50.0, 150, 250 }, Points(labels, 2).Select(p => Math.Round(p.X, 6)));
    }

    [Theory]
    [InlineData("{0:0.00}", "1000.00", "1350.00", "1025.00")]
    [InlineData("0+000.00", "1+000.00", "1+350.00", "1+025.00")]
    [InlineData("0.0", "1000.0", "1350.0", "1025.0")]
    [InlineData("{0:0}{1}", "1000", "1350", "1025")]
    public void EachFormatKindShapesLabelsButNotTheEquationLabel(string format, string first, string afterEquation, string firstMinor)
    {
        Host.NewDocument();
        var (_, labels) = Labels(format);

        var major = Text(labels, 1);
        // The equation label stays the raw '1200/1250' in every format case.
        Assert.Equal(new[] { first, "1200/1250", afterEquation }, new[] { major[0], major[2], major[3] });
        Assert.Equal(firstMinor, Text(labels, 3)[0]);
        // Only the format with the extra {1} placeholder fails. It falls back to the raw number
        // and raises a remark.
        bool invalid = format.Contains("{1}");
        Assert.Equal(invalid, labels.Messages(GH_RuntimeMessageLevel.Remark).Contains($"Invalid format string '{format}'. Outputting raw number instead."));
    }

    [Fact]
    public void MinusRemovesProfileAndFormatAndRoundTripKeepsThem()
    {
        Host.NewDocument();
        var (query, labels) = Labels("0.0");

        labels.PressMinus(1);
        // After the first removal, the format input has moved from index 4 to index 3.
        labels.PressMinus(3);
        Assert.Equal(new[] { "RRA", "Maj", "Min" }, labels.Params.Input.Select(p => p.NickName));
        labels.Solve();
        Assert.Equal("1000", Text(labels, 1)[0]);
        // Without a profile, the points stay on the plan at Z 0.
        Near(new Point3d(100, 0, 0), Points(labels, 0)[1]);

        var copy = labels.RoundTrip();
        Assert.Equal(new[] { "RRA", "Maj", "Min" }, copy.Params.Input.Select(p => p.NickName));
        // In the copy, the major and minor intervals sit at inputs 1 and 2.
        copy.Wire(0, query, 0).Set(1, 100.0).Set(2, 50.0).Solve();
        Assert.Equal(new[] { "1000", "1100", "1200/1250", "1350", "1400" }, Text(copy, 1));
        // Every other multiple of 50 is either a major or part of the equation label.
        Assert.Equal(new[] { "1050", "1150", "1300" }, Text(copy, 3));
        Assert.All(Points(copy, 0), p => Assert.Equal(0, p.Z));
    }

    [Theory]
    [InlineData(100, 30, "Minor interval (30) must divide evenly into Major interval (100).")]
    [InlineData(0, 25, "Major Interval must be a positive number.")]
    [InlineData(100, -5, "Minor Interval must be a positive number.")]
    [InlineData(0.3, 0.1, null)]
    public void IntervalsMustBePositiveAndMinorMustDivideMajor(double major, double minor, string warning)
    {
        Host.NewDocument();
        var (_, labels) = Labels();
        // The existing component gets new intervals and is solved again.
        labels.Set(2, major).Set(3, minor).Solve();

        var warnings = labels.Messages(GH_RuntimeMessageLevel.Warning);
        if (warning == null)
        {
            // 0.3 % 0.1 is nearly 0.1, which still counts as dividing evenly.
            Assert.Empty(warnings);
            Assert.Equal("1000.3", Text(labels, 1)[1]);
            return;
        }
        Assert.StartsWith(warning, Assert.Single(warnings));
        // A rejected interval pair leaves all four outputs empty, not only the labels.
        Assert.All(Enumerable.Range(0, 4), o => Assert.Empty(labels.Out(o)));
    }
}
