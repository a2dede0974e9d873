/*
 * Grasshopper component that turns station values into a 2D plan point, an optional profile point
 * and 3D point, and a text report on the alignment segment each station falls on. SolveInstance
 * turns each queried value into an internal station, either through the alignment's station
 * equations (Displayed) or by a range check (Internal). It then evaluates the plan curve,
 * re-domained to the alignment's station range, locates the same station on the profile curve, and
 * builds a '|'-separated report row. The profile input and its two point outputs are added or
 * removed together through the variable-parameter interface, and _showProfile mirrors that state
 * so input and output indices stay consistent. Query mode, profile visibility and the header
 * toggle are saved by Write and restored by Read.
 */
using System.Drawing;
using System.Text;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Roadrunner.Helpers;
using Roadrunner.LandXML.Types;
using Roadrunner.Parameters;

namespace Roadrunner.Components.Alignment;

public class QueryAlignmentStation : GH_Component, IGH_VariableParameterComponent
{
    /// <summary>
    /// Set from the context menu; in Displayed mode stations go through the alignment's station
    /// equations, in Internal mode they are used directly.
    /// </summary>
    private QueryMethod _queryMethod = QueryMethod.Displayed;
    /// <summary>
    /// True while the profile input exists; it moves the station input index and decides whether
    /// the two profile-based outputs are filled.
    /// </summary>
    private bool _showProfile = true;
    /// <summary>
    /// Off by default; when on, the report list gets an extra first row, so it no longer lines up
    /// index-for-index with the point outputs.
    /// </summary>
    private bool _includeHeader;

    private enum QueryMethod { Displayed, Internal }

    /// <summary>
    /// Segment Report fields, in output order. Single source of truth for the header row and the tooltip.
    /// </summary>
    private static readonly (string Column, string Meaning)[] ReportColumns =
    {
        ("Station", "as queried (Displayed or Internal, per right-click)"),
        ("Segment No.", "1-based index / total segment count"),
        ("Segment Type", "Line / Curve / Spiral (clothoid|bloss|biquadratic) / IrregularLine"),
        ("Instantaneous Radius", "radius at the queried station ('INF' where straight)"),
        ("Start Radius", "radius at the segment start"),
        ("End Radius", "radius at the segment end"),
        ("Rotation", "cw / ccw ('N/A' where it does not apply)"),
        ("Queried Point (E,N)", "queried plan point, easting,northing (same coordinate as the 2D Plan Point output)"),
    };

    private const int IDX_ALIGNMENT = 0;
    private const int IDX_PROFILE = 1;

    /// <summary>
    /// The station input follows the profile input when shown (index 2); with the profile removed
    /// the inputs are alignment (0) and station (1).
    /// </summary>
    private int StationIdx => _showProfile ? 2 : 1;

    private const int IDX_OUT_PLAN = 0;
    private const int IDX_OUT_PROF2D = 1;
    private const int IDX_OUT_3D = 2;
    /// <summary>
    /// The report is always the last output: index 3 with the profile outputs present, index 1
    /// without them.
    /// </summary>
    private int ReportIdx => Params.Output.Count - 1;

    public QueryAlignmentStation()
        : base("Query Alignment Station", "AlnStation",
            "Queries a point on an alignment at a given station. Use the +/- button to show/hide the profile input. Right-click to switch between Displayed (chainage) and Internal station modes.",
            "Roadrunner", "Alignment")
    {
        // Shows the query mode on the canvas before the first solve; Read calls this again after
        // loading a saved mode.
        UpdateMessage();
    }

    #region UI

