/*
 * Tests the alignment and profile parameters and Goo types on sample.xml. The cases cover baking
 * into the Rhino document, viewport preview and casting to curves. They also cover duplication
 * that keeps segments, station equations and profiles.
 */
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Roadrunner.Components.Alignment;
using Roadrunner.LandXML.Types;
using Roadrunner.Parameters;

namespace Roadrunner.Tests;

public class ParameterTests
{
    /// <summary>
    /// Plan end of CL1, which is also the end of its fourth segment.
    /// </summary>
    private static readonly Point3d PlanEnd = new(323.102751355, 96.837646179, 0);

    private static QueryAlignment Query() => new QueryAlignment().Set(0, Host.Data("sample.xml")).Solve();

    private static void Near(Point3d expected, Point3d actual, double tolerance = 1e-6) =>
        Assert.True(expected.DistanceTo(actual) <= tolerance, $"expected {expected}, got {actual}");

    [Fact]
    public void BakeNamesObjectsAfterItemsAndLeavesCallerAttributes()
    {
        Host.NewDocument();
        var query = Query();
        RhinoDoc doc = RhinoDoc.ActiveDoc;
        var attributes = new ObjectAttributes { Name = "keep" };
        var ids = new List<Guid>();
        ((RoadrunnerLXmlAlignment)query.Params.Output[0]).BakeGeometry(doc, attributes, ids);
        ((RoadrunnerLXmlProfile)query.Params.Output[2]).BakeGeometry(doc, ids);

        Assert.Equal(new[] { "CL1", "FG", "EG" }, ids.Select(id => doc.Objects.FindId(id).Attributes.Name));
        Near(PlanEnd, ((Curve)doc.Objects.FindId(ids[0]).Geometry).PointAtEnd);
        // Naming the baked objects leaves the attributes passed in unchanged.
        Assert.Equal("keep", attributes.Name);
    }

    [Fact]
    public void PreviewCoversPlanCurveAndDrawsItOnlyWhenInView()
    {
        var param = (RoadrunnerLXmlAlignment)Query().Params.Output[0];

        // The clipping box spans the plan curve from the origin to its end.
        BoundingBox box = param.ClippingBox;
        Near(Point3d.Origin, box.Min);
        Near(PlanEnd, box.Max);
        // A view box enclosing the curve receives exactly one curve, in the preview colour and
        // thickness.
        var seen = new DisplayPipeline(box);
        param.DrawViewportWires(new GH_PreviewArgs(seen, Color.Red, 2));
        var drawn = Assert.Single(seen.DrawnCurves);
        Assert.Equal((Color.Red, 2), (drawn.Color, drawn.Thickness));
        Near(PlanEnd, drawn.Curve.PointAtEnd);

        // A box clear of the curve receives no drawn curve.
        var missed = new DisplayPipeline(new BoundingBox(new Point3d(400, 400, 0), new Point3d(500, 500, 0)));
        param.DrawViewportWires(new GH_PreviewArgs(missed, Color.Red, 2));
        Assert.Empty(missed.DrawnCurves);
    }

    [Fact]
    public void AlignmentAndProfileCastToTheirCurves()
    {
        var query = Query();
        GH_Curve plan = null, profile = null;

        // Both Goo types cast to GH_Curve, giving the plan curve and the XZ profile curve.
        Assert.True(((GooLXmlAlignment)query.Out(0)[0]).CastTo(ref plan));
        Assert.True(((GooLXmlProfile)query.Out(2)[0]).CastTo(ref profile));
        Near(PlanEnd, plan.Value.PointAtEnd);
        Near(new Point3d(1350, 0, 50.5), profile.Value.PointAtEnd);
    }

    [Fact]
    public void AlignmentDuplicateKeepsSegmentsStationEquationsAndProfiles()
    {
        var original = (GooLXmlAlignment)Query().Out(0)[0];
        LXmlAlignment copy = ((GooLXmlAlignment)original.Duplicate()).Value;

        Assert.Equal("CL1", copy.Name);
        Near(PlanEnd, copy.Curve2d.PointAtEnd);
        // Segment types in order: line, spiral, arc, line.
        Assert.Equal(new[] { typeof(LineSegment), typeof(SpiralSegment), typeof(ArcSegment), typeof(LineSegment) }, copy.Segments.Select(s => s.GetType()));
        // Start stations are internal: the last line starts at 1250, though it displays as 1300.
        Assert.Equal(new[] { 1000.0, 1100, 1150, 1250 }, copy.Segments.Select(s => s.StartStation));
        Assert.Equal(new[] { 100.0, 50, 100, 100 }, copy.Segments.Select(s => s.Length), new ToleranceComparer(1e-9));
        Point3d[] ends = { new(100, 0, 0), new(149.921931494, 2.081009340, 0), new(242.006439405, 38.327918885, 0), PlanEnd };
        for (int i = 0; i < 4; i++)
        {
            AlignmentSegment s = copy.Segments[i];
            // EvaluateAt takes distance along the segment, so evaluating at its length reaches the
            // segment end within 1e-4.
            Near(ends[i], s.EvaluateAt(s.Length), 1e-4);
            // Midpoints must match the source segments exactly.
            Assert.Equal(original.Value.Segments[i].EvaluateAt(s.Length / 2), s.EvaluateAt(s.Length / 2));
        }

        StaEquation eq = Assert.Single(copy.StaEquations);
        Assert.Equal((1250.0, 1200.0, (double?)1200.0, true), (eq.StaAhead, eq.StaInternal, eq.StaBack, eq.IsIncreasing));
        Assert.Equal(new[] { "FG", "EG" }, copy.ProfilesChecker.Select(p => p.Profile.Name));
        Assert.All(copy.ProfilesChecker, p => Assert.Equal(new Interval(1000, 1350), p.Profile.StartEndStation));
    }

    [Fact]
    public void ProfileDuplicateKeepsNameStationsAndCurve()
    {
        // The second query profile, EG, is duplicated.
        var copy = ((GooLXmlProfile)((GooLXmlProfile)Query().Out(2)[1]).Duplicate()).Value;

        Assert.Equal("EG", copy.Name);
        Assert.Equal(new Interval(1000, 1350), copy.StartEndStation);
        Near(new Point3d(1000, 0, 49.2), copy.Curve2d.PointAtStart);
        Near(new Point3d(1350, 0, 50.2), copy.Curve2d.PointAtEnd);
    }

    /// <summary>
    /// Hashing every value to 0 keeps values that are equal within tolerance from landing in
    /// different hash buckets, so only Equals decides.
    /// </summary>
    private sealed class ToleranceComparer(double tolerance) : IEqualityComparer<double>
    {
        public bool Equals(double x, double y) => Math.Abs(x - y) <= tolerance;
        public int GetHashCode(double obj) => 0;
    }
}
