/*
 * Hidden Grasshopper parameter that holds alignment goo and lets the canvas bake and preview it.
 * Baking walks every item in the parameter's volatile data and asks each goo to add its own curve
 * to the document, collecting the new object ids. Preview and the clipping box are handed to the
 * standard parameter helpers, which work from each goo's own preview members.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Roadrunner.LandXML.Types;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Roadrunner.Parameters
{
    public class RoadrunnerLXmlAlignment : GH_Param<GooLXmlAlignment>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        public RoadrunnerLXmlAlignment() : base("Roadrunner Alignment", "RRA", "Alignment Object storing alignment's information and geometry", "Params", "Roadrunner", GH_ParamAccess.item)
        {
        }
        /// <summary>
        /// Saved definitions refer to this parameter by its id, so the value must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("852d4f59-583d-4d50-bd66-ce21e98186a4");
        protected override Bitmap Icon => Resource.Param_RoadrunnerAlignment;
        /// <summary>
        /// Hidden exposure keeps the parameter off the toolbar, while components can still use it.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public bool IsBakeCapable => true;

        public void BakeGeometry(RhinoDoc doc, List<Guid> guids)
        {
            // Passing null attributes makes each goo bake with the document's default attributes.
            this.BakeGeometry(doc, null, guids);
        }

        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> guids)
        {
            // Does nothing when there is no document or no list to collect ids into.
            if (doc == null || guids == null) return;

            foreach (GooLXmlAlignment goo in this.VolatileData.AllData(true))
            {
                // Items that are null or fail to bake, such as an alignment without a curve, add
                // no id.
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
