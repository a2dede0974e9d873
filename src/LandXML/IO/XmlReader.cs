/*
 * Loads a LandXML file into memory and exposes its unit settings, its alignments and its surfaces.
 * The constructor parses the file once, reads the default namespace and the first child of
 * <Units>, and throws if any of these is missing. The two properties build their results lazily
 * from that parsed root and cache them. Each entry is wrapped in a checker that holds either the
 * parsed object or an error message, so one bad alignment, profile or surface does not stop the
 * others. Geometry is built by XmlGeometryReader, and its warnings are passed to the parent
 * Grasshopper component as runtime messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Grasshopper.Kernel;
using Roadrunner.LandXML.Types;
using Rhino.Geometry;

namespace Roadrunner.LandXML.IO;

public class XmlReader
{
    /// <summary>
    /// May be null: the warning lambdas use ?. on it, so with no parent the geometry warnings are
    /// simply dropped.
    /// </summary>
    private readonly GH_Component _parentComponent;
    /// <summary>
    /// Root of the parsed document, held for the reader's lifetime; both lazy properties query it
    /// instead of reopening the file.
    /// </summary>
    private readonly XElement _fileXElement;

    // for each alignment in the LXml files, store here
    private List<LXmlAlignmentChecker> _alignmentsChecker;

    // for each surface in the LXml files, store here
    private List<LXmlSurfaceChecker> _surfacesChecker;

    /// <summary>
    /// Default namespace of the root; every element lookup prefixes it, so files that declare a
    /// default xmlns still match "Units", "Alignments" and the rest.
    /// </summary>
    public XNamespace Namespace { get; private set; }
    public string UnitSystem { get; private set; }
    public string UnitFormat { get; private set; }
    public string FilePath { get; private set; }

    public XmlReader(string filePath, GH_Component parent)
    {
        _parentComponent = parent;

        // This check sits outside the try, so the FileNotFoundException reaches the caller
        // unwrapped rather than being caught by the generic handler below.
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("LandXML file does not exist.",
                filePath);
        }

        try
        {
            _fileXElement = XElement.Load(filePath);

            Namespace = _fileXElement.GetDefaultNamespace();

            var unitsElement = _fileXElement.Element(Namespace + "Units");
            if (unitsElement == null)
            {
                throw new InvalidOperationException(
                    $"LandXML file '{filePath}' is missing the required <Units> block.");
            }

            // Only the first child of <Units> is read. For example, <Metric linearUnit="meter">
            // gives UnitSystem "Metric" and UnitFormat "meter".
            var unitSystemElement = unitsElement.Elements().FirstOrDefault();
            if (unitSystemElement == null)
            {
                throw new InvalidOperationException(
                    $"The <Units> block in '{filePath}' is empty.");
            }

            var linearUnitAttribute = unitSystemElement.Attribute("linearUnit");
            if (linearUnitAttribute == null)
            {
                throw new InvalidOperationException(
                    $"The <{unitSystemElement.Name.LocalName}> element in '{filePath}' is missing the required 'linearUnit' attribute.");
            }


            UnitSystem = unitSystemElement.Name.LocalName; 
            UnitFormat = linearUnitAttribute.Value;

            // FilePath is assigned only after every check passes; the error messages built later
            // in the properties rely on it.
            FilePath = filePath;
        }
        catch (XmlException ex)
        {
            // Catch order matters: parse errors from Load and the InvalidOperationExceptions
            // thrown above keep their types and gain a file-specific prefix, and anything else is
            // wrapped in a plain Exception.
            throw new XmlException(
                $"Error loading '{filePath}'. Invalid XML format. {ex.Message}", ex);
        }
        catch (InvalidOperationException ex)
        {
            throw new InvalidOperationException(
                $"Error parsing required blocks from '{filePath}'. {ex.Message}", ex);
        }
        catch (Exception ex)
        {
            throw new Exception(
                $"An unexpected error occurred while loading XML from '{filePath}'.", ex);
        }
    }

    /// <summary>
    /// On the first successful read, parses every child of &lt;Alignments&gt; into one checker
    /// entry, in document order, and caches the list.
    /// </summary>
    public List<LXmlAlignmentChecker> AlignmentsChecker
    {
        get
        {
            // The cache is set only when an <Alignments> block with children exists, so a file
            // without one re-queries the XML on every access and returns null each time.
            if (_alignmentsChecker != null) return _alignmentsChecker;

            var alignmentsElement = _fileXElement.Element(Namespace + "Alignments");

            // Return null if <Alignments> block or its children don't exist, but no need to flag an exception.
            if (alignmentsElement == null || !alignmentsElement.Elements().Any()) return null;

            var lXmlAlignmentsList = new List<LXmlAlignmentChecker>();
            // Every child is treated as an alignment whatever its element name; failures inside
            // the try become error entries through the catch below.
            foreach (var alignmentElement in alignmentsElement.Elements())
            {
                try
                {
                    // The fallback name is only used in messages; a missing name still throws just
                    // below.
                    var alignmentNameForErrors = alignmentElement.Attribute("name")?.Value ?? "[Unnamed Alignment]";

                    var nameAttribute = alignmentElement.Attribute("name");
                    var lengthAttribute = alignmentElement.Attribute("length");
                    var staStartAttribute = alignmentElement.Attribute("staStart");

                    if (nameAttribute == null)
                        throw new ArgumentException("Found an <Alignment> with no 'name' attribute.");
                    if (lengthAttribute == null)
                        throw new ArgumentException(
                            $"Alignment '{alignmentNameForErrors}' is missing its 'length' attribute.");
                    if (staStartAttribute == null)
                        throw new ArgumentException(
                            $"Alignment '{alignmentNameForErrors}' is missing its 'staStart' attribute.");


                    var lXmlAlignment = new LXmlAlignment
                    {
                        Name = nameAttribute.Value
                    };

                    // The explicit XAttribute-to-double cast parses culture-invariantly and throws
                    // on non-numeric text, which the outer catch turns into an error entry.
                    lXmlAlignment.Length = (double)lengthAttribute;

                    // CoordGeom
                    var coordGeomElement = alignmentElement.Element(Namespace + "CoordGeom");

                    // AlignPIs currently not supported
                    if (alignmentElement.Element(Namespace + "AlignPIs") != null)
                    {
                        // The AlignPIs test runs before the CoordGeom test, so an alignment that
                        // has both is still reported as unsupported.
                        lXmlAlignmentsList.Add(new LXmlAlignmentChecker(null,
                            $"AlignPIs Geometry is currently not supported. Alignment: '{lXmlAlignment.Name}' in file: '{FilePath}'"));
                        continue;
                    }

                    // if there's no CoordGeom, flag error, continue to next item
                    if (coordGeomElement == null)
                    {
                        lXmlAlignmentsList.Add(new LXmlAlignmentChecker(null,
                            $"CoordGeom definition not available for Alignment: '{lXmlAlignment.Name}' in file: '{FilePath}'"));
                        continue;
                    }

                    // The station range runs from staStart to staStart plus length, e.g. staStart
                    // 1000 and length 250 give 1000 to 1250.
                    var start = (double)staStartAttribute;
                    lXmlAlignment.StartEndStation =
                        new Interval(start, start + lXmlAlignment.Length);

                    // 2d geometry
                    Action<GH_RuntimeMessageLevel, string> onGeometryWarning = (level, message) =>
                    {
                        _parentComponent?.AddRuntimeMessage(level, message);
                    };
                    var (geometry, segments) =
                        XmlGeometryReader.GetAlignmentGeometry(coordGeomElement, Namespace, onGeometryWarning,
                            start);

                    // The curve's parameter range is set to the same station interval. A null
                    // geometry would throw here and be recorded as this alignment's error.
                    geometry.Domain = new Interval(start, start + lXmlAlignment.Length);

                    lXmlAlignment.Curve2d = geometry;
                    lXmlAlignment.Segments = segments;

                    // StaEqns
                    var staEquationElements = alignmentElement.Elements(Namespace + "StaEquation").ToList();
                    if (staEquationElements.Count > 0)
                    {
                        var staEquations = new List<StaEquation>();
                        foreach (var element in staEquationElements)
                        {
                            var staAheadAttribute = element.Attribute("staAhead");
                            var staInternalAttribute = element.Attribute("staInternal");

                            // Equations lacking staAhead or staInternal are skipped without any
                            // message.
                            if (staAheadAttribute != null && staInternalAttribute != null)
                            {
                                var staBackAttribute = element.Attribute("staBack");
                                double? staBackValue = staBackAttribute != null ? (double?)staBackAttribute : null;
                                var staIncrementAttribute = element.Attribute("staIncrement");
                                // Direction defaults to increasing; only the exact, case-sensitive
                                // value "decreasing" makes it false.
                                var isIncreasing = staIncrementAttribute == null ||
                                                   staIncrementAttribute.Value != "decreasing";
                                staEquations.Add(new StaEquation(
                                    (double)staAheadAttribute,
                                    (double)staInternalAttribute,
                                    staBackValue,
                                    isIncreasing
                                ));
                            }
                        }

                        // Null rather than an empty list when every equation was skipped.
                        lXmlAlignment.StaEquations = staEquations.Count > 0 ? staEquations : null;
                    }

                    // Alignment profiles
                    var profilesElement = alignmentElement.Element(Namespace + "Profile");

                    // Only the first <Profile> element is read; each of its children becomes one
                    // profile entry.
                    if (profilesElement != null && profilesElement.Elements().Any())
                    {
                        var lXmlProfilesList = new List<LXmlProfileChecker>();
                        foreach (var profileElement in profilesElement.Elements())
                        {
                            // The per-profile try keeps a failing profile from discarding the
                            // whole alignment; it becomes an error entry instead.
                            try
                            {
                                // NOTE: Two optional attributes exist - "name" and "desc". desc is optional, but name is used as the anchor for each profile.
                                var lXmlProfile = new LXmlProfile();

                                // name attribute
                                lXmlProfile.Name = (string)profileElement.Attribute("name") ?? "[Unnamed Profile]";

                                // geometry
                                Curve profileGeom = null;
                                // Only the local name is compared, so the namespace prefix of
                                // ProfAlign or ProfSurf does not matter.
                                if (profileElement.Name.LocalName == "ProfAlign")
                                {
                                    profileGeom = XmlGeometryReader
                                        .GetProfileAlignGeometry(profileElement, onGeometryWarning);
                                }
                                else if (profileElement.Name.LocalName == "ProfSurf")
                                {
                                    profileGeom = XmlGeometryReader.GetProfileSurfGeometry(profileElement, Namespace);
                                }
                                else
                                {
                                    lXmlProfilesList.Add(new LXmlProfileChecker(null,
                                        $"Invalid profile geometry definition '{profileElement.Name.LocalName}' " +
                                        $"encountered for Alignment: '{lXmlAlignment.Name}' in file: '{FilePath}'"));
                                    continue;
                                }

                                // rotate it by 90 degree at origin, so it is lined up with buildings and surface
                                var profilePlane = new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.ZAxis);

                                var rotationXform = Transform.PlaneToPlane(Plane.WorldXY, profilePlane);
                                profileGeom.Transform(rotationXform);

                                // X is unchanged by the rotation, so the endpoint X values still
                                // give the profile's station range; they must be read before the
                                // domain is rescaled.
                                lXmlProfile.StartEndStation = new Interval(profileGeom.PointAtStart.X,
                                    profileGeom.PointAtEnd.X);

                                // normalize the curve domain to 0-1
                                profileGeom.Domain = new Interval(0, 1);

                                lXmlProfile.Curve2d = profileGeom;

                                // A successful profile carries no message; failures carry a null
                                // profile and the message.
                                lXmlProfilesList.Add(new LXmlProfileChecker(lXmlProfile, null));
                            }
                            catch (Exception ex)
                            {
                                lXmlProfilesList.Add(new LXmlProfileChecker(null, ex.Message));
                            }
                        }

                        lXmlAlignment.ProfilesChecker = lXmlProfilesList;
                    }
                    else
                    {
                        // Null, not an empty list, marks an alignment with no profile entries.
                        lXmlAlignment.ProfilesChecker = null;
                    }

                    // all good if we reach this point in the try block, so flag a successful check and the alignment object
                    lXmlAlignmentsList.Add(new LXmlAlignmentChecker(lXmlAlignment, null));
                }
                catch (Exception ex)
                {
                    // Any exception thrown for this alignment, including failed numeric casts or a
                    // failure in the geometry reader, becomes an entry with a null alignment and
                    // the exception's message.
                    lXmlAlignmentsList.Add(new LXmlAlignmentChecker(null, ex.Message));
                }
            }

            // finally assign lists to member variable
            _alignmentsChecker = lXmlAlignmentsList;

            return _alignmentsChecker;
        }
    }

    /// <summary>
    /// Same lazy, cached pattern as AlignmentsChecker: one checker per child of &lt;Surfaces&gt;,
    /// or null without caching when the block is absent or empty.
    /// </summary>
    public List<LXmlSurfaceChecker> SurfacesChecker
    {
        get
        {
            if (_surfacesChecker != null) return _surfacesChecker;

            var surfacesElement = _fileXElement.Element(Namespace + "Surfaces");

            // Return null if <Surfaces> block or its children don't exist, but no need to flag an exception.
            if (surfacesElement == null || !surfacesElement.Elements().Any()) return null;

            var lXmlSurfacesList = new List<LXmlSurfaceChecker>();

            foreach (var surface in surfacesElement.Elements())
            {
                try
                {
                    // The name is read twice with the same fallback: once for messages here, and
                    // again below for the surface itself.
                    var surfaceNameForErrors = (string)surface.Attribute("name") ?? "[Unnamed Surface]";
                    var lXmlSurface = new LXmlSurface();

                    var definitionElem = surface.Element(Namespace + "Definition");

                    // if there is no definition element for the surface, flag an error
                    if (definitionElem == null)
                    {
                        // A surface without <Definition> yields an error entry and processing
                        // moves on to the next surface.
                        lXmlSurfacesList.Add(new LXmlSurfaceChecker(null,
                            $"Couldn't find <Definition> for Surface: '{surfaceNameForErrors}' in file: '{FilePath}'"));
                        continue;
                    }

                    lXmlSurface.Name = (string)surface.Attribute("name") ?? "[Unnamed Surface]";

                    Action<GH_RuntimeMessageLevel, string> onGeometryWarning = (level, message) =>
                    {
                        _parentComponent?.AddRuntimeMessage(level, message);
                    };

                    // The mesh is built only from the <Definition> element; warnings go to the
                    // parent component, and exceptions become this surface's error entry.
                    lXmlSurface.RhinoMesh = XmlGeometryReader.GetSurfaceGeometry(definitionElem, Namespace, onGeometryWarning);

                    lXmlSurfacesList.Add(new LXmlSurfaceChecker(lXmlSurface, null));
                }
                catch (Exception ex)
                {
                    lXmlSurfacesList.Add(new LXmlSurfaceChecker(null, ex.Message));
                }
            }

            // Cached only after the whole loop finishes, so a later access returns the same list
            // instance.
            _surfacesChecker = lXmlSurfacesList;

            return _surfacesChecker;
        }
    }
}
