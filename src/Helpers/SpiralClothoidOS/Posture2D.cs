using System;

namespace Roadrunner.Helpers.SpiralClothoidOS
{
    /// <summary>
    /// Mutable position, heading and curvature. Nothing here keeps Curvature consistent with the
    /// other values, and ToString uses the current culture.
    /// </summary>
    [Serializable]
    public class Posture2D
    {
        /// <summary>
        /// Gets or sets the 2D x location of this Posture2D object.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the 2D y location of this Posture2D object.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the direction of this Posture2D.
        /// </summary>
        public double Direction { get; set; }

        /// <summary>
        /// Gets or sets the curvature of this Posture2D.
        /// </summary>
        public double Curvature { get; set; }

        public Posture2D(double x, double y, double direction, double curvature)
        {
            X = x;
            Y = y;
            Direction = direction;
            Curvature = curvature;
        }

        public override string ToString()
        {
            return "X: " + X + " Y: " + Y + " Direction: " + Direction + " Curvature: " + Curvature;
        }
    }
}
