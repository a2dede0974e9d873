using System;

namespace Roadrunner.Helpers.SpiralClothoidOS
{
    /// <summary>
    /// Mutable XY pair. ToString prints 20 fixed decimals in the current culture.
    /// </summary>
    [Serializable]
    public class Point2D
    {
        /// <summary>
        /// Gets or sets the distance on the x-axis from the origin to this point.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the distance on the y-axis from the origin to this point.
        /// </summary>
        public double Y { get; set; }

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return "X: " + X.ToString("F20") + " Y: " + Y.ToString("F20");
        }
    }
}
