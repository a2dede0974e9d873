// Plays Grasshopper's part outside Rhino: loads the plug-in, places its components on a
// "canvas", wires them as a user would, solves each one and prints what comes out.
using System.Drawing;
using Grasshopper.Instances;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Roadrunner;
using Roadrunner.Components.Alignment;
using Roadrunner.Components.Surface;
using Roadrunner.Components.Util;
using Roadrunner.Parameters;

/// <summary>
/// Drives each component by hand in the order a user would build a canvas, because a wired input
/// can only collect data that its source component has already computed.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Every value set by hand goes into branch {0}, which is the same branch the stub data access
    /// writes single outputs and lists into.
    /// </summary>
    private static readonly GH_Path Root = new GH_Path(0);

    private static int Main(string[] args)
    {
        // The last argument is the output folder and every argument before it is a LandXML file.
        // For example, "a.xml b.xml out" gives files a.xml and b.xml and the folder out. With
        // fewer than two arguments the program prints the usage line and returns 1.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("Usage: mono Example.exe <LandXML file>... <output folder>");
            return 1;
        }
        // Full paths make relative arguments resolve against the current directory before any
        // component reads them.
        string[] files = args.Take(args.Length - 1).Select(Path.GetFullPath).ToArray();
        string outputFolder = Path.GetFullPath(args[args.Length - 1]);
        Directory.CreateDirectory(outputFolder);

        // Loading comes first, as Grasshopper runs assembly info and priority loaders before it
        // creates any component.
        LoadPlugin();

        // Alignments: Query Alignment feeds every alignment component.
        var query = Solve(new QueryAlignment(), c => c.Params.Input[0].AddVolatileDataList(Root, files));
        // The whole alignment section runs only when the first non-null item of Query Alignment's
        // output 0 is a GooLXmlAlignment. If there is no such item, only the surface section runs.
        if (query.Params.Output[0].VolatileData.AllData(true).FirstOrDefault() is GooLXmlAlignment first)
        {
            Interval stationing = first.Value.StartEndStation;
            Solve(new InspectAlignment(), c => Wire(c, 0, query, 0));
            Solve(new InspectProfile(), c => Wire(c, 0, query, 2));
            Solve(new Alignment3d(), c => { Wire(c, 0, query, 0); Wire(c, 1, query, 2); Set(c, 2, 10.0); });
            Solve(new Alignment3dProfileOffset(), c => { Wire(c, 0, query, 0); Wire(c, 1, query, 2); c.Params.Input[2].AddVolatileDataList(Root, new[] { 0.5, -0.5 }); });
            // With stationing 0 to 1000, the stations are 50, 500, 990 and 1100, so the last one
            // lies past the end of the alignment.
            double[] stations = { stationing.Min + 50, stationing.Mid, stationing.Max - 10, stationing.Max + 100 };
            Solve(new QueryAlignmentStation(), c => { Wire(c, 0, query, 0); Wire(c, 1, query, 2); c.Params.Input[2].AddVolatileDataList(Root, stations); });
            Solve(new AlignmentStationLabels(), c => { Wire(c, 0, query, 0); Wire(c, 1, query, 2); Set(c, 2, 100.0); Set(c, 3, 25.0); Set(c, 4, "0+000.00"); });
            // The cast needs output 0 to be a RoadrunnerLXmlAlignment parameter. Any other
            // parameter type throws InvalidCastException here.
            BakeAndPreview((RoadrunnerLXmlAlignment)query.Params.Output[0]);
        }

        // Surfaces: Query Surface feeds Export LXmlSurface and Group By Keys; the export reads back.
        var surfaces = Solve(new QuerySurface(), c => c.Params.Input[0].AddVolatileDataList(Root, files));
        // Inputs 0 to 4 are set by hand and input 5 takes Query Surface's output 1.
        var export = Solve(new ExportSurface(), c =>
        {
            Set(c, 0, true);
            Set(c, 1, true);
            Set(c, 2, outputFolder);
            Set(c, 3, "surfaces");
            Set(c, 4, "Exported");
            Wire(c, 5, surfaces, 1);
        });
        Solve(new GroupByKeysComponent(), c => { Wire(c, 0, surfaces, 2); Wire(c, 1, surfaces, 0); });
        // A second Query Surface reads the export component's output 0, so what was written is
        // parsed again.
        Solve(new QuerySurface(), c => Wire(c, 0, export, 0));
        // The program returns 0 even when components reported errors, because runtime messages are
        // only printed.
        return 0;
    }

    /// <summary>Reads the assembly's info and runs its priority loaders, as Grasshopper does at start-up.</summary>
    private static void LoadPlugin()
    {
        var assembly = typeof(RoadrunnerInfo).Assembly;
        // Abstract types are skipped because Activator cannot create them. Each concrete info or
        // priority type is created through its parameterless constructor.
        foreach (Type type in assembly.GetTypes().Where(t => !t.IsAbstract))
        {
            if (typeof(GH_AssemblyInfo).IsAssignableFrom(type))
            {
                var info = (GH_AssemblyInfo)Activator.CreateInstance(type);
                Console.WriteLine($"Plug-in: {info.Name} {info.Id}");
                Console.WriteLine($"  {info.Description}");
                Console.WriteLine($"  by {info.AuthorName} <{info.AuthorContact}>, icon {info.Icon?.Width}x{info.Icon?.Height}");
            }
            else if (typeof(GH_AssemblyPriority).IsAssignableFrom(type))
            {
                var priority = (GH_AssemblyPriority)Activator.CreateInstance(type);
                Console.WriteLine($"  {type.Name}.PriorityLoad: {priority.PriorityLoad()}");
                // The category icon and symbol are looked up after the priority load, so they show
                // what that load registered.
                Bitmap icon = ComponentServer.GetCategoryIcon("Roadrunner");
                Console.WriteLine($"  tab 'Roadrunner': icon {icon?.Width}x{icon?.Height}, symbol '{ComponentServer.GetCategorySymbolName("Roadrunner")}'");
            }
        }
    }

    /// <summary>
    /// Wiring only records the source. The data moves when the target's ComputeData collects its
    /// inputs, so the source must already have been solved.
    /// </summary>
    private static void Wire(GH_Component target, int input, GH_Component source, int output) =>
        target.Params.Input[input].AddSource(source.Params.Output[output]);

    private static void Set(GH_Component target, int input, object value) =>
        target.Params.Input[input].AddVolatileData(Root, 0, value);

    /// <summary>Places the component, lets the caller give its inputs, solves and prints it.</summary>
    private static T Solve<T>(T component, Action<T> inputs) where T : GH_Component
    {
        inputs(component);
        // Inputs must be given before ComputeData, which clears the outputs and collects the
        // inputs.
        component.ComputeData();
        Console.WriteLine();
        Console.WriteLine($"== {component.Name} ({component.NickName}){(component.Message != null ? " [" + component.Message + "]" : "")}, icon {component.Icon_24x24?.Width}x{component.Icon_24x24?.Height}");
        foreach (IGH_Param output in component.Params.Output)
        {
            Console.WriteLine($"  {output.Name} ({output.NickName}):");
            foreach (GH_Path path in output.VolatileData.Paths)
                foreach (object item in output.VolatileData.get_Branch(path))
                    Console.WriteLine($"    {path} {item?.ToString() ?? "<null>"}");
        }
        // Blank is left out, so only remarks, warnings and errors are printed, in that order.
        foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Remark, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
            foreach (string message in component.RuntimeMessages(level))
                Console.WriteLine($"  {level}: {message}");
        return component;
    }

    /// <summary>Bakes the alignment parameter into the Rhino document and draws its preview.</summary>
    private static void BakeAndPreview(RoadrunnerLXmlAlignment parameter)
    {
        var ids = new List<Guid>();
        parameter.BakeGeometry(RhinoDoc.ActiveDoc, ids);
        Console.WriteLine();
        Console.WriteLine($"== Bake {parameter.NickName}: {ids.Count} object(s)");
        foreach (Guid id in ids)
            Console.WriteLine($"    {id} '{RhinoDoc.ActiveDoc.Objects.FindId(id).Attributes.Name}'");

        BoundingBox box = parameter.ClippingBox;
        // The preview is drawn into a pipeline built on the parameter's clipping box, and the
        // count of drawn curves is read from that pipeline.
        var pipeline = new DisplayPipeline(box);
        parameter.DrawViewportWires(new GH_PreviewArgs(pipeline, Color.Black, 2));
        Console.WriteLine($"== Preview {parameter.NickName}: clipping box {box.Min} to {box.Max}, {pipeline.DrawnCurves.Count} curve(s) drawn");
    }
}
