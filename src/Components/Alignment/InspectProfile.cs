/*
 * Exposes a single profile as three outputs by copying its Name, Curve2d and StartEndStation
 * straight to outputs 0 to 2, with no further checks or formatting.
 */
using System;
using Grasshopper.Kernel;
using Roadrunner.Helpers;
using Roadrunner.Parameters;
using Roadrunner.LandXML.Types;

namespace Roadrunner.Components.Alignment;

public class InspectProfile : GH_Component
{
    public InspectProfile()
        : base(
            "Inspect RRProfile",
            "ProfInspect",
            "Inspect information about a Roadrunner Profile",
            "Roadrunner",
            "Alignment"
        ) { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(
            new RoadrunnerLXmlProfile(),
            "Roadrunner Profiles",
            "RRP",
            "Roadrunner Profile to inspect",
            GH_ParamAccess.item
        );
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddTextParameter(
            "Name",
            "N",
            "Profile Name",
            GH_ParamAccess.item
        );
        pManager.AddCurveParameter(
            "Curve",
            "C",
            "",
            GH_ParamAccess.item
        );
        // These are the same internal stationing values as the alignment Stationing outputs, so
        // the two intervals can be compared directly.
        pManager.AddIntervalParameter(
            "Stationing",
            "S",
            "Profile start/end station as domain. Values represent internal length stationing (continuous arc distance from alignment start), not displayed chainage.",
            GH_ParamAccess.item
        );
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Declare a variable to hold the input data
        GooLXmlProfile goo = null;
        // With no input item, none of the three outputs are set.
        if (!DA.GetData(0, ref goo))
            return;

        DA.SetData(0, goo.Value.Name);
        DA.SetData(1, goo.Value.Curve2d);
        DA.SetData(2, goo.Value.StartEndStation);
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override System.Drawing.Bitmap Icon => Resource.Comp_InspectRoadrunnerProfile;

    public override Guid ComponentGuid => new Guid("c737e26e-7743-40cc-8a6a-d3088447d974");
}
