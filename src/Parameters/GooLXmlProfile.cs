/*
 * Wraps a profile so Grasshopper can carry, copy, save, preview and bake it, storing only its
 * name, station range and 2D curve. Duplicate round-trips through Write and Read, so any profile
 * field outside those three is not copied. Preview, baking and casting use only the curve.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Roadrunner.LandXML.Types;
using System;

namespace Roadrunner.Parameters
{
    public class GooLXmlProfile : GH_Goo<LXmlProfile>, IGH_PreviewData, IGH_BakeAwareData
    {
        public GooLXmlProfile() : base() { }
        public GooLXmlProfile(LXmlProfile profile) : base(profile) { }

        public override bool IsValid => Value != null;
        public override string TypeName => "Roadrunner Profile";
        public override string TypeDescription => "Object storing profile information and geometry";

        public override IGH_Goo Duplicate()
        {
            // A null profile is copied as an empty wrapper because Write stores nothing for it.
            if (Value == null) return new GooLXmlProfile();

            var chunk = new GH_IO.Serialization.GH_LooseChunk("dup");
            Write(chunk);

            var newGoo = new GooLXmlProfile();
            newGoo.Read(chunk);
            return newGoo;
        }

        public override string ToString()
        {
            return Value != null ? $"RR Profile: {Value.Name}" : "Null RR Profile";
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Returns false and writes nothing for a null profile. A null name is stored as an
            // empty string.
            if (Value == null) return false;

            writer.SetString("Name", Value.Name ?? string.Empty);
            RRSerializer.WriteInterval(writer, "Station", Value.StartEndStation);
            RRSerializer.WriteCurve(writer, "Curve2d", Value.Curve2d);

            return true;
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Any exception while reading leaves Value null and returns false. A missing curve
            // chunk is not an error and just gives a null curve.
            try
            {
                var profile = new LXmlProfile();
                profile.Name = reader.GetString("Name");
                profile.StartEndStation = RRSerializer.ReadInterval(reader, "Station");
                profile.Curve2d = RRSerializer.ReadCurve(reader, "Curve2d");

                this.Value = profile;
                return true;
            }
            catch
            {
                this.Value = null;
                return false;
            }
        }

        public override bool CastTo<Q>(ref Q target)
        {
            // Matches GH_Curve and any type it can be assigned to; everything else goes to the
            // base cast.
            if (Value?.Curve2d != null && typeof(Q).IsAssignableFrom(typeof(GH_Curve)))
            {
                target = (Q)(object)new GH_Curve(Value.Curve2d);
                return true;
            }
            return base.CastTo(ref target);
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = Guid.Empty;
            if (Value?.Curve2d == null) return false;

            // Duplicating the attributes keeps the caller's copy unchanged when the object name is
            // set.
            ObjectAttributes attributes = att?.Duplicate() ?? doc.CreateDefaultAttributes();
            attributes.Name = Value.Name;

            obj_guid = doc.Objects.AddCurve(Value.Curve2d, attributes);
            return obj_guid != Guid.Empty;
        }

        public BoundingBox ClippingBox => Value?.Curve2d?.GetBoundingBox(accurate: true) ?? BoundingBox.Empty;

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (Value?.Curve2d != null && args.Pipeline.IsVisible(ClippingBox))
                args.Pipeline.DrawCurve(Value.Curve2d, args.Color, args.Thickness);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
        }
    }
}
