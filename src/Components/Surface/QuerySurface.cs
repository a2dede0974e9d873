/*
 * Reads LandXML files given as a tree of paths and outputs their surfaces as Rhino meshes,
 * together with surface names and each file's unit format. For every path item it builds a
 * sub-branch by appending the item index to the input path. Names and meshes for that file go into
 * this sub-branch, while the file's unit string goes into the input branch itself, so unit i lines
 * up with sub-branch i. Each failure appends null placeholders instead of skipping, which keeps
 * the three outputs aligned. The Rhino document's unit name is compared with each file's unit, and
 * a mismatch is reported once per solve.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Roadrunner.LandXML.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Roadrunner.Components.Surface
{
    public class QuerySurface : GH_Component
    {
        public QuerySurface()
            : base(
                  "Query Surface",
                  "SrfQuery",
                  "Read Surface information from a LandXML file path and convert it to a Rhino mesh",
                  "Roadrunner",
                  "Surface"
            )
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // A Param_FilePath with list access is registered so the input carries an .xml file
            // filter; each branch may hold several paths.
            var p = new Param_FilePath
            {
                Name = "FilePath",
                NickName = "P",
                Description = "Path to the LandXML (.xml) file.",
                Access = GH_ParamAccess.list,
                FileFilter = "LandXML files (*.xml)|*.xml"
            };
            pManager.AddParameter(p);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "LXml Surface name", GH_ParamAccess.list);
            pManager.AddMeshParameter("Mesh", "M", "Mesh Geometry respective to each LXml Surface", GH_ParamAccess.list);
            pManager.AddTextParameter("FileUnits", "U", "Unit format respective to each input LandXML file", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_String> pathTree;

            if (!DA.GetDataTree(0, out pathTree))
                return;

            GH_Structure<GH_String> surfaceNameTree = new GH_Structure<GH_String>();
            GH_Structure<GH_Mesh> meshTree = new GH_Structure<GH_Mesh>();
            GH_Structure<GH_String> fileUnitsTree = new GH_Structure<GH_String>();

            // Read once before the loop and compared as plain text with each file's unit string,
            // so any difference in spelling counts as a mismatch.
            string docUnit = RhinoDoc.ActiveDoc.GetUnitSystemName(true, false, true, false);
            bool oneTimeMessage = false;

            for (int b = 0; b < pathTree.Paths.Count; b++)
            {
                GH_Path path = pathTree.Paths[b];
                IList filePaths = pathTree.get_Branch(path);

                for (int i = 0; i < filePaths.Count; i++)
                {
                    var filePath = (filePaths[i] as GH_String)?.Value;
                    // Example: the third path in branch {0} gives sub-branch {0;2} for its names
                    // and meshes, while its unit goes into {0}.
                    var newPath = path.AppendElement(i);

                    if (string.IsNullOrEmpty(filePath))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A file path is null or empty.");
                        // The unit placeholder goes to the parent path and the name and mesh
                        // placeholders to the sub-branch, matching where successful results land.
                        fileUnitsTree.Append(null, path);
                        surfaceNameTree.Append(null, newPath);
                        meshTree.Append(null, newPath);
                        continue;
                    }

                    XmlReader reader;
                    try
                    {
                        // The XmlReader here is the Roadrunner.LandXML.IO type and receives this
                        // component; an exception from its constructor is caught, so one
                        // unreadable file still lets the remaining paths load.
                        reader = new XmlReader(filePath, this);
                    }
                    catch (Exception e)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                        fileUnitsTree.Append(null, path);
                        surfaceNameTree.Append(null, newPath);
                        meshTree.Append(null, newPath);
                        continue;
                    }

                    var unitGoo = new GH_String(reader.UnitFormat);
                    fileUnitsTree.Append(unitGoo, path);

                    // Check if XML unit differs from Rhino unit format
                    if (!oneTimeMessage && unitGoo.Value != null && unitGoo.Value != docUnit)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"One or more LandXML file is using a different unit format (e.g., '{unitGoo.Value}') from the Rhino document ('{docUnit}').");
                        oneTimeMessage = true;
                    }

                    var surfaces = reader.SurfacesChecker;
                    // A file with no surfaces still gets one null name and one null mesh, so its
                    // sub-branch exists in both outputs.
                    if (surfaces == null || !surfaces.Any())
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"'{filePath}' does not contain Surfaces.");
                        surfaceNameTree.Append(null, newPath);
                        meshTree.Append(null, newPath);
                        continue;
                    }

                    foreach (var surf in surfaces)
                    {
                        // A surface that failed to load keeps its slot with nulls, so names and
                        // meshes stay index-matched with the file's surface list.
                        if (surf.Surface == null)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, surf.ErrorMessage);
                            surfaceNameTree.Append(null, newPath);
                            meshTree.Append(null, newPath);
                            continue;
                        }

                        surfaceNameTree.Append(new GH_String(surf.Surface.Name), newPath);
                        meshTree.Append(new GH_Mesh(surf.Surface.RhinoMesh), newPath);
                    }
                }
            }
            DA.SetDataTree(0, surfaceNameTree);
            DA.SetDataTree(1, meshTree);
            DA.SetDataTree(2, fileUnitsTree);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Resource.Comp_QuerySurface;

        public override Guid ComponentGuid => new Guid("e4dd261e-eadd-4e34-b4ed-fd2cc0c8c694");
    }
}
