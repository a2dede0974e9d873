/*
 * Exercises the Alignment3d and Alignment3dProfileOffset components on alignment CL1 and its FG
 * profile, read from sample.xml through QueryAlignment. Each test wires the query's alignment
 * output 0 and profile output 2 into the component under test and solves it. Elevations are then
 * checked by intersecting the results with vertical lines at known plan points. Offset profiles
 * produced by one component are fed back into Alignment3d to close the loop.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Roadrunner.Components.Alignment;
using Roadrunner.LandXML.Types;
using Roadrunner.Parameters;

namespace Roadrunner.Tests;

public class Alignment3dTests
{
    // FG runs at grade 0.025 from (1000, 50) until the parabola starts at 1050; station s of the
    // first line lies at plan (s - 1000, 0).
    private const double Grade = 0.025;
    /// <summary>
    /// Plan end of CL1 in sample.xml; the 3D curves must end above this point at elevation 50.5.
    /// </summary>
    private static readonly Point3d PlanEnd = new(323.102751355, 96.837646179, 0);

    /// <summary>
    /// Reads a LandXML file from the test Data folder; output 0 holds its alignments and output 2
    /// their profiles.
    /// </summary>
    private static QueryAlignment Query(string file = "sample.xml") => new QueryAlignment().Set(0, Host.Data(file)).Solve();
    private static LXmlAlignment AlignmentOf(GH_Component c) => ((GooLXmlAlignment)c.Out(0)[0]).Value;
    private static List<LXmlProfile> ProfilesOf(GH_Component c, int output) => c.Out(output).Select(o => ((GooLXmlProfile)o).Value).ToList();
    private static Curve CurveAt(GH_Component c, int output) => ((GH_Curve)Assert.Single(c.Out(output))).Value;

    /// <summary>Elevation where the curve crosses the vertical line through (x, y).</summary>
    private static double ZAt(Curve curve, double x, double y)
    {
        // CurveLine treats the line as infinite, so a unit-length segment starting at z = 0 still
        // finds the crossing near elevation 50; Assert.Single then demands exactly one crossing.
        var hits = Intersection.CurveLine(curve, new Line(new Point3d(x, y, 0), Vector3d.ZAxis, 1), 1e-5, 1e-5);
        return Assert.Single(hits).PointA.Z;
    }

    private static void AssertFollowsFg(Curve curve)
    {
        Assert.True(new Point3d(0, 0, 50).DistanceTo(curve.PointAtStart) < 1e-6);
        Assert.True(new Point3d(PlanEnd.X, PlanEnd.Y, 50.5).DistanceTo(curve.PointAtEnd) < 1e-6);
        // Six checks at stations 1000 to 1050 in steps of 10; for example s = 1030 sits at plan x
        // = 30 with z = 50 + 0.025 * 30 = 50.75.
        for (double s = 1000; s <= 1050; s += 10)
            Assert.Equal(50 + Grade * (s - 1000), ZAt(curve, s - 1000, 0), 6);
    }

    [Fact]
    public void Alignment3dCurvesFollowFgElevationsAtPlanPoints()
    {
        Host.NewDocument();
        var query = Query();
        // Input 0 takes the alignment, input 1 the FG profile and input 2 a spacing of 10.
        var a3d = new Alignment3d().Wire(0, query, 0).Wire(1, query, 2).Set(2, 10.0).Solve();

        Curve polyline = CurveAt(a3d, 0);
        AssertFollowsFg(polyline);
        AssertFollowsFg(CurveAt(a3d, 1));
        Assert.True(polyline.TryGetPolyline(out Polyline points));
        // The first line is divided at the spacing: a vertex every 10 m.
        Assert.Equal(new[] { 0.0, 10, 20, 30, 40, 50 }, points.Where(p => p.X <= 50).Select(p => Math.Round(p.X, 9)));
        // Between the vertices at 20 and 30 the polyline runs straight along the constant grade,
        // so x = 25 gives 50 + 0.025 * 25 = 50.625.
        Assert.Equal(50 + Grade * 25, ZAt(polyline, 25, 0), 6);
        Assert.Empty(a3d.Messages(GH_RuntimeMessageLevel.Warning));
        Assert.Empty(a3d.Messages(GH_RuntimeMessageLevel.Error));
    }

    [Fact]
    public void Alignment3dWarnsForNonPositiveSpacingAndForeignProfile()
    {
        Host.NewDocument();
        var query = Query();
        var other = Query("a3d_other.xml");
        foreach (double spacing in new[] { 0.0, -5 })
        {
            var a3d = new Alignment3d().Wire(0, query, 0).Wire(1, query, 2).Set(2, spacing).Solve();
            Assert.Equal("Evaluation distance must be a positive number.", Assert.Single(a3d.Messages(GH_RuntimeMessageLevel.Warning)));
            Assert.Empty(a3d.Out(0));
        }

        // CL2's profile is also called FG, but its stationing 0..10 differs from CL1's.
        var foreign = new Alignment3d().Wire(0, query, 0).Wire(1, other, 2).Set(2, 10.0).Solve();
        Assert.StartsWith("Profile 'FG' does not belong to alignment 'CL1'.", Assert.Single(foreign.Messages(GH_RuntimeMessageLevel.Warning)));
        Assert.Empty(foreign.Out(0));
        Assert.Empty(foreign.Out(1));
    }

    [Fact]
    public void Alignment3dSamplesPlanCurveWhenAlignmentHasNoSegments()
    {
        Host.NewDocument();
        var query = Query();
        // Data saved without analytic segments (no SegmentCount) reads back with Segments null.
        var chunk = new GH_LooseChunk("alignment");
        ((GooLXmlAlignment)query.Out(0)[0]).Write(chunk);
        // With the count forced to 0, Read leaves Segments null, as the next assertion confirms.
        chunk.SetInt32("SegmentCount", 0);
        var goo = new GooLXmlAlignment();
        Assert.True(goo.Read(chunk));
        Assert.Null(goo.Value.Segments);

        // The altered goo is set directly instead of wired, so Alignment3d gets an alignment
        // without segments yet must still produce the same FG elevations.
        var a3d = new Alignment3d().Set(0, goo).Wire(1, query, 2).Set(2, 10.0).Solve();

        AssertFollowsFg(CurveAt(a3d, 0));
        AssertFollowsFg(CurveAt(a3d, 1));
        Assert.Empty(a3d.Messages(GH_RuntimeMessageLevel.Error));
    }

    [Fact]
    public void ProfileOffsetRaisesFgByNormalOffsetAndFeedsAlignment3d()
    {
        Host.NewDocument();
        var query = Query();
        var offset = new Alignment3dProfileOffset().Wire(0, query, 0).Wire(1, query, 2).Set(2, 0.5).Solve();

        LXmlAlignment bundled = AlignmentOf(offset);
        LXmlProfile profile = Assert.Single(ProfilesOf(offset, 1));
        // Output names append '_ProfileOffsets' to the alignment name and '_Offset+' plus the
        // value to the profile name.
        Assert.Equal("CL1_ProfileOffsets", bundled.Name);
        Assert.Equal("FG_Offset+0.5", profile.Name);
        // The bundled alignment holds the very profile object placed on output 1.
        Assert.Same(profile, Assert.Single(bundled.ProfilesChecker).Profile);
        Assert.Equal(new Interval(1000, 1350), profile.StartEndStation);
        // A normal offset d of a line at grade g lies d * sqrt(1 + g^2) higher at the same station.
        double raised = 50 + Grade * 20 + 0.5 * Math.Sqrt(1 + Grade * Grade);
        // Profile curves lie in the XZ plane, so x = 1020 is station 1020: 50.5 + 0.5 *
        // sqrt(1.000625) is about 51.000156.
        Assert.Equal(raised, ZAt(profile.Curve2d, 1020, 0), 5);

        var a3d = new Alignment3d().Wire(0, offset, 0).Wire(1, offset, 1).Set(2, 10.0).Solve();
        Assert.Equal(raised, ZAt(CurveAt(a3d, 0), 20, 0), 5);
        Assert.Empty(a3d.Messages(GH_RuntimeMessageLevel.Warning));
    }

    [Fact]
    public void ProfileOffsetBundlesOneProfilePerValueInOrder()
    {
        Host.NewDocument();
        var query = Query();
        LXmlProfile fg = ProfilesOf(query, 2)[0];
        var offset = new Alignment3dProfileOffset().Wire(0, query, 0).Wire(1, query, 2).Set(2, 2.5, 0.0, -1.0).Solve();

        List<LXmlProfile> profiles = ProfilesOf(offset, 1);
        // Names follow input order; the zero keeps the plain name and a negative value prints with
        // its own minus sign.
        Assert.Equal(new[] { "FG_Offset+2.5", "FG", "FG_Offset-1" }, profiles.Select(p => p.Name));
        Assert.Equal(profiles, AlignmentOf(offset).ProfilesChecker.Select(c => c.Profile));
        // A zero among other values reuses the input profile itself.
        Assert.Same(fg, profiles[1]);
        // An offset of -1 lowers the grade line to 50.5 - sqrt(1.000625), about 49.499688; an
        // offset of 2.5 raises it to about 53.000781.
        Assert.Equal(50.5 - Math.Sqrt(1 + Grade * Grade), ZAt(profiles[2].Curve2d, 1020, 0), 5);
        Assert.Equal(50.5 + 2.5 * Math.Sqrt(1 + Grade * Grade), ZAt(profiles[0].Curve2d, 1020, 0), 5);
        // The input alignment keeps its own profiles.
        Assert.Equal(new[] { "FG", "EG" }, AlignmentOf(query).ProfilesChecker.Select(c => c.Profile.Name));
    }

    [Fact]
    public void ProfileOffsetPassesInputThroughForSingleZero()
    {
        Host.NewDocument();
        var query = Query();
        var offset = new Alignment3dProfileOffset().Wire(0, query, 0).Wire(1, query, 2).Set(2, 0.0).Solve();

        // A single zero returns the input alignment instance itself, not a bundled copy.
        Assert.Same(AlignmentOf(query), AlignmentOf(offset));
        Assert.Same(ProfilesOf(query, 2)[0], Assert.Single(ProfilesOf(offset, 1)));
    }

    [Fact]
    public void ProfileOffsetWarnsForNoValuesAndForeignProfile()
    {
        Host.NewDocument();
        var query = Query();
        // Casting null to object passes a one-item array holding null, instead of a null params
        // array.
        var none = new Alignment3dProfileOffset().Wire(0, query, 0).Wire(1, query, 2).Set(2, (object)null).Solve();
        Assert.Equal("Provide at least one offset value.", Assert.Single(none.Messages(GH_RuntimeMessageLevel.Warning)));
        Assert.Empty(none.Out(1));

        var foreign = new Alignment3dProfileOffset().Wire(0, query, 0).Wire(1, Query("a3d_other.xml"), 2).Set(2, 0.5).Solve();
        Assert.StartsWith("Profile 'FG' does not belong to alignment 'CL1'.", Assert.Single(foreign.Messages(GH_RuntimeMessageLevel.Warning)));
        Assert.Empty(foreign.Out(0));
        Assert.Empty(foreign.Out(1));
    }
}
