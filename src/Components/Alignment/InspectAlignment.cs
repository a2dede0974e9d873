/*
 * Exposes one alignment as six outputs: name, plan curve, internal station interval, profiles,
 * station-equation strings and a per-segment text report. SolveInstance reads the input, builds
 * the equation strings inline and calls BuildSegmentReport. BuildSegmentReport formats each
 * segment through the SegmentReportFormat helpers, and through FormatDisplayedStation when in
 * Displayed mode. Two instance fields, the stationing mode and the header flag, are set from the
 * context menu; each change re-solves the component, and both are written to and read back from
 * the document. The ReportColumns table drives both the output description and the header row, so
 * its order must match the values joined per row.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Roadrunner.Helpers;
using Roadrunner.Parameters;
using Roadrunner.LandXML.Types;

namespace Roadrunner.Components.Alignment;

public class InspectAlignment : GH_Component
{
    // Which station convention the two segment-report station fields use. Toggled via right-click
    // menu; persisted in the document. Only the two station fields switch — radius and rotation
    // are unaffected.
    private enum ReportStationing { Displayed, Internal }
    /// <summary>
    /// Defaults to Displayed; the constructor calls UpdateMessage so the badge under the component
    /// matches this before any Read.
    /// </summary>
    private ReportStationing _reportStationing = ReportStationing.Displayed;

    public InspectAlignment()
        : base(
            "Inspect RRAlignment",
            "AlnInspect",
            "Inspect information about a Roadrunner Alignment. Right-click to switch the Segment Report between Displayed (chainage) and Internal stationing.",
            "Roadrunner",
            "Alignment"
        ) { UpdateMessage(); }

    /// <summary>
    /// Must be called after every change to _reportStationing; SetReportStationing and Read both do
    /// so.
    /// </summary>
    private void UpdateMessage() =>
        Message = _reportStationing == ReportStationing.Displayed ? "Displayed" : "Internal";

    /// <summary>
    /// When true, HeaderRow becomes the first report item; it is toggled from the menu and
    /// persisted under "IncludeHeader".
    /// </summary>
    private bool _includeHeader = false;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(
            new RoadrunnerLXmlAlignment(),
            "Roadrunner Alignment",
            "RRA",
            "Roadrunner Alignment to inspect",
            GH_ParamAccess.item
        );
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        // The registration order here fixes the output indices 0 to 5 that SolveInstance writes
        // to, so any insert or reorder must be matched there.
        pManager.AddTextParameter(
            "Name",
            "N",
            "Alignment Name",
            GH_ParamAccess.item
        );
        pManager.AddCurveParameter(
            "Curve",
            "C",
            "2D plan alignment curve. Note: the curve domain is set to the internal stationing range [staStart, staStart + length], not [0,1]. Remap the domain if needed for standard Rhino operations.",
            GH_ParamAccess.item
        );
        pManager.AddIntervalParameter(
            "Stationing",
            "S",
            "Alignment start/end stations as domain. Values represent internal length stationing (continuous arc distance from alignment start), not displayed chainage.",
            GH_ParamAccess.item
        );
        pManager.AddParameter(
            new RoadrunnerLXmlProfile(),
            "Roadrunner Profiles",
            "RRP",
            "Profiles respective to each Alignment",
            GH_ParamAccess.list
        );
        pManager.AddTextParameter(
            "Station Equations",
            "SE",
            "Station equation data as a list of strings, one per equation. Format: 'StaAhead={value} | StaInternal={value} | StaBack={value or N/A} | Direction={increasing/decreasing}'. Null if the alignment has no station equations.",
            GH_ParamAccess.list
        );
        // The description is generated once from ReportColumns at registration, so it always lists
        // the fields in the same order as the rows.
        pManager.AddTextParameter(
            "Segment Report",
            "SR",
            BuildReportDescription(),
            GH_ParamAccess.list
        );
    }

    // Column schema, in output order. The description, the optional header row and the row data
    // are all driven from this one table.
    private static readonly (string Name, string Meaning)[] ReportColumns =
    {
        ("Segment No.", "1-based index / total segment count"),
        ("Segment Type", "Line / Curve / Spiral (clothoid|bloss|biquadratic) / IrregularLine"),
        ("Start Station", "segment start station (Displayed chainage or Internal, per right-click)"),
        ("End Station", "segment end station (Displayed chainage or Internal, per right-click)"),
        ("Start Point (E,N)", "segment start point, easting,northing (computed, rounded to document tolerance)"),
        ("End Point (E,N)", "segment end point, easting,northing (computed, rounded to document tolerance)"),
        ("Length", "segment arc length (native LandXML precision)"),
        ("Start Radius", "radius at the segment start ('INF' where straight)"),
        ("End Radius", "radius at the segment end ('INF' where straight)"),
        ("Rotation", "cw / ccw ('N/A' where it does not apply)"),
    };

    /// <summary>
    /// Uses the same " | " separator as the data rows, so splitting either by '|' gives matching
    /// field positions.
    /// </summary>
    private static string HeaderRow() =>
        string.Join(" | ", Array.ConvertAll(ReportColumns, c => c.Name));

    private static string BuildReportDescription()
    {
        StringBuilder desc = new StringBuilder();
        desc.Append("Alignment segment data as a list of strings, one per segment.\n");
        desc.Append("Right-click to switch the two station fields between Displayed (chainage) and Internal, ");
        desc.Append("and to toggle a column-header row as the first list item (off by default).\n");
        desc.Append("Fields are '|' separated, always in this order:\n");
        // Fields are numbered from 1, e.g. "  1 Segment No. - 1-based index / total segment
        // count".
        for (int i = 0; i < ReportColumns.Length; i++)
            desc.Append($"  {i + 1} {ReportColumns[i].Name} - {ReportColumns[i].Meaning}\n");
        desc.Append(
            "Every numeric field except the E,N points is echoed at its native LandXML precision; "
        );
        desc.Append(
            "the computed E,N coordinates are rounded to the document's absolute tolerance. "
        );
        desc.Append(
            "Line and IrregularLine give 'INF' for both radii; Curve gives the same value for both. "
        );
        desc.Append(
            "In Displayed mode, a station landing exactly on a station equation has two valid "
        );
        desc.Append(
            "chainages and is reported as 'staBack/staAhead' — the same convention used by "
        );
        desc.Append(
            "Alignment Station Labels (if the source file omits staBack, only staAhead is shown); "
        );
        desc.Append("a station that cannot be converted shows 'N/A'. ");
        desc.Append("Split by '|' to read fields downstream. ");
        desc.Append("Empty if segment data is unavailable for this alignment.");
        return desc.ToString();
    }

    // Converts an internal station to its displayed chainage for the report. A station landing
    // exactly on an equation has two valid chainages — it is shown as 'staBack/staAhead'. The tiny
    // epsilon absorbs floating-point noise. A station that cannot be converted shows 'N/A'.
    private static string FormatDisplayedStation(LXmlAlignment a, double internalStation)
    {
        // The exact-equation check runs before the general conversion, and the first equation in
        // list order within 1e-6 wins. For example, internal 1500.0000004 against an equation at
        // StaInternal 1500 with back 1498.2 and ahead 1500 yields "1498.2/1500" in FormatNum form.
        if (a.HasStaEquations)
        {
            foreach (StaEquation equation in a.StaEquations)
            {
                if (Math.Abs(internalStation - equation.StaInternal) <= 1e-6)
                {
                    // When the equation has no StaBack, only the ahead chainage is shown.
                    return equation.StaBack is double back
                        ? SegmentReportFormat.FormatNum(back) + "/" + SegmentReportFormat.FormatNum(equation.StaAhead)
                        : SegmentReportFormat.FormatNum(equation.StaAhead);
                }
            }
        }
        // Any other station, including every station on an alignment without equations, goes
        // through ToDisplayedStation; a false return gives "N/A", and the second out value is
        // ignored.
        return a.ToDisplayedStation(internalStation, out double stationing, out _)
            ? SegmentReportFormat.FormatNum(stationing)
            : "N/A";
    }

    // Builds one pipe-separated row per plan segment. Returns null when the alignment carries no
    // segment data. All values are computed here — no I/O, no UI.
    private static System.Collections.Generic.List<GH_String> BuildSegmentReport(
        LXmlAlignment a,
        bool displayed,
        bool includeHeader,
        int coordDecimals
    )
    {
        // A null segment list and an empty one both return null, which SolveInstance treats as
        // unavailable data and reports as a remark.
        if (a.Segments == null || a.Segments.Count == 0)
            return null;

        // The capacity reserves one extra slot when the header row is included.
        var rows = new System.Collections.Generic.List<GH_String>(
            a.Segments.Count + (includeHeader ? 1 : 0)
        );
        if (includeHeader)
            rows.Add(new GH_String(HeaderRow()));
        for (int i = 0; i < a.Segments.Count; i++)
        {
            AlignmentSegment segment = a.Segments[i];
            // Internal mode prints the raw stored station; Displayed mode converts it through any
            // station equations.
            string startSta = displayed ? FormatDisplayedStation(a, segment.StartStation) : SegmentReportFormat.FormatNum(segment.StartStation);
            string endSta = displayed ? FormatDisplayedStation(a, segment.EndStation) : SegmentReportFormat.FormatNum(segment.EndStation);
            // The joined values must stay in ReportColumns order. Points and radii are evaluated
            // at 0 and at segment.Length; the first field reads like "3/12" for the third of
            // twelve segments.
            rows.Add(
                new GH_String(
                    string.Join(" | ",
                        $"{i + 1}/{a.Segments.Count}",
                        segment.TypeName,
                        startSta,
                        endSta,
                        SegmentReportFormat.FormatPoint(segment.EvaluateAt(0), coordDecimals),
                        SegmentReportFormat.FormatPoint(segment.EvaluateAt(segment.Length), coordDecimals),
                        SegmentReportFormat.FormatNum(segment.Length),
                        SegmentReportFormat.FormatRadius(segment.RadiusAt(0)),
                        SegmentReportFormat.FormatRadius(segment.RadiusAt(segment.Length)),
                        segment.RotationName
                    )
                )
            );
        }
        return rows;
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Declare a variable to hold the input data
        GooLXmlAlignment goo = null;
        // With no input item, no outputs are set for this iteration.
        if (!DA.GetData(0, ref goo))
            return;

        LXmlAlignment alignment = goo.Value;

        // This is only a remark; the outputs are unaffected.
        if (alignment.HasStaEquations)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Remark,
                $"This alignment contains {alignment.StaEquations.Count} station equation(s). "
                + "Use the Query Alignment Station component with 'Displayed' mode to query by chainage."
            );
        }

        var profilesData = new System.Collections.Generic.List<GooLXmlProfile>();
        // Profiles whose checker holds no Profile are skipped without a message, so this list can
        // be shorter than ProfilesChecker.
        if (alignment.ProfilesChecker != null && alignment.ProfilesChecker.Count > 0)
        {
            foreach (var profileChecker in alignment.ProfilesChecker)
            {
                if (profileChecker.Profile != null)
                    profilesData.Add(new GooLXmlProfile(profileChecker.Profile));
            }
        }

        // Stays null when there are no equations, and null is what gets passed to output 4.
        System.Collections.Generic.List<GH_String> staEquationData = null;
        if (alignment.HasStaEquations)
        {
            staEquationData = new System.Collections.Generic.List<GH_String>(alignment.StaEquations.Count);
            foreach (StaEquation eq in alignment.StaEquations)
            {
                var sb = new System.Text.StringBuilder();
                // Each row reads like "StaAhead=1500 | StaInternal=1498.2 | StaBack=N/A |
                // Direction=increasing".
                sb.Append($"StaAhead={eq.StaAhead}");
                sb.Append($" | StaInternal={eq.StaInternal}");
                sb.Append(eq.StaBack.HasValue ? $" | StaBack={eq.StaBack.Value}" : " | StaBack=N/A");
                sb.Append(eq.IsIncreasing ? " | Direction=increasing" : " | Direction=decreasing");
                staEquationData.Add(new GH_String(sb.ToString()));
            }
        }

        bool displayed = _reportStationing == ReportStationing.Displayed;
        // The decimal count is computed once per solve and shared by every row's E,N points.
        int coordDecimals = SegmentReportFormat.CoordinateDecimals();
        var segmentReport = BuildSegmentReport(alignment, displayed, _includeHeader, coordDecimals);
        // The report output is still set below, with null.
        if (segmentReport == null)
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Remark,
                "Segment data is unavailable for this alignment, so the "
                    + "Segment Report is empty. Re-run Query Alignment on the source LandXML file to rebuild it."
            );

        DA.SetData(0, alignment.Name);
        DA.SetData(1, alignment.Curve2d);
        DA.SetData(2, alignment.StartEndStation);
        DA.SetDataList(3, profilesData);
        DA.SetDataList(4, staEquationData);
        // The report is only written when a sixth output exists; with fewer outputs it is computed
        // but not emitted.
        if (Params.Output.Count > 5)
            DA.SetDataList(5, segmentReport);
    }

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
        base.AppendAdditionalComponentMenuItems(menu);
        Menu_AppendSeparator(menu);
        // The check marks show the current mode, so the two stationing items act as a pair of
        // radio choices.
        Menu_AppendItem(
            menu,
            "Report Stationing: Displayed (Chainage)",
            (s, e) => SetReportStationing(ReportStationing.Displayed),
            enabled: true,
            isChecked: _reportStationing == ReportStationing.Displayed
        );
        Menu_AppendItem(
            menu,
            "Report Stationing: Internal",
            (s, e) => SetReportStationing(ReportStationing.Internal),
            enabled: true,
            isChecked: _reportStationing == ReportStationing.Internal
        );
        Menu_AppendSeparator(menu);
        Menu_AppendItem(
            menu,
            "Include Header Row",
            (s, e) => SetIncludeHeader(!_includeHeader),
            enabled: true,
            isChecked: _includeHeader
        );
    }

    private void SetIncludeHeader(bool include)
    {
        _includeHeader = include;
        // ExpireSolution(true) re-solves at once, so the outputs reflect the new setting.
        ExpireSolution(true);
    }

    private void SetReportStationing(ReportStationing mode)
    {
        _reportStationing = mode;
        // The badge is refreshed before the re-solve.
        UpdateMessage();
        ExpireSolution(true);
    }

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        // The mode is stored as its integer value, so reordering the enum members would change
        // what saved documents load as.
        writer.SetInt32("ReportStationing", (int)_reportStationing);
        writer.SetBoolean("IncludeHeader", _includeHeader);
        return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        // A missing key leaves the field at its default: Displayed, with no header.
        if (reader.ItemExists("ReportStationing"))
            _reportStationing = (ReportStationing)reader.GetInt32("ReportStationing");
        if (reader.ItemExists("IncludeHeader"))
            _includeHeader = reader.GetBoolean("IncludeHeader");
        // Refreshes the badge, since _reportStationing may have changed.
        UpdateMessage();
        return base.Read(reader);
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override System.Drawing.Bitmap Icon => Resource.Comp_InspectRoadrunnerAlignment;

    /// <summary>
    /// Grasshopper identifies this component in saved documents by this GUID.
    /// </summary>
    public override Guid ComponentGuid => new Guid("8b28a136-478f-4db1-a087-dd6e58cf25c6");
}
