/*
 * Checks that the plugin loads as Grasshopper expects. The assembly info reports its name, id,
 * description and icon. The category icon's priority load registers an icon and the 'R' symbol for
 * the Roadrunner tab. Every concrete document object type in the assembly can be built, has a 24
 * px icon and has its own id.
 */
using Grasshopper.Instances;
using Grasshopper.Kernel;

namespace Roadrunner.Tests;

public class PluginLoadTests
{
    [Fact]
    public void AssemblyInfoAndPriorityLoadGiveTheTabItsIconAndSymbol()
    {
        var info = new RoadrunnerInfo();
        Assert.Equal("Roadrunner", info.Name);
        Assert.Equal(new Guid("ecac0e58-144b-46cf-b847-255d9f8e020e"), info.Id);
        Assert.Equal("Jane Doe", info.AuthorName);
        Assert.False(string.IsNullOrEmpty(info.Description));
        Assert.NotNull(info.Icon);

        Assert.Equal(GH_LoadingInstruction.Proceed, new RoadrunnerCategoryIcon().PriorityLoad());
        Assert.NotNull(ComponentServer.GetCategoryIcon("Roadrunner"));
        Assert.Equal('R', ComponentServer.GetCategorySymbolName("Roadrunner"));
    }

    [Fact]
    public void EveryComponentAndParameterLoadsItsIcon()
    {
        var objects = typeof(RoadrunnerInfo).Assembly.GetTypes()
            .Where(t => typeof(GH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (GH_DocumentObject)Activator.CreateInstance(t))
            .ToList();

        // Twelve concrete types are expected, so this count has to change whenever a component or
        // parameter is added or removed.
        Assert.Equal(12, objects.Count);
        Assert.All(objects, o => Assert.NotNull(o.Icon_24x24));
        // The distinct GUID count equals the object count only if no two types share a
        // ComponentGuid.
        Assert.Equal(objects.Count, objects.Select(o => o.ComponentGuid).Distinct().Count());
    }
}
