/*
 * Turns LandXML geometry elements into Rhino geometry. A CoordGeom block becomes one curve
 * parameterized by station together with a matching list of segment records, a ProfAlign block
 * becomes a station–elevation curve, a ProfSurf block becomes a polyline and a surface Definition
 * becomes a mesh. XmlGeometryDecoder parses point text and builds arcs, spirals and vertical
 * curves, while this class keeps the station bookkeeping, the order of pieces and the joining.
 * Unsupported children and unusable faces go to the caller's onWarning callback and are skipped.
 * Too few PVIs or points, a missing Pnts block, or pieces that do not join into one curve throw
 * ArgumentException.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Roadrunner.Helpers;
using Roadrunner.LandXML.Geometry;
using Roadrunner.LandXML.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Roadrunner.LandXML.IO
{
  /// <summary>
  /// Reads the geometry blocks of a LandXML file (CoordGeom, ProfAlign, ProfSurf and surface
  /// Definition) into Rhino geometry, using XmlGeometryDecoder for each element.
  /// </summary>
  internal static class XmlGeometryReader
  {
    /// <summary>
    /// Reads CoordGeom's children in order. Each piece's curve domain is its station range, so
    /// the joined curve is parameterized by station. Unsupported children go to onWarning.
    /// </summary>
    public static (Curve, List<AlignmentSegment>) GetAlignmentGeometry(XElement coordGeom, XNamespace ns, Action<GH_RuntimeMessageLevel, string> onWarning, double staStart)
    {
      var pieces = new List<Curve>();
      var segments = new List<AlignmentSegment>();
      // Holds the end station of the last piece read, and is used as the start station of any
      // element that has no staStart attribute.
      double station = staStart;

      foreach (XElement element in coordGeom.Elements())
      {
        // An explicit staStart wins, so a gap or overlap in the file is kept rather than closed.
        // For example, with staStart 0 and a 100-long Line, a following Curve without staStart
        // starts at 100.
        double pieceStart = (double?)element.Attribute("staStart") ?? station;
        // A missing child element passes null text to the decoder.
        Point3d Point(string name) => XmlGeometryDecoder.StringToPointYX(element.Element(ns + name)?.Value);

        Curve curve;
        AlignmentSegment segment;
        switch (element.Name.LocalName)
        {
          case "Line":
            Point3d lineStart = Point("Start");
            Point3d lineEnd = Point("End");
            curve = new LineCurve(lineStart, lineEnd);
            segment = new LineSegment(lineStart, lineEnd, pieceStart);
            break;

          case "Curve":
            Point3d start = Point("Start");
            Point3d center = Point("Center");
            string rotation = (string)element.Attribute("rot");
            curve = XmlGeometryDecoder.FromXmlCurve(start, center, Point("End"), (string)element.Attribute("crvType"), rotation);
            // Radius falls back to the distance from the center to the start, and length falls
            // back to the built curve's length. The start angle is measured from the center, so
            // start (10,0) with center (0,0) gives 0 rad. Only rot "ccw" sets the flag, so a
            // missing rot counts the same as "cw".
            segment = new ArcSegment(center,
              (double?)element.Attribute("radius") ?? center.DistanceTo(start),
              Math.Atan2(start.Y - center.Y, start.X - center.X),
              (double?)element.Attribute("length") ?? curve.GetLength(),
              rotation == "ccw", pieceStart);
            break;

          case "Spiral":
            // The explicit double conversion throws when length is missing, because a Spiral has
            // no fallback.
            double length = (double)element.Attribute("length");
            string radiusStart = (string)element.Attribute("radiusStart");
            string radiusEnd = (string)element.Attribute("radiusEnd");
            string spiType = (string)element.Attribute("spiType");
            string spiralRotation = (string)element.Attribute("rot");
            Point3d spiralStart = Point("Start");
            Point3d spiralEnd = Point("End");
            Point3d spiralPi = Point("PI");
            curve = XmlGeometryDecoder.FromXmlSpiral(length, radiusStart, radiusEnd, spiType, spiralRotation, spiralStart, spiralEnd, spiralPi);
            // Here the flag is true only for rot "cw", which is the opposite sense of the arc's
            // flag above.
            segment = new SpiralSegment(spiralStart, spiralEnd, spiralPi, RRMath.ParseRadius(radiusStart), RRMath.ParseRadius(radiusEnd), spiType, spiralRotation == "cw", length, pieceStart);
            break;

          case "IrregularLine":
            Point3d irregularStart = Point("Start");
            Point3d irregularEnd = Point("End");
            List<Point3d> points = XmlGeometryDecoder.StringToPointsYX(element.Element(ns + "PntList2D")?.Value ?? string.Empty);
            // These steps make the list start at Start and end at End, using a 1e-9 tolerance. An
            // empty PntList2D therefore gives the two points Start and End, or a single point when
            // Start and End coincide.
            if (points.Count == 0 || points[0].DistanceTo(irregularStart) > 1e-9) points.Insert(0, irregularStart);
            if (points[points.Count - 1].DistanceTo(irregularEnd) > 1e-9) points.Add(irregularEnd);
            // One line per leg, so the curve parameter runs by length along the legs.
            var legs = new PolyCurve();
            for (int i = 1; i < points.Count; i++) legs.Append(new LineCurve(points[i - 1], points[i]));
            curve = legs;
            segment = new IrregularLineSegment(points, pieceStart);
            break;

          default:
            onWarning?.Invoke(GH_RuntimeMessageLevel.Warning, $"CoordGeom element '{element.Name.LocalName}' is not supported and was skipped.");
            // The skipped element leaves station unchanged, so the next element continues from the
            // previous end.
            continue;
        }

        // The domain is set from the segment's length rather than the curve's own, so pieceStart
        // 100 with Length 50 gives the domain 100 to 150.
        curve.Domain = new Interval(pieceStart, pieceStart + segment.Length);
        pieces.Add(curve);
        segments.Add(segment);
        station = pieceStart + segment.Length;
      }

      return (JoinInOrder(pieces, "CoordGeom"), segments);
    }

    /// <summary>
    /// Builds the profile in XY (x = station, y = elevation): each vertical curve is built with
    /// its previous and next PVI, and straight tangents join the pieces.
    /// </summary>
    public static Curve GetProfileAlignGeometry(XElement profAlign, Action<GH_RuntimeMessageLevel, string> onWarning)
    {
      string[] known = { "PVI", "ParaCurve", "UnsymParaCurve", "CircCurve" };
      // Each node keeps its element and its point, parsed as station and elevation from the
      // element's own text.
      var nodes = new List<(XElement Element, Point3d Pvi)>();
      foreach (XElement element in profAlign.Elements())
      {
        if (known.Contains(element.Name.LocalName))
          nodes.Add((element, XmlGeometryDecoder.StringToPointXY(element.Value)));
        else
          onWarning?.Invoke(GH_RuntimeMessageLevel.Warning, $"ProfAlign element '{element.Name.LocalName}' is not supported and was skipped.");
      }
      if (nodes.Count < 2)
        throw new ArgumentException($"ProfAlign '{(string)profAlign.Attribute("name")}' needs at least two PVIs.");

      var pieces = new List<Curve>();
      Point3d cursor = nodes[0].Pvi;
      // The loop starts at 1, so the first node is only ever used as a point, even when it is a
      // vertical curve.
      for (int i = 1; i < nodes.Count; i++)
      {
        (XElement element, Point3d pvi) = nodes[i];
        Curve vertical = null;
        if (element.Name.LocalName != "PVI")
        {
          // A vertical curve needs both neighbouring PVIs, so one in the last position throws.
          if (i == nodes.Count - 1)
            throw new ArgumentException($"Vertical curve at PVI {pvi} has no next PVI.");
          Point3d prev = nodes[i - 1].Pvi;
          Point3d next = nodes[i + 1].Pvi;
          vertical = element.Name.LocalName switch
          {
            "ParaCurve" => XmlGeometryDecoder.FromXmlParaCurve((double)element.Attribute("length"), pvi, prev, next),
            "UnsymParaCurve" => XmlGeometryDecoder.FromXmlUnsymParaCurve((double)element.Attribute("lengthIn"), (double)element.Attribute("lengthOut"), pvi, prev, next),
            _ => XmlGeometryDecoder.FromXmlCircCurveAnalytic(pvi, (double)element.Attribute("radius"), prev, next),
          };
        }

        // A tangent runs from the end of the previous piece to the start of this vertical curve,
        // or to this PVI. It is left out when it is 1e-9 long or shorter, for example when two
        // vertical curves touch.
        Point3d tangentEnd = vertical?.PointAtStart ?? pvi;
        if (tangentEnd.DistanceTo(cursor) > 1e-9) pieces.Add(new LineCurve(cursor, tangentEnd));
        if (vertical != null) pieces.Add(vertical);
        cursor = vertical?.PointAtEnd ?? pvi;
      }

      return JoinInOrder(pieces, "ProfAlign");
    }

    public static Curve GetProfileSurfGeometry(XElement profSurf, XNamespace ns)
    {
      // At least two points are required, or an ArgumentException is thrown.
      List<Point3d> points = XmlGeometryDecoder.StringToPointsXY(profSurf.Element(ns + "PntList2D")?.Value ?? string.Empty);
      if (points.Count < 2)
        throw new ArgumentException($"ProfSurf '{(string)profSurf.Attribute("name")}' needs at least two points.");
      return new PolylineCurve(points);
    }

    /// <summary>
    /// A mesh from the Pnts (id, "northing easting elevation") and Faces (3 ids TIN, 4 ids
    /// grid) blocks. A face naming an unknown point id goes to onWarning and is skipped.
    /// </summary>
    public static Mesh GetSurfaceGeometry(XElement definition, XNamespace ns, Action<GH_RuntimeMessageLevel, string> onWarning)
    {
      XElement pnts = definition.Element(ns + "Pnts") ?? throw new ArgumentException("Surface definition has no <Pnts> block.");
      var mesh = new Mesh();
      var vertexById = new Dictionary<string, int>();
      // A repeated point id keeps both vertices in the mesh, but the map then points at the later
      // one.
      foreach (XElement p in pnts.Elements(ns + "P"))
        vertexById[(string)p.Attribute("id")] = mesh.Vertices.Add(XmlGeometryDecoder.StringToPointYXZ(p.Value));

      foreach (XElement f in definition.Element(ns + "Faces")?.Elements(ns + "F") ?? Enumerable.Empty<XElement>())
      {
        // Ids are split on spaces only, and empty entries are dropped.
        string[] ids = f.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // A face is kept only when it has exactly three or four ids and each of them names a point
        // already read.
        if ((ids.Length != 3 && ids.Length != 4) || ids.Any(id => !vertexById.ContainsKey(id)))
        {
          onWarning?.Invoke(GH_RuntimeMessageLevel.Warning, $"Surface face '{f.Value}' does not name 3 or 4 known points and was skipped.");
          continue;
        }
        if (ids.Length == 3) mesh.Faces.AddFace(vertexById[ids[0]], vertexById[ids[1]], vertexById[ids[2]]);
        else mesh.Faces.AddFace(vertexById[ids[0]], vertexById[ids[1]], vertexById[ids[2]], vertexById[ids[3]]);
      }
      return mesh;
    }

    private static Curve JoinInOrder(List<Curve> pieces, string block)
    {
      if (pieces.Count == 0)
        throw new ArgumentException($"{block} holds no geometry that can be read.");
      // JoinCurves returning null or more than one curve counts as failure, so a gap between
      // pieces throws.
      Curve[] joined = Curve.JoinCurves(pieces);
      if (joined == null || joined.Length != 1)
        throw new ArgumentException($"The {block} pieces do not join into one curve.");
      return joined[0];
    }
  }
}
