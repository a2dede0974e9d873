/*
 * Reads a tree of LandXML file paths and returns four trees: alignments, their internal station
 * intervals, their profiles and each file's unit name. The input item p on branch {b} maps to the
 * path {b;p}, and alignment v of that file maps to {b;p;v}, where its profiles are appended as a
 * list. An unreadable file, a file without alignments or a failed alignment each get null
 * placeholders at the matching path, so the alignment, station and profile trees keep aligned
 * paths. The file's unit string is compared with the Rhino document's, and a mismatch warns at
 * most once per solve.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Roadrunner.LandXML.IO;
using Roadrunner.Parameters;
using Roadrunner.LandXML.Types;

namespace Roadrunner.Components.Alignment;

public class QueryAlignment : GH_Component
{
    public QueryAlignment()
        : base(
            "Query Alignment",
            "AlnQuery",
            "Read Alignment information from a LandXML file path and convert it to a Roadrunner Alignment",
            "Roadrunner",
            "Alignment"
        ) { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // Tree access makes the component run once over the whole input tree instead of once per
        // item.
        var filePath = new Grasshopper.Kernel.Parameters.Param_FilePath
        {
            Name = "FilePath",
            NickName = "P",
            Description = "Path to the LandXML (.xml) file.",
            Access = GH_ParamAccess.tree,
            FileFilter = "LandXML files (*.xml)|*.xml",
        };
        pManager.AddParameter(filePath);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddParameter(
            new RoadrunnerLXmlAlignment(),
            "Roadrunner Alignment",
            "RRA",
            "A Roadrunner Alignment Object storing alignment's information and geometry",
            GH_ParamAccess.tree
        );
        pManager.AddIntervalParameter(
            "Stationing",
            "S",
            "Alignment start/end station as domain. Values represent internal length stationing (continuous arc distance from alignment start), not displayed chainage.",
            GH_ParamAccess.tree
        );
        pManager.AddParameter(
            new RoadrunnerLXmlProfile(),
            "Roadrunner Profiles",
            "RRP",
            "List of Alignment profile names respective to each Roadrunner Alignment",
            GH_ParamAccess.tree
        );
        pManager.AddTextParameter(
            "FileUnits",
            "U",
            "Unit format respective to each input LandXML file",
            GH_ParamAccess.tree
        );
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        if (!DA.GetDataTree(0, out GH_Structure<GH_String> path))
            return;

        var alignmentData = new GH_Structure<GooLXmlAlignment>();
        var staData = new GH_Structure<GH_Interval>();
        var profileData = new GH_Structure<GooLXmlProfile>();
        var fileData = new GH_Structure<GH_String>();
        // The active document's unit name; it is later compared with each file's UnitFormat by
        // plain string equality.
        var unit = Rhino.RhinoDoc.ActiveDoc.GetUnitSystemName(true, false, true, false);
        bool unitWarned = false; // To avoid spamming for loop with warning.

        foreach (var branch in path.Paths)
        {
            System.Collections.IList pathBranch = path.get_Branch(branch);
            for (int p = 0; p < pathBranch.Count; p++)
            {
                // An item that is null or not a GH_String gives a null path and is handled like an
                // empty one.
                var filePath = (pathBranch[p] as GH_String)?.Value;
                // For example, item 2 on branch {0} maps to {0;2}, and that file's second
                // alignment to {0;2;1}.
                var branchIndex = branch.AppendElement(p);

                if (string.IsNullOrEmpty(filePath))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "A file path is null or empty.");
                    // For an empty path, only the units tree receives a placeholder, appended to
                    // the input branch.
                    fileData.Append(null, branch);
                    continue;
                }

                XmlReader xml;
                try
                {
                    // Any exception while opening or parsing becomes a warning, and placeholders
                    // are added at {b;p;0}.
                    xml = new XmlReader(filePath, this);
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                    fileData.Append(null, branch);
                    alignmentData.Append(null, branchIndex.AppendElement(0));
                    staData.Append(null, branchIndex.AppendElement(0));
                    profileData.Append(null, branchIndex.AppendElement(0));
                    continue;
                }

                GH_String format = new GH_String(xml.UnitFormat);
                // The units tree is keyed by input branch, so each branch holds one unit entry per
                // input item in item order.
                fileData.Append(format, branch);
                // unitWarned limits the warning to one per solve; a null UnitFormat never triggers
                // it.
                if (unitWarned == false && format.Value != null && format.Value != unit)
                {
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Warning,
                        $"One or more LandXML file is using a different unit format (e.g., '{format.Value}') from the Rhino document ('{unit}')."
                    );
                    unitWarned = true;
                }

                // A null alignment list and an empty one are both treated as "no alignments": a
                // remark plus null placeholders at {b;p;0}.
                if (xml.AlignmentsChecker == null || !xml.AlignmentsChecker.Any())
                {
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Remark,
                        $"'{filePath}' does not contain any Alignments."
                    );
                    alignmentData.Append(null, branchIndex.AppendElement(0));
                    staData.Append(null, branchIndex.AppendElement(0));
                    profileData.Append(null, branchIndex.AppendElement(0));
                    continue;
                }

                for (int v = 0; v < xml.AlignmentsChecker.Count; v++)
                {
                    GH_Path alignmentPath = branchIndex.AppendElement(v);
                    LXmlAlignmentChecker alignmentChecker = xml.AlignmentsChecker[v];
                    LXmlAlignment alignment = alignmentChecker.Alignment;
                    // A failed alignment posts its checker's message as an error and puts null
                    // into all three trees at its path, so later alignments keep their index v.
                    if (alignment == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, alignmentChecker.ErrorMessage);
                        alignmentData.Append(null, alignmentPath);
                        staData.Append(null, alignmentPath);
                        profileData.Append(null, alignmentPath);
                        continue;
                    }

                    alignmentData.Append(new GooLXmlAlignment(alignment), alignmentPath);
                    staData.Append(new GH_Interval(alignment.StartEndStation), alignmentPath);

                    if (alignment.HasStaEquations)
                    {
                        AddRuntimeMessage(
                            GH_RuntimeMessageLevel.Remark,
                            $"Alignment '{alignment.Name}' contains {alignment.StaEquations.Count} station equation(s). "
                            + "Use the Query Alignment Station component with 'Displayed' mode to query by chainage."
                        );
                    }

                    // An alignment without profiles still gets a single null, so the profile tree
                    // has a branch for every alignment path.
                    if (alignment.ProfilesChecker == null || !alignment.ProfilesChecker.Any())
                    {
                        profileData.Append(null, alignmentPath);
                        continue;
                    }
                    foreach (var profileChecker in alignment.ProfilesChecker)
                    {
                        // A failed profile leaves a null in the list, so each profile's position
                        // in the branch matches its position in ProfilesChecker.
                        if (profileChecker.Profile == null)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, profileChecker.ErrorMessage);
                            profileData.Append(null, alignmentPath);
                        }
                        else
                        {
                            profileData.Append(new GooLXmlProfile(profileChecker.Profile), alignmentPath);
                        }
                    }
                }
            }
        }
        // All four trees are assigned once, after every file has been processed.
        DA.SetDataTree(0, alignmentData);
        DA.SetDataTree(1, staData);
        DA.SetDataTree(2, profileData);
        DA.SetDataTree(3, fileData);
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override System.Drawing.Bitmap Icon => Resource.Comp_QueryAlignment;

    public override Guid ComponentGuid => new Guid("3a40db0e-af1c-4394-9ae7-46177a4dcd8a");
}