    private void UpdateMessage()
    {
        Message = _queryMethod == QueryMethod.Displayed ? "Displayed" : "Internal";
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(new RoadrunnerLXmlAlignment(), "Roadrunner Alignment", "RRA",
            "The alignment to query.", GH_ParamAccess.item);
        pManager.AddParameter(new RoadrunnerLXmlProfile(), "Roadrunner Profile", "RRP",
            "Optional. The profile to query elevation from. If hidden or not connected, profile and 3D outputs will be null.",
            GH_ParamAccess.item);
        // Optional, so the component still solves with only an alignment and stations connected.
        pManager[IDX_PROFILE].Optional = true;
        pManager.AddNumberParameter("Station", "S",
            "Station value(s) to query. Use right-click to set Displayed or Internal mode.", GH_ParamAccess.list);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddPointParameter("2D Plan Point", "P2d",
            "2D point on the plan alignment (XY coordinates, Z = 0).", GH_ParamAccess.list);
        pManager.AddPointParameter("2D Profile Point", "Prof2d",
            "2D point on the profile in the XZ plane (X = internal station, Z = elevation, Y = 0). Null if profile is hidden or not connected.",
            GH_ParamAccess.list);
        pManager.AddPointParameter("3D Point", "P3d",
            "3D point combining XY from plan alignment and Z from profile. Null if profile is hidden or not connected.",
            GH_ParamAccess.list);
        pManager.AddTextParameter("Segment Report", "SR", BuildReportDescription(), GH_ParamAccess.list);
    }

    /// <summary>
    /// Insertion is allowed only at the profile slot while it is hidden, and removal only while it
    /// is shown, so there is never more than one profile input and no other input can be added or
    /// removed.
    /// </summary>
    public bool CanInsertParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input && index == IDX_PROFILE && !_showProfile;
    public bool CanRemoveParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input && index == IDX_PROFILE && _showProfile;

    /// <summary>
    /// Returns a profile parameter set up like the one registered in RegisterInputParams, used when
    /// the profile input is shown again.
    /// </summary>
    public IGH_Param CreateParameter(GH_ParameterSide side, int index) => new RoadrunnerLXmlProfile
    {
        Name = "Roadrunner Profile",
        NickName = "RRP",
        Description = "Optional. The profile to query elevation from.",
        Access = GH_ParamAccess.item,
        Optional = true,
    };

    public bool DestroyParameter(GH_ParameterSide side, int index) => true;

    public void VariableParameterMaintenance()
    {
        // Three inputs means alignment, profile and station, so the flag is derived from the
        // actual input count rather than trusted as stored.
        _showProfile = Params.Input.Count == 3;

        // Fewer than four outputs means only the plan point and report exist, so the two profile
        // outputs are inserted at indices 1 and 2, ahead of the report.
        if (_showProfile && Params.Output.Count < 4)
        {
            Params.RegisterOutputParam(new Param_Point
            {
                Name = "2D Profile Point",
                NickName = "Prof2d",
                Description = "2D point on the profile in the XZ plane.",
                Access = GH_ParamAccess.list
            }, IDX_OUT_PROF2D);
            Params.RegisterOutputParam(new Param_Point
            {
                Name = "3D Point",
                NickName = "P3d",
                Description = "3D point combining XY from plan alignment and Z from profile.",
                Access = GH_ParamAccess.list
            }, IDX_OUT_3D);
        }
        else if (!_showProfile && Params.Output.Count > IDX_OUT_PROF2D + 1)
        {
            // The 3D output at index 2 is removed before the profile output at index 1, so
            // removing the first does not shift the index of the second.
            Params.UnregisterOutputParameter(Params.Output[IDX_OUT_3D], true);
            Params.UnregisterOutputParameter(Params.Output[IDX_OUT_PROF2D], true);
        }

        // Forces the component to redraw with its new parameter count.
        Attributes.ExpireLayout();
    }

    #endregion

    // ---- Segment report ------------------------------------------------------------------

    private static string HeaderRow() => string.Join(" | ", Array.ConvertAll(ReportColumns, c => c.Column));

