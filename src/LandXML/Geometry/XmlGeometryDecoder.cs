using Rhino;
using Rhino.Geometry;
using Roadrunner.Helpers;
using Roadrunner.Helpers.SpiralClothoidOS;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Roadrunner.LandXML.Geometry
{
  internal class XmlGeometryDecoder
  {
    /// <summary>
    /// Converts a string of XY coordinates separated by space into a Three-Dimensional Point.
    /// </summary>
    /// 
    /// <returns> A Three-Dimensional Point[X=values[0], Y=values[1], Z=0]
    /// </returns>
    public static Point3d StringToPointXY(string stringXY)
    {
      if (string.IsNullOrWhiteSpace(stringXY))
      {
        throw new ArgumentException("Coordinates string cannot be empty or null.");
      }

      string trimmedString = stringXY.Trim();

      // Only space separates values; tabs or commas stay inside a token, which then fails to
      // parse. The parse uses the invariant number format of LandXML.
      string[] values = trimmedString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

      // A third value is accepted and ignored, so Z is always 0 here.
      if (values.Length != 2 && values.Length != 3 )
      {
        throw new ArgumentException("Invalid coordinate format. Expected two space-separated values.");
      }

      if (double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x) && double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
      {
        return new Point3d(x, y, 0);
      }
      else
      {
        throw new ArgumentException("Invalid coordinate format. Expected a two numbers string.");
      }
    }

    /// <summary>
    /// Converts a string of YX coordinates that follows odd number to even number format, separated by space into a Three-Dimensional Point.
    /// </summary>
    /// 
    /// <returns> A Three-Dimensional Point[X=values[1], Y=values[0], Z=0]
    /// </returns>
    public static Point3d StringToPointYX(string stringYX)
    {
      if (string.IsNullOrWhiteSpace(stringYX))
      {
        throw new ArgumentException("Coordinates string cannot be empty or null.");
      }

      string trimmedString = stringYX.Trim();

      string[] values = trimmedString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

      if (values.Length != 2 && values.Length != 3 )
      {
        throw new ArgumentException("Invalid coordinate format. Expected two space-separated values.");
      }

      // The file gives northing first, so values[0] becomes Y and values[1] becomes X.
      if (double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double X) && double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double Y))
      {
        return new Point3d(X, Y, 0);
      }
      else
      {
        throw new ArgumentException("Invalid coordinate format. Expected a two numbers string.");
      }
    }

    /// <summary>
    /// Converts a string of XYZ coordinates that follows odd number to even number format, separated by space into a Three-Dimensional Point.
    /// </summary>
    /// 
    /// <returns> A Three-Dimensional Point[X=values[0], Y=values[1], Z=values[2]]
    /// </returns>
    public static Point3d StringToPointXYZ(string stringXYZ)
    {
      if (string.IsNullOrWhiteSpace(stringXYZ))
      {
        throw new ArgumentException("Coordinates string cannot be empty or null.");
      }

      string trimmedString = stringXYZ.Trim();

      string[] values = trimmedString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

      if (values.Length != 3)
      {
        throw new ArgumentException("Invalid coordinate format. Expected three space-separated values.");
      }

      if (double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double X) && double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double Y) && double.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double Z))
      {
        return new Point3d(X, Y, Z);
      }
      else
      {
        throw new ArgumentException("Invalid coordinate format. Expected a three numbers string.");
      }
    }

    /// <summary>
    /// Converts a string of YXZ coordinates that follows odd number to even number format, separated by space into a Three-Dimensional Point.
    /// </summary>
    /// 
    /// <returns> A Three-Dimensional Point[X=values[1], Y=values[0], Z=values[2]]
    /// </returns>
    public static Point3d StringToPointYXZ(string stringYXZ)
    {
      if (string.IsNullOrWhiteSpace(stringYXZ))
      {
        throw new ArgumentException("Coordinates string cannot be empty or null.");
      }

      string trimmedString = stringYXZ.Trim();

      string[] values = trimmedString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

      if (values.Length != 3)
      {
        throw new ArgumentException("Invalid coordinate format. Expected three space-separated values.");
      }

      if (double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x) && double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y) && double.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double z))
      {
        return new Point3d(y, x, z);
      }
      else
      {
        throw new ArgumentException("Invalid coordinate format. Expected a three numbers string.");
      }
    }

    /// <summary>
    /// Converts a string of space-separated XY coordinate pairs into a list of points.
    /// </summary>
    /// 
    /// <returns> A list of XY coordinates in the format of Point3d.
    /// </returns>
    public static List<Point3d> StringToPointsXY(string pointsXY)
    {
      List<Point3d> outputList = new List<Point3d>();

      // Uses double.Parse, so a bad token throws FormatException, and a null input throws before
      // the even-count check. An empty string returns an empty list.
      string[] values = pointsXY.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

      if (values.Length % 2 != 0)
      {
        throw new ArgumentException("Input must contain an even number of values, with pairs of space-separated values.");
      }

      for (int i = 0; i < values.Length; i += 2)
      {
        double x = double.Parse(values[i], CultureInfo.InvariantCulture);
        double y = double.Parse(values[i + 1], CultureInfo.InvariantCulture);

        outputList.Add(new Point3d(x, y, 0));
      }

      return outputList;
    }

    /// <summary>
    /// Converts a string of space-separated YX coordinate pairs into a list of points.
    /// </summary>
    /// 
    /// <returns> A list of points in the format of Point3d with X and Y swapped back.
    /// </returns>
    public static List<Point3d> StringToPointsYX(string pointsYX)
    {
      List<Point3d> outputList = new List<Point3d>();

      string[] values = pointsYX.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

      if (values.Length % 2 != 0)
      {
        throw new ArgumentException("Input must contain an even number of values, with pairs of space-separated values.");
      }

      for (int i = 0; i < values.Length; i += 2)
      {
        // Values are read in file order (northing, easting) and swapped when the point is built,
        // so X comes from values[i + 1].
        double y = double.Parse(values[i + 1], CultureInfo.InvariantCulture);
        double x = double.Parse(values[i], CultureInfo.InvariantCulture);

        outputList.Add(new Point3d(y, x, 0));
      }

      return outputList;
    }

    /// <summary>
    /// Converts an XML curve to Rhino Geometry curve.
    /// </summary>
    /// <returns> a Rhino Geometry curve or throws an error.
    /// </returns>
    public static Curve FromXmlCurve(Point3d start, Point3d center, Point3d end, string type, string rotation)
    {
      if (type == "arc" || type == null)
      {
        try
        {
          //converts a three point arc to a center point arc with start and end angles.

          double arcRadius = center.DistanceTo(start);
          Plane cPlane = new Plane(center, Vector3d.XAxis, Vector3d.YAxis);

          Vector3d V = new Line(center, start).UnitTangent;
          Vector3d F = new Line(center, end).UnitTangent;

          Circle circle = new Circle(cPlane, arcRadius);
          Interval arcDomain = new Interval();

          // Dot and 2D cross of the start direction against the plane X axis give its angle via
          // Atan2, in the range -pi to pi; the same pattern for the end direction gives delta.
          double gP = V.X * cPlane.XAxis.X + V.Y * cPlane.XAxis.Y;
          double hP = V.Y * cPlane.XAxis.X - V.X * cPlane.XAxis.Y;
          double gamma = Math.Atan2(hP, gP);

          double gQ = F.X * cPlane.XAxis.X + F.Y * cPlane.XAxis.Y;
          double hQ = F.Y * cPlane.XAxis.X - F.X * cPlane.XAxis.Y;
          double delta = Math.Atan2(hQ, gQ);

          // Atan2 angles can put the end before the start, so XmlCurveIntervalAngle shifts one
          // bound by 2*pi to keep the interval increasing. For ccw the end angle is adjusted; for
          // cw the start angle is adjusted and the interval runs from delta up to it, so the arc
          // is built from end to start and then reversed.
          if (rotation == "ccw")
          {
            arcDomain = new Interval(gamma, XmlCurveIntervalAngle(delta, gamma));
          }
          else if (rotation == "cw")
          {
            arcDomain = new Interval(delta, XmlCurveIntervalAngle(gamma, delta));
          }
          else
          {
            throw new ArgumentException("Invalid rotation input value for converting an XmlCurve of Type Arc to Rhino Arc geometry");
          }

          Curve arcRhino = new ArcCurve(new Arc(circle, arcDomain));
          if (rotation == "cw") arcRhino.Reverse();

          return arcRhino;
        }
        catch (Exception ex)
        {
          throw new Exception("Error while converting XmlCurve to a Rhino Curve." + ex.Message);
        }
      }

      else
      {
        throw new Exception(("XmlCurve of Type '" + type + "' is not supported."));
      }
    }

    /// <summary>
    /// A helper method for validating angle for an XmlCurve of type arc.
    /// </summary>
    /// <returns> the adjusted angle in radians.
    /// </returns>
    private static double XmlCurveIntervalAngle(double angleX, double angleY)
    {
      double outputAngle;

      // Returns angleX, or angleX + 2*pi when it lies below angleY. Example: angleX = -1.0, angleY
      // = 0.5 gives 5.283. A non-negative angleX equal to angleY is returned unchanged.
      if (angleX < 0)
      {
        if (angleY < angleX)
        {
          outputAngle = angleX;
        }
        else
        {
          outputAngle = angleX + (2 * Math.PI);
        }
      }
      else if (angleX < angleY && angleX >= 0)
      {
        outputAngle = angleX + (2 * Math.PI);
      }
      else
      {
        outputAngle = angleX;
      }
      return outputAngle;
    }

    /// <summary>
    /// Creates a Rhino ArcCurve from an XML CircCurve (Tangential Arc).
    /// </summary>
    public static Curve FromXmlCircCurve(Point3d pvi, double radius, Point3d prevPVI, Point3d nextPVI)
    {
      // Calculate direction vectors of tangents going INTO and OUT OF the PVI
      Vector3d Vin = pvi - prevPVI;
      Vector3d Vout = nextPVI - pvi;

      // Extend lines far out to ensure robust intersection calculation
      Point3d pStartExtended = pvi - Vin * 100;
      Point3d pEndExtended = pvi + Vout * 100;

      // Line 1: Extends naturally into the PVI
      LineCurve line1 = new LineCurve(pStartExtended, pvi);

      // Line 2: Starts at the PVI
      LineCurve line2 = new LineCurve(pvi, pEndExtended);

      // Create the tangential Fillet (Arc)
      Arc filletArc = Curve.CreateFillet(line1, line2, radius, 0.0, 0.0);

      if (filletArc.IsValid)
      {
        return new ArcCurve(filletArc);
      }
      else
      {
        throw new InvalidOperationException($"Fillet creation failed at PVI {pvi} with radius {radius}. The tangents might be collinear or the radius is geometrically impossible for the angle.");
      }
    }

    /// <summary>
    /// Builds the fillet analytically: the tangent length is R * tan(deflection / 2). Example: R =
    /// 100 at a 90 degree deflection gives tangent points 100 units back and ahead of the PVI.
    /// </summary>
    public static Curve FromXmlCircCurveAnalytic(Point3d pvi, double radius, Point3d prevPVI, Point3d nextPVI)
    {
      Vector3d T1 = pvi - prevPVI;
      T1.Unitize();
      Vector3d T2 = nextPVI - pvi;
      T2.Unitize();
      // Find total deflection angle & tangent distance
      double dotProduct = T1 * T2;
      // Rounding can push the dot product of two unit vectors just past +/-1.
      dotProduct = Math.Max(-1.0, Math.Min(1.0, dotProduct)); // Prevent Math.Acos NaN errors due to floating points
      double deflectionAngle = Math.Acos(dotProduct);

      if (deflectionAngle < 1e-10)
      {
        throw new InvalidOperationException($"CircCurve at PVI {pvi} has zero deflection angle — the tangents are parallel/collinear.");
      }

      double tangentDist = radius * Math.Tan(deflectionAngle / 2.0);

      // Calculate the exact mathematical T_start and T_end points
      Point3d T_start = pvi - tangentDist * T1;
      Point3d T_end = pvi + tangentDist * T2;

      // Calculate the inward normal vector (perpendicular to both tangents)
      Vector3d cross = (T1.X * T2.Y - T1.Y * T2.X) >= 0
        ? new Vector3d(-T1.Y, T1.X, 0)
        : new Vector3d(T1.Y, -T1.X, 0);

      // Calculate the exact center point (P_c)
      Point3d P_c = T_start + radius * cross;

      // Calculate the exact MidPoint of the Arc (Bisecting P_c with the chord)
      Point3d chordMid = (T_start + T_end) / 2.0;
      // The midpoint of the chord lies on the ray from the center to the arc midpoint, so scaling
      // that direction to R gives a third point exactly on the circle.
      Vector3d midVector = chordMid - P_c;
      midVector.Unitize();
      Point3d arcMid = P_c + radius * midVector;

      // Create the Arc explicitly through the 3 exact points
      Arc exactArc = new Arc(T_start, arcMid, T_end);

      if (!exactArc.IsValid)
      {
        throw new InvalidOperationException($"CircCurve2 failed to build a valid arc at PVI {pvi} with radius {radius}.");
      }

      return new ArcCurve(exactArc);
    }

    /// <summary>
    /// Creates a Rhino ControlPointCurve from an XML UnsymParaCurve.
    /// </summary>
    public static Curve FromXmlUnsymParaCurve(double lengthIn, double lengthOut, Point3d pvi, Point3d prevPVI, Point3d nextPVI)
    {
      try
      {


        PolylineCurve pPoly = new PolylineCurve(new Point3d[] { prevPVI, pvi, nextPVI });

        // Offsets are taken along X only, so lengthIn and lengthOut are horizontal distances
        // (stations) from the PVI, and the polyline is treated as a profile with X as station and
        // Y as elevation.
        Point3d pI = new Point3d(pvi.X - lengthIn, pvi.Y, 0);
        Point3d pO = new Point3d(pvi.X + lengthOut, pvi.Y, 0);
        Point3d pZI = new Point3d(pvi.X - lengthIn / 2, pvi.Y, 0);
        Point3d pZO = new Point3d(pvi.X + lengthOut / 2, pvi.Y, 0);

        // A plane built from a point and the X axis has X as its normal, so each one is a vertical
        // cut at a fixed station. Cutting the PVI polyline with it yields the tangent point at
        // that station.
        Plane cutI = new Plane(pI, Vector3d.XAxis);
        Plane cutO = new Plane(pO, Vector3d.XAxis);
        Plane cutZI = new Plane(pZI, Vector3d.XAxis);
        Plane cutZO = new Plane(pZO, Vector3d.XAxis);

        var int1 = Rhino.Geometry.Intersect.Intersection.CurvePlane(pPoly, cutI, 0.0);
        var int2 = Rhino.Geometry.Intersect.Intersection.CurvePlane(pPoly, cutO, 0.0);
        var int1Z = Rhino.Geometry.Intersect.Intersection.CurvePlane(pPoly, cutZI, 0.0);
        var int2Z = Rhino.Geometry.Intersect.Intersection.CurvePlane(pPoly, cutZO, 0.0);

        Point3d pA, pB, pAz, pBz;
        // Each cut must hit the polyline at exactly one point. A station outside the polyline, or
        // a collinear overlap, fails here and becomes the wrapped exception below.
        if (
        int1 != null && int1.Count == 1 && int1[0].IsPoint &&
        int2 != null && int2.Count == 1 && int2[0].IsPoint &&
        int1Z != null && int1Z.Count == 1 && int1Z[0].IsPoint &&
        int2Z != null && int2Z.Count == 1 && int2Z[0].IsPoint)
        {
          pA = int1[0].PointA;
          pAz = int1Z[0].PointA;
          pB = int2[0].PointA;
          pBz = int2Z[0].PointA;
        }
        else
        {
          throw new ArgumentException("Input data for creating an UnsymParaCurve are invalid");
        }


        Vector3d Vin = pvi - pA;
        Vector3d Vout = pB - pvi;

        Vin.Unitize();
        Vout.Unitize();

        // These slopes divide by X, so a vertical tangent gives infinity or NaN; unlike
        // FromXmlParaCurve there is no guard against it.
        double gradeIn = Vin.Y / Vin.X;
        double gradeOut = Vout.Y / Vout.X;

        // Vertical offset from the PVI to the curve for an unsymmetric parabola, E = (g1 - g2) *
        // L1 * L2 / (2 * (L1 + L2)). Example: g1 = 0.02, g2 = -0.01, L1 = 100, L2 = 50 gives E =
        // 0.03 * 5000 / 300 = 0.5.
        double midOffset = (gradeIn - gradeOut) * (lengthIn * lengthOut) / (2 * (lengthIn + lengthOut));
        Point3d pE = new Point3d(pvi.X, pvi.Y - midOffset, 0);

        // Each half is a degree-2 control-point curve through the tangent point, the tangent
        // midpoint and pE, so both halves meet at pE below or above the PVI. The second list
        // starts at pE so the two halves can join.
        IEnumerable<Point3d> inPoints = new List<Point3d>() { pA, pAz, pE};

        List<Point3d> outPoints = new List<Point3d>();
        outPoints.Add(pE);
        outPoints.Add(pBz);
        outPoints.Add(pB);

        Curve inCurve = Curve.CreateControlPointCurve(inPoints);
        Curve outCurve = Curve.CreateControlPointCurve(outPoints);

        IEnumerable<Curve> joinedCrvs = Curve.JoinCurves(new List<Curve> { inCurve, outCurve });

        // More than one piece means the halves did not meet at pE within the join tolerance.
        if (joinedCrvs.Count() == 1)
        {
          return joinedCrvs.First();
        }
        else
        {
          throw new Exception("Failed to join ParaCuvres into UnsymParaCurve");
        }
      }
      catch (Exception ex)
      {
        throw new Exception("Error while converting XmlUnsymParaCurve to a Rhino Curve.", ex);
      }

    }

    public static Curve FromXmlParaCurve(double length, Point3d pvi, Point3d prevPVI, Point3d nextPVI)
    {
      try
      {
        double halfLength = length / 2;

        Vector3d Vin = pvi - prevPVI;
        Vector3d Vout = nextPVI - pvi;

        // Guard against vertical tangents (division by zero)
        if (Math.Abs(Vin.X) < 1e-9 || Math.Abs(Vout.X) < 1e-9)
        {
          throw new ArgumentException("Parabolic curve tangents cannot be perfectly vertical.");
        }

        // Calculate proportional run ('u') for the control points identically to the UnsymParaCurve
        double uIn = -halfLength / Vin.X;
        double uOut = halfLength / Vout.X;

        // Generate the physical Bezier control points
        Point3d PC = pvi + (uIn * Vin);
        Point3d PT = pvi + (uOut * Vout);

        // Create 3-point Bezier curve (Degree 2)
        // Rhino's CreateControlPointCurve with degree 2 and 3 points generates a single Bezier segment exactly as we need.
        return Curve.CreateControlPointCurve(new List<Point3d> { PC, pvi, PT }, 2);
      }
      catch (Exception ex)
      {
        throw new Exception("Error while converting XmlParaCurve to a Rhino Curve.", ex);
      }
    }

    public static Curve FromXmlSpiral(
        double length,
        string radiusStart,
        string radiusEnd,
        string spiType,
        string rotation,
        Point3d startPoint,
        Point3d endPoint,
        Point3d pIntersection)
    {
      // Clothoid
      if (spiType == "clothoid")
      {
        try
        {
          ValidateRadius(radiusStart, "radiusStart");
          ValidateRadius(radiusEnd, "radiusEnd");

          // 'cw' = Clockwise = Right Turn
          if (rotation == "cw")
          {
            return RhinoClothoid(
                startPoint,
                endPoint,
                pIntersection,
                RRMath.ParseRadius(radiusStart),
                RRMath.ParseRadius(radiusEnd),
                length,
                true
            );
          }
          // 'ccw' = Counter-Clockwise = Left Turn
          else if (rotation == "ccw")
          {
            return RhinoClothoid(
                startPoint,
                endPoint,
                pIntersection,
                RRMath.ParseRadius(radiusStart),
                RRMath.ParseRadius(radiusEnd),
                length,
                false
            );
          }
          else
          {
            throw new ArgumentException("Spiral Clothoid invalid rotation value of " + rotation + ".");
          }
        }
        catch (Exception ex)
        {
          throw new Exception("Error while converting XmlSpiral to a Rhino Curve." + ex.Message);
        }
      }
      // Bloss
      else if (spiType == "bloss")
      {
        try
        {
          ValidateRadius(radiusStart, "radiusStart");
          ValidateRadius(radiusEnd, "radiusEnd");

          if (rotation == "cw")
          {
            return RhinoBloss(
                startPoint,
                endPoint,
                pIntersection,
                RRMath.ParseRadius(radiusStart),
                RRMath.ParseRadius(radiusEnd),
                length,
                true
            );
          }
          else if (rotation == "ccw")
          {
            return RhinoBloss(
                startPoint,
                endPoint,
                pIntersection,
                RRMath.ParseRadius(radiusStart),
                RRMath.ParseRadius(radiusEnd),
                length,
                false
            );
          }
          else
          {
            throw new ArgumentException("Spiral Bloss invalid rotation value of " + rotation + ".");
          }
        }
        catch (Exception ex)
        {
          throw new Exception("Error while converting XmlSpiral (Bloss) to a Rhino Curve." + ex.Message);
        }
      }
      // Biquadratic
      else if (spiType == "biquadratic")
      {
        try
        {
          ValidateRadius(radiusStart, "radiusStart");
          ValidateRadius(radiusEnd, "radiusEnd");

          if (rotation == "cw")
          {
            return RhinoBiquadratic(
                startPoint,
                endPoint,
                pIntersection,
                RRMath.ParseRadius(radiusStart),
                RRMath.ParseRadius(radiusEnd),
                length,
                true
            );
          }
          else if (rotation == "ccw")
          {
            return RhinoBiquadratic(
                startPoint,
                endPoint,
                pIntersection,
                RRMath.ParseRadius(radiusStart),
                RRMath.ParseRadius(radiusEnd),
                length,
                false
            );
          }
          else
          {
            throw new ArgumentException("Spiral Biquadratic invalid rotation value of " + rotation + ".");
          }
        }
        catch (Exception ex)
        {
          throw new Exception("Error while converting XmlSpiral (Biquadratic) to a Rhino Curve." + ex.Message);
        }
      }
      else
      {
        throw new ArgumentException("Unsupported Spiral of Type '" + spiType + "' Identified (Only clothoid/bloss/biquadratic are currently supported).");
      }
    }



    private static Curve RhinoClothoid(Point3d startPoint, Point3d endPoint, Point3d pIntersection, double radiusStart, double radiusEnd, double length, bool isCwRotation)
    {
      try
      {
        ClothoidGenerator clothGen = new ClothoidGenerator();

        Vector3d startTangent = new Line(startPoint, pIntersection).UnitTangent;
        Vector3d endTangent = new Line(pIntersection, endPoint).UnitTangent;

        // The tolerance never goes below 0.001, even if the model tolerance is tighter. This needs
        // an active Rhino document.
        double absTol = Math.Max(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, 0.001);
        List<Point3d> points = new List<Point3d>();
        int bins = 21;
        int maxBins = 200;

        Curve curve;
        // Resamples with 5 more points per pass, from 21 up to about 200, until the interpolated
        // length is within tolerance of the stated length. If it never reaches that, the last
        // attempt is used anyway.
        do
        {
          points = clothGen.GeneratePoints(startPoint, pIntersection, length, radiusStart, radiusEnd, bins, isCwRotation);
          curve = Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Uniform, startTangent, endTangent);
          bins += 5;
        }
        while (!(Math.Abs(curve.GetLength() - length) <= absTol) && bins <= maxBins);

        // Preserve the start and end points exactly
        if (points.Count > 1)
        {
          points[0] = startPoint;
          points[points.Count - 1] = endPoint;
        }

        return Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Uniform, startTangent, endTangent);
      }
      catch (Exception ex)
      {
        throw new Exception("Error while generating Rhino curve for XmlSpiral." + ex.Message);
      }
    }

    private static Curve RhinoBloss(Point3d startPoint, Point3d endPoint, Point3d pIntersection, double radiusStart, double radiusEnd, double length, bool isCwRotation)
    {
      try
      {
        BlossGenerator blossGen = new BlossGenerator();
        Vector3d startTangent = new Line(startPoint, pIntersection).UnitTangent;
        Vector3d endTangent = new Line(pIntersection, endPoint).UnitTangent;

        double absTol = Math.Max(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, 0.001);
        List<Point3d> points = new List<Point3d>();
        int bins = 21;
        int maxBins = 200;

        Curve curve;
        do
        {
          points = blossGen.GeneratePoints(startPoint, pIntersection, length, radiusStart, radiusEnd, bins, isCwRotation);
          curve = Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Uniform, startTangent, endTangent);
          bins += 5;
        }
        while (!(Math.Abs(curve.GetLength() - length) <= absTol) && bins <= maxBins);

        if (points.Count > 1)
        {
          points[0] = startPoint;
          points[points.Count - 1] = endPoint;
        }

        return Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Uniform, startTangent, endTangent);
      }
      catch (Exception ex)
      {
        throw new Exception("Error while generating Rhino curve for XmlSpiral (Bloss). " + ex.Message);
      }
    }

    private static Curve RhinoBiquadratic(Point3d startPoint, Point3d endPoint, Point3d pIntersection, double radiusStart, double radiusEnd, double length, bool isCwRotation)
    {
      try
      {
        BiquadraticGenerator biquadGen = new BiquadraticGenerator();
        Vector3d startTangent = new Line(startPoint, pIntersection).UnitTangent;
        Vector3d endTangent = new Line(pIntersection, endPoint).UnitTangent;

        double absTol = Math.Max(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, 0.001);
        List<Point3d> points = new List<Point3d>();
        int bins = 21;
        int maxBins = 200;

        Curve curve;
        do
        {
          points = biquadGen.GeneratePoints(startPoint, pIntersection, length, radiusStart, radiusEnd, bins, isCwRotation);
          curve = Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Uniform, startTangent, endTangent);
          bins += 5;
        }
        while (!(Math.Abs(curve.GetLength() - length) <= absTol) && bins <= maxBins);

        if (points.Count > 1)
        {
          points[0] = startPoint;
          points[points.Count - 1] = endPoint;
        }

        return Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Uniform, startTangent, endTangent);
      }
      catch (Exception ex)
      {
        throw new Exception("Error while generating Rhino curve for XmlSpiral (Biquadratic). " + ex.Message);
      }
    }

    //input validation methods
    private static string ValidateRadius(string value, string paramName)
    {
      // Only the exact text "INF" is accepted as infinite; anything else must parse as a double.
      // The string itself is returned unchanged for parsing later.
      if (value == "INF")
      {
        return value;
      }
      if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double _))
      {
        return value;
      }

      throw new ArgumentException("Invalid " + paramName + " value for Spiral Clothoid. It must be 'INF' or a valid number string.");
    }
  }
}
