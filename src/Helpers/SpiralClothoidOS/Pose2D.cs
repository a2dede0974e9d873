using System;

namespace Roadrunner.Helpers.SpiralClothoidOS
{
    /// <summary>
    /// Mutable position plus heading. Nothing here fixes the unit of Direction, and ToString uses
    /// the current culture.
    /// </summary>
    [Serializable]
    public class Pose2D
    {
        /// <summary>
        /// Gets or sets the 2D x location of this Pose2D.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the 2D y location of this Pose2D.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the direction of this Pose2D.
        /// </summary>
        public double Direction { get; set; }

        public Pose2D(double x, double y, double direction)
        {
            X = x;
            Y = y;
            Direction = direction;
        }

        public override string ToString()
        {
            return "X: " + X + " Y: " + Y + " Direction " + Direction;
        }
    }
}