    /// <summary>
    /// The numbered field list is generated from ReportColumns, so the tooltip cannot drift from
    /// the header row or the row field order.
    /// </summary>
    private static string BuildReportDescription()
    {
        var sb = new StringBuilder();
        sb.Append("One report string per queried station, describing the alignment segment it falls on.\n");
        sb.Append("Right-click to toggle a column-header row as the first list item (off by default). ");
        sb.Append("Each report row is 1:1 with the queried stations (and with the point outputs), so ");
        sb.Append("enabling the header offsets this list from the point outputs by one row.\n");
        sb.Append("Fields are '|' separated, always in this order:\n");
        for (int i = 0; i < ReportColumns.Length; i++)
            sb.Append($"  {i + 1} {ReportColumns[i].Column} - {ReportColumns[i].Meaning}\n");
        sb.Append("Radii are echoed at native LandXML precision; the E,N point is rounded to the document's ");
        sb.Append("absolute tolerance and matches the 2D Plan Point output for the same station. ");
        sb.Append("For Line and Curve, the three radius fields are identical. Split by '|' to read fields downstream.");
        return sb.ToString();
    }

    /// <summary>Builds the segment report for one queried station, or null when no segment contains the station.</summary>
    private static string? BuildSegmentReport(LXmlAlignment alignment, double queriedStation, double internalStation,
        Point3d planPt, int coordDecimals)
    {
        // Without segment data every report entry is null, even though the point outputs are still
        // computed.
        var segments = alignment.Segments;
        if (segments == null || segments.Count == 0) return null;

        int idx = -1;
        for (int i = 0; i < segments.Count; i++)
            if (internalStation >= segments[i].StartStation - 1e-9 && internalStation <= segments[i].EndStation + 1e-9) { idx = i; break; }
        if (idx < 0) return null;

        var seg = segments[idx];
        // The offset into the segment is clamped to [0, Length] so that tolerance overshoot never
        // passes a negative or past-the-end distance to RadiusAt; e.g. station 100.0000000005 on a
        // 0–100 segment gives 100.
        double atStation = Math.Max(0.0, Math.Min(internalStation - seg.StartStation, seg.Length));
        // Field order must match ReportColumns, because the header row and the tooltip are built
        // from that array.
        return string.Join(" | ",
            SegmentReportFormat.FormatNum(queriedStation),
            $"{idx + 1}/{segments.Count}",
            seg.TypeName,
            SegmentReportFormat.FormatRadius(seg.RadiusAt(atStation)),
            SegmentReportFormat.FormatRadius(seg.RadiusAt(0.0)),
            SegmentReportFormat.FormatRadius(seg.RadiusAt(seg.Length)),
            seg.RotationName,
            SegmentReportFormat.FormatPoint(planPt, coordDecimals));
    }

    #region Solve

    /// <summary>
    /// For every queried station, exactly one entry (possibly null) is appended to the plan and
    /// report lists, and to both profile lists when those outputs are computed, keeping all lists
    /// aligned by index.
    /// </summary>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
        GooLXmlAlignment? gooAlignment = null;
        GooLXmlProfile? gooProfile = null;
        List<double> queryStations = [];

        // With no alignment the component stops and sets no outputs.
        if (!DA.GetData(IDX_ALIGNMENT, ref gooAlignment)) return;

        bool profileAvailable = false;
        LXmlProfile? xmlProfile = null;
        if (_showProfile)
        {
            // A missing profile is not an error; it just leaves the profile-based outputs null.
            DA.GetData(IDX_PROFILE, ref gooProfile);
            profileAvailable = gooProfile != null && gooProfile.Value != null;
            xmlProfile = profileAvailable ? gooProfile!.Value : null;
        }

        if (!DA.GetDataList(StationIdx, queryStations)) return;

        LXmlAlignment xmlAlignment = gooAlignment.Value;

