/*
 * Treats two Grasshopper goo values as equal when their ToString texts match with case ignored,
 * and hashes the same text so that equal values hash alike.
 */
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;

namespace Roadrunner.Components.Util
{
    public class GooEqualityComparer : IEqualityComparer<IGH_Goo>
    {
        public bool Equals(IGH_Goo x, IGH_Goo y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            // Case-insensitive string comparison of the Goo object
            return x.ToString().Equals(y.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(IGH_Goo obj)
        {
            if (obj == null) return 0;
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ToString() ?? string.Empty);
        }
    }
}
