/*
 * Writes a list of Rhino meshes into one LandXML file on disk while the Run toggle is true.
 * SolveInstance reads all inputs and stays idle with a remark while Run is false. Otherwise it
 * validates the folder, the file name and the meshes, builds the target path and applies the
 * Overwrite flag. Each mesh becomes a surface element through XmlGeometryWriter.MeshToXElement,
 * the elements are wrapped by LXmlSurface and written by CreateLXml. The full path is output on
 * success and also when an existing file is left untouched.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Roadrunner.LandXML.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Roadrunner.Components.Surface
{
    public class ExportSurface : GH_Component
    {
        public ExportSurface()
            : base(
                  "Export LXmlSurface",
                  "SrfExport",
                  "Creates and exports a LandXML file from a list of Rhino Meshes.",
                  "Roadrunner",
                  "Surface"
            )
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "R",
                "Set to true to write the file to disk.", GH_ParamAccess.item, false);

            pManager.AddBooleanParameter("Overwrite", "O",
                "If true, will overwrite an existing file at the same path. If false, it will not write the file if it already exists.", GH_ParamAccess.item, false);

            pManager.AddTextParameter("Folder Path", "Dir",
                "The folder where the LandXML file will be saved.", GH_ParamAccess.item);

            pManager.AddTextParameter("File Name", "FN",
                "The name of the file to create (without extension).", GH_ParamAccess.item);

            pManager.AddTextParameter("Surface Name", "N",
                "The base name for the surfaces inside the XML file.", GH_ParamAccess.item);

            pManager.AddMeshParameter("Mesh", "M",
                "A list of meshes to be exported as surfaces.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "P",
                "The full path to the exported LandXML file.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare local variables and initialize them
            bool run = false;
            bool overwrite = false;
            string directory = "";
            string fileName = "";
            string surfaceName = "";
            var meshes = new List<Mesh>();

            // Assign input data
            DA.GetData(0, ref run);
            // Run and Overwrite keep their false defaults if no value arrives, so their read
            // results are not checked; the four later inputs are required.
            DA.GetData(1, ref overwrite);
            if (!DA.GetData(2, ref directory)) return;
            if (!DA.GetData(3, ref fileName)) return;
            if (!DA.GetData(4, ref surfaceName)) return;
            if (!DA.GetDataList(5, meshes)) return;

            // Abort the solution if the Run toggle is false
            if (!run)
            {
                // Use Remark to indicate the component is intentionally idle, not erroring
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Run is set to false. File will not be written.");
                // Validation comes after the Run check, so a bad folder, name or mesh list
                // produces no message until Run is switched on.
                return;
            }

            // Validate inputs
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The provided Folder Path is invalid or does not exist.");
                return;
            }

            // The emptiness test runs on the raw name; the cleanup below replaces each invalid
            // file name character with one underscore, so a name made only of invalid characters
            // still passes and becomes underscores.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "File Name cannot be empty.");
                return;
            }

            // Clean the filename of invalid characters
            fileName = string.Join("_", fileName.Split(Path.GetInvalidFileNameChars()));

            // A single null mesh rejects the whole list rather than being skipped.
            if (meshes.Count == 0 || meshes.Contains(null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input Mesh list is empty or contains null items.");
                return;
            }

            // Construct the full file path
            // The name is taken whole, dots included; only a given .xml is not added twice.
            string path = Path.Combine(directory, fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ".xml");

            // Check for existing file and overwrite flag
            if (!overwrite && File.Exists(path))
            {
                // Nothing is written here, yet the path is still output, so downstream components
                // can read the file that already exists.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"File already exists and Overwrite is false. File not written to: {path}");
                DA.SetData(0, path); // Still output the path as a reference
                return;
            }

            try
            {
                var surfaceElements = new List<XElement>();
                for (int i = 0; i < meshes.Count; i++)
                {
                    // With more than one mesh each surface name gets a three-digit, one-based
                    // suffix, e.g. base name Ground gives Ground_001, Ground_002; a single mesh
                    // keeps the base name unchanged.
                    string name = meshes.Count > 1 ? $"{surfaceName}_{(i + 1):D3}" : surfaceName;
                    surfaceElements.Add(XmlGeometryWriter.MeshToXElement(name, meshes[i]));
                }

                // All surface elements go into a single LXmlSurface call and a single file write.
                var surfaces = XmlGeometryWriter.LXmlSurface(surfaceElements);
                XmlGeometryWriter.CreateLXml(path, surfaces);

                DA.SetData(0, path);
            }
            catch (Exception ex)
            {
                // Any exception from building or writing the XML becomes a warning and leaves the
                // path output unset, which tells a failed write apart from a skipped one.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to write LandXML file: " + ex.Message);
                return;
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Resource.Comp_ExportSurface;

        public override Guid ComponentGuid => new Guid("3496efb2-943c-4486-a09b-31e08b63ac2a");
    }
}
