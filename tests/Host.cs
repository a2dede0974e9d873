using System.Globalization;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;

namespace Roadrunner.Tests;

/// <summary>
/// Plays Grasshopper's part for the tests: puts data on inputs, wires, solves, reads outputs and
/// messages, clicks the right-click menu and presses the +/- buttons.
/// </summary>
internal static class Host
{
    public static readonly GH_Path Root = new GH_Path(0);

    public static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);

    /// <summary>A fresh Rhino document in meters, tolerance 0.001, for each test that needs one.</summary>
    public static RhinoDoc NewDocument() => RhinoDoc.ActiveDoc = new RhinoDoc();

    /// <summary>Runs the body under a comma-decimal culture, then restores the current one.</summary>
    public static void UnderCommaDecimalCulture(Action body)
    {
        CultureInfo saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            body();
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }

    public static T Set<T>(this T component, int input, params object[] values) where T : GH_Component
    {
        component.Params.Input[input].ClearData();
        component.Params.Input[input].AddVolatileDataList(Root, values);
        return component;
    }

    public static T Wire<T>(this T component, int input, GH_Component source, int output) where T : GH_Component
    {
        component.Params.Input[input].AddSource(source.Params.Output[output]);
        return component;
    }

    public static T Solve<T>(this T component) where T : GH_Component
    {
        component.ComputeData();
        return component;
    }

    /// <summary>Every item of an output, in path order.</summary>
    public static List<object> Out(this GH_Component component, int output)
    {
        var data = component.Params.Output[output].VolatileData;
        return data.Paths.SelectMany(p => data.get_Branch(p).Cast<object>()).ToList();
    }

    public static List<string> Messages(this GH_Component component, GH_RuntimeMessageLevel level) =>
        component.RuntimeMessages(level).ToList();

    /// <summary>Builds the right-click menu and clicks the item with this text.</summary>
    public static void Click(this GH_Component component, string text)
    {
        var menu = new ContextMenuStrip();
        component.AppendMenuItems(menu);
        menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == text).PerformClick();
    }

    public static void PressPlus(this GH_Component component, int index)
    {
        var variable = (IGH_VariableParameterComponent)component;
        Assert.True(variable.CanInsertParameter(GH_ParameterSide.Input, index));
        component.Params.RegisterInputParam(variable.CreateParameter(GH_ParameterSide.Input, index), index);
        variable.VariableParameterMaintenance();
    }

    public static void PressMinus(this GH_Component component, int index)
    {
        var variable = (IGH_VariableParameterComponent)component;
        Assert.True(variable.CanRemoveParameter(GH_ParameterSide.Input, index));
        variable.DestroyParameter(GH_ParameterSide.Input, index);
        component.Params.UnregisterInputParameter(component.Params.Input[index]);
        variable.VariableParameterMaintenance();
    }

    /// <summary>Saves the component's settings and loads them into a fresh one.</summary>
    public static T RoundTrip<T>(this T component) where T : GH_Component, new()
    {
        var chunk = new GH_IO.Serialization.GH_LooseChunk("component");
        component.Write(chunk);
        var copy = new T();
        copy.Read(chunk);
        return copy;
    }
}
