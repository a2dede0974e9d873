/*
 * Helpers shared by both goo types for storing curves, intervals and points under a key in
 * Grasshopper's archive format. A curve goes into a child chunk named by the key and is left out
 * when null. An interval becomes two doubles with _T0 and _T1 suffixes. A point uses the archive's
 * own 3D point type.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Roadrunner.Parameters
{
    internal static class RRSerializer
    {
        public static void WriteCurve(GH_IWriter writer, string key, Curve curve)
        {
            if (curve == null) return;

            var converter = new GH_Curve(curve);
            GH_IWriter chunk = writer.CreateChunk(key);
            converter.Write(chunk);
        }

        public static Curve ReadCurve(GH_IReader reader, string key)
        {
            // A missing chunk reads back as null, which matches WriteCurve writing nothing for a
            // null curve.
            if (!reader.ChunkExists(key)) return null;

            var converter = new GH_Curve();
            converter.Read(reader.FindChunk(key));
            return converter.Value;
        }

        public static void WriteInterval(GH_IWriter writer, string key, Interval interval)
        {
            // For the key "Station", the two ends are stored as Station_T0 and Station_T1.
            writer.SetDouble(key + "_T0", interval.T0);
            writer.SetDouble(key + "_T1", interval.T1);
        }

        public static Interval ReadInterval(GH_IReader reader, string key)
        {
            double t0 = reader.GetDouble(key + "_T0");
            double t1 = reader.GetDouble(key + "_T1");
            return new Interval(t0, t1);
        }

        public static void WritePoint(GH_IWriter writer, string key, Point3d pt)
        {
            writer.SetPoint3D(key, new GH_IO.Types.GH_Point3D(pt.X, pt.Y, pt.Z));
        }

        public static Point3d ReadPoint(GH_IReader reader, string key)
        {
            var pt = reader.GetPoint3D(key);
            // Converts the archive point back into a Rhino point, coordinate by coordinate.
            return new Point3d(pt.x, pt.y, pt.z);
        }
    }
}
