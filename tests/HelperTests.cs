/*
 * Tests small helpers: the text-based Goo comparer, radius parsing, millimetre conversion into
 * document units, and interval end tolerance. Also covered are coordinate decimals taken from the
 * document tolerance, mirroring of the three spiral generators, and culture-independent report
 * formatting.
 */
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Roadrunner.Components.Util;
using Roadrunner.Helpers;
using Roadrunner.Helpers.SpiralClothoidOS;

namespace Roadrunner.Tests;

public class HelperTests
{
    [Fact]
    public void GooComparerMatchesToStringIgnoringCaseAndHandlesNulls()
    {
        // Equality is by ToString without case, so a number equals a string with the same text,
        // and null equals only null.
        var comparer = new GooEqualityComparer();

        Assert.True(comparer.Equals(new GH_String("Abc"), new GH_String("aBC")));
        Assert.Equal(comparer.GetHashCode(new GH_String("Abc")), comparer.GetHashCode(new GH_String("ABC")));
        Assert.True(comparer.Equals(new GH_Number(2.5), new GH_String("2.5")));
        Assert.False(comparer.Equals(new GH_String("Abc"), new GH_String("Abd")));
        Assert.True(comparer.Equals(null, null));
        Assert.False(comparer.Equals(new GH_String("Abc"), null));
        Assert.False(comparer.Equals(null, new GH_String("Abc")));
    }

    /// <summary>
    /// INF in any case maps to 0.0; plain numbers, negatives included, parse as their values.
    /// </summary>
    [Theory]
    [InlineData("INF", 0.0)]
    [InlineData("inf", 0.0)]
    [InlineData("Inf", 0.0)]
    [InlineData("200", 200.0)]
    [InlineData("-150.5", -150.5)]
    public void ParseRadiusReadsInfAsZeroAndNumbers(string text, double expected) =>
        Assert.Equal(expected, RRMath.ParseRadius(text));

    [Theory]
    [InlineData(null)]
    [InlineData(" ")]
    [InlineData("infinite")]
    [InlineData("R200")]
    public void ParseRadiusRejectsOtherText(string text) =>
        Assert.Throws<ArgumentException>(() => RRMath.ParseRadius(text));

    /// <summary>
    /// 5 mm in each unit: 0.005 m, 5 mm, and 5 / 304.8 ft, since a foot is 304.8 mm.
    /// </summary>
    [Theory]
    [InlineData(UnitSystem.Meters, 0.005)]
    [InlineData(UnitSystem.Millimeters, 5.0)]
    [InlineData(UnitSystem.Feet, 5 / 304.8)]
    public void DocMillimeterConvertsToDocumentUnits(UnitSystem units, double expected)
    {
        Host.NewDocument().ModelUnitSystem = units;
        Assert.Equal(expected, RRMath.DocMillimeter(5), 12);
    }

    /// <summary>
    /// Each end must lie within 0.001 of the matching end of [0, 10]: being 0.002 off at either end
    /// fails, while the reversed (10, 0) still passes.
    /// </summary>
    [Theory]
    [InlineData(0.0005, 9.9995, true)]
    [InlineData(10, 0, true)]
    [InlineData(0.002, 10, false)]
    [InlineData(0, 9.998, false)]
    [InlineData(2, 8, false)]
    public void IncludesIntervalEndsToleranceComparesBothEnds(double t0, double t1, bool expected) =>
        Assert.Equal(expected, RRMath.IncludesIntervalEndsTolerance(new Interval(0, 10), new Interval(t0, t1), 0.001));

    /// <summary>
    /// A tolerance of 0.005 still needs three decimals; a tolerance of 10 gives 0, not a negative
    /// count.
    /// </summary>
    [Theory]
    [InlineData(0.001, 3)]
    [InlineData(0.01, 2)]
    [InlineData(0.005, 3)]
    [InlineData(10.0, 0)]
    public void CoordinateDecimalsFollowDocumentTolerance(double tolerance, int expected)
    {
        Host.NewDocument().ModelAbsoluteTolerance = tolerance;
        Assert.Equal(expected, SegmentReportFormat.CoordinateDecimals());
    }

    [Fact]
    public void MirroredSpiralsReflectInPlanWhateverTheDirectionPointElevation()
    {
        Point3d start = new(0, 0, 5), east = new(10, 0, 5), eastAndUp = new(10, 0, 25);
        var generators = new Func<Point3d, bool, List<Point3d>>[]
        {
            (direction, mirror) => new ClothoidGenerator().GeneratePoints(start, direction, 50, 0, 200, 5, mirror),
            (direction, mirror) => new BlossGenerator().GeneratePoints(start, direction, 50, 0, 200, 5, mirror),
            (direction, mirror) => new BiquadraticGenerator().GeneratePoints(start, direction, 50, 0, 200, 5, mirror),
        };
        foreach (var generate in generators)
        {
            // Expected points are the unmirrored run with Y negated; the mirrored run uses a
            // direction point 20 higher, so that elevation must not change the result.
            var expected = generate(east, false).Select(p => new Point3d(p.X, -p.Y, p.Z)).ToList();
            var actual = generate(eastAndUp, true);
            Assert.All(expected.Zip(actual, (e, a) => e.DistanceTo(a)), d => Assert.True(d < 1e-9, $"{d}"));
        }
    }

    /// <summary>
    /// de-DE writes decimals with a comma, yet the output keeps a dot; the point shows X and Y
    /// only, rounded to 3 decimals.
    /// </summary>
    [Fact]
    public void ReportFormatsAreInvariantWhateverTheCulture() => Host.UnderCommaDecimalCulture(() =>
    {
        Assert.Equal("INF", SegmentReportFormat.FormatRadius(double.PositiveInfinity));
        Assert.Equal("200.5", SegmentReportFormat.FormatRadius(200.5));
        Assert.Equal("1.235,-7.500", SegmentReportFormat.FormatPoint(new Point3d(1.23456, -7.5, 9), 3));
    });
}
