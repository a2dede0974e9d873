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
}
