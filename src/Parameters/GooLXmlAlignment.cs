/*
 * Wraps an alignment so Grasshopper can carry, copy, save, preview and bake it. Write turns the
 * alignment into named values and indexed chunks: first the header, then the profiles, station
 * equations and segments, each group preceded by its count. Read rebuilds the alignment from the
 * same keys, so the two methods must change together. Duplicate reuses that round trip instead of
 * copying fields. Casting, baking and preview all work only from the stored 2D curve.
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

namespace Roadrunner.Parameters
{
    public class GooLXmlAlignment : GH_Goo<LXmlAlignment>, IGH_PreviewData, IGH_BakeAwareData
    {
        public GooLXmlAlignment() : base() { }
        public GooLXmlAlignment(LXmlAlignment alignment) : base(alignment) { }

        /// <summary>
        /// Only a null value is invalid. An alignment with no curve, profiles or segments still
        /// counts as valid.
        /// </summary>
        public override bool IsValid => Value != null;
        public override string TypeName => "Roadrunner Alignment";
        public override string TypeDescription => "Object storing alignment information and geometry";

        public override IGH_Goo Duplicate()
        {
            // Write stores nothing for a null value, so a null alignment is copied as an empty
            // wrapper instead of going through the chunk.
            if (Value == null) return new GooLXmlAlignment();

            // Copying through a throwaway chunk gives a copy that holds exactly what Write saves.
            // Any alignment field that Write does not store is not carried into the copy.
            var chunk = new GH_LooseChunk("dup");
            Write(chunk);

            var newGoo = new GooLXmlAlignment();
            newGoo.Read(chunk);
            return newGoo;
        }

        public override string ToString()
        {
            return Value != null ? $"RR Alignment: {Value.Name}" : "Null RR Alignment";
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Returns false and writes nothing when there is no alignment.
            if (Value == null) return false;

            // A null name is stored as an empty string, so it reads back as empty, not null.
            writer.SetString("Name", Value.Name ?? string.Empty);
            writer.SetDouble("Length", Value.Length);
            RRSerializer.WriteInterval(writer, "Station", Value.StartEndStation);
            // WriteCurve writes no chunk for a null curve, and ReadCurve then returns null because
            // the chunk is missing.
            RRSerializer.WriteCurve(writer, "Curve2d", Value.Curve2d);

            // A null profile list is written with a count of zero. Read turns a zero count back
            // into null, so an empty list and a null list both come back as null.
            int profCount = Value.ProfilesChecker?.Count ?? 0;
            writer.SetInt32("ProfileCount", profCount);
            for (int i = 0; i < profCount; i++)
            {
                var checker = Value.ProfilesChecker[i];
                // Each profile gets its own chunk keyed by name and index, which Read finds again
                // with FindChunk("Profile", i).
                GH_IWriter pChunk = writer.CreateChunk("Profile", i);
                // A checker with no profile keeps only its error message. A checker with a profile
                // saves only the profile's name, station range and curve.
                if (checker.Profile == null)
                {
                    pChunk.SetBoolean("HasProfile", false);
                    pChunk.SetString("ErrorMessage", checker.ErrorMessage ?? string.Empty);
                }
                else
                {
                    pChunk.SetBoolean("HasProfile", true);
                    pChunk.SetString("ProfileName", checker.Profile.Name ?? string.Empty);
                    RRSerializer.WriteInterval(pChunk, "ProfileStation", checker.Profile.StartEndStation);
                    RRSerializer.WriteCurve(pChunk, "ProfileCurve2d", checker.Profile.Curve2d);
                }
            }

            int staEqCount = Value.StaEquations?.Count ?? 0;
            writer.SetInt32("StaEqCount", staEqCount);
            for (int i = 0; i < staEqCount; i++)
            {
                StaEquation eq = Value.StaEquations[i];
                GH_IWriter eChunk = writer.CreateChunk("StaEq", i);

                eChunk.SetDouble("StaAhead", eq.StaAhead);
                eChunk.SetDouble("StaInternal", eq.StaInternal);

                // The flag records whether StaBack has a value, so Read can restore null instead
                // of reading a value that was never written.
                eChunk.SetBoolean("HasStaBack", eq.StaBack.HasValue);
                if (eq.StaBack.HasValue)
                {
                    eChunk.SetDouble("StaBack", eq.StaBack.Value);
                }
                eChunk.SetBoolean("IsIncreasing", eq.IsIncreasing);
            }

            int segCount = Value.Segments?.Count ?? 0;
            writer.SetInt32("SegmentCount", segCount);

            for (int i = 0; i < segCount; i++)
            {
                AlignmentSegment seg = Value.Segments[i];
                GH_IWriter seChunk = writer.CreateChunk("Segment", i);

                seChunk.SetDouble("StartStation", seg.StartStation);
                seChunk.SetDouble("Length", seg.Length);

                // SegType picks the constructor Read will call: 0 line, 1 arc, 2 spiral, 3
                // irregular point list. Start station and length are written for every segment.
                // Each case adds only what its constructor on the Read side takes.
                switch (seg)
                {
                    case LineSegment ls:
                        seChunk.SetInt32("SegType", 0);
                        RRSerializer.WritePoint(seChunk, "Start", ls.Start);
                        RRSerializer.WritePoint(seChunk, "End", ls.End);
                        break;

                    case ArcSegment arc:
                        seChunk.SetInt32("SegType", 1);
                        RRSerializer.WritePoint(seChunk, "Center", arc.Center);
                        seChunk.SetDouble("Radius", arc.Radius);
                        seChunk.SetDouble("StartAngle", arc.StartAngle);
                        seChunk.SetBoolean("IsCcw", arc.IsCcw);
                        break;

                    case SpiralSegment sp:
                        seChunk.SetInt32("SegType", 2);
                        RRSerializer.WritePoint(seChunk, "Start", sp.StartPoint);
                        RRSerializer.WritePoint(seChunk, "End", sp.EndPoint);
                        RRSerializer.WritePoint(seChunk, "PI", sp.PIPoint);
                        seChunk.SetDouble("RadiusStart", sp.RadiusStart);
                        seChunk.SetDouble("RadiusEnd", sp.RadiusEnd);
                        seChunk.SetString("SpiType", sp.SpiType ?? string.Empty);
                        seChunk.SetBoolean("IsCw", sp.IsCwRotation);
                        break;

                    case IrregularLineSegment irr:
                        seChunk.SetInt32("SegType", 3);
                        seChunk.SetInt32("PointCount", irr.Points.Count);
                        // The point count is written first, then each point under the keys Pt_0,
                        // Pt_1 and so on.
                        for (int p = 0; p < irr.Points.Count; p++) RRSerializer.WritePoint(seChunk, $"Pt_{p}", irr.Points[p]);
                        break;

                    // An unknown segment type is written as -1 with no geometry. Read has no case
                    // for -1, so that segment is never added, and the count check then drops the
                    // whole segment list.
                    default:
                        seChunk.SetInt32("SegType", -1);
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads back the keys that Write stores. Any exception thrown along the way leaves Value
        /// null and returns false instead of passing the exception on.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            try
            {
                var alignment = new LXmlAlignment();
                alignment.Name = reader.GetString("Name");
                alignment.Length = reader.GetDouble("Length");
                alignment.StartEndStation = RRSerializer.ReadInterval(reader, "Station");
                alignment.Curve2d = RRSerializer.ReadCurve(reader, "Curve2d");

                // The profile count is read directly. The station-equation and segment counts
                // below go through ItemExists and fall back to zero when their key is absent.
                int profCount = reader.GetInt32("ProfileCount");
                if (profCount > 0)
                {
                    alignment.ProfilesChecker = new List<LXmlProfileChecker>(profCount);
                    for (int i = 0; i < profCount; i++)
                    {
                        GH_IReader pChunk = reader.FindChunk("Profile", i);
                        // A missing profile chunk is skipped, so the rebuilt profile list can be
                        // shorter than the stored count.
                        if (pChunk == null) continue;

                        bool hasProf = pChunk.GetBoolean("HasProfile");
                        if (!hasProf)
                        {
                            string errorMsg = pChunk.GetString("ErrorMessage");
                            alignment.ProfilesChecker.Add(new LXmlProfileChecker(null, errorMsg));
                        }
                        else
                        {
                            var prof = new LXmlProfile();
                            prof.Name = pChunk.GetString("ProfileName");
                            prof.StartEndStation = RRSerializer.ReadInterval(pChunk, "ProfileStation");
                            prof.Curve2d = RRSerializer.ReadCurve(pChunk, "ProfileCurve2d");
                            alignment.ProfilesChecker.Add(new LXmlProfileChecker(prof, null));
                        }
                    }
                }
                else
                {
                    alignment.ProfilesChecker = null;
                }

                // Data without this key reads as having no station equations, which leaves the
                // list null.
                int staEqCount = reader.ItemExists("StaEqCount") ? reader.GetInt32("StaEqCount") : 0;
                if (staEqCount > 0)
                {
                    alignment.StaEquations = new List<StaEquation>(staEqCount);
                    for (int i = 0; i < staEqCount; i++)
                    {
                        GH_IReader eChunk = reader.FindChunk("StaEq", i);
                        if (eChunk == null) continue;

                        double staAhead = eChunk.GetDouble("StaAhead");
                        double staInternal = eChunk.GetDouble("StaInternal");

                        // StaBack is read only when the flag says it was written; otherwise it
                        // stays null.
                        double? staBack = eChunk.GetBoolean("HasStaBack") ? eChunk.GetDouble("StaBack") : null;

                        bool isIncreasing = eChunk.GetBoolean("IsIncreasing");

                        alignment.StaEquations.Add(new StaEquation(staAhead, staInternal, staBack, isIncreasing));
                    }
                }
                else
                {
                    alignment.StaEquations = null;
                }

                int segCount = reader.ItemExists("SegmentCount") ? reader.GetInt32("SegmentCount") : 0;
                if (segCount > 0)
                {
                    alignment.Segments = new List<AlignmentSegment>(segCount);
                    for (int i = 0; i < segCount; i++)
                    {
                        GH_IReader seChunk = reader.FindChunk("Segment", i);
                        // A missing segment chunk is skipped here, and the count check after the
                        // loop then discards the list.
                        if (seChunk == null) continue;

                        double staStart = seChunk.GetDouble("StartStation");
                        double length = seChunk.GetDouble("Length");
                        int segType = seChunk.GetInt32("SegType");

                        switch (segType)
                        {
                            case 0:
                                // A line is rebuilt from its two end points and its start station.
                                // The stored Length is not passed to it.
                                alignment.Segments.Add(new LineSegment(RRSerializer.ReadPoint(seChunk, "Start"), RRSerializer.ReadPoint(seChunk, "End"), staStart));
                                break;
                            case 1:
                                // Unlike the line, the arc receives the stored length together
                                // with its centre, radius, start angle and direction.
                                alignment.Segments.Add(new ArcSegment(RRSerializer.ReadPoint(seChunk, "Center"), seChunk.GetDouble("Radius"), seChunk.GetDouble("StartAngle"), length, seChunk.GetBoolean("IsCcw"), staStart));
                                break;
                            case 2:
                                alignment.Segments.Add(new SpiralSegment(RRSerializer.ReadPoint(seChunk, "Start"), RRSerializer.ReadPoint(seChunk, "End"), RRSerializer.ReadPoint(seChunk, "PI"), seChunk.GetDouble("RadiusStart"), seChunk.GetDouble("RadiusEnd"), seChunk.GetString("SpiType"), seChunk.GetBoolean("IsCw"), length, staStart));
                                break;
                            case 3:
                                int pCount = seChunk.GetInt32("PointCount");
                                var pts = new List<Point3d>(pCount);
                                for (int p = 0; p < pCount; p++) pts.Add(RRSerializer.ReadPoint(seChunk, $"Pt_{p}"));

                                // An irregular segment with fewer than two points is dropped,
                                // which again makes the count check fail.
                                if (pts.Count >= 2)
                                {
                                    alignment.Segments.Add(new IrregularLineSegment(pts, staStart));
                                }
                                break;
                        }
                    }
                    // A partial segment list is not kept. For example, if 5 segments were stored
                    // and one had type -1, only 4 are added, and Segments becomes null. The name,
                    // curve, profiles and equations are still kept.
                    if (alignment.Segments.Count != segCount)
                    {
                        alignment.Segments = null;
                    }
                }
                else
                {
                    alignment.Segments = null;
                }

                // Value is set only after everything has been read, so an exception part-way
                // leaves it null rather than half-built.
                this.Value = alignment;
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
            // The test passes when Q is GH_Curve or any type GH_Curve can be assigned to, such as
            // IGH_Goo. Every other target, or an alignment with no curve, falls through to the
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

            // The caller's attributes are duplicated before the name is set, so they are not
            // changed. When no attributes are given, the document defaults are used.
            ObjectAttributes attributes = att?.Duplicate() ?? doc.CreateDefaultAttributes();
            attributes.Name = Value.Name;

            obj_guid = doc.Objects.AddCurve(Value.Curve2d, attributes);
            // Reports success only when the document returned a real object id.
            return obj_guid != Guid.Empty;
        }

        /// <summary>
        /// Uses the accurate bounding box of the 2D curve, and an empty box when there is no curve.
        /// </summary>
        public BoundingBox ClippingBox => Value?.Curve2d?.GetBoundingBox(accurate: true) ?? BoundingBox.Empty;

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // Draws nothing when there is no curve or its box is not visible in the current view.
            if (Value?.Curve2d != null && args.Pipeline.IsVisible(ClippingBox))
                args.Pipeline.DrawCurve(Value.Curve2d, args.Color, args.Thickness);
        }

        /// <summary>
        /// Left empty, so the alignment is shown only as wires.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
        }
    }
}
