/*
 * Exercises the two-way conversion between displayed and internal stations on alignments read
 * straight from a LandXML file with XmlReader, without any component. Internal and Displayed
 * assert that a conversion succeeds and matches to nine decimals. The Fails helpers assert a
 * refusal and return its message, so the wording can be checked.
 */
using Roadrunner.LandXML.IO;
using Roadrunner.LandXML.Types;

namespace Roadrunner.Tests;

/// <summary>
/// Alignment "Eq" in Data/station_equations.xml: internal 1000..1300, equation at 1100 with
/// staBack 1100 / staAhead 1150, equation at 1200 with staAhead 1300 and no staBack (back derived
/// as 1150 + 100 = 1250). Displayed ranges: 1000-1100, 1150-1250, 1300-1400.
/// "Plain": 0..100, no equations.
/// </summary>
public class StationEquationTests
{
    private static LXmlAlignment Read(string name) =>
        new XmlReader(Host.Data("station_equations.xml"), null).AlignmentsChecker.Single(c => c.Alignment?.Name == name).Alignment;

    private static void Internal(LXmlAlignment a, double displayed, double expected)
    {
        Assert.True(a.ToInternalStation(displayed, out double actual, out string error), error);
        Assert.Equal(expected, actual, 9);
    }

    private static void Displayed(LXmlAlignment a, double internalStation, double expected)
    {
        Assert.True(a.ToDisplayedStation(internalStation, out double actual, out string error), error);
        Assert.Equal(expected, actual, 9);
    }

    private static string InternalFails(LXmlAlignment a, double displayed)
    {
        Assert.False(a.ToInternalStation(displayed, out _, out string error));
        return error;
    }

    private static string DisplayedFails(LXmlAlignment a, double internalStation)
    {
        Assert.False(a.ToDisplayedStation(internalStation, out _, out string error));
        return error;
    }

    [Fact]
    public void EquationWithStaBackMapsBothSidesAndRefusesTheGap()
    {
        var a = Read("Eq");
        Internal(a, 1050, 1050);
        Internal(a, 1100, 1100);
        // Displayed 1150 is the ahead station and lands on internal 1100, as does back 1100.
        // Displayed 1200 then follows 50 later, at internal 1150.
        Internal(a, 1150, 1100);
        Internal(a, 1200, 1150);
        Assert.Equal("Station 1120 falls within a station equation gap (1100 to 1150) and does not physically exist on the alignment.", InternalFails(a, 1120));

        Displayed(a, 1050, 1050);
        // Exactly on the equation the earlier range wins: the back station.
        Displayed(a, 1100, 1100);
        // Internal 1150 is 50 past the equation, so it shows as 1150 + 50 = 1200.
        Displayed(a, 1150, 1200);
    }

    [Fact]
    public void EquationWithoutStaBackDerivesBackFromPreviousAheadAndInternalRun()
    {
        var a = Read("Eq");
        Assert.Null(a.StaEquations[1].StaBack);
        // The derived back 1250 and the ahead 1300 both resolve to internal 1200.
        Internal(a, 1250, 1200);
        Internal(a, 1300, 1200);
        Internal(a, 1350, 1250);
        Internal(a, 1400, 1300);
        Assert.Contains("gap (1250 to 1300)", InternalFails(a, 1260));

        Displayed(a, 1200, 1250);
        // Past internal 1200 the offset is 100, so 1250 shows as 1350.
        Displayed(a, 1250, 1350);
        Displayed(a, 1300, 1400);
    }

    [Fact]
    public void StationsOutsideTheAlignmentAreRefusedWithAndWithoutEquations()
    {
        var a = Read("Eq");
        // When equations exist the message gives no range, whereas the plain alignment's message
        // adds [0, 100].
        Assert.Equal("Station 999 is outside the alignment range.", InternalFails(a, 999));
        InternalFails(a, 1400.5);
        Assert.Equal("Internal station 999.5 is outside the alignment range.", DisplayedFails(a, 999.5));
        DisplayedFails(a, 1300.5);
        // The reverse conversion allows 1e-6 past the end.
        Displayed(a, 1300 + 1e-7, 1400 + 1e-7);

        var plain = Read("Plain");
        // Without equations StaEquations is null and the mapping is one-to-one.
        Assert.Null(plain.StaEquations);
        Internal(plain, 40, 40);
        Displayed(plain, 40, 40);
        Assert.Equal("Station 100.5 is outside the alignment range [0, 100].", InternalFails(plain, 100.5));
        Assert.Equal("Internal station -1 is outside the alignment range [0, 100].", DisplayedFails(plain, -1));
    }
}
