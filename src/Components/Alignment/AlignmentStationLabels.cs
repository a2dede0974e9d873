/*
 * Places major and minor station marks along an alignment's plan curve, optionally lifting them to
 * profile elevations, and returns the points and labels as lists. BuildStations splits the
 * alignment into segments of displayed stationing at its station equations and walks each segment
 * at the two intervals. It pairs every displayed station with the internal station that locates it
 * on the plan. SolveInstance validates the inputs, maps each internal station to a point through
 * TryGetPoint and formats labels with FormatStation. The _showProfile and _showFormat flags are
 * shared by the parameter callbacks, SolveInstance and serialization, and they decide which input
 * index holds which value.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Roadrunner.LandXML.Types;
using Roadrunner.Parameters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Roadrunner.Components.Alignment;

public class AlignmentStationLabels : GH_Component, IGH_VariableParameterComponent
{
    private const int OUTPUT_MAJOR_PTS = 0;
    private const int OUTPUT_MAJOR_TEXT = 1;
    private const int OUTPUT_MINOR_PTS = 2;
    private const int OUTPUT_MINOR_TEXT = 3;

    public AlignmentStationLabels()
      : base(
          "Alignment Station Labels",
          "AlnLabels",
          "Generates major and minor station label points along an alignment, accounting for station equations. " +
          "Use the +/- buttons to add/remove the optional Profile (RRP) and Format (F) inputs.",
          "Roadrunner",
          "Alignment")
    {
    }

    // Whether the optional Profile and Format inputs are currently present
    private bool _showProfile = true;
    private bool _showFormat = true;

    /// <summary>
    /// The profile can come back only at index 1. The format can come back only at the end, and
    /// only while the profile is present.
    /// </summary>
    public bool CanInsertParameter(GH_ParameterSide side, int index)
    {
        if (side != GH_ParameterSide.Input) return false;
        // Optional profile input: can only insert back when profile input is missing
        if (index == 1 && !_showProfile) return true;
        // Can only insert format when it is the end of the input list
        if (index == Params.Input.Count && _showProfile && !_showFormat) return true;
        return false;
    }

    /// <summary>
    /// With all five inputs shown, index 1 removes the profile and index 4 removes the format; the
    /// alignment and interval inputs never qualify.
    /// </summary>
    public bool CanRemoveParameter(GH_ParameterSide side, int index)
    {
        if (side != GH_ParameterSide.Input)
            return false;

        // Can only remove profile input if it exists
        if (index == 1 && _showProfile)
            return true;
        // Can only remove format input if it is at the end
        if (index == Params.Input.Count - 1 && _showFormat)
            return true;
        return false;
    }

    /// <summary>
    /// This runs only after CanInsertParameter has approved the index, so any index other than a
    /// missing profile's slot is treated as the format slot. The flag is set here so later index
    /// checks see the new input.
    /// </summary>
    public IGH_Param CreateParameter(GH_ParameterSide side, int index)
    {
        // Insert profile back at index 1 -> add optional RRP profile parameter
        if (index == 1 && !_showProfile)
        {
            _showProfile = true;
            return new RoadrunnerLXmlProfile
            {
                Name = "Roadrunner Profile",
                NickName = "RRP",
                Description = "Optional. When connected, output points are 3D (XY from plan + Z from profile elevation). Station values are always measured along the horizontal plan.",
                Access = GH_ParamAccess.item,
                Optional = true
            };
        }

        // Else inserting format back -> add format parameter
        _showFormat = true;
        return new Param_String
        {
            Name = "Format",
            NickName = "F",
            Description =
                "Optional. Format string for station labels. Uses GH's Format component syntax.\n" +
                "e.g. {0:CH 000+000.000}  →  CH 199+000.000\n" +
                "     {0:0.00000}    →  199000.00000",
            Access = GH_ParamAccess.item,
            Optional = true
        };
    }

    /// <summary>
    /// Clearing _showProfile shifts the interval indices SolveInstance reads down by one.
    /// </summary>
    public bool DestroyParameter(GH_ParameterSide side, int index)
    {
        if (side != GH_ParameterSide.Input) return false;
        if (index == 1 && _showProfile) { _showProfile = false; return true; }
        if (index == Params.Input.Count - 1 && _showFormat) { _showFormat = false; return true; }
        return false;
    }

    public void VariableParameterMaintenance() { }

    /// <summary>
    /// This registration matches the default state, in which both flags are true; inputs 1 and 4
    /// are the optional ones.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddParameter(new RoadrunnerLXmlAlignment(), "Roadrunner Alignment", "RRA", "The alignment to label.", GH_ParamAccess.item);
        pManager.AddParameter(new RoadrunnerLXmlProfile(), "Roadrunner Profile", "RRP", "Optional. When connected, output points are 3D (XY from plan + Z from profile elevation). Station values are always measured along the horizontal plan.", GH_ParamAccess.item);
        pManager[1].Optional = true;
        pManager.AddNumberParameter("Major Interval", "Maj", "Distance between major station labels. Must be a single positive value. Minor interval must divide evenly into this value.", GH_ParamAccess.item);
        pManager.AddNumberParameter("Minor Interval", "Min", "Distance between minor station labels. Must be a single positive value that divides evenly into the major interval.", GH_ParamAccess.item);

        pManager.AddTextParameter("Format", "F",
            "Optional. Format string for station labels.\n" +
            "e.g. {0:0+000.000}  →  100+000.000\n" +
            "     {0:0.00000}    →  100000.00000\n" +
            "     CH {0:0.0}    →  CH 100000.0\n",
            GH_ParamAccess.item);
        pManager[4].Optional = true;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddPointParameter("Major Points", "MajP", "Points at major station positions. 3D if profile connected, 2D plan otherwise.", GH_ParamAccess.list);
        pManager.AddTextParameter("Major Text", "MajT", "Station label strings at major positions. Station equation points show 'staBack/staAhead' format.", GH_ParamAccess.list);
        pManager.AddPointParameter("Minor Points", "MinP", "Points at minor station positions. 3D if profile connected, 2D plan otherwise.", GH_ParamAccess.list);
        pManager.AddTextParameter("Minor Text", "MinT", "Station label strings at minor positions.", GH_ParamAccess.list);
    }

    /// <summary>
    /// Three styles are tried in order: a composite string containing {0 goes through
    /// string.Format, a pattern with '+' goes through FormatChainage, and anything else is treated
    /// as a numeric format string. For example, '{0:0.00}' applied to 199000 gives '199000.00'.
    /// </summary>
    private string FormatStation(double displayedStation, string customFormat)
    {
        if (!string.IsNullOrWhiteSpace(customFormat))
        {
            try
            {
                if (customFormat.Contains("{0"))
                {
                    return string.Format(customFormat, displayedStation);
                }

                if (customFormat.Contains("+"))
                {
                    return FormatChainage(displayedStation, customFormat);
                }

                return displayedStation.ToString(customFormat);
            }
            catch
            {
                // A malformed format adds a remark and falls through to the plain number, so a bad
                // string still yields labels.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"Invalid format string '{customFormat}'. Outputting raw number instead.");
            }
        }

        // When no custom format is given, including the null passed for equation labels, the
        // number is printed with the current culture's default formatting.
        return displayedStation.ToString();
    }

    /// <summary>
    /// Splits the station at a power of ten set by the pattern after '+', ignores any text before
    /// '+', and prints the high part as a plain integer. For example, '0+000.000' applied to 1234.5
    /// gives power 1000, left part 1 and right part 234.5, which produces '1+234.500'.
    /// </summary>
    private static string FormatChainage(double station, string format)
    {
        if (!format.Contains("+")) return station.ToString(format);

        var fmtRight = format.Split('+')[1];

        // Only the characters before the decimal point of the part after '+' count as digits,
        // so the decimals never move the split: +000.00 counts three.
        int digitsBeforePeriod = fmtRight.Split('.')[0].Length;

        var power = Math.Pow(10, digitsBeforePeriod);

        // Split the station into the part before and after the '+'
        long plus_left_part = (long)(station / power);

        double plus_right_part = Math.Abs(station - plus_left_part * power);

        return $"{(plus_left_part == 0 ? "0" : plus_left_part.ToString())}+{plus_right_part.ToString(fmtRight)}";
    }

    // Build the station list for the alignment segment by segment
    private List<(double station, bool isMajor, string stationEquationFormatStr, double internalStation)> BuildStations(
        LXmlAlignment alignment, double major, double minor)
    {
        // Each tuple holds the displayed station, the major flag, a prepared label for equation
        // points (null otherwise) and the internal station. The internal station lies in the
        // StartEndStation domain, which is where SolveInstance evaluates the plan curve.
        var stations = new List<(double station, bool isMajor, string stationEquationFormatStr, double internalStation)>();
        double domainStart = alignment.StartEndStation.Min;
        double tol = 1e-6;

        // Build (chStart, chEnd, atEquation, format) segments
        var chSegments = new List<(double chStart, double chEnd, bool atEquation, string fmt)>();

        if (!alignment.HasStaEquations)
        {
            // No equations - single segment
            chSegments.Add((domainStart, domainStart + alignment.Length, false, null));
        }
        else
        {
            // Worked example: the domain starts at 1000, Length is 500, and one equation sits at
            // StaInternal 1200 with no StaBack and StaAhead 5000. internalStaBack is 200, so the
            // first segment runs from 1000 to 1200. The cursor then jumps to 5000 with 200 of
            // length used, so the final segment runs from 5000 to 5300.
            double chCursor = domainStart;
            double chInternalCursor = 0.0; // internal offset from domainStart
            bool isFirst = true;
            foreach (var eq in alignment.StaEquations)
            {
                double internalStaBack = eq.StaInternal - domainStart;
                // Without an explicit StaBack, the back station continues the current displayed
                // run by the internal distance covered since the previous equation.
                double displayedStaBack = eq.StaBack.HasValue
                    ? eq.StaBack.Value
                    : chCursor + (internalStaBack - chInternalCursor);
                // Segment before this equation
                chSegments.Add((chCursor, displayedStaBack, !isFirst, null));

                // Jump CH forward to equation endpoints
                chCursor = eq.StaAhead;
                chInternalCursor = internalStaBack;
                isFirst = false;
            }

            // Final segment after the last equation
            chSegments.Add((chCursor, chCursor + (alignment.Length - chInternalCursor), true, null));
        }

        for (int s = 0; s < chSegments.Count; s++)
        {
            var (segStart, segEnd, atEquation, segFmt) = chSegments[s];
            // Only the last segment emits its end station. Each earlier end is the same plan point
            // as the next segment's start, which is emitted there with the equation label.
            bool isLastSegment = s == chSegments.Count - 1;

            // Format string for equation point label
            string eqFmt = null;

            // Segment s > 0 begins at equation s - 1, which supplies the start label: 'back/ahead'
            // such as '1200/5000' when StaBack is given, otherwise the ahead station alone.
            if (s > 0 && alignment.HasStaEquations)
            {
                var eq = alignment.StaEquations[s - 1];
                double prevDisplayedEnd = eq.StaBack.HasValue ?
                    eq.StaBack.Value : chSegments[s - 1].chEnd;

                if (eq.StaBack.HasValue)
                {
                    eqFmt = $"{FormatStation(prevDisplayedEnd, null)}/{FormatStation(eq.StaAhead, null)}";
                }
                else
                {
                    eqFmt = $"{FormatStation(eq.StaAhead, null)}";
                }
            }

            // A displayed station can recur after an equation whose ahead station is below its
            // back station, so each entry also keeps its internal station, from this segment's start.
            double toInternal = (s > 0 ? alignment.StaEquations[s - 1].StaInternal : domainStart) - segStart;
            // Adding toInternal converts a displayed station in this segment to its plan position.
            // In the example above, the second segment has 1200 - 5000 = -3800, so displayed
            // station 5100 sits at internal 1300.
            stations.Add((segStart, true, eqFmt, segStart + toInternal));

            // Majors are counted from the segment start, not from round values, and the minors
            // since the previous major are added before each major. For a segment from 1000 to
            // 1200 with major 100 and minor 25, this adds 1025, 1050, 1075 and then 1100, and
            // stops because 1200 is not below the end.
            for (double ch = segStart + major; ch < segEnd - tol; ch += major)
            {
                for (double minorCh = ch - major + minor; minorCh < ch - tol; minorCh += minor)
                    stations.Add((minorCh, false, null, minorCh + toInternal));

                stations.Add((ch, true, null, ch + toInternal));
            }

            // lastMajor is the last major strictly inside the segment. For 1000–1200 the floor
            // gives 1200, which lies on the end, so it drops to 1100 and the trailing minors
            // become 1125, 1150 and 1175. For 5000–5250 it stays at 5200, which adds 5225.
            double lastMajor = segStart + Math.Floor((segEnd - segStart) / major) * major;
            if (lastMajor >= segEnd - tol) lastMajor -= major;

            for (double minorCh = lastMajor + minor; minorCh < segEnd - tol; minorCh += minor)
                stations.Add((minorCh, false, null, minorCh + toInternal));

            if (isLastSegment)
                stations.Add((segEnd, true, null, segEnd + toInternal));
        }

        // Deduplicate by place on the alignment - first occurrence wins
        // Prefers station marked as major
        return stations
            .GroupBy(s => Math.Round(s.internalStation, 6))
            .Select(g => g.OrderByDescending(s => s.isMajor).First())
            .OrderBy(s => s.internalStation)
            .ToList();
    }

    // Returns 3D point (X, Y, Z) if profile connected, 2D (X, Y, 0) otherwise
    private bool TryGetPoint(
        LXmlAlignment alignment,
        Curve planCurve,
        Curve profileCurve,
        double internalSta,
        bool hasProfile,
        out Point3d point)
    {
        // The plan curve is evaluated directly at the internal station, which relies on
        // SolveInstance having set its domain to StartEndStation. The method returns false, with
        // point left Unset, when the alignment finds no profile parameter for the station.
        point = Point3d.Unset;

        var planPoint = planCurve.PointAt(internalSta);

        if (!hasProfile)
        {
            point = new Point3d(planPoint.X, planPoint.Y, 0);
            return true;
        }

        if (!alignment.TryGetParameterAtStation(profileCurve, internalSta, out double t))
            return false;

        var profilePt = profileCurve.PointAt(t);
        point = new Point3d(planPoint.X, planPoint.Y, profilePt.Z);
        return true;
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        GooLXmlAlignment alignmentParam = null;
        GooLXmlProfile profileParam = null;
        double major = 0.0;
        double minor = 0.0;
        string customFormat = null;
        if (!DA.GetData(0, ref alignmentParam)) return;

        bool hasProfile = false;
        LXmlProfile profile = null;
        // The profile is optional, so GetData's result is ignored here and hasProfile stays false
        // when nothing usable arrives.
        if (_showProfile)
        {
            DA.GetData(1, ref profileParam);
            hasProfile = profileParam != null && profileParam.Value != null;
            profile = hasProfile ? profileParam.Value : null;
        }

        // The interval indices are 2 and 3 while the profile input exists, and 1 and 2 once it has
        // been removed.
        int majorIndex = _showProfile ? 2 : 1;
        int minorIndex = _showProfile ? 3 : 2;
        int formatIdx = -1;
        if (_showFormat)
        {
            // The format, when shown, is the last input. The type check keeps a number input from
            // being read as the format if the flag and the inputs disagree.
            int candidate = Params.Input.Count - 1;
            if (Params.Input[candidate] is Param_String)
                formatIdx = candidate;
        }

        if (!DA.GetData(majorIndex, ref major)) return;
        if (major <= 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Major Interval must be a positive number.");
            return;
        }

        if (!DA.GetData(minorIndex, ref minor)) return;
        if (minor <= 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Minor Interval must be a positive number.");
            return;
        }

        // A remainder near minor is accepted because floating-point modulo can land just under
        // minor for exact multiples; for example, 0.3 % 0.1 gives about 0.09999999999999998. 100 %
        // 25 = 0 passes, while 100 % 30 = 10 fails.
        var remainder = major % minor;
        if (remainder > 1e-6 && Math.Abs(remainder - minor) > 1e-6)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                $"Minor interval ({minor}) must divide evenly into Major interval ({major}). " +
                $"E.g. Major=100, Minor=25 is valid; Major=100, Minor=30 is not.");
            return;
        }

        // An unconnected or empty format leaves customFormat null, and labels then fall back to
        // plain numbers.
        if (formatIdx >= 0)
            DA.GetData(formatIdx, ref customFormat);

        var alignment = alignmentParam.Value;

        if (hasProfile && !alignment.ContainsProfile(profile))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                $"Profile '{profile.Name}' does not belong to alignment '{alignment.Name}'.");
            return;
        }

        // Note decreasing stationing with a remark
        if (alignment.HasStaEquations)
        {
            // Only one remark is added however many equations decrease, and labelling still goes
            // ahead.
            foreach (var eq in alignment.StaEquations)
            {
                if (!eq.IsIncreasing)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        $"Alignment contains a station equation with decreasing stationing (staAhead={eq.StaAhead}). " +
                        $"Decreasing stationing is not currently supported.");
                    break;
                }
            }
        }

        // The plan curve is duplicated before its domain is reset, so the alignment's own curve
        // keeps its parameterization while PointAt here takes internal stations.
        var planCurve = alignment.Curve2d.DuplicateCurve();
        planCurve.Domain = alignment.StartEndStation;
        var profileCurve = hasProfile ? profile.Curve2d : null;

        var stations = BuildStations(alignment, major, minor);

        var majorPts = new List<GH_Point>();
        var majorTxt = new List<GH_String>();
        var minorPts = new List<GH_Point>();
        var minorTxt = new List<GH_String>();

        // A station whose point cannot be resolved is dropped from both its points list and its
        // text list, which keeps the two lists index-aligned.
        foreach (var (station, isMajor, eqLabel, internalStation) in stations)
        {
            if (!TryGetPoint(alignment, planCurve, profileCurve, internalStation, hasProfile, out Point3d pt))
                continue;

            string label = eqLabel ?? FormatStation(station, customFormat);

            if (isMajor)
            {
                majorPts.Add(new GH_Point(pt));
                majorTxt.Add(new GH_String(label));
            }
            else
            {
                minorPts.Add(new GH_Point(pt));
                minorTxt.Add(new GH_String(label));
            }
        }

        DA.SetDataList(OUTPUT_MAJOR_PTS, majorPts);
        DA.SetDataList(OUTPUT_MAJOR_TEXT, majorTxt);
        DA.SetDataList(OUTPUT_MINOR_PTS, minorPts);
        DA.SetDataList(OUTPUT_MINOR_TEXT, minorTxt);
    }

    /// <summary>
    /// Saving the flags lets a reopened file remember which optional inputs existed, so the index
    /// logic in SolveInstance matches the saved inputs.
    /// </summary>
    public override bool Write(GH_IWriter writer)
    {
        writer.SetBoolean("ShowProfile", _showProfile);
        writer.SetBoolean("ShowFormat", _showFormat);
        return base.Write(writer);
    }

    public override bool Read(GH_IReader reader)
    {
        // Files saved without these keys keep the defaults, which match the full input set from
        // RegisterInputParams.
        if (reader.ItemExists("ShowProfile")) _showProfile = reader.GetBoolean("ShowProfile");
        if (reader.ItemExists("ShowFormat")) _showFormat = reader.GetBoolean("ShowFormat");
        return base.Read(reader);
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;
    protected override Bitmap Icon => Resource.Comp_AlignmentStationLabels;
    public override Guid ComponentGuid => new Guid("b2e94f17-3a6c-4d58-8e01-7c5f2b9d0e43");
}