        // A profile from a different alignment is rejected with an error and no outputs, rather
        // than mixing its stations with this plan curve.
        if (profileAvailable && !xmlAlignment.ContainsProfile(xmlProfile!))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Profile '{xmlProfile!.Name}' does not belong to alignment '{xmlAlignment.Name}'. " +
                "Connect a profile that was extracted from this specific alignment.");
            return;
        }

        if (_queryMethod == QueryMethod.Internal && xmlAlignment.HasStaEquations)
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                "Query mode is 'Internal'. Station values are treated as continuous internal stations, " +
                "not displayed chainage. Switch to 'Displayed' to query by chainage.");

        // Only the first decreasing equation produces a warning; the break keeps it from repeating
        // for each one.
        if (xmlAlignment.HasStaEquations)
            foreach (var eq in xmlAlignment.StaEquations)
                if (!eq.IsIncreasing)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"This alignment contains a station equation with decreasing stationing (staAhead={eq.StaAhead}). " +
                        "Decreasing stationing is not currently supported. Results may be incorrect for that segment.");
                    break;
                }

        // The curve is duplicated before changing its Domain so the alignment's stored curve is
        // left unchanged; the new domain lets PointAt take an internal station directly as the
        // curve parameter.
        Curve planCurve = xmlAlignment.Curve2d.DuplicateCurve();
        planCurve.Domain = xmlAlignment.StartEndStation;

        Curve? profCurve = profileAvailable ? xmlProfile!.Curve2d : null;
        // Profile outputs are filled only when the profile input is shown and the extra outputs
        // have actually been registered.
        bool computeProfileOutputs = _showProfile && Params.Output.Count >= 4;

        if (xmlAlignment.Segments == null || xmlAlignment.Segments.Count == 0)
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                "Segment data is unavailable for this alignment, so the Segment Report is empty. " +
                "Re-run Query Alignment on the source LandXML file to rebuild it.");

        var planPts = new List<GH_Point>();
        var profPts = new List<GH_Point>();
        var pt3d = new List<GH_Point>();
        var reports = new List<GH_String>();
        // Collects any failed station so a single summary warning is raised after the loop.
        bool anyUnresolved = false;
        // One decimal precision for the whole document, applied to every queried row
        // (see SegmentReportFormat.CoordinateDecimals).
        int coordDecimals = SegmentReportFormat.CoordinateDecimals();

        foreach (double queriedStation in queryStations)
        {
            double internalStation;
            Point3d pPt;
            string? report;

            if (_queryMethod == QueryMethod.Displayed)
            {
                // In Displayed mode, chainage is mapped through the station equations; on failure
                // the returned message becomes a warning and the station gets nulls.
                if (!xmlAlignment.ToInternalStation(queriedStation, out internalStation, out string msg))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                    // Null placeholders keep this row aligned with the queried stations in every
                    // output list.
                    planPts.Add(null!);
                    reports.Add(null!);
                    if (computeProfileOutputs) { profPts.Add(null!); pt3d.Add(null!); }
                    anyUnresolved = true;
                    continue;
                }
            }
            else
            {
                // Internal stations must lie within the alignment's start and end station, bounds
                // included.
                if (queriedStation < xmlAlignment.StartEndStation.Min || queriedStation > xmlAlignment.StartEndStation.Max)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Station {queriedStation} is outside the alignment internal range " +
                        $"[{xmlAlignment.StartEndStation.Min}, {xmlAlignment.StartEndStation.Max}].");
                    planPts.Add(null!);
                    reports.Add(null!);
                    if (computeProfileOutputs) { profPts.Add(null!); pt3d.Add(null!); }
                    anyUnresolved = true;
                    continue;
                }
                internalStation = queriedStation;
            }

            pPt = planCurve.PointAt(internalStation);
            // Z = 0
            planPts.Add(new GH_Point(new Point3d(pPt.X, pPt.Y, 0)));

            // A null report here (no segment contains the station) is not counted as unresolved.
            report = BuildSegmentReport(xmlAlignment, queriedStation, internalStation, pPt, coordDecimals);
            reports.Add(report == null ? null! : new GH_String(report));

            if (computeProfileOutputs)
            {
                // With no profile connected, the profile-based outputs are null but the station is
                // not marked unresolved.
                if (!profileAvailable)
                {
                    profPts.Add(null!);
                    pt3d.Add(null!);
                    continue;
                }

                // Maps the internal station to a parameter on the profile curve; this fails when
                // the station lies outside the profile's extent.
                if (!xmlAlignment.TryGetParameterAtStation(profCurve!, internalStation, out double profParam))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Station {queriedStation} could not be located on the profile curve. " +
                        "The station may be outside the profile's range.");
                    profPts.Add(null!);
                    pt3d.Add(null!);
                    anyUnresolved = true;
                    continue;
                }

                Point3d profCurvePt = profCurve!.PointAt(profParam);
                // Elevation is the Z of the profile curve point, reused for both the profile and
                // the 3D outputs.
                double elevation = profCurvePt.Z;

                // X = internal station, Y = 0, Z = elevation
                profPts.Add(new GH_Point(new Point3d(internalStation, 0, elevation)));

                // Combined 3D point: plan XY + profile Z
                pt3d.Add(new GH_Point(new Point3d(pPt.X, pPt.Y, elevation)));
            }
        }

        if (anyUnresolved)
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                "One or more stations could not be resolved. Null values have been output for those stations.");

        // The header is inserted after the loop, so it is added once and does not disturb the
        // per-station rows while they are built.
        if (_includeHeader)
            reports.Insert(0, new GH_String(HeaderRow()));

        DA.SetDataList(IDX_OUT_PLAN, planPts);
        if (computeProfileOutputs)
        {
            DA.SetDataList(IDX_OUT_PROF2D, profPts);
            DA.SetDataList(IDX_OUT_3D, pt3d);
        }
        int reportIdx = ReportIdx;
        // The report is written only when the last output is a text parameter, which guards
        // against an output layout mid-change.
        if (reportIdx > 0 && Params.Output[reportIdx] is Param_String)
            DA.SetDataList(reportIdx, reports);
    }

    #endregion

    #region Context menu

    protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
        base.AppendAdditionalComponentMenuItems(menu);

        GH_DocumentObject.Menu_AppendSeparator(menu);

        // The two query-method items act as a radio pair: the checked state shows the current
        // mode.
        GH_DocumentObject.Menu_AppendItem(menu,
            "Query Method: Displayed (Chainage)",
            (s, e) => SetQueryMethod(QueryMethod.Displayed),
            true, _queryMethod == QueryMethod.Displayed);
        GH_DocumentObject.Menu_AppendItem(menu,
            "Query Method: Internal",
            (s, e) => SetQueryMethod(QueryMethod.Internal),
            true, _queryMethod == QueryMethod.Internal);

        GH_DocumentObject.Menu_AppendSeparator(menu);

        GH_DocumentObject.Menu_AppendItem(menu,
            "Include Header Row",
            (s, e) => SetIncludeHeader(!_includeHeader),
            true, _includeHeader);
    }

    /// <summary>Toggles the column-header row on the Segment Report output.</summary>
    private void SetIncludeHeader(bool include)
    {
        _includeHeader = include;
        // Recomputes at once so the report list gains or loses its header row.
        ExpireSolution(true);
    }

    private void SetQueryMethod(QueryMethod method)
    {
        _queryMethod = method;
        UpdateMessage();
        // The mode changes how every station is interpreted, so the solution is recomputed along
        // with the canvas message.
        ExpireSolution(true);
    }

    #endregion

    #region Serialization

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        // These keys must match the ones read back in Read.
        writer.SetInt32("QueryMethod", (int)_queryMethod);
        writer.SetBoolean("ShowProfile", _showProfile);
        writer.SetBoolean("IncludeHeader", _includeHeader);
        return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        // Each key is checked with ItemExists first, so files saved without it keep the field
        // defaults.
        if (reader.ItemExists("QueryMethod"))
            _queryMethod = (QueryMethod)reader.GetInt32("QueryMethod");
        if (reader.ItemExists("ShowProfile"))
            _showProfile = reader.GetBoolean("ShowProfile");
        if (reader.ItemExists("IncludeHeader"))
            _includeHeader = reader.GetBoolean("IncludeHeader");
        // Refreshes the canvas label after the saved query mode is restored.
        UpdateMessage();
        return base.Read(reader);
    }

    #endregion

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override Bitmap Icon => Resource.Comp_QueryAlignmentStation;

    /// <summary>
    /// Grasshopper uses this GUID to find the component in saved files, so changing it stops
    /// existing documents from loading it.
    /// </summary>
    public override Guid ComponentGuid => new Guid("f3a72c91-5d4e-4b8a-9c3f-1e6d0a2b7f84");
}
