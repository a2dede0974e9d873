/*
 * Builds LandXML 1.2 content from Rhino meshes and writes it to a file. MeshToXElement turns one
 * mesh into a Surface element holding its points and faces, LXmlSurface gathers such elements
 * under a Surfaces element, and CreateLXml wraps a given element in a LandXML root with units and
 * application data and saves it. Every element is created in the shared Namespace, so the document
 * stays in one namespace.
 */
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Roadrunner.LandXML.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Roadrunner.LandXML.Geometry
{
    public static class XmlGeometryWriter
    {
        /// <summary>
        /// Shared by every element this class builds, including the root written by CreateLXml.
        /// </summary>
        public static XNamespace Namespace = "http://www.landxml.org/schema/LandXML-1.2";

        public static void CreateLXml(string filepath, XElement xElement)
        {

            XNamespace xsiNs = "http://www.w3.org/2001/XMLSchema-instance";

            // Root attributes declare the default and XML Schema instance namespaces and the
            // schema location; date and time come from the local clock, formatted with the
            // invariant culture.
            XElement landXmlElement = new XElement(Namespace + "LandXML",
                new XAttribute("xmlns", Namespace),
                new XAttribute(XNamespace.Xmlns + "xsi", xsiNs),
                new XAttribute(xsiNs + "schemaLocation", "http://www.landxml.org/schema/LandXML-1.2 http://www.landxml.org/schema/LandXML-1.2/LandXML-1.2.xsd"),
                new XAttribute("date", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                new XAttribute("time", DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture)),
                new XAttribute("version", "1.2"),
                new XAttribute("language", "English"),
                new XAttribute("readOnly", "false"));

            // The unit system element's name and its attributes are read from XmlUnits when the
            // file is written.
            XElement unitsElement =
                new XElement(Namespace + "Units",
                    new XElement(Namespace + XmlUnits.UnitSystem,
                        new XAttribute("areaUnit", XmlUnits.AreaUnit),
                        new XAttribute("linearUnit", XmlUnits.LinearUnit),
                        new XAttribute("volumeUnit", XmlUnits.VolumeUnit),
                        new XAttribute("temperatureUnit", XmlUnits.TemperatureUnit),
                        new XAttribute("pressureUnit", XmlUnits.PressureUnit)
                )  
            );

            landXmlElement.Add(unitsElement);
            
            XElement appElement = new XElement(Namespace + "Application",
                        new XAttribute("name", "GH-Roadrunner"),
                        new XAttribute("timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture))
                );
            landXmlElement.Add(appElement);

            // The caller's element, for example the Surfaces element from LXmlSurface, follows
            // Units and Application in the root.
            landXmlElement.Add(xElement);

            // Create a new XDocument and add the root element
            XDocument doc = new XDocument(landXmlElement);

            // Save the XDocument to a file
            doc.Save(filepath);
        }

        /// <summary>
        /// Precondition: the mesh has at least one face and all faces of one kind, triangles or
        /// quads. The mesh passed in is modified, since its vertices are switched to double
        /// precision, merged and culled before being written.
        /// </summary>
        public static XElement MeshToXElement(string srfName, Mesh mesh)
        {
            try
            {
                // Get ALL vertices and faces 
                MeshFaceList mFaceList = mesh.Faces;

                string surfType;

                // No quads means a triangle-only mesh, written as a TIN; no triangles means a
                // quad-only mesh, written as a grid; a mixed or faceless mesh falls through to the
                // exception.
                if (mFaceList.Count >= 1 && mFaceList.QuadCount == 0)
                {
                    surfType = "TIN";
                }
                else if(mFaceList.Count >= 1 && mFaceList.TriangleCount == 0)
                {
                    surfType = "grid";
                }
                else
                {
                    throw new ArgumentException("Each input mesh should have either Triangular OR Quad faces");
                }

                /* Landxml Surface element  */
                XElement sElem = new XElement(Namespace + "Surface",
                    new XAttribute("name", srfName),
                    new XAttribute("desc", "Description")
                );

                XElement defElem = new XElement(Namespace + "Definition",
                    new XAttribute("surfType", surfType)
                    );

                XElement pElem = new XElement(Namespace + "Pnts");

                // Switching to double precision before reading keeps the written coordinates at
                // full precision.
                mesh.Vertices.UseDoublePrecisionVertices = true;
                MeshVertexList mVerList = mesh.Vertices;

                // Making sure there are no duplicate or unused points 
                mVerList.CombineIdentical(true, true);
                mVerList.CullUnused();

                // Get all points 
                Point3d[] pointCloud = mVerList.ToPoint3dArray();

                // Because combining and culling ran before ToPoint3dArray, index i is the same
                // vertex index the faces below use, so point id i matches the face lines.
                for (int i = 0; i < pointCloud.Length; i++)
                {
                    Point3d pt = pointCloud[i];
                    // LandXML point text is northing, easting, elevation, so Y is written before
                    // X, in the invariant number format the reader expects.
                    XElement pe = new XElement(Namespace + "P",
                        new XAttribute("id", i),
                        string.Join(" ", new List<string> { pt.Y.ToString(CultureInfo.InvariantCulture), pt.X.ToString(CultureInfo.InvariantCulture), pt.Z.ToString(CultureInfo.InvariantCulture) })
                        );

                    pElem.Add(pe);
                }

                XElement fElem = new XElement(Namespace + "Faces");

                foreach (MeshFace meshFace in mFaceList)
                {
                    XElement f = null;

                    // TIN faces write three vertex indices A, B, C; grid faces write four, adding
                    // D.
                    if(surfType == "TIN") 
                    {
                        f = new XElement(Namespace + "F", string.Join(" ", new List<string> { meshFace.A.ToString(), meshFace.B.ToString(), meshFace.C.ToString() }));
                    }
                    else if (surfType == "grid")
                    {
                        f = new XElement(Namespace + "F", string.Join(" ", new List<string> { meshFace.A.ToString(), meshFace.B.ToString(), meshFace.C.ToString(), meshFace.D.ToString() }));
                    }
                    
                    fElem.Add(f);
                }

                // Add data 
                defElem.Add(pElem);
                defElem.Add(fElem);

                // Add surface data 
                sElem.Add(defElem);
                return sElem;
            }
            catch (System.Exception e)
            {
                // Any failure, including the mixed-face case, reaches the caller as an
                // ArgumentException carrying only the original message.
                throw new ArgumentException(e.Message);
            }
        }

        /// <summary>
        /// Wraps the given Surface elements, in list order, in one Surfaces element; an empty list
        /// yields an empty Surfaces element.
        /// </summary>
        public static XElement LXmlSurface(List<XElement> xSurfaceList)
        {
            // Add surface elements
            XElement surfaceElement = new XElement(Namespace + "Surfaces");

            foreach (XElement xsurface in xSurfaceList)
            {
                surfaceElement.Add(xsurface);
            }

            return surfaceElement;
        }
    }       

}
