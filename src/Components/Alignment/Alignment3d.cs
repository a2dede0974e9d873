/*
 * Turns a Roadrunner alignment and one of its profiles into 3D curves inside Grasshopper.
 * SolveInstance reads the alignment, the profile and a spacing, rejects a spacing that is not
 * positive and rejects a profile the alignment does not contain. It then passes both to the
 * alignment's Create3dCurve_Math and outputs the polyline and the interpolated curve from the
 * result. Each failed check leaves both outputs unset and shows a runtime message instead.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Roadrunner.Parameters;
using System;
using System.Drawing;

namespace Roadrunner.Components.Alignment
{
    public class Alignment3d : GH_Component
    {
        public Alignment3d()
            : base(
                "Alignment 3D",
                "Align3D",
                "Creates a 3D alignment curve by evaluating points at specified intervals.",
                "Roadrunner",
                "Alignment"
            )
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Primary Alignment Input
            pManager.AddParameter(new RoadrunnerLXmlAlignment(), "Roadrunner Alignment", "RRA",
                "A Roadrunner Alignment Object storing alignment's information and geometry", GH_ParamAccess.item);

            // Primary Profile Input
            pManager.AddParameter(new RoadrunnerLXmlProfile(), "Roadrunner Profile", "RRP",
                "The 2D profile defining the elevation.", GH_ParamAccess.item);

            pManager.AddNumberParameter("Distance", "D", "The approximate distance between evaluation points.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Polyline Curve", "PC", "The 3D alignment curve as a polyline.", GH_ParamAccess.item);
            pManager.AddCurveParameter("Interpolated Curve", "C", "The interpolated 3D alignment curve.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GooLXmlAlignment goo = null;
            GooLXmlProfile profileGoo = null;
            // A missing input ends the solve at its read, before any check runs; a zero or
            // negative Distance is caught just below.
            double distance = 0;

            if (!DA.GetData(0, ref goo)) return;
            if (!DA.GetData(1, ref profileGoo)) return;
            if (!DA.GetData(2, ref distance)) return;

            if (distance <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Evaluation distance must be a positive number.");
                return;
            }

            // Validate Profile Match
            if (!goo.Value.ContainsProfile(profileGoo.Value))
            {
                // The match is checked before any evaluation, so a profile from another alignment
                // never yields a curve; the message names both objects to help reconnect the right
                // one.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Profile '{profileGoo.Value.Name}' does not belong to alignment '{goo.Value.Name}'. " +
                    "Connect a profile that was extracted from this specific alignment.");
                return;
            }

            // Distance is passed on as given; how it becomes point spacing is decided inside
            // Create3dCurve_Math.
            var result = goo.Value.Create3dCurve_Math(profileGoo.Value, distance);
            // A null PolylineCurve marks failure, and the result's own message level and text are
            // then shown as they are; Curve3d is not checked separately.
            if (result.PolylineCurve == null)
            {
                AddRuntimeMessage(result.MessageLevel, result.ErrorMessage);
                return;
            }

            DA.SetData(0, result.PolylineCurve);
            DA.SetData(1, result.Curve3d);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Resource.Comp_3DRoadRunnerAlignment;

        public override Guid ComponentGuid => new Guid("a1ded616-e7e7-43d7-862c-ae4028f4c330");
    }
}
