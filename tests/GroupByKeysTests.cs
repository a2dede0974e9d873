/*
 * Tests GroupByKeysComponent. Values are split into branches by key, in the order the keys first
 * appear. Value inputs added with the plus button get matching grouped outputs, and removing one
 * drops its output and wires with it.
 */
using Grasshopper.Kernel;
using Roadrunner.Components.Util;

namespace Roadrunner.Tests;

public class GroupByKeysTests
{
    /// <summary>
    /// Maps each output path to its items joined by commas, for example "{0;0}" to "b,b".
    /// </summary>
    private static Dictionary<string, string> Branches(GH_Component c, int output)
    {
        var data = c.Params.Output[output].VolatileData;
        return data.Paths.ToDictionary(p => p.ToString(), p => string.Join(",", data.get_Branch(p).Cast<object>()));
    }

    [Fact]
    public void GroupsKeysAndValuesInOrderOfFirstAppearance()
    {
        // Key b appears first, so it takes branch {0;0} and collects the values at positions 0 and
        // 2, namely 1 and 3.
        var group = new GroupByKeysComponent().Set(0, "b", "a", "b", "c").Set(1, 1, 2, 3, 4).Solve();

        Assert.Equal(new Dictionary<string, string> { ["{0;0}"] = "b,b", ["{0;1}"] = "a", ["{0;2}"] = "c" }, Branches(group, 0));
        Assert.Equal(new Dictionary<string, string> { ["{0;0}"] = "1,3", ["{0;1}"] = "2", ["{0;2}"] = "4" }, Branches(group, 1));
    }

    [Fact]
    public void PlusAddsValueInputWithMatchingOutputThatGroupsToo()
    {
        var group = new GroupByKeysComponent();
        // The key input at index 0 cannot have a new input inserted in front of it.
        Assert.False(((IGH_VariableParameterComponent)group).CanInsertParameter(GH_ParameterSide.Input, 0));
        group.PressPlus(2);

        Assert.Equal("Values B", group.Params.Input[2].Name);
        Assert.Equal("Grouped Values B", group.Params.Output[2].Name);
        group.Set(0, "x", "y", "x").Set(1, 1, 2, 3).Set(2, "p", "q", "r").Solve();
        Assert.Equal(new Dictionary<string, string> { ["{0;0}"] = "p,r", ["{0;1}"] = "q" }, Branches(group, 2));
    }

    [Fact]
    public void NullKeyGroupsWithEmptyText()
    {
        // Null and the empty string share one group, which comes second after "a" and holds values
        // 2 and 3.
        var group = new GroupByKeysComponent().Set(0, "a", null, "", "a").Set(1, 1, 2, 3, 4).Solve();

        Assert.Equal(new Dictionary<string, string> { ["{0;0}"] = "1,4", ["{0;1}"] = "2,3" }, Branches(group, 1));
    }

    [Fact]
    public void MinusDropsTheMatchingOutputTogetherWithItsWires()
    {
        var group = new GroupByKeysComponent();
        group.PressPlus(2);
        var fromA = new Grasshopper.Kernel.Parameters.Param_GenericObject();
        var fromB = new Grasshopper.Kernel.Parameters.Param_GenericObject();
        fromA.AddSource(group.Params.Output[1]);
        fromB.AddSource(group.Params.Output[2]);
        // Removing input 1 drops output 1 and fromA's wire; the former output 2 shifts to index 1
        // and keeps fromB.
        group.PressMinus(1);

        Assert.Equal(2, group.Params.Output.Count);
        Assert.Empty(fromA.Sources);
        Assert.Same(group.Params.Output[1], Assert.Single(fromB.Sources));
    }

    [Fact]
    public void MismatchedItemCountsWarnAndClearEveryOutput()
    {
        var group = new GroupByKeysComponent();
        group.PressPlus(2);
        // The third input has two items against three keys.
        group.Set(0, "x", "y", "x").Set(1, 1, 2, 3).Set(2, "p", "q").Solve();

        Assert.Contains(group.Messages(GH_RuntimeMessageLevel.Warning), m => m.Contains("inconsistent"));
        Assert.All(Enumerable.Range(0, 3), i => Assert.Empty(group.Out(i)));
    }
}
