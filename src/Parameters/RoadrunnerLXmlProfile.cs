/*
 * Hidden Grasshopper parameter that holds profile goo and gives the canvas bake and preview
 * support. Baking visits every item in the volatile data, lets each goo add its own curve, and
 * collects the resulting ids. Wire and mesh preview and the clipping box are handed to the
 * standard parameter helpers, which rely on each goo's preview members.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Roadrunner.LandXML.Types;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Roadrunner.Parameters
{
    /// <summary>
    /// Parameter for profile goo, filed beside the alignment parameter.
    /// </summary>
    public class RoadrunnerLXmlProfile : GH_Param<GooLXmlProfile>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        public RoadrunnerLXmlProfile() : base("Roadrunner Profile", "RRP", "Profile Object storing profile's information and geometry", "Params", "Roadrunner", GH_ParamAccess.item)
        {
        }
        /// <summary>
        /// The id links saved definitions to this parameter and must stay the same.
        /// </summary>
        public override Guid ComponentGuid => new Guid("9c337dbb-f10f-482a-aa5b-2e9b51a6f85f");
        protected override Bitmap Icon => Resource.Param_RoadrunnerProfile;
        /// <summary>
        /// Hidden exposure leaves the parameter off the toolbar, while components can still use it
        /// as an input or output type.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public bool IsBakeCapable => true;

        public void BakeGeometry(RhinoDoc doc, List<Guid> guids)
        {
            // Forwards with null attributes, so baked curves get the document's default
            // attributes.
            this.BakeGeometry(doc, null, guids);
        }

        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> guids)
        {
            // Returns without baking when either the document or the id list is null.
            if (doc == null || guids == null) return;

            foreach (GooLXmlProfile goo in this.VolatileData.AllData(true))
            {
                // A null item, or a profile whose curve is missing or fails to be added,
                // contributes no id.
                if (goo != null && goo.BakeGeometry(doc, att, out Guid g))
                {
                    guids.Add(g);
                }
            }
        }

        public bool IsPreviewCapable => true;
        public bool Hidden { get; set; }

        public BoundingBox ClippingBox => this.Preview_ComputeClippingBox();

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            this.Preview_DrawWires(args);
        }

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            this.Preview_DrawMeshes(args);
        }
    }
}
