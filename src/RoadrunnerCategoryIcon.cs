/*
 * Runs before components load, giving the Roadrunner tab its icon and the one-letter symbol R,
 * then lets loading continue as normal.
 */
using Grasshopper.Instances;
using Grasshopper.Kernel;
using Roadrunner.Properties;

namespace Roadrunner
{
    public class RoadrunnerCategoryIcon : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            ComponentServer.AddCategoryIcon("Roadrunner", Resource.Logo_RoadrunnerTab);
            ComponentServer.AddCategorySymbolName("Roadrunner", 'R');
            return GH_LoadingInstruction.Proceed;
        }
    }
}
