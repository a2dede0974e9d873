// Stand-in for RhinoCommon outside Rhino: a display pipeline that draws nothing but records what
// it was asked to draw, for a viewport showing a given region.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayPipeline
    {
        public DisplayPipeline(BoundingBox visibleRegion) { VisibleRegion = visibleRegion; }

        public BoundingBox VisibleRegion { get; }
        public List<(Curve Curve, Color Color, int Thickness)> DrawnCurves { get; } = new List<(Curve, Color, int)>();

        /// <summary>True when the box overlaps the visible region.</summary>
        public bool IsVisible(BoundingBox bbox) =>
            bbox.IsValid && VisibleRegion.IsValid
            && bbox.Min.X <= VisibleRegion.Max.X && bbox.Max.X >= VisibleRegion.Min.X
            && bbox.Min.Y <= VisibleRegion.Max.Y && bbox.Max.Y >= VisibleRegion.Min.Y
            && bbox.Min.Z <= VisibleRegion.Max.Z && bbox.Max.Z >= VisibleRegion.Min.Z;

        public void DrawCurve(Curve curve, Color color, int thickness)
        {
            if (curve != null) DrawnCurves.Add((curve, color, thickness));
        }
    }
}
