/*
 * Builds one or more vertically offset copies of a road profile and returns them as a list,
 * together with a new alignment that bundles them. SolveInstance reads the alignment, the profile
 * and the offset list, and checks that the profile belongs to the alignment. It then offsets the
 * profile's 2D curve once per value through RRGeometry.GetOffsetProfile and hands the results, in
 * input order, to CloneWithProfiles. A lone zero offset skips all of this and re-emits the inputs.
 */
using Roadrunner.Helpers;
using Roadrunner.LandXML.Types;
using Roadrunner.Parameters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Roadrunner.Components.Alignment;

public class Alignment3dProfileOffset : GH_Component
{
    public Alignment3dProfileOffset()
      : base(
          "Alignment 3D Profile Offset",
          "Align3DPO",
          "Creates offset profile(s) at one or more offset values, bundled with the alignment into a single Offset Alignment + Offset Profile(s) pair. " +
          "Feed the outputs into Alignment 3D (or similar) to generate 3D geometry.",
          "Roadrunner",
          "Alignment"
        )
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(new RoadrunnerLXmlAlignment(), "Roadrunner Alignment", "RRA", "Alignment", GH_ParamAccess.item);
        pManager.AddParameter(new RoadrunnerLXmlProfile(), "Roadrunner Profile", "RRP", "Profile", GH_ParamAccess.item);
        pManager.AddNumberParameter("Profile Offset", "O", "Vertical offset(s) (positive up, negative down). One value = single offset. Multiple values produce one offset profile per value, all bundled into a single output alignment.", GH_ParamAccess.list);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddParameter(new RoadrunnerLXmlAlignment(), "Offset Alignment", "RA", "A single alignment bundling every offset profile produced by this call, ready for use downstream (e.g. Alignment 3D, Query/Inspect Alignment, Station Labels). If Offset is a single 0, this is the same alignment object passed in, unchanged.", GH_ParamAccess.item);
        pManager.AddParameter(new RoadrunnerLXmlProfile(), "Offset Profile", "RP", "The offset profile(s) — one per offset value, in the same order as the Offset input. If Offset is a single 0, this is the same profile object passed in, unchanged.", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        GooLXmlAlignment alignmentParam = null;
        GooLXmlProfile profileParam = null;
        var offsets = new List<double>();

        if (!DA.GetData(0, ref alignmentParam)) return;
        if (!DA.GetData(1, ref profileParam)) return;
        if (!DA.GetDataList(2, offsets)) return;

        if (offsets.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide at least one offset value.");
            return;
        }

        // Offset curves are stationed with this alignment's StartEndStation, so a profile from
        // another alignment is refused before any geometry is made.
        if (!alignmentParam.Value.ContainsProfile(profileParam.Value))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                $"Profile '{profileParam.Value.Name}' does not belong to alignment '{alignmentParam.Value.Name}'. " +
                "Connect a profile that was extracted from this specific alignment.");
            return;
        }

        // Single-zero passthrough: return the input alignment and profile unchanged.
        if (offsets.Count == 1 && Math.Abs(offsets[0]) < 1e-6)
        {
            // These are new Goo wrappers around the same alignment and profile objects. The 1e-6
            // test treats tiny values such as 0.0000004 as zero.
            DA.SetData(0, new GooLXmlAlignment(alignmentParam.Value));
            DA.SetDataList(1, new List<GooLXmlProfile> { new GooLXmlProfile(profileParam.Value) });
            return;
        }

        var offsetProfiles = new List<LXmlProfile>();
        foreach (double offset in offsets)
        {
            LXmlProfile offsetProfile;

            // A zero among several offsets reuses the input profile object itself. For example,
            // offsets {0, 0.5} yield the original profile followed by one new profile, in that
            // order on both outputs.
            if (Math.Abs(offset) < 1e-6)
            {
                offsetProfile = profileParam.Value;
            }
            else
            {
                string error;
                // The helper works on a duplicate of the profile curve rather than the input
                // profile's own Curve2d, and is also given the alignment's station range.
                var offsetCurve = RRGeometry.GetOffsetProfile(
                    profileParam.Value.Curve2d.DuplicateCurve(),
                    offset,
                    alignmentParam.Value.StartEndStation,
                    out error);

                // One failed offset abandons the whole solve, and no outputs are set even for
                // offsets already computed. The helper's error text is shown when it provides one.
                if (offsetCurve is null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        error ?? $"Offset operation failed for offset {offset}. Check profile geometry.");
                    return;
                }

                // A profile named FG becomes FG_Offset+0.5 for 0.5 and FG_Offset-0.5 for -0.5. The
                // '+' is added by hand because ToString only writes a sign for negatives, and the
                // invariant culture keeps '.' as the decimal separator.
                offsetProfile = new LXmlProfile
                {
                    Name = profileParam.Value.Name
                         + "_Offset"
                         + (offset > 0 ? "+" : "")
                         + offset.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Curve2d = offsetCurve,
                    StartEndStation = alignmentParam.Value.StartEndStation,
                };
            }

            offsetProfiles.Add(offsetProfile);
        }

        var newAlignment = alignmentParam.Value.CloneWithProfiles(offsetProfiles);

        DA.SetData(0, new GooLXmlAlignment(newAlignment));
        DA.SetDataList(1, offsetProfiles.Select(p => new GooLXmlProfile(p)).ToList());
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override System.Drawing.Bitmap Icon => Resource.Comp_Alignment3dProfileOffset;

    /// <summary>
    /// Grasshopper identifies this component in saved definitions by this GUID, so it must stay
    /// fixed.
    /// </summary>
    public override Guid ComponentGuid => new Guid("c3382487-8b95-485b-97a5-b5b10c302adf");
}
