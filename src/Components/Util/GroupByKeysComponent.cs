/*
 * Groups the items of each Keys branch into sub-branches by key text and moves the items at the
 * same indices in every Values input into matching sub-branches. Value inputs can be added or
 * removed. Each input from index 1 is paired with the output at the same index, and
 * VariableParameterMaintenance keeps the counts equal and the letter names in sequence.
 * SolveInstance first checks that every wired value tree matches the Keys tree branch by branch,
 * then groups; any mismatch empties all outputs.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Roadrunner.Components.Util
{
    public class GroupByKeysComponent : GH_Component, IGH_VariableParameterComponent
    {
        public override Guid ComponentGuid => new Guid("db72b503-ca66-4378-a021-4fe42535b574");

        public GroupByKeysComponent()
            : base(
                "Group By Keys",
                "GrpKeys",
                "Groups items from a primary list into branches based on similar string keys, and groups corresponding items from additional lists into the same branches. Branch-aware: grouping applies per input branch.",
                "Roadrunner",
                "Util")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Keys", "K", "A list of keys to group by.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Values A", "A", "Optional list of values to group synchronously.", GH_ParamAccess.list);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Grouped Keys", "GK", "The Key list items grouped into branches.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Grouped Values A", "GA", "Values grouped into branches, aligned with Grouped Keys.", GH_ParamAccess.list);
        }

        /// <summary>
        /// Messages are cleared at the start so that a warning from an earlier mismatch does not
        /// stay once the inputs agree.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            ClearRuntimeMessages();

            // Extract Primary Key List as a Tree
            GH_Structure<GH_String> keysTree;
            var extraTrees = new List<GH_Structure<IGH_Goo>>();

            if (!DA.GetDataTree(0, out keysTree))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Keys list is empty or invalid.");
                return;
            }

            // Extract the secondary value lists
            for (int i = 1; i < Params.Input.Count; i++)
            {
                GH_Structure<IGH_Goo> extraTree;
                // The read result is not checked, and a tree is added for every input, so position
                // e in extraTrees is input e + 1.
                DA.GetDataTree(i, out extraTree);
                extraTrees.Add(extraTree);
            }

            // Prepare output trees
            var outKeys = new DataTree<IGH_Goo>();
            var outExtras = new List<DataTree<IGH_Goo>>();
            for (int i = 0; i < extraTrees.Count; i++)
            {
                outExtras.Add(new DataTree<IGH_Goo>());
            }

            bool mismatchFound = false;

            // Iterate through each identified branch in the Keys tree
            for (int b = 0; b < keysTree.Paths.Count; b++)
            {
                GH_Path path = keysTree.Paths[b];
                IList branchKeys = keysTree.get_Branch(path);
                int itemCount = branchKeys.Count;

                // An empty Keys branch is skipped without validation and adds nothing to any
                // output.
                if (itemCount == 0) continue;

                // Key text maps to a sub-branch index numbered in order of first appearance,
                // restarting at zero for every branch; matching uses the dictionary's default
                // case-sensitive comparison.
                var localUniqueKeys = new Dictionary<string, int>();
                int uniqueKeyCount = 0;

                // ==========================================
                // VALIDATION PASS: Check all inputs for this branch
                // ==========================================
                for (int e = 0; e < extraTrees.Count; e++)
                {
                    // Value branches are matched by their position in the Paths list, not by path
                    // name, so branch b of Keys is compared with the b-th branch of each value
                    // tree.
                    var extraTree = extraTrees[e];

                    // If the parameter is completely unwired, we skip it safely
                    if (extraTree.IsEmpty) continue;

                    // Validation: Does the corresponding branch exist?
                    if (extraTree.Paths.Count <= b)
                    {
                        mismatchFound = true;
                        break;
                    }

                    // Validation: Does the corresponding branch have the EXACT SAME item count?
                    IList extraBranch = extraTree.get_Branch(extraTree.Paths[b]);
                    if (extraBranch.Count != itemCount)
                    {
                        mismatchFound = true;
                        break;
                    }
                }

                // Breaking out here also discards the groups built for earlier branches, because
                // the mismatch handling below replaces every output with an empty tree.
                if (mismatchFound) break; // Abort immediately if inputs are corrupt

                // ==========================================
                // GROUPING PASS: Process item by item
                // ==========================================
                for (int j = 0; j < itemCount; j++)
                {
                    // A null key groups with the empty text.
                    string keyStr = ((GH_String)branchKeys[j])?.Value ?? string.Empty;
                    // The key output takes the original item from the Keys input's volatile data
                    // at the same path and index, not the converted text used for grouping.
                    IGH_Goo keyItem = (IGH_Goo)Params.Input[0].VolatileData.get_Branch(path)[j];

                    int branchIndex;
                    if (!localUniqueKeys.TryGetValue(keyStr, out branchIndex))
                    {
                        // Example: keys a, b, a, c in branch {0} give indices 0, 1, 0, 2, so their
                        // items land in {0;0}, {0;1}, {0;0}, {0;2}.
                        branchIndex = uniqueKeyCount++;
                        localUniqueKeys.Add(keyStr, branchIndex);
                    }

                    // Create the hierarchical sub-branch path
                    GH_Path subPath = path.AppendElement(branchIndex);
                    outKeys.Add(keyItem, subPath);

                    // Distribute the matching corresponding items
                    for (int e = 0; e < extraTrees.Count; e++)
                    {
                        var extraTree = extraTrees[e];
                        IGH_Goo extraItem = null;

                        // Because we validated the branch existence and counts in the validation pass, 
                        // we can safely assume the indices match the loop index 'j'.
                        if (!extraTree.IsEmpty && extraTree.Paths.Count > b)
                        {
                            IList extraBranch = extraTree.get_Branch(extraTree.Paths[b]);
                            if (j < extraBranch.Count)
                            {
                                extraItem = (IGH_Goo)extraBranch[j];
                            }
                        }

                        // An unwired value input still adds a null for each key, so every Grouped
                        // Values output mirrors the Grouped Keys structure item for item.
                        outExtras[e].Add(extraItem, subPath);
                    }
                }
            }

            // Handle Tree Mismatch Exception and Output
            if (mismatchFound)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Input list branch counts or item counts within corresponding branches are inconsistent. " +
                    "All input trees must have the same number of branches, and each corresponding branch must have the same number of items.");

                // Output empty trees to all parameters to avoid out-of-sync data
                for (int i = 0; i < Params.Output.Count; i++)
                {
                    DA.SetDataTree(i, new DataTree<IGH_Goo>());
                }
            }
            else
            {
                // With an empty Keys tree no output is set at all.
                if (!keysTree.IsEmpty)
                {
                    DA.SetDataTree(0, outKeys);
                    for (int i = 0; i < outExtras.Count; i++)
                    {
                        DA.SetDataTree(i + 1, outExtras[i]);
                    }
                }
            }
        }

        // --- IGH_VariableParameterComponent Implementation ---

        private string GetAlphabeticalSequence(int index)
        {
            // Turns a zero-based index into letters like spreadsheet columns: 0 gives A, 25 gives
            // Z, and 26 gives AA, since 26 % 26 = 0 writes A, then 26 / 26 - 1 = 0 writes another
            // A in front.
            if (index < 0) return string.Empty;
            var sb = new System.Text.StringBuilder();
            while (index >= 0)
            {
                sb.Insert(0, (char)('A' + (index % 26)));
                index = (index / 26) - 1;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only inputs after Keys can be added by the user. Outputs are kept in step by
        /// VariableParameterMaintenance.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Input && index >= 1;
        }

        /// <summary>
        /// Removal needs more than two parameters on that side, so at least one values parameter
        /// always stays besides the primary one.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Prevent removing the primary list (index 0) and enforce strict 1:1 parity
            if (side == GH_ParameterSide.Input)
                return Params.Input.Count > 2 && index >= 1;
            else
                return Params.Output.Count > 2 && index >= 1;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            var param = new Param_GenericObject();
            // Index 1 is the first values slot, so index - 1 gives the letter A for it, B for
            // index 2, and so on; the input and output at one index share the letter.
            string seq = GetAlphabeticalSequence(index - 1);

            if (side == GH_ParameterSide.Input)
            {
                param.Access = GH_ParamAccess.list;
                param.Name = "Values " + seq;
                param.NickName = seq;
                param.Description = "Optional list of values to group synchronously.";
            }
            else
            {
                param.Access = GH_ParamAccess.list;
                param.Name = "Grouped Values " + seq;
                param.NickName = "G" + seq;
                param.Description = "Values grouped into branches, aligned with Grouped Keys.";
            }

            // Every created parameter is optional, so a newly added values input can stay unwired.
            param.Optional = true;
            return param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // The output beside a removed input goes with it, wires included.
            if (side == GH_ParameterSide.Input) Params.UnregisterOutputParameter(Params.Output[index], true);
            // Removing an output removes nothing else here; any imbalance this leaves is resolved
            // by VariableParameterMaintenance.
            return true;
        }

        public void VariableParameterMaintenance()
        {
            // Strict parity check
            while (Params.Input.Count > Params.Output.Count)
            {
                // Missing outputs are appended at the end, each created with the next index so its
                // letter matches the input beside it.
                int newIndex = Params.Output.Count;
                var param = CreateParameter(GH_ParameterSide.Output, newIndex);
                Params.RegisterOutputParam(param, newIndex);
            }

            while (Params.Input.Count < Params.Output.Count)
            {
                // Any outputs left over are trimmed from the end, and the renaming loop below
                // realigns the names.
                Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1], true);
            }

            // Names, nicknames, descriptions and access are rewritten from position, so after
            // input B is removed from A, B, C, the former C becomes B on both sides.
            for (int i = 1; i < Params.Input.Count; i++)
            {
                string seq = GetAlphabeticalSequence(i - 1);
                Params.Input[i].Name = "Values " + seq;
                Params.Input[i].NickName = seq;
                Params.Input[i].Description = "Optional list of values to group synchronously.";
                Params.Input[i].Access = GH_ParamAccess.list;

                Params.Output[i].Name = "Grouped Values " + seq;
                Params.Output[i].NickName = "G" + seq;
                Params.Output[i].Description = "Values grouped into branches, aligned with Grouped Keys.";
                Params.Output[i].Access = GH_ParamAccess.list;
            }

            Params.Input[0].Name = "Keys";
            Params.Input[0].NickName = "K";
            Params.Input[0].Access = GH_ParamAccess.list;

            Params.Output[0].Name = "Grouped Keys";
            Params.Output[0].NickName = "GK";
            Params.Output[0].Access = GH_ParamAccess.list;

            // Expiring the layout redraws the component with its new parameter count and names.
            Attributes.ExpireLayout();
        }

        protected override System.Drawing.Bitmap Icon => Resource.Comp_GroupByKeys;
    }
}
